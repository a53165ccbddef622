/*
 * Code-behind that ties the diagram canvas and its toolbar to a ModelingDesignViewModel. InitUI
 * hands the canvas and life header to the view model and then shows the diagram. Toolbar buttons
 * put a button Id in the canvas Tag and a CreatingParam built from its MapType; extension buttons
 * open a menu of same-MarkId variants that can replace the toolbar slot's DataContext. The
 * isClickExt flag makes the next Button_Click after an extension click return early, and isInside,
 * driven by pointer enter and exit, keeps the sidebar open when the canvas loses focus. The size
 * handlers keep the scroll viewers and the view model's grid size equal to their panels.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using MelveRel.AppFrame.UI.Views;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Controls;
using MelveRel.DiagramMap.Core.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.ShortcutService.Models;
using GARVELIO.MelveRel.UI.DiagramModeling;

namespace GARVELIO.MelveRel.UI.Views;

public partial class ModelingDesignView : BaseChildView
{
    public ModelingDesignView()
    {
        InitializeComponent();

        // This runs after InitializeComponent because the named controls exist only once the
        // markup is loaded.
        diagramView.Background = Avalonia.Media.Brush.Parse("#E6E6E6");
        splitter.Background = Avalonia.Media.Brush.Parse("#E6E6E6");
    }
    private void Drop(object? sender, DragEventArgs e)
    {
        var text = e.Data.Get(DataFormats.Text); // 获取拖放的文本
        RemoveDraggingBorder(); // 处理拖放逻辑
        // Marking the drop handled stops it from reaching later handlers that skip handled events.
        e.Handled = true; // 标记事件已处理
    }


    private void RemoveDraggingBorder()
    {
    }



    /// <summary>
    /// 初始化UI事件
    /// </summary>
    public override void InitUI()
    {
        // Nothing is wired until DataContext is the view model, so calling this earlier has no
        // effect.
        if (DataContext is ModelingDesignViewModel viewModel)
        {
            // Drops that reach this view are passed to the canvas's own OnDrop.
            AddHandler(DragDrop.DropEvent, diagram.OnDrop);
            viewModel.CurrentCanvas = diagram;
            viewModel.CurrentLifeHeader = lifeHeader;
            // The canvas and life header are assigned first because ShowDiagram is called after
            // them.
            viewModel.ShowDiagram();
        }
    }

    /// <summary>
    /// Set by the extension button so the next Button_Click only clears it and returns.
    /// </summary>
    bool isClickExt = false;
    private void Button_Click(object? sender, RoutedEventArgs e)
    {
        if (isClickExt)
        {
            isClickExt = false;
            return;
        }
        if (DataContext is ModelingDesignViewModel viewModel)
        {
            if (sender is Button btn)
            {
                if (btn.DataContext is ToolBarButtonExt barButton)
                {
                    //设置后台当前按钮
                    viewModel.CurrentCanvas.Tag = barButton.Btn.Id;//记录当前操作按钮的ID
                    // The Tag keeps the button Id, while CreatingParam pairs the button's MapType
                    // with an empty string.
                    viewModel.CurrentCanvas.CreatingParam = new CreateingParam(barButton.Btn.MapType, "");
                    viewModel.IsSideBarCreateElement = false;
                    barButton.IsSelected = true;
                    // Picking a creation tool clears the pointer and hand modes.
                    viewModel.MouseButtonSelected = false;
                    viewModel.MouseHandSelected = false;
                    //重设选择状态
                    foreach (var group in viewModel.ToolBarGroups)
                    {
                        // After this loop the clicked button is the only one selected across all
                        // groups.
                        foreach (var button in group.ToolBarButtonExts)
                        {
                            if (button != barButton)
                            {
                                button.IsSelected = false;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 更新ToolBarPanel的高度
    /// </summary>
    private void ToolBarPanel_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // The scroll viewer is 32 px shorter than the panel, with a floor of 32: a 200 px panel
        // gives 168, and a 20 px panel gives 32.
        scrollView.Height = e.NewSize.Height > 32 ? (e.NewSize.Height - 32) : 32;
    }

    private void DiagramPanel_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        scrollDiagram.Height = e.NewSize.Height;
        scrollDiagram.Width = e.NewSize.Width;

        if (DataContext is ModelingDesignViewModel viewModel)
        {
            // The view model gets the same size so it can use the visible grid area.
            viewModel.DiagramGridWidth = e.NewSize.Width;
            viewModel.DiagramGridHeight = e.NewSize.Height;
        }
    }

    private void Popup_Opened(object? sender, EventArgs e)
    {
        // The offsets come from the selection, so with no selection the popup keeps its previous
        // offsets.
        if (diagram.Selection == null)
            return;
        // Point [1] of the scaled scene position anchors the popup, which is placed 45 px to its
        // right and at the same height.
        this.SidebarPopup.HorizontalOffset = (double)this.diagram.GetScaleDiagramPt(this.diagram.Selection.GetScenePos(false))[1].X + 45.0;
        this.SidebarPopup.VerticalOffset = (double)this.diagram.GetScaleDiagramPt(this.diagram.Selection.GetScenePos(false))[1].Y;
    }
    /// <summary>
    /// True while the pointer is over the button that uses the enter and exit handlers below.
    /// </summary>
    bool isInside = false;

    /// <summary>
    /// 工具条扩展按钮点击
    /// </summary>
    private void Button_Click_1(object? sender, RoutedEventArgs e)
    {
        // This is set before any checks, so the next Button_Click returns even if no menu is
        // shown.
        isClickExt = true;
        if (this.DataContext is ModelingDesignViewModel && sender is Button)
        {
            Button btn = sender as Button;
            ToolBarButtonExt barButton;
            if (btn.DataContext is ToolBarButtonExt)
            {
                barButton = btn.DataContext as ToolBarButtonExt;
                ModelingDesignViewModel dataContext = (ModelingDesignViewModel)DataContext;
                // The first group holding a button with this MarkId is found, and then every
                // button in that group with the same MarkId, including the clicked one.
                List<ToolBarButtonExt> list = dataContext.ToolBarGroups.ToList().Find((ToolBarGroupExt a) => a.ToolBarButtonExts.Find((ToolBarButtonExt b) => b.Btn.MarkId == barButton.Btn.MarkId) != null).ToolBarButtonExts.FindAll((ToolBarButtonExt a) => a.Btn.MarkId == barButton.Btn.MarkId);
                ContextMenu contextMenu = new ContextMenu();
                contextMenu.FontSize = 13.0;
                foreach (ToolBarButtonExt button in list)
                {
                    contextMenu.Items.Add(new MenuItem
                    {
                        Header = button.Btn.Name,
                        Icon = new Image
                        {
                            Source = ProductImageService.Instance().GetImageByUrl(button.Btn.Icon)
                        },
                        Command = ReactiveUI.ReactiveCommand.Create(delegate
                        {
                            // The button now in the slot, found as the DataContext of the sender's
                            // grandparent, is hidden before the chosen variant takes its place.
                            if (sender is Avalonia.Controls.Button)
                            {
                                (((sender as Avalonia.Controls.Button).Parent.Parent.DataContext) as ToolBarButtonExt).IsVisible = false;
                            }
                            // After the swap, the chosen variant sets the canvas Tag and
                            // CreatingParam in the same way as Button_Click.
                            ChangeToolBarBtn(btn, button);
                            dataContext.CurrentCanvas.Tag = button.Btn.Id;
                            dataContext.CurrentCanvas.CreatingParam = new CreateingParam(button.Btn.MapType, "");
                            button.IsSelected = true;
                        })
                    });
                }
                contextMenu.PlacementTarget = btn;
                contextMenu.Placement = PlacementMode.Pointer;
                contextMenu.Open(btn);
                // Opening the menu clears every selection, and one returns only when a menu item
                // is picked.
                foreach (ToolBarGroupExt toolBarGroup3 in dataContext.ToolBarGroups)
                {
                    foreach (ToolBarButtonExt toolBarButtonExt in toolBarGroup3.ToolBarButtonExts)
                    {
                        toolBarButtonExt.IsSelected = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 修改当前工具条按钮图标和id
    /// </summary>
    /// <param name="toolBarButton">单个工具条扩展按钮</param>
    /// <param name="menuButton">上下文菜单按钮</param>
    private void ChangeToolBarBtn(Avalonia.Controls.Button toolBarButton, ToolBarButtonExt menuButton)
    {
        menuButton.IsVisible = true;
        // This assumes the button's grandparent carries the slot's DataContext, so replacing it
        // rebinds the whole slot to the variant.
        toolBarButton.Parent.Parent.DataContext = menuButton;
    }
    private void ComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (this.DataContext is ModelingDesignViewModel)
        {
            ModelingDesignViewModel dataContext = (ModelingDesignViewModel)this.DataContext;
            // The font-size change is handled by the view model.
            dataContext.cbxFontSize_EditValueChanged();
        }
    }

    /// <summary>
    /// 画布获得焦点
    /// </summary>
    private void Diagram_GotFocus(object? sender, GotFocusEventArgs e)
    {
        // Shortcut lookup switches to the modeling-diagram region while the canvas has focus.
        KeyBindingLibraryInitializer.RegionManager.CurrentRegion = RegionType.ModelingDiagram;
    }

    private void Diagram_OnLostFocus(object? sender, RoutedEventArgs e)
    {
        // The sidebar hides on focus loss unless the pointer is over the tracked button, so
        // clicking that button doesn't close it first.
        if (!isInside)
        {
            if (DataContext is ModelingDesignViewModel viewModel)
            {
                viewModel.IsShowSidebar = false;
            }
        }
    }

    private void Btn_OnPointerExited(object? sender, PointerEventArgs e)
    {
        isInside = false;
    }

    private void Btn_OnPointerEntered(object? sender, PointerEventArgs e)
    {
        isInside = true;
    }


    private void Button_DoubleTapped(object? sender, TappedEventArgs e)
    {
        if (DataContext is ModelingDesignViewModel viewModel)
        {
            // A double tap keeps the canvas in creation mode and clears the pointer mode.
            viewModel.CurrentCanvas.ContinueCreating = true;
            viewModel.MouseButtonSelected = false;
        }
    }

    private void MouseButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ModelingDesignViewModel viewModel)
        {
            // These four handlers each set exactly one of the four mouse-mode flags and clear the
            // other three.
            viewModel.MouseHandSelected = false;
            viewModel.MouseButtonSelected = true;
            viewModel.MouseCompactSelected = false;
            viewModel.MouseExpandSelected = false;
        }
    }

    private void HandButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ModelingDesignViewModel viewModel)
        {
            viewModel.MouseHandSelected = true;
            viewModel.MouseButtonSelected = false;
            viewModel.MouseCompactSelected = false;
            viewModel.MouseExpandSelected = false;
        }
    }

    private void CompressionSpace_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ModelingDesignViewModel viewModel)
        {
            viewModel.MouseHandSelected = false;
            viewModel.MouseButtonSelected = false;
            viewModel.MouseCompactSelected = true;
            viewModel.MouseExpandSelected = false;
        }
    }

    private void ExpandSpace_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ModelingDesignViewModel viewModel)
        {
            viewModel.MouseHandSelected = false;
            viewModel.MouseButtonSelected = false;
            viewModel.MouseCompactSelected = false;
            viewModel.MouseExpandSelected = true;
        }
    }
}
