using System.Reflection;
using Avalonia;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using D = GARVELIO.MelveRel.App.Tests.DiagramKindsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The diagram designer's label parsing, drops refused by a shape and line checks.</summary>
public class DiagramDesignerTests
{
    private const string StateMachine = "d42ba338-6d4d-47e3-a2ae-5bd41e039d86";

    private static IElement Shape(ModelingDesignViewModel vm, string caption, double x) =>
        D.Draw(vm, caption, t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, 150))))[0];

    private static object? Call(ModelingDesignViewModel vm, string method, params object?[] args) =>
        typeof(ModelingDesignViewModel).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(vm, args);

    /// <summary>
    /// A transition's label typed as ev[a>1]/x[0]=a/b: the guard is a>1 and the effect's body keeps the brackets and the
    /// slash of its action, x[0]=a/b.
    /// </summary>
    [AvaloniaFact]
    public async Task A_transition_label_whose_action_holds_brackets_and_a_slash_keeps_them_in_the_effect()
    {
        var vm = await D.OpenNewDiagram(StateMachine);
        var line = D.Connect(vm, "转换", Shape(vm, "状态", 150), Shape(vm, "状态", 500));
        Assert.True(line.TryGetDataItem(out DataItem transition));

        vm.CurrentCanvas.TriggerNameChanged(((ITextOper)line).TextMeta, "ev[a>1]/x[0]=a/b", true);

        Assert.True(transition.TryGetDataProperty("effect", out DataProperty effectId));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(effectId.Value, out var effect));
        Assert.Equal("x[0]=a/b", effect.TryGetDataProperty("body", out var body) ? body.Value : null);
        Assert.Equal("[a>1]/x[0]=a/b", transition.GetCaptionOfMapElement());
    }

    /// <summary>
    /// A state dropped on the initial state, which takes none, is refused; a state drawn from the toolbox next still gets
    /// its model item.
    /// </summary>
    [AvaloniaFact]
    public async Task After_a_drop_refused_by_a_shape_a_state_drawn_from_the_toolbox_gets_its_model_item()
    {
        var vm = await D.OpenNewDiagram(StateMachine);
        var initial = Shape(vm, "初始状态", 150);
        Assert.True(initial.TryGetDataItem(out DataItem pseudostate));
        var state = DataCreationService.GetService<INonRelationalDataCreation>("c.State").CreateNew(pseudostate.OwnerId);

        Assert.Null(Call(vm, "CreateShapeElementByDragNode", state, new Point(150, 150), null, initial));

        Assert.True(Shape(vm, "状态", 500).TryGetDataItem(out DataItem _));
    }

    /// <summary>A note line and a message line asked about a null source and a state as target: both are refused, without an exception.</summary>
    [AvaloniaFact]
    public async Task A_line_with_a_null_source_end_is_refused()
    {
        var vm = await D.OpenNewDiagram(StateMachine);
        var state = Shape(vm, "状态", 150);

        foreach (var type in new[] { "10622", "10613" })
        {
            var line = (ILine)vm.CurrentCanvas.CreateElement(type, "NoteLine")!;
            Assert.False((bool)Call(vm, "Canvas_AllowConnLine", new ConnectingLineEventArgs(null, state, line, true))!);
        }
    }
}
