/*
 * Drives the headless app through whole user flows to check the project's changed mark. Each test
 * starts a project with TreeTablesAndChartsTests.Start, then edits, imports or switches projects,
 * and reads the trailing " *" on Main.Title. Close starts 关闭 and clicks the named button in the
 * prompt that opens. NewProject repeats the steps the 新建 flow takes after its dialog, so a second
 * project becomes current after the first has been recorded with SwitchProjectsService.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Reqif;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// An edit and an import mark the project changed, so 关闭 asks; a project switch keeps the first
/// project's tree lists; importing an open project's own file leaves that project whole.
/// </summary>
public class ProjectChangedTests
{
    /// <summary>
    /// Casts the frame's main-view interface to the app's view model, which gives access to Title,
    /// ResetBinding and ImportProjectFile; the cast throws if another implementation is registered.
    /// </summary>
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;

    /// <summary>关闭 of the current project, its save prompt (if one comes) answered with the button.</summary>
    internal static async Task<bool> Close(string answer)
    {
        // The close is started but not awaited here, because a changed project keeps it waiting on
        // the prompt until a button is clicked.
        var close = GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
        // Polls until either the close has finished without asking or a prompt window owned by the
        // main window has opened; the assert that follows tells these two cases apart.
        await SimulationMenusTests.Until(() => close.IsCompleted || TreeTablesAndChartsTests.window.OwnedWindows.Any());
        Assert.False(close.IsCompleted, "关闭 did not ask");
        // Across all owned windows, exactly one button must carry the answer text; Single throws
        // on none or several, and Click is raised on that button.
        TreeTablesAndChartsTests.window.OwnedWindows.SelectMany(w => w.GetVisualDescendants().OfType<Button>())
            .Single(b => (b.Content as string) == answer).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        return await close;
    }

    /// <summary>文件 > 新建 of another project, as MainFuncOperateImpl.CreateProject goes on after its dialog.</summary>
    internal static string NewProject(string name)
    {
        // Called before the new project is created, as the 新建 flow does, so the project open now
        // is recorded before the data store moves to the new one.
        SwitchProjectsService.Instance().RecordProject();
        // A fresh temp folder on each call, so repeated runs never meet an existing project
        // folder.
        var folder = Directory.CreateTempSubdirectory("project-changed-").FullName;
        Assert.True(DataStorageService.Instance().CreateNewProject(name, folder, ProjectPerspective.SysML));
        // The tree is cleared and then loaded from an empty node list, the same pair of calls the
        // 新建 flow makes before the project is added.
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        SwitchProjectsService.Instance().AddProject();
        Main.ResetBinding(true);
        // The new project's key is returned so a caller can import into it as the owner.
        return SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key;
    }

    [AvaloniaFact]
    public async Task An_element_made_in_the_tree_marks_the_project_and_close_asks_and_yes_writes_it()
    {
        var root = await TreeTablesAndChartsTests.Start();
        Assert.DoesNotContain("*", Main.Title);
        var package = TreeTablesAndChartsTests.Create(root, "包");
        Assert.EndsWith(" *", Main.Title);
        // The file path is kept so the project can be reopened after it has been closed.
        string path = DataStorageService.Instance().ModzipPath;

        // 是 makes the close write the file before the project is dropped; the reopen below proves
        // the package was written.
        Assert.True(await Close("是"));

        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(package.Id, out _));
        DataStorageService.Instance().CloseProject();
    }

    [AvaloniaFact]
    public async Task A_reqif_import_of_three_requirements_marks_the_project_and_close_asks()
    {
        var root = await TreeTablesAndChartsTests.Start();
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".reqif");
        // Three requirements, each with a fresh data id and an ID taken from its index plus one
        // (1, 2, 3), are written to a temp file.
        Assert.True(ReqifHelper.WriteRequrimentToReqif(file, new[] { "整车", "速度", "续航" }.Select((n, i) =>
            new ReqifDataModel { Type = "Requirement", SchemaId = "c.Requirement", dataId = Guid.NewGuid().ToString(), Name = n, ID = (i + 1).ToString(), Text = n }).ToArray()));

        // What 导入 > ReqIF runs on the picked file (MainViewModel.Req_ImportFromReqIf).
        Assert.True(await ReqifService.ImportRequrimentFromReqif(file, root.Id));

        Assert.EndsWith(" *", Main.Title);
        // 否 closes the project without writing it.
        Assert.True(await Close("否"));
    }

    [AvaloniaFact]
    public async Task After_a_second_project_is_closed_the_search_finds_the_first_projects_elements()
    {
        var root = await TreeTablesAndChartsTests.Start();
        var package = TreeTablesAndChartsTests.Create(root, "包");
        NewProject("第二");

        // The second project was never edited, so it closes with no prompt and the first project
        // becomes current again.
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));

        // After the switch back, the tree cache must still hold the first project's package.
        Assert.Contains(TreeListDataCacheService.Instance().TreeListAllDataSource, o => o.DataId == package.Id);
        var tree = (CentralTreeViewModel)TreeTablesAndChartsTests.window.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;
        // Setting SearchText runs the search, and the package's own value must find it.
        tree.SearchText = package.Value;
        Assert.Contains(tree.SearchResults, o => o.DataId == package.Id);
    }

    [AvaloniaFact]
    public async Task Importing_an_open_projects_own_file_into_another_project_leaves_the_open_one_whole()
    {
        var root = await TreeTablesAndChartsTests.Start();
        var package = TreeTablesAndChartsTests.Create(root, "包");
        // The project is saved first, so the file on disk holds the package that the import then
        // reads.
        Assert.True(DataStorageService.Instance().SaveProjectData());
        string path = DataStorageService.Instance().ModzipPath;
        string second = NewProject("第二");

        // 导入MelveRel模型 of the first project's file into the second.
        Assert.True(Main.ImportProjectFile(path, second));

        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(second, out List<DataItem> imported));
        // No item now under the second project carries the package's id, so the import did not
        // take the open project's item.
        Assert.DoesNotContain(imported, o => o.Id == package.Id);
        Assert.True(await Close("否"));
        // Closing the second project returns to the first, whose key is the root id.
        Assert.Equal(root.Id, SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(package.Id, out var kept));
        Assert.Equal(root.Id, kept.OwnerId);
    }
}
