using Avalonia.Controls;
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
    public DiagramTreeView()
    {
        InitializeComponent();
        DataContext = new DiagramTreeViewModel();
        //注入树节点服务
        ProductTreeServiceProxyer.AddSubscriber(DataContext as DiagramTreeViewModel);
    }

    private void DiagramTree_DoubleTapped(object? sender, TappedEventArgs e)
    {
        ProductTreeServiceProxyer.Instance().ActivatedTree("Diagram");
        if (diagramTree.SelectedItem is MTreeNodeEntity node && !node.VirtualNode
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, node.DataId, out DataItem dataItem))
        {
            GlobalInterfaceController.Instance().MainViewOperate?.OpenForm(dataItem);
        }
    }
}
