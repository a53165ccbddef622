using System.Reflection;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class DoorsStandInTests
{
    /// <summary>
    /// 文件 > 导入 > Doors with 工具集成's DOORS entry on stubs/Doors: the dialog lists the database's
    /// project and modules, and the chosen module's objects become requirements nested by level.
    /// </summary>
    [AvaloniaFact]
    public void The_doors_import_lists_the_clients_projects_and_modules_and_imports_a_modules_objects()
    {
        string doors = StandIns.Copy("Doors");
        // SR2 has level 2 and follows the level-1 SR1, so it is expected to nest under it; SR3 is
        // level 1 and goes straight under the module's package.
        File.WriteAllText(Path.Combine(doors, "doors.json"), """
            {"accounts":[{"user":"u1","password":"p1"}],
             "projects":[{"id":"00000021","name":"卫星平台","modules":[
               {"id":"00000041","name":"整星需求","objects":[
                 {"id":"SR1","level":1,"heading":"功能需求"},{"id":"SR2","level":2,"heading":"供电","text":"母线电压28V"},{"id":"SR3","level":1,"heading":"环境需求"}]},
               {"id":"00000042","name":"接口需求","objects":[]}]}]}
            """);
        SingleApp.Instance().InitalizeService();
        // InitCache is non-public, so it is invoked by reflection on the current work.
        typeof(CurrentService).GetMethod("InitCache", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(SingleApp.Instance().CurrentWork, null);
        string folder = Directory.CreateTempSubdirectory("doors-project-").FullName;
        Assert.True(DataStorageService.Instance().CreateNewProject("需求", folder, ProjectPerspective.SysML));
        var tools = ToolIntegrationService.Instance().IntegrationView.IntegrationEntities;
        // Removing every entry with that tool name before adding one leaves exactly one for the
        // view model to use.
        tools.RemoveAll(o => o.ToolName == "DOORS");
        var entry = new IntegrationEntity { ToolName = "DOORS" };
        tools.Add(entry);
        try
        {
            (entry.Path, entry.Account, entry.Pwd) = (Path.Combine(doors, "doors.exe"), "u1", "wrong");
            // With the wrong password the tree root is present but has no project under it.
            Assert.Empty(new ImportDoorsViewModel().TreeDataSource.Single().SubNodes);

            entry.Pwd = "p1";
            // A new view model is built after the password fix, since the tree is already read
            // when it is constructed.
            var vm = new ImportDoorsViewModel();
            var project = vm.TreeDataSource.Single().SubNodes.Single();
            Assert.Equal("卫星平台", project.Name);
            Assert.Equal(new[] { "整星需求", "接口需求" }, project.SubNodes.Select(o => o.Name));
            vm.SelectedEntity = project.SubNodes[0];
            Assert.True(vm.DoImport());

            var work = SingleApp.Instance().CurrentWork;
            Assert.True(work.TryGetDataItemsBySchemas(new[] { "Requirement".ToSchemaId() }, out var requirements));
            var byName = requirements.ToDictionary(o => o.Value);
            Assert.Equal(new[] { "供电", "功能需求", "环境需求" }, byName.Keys.Order());
            Assert.Equal(byName["功能需求"].Id, byName["供电"].OwnerId);
            Assert.True(byName["供电"].TryGetDataProperty("text", out var text));
            Assert.Equal("母线电压28V", text.Value);
            // A level-1 requirement's owner is the package named after the imported module.
            Assert.True(work.TryGetDataItem(byName["环境需求"].OwnerId, out DataItem package));
            Assert.Equal("整星需求", package.Value);
        }
        finally
        {
            tools.Remove(entry);
            FileOperationService.Instance().UnLockFile(Path.Combine(folder, "需求" + Global.Suffix));
        }
    }
}
