/*
 * Connects a single-selection tree and list view to its SingleSelectionViewModel and forwards user
 * actions to it. When the DataContext becomes that view model, the tree's item-expanded event is
 * routed to the view model's handler. Hovering a node sets the view model's tooltip text, and
 * double-tapping a list item or tree node passes the node's DataId to the view model's
 * DoubleClickedTreeNode callback. On load, the search box takes focus with the caret at the end.
 */
using System;

using DynamicData;
using ReactiveUI;
using Newtonsoft.Json;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Layout;

using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl.ViewModels;

using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;

namespace GARVELIO.MelveRel.PubControl.Views;

/// <summary>
/// 显示公共控件的方法
/// </summary>
public partial class SingleSelectionView: UserControl
{
    public SingleSelectionView()
    {
        this.InitializeComponent();
        this.DataContextChanged += SingleSelectionView_DataContextChanged;
    }

    private void SingleSelectionView_DataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is not SingleSelectionViewModel viewModel)
            return;

        // Listening on both Bubble and Direct routes lets expansions of nested TreeViewItems reach
        // the view model through the tree.
        centralTree.AddHandler(TreeViewItem.ExpandedEvent, viewModel.TreeNodeExpandedEvent, 
               RoutingStrategies.Bubble | RoutingStrategies.Direct);
    }

    public void InitEvent()
    {
        // Makes the same registration as the DataContextChanged handler, but casts the DataContext
        // directly.
        centralTree.AddHandler(TreeViewItem.ExpandedEvent, (DataContext as SingleSelectionViewModel).TreeNodeExpandedEvent,
                RoutingStrategies.Bubble | RoutingStrategies.Direct);
    }

    private void Border_PointerEntered(object? sender, PointerEventArgs e)
    {
        //鼠标移动到列表上面，判断是否显示提示：仅当树形节点没有选择对象时显示
        if (sender is Border brd)
        {
            var tag = brd.DataContext as MTreeNodeEntity;
            if (tag != null)
            {
                var viewmod = this.DataContext as SingleSelectionViewModel;
                if (viewmod != null)
                {
                    // The placeholder node, with an empty DataId and the name "未指明", shows its own
                    // name. Every other node gets its qualified name from the current work.
                    if (string.IsNullOrEmpty(tag.DataId) && tag.Name == "未指明")
                    {
                        viewmod.CurrentToolTip = "未指明";
                    }
                    else
                    {
                        viewmod.CurrentToolTip = SingleApp.Instance().CurrentWork.QualifiedName(tag.DataId);
                    }
                }
            }
        }
    }

    private void ListBox_DoubleTapped(object? sender, TappedEventArgs e)
    {
        //当双击列表数据时，调用确定处理
        if (sender is ListBox list)
        {
            //选择的列表对象
            var item = list.SelectedItem as MTreeNodeEntity;
            if (item != null)
            {
                var viewmod = this.DataContext as SingleSelectionViewModel;
                if (viewmod != null)
                {
                    // The view model handles the focused node first, and only then is the optional
                    // callback invoked with the item's DataId.
                    viewmod.OnDoubleClickFocusedNode(item);
                    if (viewmod.DoubleClickedTreeNode != null)
                        //调用从列表双击树形节点的回调方法
                        viewmod.DoubleClickedTreeNode(item?.DataId);
                }
            }
        }
    }

    private void Border_DoubleTapped_1(object? sender, TappedEventArgs e)
    {
        //当双击树形数据时，调用确定处理
        var viewmod = this.DataContext as SingleSelectionViewModel;
        // Uses the view model's SelectedEntity rather than the tapped border, so nothing fires
        // when no node is selected.
        if (viewmod != null && viewmod.SelectedEntity != null)
        {
            if (viewmod.DoubleClickedTreeNode != null)
                viewmod.DoubleClickedTreeNode(viewmod.SelectedEntity.DataId);
        }
    }

    private void Control_OnLoaded(object? sender, RoutedEventArgs e)
    {
        // Posting at Render priority delays the focus until the control is laid out.
        Dispatcher.UIThread.Post(() =>
        {
            TxtSearch.Focus();
            
            // Puts the caret after the existing text, or at 0 when Text is null. Setting
            // SelectionEnd equal to SelectionStart leaves no text selected.
            TxtSearch.SelectionStart = TxtSearch.Text?.Length ?? 0;
            TxtSearch.SelectionEnd = TxtSearch.SelectionStart;
        }, Avalonia.Threading.DispatcherPriority.Render);
    }
}
