/*
 * Chooses where an orthogonal connector meets a rectangle element while a line is being drawn. The
 * element's scene corners from GetScenePos(false) are read as top-left, top-right, bottom-right
 * and bottom-left. Border numbers 0 to 3 are read as top, right, bottom and left.
 * GetTempCrossPoint asks the element which border faces the point; if the point lies within that
 * border's span it is projected straight onto the border, otherwise the border's midpoint is used.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement;

public class RectangleConnRectangularInfer : BaseRectangularInfer
{
    public RectangleConnRectangularInfer(IElement ele) : base(ele)
    {
    }
    
    /// <summary>
    /// Example with corners (0,0)-(100,50) and border 0: the point (30,-20) is in range and gives
    /// (30,0); the point (130,-20) is out of range and gives (50,0).
    /// </summary>
    public override Point GetTempCrossPoint(IDiagram dgm, IEndPoint tempEp, Point point)
    {
        var trgBorderNo = Element.GetBorderNo(point);
        var isInRange = PointInHorOrVerRange(trgBorderNo, point);
        if (isInRange)
        {
            return GetTempPointWhenInHorOrVerRange(trgBorderNo, point);
        }
        else
        {
            return GetElementEdgeMiddlePoint(trgBorderNo);

        }
    }

    /// <summary>
    /// Both bounds are inclusive, so a point level with a corner counts as in range; a border
    /// number outside 0 to 3 gives false.
    /// </summary>
    public bool PointInHorOrVerRange(int borderNo, Point point)
    {
        var ptArray = Element.GetScenePos(false);
        switch (borderNo)
        {
            case 0:
            {
                return point.X >= ptArray[0].X && point.X <= ptArray[1].X;
            }
            case 1:
            {
                return point.Y >= ptArray[1].Y && point.Y <= ptArray[2].Y;
            }
            case 2:
            {
                return point.X >= ptArray[3].X && point.X <= ptArray[2].X;
            }
            case 3:
            {
                return point.Y >= ptArray[0].Y && point.Y <= ptArray[3].Y;
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps the coordinate along the border and replaces the other one with the border's X or Y; a
    /// border number outside 0 to 3 returns the point unchanged.
    /// </summary>
    public Point GetTempPointWhenInHorOrVerRange(int borderNo, Point point)
    {
        var ptArray = Element.GetScenePos(false);
        switch (borderNo)
        {
            case 0:
            {
                return new Point(point.X, ptArray[0].Y);
            }
            case 1:
            {
                return new Point(ptArray[1].X, point.Y);
            }
            case 2:
            {
                return new Point(point.X, ptArray[2].Y);
            }
            case 3:
            {
                return new Point(ptArray[0].X, point.Y);
            }
        }

        return point;
    }

    public Point GetElementEdgeMiddlePoint(int borderNo)
    {
        var ptArray = Element.GetScenePos(false);
        switch (borderNo)
        {
            case 0:
            {
                return new Point((ptArray[0].X + ptArray[1].X) / 2, ptArray[0].Y);
            }
            case 1:
            {
                return new Point(ptArray[1].X, (ptArray[1].Y + ptArray[2].Y) / 2);
            }
            case 2:
            {
                return new Point((ptArray[3].X + ptArray[2].X) / 2, ptArray[2].Y);
            }
            case 3:
            {
                return new Point(ptArray[0].X, (ptArray[0].Y + ptArray[3].Y) / 2);
            }
        }

        // Fallback for a border number outside 0 to 3: the centre of the rectangle, taken from the
        // top edge's X values and the right edge's Y values.
        return new Point((ptArray[0].X+ptArray[1].X)/2, (ptArray[1].Y+ptArray[2].Y)/2);
    }

    /// <summary>
    /// Builds four rays indexed by border number. Each starts on its edge, in line with the inner
    /// point, and runs outward to a coordinate of ±10000. For the point (30,20) in a (0,0)-(100,50)
    /// rectangle, the top ray runs from (30,0) to (30,-10000) and the right ray from (100,20) to
    /// (10000,20).
    /// </summary>
    protected override RayLine[] GetRayLinesWhenInShape(Point inShapePt)
    {
        RayLine[] rayLines = new RayLine[4];
        var mosPts = Element.GetScenePos(false);
        var hPt = inShapePt.X;
        var vPt = inShapePt.Y;

        //topRayLine
        var topRayLine_startPt = new Point(hPt, mosPts[0].Y);
        var topRayLine_endPt = new Point(topRayLine_startPt.X, -10000);
        rayLines[0] = new RayLine(0, topRayLine_startPt, topRayLine_endPt);

        //rightRayLine
        var rightRayLine_startPt = new Point(mosPts[1].X, vPt);
        var rightRayLine_endPt = new Point(10000, rightRayLine_startPt.Y);
        rayLines[1] = new RayLine(1, rightRayLine_startPt, rightRayLine_endPt);

        //bottomRayLine
        var bottomRayLine_startPt = new Point(hPt, mosPts[2].Y);
        var bottomRayLine_endPt = new Point(bottomRayLine_startPt.X, 10000);
        rayLines[2] = new RayLine(2, bottomRayLine_startPt, bottomRayLine_endPt);

        //leftRayLine
        var leftRayLine_startPt = new Point(mosPts[0].X, vPt);
        var leftRayLine_endPt = new Point(-10000, leftRayLine_startPt.Y);
        rayLines[3] = new RayLine(3, leftRayLine_startPt, leftRayLine_endPt);
        return rayLines;
    }
}
