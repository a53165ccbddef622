/*
 * A dialog for choosing a base project file and confirming a comparison against another project
 * path. The view-model constructor binds its model and calls InitData on it. Browse fills the base
 * path box. Compare closes the dialog with OK only when the base path is set and differs from the
 * compare path. Otherwise it shows a prompt and stays open.
 */
using MelveRel.Collaboration.Impl.BranchViewModels;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using Avalonia.Interactivity;
using System;


namespace MelveRel.Collaboration.Impl
{
    /// <summary>
    /// 版本对比页面
    /// </summary>
    public partial class BranchCompareView : ReactiveWindow<BranchCompareViewModel>
    {
        public BranchCompareView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the controls exist before ViewModel is set
        /// and InitData runs.
        /// </summary>
        public BranchCompareView(BranchCompareViewModel vm) : this()
        {
            ViewModel = vm;
            vm.InitData();
        }

        private async void BtnBase_Click(object sender, RoutedEventArgs e)
        {
            var selctPath = await CommonServiceProvider.GetService<IFileOperateService>().OpenFileAsync("请选择工程文件", "工程文件|*.garvelio");
            // A null or empty result leaves the existing base path untouched.
            if (!string.IsNullOrEmpty(selctPath))
            { this.txt_Base.Text = selctPath; }
        }
        private void Compare_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txt_Base.Text))
            {
                SysMessageBox.Show("基准工程不能为空！请选择基准工程后进行对比。", "提示", SysMessageBoxButtons.OK, null);
                return;
            }
            // This is a plain string equality check, so the same file written with different case
            // or separators passes as different.
            if (this.txt_Compare.Text == this.txt_Base.Text)
            {
                SysMessageBox.Show("所选工程与当前工程为同一工程，请选择不同工程对比", "提示", SysMessageBoxButtons.OK, null);
                return;
            }
            // The OK result tells the caller that the comparison was confirmed; Cancel closes
            // without passing a result.
            this.Close(Ursa.Controls.DialogResult.OK);
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
