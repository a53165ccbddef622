/*
 * Builds the straight and detour rays that an orthogonal connector uses to leave or go round a
 * shape. Borders are numbered 0 top, 1 right, 2 bottom and 3 left, Y grows downward, and ±10000
 * serves as the far end of every ray. CrossInfer derives an end point's outgoing ray, or the ray
 * from the opposite edge, from its border. GetOutLine steps m_interval out from a ray start,
 * GetParallelLine runs a line just past a side edge, and GetOppsiteLine runs one just past the far
 * edge; each reads the border number and end sign of the ray it is given. MiddleCrossInfer pins
 * rays to border midpoints and bends clipped points onto the shape's centre line.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using System.Collections.Generic;
using MelveRel.DiagramMap.Core.Interface;
using System.Linq;
using System;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Moving.Implement
{
    /// <summary>
    /// 常规 形状吸侧的 计算
    /// </summary>
    public class CrossInfer : Interface.ICrossInfor
    {
        /// <summary>
        /// These are behaviour flags that callers read. This class returns true for all of them,
        /// and MiddleCrossInfer turns AvageLayout and AllowCrossWithLine off.
        /// </summary>
        public virtual bool AvageLayout => true;
        public IShape Shape { get; private set; }
        public virtual bool AllowCrossWithLine => true;
        public virtual bool AllowChangedConnPoint => true;
        /// <summary>
        /// This is the gap, in scene units, that a detour keeps from the shape edge. GetOutLine,
        /// GetParallelLine and GetOppsiteLine all use it, so changing it moves every detour line by
        /// the same amount.
        /// </summary>
        protected int m_interval = 20;
        public CrossInfer(IShape shape)
        {
            this.Shape = shape;
        }
        /// <summary>
        /// Lists the borders a ray may leave from, in the order top, right, bottom, left.
        /// </summary>
        public virtual int[] GetBorderNo()
        {
            return new int[] { 0, 1, 2, 3 };
        }
        /// <summary>
        /// The base version supplies no edge lines and returns an empty array rather than null.
        /// </summary>
        public virtual RayLine[] GetEdgeLine(IShape otherShape)
        {
            return new RayLine[0];
        }
        public virtual bool IsExistOppsiteRayLine() => true;
        /// <summary>
        /// Builds the ray for an end point from its BorderNo. The normal ray starts at the end
        /// point's cross point and heads outward to a far coordinate. The opposite ray keeps the
        /// same X (or Y), starts on the far edge of the attached element, heads the other way and
        /// carries the opposite border number. For example, border 0 with cross point (60,10) and
        /// bottom Y 90 gives (60,90)→(60,10000) with border 2. Unattached end points and borders
        /// outside 0..3 give RayLine.Empty.
        /// </summary>
        public virtual RayLine GetRayLine(IShape otherShape, IEndPoint ep, bool oppsite = false)
        {
            if (ep.AttachElem == null) return RayLine.Empty;
            // The code treats index 0 X as the left edge, index 1 X as the right edge, index 0 Y
            // as the top and index 2 Y as the bottom.
            var shapesize = ep.AttachElem.GetScenePos(false);
            var crpt = ep.GetCrossPoint(false, false);
            switch (ep.BorderNo)
            {
                case 0://上
                    if (oppsite) return new RayLine(2, new Point(crpt.X, shapesize[2].Y), new Point(crpt.X, 10000));
                    else return new RayLine(0, crpt, new Point(crpt.X, -10000));
                case 1://右
                    if (oppsite) return new RayLine(3, new Point(shapesize[0].X, crpt.Y), new Point(-10000, crpt.Y));
                    else return new RayLine(1, crpt, new Point(10000, crpt.Y));
                case 2://下
                    if (oppsite) return new RayLine(0, new Point(crpt.X, shapesize[0].Y), new Point(crpt.X, -10000));
                    else return new RayLine(2, crpt, new Point(crpt.X, 10000));
                case 3://左
                    if (oppsite) return new RayLine(1, new Point(shapesize[1].X, crpt.Y), new Point(10000, crpt.Y));
                    else return new RayLine(3, crpt, new Point(-10000, crpt.Y));
            }
            return RayLine.Empty;
        }
        public virtual RayLine GetRayLine(IShape otherShape, IEndPoint ep, int borderNo, bool oppsite = false)
        {
            // As in the overload above, an end point with no attached element gives RayLine.Empty.
            if (ep.AttachElem == null) return RayLine.Empty;
            var shapesize = ep.AttachElem.GetScenePos(false);
            var crpt = ep.GetCrossPoint(false, false);
            switch (ep.BorderNo)
            {
                case 0://上
                    if (oppsite) return new RayLine(2, new Point(crpt.X, shapesize[2].Y), new Point(crpt.X, 10000));
                    else return new RayLine(0, crpt, new Point(crpt.X, -10000));
                case 1://右
                    if (oppsite) return new RayLine(3, new Point(shapesize[0].X, crpt.Y), new Point(-10000, crpt.Y));
                    else return new RayLine(1, crpt, new Point(10000, crpt.Y));
                case 2://下
                    if (oppsite) return new RayLine(0, new Point(crpt.X, shapesize[0].Y), new Point(crpt.X, -10000));
                    else return new RayLine(2, crpt, new Point(crpt.X, 10000));
                case 3://左
                    if (oppsite) return new RayLine(1, new Point(shapesize[1].X, crpt.Y), new Point(10000, crpt.Y));
                    else return new RayLine(3, crpt, new Point(-10000, crpt.Y));
            }
            return RayLine.Empty;
        }
        /// <summary>
        /// The base version builds no rays for a border; MiddleCrossInfer overrides it.
        /// </summary>
        public virtual List<RayLine> GetRayLines(IShape otherShape, int borderNo, int lineCount) { return new List<RayLine>(); }

        /// <summary>
        /// Clips a ray against the shape outline by pairing StartPoint with whichever of the two
        /// crossings is nearer to it. Shapes that use fixed connection points give an empty array.
        /// So do rays that cross the outline anything other than exactly twice.
        /// </summary>
        public virtual Point[] GetLinePointsCrossWithShape(RayLine ray, bool rayIsSrc)
        {
            if (Shape.UseFixedConnectionPoint) return new Point[] { };
            var crospts = GeoToolkit.GetCrossPoints(Shape.GetScenePos(false), ray.StartPoint, ray.EndPoint);
            if (crospts.Length == 2)
            {

                Point[] newpts;
                // For example, start (0,50) with crossings at (40,50) and (140,50) gives distances
                // 40 and 140, so (40,50) is kept.
                if (GeoToolkit.GetDistance(ray.StartPoint, crospts[0]) < GeoToolkit.GetDistance(ray.StartPoint, crospts[1]))
                    newpts = new Point[] { crospts[0], ray.StartPoint };
                else
                    newpts =new Point[] { crospts[1], ray.StartPoint };

                // For a source ray the order set above is reversed in place, so the points run
                // from the ray origin to the shape edge.
                if (rayIsSrc) Array.Reverse(newpts);
                return newpts;
            }

            return new Point[] { };
        }
        /// <summary>
        /// Steps m_interval out from the ray's start, away from its border. It returns two rays
        /// from that point, one toward -10000 and one toward +10000 on the other axis, and both
        /// keep the input border number. For example, border 1 with start (140,60) gives the point
        /// (160,60) and rays ending at (160,-10000) and (160,10000).
        /// </summary>
        public virtual RayLine[] GetOutLine(IShape otherShape, RayLine rayline)
        {
            var pt = rayline.StartPoint;
            Point outpt, outpt1, outpt2;
            switch (rayline.BorderNo)
            {
                case 0:
                    outpt = new Point(pt.X, pt.Y - m_interval);
                    outpt1 = new Point(-10000, pt.Y);
                    outpt2 = new Point(10000, pt.Y);
                    break;
                case 2:
                    outpt = new Point(pt.X, pt.Y + m_interval);
                    outpt1 = new Point(-10000, pt.Y);
                    outpt2 = new Point(10000, pt.Y);
                    break;
                case 1:
                    outpt = new Point(pt.X + m_interval, pt.Y);
                    outpt1 = new Point(outpt.X, -10000);
                    outpt2 = new Point(outpt.X, 10000);
                    break;
                case 3:
                    outpt = new Point(pt.X - m_interval, pt.Y);
                    outpt1 = new Point(outpt.X, -10000);
                    outpt2 = new Point(outpt.X, 10000);
                    break;
                // A border outside 0..3 marks the point empty, and the check below then returns an
                // empty array.
                default:
                    outpt = ExtendClass.EmptyPoint;
                    outpt1 = ExtendClass.EmptyPoint;
                    outpt2 = ExtendClass.EmptyPoint;
                    break;
            }
            if (outpt != ExtendClass.EmptyPoint)
            {
                var line1 = new RayLine(rayline.BorderNo, outpt, outpt1);
                var line2 = new RayLine(rayline.BorderNo, outpt, outpt2);
                return new RayLine[] { line1, line2 };
            }
            return new RayLine[0];
        }
        /// <summary>
        /// Places a line just beside a side edge of Shape.AttachElem, on the side the out-line
        /// heads toward. For a top or bottom out-line, an end X below zero picks the left edge
        /// minus m_interval with border 3; otherwise it picks the right edge plus m_interval with
        /// border 1. The line starts at the out-line's Y and runs down for top, up for bottom. For
        /// example, left edge 40 and an out-line ending at (-10000,30) give (20,30)→(20,10000) with
        /// border 3.
        /// </summary>
        public virtual RayLine GetParallelLine(IShape otherShape, RayLine outLine)
        {
            if (Shape.AttachElem == null) return RayLine.Empty;
            var shapesize = Shape.AttachElem.GetScenePos(false);
            // Missing or empty corner data returns RayLine.Empty before any index is read.
            if (shapesize == null || shapesize.Length == 0) return RayLine.Empty;
            switch (outLine.BorderNo)
            {
                case 0://上
                    double topDetourX;
                    int topBorderNo;
                    if (outLine.EndPoint.X < 0) { topDetourX = shapesize[0].X - m_interval; topBorderNo = 3; }
                    else { topDetourX = shapesize[1].X + m_interval; topBorderNo = 1; }
                    var in_pt1 = new Point(topDetourX, outLine.StartPoint.Y);
                    var in_pt2 = new Point(topDetourX, 10000);
                    return new RayLine(topBorderNo, in_pt1, in_pt2);
                case 2://下
                    double bottomDetourX;
                    int bottomBorderNo;
                    if (outLine.EndPoint.X < 0) { bottomDetourX = shapesize[0].X - m_interval; bottomBorderNo = 3; }
                    else { bottomDetourX = shapesize[1].X + m_interval; bottomBorderNo = 1; }
                    var in2_pt1 = new Point(bottomDetourX, outLine.StartPoint.Y);
                    var in2_pt2 = new Point(bottomDetourX, -10000);
                    return new RayLine(bottomBorderNo, in2_pt1, in2_pt2);
                case 1://右
                    double rightDetourY;
                    int rightBorderNo;
                    // A right out-line heading up passes above the top edge with border 0;
                    // otherwise it passes below the bottom edge with border 2. Either way it then
                    // runs toward -10000 across the shape.
                    if (outLine.EndPoint.Y < 0) { rightDetourY = shapesize[1].Y - m_interval; rightBorderNo = 0; }
                    else { rightDetourY = shapesize[2].Y + m_interval; rightBorderNo = 2; }
                    var in1_pt1 = new Point(outLine.StartPoint.X, rightDetourY);
                    var in1_pt2 = new Point(-10000, rightDetourY);
                    return new RayLine(rightBorderNo, in1_pt1, in1_pt2);
                case 3://左
                    double leftDetourY;
                    int leftBorderNo;
                    if (outLine.EndPoint.Y < 0) { leftDetourY = shapesize[1].Y - m_interval; leftBorderNo = 0; }
                    else { leftDetourY = shapesize[2].Y + m_interval; leftBorderNo = 2; }
                    var in3_pt1 = new Point(outLine.StartPoint.X, leftDetourY);
                    var in3_pt2 = new Point(10000, leftDetourY);
                    return new RayLine(leftBorderNo, in3_pt1, in3_pt2);
            }
            return RayLine.Empty;
        }
        /// <summary>
        /// Places a line past the far side of the shape, starting m_interval outside a corner, and
        /// returns it with border (BorderNo + 2) % 4. The sign of the given line's end picks the
        /// corner. For border 0, an end X above zero starts left of the left edge and below index 3
        /// Y, then runs toward +10000; otherwise it starts right of the right edge and runs toward
        /// -10000.
        /// </summary>
        public virtual RayLine GetOppsiteLine(RayLine paraLine)
        {
            if (Shape.AttachElem == null) return RayLine.Empty;
            var shapesize = Shape.AttachElem.GetScenePos(false);
            Point pt1, pt2;
            switch (paraLine.BorderNo)
            {
                // Inside each case the inner test reads the parallel line's end sign to tell
                // which side the detour came from.
                case 0:
                    if (paraLine.EndPoint.X > 0)
                    {
                        pt1 = new Point(shapesize[0].X - m_interval, shapesize[3].Y + m_interval);
                        pt2 = new Point(10000, pt1.Y);
                    }
                    else
                    {
                        pt1 = new Point(shapesize[1].X + m_interval, shapesize[3].Y + m_interval);
                        pt2 = new Point(-10000, pt1.Y);
                    }
                    break;
                case 2:
                    if (paraLine.EndPoint.X > 0)
                    {
                        pt1 = new Point(shapesize[0].X - m_interval, shapesize[0].Y - m_interval);
                        pt2 = new Point(10000, pt1.Y);
                    }
                    else
                    {
                        pt1 = new Point(shapesize[1].X + m_interval, shapesize[0].Y - m_interval);
                        pt2 = new Point(-10000, pt1.Y);
                    }

                    break;
                // For border 1 the line runs vertically m_interval left of the left edge. It goes
                // downward from above the top when the end Y is positive, and upward from below
                // the bottom otherwise.
                case 1:
                    if (paraLine.EndPoint.Y > 0)
                    {
                        pt1 = new Point(shapesize[0].X - m_interval, shapesize[0].Y - m_interval);
                        pt2 = new Point(pt1.X, 10000);
                    }
                    else
                    {
                        pt1 = new Point(shapesize[0].X - m_interval, shapesize[3].Y + m_interval);
                        pt2 = new Point(pt1.X, -10000);
                    }
                    break;
                // Border 3 mirrors border 1, running m_interval past the right edge instead.
                case 3:
                    if (paraLine.EndPoint.Y > 0)
                    {
                        pt1 = new Point(shapesize[1].X + m_interval, shapesize[0].Y - m_interval);
                        pt2 = new Point(pt1.X, 10000);
                    }
                    else
                    {
                        pt1 = new Point(shapesize[1].X + m_interval, shapesize[3].Y + m_interval);
                        pt2 = new Point(pt1.X, -10000);
                    }
                    break;
                default:
                    pt1 = ExtendClass.EmptyPoint;
                    pt2 = ExtendClass.EmptyPoint;
                    break;
            }
            // For example, border 3 becomes (3 + 2) % 4 = 1. An unknown border leaves pt1 empty
            // and returns RayLine.Empty.
            if (pt1 != ExtendClass.EmptyPoint)
                return new RayLine((paraLine.BorderNo + 2) % 4, pt1, pt2);
            return RayLine.Empty;
        }
    }

    /// <summary>
    /// 中心点射线线
    /// </summary>
    public class MiddleCrossInfer : CrossInfer
    {
        /// <summary>
        /// Connects at border midpoints, so these flags are off while the base detour methods are
        /// kept.
        /// </summary>
        public override bool AvageLayout => false;
        public override bool AllowCrossWithLine => false;
        public MiddleCrossInfer(IShape shape) : base(shape)
        {
        }
        public override RayLine[] GetEdgeLine(IShape otherShape)
        {
            return new RayLine[] { };
        }

        /// <summary>
        /// Returns lineCount copies of one ray that starts at the middle of the chosen border and
        /// heads outward, so every line shares that midpoint. For example, left X 0, right X 100
        /// and top Y 0 with border 0 give (50,0)→(50,-10000). A lineCount of zero, or a border
        /// outside 0..3, gives an empty list.
        /// </summary>
        public override List<RayLine> GetRayLines(IShape otherShape, int borderNo, int lineCount)
        {
            var raylinelist = new List<RayLine>();
            var shapesize = Shape.GetScenePos(false);
            if (borderNo == 0)
            {
                var wid = (shapesize[1].X + shapesize[0].X) / 2;
                for (int i = 0; i < lineCount; i++)
                {
                    var pt = new Point(wid, shapesize[0].Y);
                    var endpt = new Point(pt.X, -10000);
                    var line = new RayLine(borderNo, pt, endpt);
                    raylinelist.Add(line);
                }
            }
            else if (borderNo == 2)
            {
                var wid = (shapesize[1].X + shapesize[0].X) / 2;
                for (int i = 0; i < lineCount; i++)
                {
                    var pt = new Point(wid, shapesize[2].Y);
                    var endpt = new Point(pt.X, 10000);
                    var line = new RayLine(borderNo, pt, endpt);
                    raylinelist.Add(line);
                }
            }
            else if (borderNo == 1)
            {
                // Right and left borders place the start halfway between index 1 Y and index 2 Y.
                var heigh = (shapesize[2].Y + shapesize[1].Y) / 2;
                for (int i = 0; i < lineCount; i++)
                {
                    var pt = new Point(shapesize[1].X, heigh);
                    var endpt = new Point(10000, pt.Y);
                    var line = new RayLine(borderNo, pt, endpt);
                    raylinelist.Add(line);
                }
            }
            else if (borderNo == 3)
            {
                var heigh = (shapesize[2].Y + shapesize[1].Y) / 2;
                for (int i = 0; i < lineCount; i++)
                {
                    var pt = new Point(shapesize[0].X, heigh);
                    var endpt = new Point(-10000, pt.Y);
                    var line = new RayLine(borderNo, pt, endpt);
                    raylinelist.Add(line);
                }
            }
            return raylinelist;
        }

        /// <summary>
        /// Takes the base clip and, when its two points are off the shape's centre line, replaces
        /// them with a four-point orthogonal path. That path jogs halfway between the two points
        /// onto the centre line. Points already centred, and empty base results, are returned
        /// unchanged.
        /// </summary>
        public override Point[] GetLinePointsCrossWithShape(RayLine ray, bool rayIsSrc)
        {
            var pts = base.GetLinePointsCrossWithShape(ray, rayIsSrc);
            if (pts.Length == 2)
            {
                var shapesize = Shape.GetScenePos(false);
                // Equal X means a vertical pair, which is compared with the horizontal centre of
                // the shape.
                if (pts[0].X == pts[1].X)
                {
                    var mid = (shapesize[0].X + shapesize[1].X) / 2;
                    if (pts[0].X != mid)
                    {
                        // For example, (30,0) and (30,-40) with centre X 50 give (30,0), (30,-20),
                        // (50,-20), (50,-40), so the last point sits on the centre line rather
                        // than at pts[1].
                        var width = (pts[0].Y + pts[1].Y) / 2;
                        var ppt = pts[0];
                        var ppt1 = new Point(pts[0].X, width);
                        var ppt2 = new Point(mid, width);
                        var ppt3 = new Point(mid, pts[1].Y);
                        return new Point[] { ppt, ppt1, ppt2, ppt3 };
                    }
                }
                else
                {
                    // Horizontal pairs are compared with the vertical centre, taken from index 0 Y
                    // and index 3 Y.
                    var heigh = (shapesize[0].Y + shapesize[3].Y) / 2;
                    if (pts[0].Y != heigh)
                    {
                        var width = (pts[0].X + pts[1].X) / 2;
                        Point ppt, ppt1, ppt2, ppt3;
                        // In both branches, the end that came from the shape crossing is the one
                        // moved onto the centre line. This is because the base puts that crossing
                        // last for a source ray and first otherwise.
                        if (rayIsSrc)
                        {
                            ppt = pts[0];
                            ppt1 = new Point(width, ppt.Y);
                            ppt2 = new Point(width, heigh);
                            ppt3 = new Point(pts[1].X, heigh);
                        }
                        else
                        {
                            ppt = new Point(pts[0].X, heigh);
                            ppt1 = new Point(width, heigh);
                            ppt2 = new Point(width, pts[1].Y);
                            ppt3 = pts[1];
                        }
                        return new Point[] { ppt, ppt1, ppt2, ppt3 };
                    }
                }
            }
            return pts;
        }
    }
}
