/*
 * Backs the export-to-web dialog. SelectPathCommand fills FolderPath from a folder picker, and
 * ExportToHtmlView calls Export when OK is pressed. It closes with true only when Export returns
 * true and shows its error text otherwise.
 */
using System.Reactive;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using ReactiveUI;

namespace GARVELIO.MelveRel.ExportHtml.ViewModels
{
    /// <summary>
    /// 导出网页窗口：选择文件夹，再由 ExportHtmlService 把当前工程写成网页。
    /// (The first commit opens this dialog from the menu but ships only the service; this is the
    /// plainest view model for it.)
    /// </summary>
    public class ExportToHtmlViewModel : global::MelveRel.AppFrame.UI.ViewModels.ViewModelBase
    {
        private string folderPath;
        public string FolderPath
        {
            get { return folderPath; }
            set { this.RaiseAndSetIfChanged(ref folderPath, value); }
        }

        /// <summary>
        /// The file name starts as "index.html" and can be edited; an empty or whitespace name
        /// makes Export fail.
        /// </summary>
        private string fileName = "index.html";
        public string FileName
        {
            get { return fileName; }
            set { this.RaiseAndSetIfChanged(ref fileName, value); }
        }

        private bool isSvg;
        /// <summary>
        /// 图表图片导出为 SVG，否则为 PNG
        /// </summary>
        public bool IsSvg
        {
            get { return isSvg; }
            set { this.RaiseAndSetIfChanged(ref isSvg, value); }
        }

        public ReactiveCommand<Unit, Unit> SelectPathCommand { get; }

        public ExportToHtmlViewModel()
        {
            // An empty or null result, for example from a cancelled picker, leaves the previously
            // chosen folder unchanged.
            this.SelectPathCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                string path = await CommonServiceProvider.GetService<IFileOperateService>().OpenFolderDialogAsync();
                if (!string.IsNullOrEmpty(path))
                {
                    FolderPath = path;
                }
            });
        }

        /// <summary>
        /// 导出到所选文件夹；未选文件夹或导出失败时返回 false
        /// </summary>
        public bool Export()
        {
            // Whitespace-only values count as missing, so a folder of "  " returns false without
            // creating the service.
            if (string.IsNullOrWhiteSpace(FolderPath) || string.IsNullOrWhiteSpace(FileName))
            {
                return false;
            }
            // A new service is made for each export, and the using declaration disposes it when
            // Export returns, after SaveHtml has finished.
            using var service = new ExportHtmlService();
            // IsSvg false, the default, gives PNG chart images.
            return service.SaveHtml(FolderPath, FileName, IsSvg ? OutputImageType.Svg : OutputImageType.Png);
        }
    }
}
