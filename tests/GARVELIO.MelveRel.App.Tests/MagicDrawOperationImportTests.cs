/*
 * Exports a block with a typed value property and two operations to an .mdzip file, then imports
 * that file after a second start and checks the value property's type, the operation labels and
 * one parameter's direction. ImportMdzip drives the import the way the UI does. It starts the menu
 * command, waits for the owned import dialog, fills the file box, raises a click on the 导入 button
 * and then awaits the command's task. The test keeps the item objects made before export and looks
 * them up by Id after the import, so the checks rely on the import keeping element Ids.
 */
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
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The MagicDraw import keeps an operation's name and parameters, and the built-in types when the open project has no profile.</summary>
public class MagicDrawOperationImportTests
{
    /// <summary>
    /// Ids set as the "type" property of the value property and the parameters, and compared after
    /// the import. They are used here only as opaque identifiers.
    /// </summary>
    private const string UmlReal = "8e1b2ecc-4f2b-a625-fdb1-4b8f3baeffa2";
    private const string SysmlInteger = "4a3fac80-36b0-fa96-538a-c11c0d16562b";
    private static ICurrentService Work => SingleApp.Instance().CurrentWork;
    /// <summary>
    /// Both lookups short-circuit, so a missing item or a missing property gives null and the
    /// assertion fails on the value instead of throwing.
    /// </summary>
    private static string? Prop(string id, string name) => Work.TryGetDataItem(id, out var item) && Work.TryGetDataProperty(item, name, out var p) ? p.Value : null;
    /// <summary>
    /// Reads the element's text from the "Central" tree source, where an operation shows its
    /// signature, e.g. "stop()". Single throws when the item has no node or more than one.
    /// </summary>
    private static string Label(DataItem item) => ProductTreeServiceProxyer.Instance().GetTreeListAllDataSource("Central").Single(o => o.DataId == item.Id).Name;

    /// <summary>导入MagicDraw模型: the file picked in the dialog, then 导入.</summary>
    internal static async Task ImportMdzip(string file)
    {
        var window = (MainWindow)((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow!;
        var menu = (MenuViewModel)window.GetVisualDescendants().OfType<MenuView>().Single().DataContext!;
        // The command's task is taken before the dialog is touched and awaited only after the 导入
        // click, because the dialog opens while the command is running.
        var import = menu.ImportMdzipCommand.Execute().ToTask();
        await SimulationMenusTests.Until(() => window.OwnedWindows.OfType<ImportModelView>().Any());
        var dialog = window.OwnedWindows.OfType<ImportModelView>().Single();
        dialog.FindControl<TextBox>("txt_OpenFileName")!.Text = file;
        // Raising ClickEvent runs the button's handler without pointer input. Single requires
        // exactly one button whose content is the string 导入.
        dialog.GetVisualDescendants().OfType<Button>().Single(b => (b.Content as string) == "导入").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await import;
    }

    /// <summary>
    /// Engine (mass : Real, start(speed : Real, torque : Integer), stop()) in a project with a 模块定义图, 导出MagicDraw模型; then,
    /// from a new project with no diagram, 导入MagicDraw模型 of that file: mass keeps Real, start its name and typed parameters, stop its name.
    /// </summary>
    [AvaloniaFact]
    public async Task An_operation_and_the_built_in_types_come_back_from_a_magicdraw_import_started_in_a_project_with_no_diagram()
    {
        var root = await T.Start();
        T.NewView(root, DiagramKindsTests.Bdd);
        var engine = T.Create(root, "模块");
        var mass = T.Create(engine, "值属性");
        ValidationRunTests.SetProperty(mass, "type", UmlReal);
        var start = T.Create(engine, "操作");
        start.Value = "start";
        // Assigned inside the loop, so once the loop ends it refers to the last parameter, torque.
        DataItem parameter = null!;
        foreach (var (name, type) in new[] { ("speed", UmlReal), ("torque", SysmlInteger) })
        {
            parameter = T.Create(start, "参数");
            parameter.Value = name;
            ValidationRunTests.SetProperty(parameter, "type", type);
        }
        // Only torque is set to out, and only torque's direction is checked after the import.
        ValidationRunTests.SetProperty(parameter, "direction", "out");
        var stop = T.Create(engine, "操作");
        stop.Value = "stop";
        var dir = Directory.CreateTempSubdirectory("mdzip-operation-").FullName;
        // Writes E18.mdzip into the temp folder. The import below reads that file, so the export
        // has to report true.
        Assert.True(await new ExportModelViewModel { IsExportMdzip = true, ExportFileName = "E18", SavePath = dir }.ExportModeDataAsync());

        // The import runs after this second start, with no view created, which is the case the
        // test name describes.
        await T.Start();
        await ImportMdzip(Path.Combine(dir, "E18.mdzip"));

        // The imported project's path is the mdzip's folder and name with Global.Suffix, i.e.
        // dir/E18 plus that suffix.
        Assert.Equal(Path.Combine(dir, "E18" + Global.Suffix), DataStorageService.Instance().ModzipPath);
        Assert.Equal(UmlReal, Prop(mass.Id, "type"));
        // Each parameter shows as name:Type[multiplicity], so speed, set to UmlReal, reads
        // speed:Real[1].
        Assert.Equal("start(speed:Real[1],torque:Integer[1])", Label(start));
        Assert.Equal("stop()", Label(stop));
        Assert.Equal("out", Prop(parameter.Id, "direction"));
        // Closes the imported project so it does not stay open in the shared application for later
        // tests.
        DataStorageService.Instance().CloseProject();
    }
}
