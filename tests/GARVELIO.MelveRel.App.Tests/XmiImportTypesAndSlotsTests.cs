/*
 * Tests round-trip models through the studio's export and re-import and compare properties read by
 * element id before and after, so they depend on the import keeping ids. The first exports a block
 * with typed value and part properties to .mdzip and then drives the import dialog through the
 * main window's menu, checking the property panel shows a resolved type name. The second takes a
 * slot made by SlotTabTests, sets its literal's value, exports XMI and imports it through
 * GenerateXmiService. Both read everything through the current work of SingleApp, which the import
 * replaces.
 */
using System.Reactive.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataInteraction.ImportXmi;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The XMI / MagicDraw import keeps the properties' types (built-in ones resolving) and the instances' slots.</summary>
public class XmiImportTypesAndSlotsTests
{
    /// <summary>
    /// Element ids of built-in types, stored as "type" values and expected back unchanged after
    /// import.
    /// </summary>
    private const string UmlReal = "8e1b2ecc-4f2b-a625-fdb1-4b8f3baeffa2";
    private const string SysmlInteger = "4a3fac80-36b0-fa96-538a-c11c0d16562b";
    private static ICurrentService Work => SingleApp.Instance().CurrentWork;
    /// <summary>
    /// Gives null when either the item or the property is missing, so a lost element shows up as a
    /// null member of the compared values.
    /// </summary>
    private static string? Prop(string id, string name) => Work.TryGetDataItem(id, out var item) && Work.TryGetDataProperty(item, name, out var p) ? p.Value : null;
    /// <summary>
    /// The same panel object is used through IPropertyOperate to show an item and as a view model
    /// to read its rows.
    /// </summary>
    private static PropertyContainerViewModel Panel => (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;

    /// <summary>
    /// Motor (mass : Real of the UML profile, voltage : Integer of the SysML profile, engine : Engine), 导出MagicDraw模型, then
    /// 导入MagicDraw模型 of that file: the properties keep their types, and mass's 类型 row names Real.
    /// </summary>
    [AvaloniaFact]
    public async Task Properties_imported_from_a_magicdraw_model_keep_their_types()
    {
        var root = await T.Start();
        T.NewView(root, DiagramKindsTests.Bdd);
        var motor = T.Create(root, "模块");
        var engine = T.Create(root, "模块");
        var mass = T.Create(motor, "值属性");
        ValidationRunTests.SetProperty(mass, "type", UmlReal);
        var voltage = T.Create(motor, "值属性");
        ValidationRunTests.SetProperty(voltage, "type", SysmlInteger);
        var part = T.Create(motor, "部件属性");
        ValidationRunTests.SetProperty(part, "type", engine.Id);
        // A fresh temp subdirectory per test, so the exported and imported files never clash with
        // another run.
        var dir = Directory.CreateTempSubdirectory("xmi-import-").FullName;
        // IsExportMdzip true with file name "Motor" produces the Motor.mdzip that the dialog is
        // pointed at below.
        Assert.True(await new ExportModelViewModel { IsExportMdzip = true, ExportFileName = "Motor", SavePath = dir }.ExportModeDataAsync());
        var window = (MainWindow)((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow!;
        var menu = (MenuViewModel)window.GetVisualDescendants().OfType<MenuView>().Single().DataContext!;

        // 导入MagicDraw模型: the file picked in the dialog, then 导入.
        var import = menu.ImportMdzipCommand.Execute().ToTask();
        // Polls until the import dialog appears among the main window's owned windows.
        await SimulationMenusTests.Until(() => window.OwnedWindows.OfType<ImportModelView>().Any());
        var dialog = window.OwnedWindows.OfType<ImportModelView>().Single();
        dialog.FindControl<TextBox>("txt_OpenFileName")!.Text = Path.Combine(dir, "Motor.mdzip");
        // The click is raised as a routed ClickEvent on the button whose content is 导入, not as
        // pointer input.
        dialog.GetVisualDescendants().OfType<Button>().Single(b => (b.Content as string) == "导入").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await import;

        // The import opens a project file named after the model with Global.Suffix, in the same
        // folder as the .mdzip.
        Assert.Equal(Path.Combine(dir, "Motor" + Global.Suffix), DataStorageService.Instance().ModzipPath);
        // Compared in order: mass to UmlReal, voltage to SysmlInteger, part to the Engine block's
        // id.
        Assert.Equal(new[] { UmlReal, SysmlInteger, engine.Id }, new[] { mass, voltage, part }.Select(o => Prop(o.Id, "type")));
        Assert.True(Work.TryGetDataItem(mass.Id, out var imported));
        ((IPropertyOperate)Panel).ShowProperty(imported!);
        Dispatcher.UIThread.RunJobs();
        // The "type" row must carry a single display value whose text is "Real", so the built-in
        // id resolves to a name after import.
        Assert.Equal("Real", Assert.Single(Panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "type").DisplayValue).Text);
        DataStorageService.Instance().CloseProject();
    }

    /// <summary>car1's slot on doors made in its 插槽 tab, its value set to 4, exported as XMI and imported: car1 keeps its classifier, its slot and the slot's value.</summary>
    [AvaloniaFact]
    public async Task An_instance_imported_from_xmi_keeps_its_slot_with_its_value()
    {
        // Only the slot is used; its owner is the instance whose classifier is checked.
        var (_, slot) = await SlotTabTests.SlotOf(false);
        // The instance's classifier, the slot's definingFeature and the id of its value element
        // are captured before export for comparison after import.
        string classifier = Prop(slot.OwnerId, "classifier")!, feature = Prop(slot.Id, "definingFeature")!, value = Prop(slot.Id, "value")!;
        // The slot's "value" holds an id, so the literal element is fetched and its own "value"
        // set to "4".
        Assert.True(Work.TryGetDataItem(value, out var literal));
        ValidationRunTests.SetProperty(literal!, "value", "4");
        var dir = Directory.CreateTempSubdirectory("xmi-import-").FullName;
        // IsExportMdzip false writes XMI; the name "car" gives the car.xml imported below.
        Assert.True(await new ExportModelViewModel { IsExportMdzip = false, ExportFileName = "car", SavePath = dir }.ExportModeDataAsync());
        // The current project file is released after the export, as after each export and import
        // in these tests.
        FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);

        // 导入 > XMI of that file.
        Assert.True(await GenerateXmiService.Instance().ImportMagicDrawXmiFile(Path.Combine(dir, "car.xml")));
        Assert.Equal(Path.Combine(dir, "car" + Global.Suffix), DataStorageService.Instance().ModzipPath);
        // All three ids and the literal's value are compared in one tuple, so any of them changing
        // fails the test.
        Assert.Equal((classifier, feature, value, "4"), (Prop(slot.OwnerId, "classifier"), Prop(slot.Id, "definingFeature"), Prop(slot.Id, "value"), Prop(value, "value")));
        FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
    }
}
