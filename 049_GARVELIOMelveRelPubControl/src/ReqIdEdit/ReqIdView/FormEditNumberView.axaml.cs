/*
 * Dialog for entering an element ID: the OK handler checks the text in txt_CustomID against its
 * view model in a fixed order and closes with OK only when every check passes. It rejects empty
 * text, applies RegexId only to non-custom IDs, builds ElementID, then asks
 * VerificationValueIsSuccess about duplicates. Each failure shows a message box and leaves the
 * window open.
 */
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdViewModel;

namespace GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdView
{
    /// <summary>
    ///元素标识编辑窗口
    /// </summary>
    public partial class FormEditNumberView : ReactiveWindow<FormEditNumberViewModel>
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public FormEditNumberView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vm">视图模型</param>
        public FormEditNumberView(FormEditNumberViewModel vm)
        {
            this.InitializeComponent();
            // The OK handler reads the view model back through DataContext, not through this
            // property.
            this.ViewModel = vm;
        }
        #endregion

        #region 事件响应

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // If DataContext holds no FormEditNumberViewModel, clicking OK does nothing and
                // the window stays open.
                FormEditNumberViewModel vm = this.DataContext as FormEditNumberViewModel;
                if (vm != null)
                {
                    string elementID = this.txt_CustomID.Text;
                    if (string.IsNullOrEmpty(elementID))
                    {
                        // The message box is queued and not awaited, so the return below runs at
                        // once and the dialog stays open for another try.
                        Dispatcher.UIThread.InvokeAsync(async () =>
                        {
                            await SysMessageBox.Show("元素ID不能为空！", "提示", null);
                        });
                        return;
                    }

                    if (!vm.IsCustomID && !vm.RegexId(elementID))
                    {
                        Dispatcher.UIThread.InvokeAsync(async () =>
                        {
                            await SysMessageBox.Show("请输入符合条件字符！", "提示", null);
                        });
                        return;
                    }

                    // For a non-custom ID, with prefix "A" and typed text "12", ElementID becomes
                    // "A12". It is written before the duplicate check, so a rejected value stays
                    // in the view model.
                    vm.ElementID = vm.IsCustomID ? elementID : vm.NoCustomModelPrefix + elementID;

                    if (!vm.VerificationValueIsSuccess(vm.ElementID))
                    {
                        Dispatcher.UIThread.InvokeAsync(async () =>
                        {
                            await SysMessageBox.Show("同一层级下数据编号不能重复，请重新设置！", "提示", null);
                        });
                        return;
                    }

                    this.Close(DialogResult.OK);
                }
            }
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            // Cancel does not clear an ElementID written by an earlier rejected OK attempt.
            this.Close(DialogResult.Cancel);
        }
        #endregion
    }
}
