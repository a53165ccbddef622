using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataInteraction.ImportXmi;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// 文件 > 导出 of a project holding a package: the whole-project XMI, the ReqIF of a package (规范) and the
/// Modelica file of a block, each read back as the studio reads it.
/// </summary>
public class ExportsIssueTests
{
    /// <summary>The loading steps after the licence check (AppLoadingViewModel), then a new SysML project.</summary>
    private static async Task<DataItem> NewProject(string name)
    {
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        SingleApp.Instance().InitalizeService();
        var loading = new AppLoadingViewModel();
        await loading.InitConfig();
        await loading.InitCache();
        var folder = Path.Combine(home, "p");
        Directory.CreateDirectory(folder);
        Assert.True(DataStorageService.Instance().CreateNewProject(name, folder, ProjectPerspective.SysML));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out var root));
        return root!;
    }

    private static DataItem Create(string kind, DataItem owner, string name)
    {
        var item = DataCreationService.GetService<INonRelationalDataCreation>(kind).CreateNew(owner.Id);
        item.Value = name;
        return item;
    }

    /// <summary>The studio shows its waiting and message windows over the desktop lifetime's main window.</summary>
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

    /// <summary>Each element of the open project as (name, kind, owner's name), relations as (kind, source's name, target's name).</summary>
    private static (string[] Tree, string[] Relations) Tree()
    {
        var items = SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values
            .SelectMany(b => new DataItem[] { b }.Concat(b.DataModels.Values)).ToDictionary(o => o.Id);
        string Name(string id) => items.TryGetValue(id ?? "", out var o) ? o.Value : "";
        return (items.Values.Where(o => string.IsNullOrEmpty(o.SourceId)).Select(o => $"{o.Value}|{o.SchemaId}|{Name(o.OwnerId)}").OrderBy(o => o).ToArray(),
            items.Values.Where(o => !string.IsNullOrEmpty(o.SourceId)).Select(o => $"{o.SchemaId}|{Name(o.SourceId)}|{Name(o.TargetId)}").OrderBy(o => o).ToArray());
    }

    [AvaloniaFact]
    public async Task A_whole_project_xmi_holds_the_packages_with_their_elements_and_relations_and_imports_back_to_the_same_tree()
    {
        var root = await NewProject("卫星");
        var package = Create("c.Package", root, "电源分系统");
        var block = Create("c.Block", package, "电池");
        var requirement = Create("c.Requirement", package, "供电");
        var top = Create("c.Requirement", root, "整星");
        DataCreationService.GetService<IRelationalDataCreation>("c.Satisfy").CreateNew(package.Id, block.Id, requirement.Id);
        DataCreationService.GetService<IRelationalDataCreation>("c.DeriveReqt").CreateNew(root.Id, top.Id, requirement.Id);
        var before = Tree();
        var dir = Directory.CreateTempSubdirectory("xmi-").FullName;
        using (MainWindow())
        {
            // 导出XMI适配MagicDraw: the dialog's file name and folder, then its 导出.
            Assert.True(await new ExportModelViewModel { IsExportMdzip = false, ExportFileName = "卫星", SavePath = dir }.ExportModeDataAsync());
        }
        FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
        string file = Path.Combine(dir, "卫星.xml");
        Assert.Contains("name=\"电源分系统\"", File.ReadAllText(file));

        // 导入XMI文件 of that file: a new project with the same tree.
        Assert.True(await GenerateXmiService.Instance().ImportMagicDrawXmiFile(file));
        try
        {
            var after = Tree();
            Assert.Equal(before.Tree, after.Tree);
            Assert.Equal(before.Relations, after.Relations);
        }
        finally
        {
            FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
        }
    }
}
