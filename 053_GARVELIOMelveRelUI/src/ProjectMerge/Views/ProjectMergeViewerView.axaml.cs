/*
 * Merge dialog window that binds to its view model and closes with OK on confirm. Any other close
 * goes through Window_Closing, which asks the user first. The isClosed flag lets the second,
 * confirmed close pass.
 */
using MelveRel.AppFrame.UI.ViewModels;
using System;
using Avalonia.Interactivity;
using Avalonia.Controls;

namespace GARVELIO.MelveRel.UI.ProjectMerge.Views
{
    public partial class ProjectMergeViewerView : Avalonia.ReactiveUI.ReactiveWindow<GARVELIO.MelveRel.UI.ProjectMerge.ViewModels.ProjectMergeViewerViewModel>
    {
        bool isClosed = false; //窗体是否已经关闭
        bool isConfirmClose = false; //窗体关闭确认

        public ProjectMergeViewerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the view model, then gives it the dock container, then calls Init, in that order.
        /// </summary>
        public ProjectMergeViewerView(GARVELIO.MelveRel.UI.ProjectMerge.ViewModels.ProjectMergeViewerViewModel vm) : this()
        {
            this.ViewModel = vm;
            // The as-cast leaves TabContainer null if the DataContext is not an IDockContainer.
            vm.TabContainer = this.tabContainer.DataContext as global::MelveRel.AppFrame.UI.UniDock.IDockContainer;
            vm.Init();
        }

        private void OK_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Set before Close so that Window_Closing lets this close go ahead without asking.
            isClosed = true;
            this.Close(Ursa.Controls.DialogResult.OK); //关闭对话框
        }

        private async void Cancel_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Leaves the flag false so that Window_Closing shows the discard prompt.
            isClosed = false;
            Close(); //关闭对话框
        }

        /// <summary>
        /// A Yes answer sets isClosed and closes again, so this handler runs a second time and lets
        /// the close through.
        /// </summary>
        private async void Window_Closing(object sender, Avalonia.Controls.WindowClosingEventArgs e)
        {
            if (isClosed)
            {
                e.Cancel = false;  //窗体已经关闭，不要再次关闭
                return;
            }
            // Cancel must be set before the await, because the closing event is decided when the
            // handler returns at its first await.
            e.Cancel = true;

            //当合并弹窗关闭时，没有点击确定按钮时，询问确认，如果确认，关闭窗口，不做任何结果保存。
            if (!isClosed)
            {
                 SysDialogResult result = await SysMessageBox.Show("如果您取消合并操作，“合并”对话框中显示的所有更改将被丢弃。你想继续吗??", "询问", SysMessageBoxButtons.YesNo, SysMessageBoxIcon.Question);
                if (result == SysDialogResult.Yes)  //是
                {
                    isClosed = true;
                    (sender as Window)?.Close();
                }
            }
        }


    }
}
