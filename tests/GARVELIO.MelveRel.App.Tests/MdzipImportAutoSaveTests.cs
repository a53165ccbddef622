using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>文件 > 导入 > 导入MagicDraw模型 with 自动保存为WRP MelveRel工程 ticked.</summary>
public class MdzipImportAutoSaveTests
{
    /// <summary>
    /// The import of an .mdzip holding a package, with the tick left on, writes the project file beside the .mdzip;
    /// opened again from disk it holds the package.
    /// </summary>
    [AvaloniaFact]
    public async Task A_ticked_magicdraw_import_is_saved_as_a_project_file_that_reopens_with_the_imported_package()
    {
        var root = await TreeTablesAndChartsTests.Start();
        var package = DataCreationService.GetService<INonRelationalDataCreation>("c.Package").CreateNew(root.Id);
        package.Value = "电源分系统";
        var dir = Directory.CreateTempSubdirectory("mdzip-").FullName;
        Assert.True(await new ExportModelViewModel { IsExportMdzip = true, ExportFileName = "导入", SavePath = dir }.ExportModeDataAsync());
        var window = (MainWindow)((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow!;
        var menu = (MenuViewModel)window.GetVisualDescendants().OfType<MenuView>().Single().DataContext!;

        // 导入MagicDraw模型: the file picked in the dialog, 自动保存 left ticked, then 导入.
        var import = menu.ImportMdzipCommand.Execute().ToTask();
        await SimulationMenusTests.Until(() => window.OwnedWindows.OfType<ImportModelView>().Any());
        var dialog = window.OwnedWindows.OfType<ImportModelView>().Single();
        Assert.True(dialog.ViewModel!.IsSaveQualera);
        dialog.FindControl<TextBox>("txt_OpenFileName")!.Text = Path.Combine(dir, "导入.mdzip");
        dialog.GetVisualDescendants().OfType<Button>().Single(b => (b.Content as string) == "导入").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await import;

        var path = Path.Combine(dir, "导入" + Global.Suffix);
        Assert.Equal(path, DataStorageService.Instance().ModzipPath);
        // Closed and opened again from its file, as 文件 > 打开 loads it.
        Assert.True(DataStorageService.Instance().CloseProject());
        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(package.Id, out var reopened));
        Assert.Equal("电源分系统", reopened.Value);
        DataStorageService.Instance().CloseProject();
    }

    /// <summary>
    /// Unticked, the imported project is left unsaved beside the project it was imported from; 关闭 asks to save,
    /// 是 saves it and that project is current again, and the file opens again from disk with the package.
    /// </summary>
    [AvaloniaFact]
    public async Task An_unticked_magicdraw_import_closed_with_save_reopens_with_the_imported_package()
    {
        var root = await TreeTablesAndChartsTests.Start();
        string host = SwitchProjectsService.Instance().ProjectKey;
        var package = DataCreationService.GetService<INonRelationalDataCreation>("c.Package").CreateNew(root.Id);
        package.Value = "电源分系统";
        var dir = Directory.CreateTempSubdirectory("mdzip-").FullName;
        Assert.True(await new ExportModelViewModel { IsExportMdzip = true, ExportFileName = "未存", SavePath = dir }.ExportModeDataAsync());
        var window = (MainWindow)((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow!;
        var menu = (MenuViewModel)window.GetVisualDescendants().OfType<MenuView>().Single().DataContext!;
        var import = menu.ImportMdzipCommand.Execute().ToTask();
        await SimulationMenusTests.Until(() => window.OwnedWindows.OfType<ImportModelView>().Any());
        var dialog = window.OwnedWindows.OfType<ImportModelView>().Single();
        dialog.FindControl<CheckBox>("checkBox_IsSaveQualera")!.IsChecked = false;
        dialog.FindControl<TextBox>("txt_OpenFileName")!.Text = Path.Combine(dir, "未存.mdzip");
        dialog.GetVisualDescendants().OfType<Button>().Single(b => (b.Content as string) == "导入").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await import;

        // 关闭, its save prompt answered 是.
        var close = GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
        await SimulationMenusTests.Until(() => window.OwnedWindows.Any());
        window.OwnedWindows.SelectMany(w => w.GetVisualDescendants().OfType<Button>()).Single(b => (b.Content as string) == "是").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.True(await close);

        var path = Path.Combine(dir, "未存" + Global.Suffix);
        Assert.Equal(host, SwitchProjectsService.Instance().ProjectKey);
        Assert.False(SwitchProjectsService.Instance().IsExistProjectByPath(path));
        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(package.Id, out var reopened));
        Assert.Equal("电源分系统", reopened.Value);
        DataStorageService.Instance().CloseProject();
    }
}
