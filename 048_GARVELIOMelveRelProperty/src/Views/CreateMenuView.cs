/*
 * A pop-up menu window that opens at a screen point, kept inside that screen's working area, and
 * hides when it loses focus, when a radio button is clicked, or when Enter is pressed. Up and Down
 * move the view model's selection within the group that holds the current item, and Enter or a
 * click stores the chosen id in the view model. On opening, the view model selects its first item
 * and the text box takes focus. Presses that no child handles drag the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.Views;

public partial class CreateMenuView : ReactiveWindow<CreateMenuViewModel>
{
    public CreateMenuView()
    {
        InitializeComponent();
        // A bubble handler runs after child handlers, so a press that no child handles begins a window drag.
        AddHandler(PointerPressedEvent, Window_PointerPressed, RoutingStrategies.Bubble);
        AddHandler(PointerMovedEvent, Window_PointerMoved, RoutingStrategies.Tunnel);

        // Nothing is selected or focused unless the DataContext is a CreateMenuViewModel.
        Opened += (sender, e) =>
        {
            if (DataContext is CreateMenuViewModel vm)
            {
                vm.SelectFirstItem();
                txtBox.Focus();
            }
        };
    }

    private void Window_Deactivated(object? sender, EventArgs e)
    {
        // Hides the menu once focus leaves it, and clears the Topmost flag that OnShow set.
        Hide();
        Topmost = false;
    }


    /// <summary>
    /// The point p is in physical pixels. If no screen contains p, Position is left unchanged and
    /// the window reopens where it was.
    /// </summary>
    public void OnShow(PixelPoint p)
    {

        this.Topmost = true;
        lblTitle.Width = 91;
        //获取指定坐标所在的显示器
        Screen? screen = Screens.All.FirstOrDefault(s => s.Bounds.Contains(p));

        if (screen != null)
        {
            // 3. 计算窗口的逻辑尺寸。窗口尺寸通常以逻辑像素定义，需要乘以缩放因子才能在物理像素单位下使用。
            double scale = screen.Scaling;
            // Converts the window size to physical pixels so it can be compared with the working
            // area. For example, Width 200 at scale 1.5 gives 300.
            int logicalWindowWidth = (int)(this.Width * scale);
            int logicalWindowHeight = (int)(this.Height * scale);

            // 4. 初始化窗口的目标位置为传入的坐标
            int newX = p.X;
            int newY = p.Y;

            // 5. 检查并校正右侧边界：Right edge
            if (newX + logicalWindowWidth > screen.WorkingArea.Right)
            {
                // Example: p.X 1800, width 300, Right 1920; since 2100 > 1920, newX becomes 1620.
                newX = screen.WorkingArea.Right - logicalWindowWidth;
            }

            // 6. 检查并校正下侧边界：Bottom edge
            if (newY + logicalWindowHeight > screen.WorkingArea.Bottom)
            {
                newY = screen.WorkingArea.Bottom - logicalWindowHeight;
            }

            // 7. 检查并校正左侧边界：Left edge (处理极端情况：窗口大于屏幕)
            if (newX < screen.WorkingArea.X)
            {
                // Runs after the right-edge check, so a window wider than the working area ends up
                // pinned to the left edge.
                newX = screen.WorkingArea.X;
            }

            // 8. 检查并校正上侧边界：Top edge (处理极端情况：窗口大于屏幕)
            if (newY < screen.WorkingArea.Y)
            {
                newY = screen.WorkingArea.Y;
            }

            // 9. 将校正后的坐标设置给窗口
            Position = new PixelPoint(newX, newY);
        }


        Show();
    }

    private void StackPanel_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // The scroll viewer's height follows the panel's new height.
        scrollView.Height = e.NewSize.Height;
    }

    private void Window_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }

    private void Window_PointerMoved(object? sender, PointerEventArgs e)
    {
    }

    private void ItemControl_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // 阻止清空选中项
        e.Handled = true;
    }

    private void Button_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is RadioButton rbtn)
        {
            // The button's Name is used as the selected id.
            ViewModel!.SelectItemId = rbtn.Name;
            Hide();
            Topmost = false;
        }
    }


    private void Window_KeyDown(object? sender, KeyEventArgs e)
    {
        if (DataContext is not CreateMenuViewModel vm)
            return;

        if (e.Key == Key.Down || e.Key == Key.Up)
        {
            if (vm.SelectItem == null)
            {
                return;
            }

            // Finds the group holding the current selection by Btn.Id. Movement stays inside that
            // group and does not wrap. Up at index 0 leaves nextItem null, so the selection is
            // unchanged, but the key is still marked handled.
            var packageItem = vm.FilterGroups.FirstOrDefault(g => g.ToolBarButtonExts.Find(a => a.Btn.Id == vm.SelectItem.Btn.Id) != null);
            if (packageItem == null)
            {
                return;
            }

            ToolBarButtonExt? item = packageItem.ToolBarButtonExts.Find(a => a.Btn.Id == vm.SelectItem.Btn.Id);

            List<ToolBarButtonExt> items = packageItem.ToolBarButtonExts;
            int index = items.IndexOf(item);

            ToolBarButtonExt nextItem = null;

            if (e.Key == Key.Down && index < items.Count - 1)
            {
                nextItem = items[index + 1];
            }
            else if (e.Key == Key.Up && index > 0)
            {
                nextItem = items[index - 1];
            }

            // The selection change is posted at Background priority, so it runs after the current
            // key handling finishes.
            Dispatcher.UIThread.Post(() =>
            {
                if (nextItem != null)
                {
                    vm.SelectItem = nextItem;
                }
            }, DispatcherPriority.Background);

            e.Handled = true;
        }

        // Enter commits the current selection's id and hides the menu, as a click does.
        if (e.Key == Key.Enter && vm.SelectItem != null)
        {
            vm.SelectItemId = vm.SelectItem.Btn.Id;
            Hide();
            Topmost = false;
            e.Handled = true;
        }
    }

    void ScrollIntoView(Control item)
    {
        // Posted at Background priority, so scrolling and focusing wait until the current input
        // handling is done.
        Dispatcher.UIThread.Post(() =>
        {
            item.BringIntoView();
            item.Focus();
        }, DispatcherPriority.Background);
    }
    /// <summary>
    /// 递归查找所有Visual后代
    /// </summary>
    public IEnumerable<T> FindVisualDescendants<T>(Control parent) where T : Control
    {
        // A null parent yields nothing.
        if (parent == null) yield break;

        // Depth-first: a matching child is yielded before its own descendants, and a match does
        // not stop the search, so nested matches are returned too.
        foreach (var child in parent.GetVisualChildren())
        {
            // 如果子元素是目标类型，yield它
            if (child is T tChild)
            {
                yield return tChild;
            }

            // 如果子元素是Control，递归遍历它的子元素
            if (child is Control childControl)
            {
                foreach (var descendant in FindVisualDescendants<T>(childControl))
                {
                    yield return descendant;
                }
            }
        }
    }
}
