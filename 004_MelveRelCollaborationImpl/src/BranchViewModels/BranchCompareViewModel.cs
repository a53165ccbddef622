/*
 * Drives the version compare window: InitData fills the header text and icon and puts the open
 * project's caption into ComparePath, while SelectBathPathCommand opens a branch picker and copies
 * the chosen iteration into BathPath and IterationId. ProjectId and ProjectName must be set before
 * the command runs, because they are handed to the picker before its own InitData is called. The
 * two paths raise change notifications for binding; IterationId, ProjectId and ProjectName are
 * plain properties and raise none.
 */
using MelveRel.Collaboration.Impl.ViewModels;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System;
using System.Reactive;
using System.Threading.Tasks;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;

namespace MelveRel.Collaboration.Impl.BranchViewModels
{
    public class BranchCompareViewModel : ViewModelBase
    {
        private TitleViewModel titleViewModel;
        private string _bathPath;
        private string _comparePath;

        /// <summary>
        /// Written only by a confirmed branch selection; cancelling the picker leaves the previous
        /// value in place.
        /// </summary>
        public string IterationId { get; set; }
        public string ProjectId { get; set; }
        public string ProjectName { get; set; }

        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set
            {
                this.RaiseAndSetIfChanged(ref titleViewModel, value);
            }
        }

        public string BathPath
        {
            get => _bathPath;
            set
            {
                this.RaiseAndSetIfChanged(ref _bathPath, value);
            }
        }
        public string ComparePath
        {
            get => _comparePath;
            set
            {
                this.RaiseAndSetIfChanged(ref _comparePath, value);
            }
        }
        public ReactiveCommand<Unit, Task> SelectBathPathCommand { get; }

        public BranchCompareViewModel()
        {
            titleViewModel = new TitleViewModel();
            SelectBathPathCommand = ReactiveCommand.Create(async () =>
            {
                await SelectBathPathAsync();
            });
        }
        public void InitData()
        {
            InitTitleViewModel();
            ComparePath = DataStorageService.Instance().ProjectInstance.ProjectService.ProjectCaption;
        }
        private void InitTitleViewModel()
        {
            TitleViewModel.Title = "版本对比";
            TitleViewModel.Description = "选择两个工程文件，进行模型元素对比，生成对比结果和对比报告。";
            try
            {
                // If the bitmap cannot be created, the exception is only written to the console,
                // and the default image that TitleViewModel loads in its own constructor stays
                // visible.
                TitleViewModel.Image = new Bitmap("Images/Assets/L_文档生成.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine("加载弹窗图标异常:" + ex.Message);
            }
        }
        private async Task SelectBathPathAsync()
        {
            // 创建选择分支视图
            var dialog = new SelectBranchView();

            // 创建选择分支ViewModel
            var viewModel = new SelectBranchViewModel();
            viewModel.ProjectId = ProjectId;
            viewModel.ProjectName = ProjectName;
            // The picker runs in mode 0 here, while the merge window opens the same dialog with
            // mode 2.
            viewModel.Type = 0;
            viewModel.InitData();

            // 将ViewModel绑定到视图
            dialog.DataContext = viewModel;

            // The main window of a classic desktop lifetime becomes the dialog owner; under any
            // other lifetime win1 is null.
            Window win1 = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

            // 显示对话框并等待用户操作完成
            var result = await dialog.ShowDialog<bool>(win1);

            // 根据对话框返回的结果进行处理
            if (result)
            {
                BathPath = viewModel.IterationCaption;
                IterationId = viewModel.IterationId;
            }
        }
    }
}
