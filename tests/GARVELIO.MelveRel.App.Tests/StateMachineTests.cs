using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Headless;
using Avalonia.VisualTree;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Core;
using GARVELIO.MelveRel.CommonClass;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The state machine diagram (状态机图) made through 新建视图 under a new SysML project's root, drawn with the headless mouse.
/// </summary>
public class StateMachineTests
{
    private const string Stm = "d42ba338-6d4d-47e3-a2ae-5bd41e039d86";

    /// <summary>The loading steps after the licence check (AppLoadingViewModel), then a new SysML project.</summary>
    private static async Task<DataItem> NewProject()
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
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(), "");
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out var root));
        return root!;
    }

    /// <summary>A toolbox button clicked, then the canvas creating the shape it sets.</summary>
    private static IElement[] Draw(ModelingDesignViewModel vm, string caption, Func<string, IElement[]> create)
    {
        var btn = vm.ToolBarGroups.SelectMany(g => g.ToolBarButtonExts).Single(b => b.Btn.Name == caption).Btn;
        vm.CurrentCanvas.Tag = btn.Id;
        vm.CurrentCanvas.CreatingParam = new CreateingParam(btn.MapType, "");
        return create(btn.MapType);
    }

    private static IElement Shape(ModelingDesignViewModel vm, string caption, double x) =>
        Draw(vm, caption, t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, 150))))[0];

    /// <summary>A line button clicked, then the source and the target shape clicked with the mouse.</summary>
    private static IElement Connect(ModelingDesignViewModel vm, string caption, IElement source, IElement target)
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

    private static async Task<ModelingDesignViewModel> OpenNewDiagram(string kindId)
    {
        var root = await NewProject();
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        new Window { Content = new GARVELIO.MelveRel.App.Views.MainView(), Width = 1400, Height = 900 }.Show();
        Dispatcher.UIThread.RunJobs();
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(), "");
        var diagram = DataCreationService.GetService<IDiagramingDataCreation>(kindId).CreateNew(root.Id, "");
        _ = new ModelValidationViewModel();
        _ = new BottomMenuViewModel();
        Assert.Equal(typeof(ModelingDesignViewModel), MainViewModel.FormTypeOf(diagram.GetDataType()));
        var vm = new ModelingDesignViewModel();
        vm.InitData(diagram, false);
        var view = new ModelingDesignView { DataContext = vm };
        new Window { Content = view, Width = 1000, Height = 700 }.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        return vm;
    }

    [AvaloniaFact]
    public async Task A_transition_is_drawn_from_the_initial_state_to_a_state()
    {
        var vm = await OpenNewDiagram(Stm);
        var initial = Shape(vm, "初始状态", 150);
        var state = Shape(vm, "状态", 500);

        var line = Connect(vm, "转换", initial, state);

        Assert.True(initial.TryGetDataItem(out DataItem pseudostate));
        Assert.True(state.TryGetDataItem(out DataItem target));
        Assert.True(line.TryGetDataItem(out DataItem transition));
        Assert.Equal("c.Pseudostate", pseudostate.SchemaId);
        Assert.Equal("c.Transition", transition.SchemaId);
        Assert.Equal(pseudostate.Id, transition.SourceId);
        Assert.Equal(target.Id, transition.TargetId);
        // The states and the transition go into the region that the diagram's state machine got with it.
        var work = SingleApp.Instance().CurrentWork;
        Assert.True(work.TryGetDataItem(transition.OwnerId, out var region));
        Assert.Equal("c.Region", region.SchemaId);
        Assert.Equal(region.Id, target.OwnerId);
        Assert.Equal(region.Id, pseudostate.OwnerId);
    }
}
