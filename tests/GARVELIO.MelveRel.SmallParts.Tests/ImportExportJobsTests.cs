/*
 * Checks that opening the DOORS import window survives a configured tool that cannot be started.
 * The view still builds its view model, which shows one root node with no children.
 */
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Doors.ViewModels;
using Xunit;

namespace GARVELIO.MelveRel.SmallParts.Tests;

public class ImportExportJobsTests
{
    [AvaloniaFact]
    public void The_doors_window_opens_with_an_empty_database_when_the_doors_program_cannot_run_here()
    {
        // A Windows program set up in 工具集成: this machine cannot start it.
        string program = Path.Combine(Directory.CreateTempSubdirectory().FullName, "doors.exe");
        // The file exists at the configured path but cannot be run on this machine.
        File.WriteAllText(program, "MZ");
        var tools = ToolIntegrationService.Instance().IntegrationView.IntegrationEntities;
        tools.RemoveAll(o => o.ToolName == "DOORS");
        tools.Add(new IntegrationEntity { ToolName = "DOORS", Path = program, Account = "u", Pwd = "p" });

        var view = new ImportDoorsView();

        var vm = Assert.IsType<ImportDoorsViewModel>(view.DataContext);
        Assert.Empty(Assert.Single(vm.TreeDataSource).SubNodes);
        // The entry is removed again so that later tests do not inherit it.
        tools.RemoveAll(o => o.ToolName == "DOORS");
    }
}
