/*
 * Designer partial of the merge viewer window; it holds one static view model shared by all
 * instances and defines empty click and closing handlers.
 */
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;

namespace GARVELIO.MelveRel.UI.ProjectMerge.Views.Designers
{
    /// <summary>
    /// 基线版本选择页面!
    /// </summary>
    public partial class ProjectMergeViewerView_Designer
    {
        /// <summary>
        /// Static readonly, so it is built once for the type and shared by every instance of this
        /// partial.
        /// </summary>
        private static readonly ProjectMergeViewerViewModel mainViewModel = new ProjectMergeViewerViewModel();
        public ProjectMergeViewerView_Designer()
        {

        }

        private void OK_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Left empty here; the closing confirmation runs in ProjectMergeViewerView.
        /// </summary>
        private async void Window_Closing(object sender, Avalonia.Controls.WindowClosingEventArgs e)
        {

        }
    }
}
