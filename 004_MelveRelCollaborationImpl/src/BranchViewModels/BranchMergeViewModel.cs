/*
 * Backs the version merge window, a SysWindow that closes itself with a true or false result.
 * InitData sets TargetPath to the open project's caption. SelectSourcePathCommand opens the branch
 * picker in mode 2 and copies back the chosen caption, its iteration id and the picker's
 * SourceIterationId. SureCommand refuses to close until a source has been picked. ProjectId and
 * ProjectName must be set before picking, because they seed the picker.
 */
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Impl.ViewModels;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System;
using System.Reactive;
using System.Threading.Tasks;
using GARVELIO.MelveRel.DataService;
using static MelveRel.Collaboration.Impl.SelectBranchView;

namespace MelveRel.Collaboration.Impl.BranchViewModels
{
    public class BranchMergeViewModel : SysWindow
    {
        /// <summary>
        /// SourceIterationId and AncestorIterationId are set together, and only when the picker
        /// dialog returns true.
        /// </summary>
        public string SourceIterationId { get; set; }
        public string AncestorIterationId { get; set; }
        public string ProjectId { get; set; }
        public string ProjectName { get; set; }

        private string _sourcePath;
        public string SourcePath
        {
            get => _sourcePath;
            set
            {
                this.RaiseAndSetIfChanged(ref _sourcePath, value);
            }
        }

        private string _targetPath;
        public string TargetPath
        {
            get => _targetPath;
            set
            {
                this.RaiseAndSetIfChanged(ref _targetPath, value);
            }
        }

        public ReactiveCommand<Unit, Task> SelectSourcePathCommand { get; }
        public ReactiveCommand<Unit, Unit> SureCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        /// <summary>
        /// The icon is built in a property initializer with no catch, so an exception from the
        /// Bitmap constructor escapes from the BranchMergeViewModel constructor.
        /// </summary>
        public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel()
        {
            Title = "版本合并",
            Description = "版本合并允许在工程的不同版本之间发现和复制更改",
            Image =  new Bitmap("Images/Assets/L_服务端配置.png")
        };

        public BranchMergeViewModel()
        {
            SelectSourcePathCommand = ReactiveCommand.Create(async () =>
            {
                await SelectSourcePathAsync();
            });
            SureCommand = ReactiveCommand.Create(() =>
            {
                // A null or empty SourcePath shows a notice and returns, which leaves the window
                // open; TargetPath is not checked.
                if (string.IsNullOrEmpty(SourcePath))
                {
                    SysMessageBox.Show("基准版本不能为空！请选择基准版本后进行对比。", "提示");
                    return;
                }
                this.CloseWindow(true);
            });
            CancelCommand = ReactiveCommand.Create(() =>
            {
                // Cancel closes with false whether or not a source was picked.
                this.CloseWindow(false);
            });
        }
        public void InitData()
        {
            TargetPath = DataStorageService.Instance().ProjectInstance.ProjectService.ProjectCaption;
        }

        private async Task SelectSourcePathAsync()
        {
            // 创建选择分支视图
            var dialog = new SelectBranchView();

            // 创建选择分支ViewModel
            var viewModel = new SelectBranchViewModel();
            viewModel.ProjectId = ProjectId;
            viewModel.ProjectName = ProjectName;
            viewModel.Type = 2;
            viewModel.InitData();

            // 将ViewModel绑定到视图
            dialog.DataContext = viewModel;

            Avalonia.Controls.Window win1 = (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;

            // 显示对话框并等待用户操作完成
            var result = await dialog.ShowDialog<bool>(win1);

            // 根据对话框返回的结果进行处理
            if (result)
            {
                SourcePath = viewModel.IterationCaption;
                SourceIterationId = viewModel.IterationId;
                // The picker's SourceIterationId goes into AncestorIterationId, while this class's
                // SourceIterationId takes the picked IterationId.
                AncestorIterationId = viewModel.SourceIterationId;
            }
        }
    }
}
