using Avalonia;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using D = GARVELIO.MelveRel.App.Tests.DiagramKindsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A relation line pressed and released on a shape's member row joins the shape that owns the row.</summary>
public class RelationLineOnMemberRowTests
{
    /// <summary>
    /// R1 and R2 drawn from the 需求图 toolbox, where an id=/text= row covers each box's centre; 派生需求 pressed and released
    /// at the two centres: the line joins R1 → R2.
    /// </summary>
    [AvaloniaFact]
    public async Task A_derive_line_from_a_requirement_row_to_another_requirement_row_joins_the_two_requirements()
    {
        var vm = await D.OpenNewDiagram("dbda92be-f397-4832-938c-a076cfa242f9");
        var r1 = D.Draw(vm, "需求", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(150, 150))))[0];
        var r2 = D.Draw(vm, "需求", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(500, 150))))[0];
        Assert.All(new[] { r1, r2 }, r => Assert.Contains(((ITextOper)r).GetAllTextMeta(), t => !t.IsMainText && t.GetSceneRectangle().Contains(r.GetSceneRectangle().Center)));

        var line = (ILine)D.Connect(vm, "派生需求", r1, r2);

        Assert.Same(r1, line.GetSourceElement());
        Assert.Same(r2, line.GetTargetElement());
        Assert.True(line.TryGetDataItem(out DataItem relation));
        Assert.Equal("c.DeriveReqt", relation.SchemaId);
    }
}
