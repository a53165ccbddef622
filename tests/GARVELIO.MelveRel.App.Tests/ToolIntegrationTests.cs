/*
 * Exercises the studio's tool integration. It imports a Simulink archive built during the test,
 * both with and without its interface file. It imports a Modelica file through the omc path
 * configured in tool integration, and it checks the layout of the local path configuration window.
 * Tests that show dialogs first install a desktop lifetime with a main window through reflection,
 * because the studio opens its dialogs over that window, and set the lifetime back to null
 * afterwards. Until pumps the UI dispatcher between polls so that work queued on the UI thread can
 * finish while the test waits.
 */
using System.IO.Compression;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Matlab;
using GARVELIO.MelveRel.OpenModelica;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using SkiaSharp;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The Simulink import's stereotype, omc set in 工具集成, and the 配置本地路径 window.</summary>
public class ToolIntegrationTests
{
    /// <summary>
    /// Application keeps its lifetime in a non-public instance field; Single finds it by its type
    /// and fails unless exactly one such field exists.
    /// </summary>
    private static readonly FieldInfo Lifetime = typeof(Application).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Single(f => f.FieldType == typeof(IApplicationLifetime));

    /// <summary>
    /// Replaces the current lifetime with a desktop one whose main window is the new window, then
    /// shows that window; callers reset the field to null when they are done.
    /// </summary>
    private static Window MainWindow(Control? content = null)
    {
        var main = new Window { Content = content, Width = 1400, Height = 900 };
        Lifetime.SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        main.Show();
        return main;
    }

    private static async Task Until(Func<bool> done)
    {
        // Up to 100 polls with a 50 ms delay, about five seconds; the final Assert fails the test
        // if the condition still does not hold.
        for (var i = 0; i < 100 && !done(); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(50); }
        Assert.True(done());
    }

    /// <summary>
    /// 导入到包 > Simulink with a model whose interface has an inport and an outport: after 确定 the block carries
    /// «SimulinkBlock» with the model's name as modelName, which the property panel shows.
    /// </summary>
    [AvaloniaFact]
    public async Task A_simulink_import_gives_a_simulink_block_with_its_model_name_in_the_property_panel()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("Simulink");
        var slx = Path.Combine(Directory.CreateTempSubdirectory("slx-").FullName, "Engine.slx");
        // Builds a minimal .slx in a fresh temp folder: a zip archive holding only the interface
        // file, which names one inport and one outport.
        using (var zip = ZipFile.Open(slx, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("simulink/graphicalInterface.xml").Open()))
            writer.Write("<GraphicalInterface><Inport Name=\"throttle\"/><Outport Name=\"torque\"/></GraphicalInterface>");
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        var main = MainWindow(new GARVELIO.MelveRel.App.Views.MainView());

        // The import is not awaited here; the test waits for its options window and closes it with
        // true, after which the block named after the file is expected.
        new ImportSimulinkService().ImportSimulinkModel(root.Id, slx);
        await Until(() => main.OwnedWindows.OfType<SimulinkImportOptions>().Any());
        main.OwnedWindows.OfType<SimulinkImportOptions>().Single().Close(true);
        await Until(() => root.DataModels.Values.Any(o => o.Value == "Engine"));

        var work = SingleApp.Instance().CurrentWork;
        var block = root.DataModels.Values.Single(o => o.Value == "Engine");
        Assert.True(work.IsApplyStereotypes(block, "SimulinkBlock".ToStereotypeId()));
        var panel = (GARVELIO.MelveRel.Property.ViewModels.PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        ((IPropertyOperate)panel).ShowProperty(block);
        Dispatcher.UIThread.RunJobs();
        // The panel must list exactly one modelName row once it has shown the block and the queued
        // jobs have run.
        var row = Assert.Single(panel.PropertyTab.DataSource.Cast<GARVELIO.MelveRel.Property.Editors.GridEditor>(), r => r.Key == "modelName");
        Assert.Equal("Engine", row.Value);
        main.Close();
        Lifetime.SetValue(Application.Current, null);
    }

    /// <summary>导入到包 > Simulink with an archive that has no simulink/graphicalInterface.xml: the import fails to its caller.</summary>
    [AvaloniaFact]
    public async Task A_simulink_import_of_an_archive_without_its_interface_file_fails_to_its_caller()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("SimulinkNoInterface");
        var slx = Path.Combine(Directory.CreateTempSubdirectory("slx-").FullName, "Pump.slx");
        // This archive has an entry but not the interface file, and the import is expected to
        // throw FileNotFoundException to its caller.
        using (var zip = ZipFile.Open(slx, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("simulink/blockdiagram.xml").Open()))
            writer.Write("<ModelInformation/>");

        await Assert.ThrowsAsync<FileNotFoundException>(() => new ImportSimulinkService().ImportSimulinkModel(root.Id, slx));
    }

    /// <summary>
    /// With neither OPENMODELICAHOME nor omc on the PATH, the omc picked for OpenModelica in 工具集成 (the stand-in)
    /// is the one 导入到包 > Modelica runs.
    /// </summary>
    [AvaloniaFact]
    public async Task A_modelica_import_runs_the_omc_set_in_tool_integration()
    {
        OpenModelicaStandInTests.UseStandIn();
        // The omc path is built from the OPENMODELICAHOME value set just before, choosing the
        // executable name by operating system.
        var omc = Path.Combine(Environment.GetEnvironmentVariable("OPENMODELICAHOME")!, "bin", OperatingSystem.IsWindows() ? "omc.exe" : "omc");
        var root = await ValidationRunTests.LoadStudioWithNewProject("ModelicaTool");
        var entry = ToolIntegrationService.Instance().IntegrationView.IntegrationEntities.Single(o => o.ToolName == "OpenModelica");
        // The OpenModelica entry gets that path and is marked integrated before the environment is
        // cleared below.
        entry.Path = omc;
        entry.IsIntegration = "已集成";
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("OPENMODELICAHOME", null);
        // PATH now points at an empty temp folder and OPENMODELICAHOME is cleared, so omc cannot
        // be found through either; PATH is restored in finally.
        Environment.SetEnvironmentVariable("PATH", Directory.CreateTempSubdirectory().FullName);
        var file = Path.Combine(Directory.CreateTempSubdirectory("modelica-").FullName, "RC.mo");
        File.WriteAllText(file, OpenModelicaStandInTests.RcModel);
        // The import runs with a main window installed; in finally that window is closed and the
        // lifetime reset, even if the import throws.
        var main = MainWindow();
        try
        {
            await new ImportModelicaService().ImportModelicaModel(root.Id, file);
            Dispatcher.UIThread.RunJobs();
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            main.Close();
            Lifetime.SetValue(Application.Current, null);
        }

        // The import must have produced exactly one constraint block under the root, and that
        // block must carry the Modelica stereotype.
        var block = Assert.Single(root.DataModels.Values, o => o.SchemaId == "ConstraintBlock".ToSchemaId());
        Assert.True(SingleApp.Instance().CurrentWork.IsApplyStereotypes(block, "Modelica".ToStereotypeId()));
    }

    /// <summary>
    /// The first start without a Documents folder: the 配置本地路径 window (fixed 560x220) shows its picture at the
    /// window's height; its folder button and 使用默认 lie inside it.
    /// </summary>
    [AvaloniaFact]
    public void The_config_path_window_shows_its_folder_and_default_buttons()
    {
        // HOME points at a new empty folder and XDG_DOCUMENTS_DIR is cleared, so no Documents
        // folder exists when the window is created.
        Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory().FullName);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
        var view = new SetConfigPathView();
        view.Show();
        // Headless drawing decodes no picture (each is 1x1): the shipped one is shown as a real one would be.
        using (var file = AssetLoader.Open(new Uri("avares://MelveRel.AppFrame.UI/Assets/配置本地路径.jpg")))
        {
            var shape = SKBitmap.DecodeBounds(file);
            // Width follows the picture's aspect ratio at the client height: for example, a
            // 400x200 picture in a 220-high client gets a width of 220 * 400 / 200 = 440.
            view.GetVisualDescendants().OfType<Image>().Single().Width = view.ClientSize.Height * shape.Width / shape.Height;
        }
        view.UpdateLayout();

        // The folder button is found by its "..." text and the default button by its caption;
        // exactly two matches are expected.
        var buttons = view.GetVisualDescendants().OfType<Button>().Where(b => b.Content is "..." or "使用默认").ToList();
        Assert.Equal(2, buttons.Count);
        foreach (var button in buttons)
        {
            // Each button's bottom-right corner, in window coordinates, must lie within the client
            // size, so neither button is cut off by the window.
            var corner = button.TranslatePoint(new Point(button.Bounds.Width, button.Bounds.Height), view)!.Value;
            Assert.True(corner.X <= view.ClientSize.Width && corner.Y <= view.ClientSize.Height, $"{button.Content} ends at {corner}");
        }
        view.Close();
    }
}
