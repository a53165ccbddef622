/*
 * Builds horizontal swimlanes by reusing the vertical-lane import with the axes swapped. The
 * requested height is published under "DynFormHorSwHeight" while the lane is created, and parent
 * lanes are resized to the summed height of their sublanes. A lane that follows a sibling takes
 * the sibling's horizontal extent.
 */
using System.Linq;
using MelveRel.DiagramMap.GarleRen.Element.Activity;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Business.Import;

public class DHorSwimlaneParam : DVerSwimlaneParam
{
    protected override VerticalSwimlane CreateShape(IDiagram dgm)
    {
        dgm.AddKeyValue("DynFormHorSwHeight", (object)this.Size.Height);
        VerticalSwimlane shape = null;
        // Unlike the base class, finding the previous lane does not return early. If ParentID is
        // also set, the lane is created again under the parent or as a top-level lane, and that
        // result is returned.
        if (PrevLaneID != null)
        {
            VerticalSwimlane prev = dgm.GetElement(PrevLaneID) as VerticalSwimlane;
            if (prev != null)
                shape = this.CreateSibling(dgm, prev, true);
        }

        if (ParentID != null)
        {
            VerticalSwimlane parent = dgm.GetElement(ParentID) as VerticalSwimlane;
            if (parent != null)
                shape = this.CreateSublane(dgm, parent);
            else
                shape = this.CreateSwimlane(dgm);
        }

        dgm.DeleteKeyValue("DynFormHorSwHeight");
        return shape;
    }

    protected override void UpdateParentSize(VerticalSwimlane parentLane, VerticalSwimlane swimlane)
    {
        if (parentLane == null || parentLane.Sublanes.Length == 0)
            return;
        // Example: sublanes 80 and 120 high give 200, and the parent is resized only if its height
        // differs.
        double height = parentLane.Sublanes.Sum(s => s.Size.Height);
        if (height == parentLane.Size.Height)
            return;
        this.UpdateBorderPoints(parentLane, height, false);
    }

    protected override bool UpdateSize(IDiagram dgm, VerticalSwimlane swimlane)
    {
        if (!ExtendClass.IsEmpty(this.Size))
        {
            // With no previous lane the imported width is applied. A PrevLaneID that is set but
            // doesn't resolve to a shape falls back to the same width.
            if (string.IsNullOrEmpty(PrevLaneID))
                this.UpdateBorderPoints(swimlane, this.Size.Width, true);
            else if (dgm.GetElement(PrevLaneID) is IShape prevSwimlane)
            {
                var prevScenePos = prevSwimlane.GetScenePos();
                var scenePos = swimlane.GetScenePos();
                // All four corners are aligned in X to the previous lane only when both the width
                // and the left edge differ; if either already matches, the corners are left as
                // they are.
                if (prevScenePos[1].X - prevScenePos[0].X != scenePos[1].X - scenePos[0].X &&
                    scenePos[0].X != prevScenePos[0].X)
                {
                    scenePos[0] = scenePos[0].WithX(prevScenePos[0].X);
                    scenePos[3] = scenePos[3].WithX(prevScenePos[3].X);
                    scenePos[1] = scenePos[1].WithX(prevScenePos[1].X);
                    scenePos[2] = scenePos[2].WithX(prevScenePos[2].X);
                    dgm.UpdateBorderPoints(swimlane, scenePos);
                }
            }
            else
                this.UpdateBorderPoints(swimlane, this.Size.Width, true);
            // Height is applied in every non-empty-size case, after the horizontal extent has been
            // settled.
            UpdateBorderPoints(swimlane, this.Size.Height, false);
            return true;
        }

        return false;
    }
}
