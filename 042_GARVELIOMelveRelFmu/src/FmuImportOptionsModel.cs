/*
 * View model for a dialog of FMU import settings, exposing a list of Fmi2ModelView items, a block
 * name and the path of an information page. Assigning IndexPage re-checks whether that file exists
 * and sets ShowOpenInfo to match. OpenInfoCommand opens the page with the operating system's
 * default handler. OkCommand closes the window with true.
 */
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using BelreVan.ScriptExcute.Fmu;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reactive;
using System.Runtime;
using System.Runtime.InteropServices;
using GARVELIO.MelveRel.Extend.Fmu;
using GARVELIO.MelveRel.PubControl.Converters;
using GARVELIO.MelveRel.PubControl.ViewModels;
using Unit = System.Reactive.Unit;

namespace GARVELIO.MelveRel.Fmu
{
    public class FmuImportOptionsModel : SysWindow
    {
        private ObservableCollection<Fmi2ModelView> _datasource;
        private bool showOpenInfo;
        private string indexPage;
        private string _blockName;

        public ObservableCollection<Fmi2ModelView> DataSource { get => _datasource; set => this.RaiseAndSetIfChanged(ref _datasource, value); }
        public bool ShowOpenInfo { get => showOpenInfo; set => this.RaiseAndSetIfChanged(ref showOpenInfo, value); }
        public string IndexPage
        {
            // InitData runs on every assignment, even when the value is unchanged, so the file
            // check is repeated each time.
            get => indexPage; set
            {
                this.RaiseAndSetIfChanged(ref indexPage, value);
                InitData();
            }
        }
        public string BlockName { get => _blockName; set => this.RaiseAndSetIfChanged(ref _blockName, value); }

        public ReactiveCommand<Unit, Unit> OkCommand { get; set; }
        public ReactiveCommand<Unit, Unit> OpenInfoCommand { get; set; }

        public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel() { Title = "FMU导入设置", Description = "选择从FMU文件导入模型的功能，指定模块名称，并选择将哪些Fmu变量作为值属性或端口导入，默认情况下将输入和输出作为值属性导入。"
            , Image = new Bitmap(@"Images/Assets/L_文档生成.png") };
        public FmuImportOptionsModel()
        {
            OkCommand = ReactiveCommand.Create(OkClick);
            OpenInfoCommand = ReactiveCommand.Create(OpenInfo);
        }

        void InitData()
        {
            // File.Exists returns false for a null or empty path, so ShowOpenInfo is false until a
            // real file is set.
            if (!File.Exists(IndexPage))
            {
                ShowOpenInfo = false;
                return;
            }
            ShowOpenInfo = true;
        }
        private async void OkClick()
        {
            CloseWindow(true);
        }
        private async void OpenInfo()
        {
            // On Windows, shell execute opens the path with its associated program. Linux and
            // macOS pass it to xdg-open or open. On any other platform nothing happens.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Process.Start(new ProcessStartInfo(IndexPage) { UseShellExecute = true });
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Process.Start("xdg-open", IndexPage);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                Process.Start("open", IndexPage);
            }
        }
    }
}
