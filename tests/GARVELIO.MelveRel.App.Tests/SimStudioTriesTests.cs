using Avalonia.Headless.XUnit;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Interface.DataCreation;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class SimStudioTriesTests
{
    /// <summary>
    /// 新建视图 > 活动图 / 状态机图 on the model (a package): the diagram goes under a new activity / state machine
    /// (the kind's FixedBelong), which the simulation runs; under an activity it stays there.
    /// </summary>
    [AvaloniaFact]
    public async Task A_behaviour_diagram_made_on_the_model_gets_its_behaviour_as_owner()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("FixedBelong");
        foreach (var (kind, owner) in new[] { (SysMLDiagramingConst.SysMLActivityDiagram, "Activity"), (SysMLDiagramingConst.SysMLStateMachineDiagram, "StateMachine") })
        {
            var diagram = DataCreationService.GetService<IDiagramingDataCreation>(kind).CreateNew(root.Id, "");
            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(diagram.OwnerId, out var made));
            Assert.Equal((owner.ToSchemaId(), root.Id), (made.SchemaId, made.OwnerId));
        }

        var activity = ValidationRunTests.Create("Activity", root.Id);
        Assert.Equal(activity.Id, DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLActivityDiagram).CreateNew(activity.Id, "").OwnerId);
    }

    /// <summary>
    /// The simulation area's panels (会话, 控制台, 变量, 事件, 断点, 监视: plain user controls) get their views from
    /// the dock, so the console shows what the run writes.
    /// </summary>
    [AvaloniaFact]
    public async Task The_simulation_areas_panels_get_their_views()
    {
        await ValidationRunTests.LoadStudioWithNewProject("SimPanels");
        var view = new global::MelveRel.Sim.UI.Views.SimulationContainerView();
        var area = (global::MelveRel.Sim.UI.ViewModels.SimulationContainerViewModel)view.DataContext!;

        var panels = area.SimTabContainer.FindAllBaseChildForm().Cast<global::MelveRel.AppFrame.UI.ViewModels.BaseChildViewModel>().ToList();

        Assert.Equal(6, panels.Count);
        Assert.All(panels, p => Assert.Same(p, Assert.IsAssignableFrom<Avalonia.Controls.UserControl>(p.Content).DataContext));
    }
}
