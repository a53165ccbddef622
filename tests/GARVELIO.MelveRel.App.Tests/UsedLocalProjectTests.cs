using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A project used by 使用本地工程 hangs under the model, marks the project changed and is back after 打开.</summary>
public class UsedLocalProjectTests
{
    /// <summary>
    /// LibP with a block Gear, saved and closed; MainP › 使用本地工程 › 从文件系统 › LibP: LibP hangs under MainP and the title
    /// reads *; 关闭 asks, 是; 打开 MainP: LibP under MainP again and Gear in the tree's list (the 类型 picker's).
    /// </summary>
    [AvaloniaFact]
    public async Task A_used_project_hangs_under_the_model_marks_it_changed_and_is_back_after_reopening()
    {
        var lib = await T.Start();
        var gear = T.Create(lib, "模块");
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string libPath = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        var main = ProjectChangedTests.NewProject("MainP");
        string mainPath = DataStorageService.Instance().ModzipPath;
        var tree = (CentralTreeViewModel)T.window.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;

        new UseLocalProjectViewModel { IsPredefinedLocation = false, SelectProjectFilePath = libPath }.UseLocalProject();
        Assert.Equal(main, tree.DataSource[0].DataId);
        Assert.Contains(tree.DataSource[0].SubNodes, n => n.DataId == lib.Id);
        Assert.EndsWith(" *", ((MainViewModel)GlobalInterfaceController.Instance().MainViewOperate).Title);
        Assert.True(await ProjectChangedTests.Close("是"));

        await GlobalInterfaceController.Instance().MainFuncOperate.OpenProject(mainPath);
        Assert.Equal(main, tree.DataSource[0].DataId);
        Assert.Contains(tree.DataSource[0].SubNodes, n => n.DataId == lib.Id);
        Assert.Contains(TreeListDataCacheService.Instance().TreeListAllDataSource, n => n.DataId == gear.Id);
    }
}
