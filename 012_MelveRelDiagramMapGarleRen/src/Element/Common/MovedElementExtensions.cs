/*
 * Extension helpers that read a MovedElement drag: which side of a rectangle moves, numbered 0
 * left, 1 top, 2 right, 3 bottom as in LinkedRectangle's border methods, how far a point or the
 * whole element shifted, which corner was grabbed, and whether the hit test was a border or line
 * move. Shift helpers compare NewPoints with OrignalPoints at the same index, and the
 * grabbed-point helpers read the first entry of MovedPoints.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Shape;
namespace MelveRel.DiagramMap.GarleRen.Element.Common
{
    public static class MovedElementExtensions
    {
        /// <summary>
        /// 获取移动的边的序号，如果不是移动边，则返回-1
        /// </summary>
        public static int GetEdgtIndex(this MovedElement movedElem)
        {
            // Side checks run left, top, right, bottom and the first match wins; -1 also results
            // when none matches.
            if(movedElem.IsMoveShapeEdge())
            {
                if(movedElem.IsMoveLeftEdge())
                    return 0;
                if(movedElem.IsMoveTopEdge())
                    return 1;
                if(movedElem.IsMoveRightEdge())
                    return 2;
                if(movedElem.IsMoveBottomEdge())
                    return 3;
            }
            return -1;
        }
        /// <summary>
        /// Shift of the point at borderIndex; 0 unless both point lists hold at least four entries.
        /// </summary>
        public static double GetDeltaX(this MovedElement movedElem, int borderIndex)
        {
            if(4 <= movedElem.NewPoints.Count && 4 <= movedElem.OrignalPoints.Length)
                return movedElem.NewPoints[borderIndex].X - movedElem.OrignalPoints[borderIndex].X;
            return 0;
        }
        /// <summary>
        /// The X shift of the whole element: every point moves alike, so the first point's shift.
        /// 0 when there are no points.
        /// </summary>
        public static double GetDeltaX(this MovedElement movedElem)
        {
            if(0 < movedElem.NewPoints.Count && 0 < movedElem.OrignalPoints.Length)
                return movedElem.NewPoints[0].X - movedElem.OrignalPoints[0].X;
            return 0;
        }
        /// <summary>
        /// The Y shift of the whole element, taken from the first point as in GetDeltaX().
        /// </summary>
        public static double GetDeltaY(this MovedElement movedElem)
        {
            if(0 < movedElem.NewPoints.Count && 0 < movedElem.OrignalPoints.Length)
                return movedElem.NewPoints[0].Y - movedElem.OrignalPoints[0].Y;
            return 0;
        }
        /// <summary>
        /// Unlike the X version, both lists must hold exactly four points, otherwise 0.
        /// </summary>
        public static double GetDeltaY(this MovedElement movedElem, int borderIndex)
        {
            if(4 == movedElem.NewPoints.Count && 4 == movedElem.OrignalPoints.Length)
                return movedElem.NewPoints[borderIndex].Y - movedElem.OrignalPoints[borderIndex].Y;
            return 0;
        }
        /// <summary>
        /// Reads the first moved point without a count check, so MovedPoints must not be empty; the
        /// same holds for GetOriginalX and GetOriginalY.
        /// </summary>
        public static Point GetOriginalPoint(this MovedElement movedElem)
        {
            return movedElem.MovedPoints[0].OriPoint;
        }
        public static double GetOriginalX(this MovedElement movedElem)
        {
            return movedElem.MovedPoints[0].OriPoint.X;
        }
        public static double GetOriginalY(this MovedElement movedElem)
        {
            return movedElem.MovedPoints[0].OriPoint.Y;
        }
        /// <summary>
        /// -1 when no point is moved, which each corner test below reads as false.
        /// </summary>
        public static int GetPointIndex(this MovedElement movedElem)
        {
            if(0 < movedElem.MovedPoints.Count)
                return movedElem.MovedPoints[0].Index;
            return -1;
        }
        /// <summary>
        /// True only for the MOVE_BORDER hit code; a null HitTest gives false.
        /// </summary>
        public static bool MoveBorder(this MovedElement movedElem)
        {
            return null != movedElem.HitTest && HitTestCode.MOVE_BORDER == movedElem.HitTest.Code;
        }
        /// <summary>
        /// Corners 2 and 3 lie on the bottom side; this test does not check IsMovePoint first,
        /// unlike the left and right ones.
        /// </summary>
        public static bool MoveBottomBorderPoint(this MovedElement movedElem)
        {
            int pointIndex = movedElem.GetPointIndex();

            return 2 == pointIndex || 3 == pointIndex;
        }
        /// <summary>
        /// Corners 0 and 3 form the left side; false when the drag is not a point move.
        /// </summary>
        public static bool MoveLeftBorderPoint(this MovedElement movedElem)
        {
            if(movedElem.IsMovePoint())
            {
                int pointIndex = movedElem.GetPointIndex();
                return 0 == pointIndex || 3 == pointIndex;
            }
            return false;
        }
        /// <summary>
        /// A hit on the border itself also counts as a line move, besides MOVE_LINE.
        /// </summary>
        public static bool MoveLine(this MovedElement movedElem)
        {
            return null != movedElem.HitTest && (HitTestCode.BORDER == movedElem.HitTest.Code  || HitTestCode.MOVE_LINE == movedElem.HitTest.Code);
        }
        /// <summary>
        /// Corners 1 and 2 form the right side; false when the drag is not a point move.
        /// </summary>
        public static bool MoveRightBorderPoint(this MovedElement movedElem)
        {
            if(movedElem.IsMovePoint())
            {
                int pointIndex = movedElem.GetPointIndex();
                return 1 == pointIndex || 2 == pointIndex;
            }
            return false;
        }
    }
}
