/*
 * Lets the central and diagram tree view models change the visible tab by subscribing to their
 * tab-switch requests and setting the tab control's selected index.
 */
using Avalonia.Controls;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree;

namespace GARVELIO.MelveRel.Tree.Views;

public partial class TreeContainerView : UserControl
{
    public TreeContainerView()
    {
        // Markup loads first so the named controls exist; each subscription happens only if that
        // control's DataContext already holds the expected view model at this point.
        InitializeComponent();
        
        // 订阅TabControl切换请求事件
        if (centralTree?.DataContext is CentralTreeViewModel centralVm)
        {
            centralVm.SwitchTabRequested += OnSwitchTabRequested;
        }
        if (diagramTree?.DataContext is DiagramTreeViewModel diagramVm)
        {
            diagramVm.SwitchTabRequested += OnSwitchTabRequested;
        }
    }
    
    /// <summary>
    /// 处理TabControl自动切换请求
    /// </summary>
    private void OnSwitchTabRequested(int index)
    {
        tabControl.SelectedIndex = index;
    }
}
