/*
 * Code-behind for a menu and toolbar view. On construction it registers itself as the global
 * IMenuViewOperate, so other code can enable, hide, re-caption and set tooltips on its controls by
 * name. Double-tapping a node entry switches projects in this order: record the current project,
 * activate the new key, close storage, load the new project, then reset the tree and views.
 * Opening the project submenu asks the view model to rebuild its list.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.CommonClass;
using System.Collections.Generic;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia;

namespace GARVELIO.MelveRel.App.Views
{
    public partial class MenuView : UserControl, IMenuViewOperate
    {
        public MenuView()
        {
            this.InitializeComponent();
            // Each construction overwrites the global reference, so the interface always routes to
            // the most recently created MenuView.
            GlobalInterfaceController.Instance().MenuViewOperate=this;
        }

        /// <summary>
        /// The list is rebuilt every time the submenu opens, not only once.
        /// </summary>
        private void ProjectSwitch_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.MenuViewModel)?.RefreshListDataSource();
        }

        private void Border_DoubleTapped(object sender, TappedEventArgs e)
        {
            // Entries whose DataContext is not an MTreeNodeEntity are ignored.
            if ((sender as Border).DataContext is not MTreeNodeEntity selectedItemTag)
            {
                return;
            }
            var selectedProject = selectedItemTag.Id;
            // Double-tapping the already active project returns before any progress dialog or
            // reload.
            if (SwitchProjectsService.Instance().ProjectKey == selectedProject)
            {
                return;
            }
            ProgressService.Instance().Show("打开工程", "正在加载工程数据...");
            //第一步 记录当前工程视图操作记录
            SwitchProjectsService.Instance().RecordProject();
            SwitchProjectsService.Instance().ActivatedProject(selectedProject);
            DataStorageService.Instance().CloseProject(false);
            //第四步 加载新的工程
            var curProjectChanged = DataStorageService.Instance().ChangeProject();
            //第五步刷新树形管理
            if (curProjectChanged)
            {
                // Mode, tree and open views are reset only when ChangeProject reports a change,
                // and the tree is then loaded with an empty node list.
                DataStorageService.Instance().ResetProjectMode(ProjectMode.ModelingMode);
                ProductTreeServiceProxyer.Instance().ClearTreeNode();
                GlobalInterfaceController.Instance().MainViewOperate.CloseAllView("");
                ProductTreeServiceProxyer.Instance().SwitchProjectLoadTreeData(new List<MTreeNodeEntity> { }, "", null);
            }            
            // The progress dialog closes and bindings reset even when ChangeProject returned
            // false.
            ProgressService.Instance().Close();
            GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
        }
        #region 实现接口
        void IMenuViewOperate.SetButtonState(string btnName, bool enabled, bool visible)
        {
            // A name that matches no control is silently ignored.
            if (this.FindControl<Control>(btnName) is Control btn)
            {
                (btn as InputElement).IsEnabled = enabled;
                (btn as Visual).IsVisible = visible;
            }
        }

        void IMenuViewOperate.SetUndoRedoToolTip(string toolTip, bool isUndo)
        {
            if (isUndo)
            {
                ToolTip.SetTip(BtnUndo, toolTip);
            }
            else
            {
                ToolTip.SetTip(BtnRedo, toolTip);
            }
        }

        void IMenuViewOperate.ResetButtonCaption(string btnKey, string newCaption, bool visible)
        {
            // The name is tried as a DropDownButton first, where the caption becomes a tooltip.
            // Next it is tried as a MenuItem, where the caption becomes the header, and then as a
            // Button, where it becomes the content. The first match returns, and other control
            // types are left unchanged.
            if (this.FindControl<Control>(btnKey) is Control btn)
            {
                if (btn is DropDownButton item)
                {
                    item.IsVisible = visible;
                    ToolTip.SetTip(item, newCaption);
                    return;
                }
            }
            if (this.FindControl<Control>(btnKey) is Control menu)
            {
                if (menu is MenuItem item)
                {
                    item.Header = newCaption;
                    (menu as Visual).IsVisible = visible;
                    return;
                }
            }
            if (this.FindControl<Control>(btnKey) is Control b)
            {
                if (b is Button btnCaption)
                {
                    btnCaption.Content = newCaption;
                    (b as Visual).IsVisible = visible;
                }
            }
        }

        void IMenuViewOperate.HidePopup(string name)
        {
            // Focus moves to the separator before the lookup, so it happens even when no Button
            // with that name exists. The popup is closed only if the button sits inside a
            // FlyoutPresenter whose parent is a Popup.
            toolBarSeparator.Focus(NavigationMethod.Unspecified);
            if (this.FindControl<Control>(name) is not Button btn) return;
            var flyout = btn.FindAncestorOfType<FlyoutPresenter>();
            if (flyout?.Parent is Popup popup)
            {
                popup.Close();
            }
        }
        #endregion
    }

}
