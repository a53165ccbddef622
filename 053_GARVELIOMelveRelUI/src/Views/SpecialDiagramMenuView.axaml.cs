/*
 * A popup window that lists diagram types, moves to a given screen point and stays inside that
 * screen's working area. When it opens, it asks the view model to select the first item and
 * focuses the text box. Up/Down move the selection within the current item's group. Enter or a
 * button click hides the window and asks the view model to create the chosen diagram. A press on
 * the window starts a drag unless an item marks the press handled first.
 */
using Avalonia.Controls;
using Avalonia.Input;
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Layout;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.UI.ViewModels;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using System.Linq;


using Avalonia.Interactivity;
namespace GARVELIO.MelveRel.UI.Views
{
	public partial class SpecialDiagramMenuView : ReactiveWindow<SpecialDiagramMenuViewModel>
	{

		public SpecialDiagramMenuView()
		{
			this.InitializeComponent();

			// 添加事件处理程序
			AddHandler(PointerPressedEvent, Window_PointerPressed, RoutingStrategies.Bubble);
			AddHandler(PointerMovedEvent, Window_PointerMoved, RoutingStrategies.Bubble);
			Opened += (sender, e) =>
			{
				if (DataContext is SpecialDiagramMenuViewModel vm)
				{
					vm.SelectFirstItem();
					txtBox.Focus();
				}
			};
		}

		private void Window_Deactivated(object? sender, EventArgs e)
		{
			Hide();
			Topmost = false;

		}

		/// <summary>
		/// Converts the window size from device-independent units to pixels using the screen
		/// scaling, then clamps the corner. For example, with scale 1.5 and Width 200 the window is
		/// 300 px wide, so p.X 1800 with Right 1920 gives x 1620. The left and top checks run last,
		/// so a window larger than the working area keeps its top-left corner visible. If no screen
		/// contains p, Position is left as it was.
		/// </summary>
		public void OnShow(PixelPoint p)
		{
			Topmost = true;

			lblTitle.Width = 91;
			Avalonia.Platform.Screen? screen = Screens.All
				.FirstOrDefault(s => s.Bounds.Contains(p));

			if (screen != null)
			{
				double scale = screen.Scaling;
				int windowWidthPx = (int)(Width * scale);
				int windowHeightPx = (int)(Height * scale);

				int x = p.X;
				int y = p.Y;

				if (x + windowWidthPx > screen.WorkingArea.Right)
				{
					x = screen.WorkingArea.Right - windowWidthPx;
				}
				if (y + windowHeightPx > screen.WorkingArea.Bottom)
				{
					y = screen.WorkingArea.Bottom - windowHeightPx;
				}

				if (x < screen.WorkingArea.X)
				{
					x = screen.WorkingArea.X;
				}
				if (y < screen.WorkingArea.Y)
				{
					y = screen.WorkingArea.Y;
				}
				Position = new PixelPoint(x, y);
			}

			this.Show();
		}

		private void StackPanel_SizeChanged(object? sender, SizeChangedEventArgs e)
		{
			scrollView.Height = e.NewSize.Height;
		}

		// 全局鼠标按住移动窗口
		private void Window_PointerPressed(object? sender, PointerPressedEventArgs e)
		{
			BeginMoveDrag(e);// 拖动窗口
		}

		private void Window_PointerMoved(object? sender, PointerEventArgs e)
		{
		}


		private void ItemControl_PointerPressed(object? sender, PointerPressedEventArgs e)
		{
			// Handling the press here stops it from bubbling to the window's drag handler, so
			// clicking an item does not move the window.
			e.Handled = true;
		}

		private void Button_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
		{
			if (sender is RadioButton btn)
			{
				// Hidden first: creating may wait on a modal dialog (显示元素), which the topmost popup would cover.
				Hide();
				Topmost = false;
				ViewModel.CreateDiagram(btn.Name);
			}
		}


		private void Window_KeyDown(object? sender, KeyEventArgs e)
		{
			if (DataContext is not SpecialDiagramMenuViewModel vm)
			{
				return;
			}

			if (e.Key == Key.Down ||e.Key==Key.Up)
			{
				//用户可能删除 导致 SelectItem 为空
				if (vm.SelectItem ==null)
				{
					return;
				}
				// Navigation stays inside the group whose list holds the selected item's Btn.Id.
				// At the first or last item nextItem stays null, so the selection neither wraps
				// nor moves to another group.
				var SelectedGroup = vm.FilterGroups.FirstOrDefault(g => g.ToolBarButtonExts.Find(a => a.Btn.Id == vm.SelectItem.Btn.Id) != null);
				if (SelectedGroup  == null)
				{
					return;
				}
				var currentItem = SelectedGroup.ToolBarButtonExts.Find(a => a.Btn.Id == vm.SelectItem.Btn.Id);
				var items = SelectedGroup.ToolBarButtonExts;
				int currentIndex = items.IndexOf(currentItem);
				CommonClass.ToolBarButtonExt nextItem = null;

				if (e.Key == Key.Down && currentIndex < items.Count - 1)
				{
					nextItem = items[currentIndex + 1];
				}
				else if (e.Key == Key.Up && currentIndex > 0)
				{
					nextItem = items[currentIndex - 1];
				}
				// The selection change is queued at background priority, so it runs after the
				// current key event finishes.
				Dispatcher.UIThread.Post(() =>
				{
					if (nextItem != null)
					{
						vm.SelectItem = nextItem;
					}
				}, DispatcherPriority.Background);


				e.Handled = true;
			}
			else if (e.Key == Key.Enter && vm.SelectItem != null)
			{
				// Uses the same hide-then-create order as the click handler.
				Hide();
				Topmost = false;
				vm.CreateDiagram(vm.SelectItem.Btn.Id);
				e.Handled = true;
			}
		}

		private void ScrollIntoView(Control item)
		{
			Dispatcher.UIThread.Post(() =>
			{
				// 等待布局更新
				item.BringIntoView();
				item.Focus();
			}, DispatcherPriority.Background);
		}

		/// <summary>
		/// Yields matching controls depth-first and still descends into controls that matched. A
		/// null parent yields nothing.
		/// </summary>
		public IEnumerable<T> FindVisualDescendants<T>(Control? parent) where T : Control
		{
			if (parent is null) yield break;

			foreach (var child in parent.GetVisualChildren())
			{
				if (child is T t) yield return t;

				if (child is Control control)
				{
					foreach (var descendant in FindVisualDescendants<T>(control))
						yield return descendant;
				}
			}
		}
	}
}
