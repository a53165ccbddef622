using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.OpenModelica;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.UniDock;
using MelveRel.AppFrame.UI;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Sim.DataService;
using MelveRel.Sim.Interfaces.Models;
using MelveRel.Sim.UI.Services;
using MelveRel.Sim.UI.ViewModels;
using System.Reactive.Linq;
using System.Reflection;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The Modelica jobs run against the omc stand-in (stubs/OpenModelica, built with the solution into
/// stubs/OpenModelica/bin), found as the studio finds omc: through OPENMODELICAHOME.
/// </summary>
public class OpenModelicaStandInTests
{
    internal const string RcModel = """
        model RC "a resistor charging a capacitor"
          parameter Real R = 100 "resistance";
          parameter Real C = 0.001;
          Real v(start = 1) "capacitor voltage";
          Real i;
          Pin p;
        equation
          i = v / R;
          C * der(v) = -i;
          p.v = v;
        end RC;

        connector Pin
          Real v;
          flow Real i;
        end Pin;
        """;

    /// <summary>OPENMODELICAHOME names the stand-in's folder, whose bin/ holds omc.</summary>
    internal static void UseStandIn()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "OpenModelica"))) dir = dir.Parent!;
        var home = Path.Combine(dir.FullName, "stubs", "OpenModelica");
        Assert.True(File.Exists(Path.Combine(home, "bin", OperatingSystem.IsWindows() ? "omc.exe" : "omc")), "build stubs/OpenModelica first");
        Environment.SetEnvironmentVariable("OPENMODELICAHOME", home);
    }

    private static IDisposable MainWindow()
    {
        var main = new Window();
        var lifetime = typeof(Application).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Single(f => f.FieldType == typeof(IApplicationLifetime));
        lifetime.SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        main.Show();
        return System.Reactive.Disposables.Disposable.Create(() =>
        {
            lifetime.SetValue(Application.Current, null);
            main.Close();
        });
    }

    /// <summary>A new project, and RC.mo imported into its root package as 导入到包 > Modelica imports a picked file.</summary>
    private static async Task<BusinessModel> ImportRc()
    {
        UseStandIn();
        var root = await ValidationRunTests.LoadStudioWithNewProject("Modelica");
        var file = Path.Combine(Directory.CreateTempSubdirectory("modelica-").FullName, "RC.mo");
        File.WriteAllText(file, RcModel);
        using (MainWindow())
            await new ImportModelicaService().ImportModelicaModel(root.Id, file);
        Dispatcher.UIThread.RunJobs();
        return root;
    }

    /// <summary>
    /// 导入到包 > Modelica (the picked file goes to ImportModelicaService): the model becomes a Modelica
    /// constraint block in the package, one constraint parameter per component and derivative, a
    /// parameter's binding and a variable's start value as their default values.
    /// </summary>
    [AvaloniaFact]
    public async Task Importing_a_modelica_file_makes_a_constraint_block_with_its_components()
    {
        var root = await ImportRc();
        var work = SingleApp.Instance().CurrentWork;

        var block = Assert.Single(root.DataModels.Values, o => o.SchemaId == "ConstraintBlock".ToSchemaId());
        Assert.Equal("RC", block.Value);
        Assert.True(work.IsApplyStereotypes(block, "Modelica".ToStereotypeId()));
        var parameters = root.DataModels.Values.Where(o => o.OwnerId == block.Id).ToDictionary(o => o.Value);
        Assert.Equal(new[] { "R", "C", "v", "i", "p", "der(v)" }, parameters.Keys);
        string DefaultValue(DataItem parameter)
        {
            Assert.True(parameter.TryGetDataProperty("defaultValue", out var id));
            Assert.True(work.TryGetDataItem(id.Value, out var literal));
            return literal.TryGetDataProperty("value", out var value) ? value.Value : null;
        }
        Assert.Equal("100", DefaultValue(parameters["R"]));
        Assert.Equal("1", DefaultValue(parameters["v"]));
    }

    /// <summary>
    /// 编译仿真 and 开始 on the imported block: the Modelica solver has omc simulate the model with the block's
    /// parameter values as overrides and reads the last row of its result back into the parameters.
    /// </summary>
    [AvaloniaFact]
    public async Task A_modelica_blocks_simulation_reads_back_omcs_result()
    {
        var root = await ImportRc();
        var block = Assert.Single(root.DataModels.Values, o => o.SchemaId == "ConstraintBlock".ToSchemaId());
        var parameters = root.DataModels.Values.Where(o => o.OwnerId == block.Id).ToDictionary(o => o.Value);
        var main = new MainViewModel
        {
            TabContainer = new AvaDockContainerView().DataContext as IDockContainer,
            BottomTabContainer = new AvaDockContainerView().DataContext as IDockContainer,
        };
        main.Init();
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        GlobalInterfaceController.Instance().MenuViewOperate = System.Reflection.DispatchProxy.Create<IMenuViewOperate, SimulationRunTests.Absent>();
        GlobalInterfaceController.Instance().PropertyOperate = System.Reflection.DispatchProxy.Create<IPropertyOperate, SimulationRunTests.Absent>();

        main.ShowOperateArea(OperateAreaType.Simulation);
        var simulation = (SimulationContainerViewModel)SimoxController.Instance().SimulationContainer;
        SimulationDiagramService.Instance.ClearAnimationCache();
        simulation.SimulationInstance = new SimInstanceService().GenerateSimInstance(block, true);
        Assert.NotNull(simulation.SimulationInstance);
        typeof(SimulationContainerViewModel).GetMethod("LoadSimulationInstance", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(simulation, [simulation.SimulationInstance]);
        await simulation.SimulationTool.CompileCommand.Execute();
        await simulation.SimulationTool.StartPauseCommand.Execute();
        object? Value(string name) => global::MelveRel.Engine.SchedulingEngine.DC.DataCenter.Instance.GetDataByParameterId(block.Id, parameters[name].Id)?.RuntimeValue;
        for (var i = 0; i < 100 && Value("i") == null; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(50); }

        // i has no start value: only the result file gives it one; der(v) is a column only omc writes.
        Assert.Equal(0d, Value("i"));
        Assert.Equal(0d, Value("der(v)"));
        Assert.Equal(1d, Value("v"));
    }
}
