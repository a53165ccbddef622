using System.Reflection;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.ExportHtml.ViewModels;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.Reqif;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The three-way merge's tree with the target's own changes and its accept/reject marks, the HTML
/// property pages' name rows, and 导出到ReqManager's relations.
/// </summary>
public class ThreeWayMergeAndExportsTests
{
    /// <summary>The studio shows its dialogs over the desktop lifetime's main window; the test gives the headless application one.</summary>
    private static IDisposable Lifetime(Window main)
    {
        var lifetime = typeof(Application).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Single(f => f.FieldType == typeof(IApplicationLifetime));
        lifetime.SetValue(Application.Current!, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        main.Show();
        Dispatcher.UIThread.RunJobs();
        return System.Reactive.Disposables.Disposable.Create(() => lifetime.SetValue(Application.Current, null));
    }

    private static string SaveCopy(string name)
    {
        Assert.True(DataStorageService.Instance().SaveProjectData());
        var file = Path.Combine(Path.GetDirectoryName(DataStorageService.Instance().ModzipPath)!, name + Global.Suffix);
        File.Copy(DataStorageService.Instance().ModzipPath, file);
        return file;
    }

    /// <summary>
    /// 工程合并, three ways: the ancestor holds three blocks, the source renames one, the open project (the target)
    /// renames another, deletes the third and adds a fourth. Each change is a node of the merge tree, the target's
    /// rename lists its name row, and a rejected and an accepted addition show different marks.
    /// </summary>
    [AvaloniaFact]
    public async Task A_three_way_merge_lists_the_targets_own_rename_addition_and_deletion_beside_the_sources()
    {
        var opened = new List<Window>();
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        var root = await ValidationRunTests.LoadStudioWithNewProject("ThreeWay");
        _ = new ModelValidationViewModel();
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        using var main = Lifetime(new Window());
        var engine = ValidationRunTests.Create("Block", root.Id);
        var pump = ValidationRunTests.Create("Block", root.Id);
        var tank = ValidationRunTests.Create("Block", root.Id);
        var ancestor = SaveCopy("Ancestor");
        var name = engine.Value;
        engine.Value = "Motor";
        var source = SaveCopy("Source");
        engine.Value = name;
        var pumpName = pump.Value;
        pump.Value = "Pump";
        // As the tree's 删除 takes an element out of the model.
        Assert.True(DataExtends.TryRemoveDataItem(SingleApp.Instance().CurrentWork, tank.Id, out _, out _, out _));
        var valve = ValidationRunTests.Create("Block", root.Id);

        // 工具 > 工程合并: source and ancestor picked, 3路合并, 合并.
        new MenuViewModel().ProjectMergeCommand.Execute().Subscribe();
        await SimulationMenusTests.Until(() => opened.Any(w => w.DataContext is ProjectMergeViewModel));
        var dialog = opened.Last(w => w.DataContext is ProjectMergeViewModel);
        dialog.FindControl<TextBox>("txt_Source")!.Text = source;
        dialog.FindControl<TextBox>("txt_Ancestor")!.Text = ancestor;
        Assert.True(dialog.FindControl<RadioButton>("rb_ThreeWay")!.IsChecked);
        dialog.GetVisualDescendants().OfType<Button>().Single(b => (b.Content as string) == "合并").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await SimulationMenusTests.Until(() => opened.Any(w => w.DataContext is ProjectMergeViewerViewModel));
        var viewer = (ProjectMergeViewerViewModel)opened.Last(w => w.DataContext is ProjectMergeViewerViewModel).DataContext!;
        var tree = viewer.UcProjectMergeViewModel.ProjectMergeTreeViewModel;

        Assert.Equal(new DifferentType?[] { DifferentType.Modify, DifferentType.Modify, DifferentType.Delete, DifferentType.Add },
            new[] { engine, pump, tank, valve }.Select(o => tree.FindNodeEntity(o.Id)?.DifferentType));
        tree.FixPositionNode(pump.Id);
        var row = Assert.Single(viewer.UcProjectMergeViewModel.ProjectMergePropertyViewModel.DataGridDataSource.Cast<GARVELIO.MelveRel.UI.ProjectMerge.Editor.MergeGridEditor>());
        Assert.Equal((pumpName, "Pump", true), (row.AncestorRealValue, row.TargetRealValue, row.IsTargetChange));

        // 拒绝 on the added block; 拒绝, then 接受 on the deleted one: each shows its own mark, read from the shipped images.
        var added = tree.FindNodeEntity(valve.Id)!;
        var deleted = tree.FindNodeEntity(tank.Id)!;
        void Choose(DifferentNodeEntity node, string entry) => tree.GetMenuForMerger(node).Items.OfType<MenuItem>().Single(m => (m.Header as string) == entry).Command!.Execute(null);
        Choose(added, "拒绝");
        Choose(deleted, "拒绝");
        Choose(deleted, "接受");
        Assert.NotEqual(added.RejectState, deleted.RejectState);
        Assert.All(new[] { added.RejectState, deleted.RejectState }, o => Assert.NotNull(ProductImageService.Instance().GetImageByUrl(o)));
        var images = SingleApp.Instance().ResourceManager.ImageService;
        Assert.NotEqual(images[added.RejectState], images[deleted.RejectState]);
    }

    /// <summary>导出Html: a block's property page shows its name and qualified name, as the property grid does.</summary>
    [AvaloniaFact]
    public async Task Each_html_property_page_shows_the_elements_name_and_qualified_name()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("Html");
        var engine = ValidationRunTests.Create("Block", root.Id);
        engine.Value = "Motor";
        var dir = Directory.CreateTempSubdirectory("html-").FullName;

        Assert.True(new ExportToHtmlViewModel { FolderPath = dir }.Export());

        var page = File.ReadAllText(Path.Combine(dir, "properties", engine.Id + ".properties.html"));
        string Row(string caption) => Regex.Match(page, $"<td class=\"property-name\">{caption}</td>\\s*<td class=\"property-value\">([^<]*)</td>").Groups[1].Value;
        Assert.Equal(("Motor", SingleApp.Instance().CurrentWork.QualifiedName(engine.Id)), (Row("名称"), Row("限定名")));
        Assert.Contains("Motor", Row("限定名"));
    }

    /// <summary>
    /// 导出到ReqManager on a package's tree menu (signed in to stubs/ReqManager): the file sent holds the package's
    /// requirements and the 派生需求 drawn between them, each relation with both its ends.
    /// </summary>
    [AvaloniaFact]
    public async Task The_file_exported_to_reqmanager_holds_the_requirements_and_their_relation_with_both_ends()
    {
        using var server = StandIns.StartReqManager(out string url);
        try
        {
            var root = await ValidationRunTests.LoadStudioWithNewProject("Orm");
            ProductTreeServiceProxyer.RemoveSubscriber("Central");
            ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
            var window = new GARVELIO.MelveRel.App.Views.MainWindow { Width = 1400, Height = 900 };
            using var main = Lifetime(window);
            var tree = (CentralTreeViewModel)window.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;
            ProductTreeServiceProxyer.Instance().ClearTreeNode();
            ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
            ORMProxy.Instance().token = null;
            var login = new LogInView();
            login.FindControl<TextBox>("txt_Address")!.Text = url;
            login.FindControl<TextBox>("txt_Name")!.Text = "admin";
            login.FindControl<TextBox>("txt_Pwd")!.Text = "123456";
            login.GetLogicalDescendants().OfType<Button>().Single(o => (o.Content as string) == "连接").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            var package = DataCreationService.GetService<INonRelationalDataCreation>("c.Package").CreateNew(root.Id);
            package.Value = "整星需求";
            var requirements = new[] { "整车", "速度", "续航" }.Select(n =>
            {
                var r = DataCreationService.GetService<INonRelationalDataCreation>("c.Requirement").CreateNew(package.Id);
                r.Value = n;
                return r;
            }).ToList();
            // A line drawn on a diagram is owned by the project's root.
            var derive = DataCreationService.GetService<IRelationalDataCreation>("Derive".ToSchemaId()).CreateNew(root.Id, requirements[1].Id, requirements[0].Id);
            ProductTreeServiceProxyer.Instance().AddTreeNodes(new List<DataItem> { package }.Concat(requirements).ToList());

            var node = tree.AllDataSource.Single(o => o.DataId == package.Id);
            tree.FocusedNodeEntity = node;
            tree.CreateMenuForSingleNode(node)!.Items.OfType<MenuItem>().Single(o => (o.Header as string) == "导出到ReqManager").Command!.Execute(null);
            Dispatcher.UIThread.RunJobs();

            string file = Path.Combine(Global.LocalConfigPath, "TempData", "整星需求.reqif");
            Assert.True(ReqifHelper.GetRequrimentFromReqif(file, out ReqifDataModel[] models, false, new Dictionary<string, string>()));
            Assert.Equal(requirements.Select(o => o.Id).Order(), models.Where(o => o.Type == "Requirement").Select(o => o.dataId).Order());
            var relation = Assert.Single(models, o => o.Type != "Requirement");
            Assert.Equal(("DeriveReqt", derive.SourceId, derive.TargetId), (relation.Type, relation.SourceId, relation.TargetId));
            var documents = new ImportRequirementViewModel();
            documents.InitData();
            Assert.Contains(documents.TreeDataSource, o => o.Name == "整星需求");
        }
        finally
        {
            server.Kill();
            ORMProxy.Instance().token = null;
            FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
        }
    }
}
