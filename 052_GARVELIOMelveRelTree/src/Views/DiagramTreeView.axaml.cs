/*
 * Shows the diagram model tree and reacts to two pointer gestures on it. The constructor creates
 * the view model and registers it with the tree service proxy. A right-press on a node marks the
 * diagram tree as active, focuses that node and opens a context menu that the view model builds
 * for it. A double-tap looks up the selected node's data item in the current work and asks the
 * main view to open it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Tree.ViewModels;

namespace GARVELIO.MelveRel.Tree.Views;

/// <summary>
/// 图表模型树：按图表类型分组列出工程中的图表，双击打开图表
/// </summary>
public partial class DiagramTreeView : UserControl
{
    /// <summary>
    /// Holds the menu opened last, so the next right-press can close it first and this view keeps
    /// at most one menu open.
    /// </summary>
    private ContextMenu? contextMenu;

    public DiagramTreeView()
    {
        InitializeComponent();
        DataContext = new DiagramTreeViewModel();
        //注入树节点服务
        ProductTreeServiceProxyer.AddSubscriber(DataContext as DiagramTreeViewModel);
    }

    /// <summary>
    /// 右键菜单：右键的节点成为焦点节点，并打开它的树菜单（同工程模型树）
    /// </summary>
    private void Node_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if ((sender as Control)?.DataContext is MTreeNodeEntity node
            && e.GetCurrentPoint(null).Properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed)
        {
            // "Diagram" is the same string as nameof(WindowKey.Diagram), which is the value the
            // active-tree key is compared against.
            ProductTreeServiceProxyer.Instance().ActivatedTree("Diagram");
            (DataContext as DiagramTreeViewModel).FocusedNodeEntity = node;
            contextMenu?.Close();
            // The pointer position is taken relative to the tree and then converted to screen
            // coordinates before the view model builds the menu.
            contextMenu = (DataContext as DiagramTreeViewModel).CreateMenuForSingleNode(node, diagramTree.PointToScreen(e.GetPosition(diagramTree)));
            contextMenu.Placement = PlacementMode.Pointer;
            contextMenu.Open(sender as Control);
        }
    }

    private void DiagramTree_DoubleTapped(object? sender, TappedEventArgs e)
    {
        ProductTreeServiceProxyer.Instance().ActivatedTree("Diagram");
        // Nothing opens for a virtual node, or for a node whose DataId has no data item in the
        // current work.
        if (diagramTree.SelectedItem is MTreeNodeEntity node && !node.VirtualNode
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, node.DataId, out DataItem dataItem))
        {
            GlobalInterfaceController.Instance().MainViewOperate?.OpenForm(dataItem);
        }
    }
}
