/*
 * Computes the orthogonal routing rays for a connection line attached to a Port, whose BorderNo
 * names the side it leaves from. Sides 0 to 3 are the edges at pts[0].Y, pts[1].X, pts[2].Y and
 * pts[0].X of the scene corner array, and most rays run from a side out to a far coordinate of
 * ±10000. GetRayLines and GetOutOfLine first test whether the other end or shape lies inside the
 * port's parent. They then dispatch either to an in-range builder, which leaves from the side
 * facing away from the port's border, or to an out-range builder, which leaves from the port's own
 * border. GetParallelLine and GetOutLineOtherLine build a further leg 20 units outside the
 * parent's edges, and GetBorderNoWhenPointOutOfShape flips a border to the opposite side with
 * (BorderNo + 2) % 4 when a point falls inside the parent.
 */
using Avalonia;
using System;
using System.Collections.Generic;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Path = Avalonia.Controls.Shapes.Path;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    /// <summary>
    /// Most members cast Element directly to Port, so the element given to the constructor has to
    /// be a Port or those casts throw InvalidCastException.
    /// </summary>
    public class PortConnRectangularInfer : BaseRectangularInfer
    {
        public PortConnRectangularInfer(IElement ele) : base(ele) { }

        protected override RayLine[] GetRayLinesWhenInShape(Point inShapePt)
        {
            return base.GetRayLinesWhenInShape(inShapePt);
        }

        /// <summary>
        /// Picks the side the ray leaves from, then projects scenePt onto it. The port's own border
        /// is flipped to the opposite side when the source shape lies inside the parent, or when
        /// the source is a sibling port on the same parent and this port is not AnySide; for
        /// example BorderNo 1 becomes (1 + 2) % 4 = 3.
        /// </summary>
        public override RayLine GetRayLine(IShape srcShape, Point scenePt)
        {
            var port = (Port)Element;
            var borderNo = port.BorderNo;
            if (port.Parent != null && port.Parent is IShape parent)
            {
                if (parent.GetSceneRectangle().Contains(srcShape.GetSceneRectangle()))
                    borderNo = (port.BorderNo + 2) % 4;
                else if (srcShape is Port && srcShape.Parent == port.Parent && port.PortAttachType != PortAttachType.AnySide)
                {
                    borderNo = (port.BorderNo + 2) % 4;
                }
            }

            var pts = Element.GetScenePos(false);
            var midX = (pts[0].X + pts[1].X) / 2;
            var midY = (pts[1].Y + pts[2].Y) / 2;
            
            // When the parent is itself a port, only the axis of the chosen side is kept. The side
            // on that axis is the one whose edge midpoint is nearer the source shape's centre, so
            // a source centre above the port turns side 2 into 0; equal distances pick 2 or 3.
            if (port.Parent is IPort)
            {
                var center = srcShape.GetCenterPoint();
                Point up, down;
                if (borderNo == 0 || borderNo == 2)
                {
                    up = new Point(midX, pts[0].Y);
                    down = new Point(midX, pts[2].Y);
                    borderNo = GeoToolkit.GetDistance(center, up) < GeoToolkit.GetDistance(center, down) ? 0 : 2;
                }
                else
                {
                    up = new Point(pts[1].X, midY);
                    down = new Point(pts[0].X, midY);
                    borderNo = GeoToolkit.GetDistance(center, up) < GeoToolkit.GetDistance(center, down) ? 1 : 3;
                }
            }

            // The ray starts on the chosen side at scenePt's X for sides 0 and 2, or its Y for
            // sides 1 and 3, and runs outward. For side 1 with pts[1].X = 200 and scenePt (250,
            // 40) it goes from (200, 40) to (10000, 40); any other side number yields
            // RayLine.Empty.
            switch (borderNo)
            {
                case 0:
                    return new RayLine(0, new Point(scenePt.X, pts[0].Y), new Point(scenePt.X, -10000));
                case 1:
                    return new RayLine(1, new Point(pts[1].X, scenePt.Y), new Point(10000, scenePt.Y));
                case 2:
                    return new RayLine(2, new Point(scenePt.X, pts[2].Y), new Point(scenePt.X, 10000));
                case 3:
                    return new RayLine(3, new Point(pts[0].X, scenePt.Y), new Point(-10000, scenePt.Y));
                default:
                    return RayLine.Empty;
            }
        }

        /// <summary>
        /// Returns the two port edges parallel to the port's border, each tagged with its own side
        /// number: the pts[0].Y and pts[2].Y edges for borders 0 and 2, the pts[1].X and pts[0].X
        /// edges for borders 1 and 3. A BorderNo outside 0 to 3 gives an empty array.
        /// </summary>
        public override RayLine[] GetEdgeRayLine()
        {
            var port = (Port)Element;
            var rectangle = port.GetScenePos(false);
            var w = rectangle[1].X - rectangle[0].X;
            var h = rectangle[2].Y - rectangle[1].Y;
            List<RayLine> edgeRayLines = new List<RayLine>();
            if (port.BorderNo == 0 || port.BorderNo == 2)
            {
                edgeRayLines.AddRange(new[]
                {
                    new RayLine(0, rectangle[0], rectangle[1]),
                    new RayLine(2, rectangle[3], rectangle[2]),
                });
            }
            else if (port.BorderNo == 1 || port.BorderNo == 3)
            {
                edgeRayLines.AddRange(new[]
                {
                    new RayLine(1, rectangle[1], rectangle[2]),
                    new RayLine(3, rectangle[0], rectangle[3]),
                });
            }

            return edgeRayLines.ToArray();
        }

        /// <summary>
        /// A point inside the parent's scene rectangle maps to the side opposite the port's border,
        /// any other point to the border itself. A parent, when set, has to be an IShape because of
        /// the direct cast.
        /// </summary>
        public override int GetBorderNoWhenPointOutOfShape(Point scenePt)
        {
            var port = (Port)Element;
            if (port.Parent != null)
            {
                if (((IShape)port.Parent).GetSceneRectangle().Contains(scenePt))
                    return (port.BorderNo + 2) % 4;
            }

            return port.BorderNo;
        }

        /// <summary>
        /// Builds a leg perpendicular to outLine, 20 units outside the parent's edge. For outLine
        /// sides 0 and 2 the sign of its end X picks the parent's right or left side; for sides 1
        /// and 3 the sign of its end Y picks the bottom or top side. Without a parent that is an
        /// IShape it returns RayLine.Empty.
        /// </summary>
        public override RayLine GetParallelLine(RayLine outLine)
        {
            var port = (Port)Element;
            if (port.Parent == null) return RayLine.Empty;
            var shape = port.Parent as IShape;
            if (shape == null) return RayLine.Empty;
            var pts = shape.GetScenePos(false);
            switch (outLine.BorderNo)
            {
                // Example: an outLine on side 0 ending at (10000, 40), with the parent's right
                // edge at X = 300, gives a line from (320, 40) to (320, 10000), tagged as side 1.
                case 0:
                    if (outLine.EndPoint.X > 0)
                    {
                        var start1 = new Point(pts[1].X + 20, outLine.StartPoint.Y);
                        var end1 = new Point(start1.X, 10000);
                        return new RayLine(1, start1, end1);
                    }
                    else
                    {
                        var start1 = new Point(pts[0].X - 20, outLine.StartPoint.Y);
                        var end1 = new Point(start1.X, 10000);
                        return new RayLine(3, start1, end1);
                    }
                // A positive end Y puts the leg 20 below the parent's pts[2].Y, otherwise 20 above
                // its pts[1].Y, and the leg runs toward X = -10000.
                case 1:
                    if (outLine.EndPoint.Y > 0)
                    {
                        var start1 = new Point(outLine.StartPoint.X, pts[2].Y + 20);
                        var end1 = new Point(-10000, start1.Y);
                        return new RayLine(2, start1, end1);
                    }
                    else
                    {
                        var start1 = new Point(outLine.StartPoint.X, pts[1].Y - 20);
                        var end1 = new Point(-10000, start1.Y);
                        return new RayLine(0, start1, end1);
                    }
                case 2:
                    if (outLine.EndPoint.X > 0)
                    {
                        var start1 = new Point(pts[2].X + 20, outLine.StartPoint.Y);
                        var end1 = new Point(start1.X, -10000);
                        return new RayLine(1, start1, end1);
                    }
                    else
                    {
                        var start1 = new Point(pts[0].X - 20, outLine.StartPoint.Y);
                        var end1 = new Point(start1.X, -10000);
                        return new RayLine(3, start1, end1);
                    }
                // Same split as side 1, but using pts[3].Y and pts[0].Y, with the leg running
                // toward X = 10000.
                case 3:
                    if (outLine.EndPoint.Y > 0)
                    {
                        var start1 = new Point(outLine.StartPoint.X, pts[3].Y + 20);
                        var end1 = new Point(10000, start1.Y);
                        return new RayLine(2, start1, end1);
                    }
                    else
                    {
                        var start1 = new Point(outLine.StartPoint.X, pts[0].Y - 20);
                        var end1 = new Point(10000, start1.Y);
                        return new RayLine(0, start1, end1);
                    }
                default:
                    return RayLine.Empty;
            }
        }

        /// <summary>
        /// The other end counts as in range when scenePt lies inside the parent's rectangle, or on
        /// the same sibling-port test GetRayLine uses for flipping. Without a parent that is an
        /// IShape no rays are returned.
        /// </summary>
        public override RayLine[] GetRayLines(IShape otherShape, Point scenePt)
        {
            var port = (Port)Element;
            var shape = port.Parent as IShape;
            if (shape != null)
            {
                if (shape.GetSceneRectangle().Contains(scenePt) || otherShape is Port && otherShape.Parent == port.Parent && port.PortAttachType != PortAttachType.AnySide)
                {
                    return GetRayLinesWhenScenePtInAttachRange();
                }
                else
                {
                    return GetRayLinesWhenScenePtOutAttachRange();
                }
            }
            else
            {
                return Array.Empty<RayLine>();
            }
        }

        /// <summary>
        /// Returns one ray from the middle of the side opposite the port's border, pointing away
        /// from the port. With border 0, pts[0] = (100, 40), pts[1] = (120, 40) and pts[2].Y = 50,
        /// the ray runs from (110, 50) to (110, 10000) as side 2. If Element is not a Port or the
        /// border is outside 0 to 3, the single slot keeps its default value.
        /// </summary>
        private RayLine[] GetRayLinesWhenScenePtInAttachRange()
        {
            var rayLines = new RayLine[1];
            var pts = Element.GetScenePos(false);
            var midX = (pts[0].X + pts[1].X) / 2;
            var midY = (pts[0].Y + pts[3].Y) / 2;
            
            if (Element is Port port)
            {
                switch (port.BorderNo)
                {
                    case 0:
                        var start1 = new Point(midX, pts[2].Y);
                        var end1 = new Point(start1.X, 10000);
                        rayLines[0] = new RayLine(2, start1, end1);
                        break;
                    case 2:
                        var start2 = new Point(midX, pts[0].Y);
                        var end2 = new Point(start2.X, -10000);
                        rayLines[0] = new RayLine(0, start2, end2);
                        break;
                    case 1:
                        var start3 = new Point(pts[0].X, midY);
                        var end3 = new Point(-10000, start3.Y);
                        rayLines[0] = new RayLine(3, start3, end3);
                        break;
                    case 3:
                        var start4 = new Point(pts[1].X, midY);
                        var end4 = new Point(10000, start4.Y);
                        rayLines[0] = new RayLine(1, start4, end4);
                        break;
                }
            }

            return rayLines;
        }

        
        /// <summary>
        /// Mirror of the in-range builder: the single ray leaves from the middle of the port's own
        /// border and runs outward, e.g. for border 1 from (pts[1].X, midY) to (10000, midY).
        /// </summary>
        private RayLine[] GetRayLinesWhenScenePtOutAttachRange()
        {
            var rayLines = new RayLine[1];
            var pts = Element.GetScenePos(false);
            var midX = (pts[0].X + pts[1].X) / 2;
            var midY = (pts[0].Y + pts[3].Y) / 2;
            
            if (Element is Port port)
            {
                 rayLines = new RayLine[1];
                switch (port.BorderNo)
                {
                    case 0:
                         var start1 = new Point(midX, pts[0].Y);
                         var end1 = new Point(start1.X, -10000);
                         rayLines[0] = new RayLine(0, start1, end1);
                        break;
                    case 2:
                        var start2 = new Point(midX, pts[2].Y);
                        var end2 = new Point(start2.X, 10000);
                        rayLines[0] = new RayLine(2, start2, end2);
                        break;
                    case 1:
                        var start3 = new Point(pts[1].X, midY);
                        var end3 = new Point(10000, start3.Y);
                        rayLines[0] = new RayLine(1, start3, end3);
                        
                        break;
                    case 3:
                         var start4 = new Point(pts[0].X, midY);
                         var end4 = new Point(-10000, start4.Y);
                         rayLines[0] = new RayLine(3, start4, end4);
                        break;
                }
            }

            return rayLines;
        }

        public override RayLine[] GetOutOfLine(IShape otherShape, Point logPt, bool isTrg = true)
        {
            var port = (Port)Element;
            var shape = port.Parent as IShape;
            if (shape != null)
            {
                var thisRectangle = shape.GetSceneRectangle();
                thisRectangle.Inflate(1);
                var otherRectangle = otherShape.GetSceneRectangle();
                // The port itself is never treated as inside its parent, so a call whose other
                // shape is this port always takes the out-of-range outlines.
                if (port != otherShape && thisRectangle.Contains(otherRectangle))
                {
                    return GetOutlineWhenPointInAttachRangle(logPt);
                }
                else
                {
                    return GetOutlineWhenPointOutAttachRangle(logPt);
                }
            }
            else return Array.Empty<RayLine>();
        }

        /// <summary>
        /// Returns two rays on the side opposite the port's border, 20 units beyond the port's far
        /// edge at logPt's X or Y, running both ways to ±10000. With border 0, pts[2].Y = 100 and
        /// logPt.X = 50, the rays run from (50, 120) to (10000, 120) and to (-10000, 120), both
        /// tagged 2. Unknown borders give an empty array.
        /// </summary>
        private RayLine[] GetOutlineWhenPointInAttachRangle(Point logPt)
        {
            var port = (Port)Element;
            var pts = port.GetScenePos(false);
            var x = logPt.X;
            var y = logPt.Y;
            switch (port.BorderNo)
            {
                case 0:
                    var start1 = new Point(x, pts[2].Y + 20);
                    var end1 = new Point(10000, start1.Y);
                    var end2 = new Point(-10000, start1.Y);
                    return new[]
                    {
                        new RayLine(2, start1, end1),
                        new RayLine(2, start1, end2),
                    };
                case 1:
                    var start2 = new Point(pts[0].X - 20, y);
                    var end3 = new Point(start2.X, 10000);
                    var end4 = new Point(start2.X, -10000);
                    return new[]
                    {
                        new RayLine(3, start2, end3),
                        new RayLine(3, start2, end4),
                    };
                case 2:
                    var start3 = new Point(x, pts[0].Y - 20);
                    var end5 = new Point(10000, start3.Y);
                    var end6 = new Point(-10000, start3.Y);
                    return new[]
                    {
                        new RayLine(0, start3, end5),
                        new RayLine(0, start3, end6),
                    };
                case 3:
                    var start4 = new Point(pts[1].X + 20, y);
                    var end7 = new Point(start4.X, 10000);
                    var end8 = new Point(start4.X, -10000);
                    return new[]
                    {
                        new RayLine(1, start4, end7),
                        new RayLine(1, start4, end8),
                    };
                default:
                    return Array.Empty<RayLine>();
            }
        }

        /// <summary>
        /// Returns two rays 20 units outside the port's own border, running both ways. Before that,
        /// logPt is snapped when it lies diagonally off the port box, outside both its X span and
        /// its Y span. With border 1, pts[1] = (200, 10), pts[2].Y = 30 and logPt (250, 60) outside
        /// the parent, the point snaps to (220, 20) and the rays run to (220, 10000) and (220,
        /// -10000).
        /// </summary>
        private RayLine[] GetOutlineWhenPointOutAttachRangle(Point logPt)
        {
            var port = (Port)Element;
            var pts = Element.GetScenePos(false);
            var isRectangle = (pts[1].X - pts[0].X) == (pts[2].Y - pts[1].Y);
            var x = logPt.X;
            var y = logPt.Y;
            if ((x < pts[0].X || x > pts[1].X) && (y < pts[1].Y || y > pts[2].Y))
            {
                // The snap side comes from GetBorderNoWhenPointOutOfShape, so a point inside the
                // parent is snapped beside the opposite side, while the rays below still use the
                // port's own border.
                var borderNo = GetBorderNoWhenPointOutOfShape(logPt);
                switch (borderNo)
                {
                    case 0:
                        x = (pts[0].X + pts[1].X) / 2;
                        y = pts[0].Y - 20;
                        break;
                    case 1:
                        x = pts[1].X + 20;
                        y = (pts[1].Y + pts[2].Y) / 2;
                        break;
                    case 2:
                        x = (pts[0].X + pts[1].X) / 2;
                        y = pts[2].Y + 20;
                        break;
                    case 3:
                        x = pts[0].X - 20;
                        y = (pts[1].Y + pts[2].Y) / 2;
                        break;
                }
            }

            switch (port.BorderNo)
            {
                case 0:
                    var start1 = new Point(x, pts[0].Y - 20);
                    var end1 = new Point(10000, start1.Y);
                    var end2 = new Point(-10000, start1.Y);
                    return new[]
                    {
                        new RayLine(0, start1, end1),
                        new RayLine(0, start1, end2),
                    };
                case 1:
                    var start2 = new Point(pts[1].X + 20, y);
                    var end3 = new Point(start2.X, 10000);
                    var end4 = new Point(start2.X, -10000);
                    return new[]
                    {
                        new RayLine(1, start2, end3),
                        new RayLine(1, start2, end4),
                    };
                case 2:
                    var start3 = new Point(x, pts[2].Y + 20);
                    var end5 = new Point(10000, start3.Y);
                    var end6 = new Point(-10000, start3.Y);
                    return new[]
                    {
                        new RayLine(2, start3, end5),
                        new RayLine(2, start3, end6),
                    };
                case 3:
                    var start4 = new Point(pts[0].X - 20, y);
                    var end7 = new Point(start4.X, 10000);
                    var end8 = new Point(start4.X, -10000);
                    return new[]
                    {
                        new RayLine(3, start4, end7),
                        new RayLine(3, start4, end8),
                    };
                default:
                    return Array.Empty<RayLine>();
            }
        }

        /// <summary>
        /// Turns a line from the outline builders into the next leg outside the parent. An end
        /// coordinate of exactly 10000 picks the parent's right side (for sides 0 and 2) or bottom
        /// side (for 1 and 3), and any other end picks the opposite one. Unlike GetParallelLine,
        /// the leg starts at the end point's coordinate; e.g. side 0 ending at (10000, 80) with the
        /// right edge at 300 gives (320, 80) to (320, 10000), tagged 1.
        /// </summary>
        public override RayLine GetOutLineOtherLine(RayLine parallelLine)
        {
            IShape shape = null;
            if (Element is IShape element && element.Parent != null)
            {
                shape = element.Parent as IShape;
            }

            if (shape == null) return RayLine.Empty;

            var pts = shape.GetScenePos(false);
            switch (parallelLine.BorderNo)
            {
                case 0:
                    if (parallelLine.EndPoint.X == 10000)
                    {
                        var start1 = new Point(pts[1].X + 20, parallelLine.EndPoint.Y);
                        var end1 = new Point(start1.X, 10000);
                        return new RayLine(1, start1, end1);
                    }
                    else
                    {
                        var start1 = new Point(pts[0].X - 20, parallelLine.EndPoint.Y);
                        var end1 = new Point(start1.X, 10000);
                        return new RayLine(3, start1, end1);
                    }
                case 1:
                    if (parallelLine.EndPoint.Y == 10000)
                    {
                        var start1 = new Point(parallelLine.EndPoint.X, pts[2].Y + 20);
                        var end1 = new Point(-10000, start1.Y);
                        return new RayLine(2, start1, end1);
                    }
                    else
                    {
                        var start1 = new Point(parallelLine.EndPoint.X, pts[1].Y - 20);
                        var end1 = new Point(-10000, start1.Y);
                        return new RayLine(0, start1, end1);
                    }

                case 2:
                    if (parallelLine.EndPoint.X == 10000)
                    {
                        var start1 = new Point(pts[2].X + 20, parallelLine.EndPoint.Y);
                        var end1 = new Point(start1.X, -10000);
                        return new RayLine(1, start1, end1);
                    }
                    else
                    {
                        var start1 = new Point(pts[3].X - 20, parallelLine.EndPoint.Y);
                        var end1 = new Point(start1.X, -10000);
                        return new RayLine(3, start1, end1);
                    }
                case 3:
                    if (parallelLine.EndPoint.Y == 10000)
                    {
                        var start1 = new Point(parallelLine.EndPoint.X, pts[3].Y + 20);
                        var end1 = new Point(10000, start1.Y);
                        return new RayLine(2, start1, end1);
                    }
                    else
                    {
                        var start1 = new Point(parallelLine.EndPoint.X, pts[0].Y - 20);
                        var end1 = new Point(10000, start1.Y);
                        return new RayLine(0, start1, end1);
                    }
                default:
                    return RayLine.Empty;
            }
        }
    }
}
