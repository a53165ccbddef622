using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.OpenModelica;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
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

    /// <summary>
    /// 导入到包 > Modelica (the picked file goes to ImportModelicaService): the model becomes a Modelica
    /// constraint block in the package, one constraint parameter per component and derivative, a
    /// parameter's binding and a variable's start value as their default values.
    /// </summary>
    [AvaloniaFact]
    public async Task Importing_a_modelica_file_makes_a_constraint_block_with_its_components()
    {
        UseStandIn();
        var root = await ValidationRunTests.LoadStudioWithNewProject("Modelica");
        var file = Path.Combine(Directory.CreateTempSubdirectory("modelica-").FullName, "RC.mo");
        File.WriteAllText(file, RcModel);
        var work = SingleApp.Instance().CurrentWork;

        using (MainWindow())
            await new ImportModelicaService().ImportModelicaModel(root.Id, file);
        Dispatcher.UIThread.RunJobs();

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
}
