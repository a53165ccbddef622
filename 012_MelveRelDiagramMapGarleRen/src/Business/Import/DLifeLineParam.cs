/*
 * Creates a lifeline with "LifeLifeExpand" set to false. For a positive Length it then moves point
 * 5 to Length below point 4 and writes the points back; for example, point 4 at Y 40 with Length
 * 300 puts point 5 at Y 340.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Business.Import;

public class DLifeLineParam : BaseShapeParam<Lifeline>
{
    public int Length { get; set; }

    protected override Lifeline CreateShape(IDiagram dgm)
    {
        dgm.AddKeyValue("LifeLifeExpand", (object)false);
        Lifeline lifeline = base.CreateShape(dgm);
        if (lifeline != null && this.Length > 0)
        {
            Avalonia.Point[] scenePos = lifeline.GetScenePos();
            scenePos[5] = scenePos[5].WithY(scenePos[4].Y + this.Length);
            dgm.UpdateBorderPoints(lifeline, scenePos);
        }
        dgm.DeleteKeyValue("LifeLifeExpand");
        return lifeline;
    }
}
