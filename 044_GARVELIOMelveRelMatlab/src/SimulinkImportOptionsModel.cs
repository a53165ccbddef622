/*
 * View model for the Simulink import dialog, holding the header text and image, a list of
 * ModelView rows, a page key and a block name, each raising change notifications so bound controls
 * update.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.Matlab;

public class SimulinkImportOptionsModel : SysWindow
{
    public TitleViewModel TitleViewModel { get; set; } = new()
    {
        Title = "Simulink导入设置", Description = "选择从Simulink文件导入模型的功能，指定模块名称，并选择将哪些Simulink变量作为值属性或端口导入，默认情况下将输入和输出作为端口导入。",
        Image = new Avalonia.Media.Imaging.Bitmap("Images/Assets/L_文档生成.png")
    };

    /// <summary>
    /// DataSource starts null, because the constructor never assigns it.
    /// </summary>
    private ObservableCollection<ModelView> _datasource;
    private string indexPage;
    private string _blockName;

    public ObservableCollection<ModelView> DataSource
    {
        get => _datasource;
        set => this.RaiseAndSetIfChanged(ref _datasource, value);
    }

    public string IndexPage
    {
        get => indexPage;
        set => this.RaiseAndSetIfChanged(ref indexPage, value);
    }

    public string BlockName
    {
        get => _blockName;
        set => this.RaiseAndSetIfChanged(ref _blockName, value);
    }


    public ReactiveCommand<Unit, Unit> OkCommand { get; set; }
    public ReactiveCommand<Unit, Unit> OpenInfoCommand { get; set; }

    public SimulinkImportOptionsModel()
    {
        // Only OkCommand is created here; OkClick calls CloseWindow with true, which differs from
        // the Cancel button in the window, which closes without passing any result.
        OkCommand = ReactiveCommand.Create(OkClick);
    }

    private async void OkClick()
    {
        CloseWindow(true);
    }
}
