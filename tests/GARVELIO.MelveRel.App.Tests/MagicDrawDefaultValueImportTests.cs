/*
 * A single headless test checks that a property's 默认值 survives a MagicDraw export and import. It
 * gives block Hook two Real value properties, load and grip, and types 3.5 as load's default value
 * in the property grid. It exports Crane23.mdzip to a temp folder, starts a new project and
 * imports that file. It then compares both tree labels, with grip as the control that has no
 * default value.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The MagicDraw import keeps a property's 默认值.</summary>
public class MagicDrawDefaultValueImportTests
{
    /// <summary>
    /// The type id whose tree labels read Real in the assertions below.
    /// </summary>
    private const string UmlReal = "8e1b2ecc-4f2b-a625-fdb1-4b8f3baeffa2";
    private static PropertyContainerViewModel Panel => (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
    private static string Label(DataItem item) => ProductTreeServiceProxyer.Instance().GetTreeListAllDataSource("Central").Single(o => o.DataId == item.Id).Name;

    /// <summary>
    /// Hook › load : Real (默认值 3.5 typed in the docked grid) and grip : Real (none), 导出MagicDraw模型; then, from a new project,
    /// 导入MagicDraw模型 of that file: load shows = 3.5, grip no value.
    /// </summary>
    [AvaloniaFact]
    public async Task A_property_s_default_value_comes_back_from_a_magicdraw_import()
    {
        var root = await T.Start();
        T.NewView(root, DiagramKindsTests.Bdd);
        var hook = T.Create(root, "模块");
        hook.Value = "Hook";
        var load = T.Create(hook, "值属性");
        load.Value = "load";
        var grip = T.Create(hook, "值属性");
        grip.Value = "grip";
        // Both properties get the same type so the only difference between them is load's default
        // value.
        foreach (var property in new[] { load, grip })
        {
            ValidationRunTests.SetProperty(property, "type", UmlReal);
        }
        ((IPropertyOperate)Panel).ShowProperty(load);
        Dispatcher.UIThread.RunJobs();
        GridEditor Row(string key) => Panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == key);
        // Typed into the grid row, as a user would enter it.
        Row("defaultValue").Value = "3.5";
        var dir = Directory.CreateTempSubdirectory("mdzip-default-value-").FullName;
        // The export must report success; it writes Crane23.mdzip into dir.
        Assert.True(await new ExportModelViewModel { IsExportMdzip = true, ExportFileName = "Crane23", SavePath = dir }.ExportModeDataAsync());

        // Starts over, so the import below fills a new project.
        await T.Start();
        await MagicDrawOperationImportTests.ImportMdzip(Path.Combine(dir, "Crane23.mdzip"));

        // The imported load keeps " = 3.5" after its type and multiplicity; grip, without a
        // default value, ends at "[1]".
        Assert.Equal("load : Real[1] = 3.5", Label(load));
        Assert.Equal("grip : Real[1]", Label(grip));
        // Leaves no project open for the tests that follow.
        DataStorageService.Instance().CloseProject();
    }
}
