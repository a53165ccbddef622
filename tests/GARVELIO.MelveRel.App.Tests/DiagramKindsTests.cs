using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Headless;
using Avalonia.VisualTree;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The diagram kinds shipped in Data/Defaults/Diagrams (with Configer/diagram.schema,
/// DiagramBase.xml and ProjectOptions.xml), loaded as the studio loads them after the licence check, and
/// made through 新建视图 (CreateDiagramViewModel) under a new project's root.
/// </summary>
public class DiagramKindsTests
{
    internal const string Bdd = "8ae70f22-58f5-41b8-baa8-f21e09c39781";

    /// <summary>The view model that the main view opens for a data item (MainViewModel.FormTypeOf), given the item.</summary>
    private static T Opened<T>(DataItem data) where T : BaseChildViewModel, new()
    {
        Assert.Equal(typeof(T), MainViewModel.FormTypeOf(data.GetDataType()));
        var vm = new T();
        vm.InitData(data, false);
        return vm;
    }

    /// <summary>The loading steps after the licence check (AppLoadingViewModel), then a new SysML project.</summary>
    internal static async Task<DataItem> NewProject()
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
        Assert.True(DataStorageService.Instance().CreateNewProject("卫星", folder, ProjectPerspective.SysML));
        // As MainFuncOperateImpl.CreateProject goes on: the trees load the new project.
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(), "");
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out var root));
        return root!;
    }

    private static IEnumerable<DataItem> All() => SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values
        .SelectMany(b => b.DataModels.Values.Concat(b.MapModels.Values));

    /// <summary>新建视图 on the node: the captions it offers, then the kind picked, made by its creator as the dialog does.</summary>
    private static DataItem NewView(DataItem owner, string kindId, out List<string> offered)
    {
        var vm = new CreateDiagramViewModel { MainData = owner };
        offered = vm.FilterGroups.SelectMany(g => g.ToolBarButtons ?? new List<ToolBarButton>()).Select(b => b.Name).ToList();
        return DataCreationService.GetService<IDiagramingDataCreation>(kindId).CreateNew(owner.Id, "");
    }

    private static DataItem NewElement(DataItem owner, string kind) =>
        DataCreationService.GetService<INonRelationalDataCreation>(kind).CreateNew(owner.Id);

    [AvaloniaFact]
    public async Task A_block_definition_diagram_is_offered_and_opens_with_its_toolbox_whose_shapes_are_registered()
    {
        var root = await NewProject();
        var diagram = NewView(root, Bdd, out var offered);
        foreach (var caption in new[] { "模块定义图", "内部模块图", "活动图", "序列图", "状态机图", "用例图", "需求图", "包图", "需求表", "依赖矩阵", "关系图" })
        {
            Assert.Contains(caption, offered);
        }
        Assert.Equal(root.Id, diagram.OwnerId);

        var vm = Opened<ModelingDesignViewModel>(diagram);
        new ModelingDesignView { DataContext = vm }.InitUI();
        Assert.Contains("模块", vm.ToolBarGroups.SelectMany(g => g.ToolBarButtonExts).Select(b => b.Btn.Name));
        // The block's shape: its template (ProjectOptions.xml, the diagram kind) on a base shape of DiagramBase.xml.
        Assert.Equal("BaseMetaClass", CustomizationCache.GetBaseTypeID("Block"));
        Assert.NotNull(CustomizationCache.ElementTypeSet.GetElementType("BaseMetaClass")?.Type);
        Assert.Equal("AssociatedModuleLine", CustomizationCache.GetBaseTypeID("AssociationLine"));
        Assert.NotNull(CustomizationCache.ElementTypeSet.GetElementType("Lifeline")?.Type);
    }

    /// <summary>A toolbox button clicked (ModelingDesignView.Button_Click), then the canvas creating the shape it sets.</summary>
    internal static IElement[] Draw(ModelingDesignViewModel vm, string caption, Func<string, IElement[]> create)
    {
        var btn = vm.ToolBarGroups.SelectMany(g => g.ToolBarButtonExts).Single(b => b.Btn.Name == caption).Btn;
        vm.CurrentCanvas.Tag = btn.Id;
        vm.CurrentCanvas.CreatingParam = new CreateingParam(btn.MapType, "");
        return create(btn.MapType);
    }

    /// <summary>A line button clicked, then the source and the target shape clicked on the canvas with the mouse: the canvas
    /// makes the line being drawn when it renders, and asks the diagram at each end whether the line may join it.</summary>
    internal static IElement Connect(ModelingDesignViewModel vm, string caption, IElement source, IElement target)
    {
        var canvas = vm.CurrentCanvas;
        var window = (Window)canvas.GetVisualRoot()!;
        var before = canvas.GetAllElement().Select(e => e.ID).ToHashSet();
        Draw(vm, caption, _ => Array.Empty<IElement>());
        foreach (var end in new[] { source, target })
        {
            var at = canvas.TranslatePoint(canvas.GetDiagramPtByScenePt(end.GetSceneRectangle().Center), window)!.Value;
            window.MouseMove(at);
            AvaloniaHeadlessPlatform.ForceRenderTimerTick();
            Dispatcher.UIThread.RunJobs();
            window.MouseDown(at, MouseButton.Left);
            window.MouseUp(at, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
        }
        return Assert.Single(canvas.GetAllElement(), e => e is ILine && !before.Contains(e.ID));
    }

    /// <summary>A new diagram of the kind under a new project's root, opened in the designer as the main view opens it.</summary>
    internal static async Task<ModelingDesignViewModel> OpenNewDiagram(string kindId)
    {
        var root = await NewProject();
        // The main view's parts (model tree, property panel), registered as at start; the trees load the project.
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        new Window { Content = new GARVELIO.MelveRel.App.Views.MainView(), Width = 1400, Height = 900 }.Show();
        Dispatcher.UIThread.RunJobs();
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(), "");
        var diagram = NewView(root, kindId, out _);
        // The validation results form and the status bar that the main view holds, which a new element is reported to.
        _ = new ModelValidationViewModel();
        _ = new BottomMenuViewModel();
        var vm = Opened<ModelingDesignViewModel>(diagram);
        var view = new ModelingDesignView { DataContext = vm };
        new Window { Content = view, Width = 1000, Height = 700 }.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        return vm;
    }

    [AvaloniaFact]
    public async Task Two_blocks_drawn_from_the_bdd_toolbox_are_joined_by_an_association_in_the_diagram_and_the_model()
    {
        var vm = await OpenNewDiagram(Bdd);

        var a = Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(150, 150))));
        var b = Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(500, 150))));
        Assert.NotEmpty(a);
        Assert.NotEmpty(b);
        var line = Connect(vm, "关联", a[0], b[0]);

        Assert.True(a[0].TryGetDataItem(out DataItem blockA));
        Assert.True(b[0].TryGetDataItem(out DataItem blockB));
        Assert.True(line.TryGetDataItem(out DataItem association));
        Assert.Equal("c.Block", blockA.SchemaId);
        Assert.Equal("c.Block", blockB.SchemaId);
        Assert.Equal("c.Association", association.SchemaId);
        Assert.Equal(2, vm.CurrentCanvas.GetAllElement().Count(e => e.TypeID == "Block"));
        Assert.Contains(All(), d => d.Id == blockA.Id);
        Assert.Contains(All(), d => d.Id == association.Id);
    }

    [AvaloniaFact]
    public async Task A_block_dragged_from_the_model_tree_onto_a_diagram_gets_its_shape()
    {
        var vm = await OpenNewDiagram(Bdd);
        var work = SingleApp.Instance().CurrentWork;
        Assert.True(work.TryGetDataItem(work.ProjectMode.ProjectService.Key, out var root));
        var block = NewElement(root!, "c.Block");

        // The model tree's drag payload (CentralTreeView): the selected nodes as JSON text; then the canvas's drag-over and drop.
        var data = new DataObject();
        data.Set(DataFormats.Text, System.Text.Json.JsonSerializer.Serialize(new List<MTreeNodeEntity> { new() { DataId = block.Id, KindID = block.SchemaId, Name = block.Value } }));
        var canvas = vm.CurrentCanvas;
        canvas.OnDragOver(canvas, new DragEventArgs(DragDrop.DragOverEvent, data, canvas, new Point(200, 200), KeyModifiers.None));
        canvas.OnDrop(canvas, new DragEventArgs(DragDrop.DropEvent, data, canvas, new Point(200, 200), KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();

        var shape = Assert.Single(canvas.GetAllElement(), e => e.TypeID == "Block");
        Assert.True(shape.TryGetDataItem(out DataItem shown));
        Assert.Equal(block.Id, shown.Id);
    }

    /// <summary>The other diagram kinds: two shapes drawn from the kind's toolbox, joined with the mouse by a line of its toolbox.</summary>
    [AvaloniaTheory]
    [InlineData("f63310fe-6e01-4095-8e30-d8af644ba312", "动作", "c.OpaqueAction", "动作", "c.OpaqueAction", "控制流", "c.ControlFlow")]
    [InlineData("d42ba338-6d4d-47e3-a2ae-5bd41e039d86", "状态", "c.State", "状态", "c.State", "转换", "c.Transition")]
    [InlineData("dd088e22-e419-49b2-876d-3cee0eb4a2e3", "生命线", "c.Lifeline", "生命线", "c.Lifeline", "消息", "c.Message")]
    [InlineData("50251E36-F033-C747-3ACD-7D1472933562", "参与者", "c.Actor", "用例", "c.UseCase", "关联", "c.Association")]
    [InlineData("dbda92be-f397-4832-938c-a076cfa242f9", "模块", "c.Block", "需求", "c.Requirement", "满足", "c.Satisfy")]
    public async Task Two_shapes_and_a_line_are_drawn_from_the_toolbox_of_each_diagram_kind(string kindId, string first, string firstKind, string second, string secondKind, string line, string lineKind)
    {
        var vm = await OpenNewDiagram(kindId);

        var a = Draw(vm, first, t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(150, 150))));
        var b = Draw(vm, second, t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(500, 150))));
        Assert.NotEmpty(a);
        Assert.NotEmpty(b);
        var l = Connect(vm, line, a[0], b[0]);

        Assert.True(a[0].TryGetDataItem(out DataItem dataA));
        Assert.True(b[0].TryGetDataItem(out DataItem dataB));
        Assert.True(l.TryGetDataItem(out DataItem relation));
        Assert.Equal(firstKind, dataA.SchemaId);
        Assert.Equal(secondKind, dataB.SchemaId);
        Assert.Equal(lineKind, relation.SchemaId);
        Assert.Contains(All(), d => d.Id == relation.Id);
    }

    [AvaloniaFact]
    public async Task A_transition_is_drawn_from_the_initial_state_and_the_state_machine_elements_go_into_its_region()
    {
        var vm = await OpenNewDiagram("d42ba338-6d4d-47e3-a2ae-5bd41e039d86");
        var initial = Draw(vm, "初始状态", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(150, 150))))[0];
        var state = Draw(vm, "状态", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(500, 150))))[0];

        var line = Connect(vm, "转换", initial, state);

        Assert.True(initial.TryGetDataItem(out DataItem pseudostate));
        Assert.True(state.TryGetDataItem(out DataItem target));
        Assert.True(line.TryGetDataItem(out DataItem transition));
        Assert.Equal("c.Pseudostate", pseudostate.SchemaId);
        Assert.Equal(pseudostate.Id, transition.SourceId);
        Assert.Equal(target.Id, transition.TargetId);
        // The states and the transition go into the region that the diagram's state machine got with it.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(transition.OwnerId, out var region));
        Assert.Equal("c.Region", region.SchemaId);
        Assert.Equal(region.Id, target.OwnerId);
        Assert.Equal(region.Id, pseudostate.OwnerId);
    }
}
