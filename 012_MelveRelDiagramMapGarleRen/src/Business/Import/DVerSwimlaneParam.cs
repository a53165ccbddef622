/*
 * Imports vertical swimlanes by one of three routes: a sibling placed after the lane named by
 * PrevLaneID, a sublane added to the lane named by ParentID, or a top-level lane. Every route
 * applies the imported Size through UpdateSize. Siblings also resize their parent to fit, and
 * top-level lanes are moved to Location. The protected virtual steps are the hooks that the
 * horizontal subclass overrides.
 */
using System.Linq;
using MelveRel.DiagramMap.GarleRen.Element.Activity;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Business.Import;

public class DVerSwimlaneParam : BaseShapeParam<VerticalSwimlane>
{
    public string ParentID { get; set; }

    public string PrevLaneID { get; set; }

    protected override VerticalSwimlane CreateShape(IDiagram dgm)
    {
        // When a parent is named, the imported Location is cleared before any route runs.
        if (!string.IsNullOrEmpty(ParentID))
        {
            this.Location = ExtendClass.EmptyPoint;
        }

        // PrevLaneID takes priority, so ParentID is not consulted when it resolves to a lane. An
        // unresolved PrevLaneID falls through to the parent route or the top-level route.
        if (!string.IsNullOrEmpty(PrevLaneID))
        {
            VerticalSwimlane prev = dgm.GetElement(PrevLaneID) as VerticalSwimlane;
            if (prev != null)
            {
                return this.CreateSibling(dgm, prev, true);
            }
        }

        if (string.IsNullOrEmpty(ParentID))
            return this.CreateSwimlane(dgm);
        VerticalSwimlane parent = dgm.GetElement(ParentID) as VerticalSwimlane;
        // A ParentID that doesn't resolve to a lane yields null rather than a top-level lane.
        return parent != null ? this.CreateSublane(dgm, parent) : null;
    }

    protected virtual VerticalSwimlane CreateSibling(
        IDiagram dgm,
        VerticalSwimlane sibling,
        bool after)
    {
        VerticalSwimlane shape = sibling.CreateSibling(after, this.TypeID, this.ID, this.Name, this.Text,
            this.BusinessID, null, true);
        // The size and parent adjustments run only when the new sibling has a parent lane; a
        // top-level sibling is returned as created.
        if (shape == null || shape.ParentLane == null)
            return shape;
        this.UpdateSize(dgm, shape);
        this.UpdateParentSize(shape.ParentLane, shape);
        // After the resizes, the lane's current bottom is applied again and its location is
        // refreshed.
        shape.SetBottom(shape.Bottom, true);
        shape.RefreshLocation();
        return shape;
    }

    protected virtual VerticalSwimlane CreateSublane(
        IDiagram dgm,
        VerticalSwimlane parentLane)
    {
        VerticalSwimlane shape = base.CreateShape(dgm);
        if (shape == null)
            return shape;
        this.UpdateSize(dgm, shape);
        // The lane is sized before AddSublane, so it is added with its imported dimensions.
        parentLane.AddSublane(shape);
        return shape;
    }

    protected virtual VerticalSwimlane CreateSwimlane(IDiagram dgm)
    {
        VerticalSwimlane shape = base.CreateShape(dgm);
        if (shape == null)
            return shape;
        this.UpdateSize(dgm, shape);
        // Only top-level lanes are moved to the imported Location, and the diagram is then
        // invalidated.
        this.UpdateLocation(shape);
        shape.Diagram.Invalidate();
        return shape;
    }

    protected virtual bool UpdateSize(IDiagram dgm, VerticalSwimlane swimlane)
    {
        // An empty Size leaves the default shape unchanged; the return value reports whether a
        // resize happened.
        if (!ExtendClass.IsEmpty(this.Size))
        {
            var scenePoints = swimlane.GetScenePos();
            // Keeps the top-left corner and rebuilds the others. For example, top-left (10,20)
            // with size 100×300 gives a right edge of 110 and a bottom of 320, while corner 1
            // keeps its existing Y.
            scenePoints[1] = scenePoints[1].WithX(scenePoints[0].X + this.Size.Width);
            scenePoints[2] = scenePoints[2].WithX(scenePoints[1].X);
            scenePoints[2] = scenePoints[2].WithY(scenePoints[0].Y + this.Size.Height);
            scenePoints[3] = scenePoints[3].WithX(scenePoints[0].X).WithY(scenePoints[2].Y);
            swimlane.Diagram.UpdateBorderPoints(swimlane, scenePoints);
            return true;
        }

        return false;
    }

    protected virtual void UpdateParentSize(VerticalSwimlane parentLane, VerticalSwimlane swimlane)
    {
        if (parentLane == null || parentLane.Sublanes.Length == 0)
            return;
        // Example: sublanes 100 and 150 wide make the parent 250 wide. Only the right edge moves,
        // and nothing is written if the width already matches.
        double width = parentLane.Sublanes.Sum(s => s.Size.Width);
        if (width == parentLane.Size.Width)
            return;
        Avalonia.Point[] scenePos = parentLane.GetScenePos();
        scenePos[1] = scenePos[1].WithX(scenePos[0].X + width);
        scenePos[2] = scenePos[2].WithX(scenePos[1].X);
        parentLane.Diagram.UpdateBorderPoints(parentLane, scenePos);
    }

    protected virtual bool UpdateLocation(VerticalSwimlane swimlane)
    {
        if (!ExtendClass.IsEmpty(this.Location))
        {
            Point movingPos = this.Location;
            // This is the offset from the lane's current top-left to Location; for example,
            // Location (200,50) with the lane at (20,10) moves it by (180,40).
            Point vector = new Point(movingPos.X - swimlane.Left, movingPos.Y - swimlane.Top);
            swimlane.MoveElement(vector);
            return true;
        }

        return false;
    }
}
