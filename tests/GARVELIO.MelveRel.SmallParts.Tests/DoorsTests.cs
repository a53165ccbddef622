/*
 * Tests the DOORS import view model against a shell script registered as the DOORS tool. The view
 * model queries the tool when it is constructed and fills TreeDataSource with the tool's answers.
 * DoImport then turns the selected module's objects into requirements under a package named after
 * the module. Both tests change the shared tool list held by a singleton, so each one first
 * removes any DOORS entry left behind.
 */
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Doors.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using static GARVELIO.MelveRel.Extend.Tests.ModelFixture;

namespace GARVELIO.MelveRel.SmallParts.Tests;

public class DoorsTests
{
    /// <summary>
    /// A DOORS client for the test: answers the batch scripts for projects, modules and the
    /// objects of a module with one project, one module and three objects.
    /// </summary>
    private static string FakeDoorsClient()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "doors.sh");
        // The script reads the batch file named by its seventh argument and answers by matching
        // text in it; records end with ';' and fields are separated by '--'. Carriage returns are
        // stripped so the first line names /bin/sh exactly.
        File.WriteAllText(path, """
            #!/bin/sh
            f="$7"
            if grep -q "for p in database" "$f"; then printf 'P1--卫星;'
            elif grep -q "module(fullName i)" "$f"; then printf 'M1--整星需求--Formal--1.0--a--b--c--d--e--f--1.0;'
            elif grep -q "Object o" "$f"; then printf 'O1--1--1--系统需求--总体;O2--2--1.1--速度--不低于80km/h;O3--1--2--接口需求--外部;'
            fi
            """.Replace("\r", ""));
        // Owner execute permission lets the process start the script directly. SetUnixFileMode is
        // not supported on Windows, so this test needs a Unix host.
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return path;
    }

    [AvaloniaFact]
    public void ImportingAModule_CreatesItsObjectsAsRequirementsNestedByLevel()
    {
        Schemas(("doors-req", "Requirement", []), ("doors-pkg", "Package", []));
        var root = new BusinessModel { Id = "project", SchemaId = Customization("doors-pkg") };
        var project = new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "project" } };
        project.ProjectBusiness[root.Id] = root;
        SingleApp.Instance().CurrentWork.ChangeProject(project);
        var tools = ToolIntegrationService.Instance().IntegrationView.IntegrationEntities;
        tools.RemoveAll(o => o.ToolName == "DOORS");
        tools.Add(new IntegrationEntity { ToolName = "DOORS", Path = FakeDoorsClient(), Account = "u", Pwd = "p" });

        var vm = new ImportDoorsViewModel();
        // The module sits two levels below the single root node.
        var module = vm.TreeDataSource.Single().SubNodes.Single().SubNodes.Single();
        Assert.Equal("整星需求", module.Name);
        vm.SelectedEntity = module;

        Assert.True(vm.DoImport());

        var work = SingleApp.Instance().CurrentWork;
        Assert.True(work.TryGetDataItemsBySchemas(new[] { Customization("doors-req") }, out var requirements));
        var byName = requirements.ToDictionary(o => o.Value);
        Assert.Equal(new[] { "系统需求", "速度", "接口需求" }.OrderBy(o => o), byName.Keys.OrderBy(o => o));
        // O2 has level 1.1, so 速度 nests under 系统需求. O3, at level 2, is a sibling of O1 and shares
        // its owner.
        Assert.Equal(byName["系统需求"].Id, byName["速度"].OwnerId);
        Assert.Equal(byName["系统需求"].OwnerId, byName["接口需求"].OwnerId);
        // That shared owner is the package created for the module and named after it.
        Assert.True(work.TryGetDataItem(byName["接口需求"].OwnerId, out DataItem package));
        Assert.Equal("整星需求", package.Value);
    }

    [AvaloniaFact]
    public void ImportWithoutAModuleSelected_DoesNothing()
    {
        var tools = ToolIntegrationService.Instance().IntegrationView.IntegrationEntities;
        tools.RemoveAll(o => o.ToolName == "DOORS");

        var vm = new ImportDoorsViewModel();

        // With no DOORS tool configured the tree stays empty, and DoImport returns false because
        // no module can be selected.
        Assert.Empty(vm.TreeDataSource);
        Assert.False(vm.DoImport());
    }
}
