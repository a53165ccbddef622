/*
 * Creates a loop node under the "DynCreateNode" key, then adds setup, test and body regions in
 * that order and stacks them vertically. Each region spans the node's region band horizontally and
 * takes its imported height. Each region's top is the bottom of the region created just before it,
 * when that region exists. The key is removed on both the null path and the success path.
 */
using MelveRel.DiagramMap.GarleRen.Element.Activity;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Business.Import;

public class DLoopNodeParam : BaseShapeParam<LoopNode>
{
    /// <summary>
    /// Each of the three regions takes an ID, name, text, business ID and height from its own group
    /// of properties.
    /// </summary>
    public string SetupID { get; set; } = string.Empty;

    public string SetupName { get; set; } = string.Empty;

    public string SetupText { get; set; } = string.Empty;

    public string SetupBusinessID1 { get; set; } = string.Empty;

    public int SetupHeight { get; set; }

    public string TestID { get; set; } = string.Empty;

    public string TestName { get; set; } = string.Empty;

    public string TestText { get; set; } = string.Empty;

    public string TestBusinessID1 { get; set; } = string.Empty;

    public int TestHeight { get; set; }

    public string BodyID { get; set; } = string.Empty;

    public string BodyName { get; set; } = string.Empty;

    public string BodyText { get; set; } = string.Empty;

    public string BodyBusinessID1 { get; set; } = string.Empty;

    public int BodyHeight { get; set; }

    protected override LoopNode CreateShape(IDiagram dgm)
    {
        dgm.AddKeyValue("DynCreateNode", (object)"1");
        LoopNode shape = base.CreateShape(dgm);
        if (shape == null)
        {
            dgm.DeleteKeyValue("DynCreateNode");
            return shape;
        }
        // left and leftOfRegion bound the band shared by all three regions; leftOfRegion holds the
        // right edge, which is left plus the region width.
        double left = shape.GetLeftOfRegion();
        double leftOfRegion = left + shape.GetRegionWidth();
        // Stays empty unless a setup region is created, and the test region checks its length to
        // decide whether to stack under setup.
        Avalonia.Point[] points1 = System.Array.Empty<Avalonia.Point>();
        if (shape.CreateClauseRegion(ClauseRegionType.Setup, SetupBusinessID1, SetupID, SetupName, SetupText) is { } setupRegion)
        {
            points1 = setupRegion.GetScenePos();
            // The corners run 0 top-left, 1 top-right, 2 bottom-right and 3 bottom-left, as the X
            // assignments show.
            points1[0] = points1[0].WithX(left);
            points1[1] = points1[1].WithX(leftOfRegion);
            points1[2] = points1[2].WithX(leftOfRegion);
            points1[3] = points1[3].WithX(left);
            // The setup region keeps its own top, and its bottom is that top plus SetupHeight; for
            // example, top 30 and height 20 give a bottom of 50.
            points1[2] = points1[2].WithY(points1[1].Y + this.SetupHeight);
            points1[3] = points1[3].WithY(points1[2].Y);
            dgm.UpdateBorderPoints(setupRegion, points1);
        }
        // Stays empty when no test region is created, which tells the body region not to stack.
        Avalonia.Point[] points2 = System.Array.Empty<Avalonia.Point>();
        if ((shape.CreateClauseRegion(ClauseRegionType.Test, TestBusinessID1, TestID, TestName, TestText) is { } testRegion))
        {
            points2 = testRegion.GetScenePos();
            points2[0] = points2[0].WithX(left);
            points2[1] = points2[1].WithX(leftOfRegion);
            points2[2] = points2[2].WithX(leftOfRegion);
            points2[3] = points2[3].WithX(left);
            // The test region starts where setup ends. If no setup region was created, the test
            // region keeps its own top.
            if (points1.Length > 0)
                points2[0] = points2[0].WithY(points1[2].Y);
            points2[1] = points2[1].WithY(points2[0].Y);
            // Example: a setup bottom of 50 and a TestHeight of 40 give a test region from 50 to
            // 90.
            points2[2] = points2[2].WithY(points2[1].Y + this.TestHeight);
            points2[3] = points2[3].WithY(points2[2].Y);
            dgm.UpdateBorderPoints(testRegion, points2);
        }
        if ((shape.CreateClauseRegion(ClauseRegionType.Body, BodyBusinessID1, BodyID, BodyName, BodyText) is
             { } bodyRegion))
        {
            Avalonia.Point[] scenePos3 = bodyRegion.GetScenePos();
            scenePos3[0] = scenePos3[0].WithX(left);
            scenePos3[1] = scenePos3[1].WithX(leftOfRegion);
            scenePos3[2] = scenePos3[2].WithX(leftOfRegion);
            scenePos3[3] = scenePos3[3].WithX(left);
            // The body stacks only under the test region. If no test region was created, the body
            // keeps its own top even when a setup region exists.
            if (points2.Length > 0)
                scenePos3[0] = scenePos3[0].WithY(points2[2].Y);
            scenePos3[1] = scenePos3[1].WithY(scenePos3[0].Y);
            scenePos3[2] = scenePos3[2].WithY(scenePos3[1].Y + this.BodyHeight);
            scenePos3[3] = scenePos3[3].WithY(scenePos3[2].Y);
            dgm.UpdateBorderPoints(bodyRegion, scenePos3);
        }
        dgm.DeleteKeyValue("DynCreateNode");
        return shape;
    }
}
