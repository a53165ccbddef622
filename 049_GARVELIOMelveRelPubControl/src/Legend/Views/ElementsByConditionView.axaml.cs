/*
 * Tree-driven window: when a node is selected, it asks its view model for a content control
 * matching that node and shows it in a bordered area. On activation it subscribes to the view
 * model's RequestClose event and closes itself, passing that event's argument as the result. A
 * selection change first updates the caption and button state, then hands the outgoing content to
 * the view model, then installs the new one.
 */
using System;
using Avalonia.Controls;

using Avalonia.ReactiveUI;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl.Legend.ViewModels;
using static Avalonia.ReactiveUI.ReactiveWindow<GARVELIO.MelveRel.PubControl.Legend.ViewModels.ElementsByConditionViewModel>;

namespace GARVELIO.MelveRel.PubControl.Legend.Views;
public partial class ElementsByConditionView : ReactiveWindow<ElementsByConditionViewModel>
{
    public ElementsByConditionView()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            ViewModel.RequestClose += obj =>
            {
                this.Close(obj);
            };
        });
    }
    /// <summary>
    /// 选择变化
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void TreeView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        var selectedNode = this.Tree_Model.SelectedItem as MTreeNodeEntity;
        // Clearing the selection, or selecting an item that is not an MTreeNodeEntity, leaves the
        // current content unchanged.
        if (selectedNode is not null)
        {
            //更新选择节点
            SetTreeModelSelectedNode(selectedNode);
        }
    }
    public void SetTreeModelSelectedNode(MTreeNodeEntity? selectedNode)
    {
        if (ViewModel is null)
            return;
        try
        {
            //设置标题及按钮状态
            ViewModel.SetCaptionAndBtnEnable(selectedNode);
            var valContentUI = ViewModel.GetContentUIByTreeNodeData(selectedNode);//返回一个对应的数据内容UI（用于显示对应的节点内容）
            // The outgoing content is captured before the border is cleared so the view model
            // still receives it.
            var currentContent = this.border_ContentUI.Child;//保存当前显示的UI内容  
            ViewModel.RefreshCallExpressionSpecificationDatas(currentContent);//刷新调用表达式规格数据    
            // If no content UI is returned, the area stays empty.
            this.border_ContentUI.Child = null;
            if (valContentUI is not null)
            {
                // The content control carries its node in Tag.
                valContentUI.Tag = selectedNode;
                valContentUI.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                valContentUI.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
                this.border_ContentUI.Child = valContentUI;
                ViewModel.ContentUI = valContentUI;
            }
        }
        catch (Exception ex)
        {
            // Errors are only written to the console, and the content area may be left cleared.
            Console.WriteLine("依赖准则TreeView_SelectionChanged异常:" + ex.Message);
        }
    }
}
