/*
 * Backs a dialog window that asks where to write a Modelica .mo file and which export type to use.
 * SelectPathCommand fills PrjPath from a save dialog; OkCommand validates the path, adds a .mo
 * extension when it is missing and closes the window with true; CancelCommand closes it with
 * false.
 */
using MelveRel.AppFrame.Interface;
using System.Reactive;
using Avalonia.Media.Imaging;
using ReactiveUI;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.UI.ViewModels;
using Control = Avalonia.Controls.Control;
using MelveRel.DiagramMap.Core;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.DataService;
using MelveRel.DiagramMap.GarleRen;

namespace GARVELIO.MelveRel.UI.ViewModels;

public class ExportModelicaViewModel : SysWindow
{
    /// <summary>
    /// Backing field for ExportType; this class only stores the number and raises change
    /// notification.
    /// </summary>
    private int exportType;

    public string ModelName { get; set; }

    /// <summary>
    /// 导出Modelica类型
    /// </summary>
    public int ExportType { get => exportType; set => this.RaiseAndSetIfChanged(ref exportType, value); }

    public string prjPath;
    /// <summary>
    /// 导出Modelica路径
    /// </summary>
    public string PrjPath { get => prjPath; set => this.RaiseAndSetIfChanged(ref prjPath, value); }

    /// <summary>
    /// 选择路径
    /// </summary>
    public ReactiveCommand<Unit, Unit> SelectPathCommand { get; }

    /// <summary>
    /// 确定
    /// </summary>
    public ReactiveCommand<Unit, Unit> OkCommand { get; }

    /// <summary>
    /// 取消
    /// </summary>
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>
    /// 窗口描述
    /// </summary>
    public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel()
    {
        Title = "导出SysML元素到Modelica文件",
        Description = "指定导出选项，选择将未注释的属性作为变量、参数进行扩展或者不进行导出。",
        Image = new Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://GARVELIO.MelveRel.Modelib/Assets/Modelib配置.png")))
    };

    public ExportModelicaViewModel()
    {
        SelectPathCommand = ReactiveCommand.Create(SelectPathAsync);
        OkCommand = ReactiveCommand.Create(OkAsync);
        CancelCommand = ReactiveCommand.Create(Cancel);
    }

    private void Cancel()
    {
        CloseWindow(false);
    }

    private void OkAsync()
    {
        if (Check())
        {
            // Trimming applies only to the comparison: a path ending in .mo followed by spaces
            // gets no extension added, while a path ending in model becomes model.mo.
            if (!PrjPath.TrimEnd().EndsWith(".mo"))
            {
                PrjPath += ".mo";
            }
            // Reached only after Check passes; a failed check leaves the window open after showing
            // a message.
            CloseWindow(true);
        }
    }

    private async void SelectPathAsync()
    {
        // Suggests ModelName plus .mo as the file name; a cancelled or empty result leaves PrjPath
        // unchanged.
        string filePath = await CommonServiceProvider.GetService<IFileOperateService>().SaveFileAsync(ModelName + ".mo", "Modelica文件|*.mo");
        if (!string.IsNullOrEmpty(filePath))
        {
            PrjPath = filePath;
        }
    }

    private bool Check()
    {
        if (string.IsNullOrWhiteSpace(PrjPath))
        {
            SysMessageBox.Show("导出文件的路径不允许为空", "提示");
            return false;
        }
        // A bare file name such as model has an empty directory part, which Directory.Exists
        // rejects, so the path must name a folder that already exists.
        if (Directory.Exists(Path.GetDirectoryName(PrjPath)) == false)
        {
            SysMessageBox.Show("导出文件的路径不是有效的文件路径", "提示");
            return false;
        }

        return true;
    }
}
