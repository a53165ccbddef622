/*
 * Runs the studio's ReqIF export and import and its Excel import end to end in a headless Avalonia
 * application. Each test first builds a new SysML project under a temporary HOME with NewProject.
 * Three of the tests then call Studio, which shows a main window and injects a desktop lifetime by
 * reflection, and answer the dialogs the menu commands open by polling the list that Studio's
 * opened-window handler fills. Results are read back from the current work's data items. Tests
 * that replace the application lifetime or the CommonServiceProvider's provider put them back at
 * their end, so later tests start without them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.Reqif;
using GARVELIO.MelveRel.Reqif.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.UniDock;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// 文件 > 导入/导出: ReqIF (导出 > 元素, 导入 > ReqIF) and 导入Excel文件, run on a new project of the shipped
/// metamodel that holds requirements, over a main window as in the studio.
/// </summary>
public class ReqifExcelTests
{
    /// <summary>The loading steps after the licence check (AppLoadingViewModel), then a new SysML project.</summary>
    private static async Task<DataItem> NewProject()
    {
        // A new GUID-named home per call gives every test an empty Documents folder; HOME is set
        // before the service and loading steps run, so anything in this process that reads HOME
        // from then on sees this folder.
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        SingleApp.Instance().InitalizeService();
        var loading = new AppLoadingViewModel();
        await loading.InitConfig();
        await loading.InitResources();
        await loading.InitCache();
        var folder = Path.Combine(home, "p");
        Directory.CreateDirectory(folder);
        // The project named 卫星 becomes the current work, whose root item is then looked up by the
        // project service's Key.
        Assert.True(DataStorageService.Instance().CreateNewProject("卫星", folder, ProjectPerspective.SysML));
        // As MainFuncOperateImpl.CreateProject goes on: the trees load the new project.
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out var root));
        return root!;
    }

    /// <summary>
    /// The main window (model tree, property panel, the main view model the menu calls), the
    /// trees loading the project. The studio shows its dialogs over the desktop lifetime's main window; the
    /// headless application has no lifetime and takes none once set up, so the test gives it one.
    /// </summary>
    private static System.Reflection.FieldInfo Studio(List<Window> opened)
    {
        // The class handler fires for every window opened anywhere, dialogs included, and records
        // it in the list that Opened polls.
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        var main = new MainWindow { Width = 1400, Height = 900 };
        // Single picks the one non-public instance field of Application typed IApplicationLifetime
        // and throws if there is not exactly one; the FieldInfo is returned so each test can set
        // the lifetime back to null at its end.
        var lifetime = typeof(Application).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Single(f => f.FieldType == typeof(IApplicationLifetime));
        lifetime.SetValue(Application.Current!, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        main.Show();
        // Drains the queued dispatcher work of the newly shown window before the trees are loaded
        // again.
        Dispatcher.UIThread.RunJobs();
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        return lifetime;
    }

    /// <summary>
    /// Polls at most 200 times, 20 ms apart (about 4 s), running dispatcher jobs each time until a
    /// visible window of type T is listed; Last returns the newest visible one, so a fresh dialog
    /// wins over an older one still open, and throws if none appeared.
    /// </summary>
    internal static async Task<T> Opened<T>(List<Window> opened) where T : Window
    {
        for (int i = 0; i < 200 && !opened.OfType<T>().Any(w => w.IsVisible); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        return opened.OfType<T>().Last(w => w.IsVisible);
    }

    /// <summary>
    /// Only buttons whose Content is exactly this string match, and First throws when none does;
    /// the Click routed event is raised directly, with no pointer input.
    /// </summary>
    internal static void Click(Window window, string caption) =>
        window.GetVisualDescendants().OfType<Button>().First(b => (b.Content as string) == caption).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    private static DataItem Requirement(DataItem owner, string name, string id, string text)
    {
        // The requirement is created under the owner's id through the creation service for the
        // Requirement schema; its name goes into Value and the id and text properties are set
        // without checking the result.
        var item = DataCreationService.GetService<INonRelationalDataCreation>("Requirement".ToSchemaId()).CreateNew(owner.Id, "", LogicalMark.All);
        item.Value = name;
        item.TrySetDataPropertyValue("id", id);
        item.TrySetDataPropertyValue("text", text);
        return item;
    }

    /// <summary>
    /// Yields null when the item has no property of that name, which the last Excel test uses to
    /// show that an unmapped column left nothing behind.
    /// </summary>
    private static string? Property(DataItem item, string name) => item.TryGetDataProperty(name, out var p) ? p.Value : null;

    [AvaloniaFact]
    public async Task Requirements_exported_to_reqif_come_back_on_import_into_another_project()
    {
        var opened = new List<Window>();
        var root = await NewProject();
        var lifetime = Studio(opened);
        var speed = Requirement(root, "速度", "1", "不低于80km/h");
        var range = Requirement(root, "续航", "2", "不少于500km");
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".reqif");

        // 文件 > 导出 > 元素: both requirements picked, then the file named.
        var menu = new MenuViewModel();
        // Subscribe starts the command without awaiting it; the dialog it opens is then found
        // through the opened list.
        menu.ExportElements.Execute().Subscribe();
        var pick = await Opened<ProjectTreeMultiSelectionView>(opened);
        var choose = pick.ViewModel!;
        // Waits up to 100 × 20 ms for the picker's tree to hold the project root before selecting
        // it.
        for (int i = 0; i < 100 && !choose.SingleSelectionVM.TreeDataSource.Any(n => n.DataId == root.Id); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        // The project picked in the tree, and 全部添加 takes the requirements under it.
        choose.SingleSelectionVM.SelectedEntity = choose.SingleSelectionVM.TreeDataSource.Single(n => n.DataId == root.Id);
        choose.AddAllCommand.Execute().Subscribe();
        // Both id lists are sorted, so the order in which 全部添加 added them does not matter, and the
        // root itself must not be among the selected ids.
        Assert.Equal(new[] { speed.Id, range.Id }.OrderBy(o => o), choose.SelectedDataIds.OrderBy(o => o));
        Click(pick, "确定");
        var save = await Opened<ExportReqIFFileView>(opened);
        save.FindControl<TextBox>("TextBoxPart")!.Text = file;
        Click(save, "确定");
        // Waits up to about 2 s for the export to write the file; ReadAllText throws if it never
        // appears.
        for (int i = 0; i < 100 && !File.Exists(file); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        var written = File.ReadAllText(file);
        Assert.Contains("LONG-NAME=\"速度\"", written);
        Assert.Contains("不少于500km", written);

        // Into a new project: 导入 > ReqIF on the file the picker returns (MainViewModel.Req_ImportFromReqIf).
        var folder = Path.Combine(Path.GetDirectoryName(DataStorageService.Instance().ModzipPath)!, "b");
        Directory.CreateDirectory(folder);
        Assert.True(DataStorageService.Instance().CreateNewProject("整星", folder, ProjectPerspective.SysML));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        var work = SingleApp.Instance().CurrentWork;
        // The new project starts with no requirements, so any found after the import came from the
        // file.
        Assert.False(work.TryGetDataItemsBySchemas(new[] { "Requirement".ToSchemaId() }, out _));
        Assert.True(await ReqifService.ImportRequrimentFromReqif(file, work.ProjectMode.ProjectService.Key));

        Assert.True(work.TryGetDataItemsBySchemas(new[] { "Requirement".ToSchemaId() }, out var imported));
        // The tuples are sorted by name, so each requirement's name, id and text are compared
        // regardless of import order.
        Assert.Equal(new[] { ("续航", "2", "不少于500km"), ("速度", "1", "不低于80km/h") },
            imported.Select(r => (r.Value, Property(r, "id"), Property(r, "text"))).OrderBy(r => r.Value));
        Assert.All(imported, r => Assert.Equal(work.ProjectMode.ProjectService.Key, r.OwnerId));
        lifetime.SetValue(Application.Current, null);
    }

    [AvaloniaFact]
    public async Task A_reqif_file_whose_requirements_are_joined_by_a_relation_brings_both_and_the_relation()
    {
        var root = await NewProject();
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".reqif");
        // Fresh GUIDs serve as the data ids written into the file, so after the import the items
        // can be found under those same ids.
        string system = Guid.NewGuid().ToString(), speed = Guid.NewGuid().ToString(), derive = Guid.NewGuid().ToString();
        // As 导出 > 规范 writes a package's requirements and the relation between them: relations carry no number.
        Assert.True(ReqifHelper.WriteRequrimentToReqif(file, new[]
        {
            new ReqifDataModel { Type = "Requirement", SchemaId = "c.Requirement", dataId = speed, Name = "速度", ID = "1.2", Text = "不低于80km/h" },
            new ReqifDataModel { Type = "Requirement", SchemaId = "c.Requirement", dataId = system, Name = "整车", ID = "1", Text = "整车需求" },
            new ReqifDataModel { Type = "DeriveReqt", SchemaId = "c.DeriveReqt", dataId = derive, Name = "派生", SourceId = speed, TargetId = system },
        }));

        // The import goes straight to the service, into the project root, with no main window
        // shown.
        Assert.True(await ReqifService.ImportRequrimentFromReqif(file, root.Id));

        var work = SingleApp.Instance().CurrentWork;
        Assert.True(work.TryGetDataItem(system, out var whole));
        Assert.Equal(("整车", "1"), (whole.Value, Property(whole, "id")));
        Assert.True(work.TryGetDataItem(speed, out var part));
        Assert.Equal(("速度", "不低于80km/h"), (part.Value, Property(part, "text")));
        // The relation written with type DeriveReqt is looked for under the schema id of Derive
        // across the data models of every business; Single fails if there are none or more than
        // one.
        var relation = Assert.Single(work.ProjectMode.ProjectBusiness.Values.SelectMany(b => b.DataModels.Values), o => o.SchemaId == "Derive".ToSchemaId());
        Assert.Equal((speed, system), (relation.SourceId, relation.TargetId));
    }

    /// <summary>The file picker of the test: it returns the given path.</summary>
    internal class PickedFile(string path) : IFileOperateService
    {
        /// <summary>
        /// Every dialog method ignores its arguments and returns the given path, so the Excel
        /// dialog's path selection gets the test's file without showing a picker.
        /// </summary>
        public Task<string> SaveFileAsync(string defaultFileName, string filter) => Task.FromResult(path);
        public Task<string> OpenFileAsync(string title, string filter) => Task.FromResult(path);
        public Task<string> OpenFileAsync(string title, string filter, string startLocalPath) => Task.FromResult(path);
        public Task<string> OpenFolderDialogAsync() => Task.FromResult(path);
    }

    [AvaloniaFact]
    public async Task Rows_of_an_excel_sheet_become_requirements_with_the_mapped_properties()
    {
        var opened = new List<Window>();
        var root = await NewProject();
        var lifetime = Studio(opened);
        // A sheet named 需求 whose two columns carry the same names as the properties mapped later,
        // so 一键同名连接 can pair them.
        var table = new System.Data.DataTable("需求");
        table.Columns.Add("名称");
        table.Columns.Add("文本");
        table.Rows.Add("速度", "不低于80km/h");
        table.Rows.Add("续航", "不少于500km");
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
        Assert.True(ExcelHelpService.Instance().ExportDataTableToExcel(table, file, "需求"));
        var services = new Microsoft.Extensions.DependencyInjection.ServiceCollection();
        Microsoft.Extensions.DependencyInjection.ServiceCollectionServiceExtensions.AddSingleton<IFileOperateService>(services, new PickedFile(file));
        // The provider, holding only the test file picker, is set through reflection on the static
        // property; CommonServiceProvider.InitService at the end of the test restores the usual
        // services.
        typeof(CommonServiceProvider).GetProperty(nameof(CommonServiceProvider.ServiceProvider))!.SetValue(null, Microsoft.Extensions.DependencyInjection.ServiceCollectionContainerBuilderExtensions.BuildServiceProvider(services));

        // 文件 > 导入 > 导入Excel文件: the file, the element kind, the properties, the target, then 一键同名连接 and 确定.
        new MenuViewModel().ImportExcelCommand.Execute().Subscribe();
        var dialog = await Opened<GARVELIO.MelveRel.UI.Excel.Views.ImportFromExcelView>(opened);
        var vm = dialog.ViewModel!;
        vm.SelectPathCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        vm.btnElementTypeCommand.Execute().Subscribe();
        var kinds = await Opened<ElementTypeSingleSelectionView>(opened);
        // The element kind is taken from the second level of the kind tree by its Id
        // sysml.Requirement; the dialog then shows it as Requirement.
        kinds.ViewModel!.SelectedEntity = kinds.ViewModel.TreeDataSource.SelectMany(n => n.SubNodes).First(n => n.Id == "sysml.Requirement");
        Click(kinds, "确定");
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("Requirement", vm.ElementType);
        vm.btnPropertiesToMapCommand.Execute().Subscribe();
        var columns = await Opened<PropertySelectionView>(opened);
        // Only the two property nodes named 名称 and 文本 are checked, and the dialog joins them as
        // 名称;文本.
        foreach (var property in columns.ViewModel!.UcCheckTreeViewModel.TreeDataSource.SelectMany(n => n.SubNodes).Where(n => n.Name is "名称" or "文本"))
        {
            property.IsChecked = true;
        }
        Click(columns, "确定");
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("名称;文本", vm.PropertiesToMap);
        vm.btnTargetScopeCommand.Execute().Subscribe();
        var target = await Opened<ProjectTreeSingleSelectionView>(opened);
        for (int i = 0; i < 100 && !target.ViewModel!.TreeDataSource.Any(n => n.DataId == root.Id); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        target.ViewModel!.SelectedEntity = target.ViewModel.TreeDataSource.Single(n => n.DataId == root.Id);
        Click(target, "确定");
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("卫星", vm.TargetRange);
        // With 名称 and 文本 both mapped and both present as sheet columns, the same-name connection
        // makes two mappings.
        vm.AutoConnectCommand.Execute().Subscribe();
        Assert.Equal(2, vm.MapViewModel.Mappings.Count);
        vm.OKCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();

        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new[] { "Requirement".ToSchemaId() }, out var made));
        Assert.Equal(new[] { ("续航", "不少于500km"), ("速度", "不低于80km/h") }, made.Select(r => (r.Value, Property(r, "text"))).OrderBy(r => r.Value));
        Assert.All(made, r => Assert.Equal(root.Id, r.OwnerId));
        // After 确定 the import dialog is no longer visible.
        Assert.False(dialog.IsVisible);
        CommonServiceProvider.InitService();
        lifetime.SetValue(Application.Current, null);
    }

    [AvaloniaFact]
    public async Task A_property_taken_out_of_the_excel_mapping_is_not_imported()
    {
        var opened = new List<Window>();
        var root = await NewProject();
        var lifetime = Studio(opened);
        // One row is enough here: the check is only whether the unmapped 文本 value reached the new
        // requirement.
        var table = new System.Data.DataTable("需求");
        table.Columns.Add("名称");
        table.Columns.Add("文本");
        table.Rows.Add("速度", "不低于80km/h");
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
        Assert.True(ExcelHelpService.Instance().ExportDataTableToExcel(table, file, "需求"));
        var services = new Microsoft.Extensions.DependencyInjection.ServiceCollection();
        Microsoft.Extensions.DependencyInjection.ServiceCollectionServiceExtensions.AddSingleton<IFileOperateService>(services, new PickedFile(file));
        typeof(CommonServiceProvider).GetProperty(nameof(CommonServiceProvider.ServiceProvider))!.SetValue(null, Microsoft.Extensions.DependencyInjection.ServiceCollectionContainerBuilderExtensions.BuildServiceProvider(services));
        new MenuViewModel().ImportExcelCommand.Execute().Subscribe();
        var vm = (await Opened<GARVELIO.MelveRel.UI.Excel.Views.ImportFromExcelView>(opened)).ViewModel!;
        vm.SelectPathCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        vm.btnElementTypeCommand.Execute().Subscribe();
        var kinds = await Opened<ElementTypeSingleSelectionView>(opened);
        kinds.ViewModel!.SelectedEntity = kinds.ViewModel.TreeDataSource.SelectMany(n => n.SubNodes).First(n => n.Id == "sysml.Requirement");
        Click(kinds, "确定");
        Dispatcher.UIThread.RunJobs();
        vm.btnTargetScopeCommand.Execute().Subscribe();
        var target = await Opened<ProjectTreeSingleSelectionView>(opened);
        for (int i = 0; i < 100 && !target.ViewModel!.TreeDataSource.Any(n => n.DataId == root.Id); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        target.ViewModel!.SelectedEntity = target.ViewModel.TreeDataSource.Single(n => n.DataId == root.Id);
        Click(target, "确定");
        Dispatcher.UIThread.RunJobs();

        // 映射属性 with 名称 and 文本, 一键同名连接; then 映射属性 again with 文本 unchecked, 一键同名连接 and 确定.
        foreach (var kept in new[] { new[] { "名称", "文本" }, new[] { "名称" } })
        {
            // The first pass maps both properties and connects them; the second unchecks 文本 and
            // connects again, so the import must use the mapping rebuilt last and not the earlier
            // one.
            vm.btnPropertiesToMapCommand.Execute().Subscribe();
            var columns = await Opened<PropertySelectionView>(opened);
            foreach (var property in columns.ViewModel!.UcCheckTreeViewModel.TreeDataSource.SelectMany(n => n.SubNodes).Where(n => n.Name is "名称" or "文本"))
            {
                // A node stays checked only if its name is in this pass's kept list.
                property.IsChecked = kept.Contains(property.Name);
            }
            Click(columns, "确定");
            Dispatcher.UIThread.RunJobs();
            vm.AutoConnectCommand.Execute().Subscribe();
        }
        Assert.Equal("名称", vm.PropertiesToMap);
        vm.OKCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();

        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new[] { "Requirement".ToSchemaId() }, out var made));
        // One requirement 速度 is made, and it either has no text property or one whose value is
        // null.
        Assert.Equal(("速度", null), (Assert.Single(made).Value, Property(made[0], "text")));
        CommonServiceProvider.InitService();
        lifetime.SetValue(Application.Current, null);
    }
}
