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

/// <summary>Issue 181: the diagram designer's label parsing, drops refused by a shape and line checks.</summary>
public class Issue181DesignerTests
{
    private const string StateMachine = "d42ba338-6d4d-47e3-a2ae-5bd41e039d86";

    private static IElement Shape(ModelingDesignViewModel vm, string caption, double x) =>
        D.Draw(vm, caption, t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, 150))))[0];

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
}
