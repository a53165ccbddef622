/*
 * Integration tests build fresh SysML projects under a per-test temp HOME and check the studio's
 * exports. The whole-project XMI is imported back and compared with the original as sorted tuples
 * of names, kinds and owners, which ignores ids and order. A package given the ReqIF Specification
 * stereotype is exported through the menu's selection and save dialogs and imported into a second
 * project, where its requirements and relation must reappear under the same ids. Modelica .mo
 * files are written for a block, once through the menu dialogs and twice by calling the export
 * service directly for blocks owning state machines; dialog tests gather opened windows through a
 * class handler and poll with Opened.
 */
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataInteraction.ImportXmi;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.Reqif;
using GARVELIO.MelveRel.Reqif.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.DiagramMap.Core.Common;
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
public class XmiReqifModelicaExportsTests
{
    /// <summary>The loading steps after the licence check (AppLoadingViewModel), then a new SysML project.</summary>
    private static async Task<DataItem> NewProject(string name)
    {
        // Each call gets its own HOME, with a Documents folder inside it, set before the services
        // and the loading steps run.
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        // Order matters: services are initialised, then InitConfig and InitCache run, and only
        // then is the project created in its own subfolder.
        SingleApp.Instance().InitalizeService();
        var loading = new AppLoadingViewModel();
        await loading.InitConfig();
        await loading.InitCache();
        var folder = Path.Combine(home, "p");
        Directory.CreateDirectory(folder);
        Assert.True(DataStorageService.Instance().CreateNewProject(name, folder, ProjectPerspective.SysML));
        // The project's root is the data item whose id equals ProjectService.Key.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out var root));
        return root!;
    }

    private static DataItem Create(string kind, DataItem owner, string name)
    {
        // The kind string picks the creation service; the new item is created under the owner and
        // named afterwards.
        var item = DataCreationService.GetService<INonRelationalDataCreation>(kind).CreateNew(owner.Id);
        item.Value = name;
        return item;
    }

    /// <summary>The main window (model tree, property panel); the studio shows its dialogs over the desktop lifetime's main window.</summary>
    private static IDisposable MainWindow()
    {
        // Earlier subscribers under "Central" and "Diagram" are dropped before a new MainWindow is
        // built.
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        var main = new GARVELIO.MelveRel.App.Views.MainWindow { Width = 1400, Height = 900 };
        // The single non-public instance field of type IApplicationLifetime on Application is
        // replaced; Single throws unless exactly one such field exists.
        var lifetime = typeof(Application).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Single(f => f.FieldType == typeof(IApplicationLifetime));
        lifetime.SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        main.Show();
        Dispatcher.UIThread.RunJobs();
        // The tree is cleared and then loaded from an empty list with an empty key.
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        // Disposing sets the lifetime back to null, so the installed lifetime lasts only for the
        // using scope.
        return System.Reactive.Disposables.Disposable.Create(() => lifetime.SetValue(Application.Current, null));
    }

    /// <summary>Each element of the open project as (name, kind, owner's name), relations as (kind, source's name, target's name).</summary>
    private static (string[] Tree, string[] Relations) Tree()
    {
        // Each business is taken together with its data models and keyed by Id; ToDictionary
        // throws if an id repeats.
        var items = SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values
            .SelectMany(b => new DataItem[] { b }.Concat(b.DataModels.Values)).ToDictionary(o => o.Id);
        // A null or unknown id maps to an empty name, so the root's owner name comes out as "".
        string Name(string id) => items.TryGetValue(id ?? "", out var o) ? o.Value : "";
        // Items with no SourceId become "name|schema|owner name" and items with one become
        // "schema|source name|target name"; sorting lets arrays from different projects compare
        // regardless of order or ids, e.g. "电池|<block schema>|电源分系统".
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
        // Satisfy is owned by the package and runs block to requirement; DeriveReqt is owned by
        // the root and runs from the top requirement to the package's requirement.
        DataCreationService.GetService<IRelationalDataCreation>("c.Satisfy").CreateNew(package.Id, block.Id, requirement.Id);
        DataCreationService.GetService<IRelationalDataCreation>("c.DeriveReqt").CreateNew(root.Id, top.Id, requirement.Id);
        var before = Tree();
        var dir = Directory.CreateTempSubdirectory("xmi-").FullName;
        // The export runs inside the MainWindow scope so a desktop lifetime is in place while it
        // runs.
        using (MainWindow())
        {
            // 导出XMI适配MagicDraw: the dialog's file name and folder, then its 导出.
            Assert.True(await new ExportModelViewModel { IsExportMdzip = false, ExportFileName = "卫星", SavePath = dir }.ExportModeDataAsync());
        }
        FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
        string file = Path.Combine(dir, "卫星.xml");
        // The package must appear in the XMI as a name attribute before the import is tried.
        Assert.Contains("name=\"电源分系统\"", File.ReadAllText(file));

        // 导入XMI文件 of that file: a new project with the same tree.
        Assert.True(await GenerateXmiService.Instance().ImportMagicDrawXmiFile(file));
        try
        {
            var after = Tree();
            // Tree and relation tuples must match exactly, including owners and relation ends by
            // name.
            Assert.Equal(before.Tree, after.Tree);
            Assert.Equal(before.Relations, after.Relations);
        }
        finally
        {
            // The finally releases the imported project file even when an assertion above fails.
            FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
        }
    }

    private static async Task<T> Opened<T>(List<Window> opened) where T : Window
    {
        // Pumps the dispatcher and waits 20 ms per round, at most 200 rounds (about 4 seconds),
        // until a visible window of type T has opened; Last then throws if none did.
        for (int i = 0; i < 200 && !opened.OfType<T>().Any(w => w.IsVisible); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        return opened.OfType<T>().Last(w => w.IsVisible);
    }

    /// <summary>
    /// Raises ClickEvent on the first button whose content equals the caption, without pointer
    /// input.
    /// </summary>
    private static void Click(Window window, string caption) =>
        window.GetVisualDescendants().OfType<Button>().First(b => (b.Content as string) == caption).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    [AvaloniaFact]
    public async Task A_package_given_specification_exports_its_requirements_and_the_relation_drawn_between_them_and_both_come_back()
    {
        var root = await NewProject("卫星");
        // Resources are loaded on top of NewProject, which runs only the config and cache steps.
        await new AppLoadingViewModel().InitResources();
        var opened = new List<Window>();
        // The class handler adds every window opened from here on to the list that Opened polls.
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        using var main = MainWindow();
        var package = Create("c.Package", root, "整星需求");
        // As the tree's 构造型 menu applies it.
        Assert.True(SingleApp.Instance().CurrentWork.TryAttachExtraStereotypes(package, "Specification".ToStereotypeId(SchemaOrigin.ReqIF)));
        // Two requirements drawn on a requirement diagram of the package, joined by a 派生需求 line.
        var diagram = DataCreationService.GetService<IDiagramingDataCreation>("dbda92be-f397-4832-938c-a076cfa242f9").CreateNew(package.Id, "");
        _ = new ModelValidationViewModel();
        _ = new BottomMenuViewModel();
        var vm = new ModelingDesignViewModel();
        vm.InitData(diagram, false);
        var view = new ModelingDesignView { DataContext = vm };
        new Window { Content = view, Width = 1000, Height = 700 }.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        var a = DiagramKindsTests.Draw(vm, "需求", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(150, 150))));
        var b = DiagramKindsTests.Draw(vm, "需求", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(500, 150))));
        // The 派生需求 line must produce a data item; its two ends give the requirements named below.
        Assert.True(DiagramKindsTests.Connect(vm, "派生需求", a[0], b[0]).TryGetDataItem(out DataItem derive));
        Assert.True(a[0].TryGetDataItem(out DataItem speed));
        Assert.True(b[0].TryGetDataItem(out DataItem whole));
        speed.Value = "速度";
        whole.Value = "整车";
        // Only 速度 gets a "text" value, which the import must bring back.
        Assert.True(speed.TrySetDataPropertyValue("text", "不低于80km/h"));
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".reqif");

        // 文件 > 导出 > 规范: the package picked, then the file named.
        new MenuViewModel().ExportSpecfications.Execute().Subscribe();
        var pick = await Opened<ProjectTreeMultiSelectionView>(opened);
        var choose = pick.ViewModel!;
        // Polls up to 100 rounds of 20 ms until the selection tree holds the root node.
        for (int i = 0; i < 100 && !choose.SingleSelectionVM.TreeDataSource.Any(n => n.DataId == root.Id); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        // The package is picked as a direct child of the root node; Single throws if it is missing
        // or repeated.
        choose.SingleSelectionVM.SelectedEntity = choose.SingleSelectionVM.TreeDataSource.Single(n => n.DataId == root.Id).SubNodes.Single(n => n.DataId == package.Id);
        choose.AddCommand.Execute().Subscribe();
        // AddCommand must move the picked node into SelectedDataIds, here only the package.
        Assert.Equal(new[] { package.Id }, choose.SelectedDataIds);
        Click(pick, "确定");
        var save = await Opened<ExportReqIFFileView>(opened);
        save.FindControl<TextBox>("TextBoxPart")!.Text = file;
        Click(save, "确定");
        // The export runs after the dialog's 确定, so the file is polled for up to 100 rounds of 20
        // ms.
        for (int i = 0; i < 100 && !File.Exists(file); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
        // The package's diagram is no relation: every relation written has both ends.
        Assert.All(System.Xml.Linq.XDocument.Load(file).Descendants().Where(e => e.Name.LocalName == "SPEC-OBJECT-REF"), e => Assert.NotEmpty(e.Value));

        // 导入 > ReqIF into another project.
        await NewProject("整星");
        var work = SingleApp.Instance().CurrentWork;
        Assert.True(await ReqifService.ImportRequrimentFromReqif(file, work.ProjectMode.ProjectService.Key));
        // The package keeps its id, name and schema in the new project and carries the
        // Specification stereotype again.
        Assert.True(work.TryGetDataItem(package.Id, out var specification));
        Assert.Equal(("整星需求", package.SchemaId), (specification.Value, specification.SchemaId));
        Assert.True(work.IsApplyStereotypes(specification, "Specification".ToStereotypeId(SchemaOrigin.ReqIF)));
        Assert.True(work.TryGetDataItem(speed.Id, out var importedSpeed));
        Assert.Equal(("速度", "不低于80km/h", package.Id), (importedSpeed.Value, importedSpeed.TryGetDataProperty("text", out var t) ? t.Value : null, importedSpeed.OwnerId));
        Assert.True(work.TryGetDataItem(whole.Id, out _));
        // The new project must hold exactly one item with a SourceId, the relation from the file.
        var relation = Assert.Single(work.ProjectMode.ProjectBusiness.Values.SelectMany(x => x.DataModels.Values), o => !string.IsNullOrEmpty(o.SourceId));
        // 派生需求 is written as ReqIF's DeriveReqt, which the import makes a 派生 (Derive) relation.
        Assert.Equal(("Derive".ToSchemaId(), speed.Id, whole.Id), (relation.SchemaId, relation.SourceId, relation.TargetId));
        FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
    }

    [AvaloniaFact]
    public async Task The_modelica_export_writes_a_mo_file_of_the_picked_block_with_its_value_properties()
    {
        var root = await NewProject("卫星");
        await new AppLoadingViewModel().InitResources();
        var opened = new List<Window>();
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        using var main = MainWindow();
        var voltage = Create("c.ValueType", root, "Voltage");
        var battery = Create("c.Block", root, "Battery");
        var level = Create("c.ValueProperty", battery, "level");
        Assert.True(level.TrySetDataPropertyValue("type", voltage.Id));
        var file = Path.Combine(Directory.CreateTempSubdirectory("mo-").FullName, "Battery.mo");

        // 文件 > 导出 > 导出Modelica文件: the block picked, then 参数 and the path in ExportModelicaView.
        new MenuViewModel().ExportModelicaCommand.Execute().Subscribe();
        var pick = await Opened<ProjectTreeSingleSelectionView>(opened);
        // Polls up to 100 rounds of 20 ms until the single-selection tree holds the root node.
        for (int i = 0; i < 100 && !pick.ViewModel!.TreeDataSource.Any(n => n.DataId == root.Id); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        // The Battery block is picked as a direct child of the root node.
        pick.ViewModel!.SelectedEntity = pick.ViewModel.TreeDataSource.Single(n => n.DataId == root.Id).SubNodes.Single(n => n.DataId == battery.Id);
        Click(pick, "确定");
        var options = await Opened<ExportModelicaView>(opened);
        // ExportType is set to 1 and the target path assigned, and the dispatcher is pumped before
        // OK runs.
        options.ViewModel!.ExportType = 1;
        options.ViewModel.PrjPath = file;
        Dispatcher.UIThread.RunJobs();
        options.ViewModel.OkCommand.Execute().Subscribe();
        // The .mo file appears only after OK's work finishes, so it is polled for up to 100 rounds
        // of 20 ms.
        for (int i = 0; i < 100 && !File.Exists(file); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }

        string text = File.ReadAllText(file);
        // The block must be declared as a model, and its value property typed by Voltage as a
        // parameter of that type.
        Assert.Contains("model Battery", text);
        Assert.Contains("parameter Voltage level", text);
        FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
    }

    /// <summary>
    /// The exported block's state machine has a transition with a guard and no trigger: the transition is
    /// declared with its guard as the condition.
    /// </summary>
    [AvaloniaFact]
    public async Task The_modelica_export_declares_a_transition_with_a_guard_and_no_trigger_with_the_guard_as_its_condition()
    {
        var root = await NewProject("小车");
        var car = Create("c.Block", root, "Car");
        var machine = ValidationRunTests.Create("StateMachine", car.Id);
        // Creating the state machine diagram is followed by looking up a Region among the
        // machine's children; the test relies on exactly one being there.
        DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLStateMachineDiagram).CreateNew(machine.Id, "");
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(machine.Id, out List<DataItem> owned));
        var region = owned.Single(o => o.SchemaId == "Region".ToSchemaId());
        var initial = ValidationRunTests.Create("Pseudostate", region.Id);
        ValidationRunTests.SetProperty(initial, "kind", "initial");
        var idle = ValidationRunTests.Create("State", region.Id);
        // The transition is owned by the region and runs from the initial pseudostate to Idle.
        var start = DataCreationService.GetService<IRelationalDataCreation>("Transition".ToSchemaId()).CreateNew(region.Id, initial.Id, idle.Id);
        // The guard chain is transition.guard to a Constraint, whose specification is an
        // OpaqueExpression with body "speed > 10"; that body must appear as the transition's
        // condition.
        var guard = ValidationRunTests.Create("Constraint", start.Id);
        var expression = ValidationRunTests.Create("OpaqueExpression", guard.Id);
        ValidationRunTests.SetProperty(expression, "body", "speed > 10");
        ValidationRunTests.SetProperty(guard, "specification", expression.Id);
        ValidationRunTests.SetProperty(start, "guard", guard.Id);
        var file = Path.Combine(Directory.CreateTempSubdirectory("mo-").FullName, "Car.mo");

        // The service is called directly with the block, the file path and 0, without any dialog.
        GARVELIO.MelveRel.OpenModelica.ModelicaExportService.Instance.ExportModelica(car, file, 0);

        Assert.Contains("condition=speed > 10", File.ReadAllText(file));
        FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
    }

    /// <summary>
    /// The exported block's state machine ends in a final state: the file is written, and the step before it
    /// is connected to the transition into the final state.
    /// </summary>
    [AvaloniaFact]
    public async Task The_modelica_export_of_a_state_machine_that_ends_in_a_final_state_writes_the_file()
    {
        var root = await NewProject("小车");
        var car = Create("c.Block", root, "Car");
        var machine = ValidationRunTests.Create("StateMachine", car.Id);
        DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLStateMachineDiagram).CreateNew(machine.Id, "");
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(machine.Id, out List<DataItem> owned));
        var region = owned.Single(o => o.SchemaId == "Region".ToSchemaId());
        var initial = ValidationRunTests.Create("Pseudostate", region.Id);
        ValidationRunTests.SetProperty(initial, "kind", "initial");
        var idle = ValidationRunTests.Create("State", region.Id);
        // The names matter: Idle and the transition named Stop are the identifiers expected in the
        // connect statement.
        idle.Value = "Idle";
        var final = ValidationRunTests.Create("FinalState", region.Id);
        var transitions = DataCreationService.GetService<IRelationalDataCreation>("Transition".ToSchemaId());
        transitions.CreateNew(region.Id, initial.Id, idle.Id);
        // The second transition, from Idle into the final state, is the one named Stop.
        transitions.CreateNew(region.Id, idle.Id, final.Id).Value = "Stop";
        var file = Path.Combine(Directory.CreateTempSubdirectory("mo-").FullName, "Car.mo");

        GARVELIO.MelveRel.OpenModelica.ModelicaExportService.Instance.ExportModelica(car, file, 0);

        Assert.True(File.Exists(file));
        // Idle's first out port must be connected to the in port of Stop, the transition into the
        // final state.
        Assert.Contains("connect(Idle.outPort[1],Stop.inPort)", File.ReadAllText(file));
        FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
    }
}
