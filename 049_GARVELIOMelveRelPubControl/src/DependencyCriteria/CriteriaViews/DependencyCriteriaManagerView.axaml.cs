/*
 * Shows a tree of dependency-criteria nodes and swaps an editor control into a bordered content
 * area whenever the selection changes. The TreeView handler passes the selected node to
 * SetTreeModelSelectedNode, which asks the bound view model for the caption, button state and a
 * content control for that node, then gives the outgoing control to the view model before
 * replacing it. OK lets the view model finish, then closes the window with a dictionary holding
 * CallExpressionDatas under "data" and DisplayText under "text"; Cancel closes with no result.
 * Without a view model, selection changes and OK do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Data.Converters;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService.Converters;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using Avalonia.VisualTree;
using Avalonia.ReactiveUI;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews
{
    /// <summary>
    /// 依赖准则管理视图类
    /// 提供依赖准则的树形显示和内容展示功能
    /// 支持动态加载不同类型的准则编辑界面
    /// </summary>
    
    public partial class DependencyCriteriaManagerView : ReactiveWindow<DependencyCriteriaManagerViewModel>
    {
        /// <summary>
        /// 构造函数 - 初始化视图
        /// </summary>
        public DependencyCriteriaManagerView()
        {
            // This constructor leaves ViewModel unset, so a view model must be assigned before
            // selection or OK have any effect.
            this.InitializeComponent();
        }

        /// <summary>
        /// 带参数的构造函数 - 初始化视图并绑定ViewModel
        /// </summary>
        /// <param name="vm">依赖准则管理视图模型实例</param>
        public DependencyCriteriaManagerView(DependencyCriteriaManagerViewModel vm)
        {
            this.InitializeComponent();
            
            // 绑定ViewModel
            this.ViewModel = vm;
   
            if (vm.TreeModelDataSource?.Count > 0)
            {
                var getmodelviewtReadTrees = vm.TreeModelDataSource.ToList();
            }
        }
        
        /// <summary>
        /// TreeView选择改变事件处理 - 加载对应的内容UI
        /// 根据选中的节点类型动态加载相应的编辑界面
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">事件参数</param>
        private void TreeView_SelectionChanged(object sender, Avalonia.Controls.SelectionChangedEventArgs e)
        {
            // A non-node item or a cleared selection gives null here, and the current editor then
            // stays on screen.
            MTreeNodeEntity? selectedNode = Tree_Model.SelectedItem as MTreeNodeEntity;
            if (selectedNode != null)
            {
                SetTreeModelSelectedNode(selectedNode); // 设置TreeModel选中节点
            }
        }

        /// <summary>
        /// 设置TreeModel选中节点
        /// 根据选中的节点设置对应的内容UI
        /// </summary>
        /// <param name="selectedNode">选中的节点</param>
        public void SetTreeModelSelectedNode(MTreeNodeEntity selectedNode)
        {
            // 确保ViewModel存在
            if (this.ViewModel != null)
            {
                // Any exception from the view model is caught and logged, so the window stays
                // open. If the failure comes before the border is cleared, the previous editor
                // remains visible.
                try
                {
                    // 根据选中的节点设置标题和按钮状态
                    ViewModel.SetCaptionAndBtnEnable(selectedNode);
                    // 根据节点数据获取对应的内容UI
                    var newContentUI = ViewModel.GetContentUIByTreeNodeData(selectedNode);

                    // 刷新并清空之前的内容UI
                    var tc = this.border_ContentUI.Child;
                    // The outgoing control is handed over while it is still the border's child, so
                    // this call must come before the border is cleared.
                    ViewModel.RefreshCallExpressionSpecificationDatas(tc);
                    // The border is cleared even when no new control comes back, so a node without
                    // an editor shows an empty area rather than the previous node's editor.
                    this.border_ContentUI.Child = null;

                    // 如果有新的内容UI，设置Tag和对齐方式后显示
                    if (newContentUI != null)
                    {
                        // 将节点数据绑定到UI控件上，切换节点后点击创建时使用
                        newContentUI.Tag = selectedNode;
                        // 设置内容UI在容器中的对齐方式为拉伸
                        
                        newContentUI.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
                        // Stretching on both axes makes the editor fill the border instead of
                        // sizing to its content.
                        newContentUI.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch;

  
                        // 显示内容UI到容器中
                        this.border_ContentUI.Child = newContentUI;
                    }
                   
                }
                catch (Exception ex)
                {
                    // Only the message is written, so the stack trace is lost.
                    Console.WriteLine($"依赖准则TreeView_SelectionChanged异常:{ex.Message}");
                }
            }
        }

        /// <summary>
        /// 确定按钮点击事件处理
        /// 执行确认操作并关闭窗口
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">事件参数</param>
        private async void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the sender is a Button.
            if (sender is Button button)
            {
                // 执行ViewModel中的确认操作
                if (this.ViewModel != null)
                {
                    // SureClick runs before the two values are read, so the dictionary holds the
                    // state as it stands after it.
                    ViewModel.SureClick();
                    Dictionary<string, object> resultData = new Dictionary<string, object>();
                    resultData["data"] = ViewModel.CallExpressionDatas;
                    resultData["text"] = ViewModel.DisplayText;
                    // The dictionary becomes the dialog result returned to whoever awaits this
                    // window.
                    this.Close(resultData);
                }
  
            }
        }

        /// <summary>
        /// 取消按钮点击事件处理
        /// 关闭窗口不执行任何操作
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">事件参数</param>
        private void Button_Click_Canel(object sender, RoutedEventArgs e)
        { 
                // Closing without an argument gives an awaiting caller a null result, which lets
                // it tell Cancel apart from OK.
                this.Close(); // 关闭依赖准则管理窗口
        }
    }
}
