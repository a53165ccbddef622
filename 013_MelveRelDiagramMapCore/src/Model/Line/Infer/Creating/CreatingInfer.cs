/*
 * Builds the temporary orthogonal polyline, as scene points, for a connector line while it is
 * being drawn. It uses the element at the source end, the element under the current scene point,
 * and the line's existing key points. GetTrgElementTempCrossPoint is the entry point: it branches
 * on whether the source and target are null, identical, lines or shapes, and whether m_line
 * already has key points. It then calls a family of private builders that intersect RayLine
 * segments taken from shape edges, outer rectangle lines, parallel lines and four axis rays around
 * a point, and keeps the first candidate that fits. The only shared state is m_line, which
 * supplies the key points, scene positions, start end point and diagram. ReviseStartTwoPoint
 * rewrites the first two points of a candidate array in place so that a new route stands apart
 * from other rectangular lines on the same shape border. At every level an empty array means that
 * no route was found, and callers move on to the next strategy.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using DynamicData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating
{
    /// <summary>
    /// Infers the route of one ILine: every result depends on that line's current key points, scene
    /// positions and Start end point, so the same instance gives different answers as the line
    /// changes between calls.
    /// </summary>
    public class CreatingInfer
    {
        /// <summary>
        /// The line whose route is inferred; it is set once by the constructor and read for
        /// GetKeyPoints, GetScenePos, Start.GetTempPoint and Diagram (grid size and element lookup
        /// by id).
        /// </summary>
        private ILine m_line;

        public CreatingInfer(ILine line)
        {
            m_line = line;
        }

        /// <param name="isEnd">当解决方案为第一个时，是否修改线的起始点的Start的BorderNo</param>
        public Point[] GetTrgElementTempCrossPoint(IElement srcElem, IElement trgElem, Point sceneMousePt, bool isEnd = false)
        {
            // With no source element, the route is anchored at the Start end point's temporary
            // point instead of a shape border: a null target gives a free polyline, and a shape or
            // line target gives a route that ends on that target.
            if (srcElem == null)
            {
                if (trgElem == null)
                {
                    return GetNullConnPoints(sceneMousePt, isEnd);
                }
                else
                {
                    return GetPointWhenSrcIsNullAndTrgIsNotNull(trgElem, sceneMousePt);
                }
            }
            else
            {
                // The key points are the bends already fixed on the line. Each branch below
                // replaces this array with a full route. The one exception is srcElem == trgElem
                // with srcElem being a line: no branch assigns in that case, so the key points
                // come back unchanged apart from the collinear cleanup at the end.
                Point[] midPoints = m_line.GetKeyPoints();

                if (trgElem == null)
                {
                    // A line as source with no target is handled apart from shapes because its
                    // start is found by projecting onto the source polyline, not by intersecting
                    // shape edges.
                    if (srcElem is ILine l)
                    {
                        midPoints = GetPointWhenSrcIsLineTrgIsNull(l, midPoints, sceneMousePt);
                    }
                    else
                    {
                        // Any non-line source is cast to IShape here, so callers must only pass
                        // lines or shapes; any other IElement makes the cast throw
                        // InvalidCastException.
                        if (midPoints.Length == 0)
                        {
                            midPoints = GetPointsWhenNoTrgMidPointsIsNull((IShape)srcElem, sceneMousePt);
                        }
                        else
                        {
                            midPoints = GetPointsWhenNoTrgMidPointsIsNoNull((IShape)srcElem, midPoints, sceneMousePt, isEnd);
                        }
                    }
                }
                else if (srcElem == trgElem)
                {
                    // Self connection is only routed for shapes; a route that loops from a shape
                    // back to itself goes out around one corner of the shape (see
                    // GetPointsWhenSrcEqualTrgMidPtsIsNull).
                    if (!(srcElem is ILine))
                    {
                        if (midPoints.Length == 0)
                        {
                            midPoints = GetPointsWhenSrcEqualTrgMidPtsIsNull((IShape)trgElem, sceneMousePt);
                        }
                        else
                        {
                            midPoints = GetPointsWhenSrcEqualTrgMidPtsIsNotNull((IShape)trgElem, midPoints, sceneMousePt);
                        }
                    }
                }
                else
                {
                    // When either end is a line, the line-specific routing is used even if the
                    // other end is a shape, because at least one endpoint must be found by
                    // perpendicular projection onto a polyline.
                    if (srcElem is ILine || trgElem is ILine)
                    {
                        midPoints = GetPointWhenSrcOrTrgIsLine(srcElem, trgElem, midPoints, sceneMousePt);
                    }
                    else
                    {
                        if (midPoints.Length == 0)
                        {
                            midPoints = GetPointsWhenSrcNoEqualTrgMidPtsIsNull((IShape)srcElem, (IShape)trgElem, sceneMousePt);
                        }
                        else
                        {
                            midPoints = GetPointsWhenSrcNoEqualTrgMidPtsIsNotNull((IShape)srcElem, (IShape)trgElem, midPoints, sceneMousePt);
                        }
                    }
                }

                // Collinear cleanup runs only on this non-null-source path; the null-source
                // builders call GetXOrYDistinctPointF themselves. The X pass goes first, then the
                // Y pass. Example: (0,0),(0,5),(0,10),(4,10) loses (0,5) in the X pass; the Y pass
                // then finds nothing to drop.
                if (midPoints.Length > 1)
                {
                    midPoints = GetXOrYDistinctPointF(midPoints, true);
                    midPoints = GetXOrYDistinctPointF(midPoints, false);
                }

                return midPoints;
            }
        }

        /// <summary>
        /// Drops every interior point whose two neighbours share its X (byX) or its Y, turning
        /// three points on one axis-aligned run into two. Points to drop are collected during the
        /// scan and removed afterwards, so every comparison uses the original neighbours. Arrays
        /// shorter than three come back unchanged. List.Remove deletes the first point equal to
        /// each collected value.
        /// </summary>
        private Point[] GetXOrYDistinctPointF(Point[] ps, bool byX)
        {
            List<Point> gs = new List<Point>();

            gs.AddRange(ps);

            List<Point> rmove = new List<Point>();

            // The loop runs from 1 to Count-2 so that both gs[i-1] and gs[i+1] exist for every
            // tested point.
            for (int i = 1; i < gs.Count - 1; i++)
            {
                Point pf = gs[i - 1];
                Point pf1 = gs[i];
                Point pf2 = gs[i + 1];

                if (byX)
                {
                    if (pf.X == pf1.X && pf1.X == pf2.X)
                    {
                        rmove.Add(pf1);
                    }
                }
                else
                {
                    if (pf.Y == pf1.Y && pf1.Y == pf2.Y)
                    {
                        rmove.Add(pf1);
                    }
                }
            }
            // Removing only after the scan keeps the indices stable; removing inside the loop
            // would shift later neighbours and skip points.
            foreach (Point pointF in rmove)
            {
                gs.Remove(pointF);
            }

            return gs.ToArray();
        }

        #region Shape辅助方法


        #region 基础方法

        /// <summary>
        /// 以绘图鼠标点为基础构造射线
        /// </summary>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        private RayLine[] GetPointRayLines(Point scenePt)
        {
            // Four axis-aligned segments start at scenePt, with BorderNo 0 toward negative Y (up,
            // since Avalonia's Y axis grows downward), 1 toward +X, 2 toward +Y and 3 toward -X.
            // Each ends at coordinate ±10000, so segment-intersection tests against them act like
            // rays within that range. Callers rely on every ray starting at scenePt, since routes
            // use item.StartPoint as the scene point.
            RayLine rayLine_1 = new RayLine(0, scenePt, new Point(scenePt.X, -10000));
            RayLine rayLine_2 = new RayLine(1, scenePt, new Point(10000, scenePt.Y));
            RayLine rayLine_3 = new RayLine(2, scenePt, new Point(scenePt.X, 10000));
            RayLine rayLine_4 = new RayLine(3, scenePt, new Point(-10000, scenePt.Y));

            return new RayLine[] { rayLine_1, rayLine_2, rayLine_3, rayLine_4 };
        }

        /// <summary>
        /// 判断射线是否与图形相交
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="edgeLines"></param>
        /// <returns></returns>
        private bool IsRayLineCrossShape(Point p1, Point p2, RayLine[] edgeLines)
        {
            // Returns true on the first edge that meets segment p1-p2 at a point other than p1 or
            // p2. A route leg that only touches the border at its own start or end therefore does
            // not count as crossing the shape, which lets legs begin or end on a shape's edge.
            List<Point> ptList = new List<Point>();
            foreach (RayLine item in edgeLines)
            {
                Point pt = GeoToolkit.LineSegmentIntersectsWithLineSegment(item.StartPoint, item.EndPoint, p1, p2);

                if (pt != ExtendClass.EmptyPoint && pt != p1 && pt != p2)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Overload that takes the edges from the shape's rectangular helper; used throughout to
        /// reject candidate legs that would pass through a source shape, a target shape or a port's
        /// parent.
        /// </summary>
        private bool IsRayLineCrossShape(IShape shape, Point p1, Point p2)
        {
            RayLine[] edgeLines = shape.EndPointPostionInfer.RectangularInfer.GetEdgeRayLine();
            return IsRayLineCrossShape(p1, p2, edgeLines);
        }

        /// <summary>
        /// Picks one of the first two outer lines by which end of the first line's border the point
        /// is nearer to. Corners are paired per border: 0 uses corners 0 and 1, 1 uses 1 and 2, 2
        /// uses 3 and 2, 3 uses 3 and 0. A non-empty array must hold at least two lines, because
        /// index 1 is read unconditionally.
        /// </summary>
        private RayLine GetNearestOutLine(IShape shape, RayLine[] shapeOutLines, Point point)
        {
            if (shapeOutLines == null || shapeOutLines.Length == 0) return RayLine.Empty;

            RayLine rayLine_0 = shapeOutLines[0];
            RayLine rayLine_1 = shapeOutLines[1];

            //获取图形的坐标
            Point[] shapePs = shape.GetScenePos();

            // Example for BorderNo 0: if the point is 30 away from corner 1 and 80 away from
            // corner 0, the first line is returned; at equal distances the second one is.
            switch (rayLine_0.BorderNo)
            {
                case 0:
                    return GeoToolkit.GetDistance(shapePs[1], point) < GeoToolkit.GetDistance(shapePs[0], point) ? rayLine_0 : rayLine_1;
                case 1:
                    return GeoToolkit.GetDistance(shapePs[2], point) < GeoToolkit.GetDistance(shapePs[1], point) ? rayLine_0 : rayLine_1;
                case 2:
                    return GeoToolkit.GetDistance(shapePs[2], point) < GeoToolkit.GetDistance(shapePs[3], point) ? rayLine_0 : rayLine_1;
                case 3:
                    return GeoToolkit.GetDistance(shapePs[3], point) < GeoToolkit.GetDistance(shapePs[0], point) ? rayLine_0 : rayLine_1;
            }
            // Reached only when the first line's BorderNo is outside 0..3.
            return RayLine.Empty;
        }

        /// <summary>
        /// Intersects the given ray with each edge of the shape. With one hit, that cross point is
        /// returned. With two hits, the cross point is taken from the edge whose StartPoint, not
        /// cross point, lies nearer the ray's start. Zero hits or more than two give EmptyPoint, so
        /// callers fall through to the next strategy.
        /// </summary>
        private Point GetNearestCrossPoint(IShape shape, RayLine rayLine)
        {
            if (shape == null) return ExtendClass.EmptyPoint;

            List<RayLine> crossPointPts = new List<RayLine>();
            RayLine[] edgeLines = shape.EndPointPostionInfer.RectangularInfer.GetEdgeRayLine();

            foreach (RayLine line in edgeLines)
            {
                Point pt = GeoToolkit.LineSegmentIntersectsWithLineSegment(line.StartPoint, line.EndPoint, rayLine.StartPoint, rayLine.EndPoint);

                if (pt != ExtendClass.EmptyPoint)
                {
                    // The hit is stored on the edge RayLine itself so the later choice can read it
                    // back after the list is filtered.
                    line.CrossPt = pt;
                    crossPointPts.Add(line);
                }
            }

            if (crossPointPts.Count == 1)
            {
                return crossPointPts[0].CrossPt;
            }
            else if (crossPointPts.Count == 2)
            {
                if (GeoToolkit.GetDistance(rayLine.StartPoint, crossPointPts[0].StartPoint) < GeoToolkit.GetDistance(rayLine.StartPoint, crossPointPts[1].StartPoint))
                {
                    return crossPointPts[0].CrossPt;
                }
                else
                {
                    return crossPointPts[1].CrossPt;
                }
            }
            return ExtendClass.EmptyPoint;
        }

        /// <summary>
        /// Builds a four-point route for when the target ray really meets the source shape close to
        /// its start. The route leaves from the midpoint of the border holding crsPt, jogs halfway
        /// toward the ray start and ends at the ray start. Example: border 0 between (0,0) and
        /// (100,0), ray start (300,200): (50,0), (50,100), (300,100), (300,200).
        /// </summary>
        private Point[] GetCrossPointWhenRealCross(IShape srcElem, RayLine rayLine, Point crsPt)
        {
            int bNo = srcElem.GetBorderNo(crsPt);

            Point[] ps = srcElem.GetScenePos();

            //图形与直线实际是相交的。
            Point prePt_1, prePt_2;
            // Border 3 wraps to corners 0 and 3, because corner bNo+1 would be index 4.
            if (bNo == 3)
            {
                prePt_1 = ps[0];
                prePt_2 = ps[3];
            }
            else
            {
                prePt_1 = ps[bNo];
                prePt_2 = ps[bNo + 1];
            }

            Point inferPoint_1 = new Point((prePt_1.X + prePt_2.X) / 2.0, (prePt_1.Y + prePt_2.Y) / 2.0); ;

            Point inferPoint_2, inferPoint_3;
            // Borders 0 and 2 are horizontal edges, so the route first leaves vertically to a
            // halfway Y and then runs horizontally; borders 1 and 3 use a halfway X instead.
            if (bNo == 0 || bNo == 2)
            {
                double y = (inferPoint_1.Y + rayLine.StartPoint.Y) / 2.0;
                inferPoint_2 = new Point(inferPoint_1.X, y);
                inferPoint_3 = new Point(rayLine.StartPoint.X, y);
            }
            else
            {
                double x = (inferPoint_1.X + rayLine.StartPoint.X) / 2.0;
                inferPoint_2 = new Point(x, inferPoint_1.Y);
                inferPoint_3 = new Point(x, rayLine.StartPoint.Y);
            }

            return new Point[] { inferPoint_1, inferPoint_2, inferPoint_3, rayLine.StartPoint };
        }

        /// <summary>
        /// Same intersection and nearest-edge choice as GetNearestCrossPoint. It is called only as
        /// the last check in GetPointsRayLineToEdgeLines, where the result must also lie within 20
        /// units of the ray start.
        /// </summary>
        private Point GetNearestRealCrossPoint(IShape shape, RayLine rayLine)
        {
            if (shape == null) return ExtendClass.EmptyPoint;

            List<RayLine> crossPointPts = new List<RayLine>();
            RayLine[] edgeLines = shape.EndPointPostionInfer.RectangularInfer.GetEdgeRayLine();

            foreach (RayLine line in edgeLines)
            {
                Point pt = GeoToolkit.LineSegmentIntersectsWithLineSegment(line.StartPoint, line.EndPoint, rayLine.StartPoint, rayLine.EndPoint);

                if (pt != ExtendClass.EmptyPoint)
                {
                    line.CrossPt = pt;
                    crossPointPts.Add(line);
                }
            }

            if (crossPointPts.Count == 1)
            {
                return crossPointPts[0].CrossPt;
            }
            else if (crossPointPts.Count == 2)
            {
                if (GeoToolkit.GetDistance(rayLine.StartPoint, crossPointPts[0].StartPoint) < GeoToolkit.GetDistance(rayLine.StartPoint, crossPointPts[1].StartPoint))
                {
                    return crossPointPts[0].CrossPt;
                }
                else
                {
                    return crossPointPts[1].CrossPt;
                }
            }
            return ExtendClass.EmptyPoint;
        }
        #endregion


        /// <summary>
        /// Sums segment lengths, so null or single-point input gives 0. Example: (0,0),(3,0),(3,4)
        /// gives 3+4=7. Several builders use it to keep the shorter of exactly two candidate
        /// routes.
        /// </summary>
        private double GetPointDistance(Point[] ps)
        {
            double value = 0;
            if (ps != null && ps.Length > 1)
            {
                for (int i = 1; i < ps.Length; i++)
                {
                    value += GeoToolkit.GetDistance(ps[i - 1], ps[i]);
                }
            }
            return value;
        }

        /// <summary>
        /// Chooses the next bend so the route continues at right angles from segment p1-p2. If p1
        /// and p2 have X values that GeoToolkit.ValueIsEqual treats as equal with the diagram's
        /// GridSize, the segment is vertical and the bend is (point.X, p2.Y); otherwise it is
        /// (p2.X, point.Y). Example: p1 (10,0), p2 (10,50), point (80,90) gives (80,50).
        /// </summary>
        public Point GetKeyPoint(Point p1, Point p2, Point point)
        {
            //判断直线是否与Y轴平行
            if (GeoToolkit.ValueIsEqual(p1.X, p2.X, m_line.Diagram.GridSize))
            {
                return new Point(point.X, p2.Y);
            }
            else//与x轴平行
            {
                return new Point(p2.X, point.Y);
            }
        }

        /// <summary>
        /// 修正后两个点
        /// 实现当Shape的连线ID多时，线的转折点多的效果
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="borderNo"></param>
        /// <param name="ps"></param>
        public void ReviseStartTwoPoint(IShape srcShape, int borderNo, Point[] ps)
        {
            //端口、圆、椭圆、菱形或使用固定连接点的图形，不修改其路径转折点
            if (!(!(srcShape is IPort) && !(srcShape is Circle) && !(srcShape is Ellipse) && !(srcShape is Diamond)) || srcShape.UseFixedConnectionPoint)
                return;

            //不可能出现两个点的情况下
            if (ps.Length == 2) return;

            #region 获取srcShape上相应边上的直线集合

            // Rewrites ps[0] and ps[1] in place so that a new route leaving borderNo sits in a
            // free slot between the other rectangular lines already on that border. Ports,
            // circles, ellipses, diamonds, shapes with fixed connection points and two-point
            // routes are left alone by the returns above. Callers must pass at least three points,
            // since later steps read ps[2].
            ILine[] lines = srcShape.EndPoints.Where(s => s.BorderNo == borderNo && s.Line.LineType == LineType.Rectangular).Select(s => s.Line).ToArray();

            // With no rectangular line on this border there is nothing to stay clear of, so the
            // route keeps its computed first leg.
            if (lines.Count() == 0) return;

            #endregion

            #region 由于存在线是弯曲的，获取与当前方向一致的线的起、止点

            //lines指向最新的绘图线，所以此处没有设置IsReverse为true
            SortLinePoint[] nLines = this.GetSortLines(srcShape, borderNo, lines);

            // GetSortLines keeps only lines with more than two scene points, so the result may be
            // empty even when lines were found.
            if (nLines.Count() == 0) return;

            #endregion

            #region 过滤那些相隔较远的Line
            //过lines滤那些相离很远的线，并获取那些与绘图线方向一致的线，然后将它们的坐标点，返回来
            SortLinePoint[] sampeLines = this.GetSampeDirectionLine(srcShape, nLines, ps);
            //情况1.当与绘图线同方向的线条数为0时
            if (sampeLines.Count() == 0)
            {
                // Case 1: no existing line runs in the same direction as the new route, so the
                // first leg goes into the gap between the outermost line and the shape corner on
                // the side the route heads toward.
                this.ReviseStartTwoPointWhenSampeLinesIsNull(srcShape, nLines, borderNo, ps);
            }
            else
            {
                // Cases 2 and 3 depend on which same-direction lines are crossed by a long axis
                // segment through the route's second bend.
                SortLinePoint[] crsLines = this.GetCrossLine(srcShape, borderNo, sampeLines, ps);
                //情况2.当与绘图线同方向的线条，没有交叉相交时
                if (crsLines.Count() == 0)
                {
                    // Case 2: same-direction lines exist but none is crossed, so the first leg is
                    // placed just outside that group of lines.
                    this.ReviseStartTwoPointWhenCrsLinesIsNull(srcShape, nLines, sampeLines, borderNo, ps);
                }
                else
                    //情况3.当与绘图线同方向的线条，有交叉相交时
                    this.ReviseStartTwoPointWhenExistCrsLines(srcShape, sampeLines, crsLines, borderNo, ps);
            }

            #endregion
        }

        /// <summary>
        /// Collects the lines as SortLinePoint entries whose Points start at srcShape: when
        /// srcShape is the line's target, the point array is reversed. The entries are sorted by
        /// their first point's X on borders 0 and 2 (horizontal edges, so lines stand side by side
        /// along X) and by Y on borders 1 and 3. Later steps read neighbours in this order.
        /// </summary>
        private SortLinePoint[] GetSortLines(IShape srcShape, int borderNo, ILine[] lines)
        {
            //存储获取所得的线的起始止点，并更具类型存储进SortLinePoint里
            List<SortLinePoint> nLines = new List<SortLinePoint>();

            foreach (ILine line in lines)
            {
                // The reversal below changes the array returned by GetScenePos for this line.
                Point[] points = line.GetScenePos();

                if (points.Length > 2)
                {
                    //由于线两段也是存在线的，系统默认是从srcShape开始到trgShape结束
                    //所以当线并没有正确方向时，需要将线的坐标点，倒叙排列
                    //应该不会出现这种情况，线的起止点，线的转折点，应该都是相邻Point，是不能，打乱的
                    //除了用于显示，其它的都需要用线的事实坐标点。
                    if (line.GetTargetElement() == srcShape)
                        Array.Reverse(points);

                    // Only lines with at least three points are kept, because direction tests read
                    // Points[1] and Points[2].
                    nLines.Add(new SortLinePoint(line, points));
                }
            }

            //根据起点或者鼠标的位置，将线进行排序
            //主要是获取最内部的线 
            if (borderNo == 0 || borderNo == 2) nLines.Sort(new SortLinePointComparerX());
            else nLines.Sort(new SortLinePointComparerY());

            return nLines.ToArray();
        }

        /// <summary>
        /// Keeps lines whose second segment (Points[1] to Points[2]) has an angle that ValueIsEqual
        /// treats as equal, with tolerance 1, to the new route's second segment (ps[1] to ps[2]).
        /// The kept entries are the same object references as in sLines, which lets IndexOf find
        /// them later.
        /// </summary>
        private SortLinePoint[] GetSampeDirectionLine(IShape srcShape, SortLinePoint[] sLines, Point[] ps)
        {
            //绘图线的方向
            //2-3  1-2
            //这个角度的设置很关键，直接影响到通过此方式的比较，是否能得到其它图形的连线
            //当比较的第三个参数等于 当srcShape有100条连线时【实际根本不会出现这种情况】，则
            //一个图形的连线，处于同方向的最外侧的线，在过滤的时候，只能过滤与其平行的最外侧的线，
            //而处于比它更外围的线，根本不会被过滤。当当前图形有相同边方向上对齐的时候会出现以上这种情况，
            //相对比较极端，我们为了处理这种方式，将不会当连线大于10条时。严格意义上来说，效率有所降低，
            //且没必要，因为图形一般把控在7条线。
            double angle_1 = GeoToolkit.Angle(ps[2], ps[1]);

            // Entries are added in sLines order, so the sorted X or Y order carries over to the
            // result.
            List<SortLinePoint> nLines = new List<SortLinePoint>();

            foreach (SortLinePoint sLine in sLines)
            {
                //待比较的线的方向
                double angle_2 = GeoToolkit.Angle(sLine.Points[2], sLine.Points[1]);

                //当方向相同时，将线加入过滤后的集合
                if (GeoToolkit.ValueIsEqual(angle_1, angle_2, 1))
                {
                    nLines.Add(sLine);
                }
            }

            return nLines.ToArray();
        }

        /// <summary>
        /// Builds an axis segment from ps[2] back across the bend. For borders 0 and 2 it is
        /// horizontal at ps[2].Y and extends to X = -10000 when the route heads right, or +10000
        /// when it heads left. For borders 1 and 3 it is vertical at ps[1].X and extends to Y =
        /// ∓10000. Lines whose polyline GetCrossPoint finds meeting that segment count as crossed.
        /// </summary>
        private SortLinePoint[] GetCrossLine(IShape srcShape, int borderNo, SortLinePoint[] lines, Point[] ps)
        {
            #region 计算绘图线同方向上的线在转折点处是否相交

            Point p = ExtendClass.EmptyPoint;

            //计算转折点与终点的射线
            if (borderNo == 0 || borderNo == 2)
            {
                if (ps[1].X < ps[2].X) p = new Point(-10000, ps[2].Y);
                else p = new Point(10000, ps[2].Y);
            }
            else
            {
                if (ps[1].Y < ps[2].Y)
                    p = new Point(ps[1].X, -10000);
                else p = new Point(ps[1].X, 10000);
            }

            // The crossed lines keep the sorted order, so the first and last entries are the
            // outermost crossed lines on each side.
            List<SortLinePoint> nLines = new List<SortLinePoint>();

            //判断射线是否与Lines有相交
            foreach (SortLinePoint line in lines)
            {
                Point cPoint = GeoToolkit.GetCrossPoint(line.Points, p, ps[2]);

                if (cPoint != ExtendClass.EmptyPoint)
                {
                    nLines.Add(line);
                }
            }

            return nLines.ToArray();
            #endregion
        }

        /// <summary>
        /// The new X (or Y) is the midpoint between the outermost sorted line's first point and the
        /// shape corner on the side the route heads toward. Example, border 0 heading right: the
        /// last line starts at X 60 and corner 1 is at X 100, so the value is 80. ps[0] and ps[1]
        /// both get it, so the first leg stays perpendicular to the border. sLines must be
        /// non-empty, which the caller's count check guarantees.
        /// </summary>
        private void ReviseStartTwoPointWhenSampeLinesIsNull(IShape srcShape, SortLinePoint[] sLines, int borderNo, Point[] ps)
        {
            List<SortLinePoint> sampeLines = new List<SortLinePoint>(sLines);

            Point[] shapePs = srcShape.GetScenePos();
            if (borderNo == 0 || borderNo == 2)
            {
                double valueX = 0;
                if (ps[1].X < ps[2].X)
                {
                    double pointX = sampeLines[sampeLines.Count - 1].Points[0].X;
                    valueX = (pointX + shapePs[1].X) / 2.0;
                }
                else
                {
                    double pointX = sampeLines[0].Points[0].X;
                    valueX = (pointX + shapePs[0].X) / 2.0;
                }

                ps[0] = new Point(valueX, ps[0].Y);
                ps[1] = new Point(valueX, ps[1].Y);

            }
            else
            {
                double valueY = 0;
                if (ps[1].Y < ps[2].Y)
                {
                    double pointY = sampeLines[sampeLines.Count - 1].Points[0].Y;
                    valueY = (pointY + shapePs[2].Y) / 2.0;
                }
                else
                {
                    double pointY = sampeLines[0].Points[0].Y;
                    valueY = (pointY + shapePs[1].Y) / 2.0;
                }

                ps[0] = new Point(ps[0].X, valueY);
                ps[1] = new Point(ps[1].X, valueY);
            }
        }

        /// <summary>
        /// If every sorted line runs in the same direction, the leg goes halfway between the
        /// outermost such line and corner 3 or corner 2 (X case), or corner 1 or corner 2 (Y case).
        /// Otherwise it goes halfway between the first same-direction line and its sorted
        /// predecessor, or the last one and its successor. Example heading right with starts X
        /// 20,40,60,80 and same-direction lines at 60 and 80: IndexOf gives 2, so the value is
        /// (40+60)/2 = 50.
        /// </summary>
        private void ReviseStartTwoPointWhenCrsLinesIsNull(IShape srcShape, SortLinePoint[] sLines, SortLinePoint[] sampeLines, int borderNo, Point[] ps)
        {
            Point[] shapePs = srcShape.GetScenePos();

            if (borderNo == 0 || borderNo == 2)
            {
                double valueX = 0;
                if (sLines.Length == sampeLines.Length)
                {
                    if (ps[1].X < ps[2].X)
                    {
                        double pointX = sampeLines[0].Points[0].X;
                        valueX = (pointX + shapePs[3].X) / 2.0;
                    }
                    else
                    {
                        double pointX = sampeLines[sampeLines.Length - 1].Points[0].X;
                        valueX = (pointX + shapePs[2].X) / 2.0;
                    }
                }
                else
                {
                    if (ps[1].X < ps[2].X)
                    {
                        // IndexOf compares by reference, because SortLinePoint does not override
                        // Equals; it works because GetSampeDirectionLine returns the same
                        // instances held in sLines.
                        int index = sLines.IndexOf(sampeLines[0]);
                        valueX = (sLines[index - 1].Points[0].X + sLines[index].Points[0].X) / 2.0;
                    }
                    else
                    {
                        int index = sLines.IndexOf(sampeLines[sampeLines.Length - 1]);
                        valueX = (sLines[index].Points[0].X + sLines[index + 1].Points[0].X) / 2.0;
                    }
                }

                ps[0] = new Point(valueX, ps[0].Y);
                ps[1] = new Point(valueX, ps[1].Y);
            }
            else
            {
                double valueY = 0;
                if (sLines.Length == sampeLines.Length)
                {
                    if (ps[1].Y < ps[2].Y)
                    {
                        double pointY = sampeLines[0].Points[0].Y;
                        valueY = (pointY + shapePs[1].Y) / 2.0;
                    }
                    else
                    {
                        double pointY = sampeLines[sampeLines.Length - 1].Points[0].Y;
                        valueY = (pointY + shapePs[2].Y) / 2.0;
                    }
                }
                else
                {
                    if (ps[1].Y < ps[2].Y)
                    {
                        int index = sLines.IndexOf(sampeLines[0]);
                        valueY = (sLines[index - 1].Points[0].Y + sLines[index].Points[0].Y) / 2.0;
                    }
                    else
                    {
                        int index = sLines.IndexOf(sampeLines[sampeLines.Length - 1]);
                        valueY = (sLines[index].Points[0].Y + sLines[index + 1].Points[0].Y) / 2.0;
                    }
                }

                ps[0] = new Point(ps[0].X, valueY);
                ps[1] = new Point(ps[1].X, valueY);
            }
        }

        /// <summary>
        /// Places the leg next to the outermost crossed line, on the side the route heads toward.
        /// If that line is also the outermost same-direction line, the gap is taken against a shape
        /// corner (corner 2 or 3 for X, corner 2 or 1 for Y); otherwise it is the midpoint to the
        /// neighbouring same-direction line. Example heading right with same-direction starts X
        /// 10,30,50 and the last crossed line at 30 (index 1): (30+50)/2 = 40.
        /// </summary>
        private void ReviseStartTwoPointWhenExistCrsLines(IShape srcShape, SortLinePoint[] sampeLines, SortLinePoint[] crsLines, int borderNo, Point[] ps)
        {
            Point[] shapePs = srcShape.GetScenePos();

            if (borderNo == 0 || borderNo == 2)
            {
                double valueX = 0;
                if (ps[1].X < ps[2].X)
                {
                    SortLinePoint lpf = crsLines[crsLines.Length - 1];
                    int index = sampeLines.IndexOf(lpf);
                    if (index == sampeLines.Length - 1)
                    {
                        valueX = (lpf.Points[0].X + shapePs[2].X) / 2.0;
                    }
                    else
                    {
                        valueX = (sampeLines[index].Points[0].X + sampeLines[index + 1].Points[0].X) / 2.0;
                    }
                }
                else
                {
                    SortLinePoint lpf = crsLines[0];
                    int index = sampeLines.IndexOf(lpf);
                    if (index == 0)
                    {
                        valueX = (lpf.Points[0].X + shapePs[3].X) / 2.0;
                    }
                    else
                    {
                        valueX = (sampeLines[index - 1].Points[0].X + sampeLines[index].Points[0].X) / 2.0;
                    }
                }

                ps[0] = new Point(valueX, ps[0].Y);
                ps[1] = new Point(valueX, ps[1].Y);
            }
            else
            {
                double valueY = 0;
                if (ps[1].Y < ps[2].Y)
                {
                    SortLinePoint lpf = crsLines[crsLines.Length - 1];
                    int index = sampeLines.IndexOf(lpf);
                    if (index == sampeLines.Length - 1)
                    {
                        valueY = (lpf.Points[0].Y + shapePs[2].Y) / 2.0;
                    }
                    else
                    {
                        valueY = (sampeLines[index].Points[0].Y + sampeLines[index + 1].Points[0].Y) / 2.0;
                    }
                }
                else
                {
                    SortLinePoint lpf = crsLines[0];
                    int index = sampeLines.IndexOf(lpf);
                    if (index == 0)
                    {
                        valueY = (lpf.Points[0].Y + shapePs[1].Y) / 2.0;
                    }
                    else
                    {
                        valueY = (sampeLines[index - 1].Points[0].Y + sampeLines[index].Points[0].Y) / 2.0;
                    }
                }

                ps[0] = new Point(ps[0].X, valueY);
                ps[1] = new Point(ps[1].X, valueY);
            }
        }



        /// <summary>
        /// Routes from a shape to a free scene point with no key points, trying four builders in
        /// order. First, the scene point's four rays may meet a shape edge, which gives a two-point
        /// route. Next, a ray from the facing border may meet a scene-point ray, which gives three
        /// points and is spread with ReviseStartTwoPoint. Then the outer line nearest the scene
        /// point is tried, and finally the line parallel to it. Every non-empty result ends at
        /// scenePt, because each scene-point ray starts there.
        /// </summary>
        private Point[] GetPointsWhenNoTrgMidPointsIsNull(IShape srcShape, Point scenePt)
        {
            #region 目前的思路，我在容器的四周建立射线（其中，这四条射线的中心点在scenePt处），
            //然后，这四个射线与scenePt所在的边，构成闭环，求得的四个交叉点，组成矩形，然后求得
            //矩形最小的那个边，然后在这个边的两条射线上，根据其它的交叉点创建射击点。
            //这是一个张，先在scenePt处构造这四个射线RayLines
            #endregion 

            //创建四个射线对象，且以点scenePt为中心
            RayLine[] pointRayLines = GetPointRayLines(scenePt);

            //获取射线是否与Line相交的交叉点
            Point crossPoint = GetCrossPointOfLogMosPtToTrgEdgeLIne(srcShape, pointRayLines);

            //根据射线是否与Line相交的交叉点，构造绘图线的点集合
            if (crossPoint != ExtendClass.EmptyPoint) return new Point[] { crossPoint, scenePt };

            else
            {
                //当scenePt处于srcShape的边上时  选中点在连线图形的任何位置
                //此时返回的点的集合不可以为Empty
                int borderNo = srcShape.EndPointPostionInfer.RectangularInfer.GetBorderNoWhenPointOutOfShape(scenePt);
                //第一阶段的射线
                RayLine rayLine = srcShape.EndPointPostionInfer.RectangularInfer.GetRayLine(borderNo, scenePt);

                // The border ray starts on the border facing scenePt, so a hit with one of the
                // scene point's rays gives an L-shaped route: border start, corner, scene point.
                Point[] ptListRet = GetCrossPointOfLogMosPtToTrgRaylines(srcShape, pointRayLines, rayLine);

                //到这一步说明相面的Shape中只有一个是Shape对象，且位于Shape的边上
                if (ptListRet.Length != 0)
                {
                    // Only this three-point case is spread here; the outer-line and parallel-line
                    // routes below are returned as built.
                    ReviseStartTwoPoint(srcShape, rayLine.BorderNo, ptListRet);
                    return ptListRet;
                }

                //当scenePt，处于Shape的边界上时，只有以此rayline.Point为基础构造的RayLine与
                //其它Line相交且相交点不在Shape上的射线，否则会当scenePt，移动到一定距离时，连接线会消失，不会加在Diagram上。

                //获取包含rayLine的边界上的射线【/ 外部矩形】
                RayLine[] outlines = srcShape.EndPointPostionInfer.RectangularInfer.GetOutOfLine(rayLine);
                //选取距离scenePt最近射线
                RayLine nearestLine = this.GetNearestOutLine(srcShape, outlines, scenePt);

                //从scenePt是否与某个Line相交，如果相交，就按照顺序，将交叉点前的几个点加入集合
                ptListRet = GetCrossPointOfLogMosPtToTrgOutLIne(srcShape, pointRayLines, rayLine, nearestLine, scenePt);
                //那么相交的情况下，返回的集合最终结束点一定是scenePt；
                if (ptListRet.Length != 0) return ptListRet;

                //与Shape相连的线段从scenePt处引申出来的矩形的另外一边
                RayLine parallelLine = srcShape.EndPointPostionInfer.RectangularInfer.GetParallelLine(nearestLine);

                // Last fallback; an empty result here reaches the caller as "no route".
                ptListRet = GetCrossPointOfLogMosPtToTrgParallelLine(srcShape, pointRayLines, rayLine, nearestLine, parallelLine, scenePt);

                return ptListRet;
            }
        }

        /// <summary>
        /// 获取scenePt与已标Shape的延伸矩形边相交时，确立的过度点
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="rayLines">以scenePt为基础构建的4个RayLine</param>
        /// <returns></returns>
        private Point GetCrossPointOfLogMosPtToTrgEdgeLIne(IShape srcShape,RayLine[] rayLines)
        {
            // Tries every pair of shape edge ray and scene-point ray and keeps the intersection
            // nearest to the scene point (each ray starts there). For a Port, a hit is kept only
            // if the port's parent is an IShape and the leg from the hit back to the scene point
            // does not cross that parent. A port whose parent is not an IShape therefore never
            // yields a hit.
            if (srcShape.EndPointPostionInfer == null) return ExtendClass.EmptyPoint;

            RayLine[] edgeRayLines = srcShape.EndPointPostionInfer.RectangularInfer.GetEdgeRayLine();

            if (edgeRayLines.Length == 0) return ExtendClass.EmptyPoint;

            Point crossPoint = ExtendClass.EmptyPoint;

            // Starting at float.MaxValue means the first accepted hit always replaces the empty
            // result.
            double min = float.MaxValue;

            foreach (RayLine item in edgeRayLines)
            {
                foreach (RayLine ray in rayLines)
                {
                    Point p = GeoToolkit.LineSegmentIntersectsWithLineSegment(ray.StartPoint, ray.EndPoint, item.StartPoint, item.EndPoint);
                    if (p != ExtendClass.EmptyPoint)
                    {
                        double distance = GeoToolkit.GetDistance(ray.StartPoint, p);
                        if (min > distance)
                        {
                            if (srcShape is Port port)
                            {
                                if (port.Parent is IShape diShape && !IsRayLineCrossShape(diShape, p, ray.StartPoint))
                                {
                                    crossPoint = p;
                                    min = distance;
                                }
                            }
                            else
                            {
                                crossPoint = p;
                                min = distance;
                            }

                        }
                    }
                }
            }
            return crossPoint;
        }

        /// <summary>
        /// 射线（以scenePt为顶点向8个方向发出的射线）是否与构成与scenePt相邻边【矩形】的射线相交
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="rayLines"> 标Shape与4个RayLine相交时的相交点</param>
        /// <param name="srcRayLine">以scenePt为顶点与图形的四个方向成90度的射线集合</param>
        /// <returns></returns>
        private Point[] GetCrossPointOfLogMosPtToTrgRaylines(IShape srcShape,RayLine[] rayLines,RayLine srcRayLine)
        {
            // Returns a three-point L route for the first scene-point ray, in order 0 to 3, that
            // meets srcRayLine: the ray's start on the shape, the corner, then the scene point. A
            // null or Empty srcRayLine gives no route.
            if (srcRayLine == null || srcRayLine == RayLine.Empty) return Array.Empty<Point>();

            Point pt;

            foreach (RayLine item in rayLines)
            {
                pt = GeoToolkit.LineSegmentIntersectsWithLineSegment(item.StartPoint, item.EndPoint, srcRayLine.StartPoint, srcRayLine.EndPoint);
                if (pt != ExtendClass.EmptyPoint)
                {
                    return new Point[] { srcRayLine.StartPoint, pt, item.StartPoint };
                }
            }
            return Array.Empty<Point>();
        }
        

        /// <summary>
        /// 伸缩射线（与图形相关边成垂直关系的射线）是否与射线（以scenePt为顶点向8个方向发出的射线）相交
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="rayLines"></param>
        /// <param name="srcRayLine">4条射线中的一条</param>
        /// <param name="outLine">4条收缩射线中的一条射线</param>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        private Point[] GetCrossPointOfLogMosPtToTrgOutLIne(IShape srcShape, RayLine[] rayLines, RayLine srcRayLine,RayLine outLine,Point scenePt)
        {
            // For the first scene-point ray that meets the outer line and whose leg to scenePt
            // does not cross srcShape, a five-point route is built through the outer line's start.
            // A route is returned only when srcShape.AttachID is non-empty; with an empty AttachID
            // every hit falls through and the result is empty.
            if (outLine == null) return Array.Empty<Point>();

            Point pt;

            foreach (RayLine item in rayLines)
            {
                pt = GeoToolkit.LineSegmentIntersectsWithLineSegment(item.StartPoint, item.EndPoint, outLine.StartPoint, outLine.EndPoint);
                if (pt != ExtendClass.EmptyPoint)
                {
                    if (IsRayLineCrossShape(srcShape, pt, scenePt))
                    {
                        continue;
                    }
                    else 
                    {
                        if (!string.IsNullOrEmpty(srcShape.AttachID))
                        {
                            // When the attached id resolves to a shape, a leg crossing it is
                            // skipped; when it resolves to nothing or to a non-shape, the route is
                            // returned without that check.
                            if (m_line.Diagram.GetElement(srcShape.AttachID) is IShape dia)
                            {
                                if (IsRayLineCrossShape(dia, pt, scenePt))
                                {
                                    continue;
                                }
                            }

                            return new Point[] { srcRayLine.StartPoint, outLine.StartPoint, outLine.StartPoint, pt, scenePt };
                        }
                    }
                }
            }
            return Array.Empty<Point>();
        }

        /// <summary>
        /// 平行线（与收缩线平行的线）是否与射线（以scenePt为顶点向8个方向发出的射线）相交
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="rayLines"></param>
        /// <param name="srcRayLine"></param>
        /// <param name="outLine"></param>
        /// <param name="parLine"></param>
        /// <returns></returns>
        private Point[] GetCrossPointOfLogMosPtToTrgParallelLine(IShape srcShape, RayLine[] rayLines, RayLine srcRayLine, RayLine outLine,RayLine parLine,Point logMosPt)
        {
            // Returns a six-point route through the outer line's start and the parallel line's
            // start for the first scene-point ray that meets the parallel line. Unlike the
            // outer-line step, no shape-crossing test is made here.
            if (parLine == null) return Array.Empty<Point>();

            Point pt;

            foreach (RayLine item in rayLines)
            {
                pt = GeoToolkit.LineSegmentIntersectsWithLineSegment(item.StartPoint, item.EndPoint, parLine.StartPoint, parLine.EndPoint);
                if (pt != ExtendClass.EmptyPoint)
                {
                    return new Point[] { srcRayLine.StartPoint, outLine.StartPoint, outLine.StartPoint, parLine.StartPoint,pt,logMosPt };
                }
            }
            return Array.Empty<Point>();
        }

        /// <summary>
        /// 根据中间过度点【midPoints】，和当前点【scenePt】，生成绘图线的坐标点集合
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="middlePs">中间传递点</param>
        /// <param name="scenePt">当前点</param>
        /// <param name="isEnd">当解决方案为第一个时，是否修改线的起始点的Start的BorderNo</param>
        /// <returns></returns>
        private Point[] GetPointsWhenNoTrgMidPointsIsNoNull(IShape srcShape, Point[] middlePs, Point scenePt,bool isEnd = false)
        {
            // Routes from a shape through the key points to the scene point. The prefix is routed
            // to middlePs[0] and therefore already ends there, so the loop below starts at index
            // 1. One inferred bend keeps the last leg axis-aligned, then scenePt is appended.
            List<Point> result = new List<Point>();

            #region Step1: step1
            Point[] prePs = GetPointsWhenNoTrgMidPointsIsNull(srcShape, middlePs[0]);

            result.AddRange(prePs);

            #endregion

            #region Step2: 中间点集合
            for (int i = 1; i < middlePs.Length; i++)
            {
                result.Add(middlePs[i]);
            }
            #endregion

            #region Step3: 处理预点跳转点

            //当预选中的Shape的start和Mos的位置是垂直的，或者是水平的时候，会少一个过度点，所以要根据preP和N后面的跳转点，推算出。。。。。
            Point newPf;

            
            // A three-point prefix whose last two points are equal is reduced to two, so
            // GetInferPontBy reads a real segment. Only the local copy changes; result already
            // holds all three points.
            if (prePs.Length == 3 && prePs[1] == prePs[2]) prePs = new Point[] { prePs[0], prePs[1] };

            // The inferred bend depends on the direction of the last fixed segment (see
            // GetInferPontBy).
            newPf = this.GetInferPontBy(prePs, middlePs, scenePt);

            if (newPf != ExtendClass.EmptyPoint) result.Add(newPf);

            //添加最后一个点
            result.Add(scenePt);

            #endregion

            // Example: prefix (0,0),(0,40) ending at key point (0,40), one more key point (60,40),
            // scene point (60,100). Segment (0,40)-(60,40) is horizontal, so the bend is (60,100),
            // which equals the scene point; the route repeats it, and the top-level collinear pass
            // handles any straight runs.
            return result.ToArray();
        }

        /// <summary>
        /// Takes the last fixed segment from the last two key points when there are at least two,
        /// otherwise from the last two prefix points. If its X values match within 1, the bend is
        /// (scenePt.X, last.Y); if its Y values match within 1, the bend is (last.X, scenePt.Y); a
        /// diagonal segment gives EmptyPoint and the caller adds no bend. Example: (50,0),(50,80)
        /// with scene point (120,140) gives (120,80).
        /// </summary>
        private Point GetInferPontBy(Point[] prePts, Point[] middlePts, Point scenePt)
        {
            Point prePt, lastPt;

            if (middlePts.Length > 1)
            {
                prePt = middlePts[middlePts.Length - 2];
                lastPt = middlePts[middlePts.Length - 1];
            }
            else
            {
                if (prePts.IsNotEmpty())
                {
                    prePt = prePts[prePts.Length - 2];
                    lastPt = prePts[prePts.Length - 1];
                }
                else
                {
                    prePt = ExtendClass.EmptyPoint;
                    lastPt = ExtendClass.EmptyPoint;
                }
            }
            Point newPf = ExtendClass.EmptyPoint;

            if (GeoToolkit.ValueIsEqual(prePt.X, lastPt.X, 1))
            {
                newPf = new Point(scenePt.X, lastPt.Y);
            }
            else if (GeoToolkit.ValueIsEqual(prePt.Y, lastPt.Y, 1))
            {
                newPf = new Point(lastPt.X, scenePt.Y);
            }

            return newPf;
        }


        /// <summary>
        /// 当中间点集合【middlePs】为空的情况下，处理绘图线结束点与srcShape相同的情况下的点集合
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        private Point[] GetPointsWhenSrcEqualTrgMidPtsIsNull(IShape srcShape, Point scenePt)
        {
            // Builds a loop from the shape back onto itself around the corner near corners 2 and
            // 3, after scenePt is revised by GetRevisePointWhenSelfConn. The loop drops below
            // corner 3's Y by 40 plus the scene point's gap above it, and goes right of corner 2's
            // X by the same rule. Example: corner 3 Y = 100, corner 2 X = 200, revised point
            // (150,90): (150,100), (150,150), (290,150), (290,90), (200,90). The scene point
            // itself is not appended.
            Point[] shapePs = srcShape.GetScenePos();
            scenePt = srcShape.EndPointPostionInfer.RectangularInfer.GetRevisePointWhenSelfConn(scenePt);
            //矫正后的scenePt的对照点
            Point contrastPt_1 = new Point(scenePt.X, shapePs[3].Y);
            //simple只添加第一个矫正点
            Point point1 = new Point(contrastPt_1.X, shapePs[3].Y + 20 + (shapePs[3].Y - scenePt.Y) + 20);
            Point point2 = new Point(shapePs[2].X + 20 + (shapePs[2].X - scenePt.X) + 20, point1.Y);
            Point point3 = new Point(point2.X, scenePt.Y);
            Point point4 = new Point(shapePs[2].X, point3.Y);

            return new Point[] { contrastPt_1, point1, point2, point3, point4 };
        }

        /// <summary>
        /// 当中间点集合【middlePs】不为空的情况下，处理绘图线结束点与srcShape相同的情况下的点集合
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="middlePs"></param>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        protected virtual Point[] GetPointsWhenSrcEqualTrgMidPtsIsNotNull(IShape srcShape, Point[] middlePs, Point scenePt)
        {
            // Self-connection with key points: route to the first key point, append the remaining
            // key points, then add one bend and the scene point so the last legs stay
            // axis-aligned. Orientation uses exact equality, unlike the tolerance of 1 in
            // GetInferPontBy. A diagonal last segment gives an empty result. A one-point list
            // returns the prefix as is.
            Point[] pointList = GetPointsWhenNoTrgMidPointsIsNull(srcShape, middlePs[0]);

            List<Point> ret = new List<Point>();
            ret.AddRange(pointList);

            for (int i = 1; i < middlePs.Length; i++)
            {
                ret.Add(middlePs[i]);
            }

            //添加收尾点
            if (ret.Count == 1)
            {
                return pointList;
            }

            Point p1 = ExtendClass.EmptyPoint;

            // Example: last two points (40,0),(40,70) share X, so the bend is (scenePt.X, 70),
            // followed by scenePt.
            if (ret[ret.Count - 1].X == ret[ret.Count - 2].X)
            {
                p1 = new Point(scenePt.X, ret[ret.Count - 1].Y);
            }
            else if (ret[ret.Count - 1].Y == ret[ret.Count - 2].Y)
            {
                p1 = new Point(ret[ret.Count - 1].X, scenePt.Y);
            }
            else return Array.Empty<Point>();

            if (p1 != ExtendClass.EmptyPoint)
            {
                ret.Add(p1);
                ret.Add(scenePt);
                return ret.ToArray();
            }

            return Array.Empty<Point>();
        }

        /// <summary>
        /// 当middlePs为空的情况下，计算中间点坐标集合
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="trgShape"></param>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        private Point[] GetPointsWhenSrcNoEqualTrgMidPtsIsNull(IShape srcShape, IShape trgShape, Point scenePt)
        {
            //特殊图形的start或者end判断
            if (IsSpecialShape(srcShape))
            {
                // Shape-to-shape routing with no key points tries the builders below in a fixed
                // order and returns the first non-empty result, so reordering them changes which
                // route wins when several would fit. Circles, ellipses and diamonds first try a
                // route from their centre, because their edges are not the rectangle that the ray
                // logic uses.
                Point[] pts = GetSpecialSrcShapeCrossPoint(srcShape, trgShape);

                if (pts.Length != 0) return pts;
            }

            #region 计算一些常用的对象

            //这是trgShape生成的射线，它根据目前的Shape类型的类型，生成一个或者多个射线 。记录各个射线的borderNo对于判断线是否弯曲很重要
            RayLine tryRayLine = trgShape.EndPointPostionInfer.RectangularInfer.GetRayLine(srcShape, scenePt);

            //以scenePt为source，srcShape为target的射线
            Point[] ptList = GetPointsRayLineToEdgeLines(srcShape, trgShape, tryRayLine, scenePt);

            // A direct hit of the target ray on the source edges is the simplest route: two
            // points, or four when the source uses a fixed connection point.
            if (ptList.Length != 0) return ptList;

            //srcShape产生的射线
            RayLine[] srcRayLines = srcShape.EndPointPostionInfer.RectangularInfer.GetRayLines(trgShape, scenePt);

            // Next, an L route where a source ray meets the target ray; it is spread by
            // ReviseStartTwoPoint.
            ptList = GetPointsSrcRayLineToTrgRayLine(srcShape, srcRayLines, tryRayLine, scenePt);

            if (ptList.Length != 0) return ptList;

            //获取与已知图像tryRayLine所在的Shape的边界的方向一致的矩形边界线【可以产生的数目大于一】 
            //又BringToFront，与SendToBack造成的数目的差异。
            RayLine[] tryOutLines = trgShape.EndPointPostionInfer.RectangularInfer.GetOutOfLine(srcShape, tryRayLine.StartPoint,true);

            //处理trgShape图形的边界线与srcShape的边界射线直接形成连线的情况
            //使用实际射线，与边界线的实际射线相交判断
            ptList = GetPointsSrcEdgeRayLineToEdgeOutLine(srcShape, tryOutLines, tryRayLine);

            //这数组相对比较特殊，且不理想。目前用这种方式没有办法完美处理src与trg相交问题
            if (ptList != null && ptList.Length != 0) return ptList;

            // Source rays against the target's outer lines, rejecting legs that pass through the
            // target or a target port's parent.
            ptList = GetPointsSrcRayLineToTrgOutLine(srcShape, trgShape, srcRayLines, tryOutLines, tryRayLine);

            if (ptList != null && ptList.Length != 0) return ptList;

            ptList = GetPointsWhenSrcOutLineToTrgOutLine(srcShape, trgShape, srcRayLines, tryOutLines, tryRayLine, scenePt);

            if (ptList.Length != 0) return ptList;


            #endregion


            // From here on, routes run through lines parallel to the outer lines, so they go
            // further around the shapes.
            ptList = GetPointsSrcEdgeLineToTrgParallelLine(srcShape, trgShape, tryOutLines, tryRayLine);

            if (ptList != null && ptList.Length != 0) return ptList;


            ptList = GetPointsSrcRayLineToTrgParallelLine(trgShape, srcRayLines, tryOutLines, tryRayLine);

            if (ptList != null && ptList.Length != 0) return ptList;


            ptList = GetPointsWhenSrcOutLineToTrgRayLine(srcShape, srcRayLines, tryRayLine, scenePt);

            if (ptList.Length != 0) return ptList;

            ptList = GetPointsWhenSrcParallelLineToTrgRayLine(srcShape, srcRayLines, tryRayLine, scenePt);

            if (ptList.Length != 0) return ptList;


            ptList = GetPointsWhenSrcOutLineToTrgParaLine(srcShape, trgShape, srcRayLines,  tryOutLines, tryRayLine, scenePt);

            if (ptList.Length != 0) return ptList;


            // Outer lines of the source taken toward the target; the last two builders route
            // through them instead of through the source's own rays.
            RayLine[] currOutlines = srcShape.EndPointPostionInfer.RectangularInfer.GetOutOfLine(trgShape, scenePt, true);


            ptList = GetPointsWhenSrcOtherOutLineToTrgRayLine(srcShape, currOutlines,tryRayLine , scenePt);

            if (ptList.Length != 0) return ptList;
           

            ptList = GetPointsWhenSrcParallelLineToTrgOutLine(srcShape, currOutlines, tryOutLines, tryRayLine, scenePt);

            return ptList; 
        }

        /// <summary>
        /// Only Circle, Ellipse and Diamond count here; Port is excluded, unlike the skip list in
        /// ReviseStartTwoPoint.
        /// </summary>
        private bool IsSpecialShape(IShape srcElem)
        {
            return srcElem is Circle || srcElem is Ellipse || srcElem is Diamond;
        }

        /// <summary>
        /// 特殊的图形，且Srouce的点为The Center
        /// 获取srcShape的【自定义的连接Target端离srcShape最近的点】
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="trgElem"></param>
        /// <returns></returns>
        private Point[] GetSpecialSrcShapeCrossPoint(IShape srcShape, IShape trgElem)
        {
            // Casts rays from the source's centre toward the target and intersects them with the
            // target's edges using IntersectLineSegments. One hit returns [ray start, hit]; two
            // hits return the shorter pair; no hits or more than two return empty, and the caller
            // continues with the general strategies.
            Point centerPoint = srcShape.GetCenterPoint();

            RayLine[] srcRayLine = srcShape.EndPointPostionInfer.RectangularInfer.GetRayLines(trgElem, centerPoint);

            RayLine[] edgeLines = trgElem.EndPointPostionInfer.RectangularInfer.GetEdgeRayLine();

            Point[] ps = trgElem.GetScenePos();

            List<Point[]> points = new List<Point[]>();

            List<int> srcRayLineBorderNo = new List<int>();

            foreach (RayLine src in srcRayLine)
            {
                foreach (RayLine item in edgeLines)
                {
                    Point p = GeoToolkit.IntersectLineSegments(item.StartPoint, item.EndPoint, src.StartPoint, src.EndPoint);
                    if (p != ExtendClass.EmptyPoint)
                    {
                        points.Add(new Point[] { src.StartPoint, p });
                        srcRayLineBorderNo.Add(src.BorderNo);
                    }
                }
            }

            if (points.Count == 2)
            {
                return GeoToolkit.GetDistance(points[0][0], points[0][1]) < GeoToolkit.GetDistance(points[1][0], points[1][1]) ? points[0] : points[1];
            }
            else if (points.Count == 1)
            {
                return points[0];
            }
            return Array.Empty<Point>();
        }

        /// <summary>
        /// Target射线需与图形的边线相交
        /// </summary>
        /// <param name="srcElem"></param>
        /// <param name="trgElem"></param>
        /// <param name="trgRayLine"></param>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        private Point[] GetPointsRayLineToEdgeLines(IShape srcElem, IShape trgElem, RayLine trgRayLine, Point scenePt)
        {
            // First, the target ray may meet a source edge, which gives a straight two-point route
            // from the cross point to the ray start. A fixed connection point replaces it with the
            // border-midpoint route. Otherwise the target's own rays are tested against the source
            // edges; failing that, a real crossing within 20 units of the ray start produces the
            // four-point detour from GetCrossPointWhenRealCross.
            Point crossPoint = GetNearestCrossPoint(srcElem, trgRayLine);
            if (crossPoint != ExtendClass.EmptyPoint)
            {
                Point[] ret = new Point[] { crossPoint, trgRayLine.StartPoint };

                if (srcElem.UseFixedConnectionPoint)
                {
                    ret = GetPointsWhenSrcShapeIsFixedConnPoint(srcElem, crossPoint, trgRayLine);
                }
                return ret;
            }
            else
            {
                #region 当TrgShape与形成的射线trgRayLine平行（几乎与形成的射线平行）时【之前的逻辑】

                //trgElem生成的射线与srcElem的边相交的情况{Qixing ,East} {AxisShape}
                //获取trgElem生成的射线
                RayLine[] rayLines = trgElem.EndPointPostionInfer.RectangularInfer.GetRayLines(srcElem, scenePt);

                RayLine[] edgeLines = srcElem.EndPointPostionInfer.RectangularInfer.GetEdgeRayLine();

                List<Point[]> ptList = new List<Point[]>();

                foreach (RayLine item in rayLines)
                {
                    foreach (RayLine relRayLine in edgeLines) //rectangularLine
                    {
                        //判断trgElem形成射线与部分边是相交的情况，且相交时，构造出的线的终点，与原射线的方向一致
                        crossPoint = GeoToolkit.IntersectLineSegments(relRayLine.StartPoint, relRayLine.EndPoint, item.StartPoint, item.EndPoint);
                        if (crossPoint != ExtendClass.EmptyPoint)
                        {
                            ptList.Add(new Point[] { item.StartPoint, crossPoint });
                        }
                    }
                }

                #endregion

                // A single hit is returned as stored, ray start first and cross point second; only
                // the two-hit branch below reverses its pair so the route starts on the source.
                if (ptList.Count == 1) return ptList[0];

                else if (ptList.Count == 2)
                {
                    //当trgShape为Port时，不会出现下面的情况，trgShape为Shape时，
                    //Port需要继续判断解决方案
                    if (trgElem is Port) return Array.Empty<Point>();
                    else if (GeoToolkit.GetDistance(ptList[0][0], ptList[0][1]) < GeoToolkit.GetDistance(ptList[1][0], ptList[1][1]))
                    {
                        Array.Reverse(ptList[0]);
                        return ptList[0];
                    }
                    else
                    {
                        Array.Reverse(ptList[1]);
                        return ptList[1];
                    }
                }
                else
                {
                    crossPoint = GetNearestRealCrossPoint(srcElem, trgRayLine);

                    // The 20-unit limit means the detour is used only when the crossing lies right
                    // at the target ray's start; farther crossings return empty so later
                    // strategies decide.
                    if (crossPoint != ExtendClass.EmptyPoint && GeoToolkit.GetDistance(crossPoint, trgRayLine.StartPoint) < 20)
                    {
                        return this.GetCrossPointWhenRealCross(srcElem, trgRayLine, crossPoint);
                    }
                    else return Array.Empty<Point>();
                }
            }
        }

        /// <summary>
        /// 当产生相交的点之后，且srcShape使用的是FixedPorintID，需要产生额外远点
        /// 如果有【注：当射线形成的点与Shape的边平行时，此方式无效，需要重新设计】
        /// </summary>
        /// <param name="srcElem"></param>
        /// <param name="crsPt"></param>
        /// <param name="trgRayLine"></param>
        /// <returns></returns>
        private Point[] GetPointsWhenSrcShapeIsFixedConnPoint(IShape srcElem, Point crsPt, RayLine trgRayLine)
        {
            // Ignores the crossing position and leaves from the midpoint of the crossed border,
            // then jogs halfway toward the target ray start. Example: corners
            // (0,0),(100,0),(100,60),(0,60), border 2, ray start (300,200): (50,60), (50,130),
            // (300,130), (300,200). Borders 1 and 3 leave horizontally from X of corner 1 or
            // corner 0.
            Point[] pSrcElem = srcElem.GetScenePos();
            int borderNo = srcElem.GetBorderNo(crsPt);

            List<Point> ptList = new List<Point>();

            if (borderNo == 0 || borderNo == 2)
            {
                double x = (pSrcElem[0].X + pSrcElem[1].X) / 2;
                double y = borderNo == 0 ? pSrcElem[0].Y : pSrcElem[2].Y;

                Point p = new Point(x, y);
                Point p1 = new Point(x, (y + trgRayLine.StartPoint.Y) / 2);
                Point p2 = new Point(trgRayLine.StartPoint.X, p1.Y);
                Point p3 = trgRayLine.StartPoint;

                ptList.AddRange(new Point[] { p, p1, p2, p3 });
            }
            else
            {
                double x = borderNo == 1 ? pSrcElem[1].X : pSrcElem[0].X;
                double y = (pSrcElem[1].Y + pSrcElem[2].Y) / 2;

                Point p = new Point(x, y);
                Point p1 = new Point((x + trgRayLine.StartPoint.X) / 2, y);
                Point p2 = new Point(p1.X, trgRayLine.StartPoint.Y);
                Point p3 = trgRayLine.StartPoint;

                ptList.AddRange(new Point[] { p, p1, p2, p3 });
            }
            return ptList.ToArray();
        }

        /// <summary>
        /// 源射线与Target射线是否相交【该情况用于Port直接与Port连线】
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="srcRayLines"></param>
        /// <param name="trgRayLine"></param>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        private Point[] GetPointsSrcRayLineToTrgRayLine(IShape srcShape, RayLine[] srcRayLines, RayLine trgRayLine, Point scenePt)
        {
            // The first source ray, in array order, that meets the target ray gives a three-point
            // L route: ray start, corner, target ray start. It is spread among the lines already
            // on that ray's border before being returned.
            foreach (RayLine item in srcRayLines)
            {
                Point cPoint = GeoToolkit.LineSegmentIntersectsWithLineSegment(item.StartPoint, item.EndPoint, trgRayLine.StartPoint, trgRayLine.EndPoint);

                if (cPoint != ExtendClass.EmptyPoint)
                {
                    Point[] ptList = new Point[] { item.StartPoint, cPoint, trgRayLine.StartPoint };

                    ReviseStartTwoPoint(srcShape, item.BorderNo, ptList);

                    return ptList;
                }
            }
            return Array.Empty<Point>();
        }

        /// <summary>
        /// 处理trgShape图形的边界线与srcShape的边界射线直接形成连线的情况
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="trgOutLines"></param>
        /// <param name="tryRayLine"></param>
        /// <returns></returns>
        private Point[] GetPointsSrcEdgeRayLineToEdgeOutLine(IShape srcShape, RayLine[] trgOutLines, RayLine tryRayLine)
        {
            // Tests outer lines in array order and stops after the first one that meets any source
            // edge, so later outer lines are never tried. For a port source, hits are dropped when
            // the whole outer line crosses the port's parent. One hit, or the nearer of two, gives
            // [edge cross, outer-line start, target ray start]; no hit or more than two give
            // empty.
            List<RayLine> rayLines = new List<RayLine>();

            RayLine trgOutLine = null;

            RayLine[] edgeLines = srcShape.EndPointPostionInfer.RectangularInfer.GetEdgeRayLine();

            foreach (RayLine trgline in trgOutLines)
            {
                trgOutLine = trgline;

                foreach (RayLine item in edgeLines)
                {
                    Point pt = GeoToolkit.LineSegmentIntersectsWithLineSegment(item.StartPoint, item.EndPoint, trgline.StartPoint, trgline.EndPoint);

                    if (pt != ExtendClass.EmptyPoint)
                    {
                        //当相交的射线的点，不在Port的情况下，需要考虑Port绘制的位置
                        if (srcShape is Port port && port.Parent!= null)
                        {
                            //当端口和另外一个图形的相连线正好穿过它的父亲节点，此时不需要返回
                            if (IsRayLineCrossShape(port.Parent as IShape, trgline.StartPoint, trgline.EndPoint))
                            {
                                continue;
                            }
                            item.CrossPt = pt;
                            rayLines.Add(item);
                        }
                        else
                        {
                            item.CrossPt = pt;
                            rayLines.Add(item);
                        }
                    }
                }

                // Stopping here also fixes trgOutLine as the line whose hits are kept; when no
                // line hits, trgOutLine is the last one and rayLines stays empty.
                if (rayLines.Count > 0) break;
            }

            if (trgOutLine != null)
            {
                if (rayLines.Count == 1)
                {
                    return new Point[] { rayLines[0].CrossPt, trgOutLine.StartPoint, tryRayLine.StartPoint };
                }
                else if (rayLines.Count == 2)
                {
                    if (GeoToolkit.GetDistance(trgOutLine.StartPoint, rayLines[0].StartPoint) < GeoToolkit.GetDistance(trgOutLine.StartPoint, rayLines[1].StartPoint))
                    {
                        return new Point[] { rayLines[0].CrossPt, trgOutLine.StartPoint, tryRayLine.StartPoint };
                    }

                    return new Point[] { rayLines[1].CrossPt, trgOutLine.StartPoint, tryRayLine.StartPoint };
                }
            }
            return Array.Empty<Point>();
        }

        /// <summary>
        /// 处理trgShape图形的边界线与srcShape的边界射线直接形成连线的情况
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="trgShape"></param>
        /// <param name="srcRayLines"></param>
        /// <param name="trgOutLines"></param>
        /// <param name="trgRayLine"></param>
        /// <returns></returns>
        private Point[] GetPointsSrcRayLineToTrgOutLine(IShape srcShape, IShape trgShape, RayLine[] srcRayLines, RayLine[] trgOutLines, RayLine trgRayLine)
        {
            // The first acceptable pair (outer line outer loop, source ray inner loop) wins. A leg
            // from the crossing back to the source ray start must not cross the target or a target
            // port's parent. The four-point route is spread by ReviseStartTwoPoint with the source
            // ray's border.
            foreach (RayLine trgOutLine in trgOutLines)
            {
                foreach (RayLine strRayLine in srcRayLines)
                {
                    Point pt = GeoToolkit.LineSegmentIntersectsWithLineSegment(strRayLine.StartPoint, strRayLine.EndPoint, trgOutLine.StartPoint, trgOutLine.EndPoint);

                    if (pt != ExtendClass.EmptyPoint)
                    {
                        if (IsRayLineCrossShape(trgShape, pt, strRayLine.StartPoint))
                        {
                            continue;
                        }

                        if (trgShape is Port port && port.Parent!= null)
                        {
                            //当端口和另外一个图形的相连线正好穿过它的父亲节点，此时不需要返回
                            if (IsRayLineCrossShape(port.Parent as IShape, pt, strRayLine.StartPoint))
                            {
                                continue;
                            }
                        }

                        Point[] ptList = new Point[] { strRayLine.StartPoint, pt, trgOutLine.StartPoint, trgRayLine.StartPoint };

                        ReviseStartTwoPoint(srcShape, strRayLine.BorderNo, ptList);

                        return ptList;
                    }
                }
            }

            return Array.Empty<Point>();
        }

        /// <summary>
        /// 处理srcShape收缩线与trgShape收缩线直接形成线的情况
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="trgElem"></param>
        /// <param name="srcRaylines"></param>
        /// <param name="tryOutLines"></param>
        /// <param name="trgRayLine"></param>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        private Point[] GetPointsWhenSrcOutLineToTrgOutLine(IShape srcShape, IShape trgElem,
            RayLine[] srcRaylines, RayLine[] tryOutLines, RayLine trgRayLine, Point scenePt)
        {
            // Collects every route through a source outer line and a target outer line that meet.
            // Each candidate must keep the target-side leg clear of the source (or a port's
            // parent) and the source-side leg clear of the target (and a target port's parent). A
            // port source without an IShape parent yields no candidates. One candidate is
            // returned; two give the shorter; more than two give empty.
            List<Point[]> ptList = new List<Point[]>();

            foreach (RayLine item in srcRaylines)
            {
                RayLine[] outLines = srcShape.EndPointPostionInfer.RectangularInfer.GetOutOfLine(item);

                foreach (RayLine srcOut in outLines)
                {
                    foreach (RayLine tryOut in tryOutLines)
                    {
                        Point pt = GeoToolkit.LineSegmentIntersectsWithLineSegment(tryOut.StartPoint, tryOut.EndPoint, srcOut.StartPoint, srcOut.EndPoint);

                        if (pt != ExtendClass.EmptyPoint)
                        {
                            IShape diaShape = srcShape is Port srcPort ? srcPort.Parent as IShape : srcShape;

                            //判断射线与Shape交叉的情况
                            if (diaShape != null && !IsRayLineCrossShape(diaShape, tryOut.StartPoint, pt))
                            {
                                //当端口和另外一个图形的相连线正好穿过它的父亲节点，此时不需要返回

                                if (trgElem is Port trgPort && trgPort.Parent is IShape trgShape)
                                {
                                    if (IsRayLineCrossShape(trgShape, srcOut.StartPoint, pt)) continue;
                                }

                                if (IsRayLineCrossShape(trgElem, srcOut.StartPoint, pt)) continue;

                                ptList.Add(new Point[] { item.StartPoint, srcOut.StartPoint, pt, tryOut.StartPoint, trgRayLine.StartPoint });
                            }
                        }
                    }
                }
            }

            // The "exactly one, or the shorter of exactly two" rule is shared by the
            // candidate-collecting builders below; three or more candidates are treated like none.
            if (ptList.Count == 1) return ptList[0];
            else if (ptList.Count == 2)
            {
                if (GetPointDistance(ptList[0]) < GetPointDistance(ptList[1]))
                    return ptList[0];

                else return ptList[1];
            }

            return Array.Empty<Point>();
        }

        private Point[] GetPointsSrcEdgeLineToTrgParallelLine(IShape srcShape, IShape trgShape, RayLine[] trgOutLines, RayLine rayLine)
        {
            // Uses the target outer line nearest the source's centre and the line parallel to it,
            // then the nearest crossing of that parallel line with the source edges. The route is
            // [cross, parallel start, outer start, target ray start]. A port source whose parent
            // is crossed by the parallel line gives empty.
            RayLine trgOutLine = this.GetNearestOutLine(trgShape, trgOutLines, srcShape.GetCenterPoint());

            if (trgOutLine != null)
            {
                //获取与trgOutLine平行的线【thisLine】
                RayLine thisLine = trgShape.EndPointPostionInfer.RectangularInfer.GetParallelLine(trgOutLine);

                Point crossPoint = GetNearestCrossPoint(srcShape, thisLine);
                //thisLine与srcShape的边形成的焦点
                if (crossPoint != ExtendClass.EmptyPoint)
                {
                    //当端口和另外一个图形的相连线正好穿过它的父亲节点，此时不需要返回
                    if (srcShape is Port port && port.Parent != null)
                    {
                        if (IsRayLineCrossShape(port.Parent as IShape, thisLine.StartPoint, thisLine.EndPoint))
                        {
                            return Array.Empty<Point>();
                        }
                    }

                    return new Point[] { crossPoint, thisLine.StartPoint, trgOutLine.StartPoint, rayLine.StartPoint };
                }
            }
            return Array.Empty<Point>();
        }

        private Point[] GetPointsSrcRayLineToTrgParallelLine(IShape trgShape, RayLine[] srcRayLines, RayLine[] trgOutLines, RayLine trgRayLine)
        {
            // Tries each target outer line's parallel line against each source ray and builds
            // five-point routes. No shape-crossing test is made, so selection rests only on the
            // one-or-two rule and length.
            List<Point[]> ptList = new List<Point[]>();

            foreach (RayLine item in trgOutLines)
            {
                //获取与trgOutLine平行的线【thisLine】
                RayLine thisLine = trgShape.EndPointPostionInfer.RectangularInfer.GetParallelLine(item);

                foreach (RayLine src in srcRayLines)
                {
                    Point crossPoint = GeoToolkit.LineSegmentIntersectsWithLineSegment(thisLine.StartPoint, thisLine.EndPoint, src.StartPoint, src.EndPoint);

                    if (crossPoint != ExtendClass.EmptyPoint)
                    {
                        //目前采取直角连线方式
                        Point[] pfs = new Point[] { src.StartPoint, crossPoint, thisLine.StartPoint, item.StartPoint, trgRayLine.StartPoint };
                        ptList.Add(pfs);
                    }
                }
            }

            if (ptList.Count == 1) return ptList[0];
            else if (ptList.Count == 2)
            {
                double dis1 = GetPointDistance(ptList[0]);
                double dis2 = GetPointDistance(ptList[1]);

                return dis1 < dis2 ? ptList[0] : ptList[1];
            }
            return Array.Empty<Point>();
        }

        private Point[] GetPointsWhenSrcOutLineToTrgRayLine(IShape srcShape, RayLine[] srcRayLines, RayLine trgRayLine, Point scenePt)
        {
            // For source rays' outer lines that the target ray meets, candidates are dropped when
            // the target ray leg crosses the source or its port parent. When a port's parent is
            // not an IShape, diaShape is null and no check is made, so the candidate is kept.
            List<Point[]> ptList = new List<Point[]>();
            foreach (RayLine item in srcRayLines)
            {
                foreach (RayLine mOut in srcShape.EndPointPostionInfer.RectangularInfer.GetOutOfLine(item))
                {
                    Point crossPoint = GeoToolkit.LineSegmentIntersectsWithLineSegment(trgRayLine.StartPoint, trgRayLine.EndPoint, mOut.StartPoint, mOut.EndPoint);

                    if (crossPoint != ExtendClass.EmptyPoint)
                    {
                        IShape diaShape = srcShape is Port port ? port.Parent as IShape : srcShape;

                        if (diaShape != null && IsRayLineCrossShape(diaShape, trgRayLine.StartPoint, crossPoint))
                        {
                            continue;
                        }

                        //目前采取直角连线方式
                        Point[] pfs = new Point[] { item.StartPoint, mOut.StartPoint, crossPoint, trgRayLine.StartPoint };
                        ptList.Add(pfs);
                    }
                }
            }

            if (ptList.Count == 1) return ptList[0];
            else if (ptList.Count == 2)
            {
                double dis1 = GetPointDistance(ptList[0]);
                double dis2 = GetPointDistance(ptList[1]);

                return dis1 < dis2 ? ptList[0] : ptList[1];
            }
            return Array.Empty<Point>();
        }

        private Point[] GetPointsWhenSrcParallelLineToTrgRayLine(IShape srcShape, RayLine[] srcRayLines, RayLine trgRayLine, Point scenePt)
        {
            // Like the outer-line case, but through the line parallel to each outer line. Here a
            // null diaShape drops the candidate, because the check requires a non-null shape.
            List<Point[]> ptList = new List<Point[]>();

            foreach (RayLine item in srcRayLines)
            {
                foreach (RayLine mOut in srcShape.EndPointPostionInfer.RectangularInfer.GetOutOfLine(item))
                {
                    RayLine thisLine = srcShape.EndPointPostionInfer.RectangularInfer.GetParallelLine(mOut);

                    Point crossPoint = GeoToolkit.LineSegmentIntersectsWithLineSegment(trgRayLine.StartPoint, trgRayLine.EndPoint, thisLine.StartPoint, thisLine.EndPoint);

                    if (crossPoint != ExtendClass.EmptyPoint)
                    {
                        IShape diaShape = srcShape is Port port ? port.Parent as IShape : srcShape;

                        if (diaShape!= null && !IsRayLineCrossShape(diaShape, crossPoint, thisLine.StartPoint))
                        {
                            //目前采取直角连线方式
                            Point[] pfs = new Point[] { item.StartPoint, mOut.StartPoint, thisLine.StartPoint, crossPoint, trgRayLine.StartPoint };
                            ptList.Add(pfs);
                        }
                    }
                }
            }

            if (ptList.Count == 1) return ptList[0];
            else if (ptList.Count == 2)
            {
                double dis1 = GetPointDistance(ptList[0]);
                double dis2 = GetPointDistance(ptList[1]);

                return dis1 < dis2 ? ptList[0] : ptList[1];
            }
            return Array.Empty<Point>();
        }

        /// <summary>
        /// Candidates are added only inside the port branch: the source must be a Port whose parent
        /// is non-null and not a Canvas. For any other source this builder returns empty.
        /// </summary>
        private Point[] GetPointsWhenSrcOutLineToTrgParaLine(IShape srcElem, IShape trgElem, RayLine[] srcRayLines,  RayLine[] trgOutLines, RayLine trgRayLine, Point scenePt)
        {
            List<Point[]> ptList = new List<Point[]>();
            //从后续点scenePt一下的trgShape可以形成的射线
            foreach (RayLine trgOutLine in trgOutLines)
            {
                RayLine parallTrgLine = trgElem.EndPointPostionInfer.RectangularInfer.GetParallelLine(trgOutLine);
                if (parallTrgLine == null)
                {
                    continue;
                }
                foreach (RayLine srcRayLine in srcRayLines)
                {
                    RayLine[] srcOutLines = srcElem.EndPointPostionInfer.RectangularInfer.GetOutOfLine(srcRayLine);

                    foreach (RayLine srcOutLine in srcOutLines)
                    {
                        Point pt = GeoToolkit.LineSegmentIntersectsWithLineSegment(parallTrgLine.StartPoint, parallTrgLine.EndPoint, srcOutLine.StartPoint, srcOutLine.EndPoint);
                        if (pt != ExtendClass.EmptyPoint)
                        {
                            if (srcElem is Port v && v.Parent != null && !(v.Parent is Canvas))
                            {
                                //当端口和另外一个图形的相连线正好穿过它的父亲节点，此时不需要返回
                                if (IsRayLineCrossShape(v.Parent as IShape, parallTrgLine.StartPoint, parallTrgLine.EndPoint))
                                {
                                    continue;
                                }

                                // The parallel line and crossing are fetched again before building
                                // the six-point route through the source outer line and both
                                // target lines.
                                parallTrgLine = trgElem.EndPointPostionInfer.RectangularInfer.GetParallelLine(trgOutLine);

                                pt = GeoToolkit.LineSegmentIntersectsWithLineSegment(parallTrgLine.StartPoint, parallTrgLine.EndPoint, srcOutLine.StartPoint, srcOutLine.EndPoint);

                                ptList.Add(new Point[] { srcRayLine.StartPoint, srcOutLine.StartPoint, pt, 
                                    parallTrgLine.StartPoint, trgOutLine.StartPoint, trgRayLine.StartPoint });
                            }
                        }
                    }
                }
            }

            if (ptList.Count == 1) return ptList[0];

            else if (ptList.Count == 2) return GetPointDistance(ptList[0]) < GetPointDistance(ptList[1]) ? ptList[0] : ptList[1];

            else return Array.Empty<Point>();
        }

        /// <summary>
        /// For each source outer line, takes its parallel line and then the line opposite it
        /// (GetOutLineOtherLine); if that meets the target ray, it builds a six-point route. The
        /// route starts at the outer line's start revised by GetRevisePointWhenLogMosPtInShape.
        /// Null parallels or opposite lines skip that outer line.
        /// </summary>
        private Point[] GetPointsWhenSrcOtherOutLineToTrgRayLine(IShape srcElem, RayLine[] srcOutLines,RayLine trgRayLine, Point scenePt)
        {
            List<Point[]> ptList = new List<Point[]>();

            foreach (RayLine srcOutLine in srcOutLines)
            {
                //获取平行线
                RayLine srcParallLine = srcElem.EndPointPostionInfer.RectangularInfer.GetParallelLine(srcOutLine);

                if (srcParallLine == null)
                {
                    continue;
                }
                //获取与平行线相对而建立的线
                RayLine parallTrgLine = srcElem.EndPointPostionInfer.RectangularInfer.GetOutLineOtherLine(srcParallLine);

                if (parallTrgLine == null)
                {
                    continue;
                }

                Point crossPt = GeoToolkit.LineSegmentIntersectsWithLineSegment(parallTrgLine.StartPoint, parallTrgLine.EndPoint, 
                    trgRayLine.StartPoint, trgRayLine.EndPoint);

                if (crossPt != ExtendClass.EmptyPoint)
                {
                    Point newPt = srcElem.EndPointPostionInfer.RectangularInfer.GetRevisePointWhenLogMosPtInShape(srcOutLine.StartPoint);

                    ptList.Add(new Point[] { newPt, srcOutLine.StartPoint, srcParallLine.StartPoint, parallTrgLine.StartPoint, crossPt, trgRayLine.StartPoint });
                }
            }

            if (ptList.Count == 1) return ptList[0];

            else if (ptList.Count == 2) return GetPointDistance(ptList[0]) < GetPointDistance(ptList[1]) ? ptList[0] : ptList[1];

            else return Array.Empty<Point>();
        }

        /// <summary>
        /// Returns the first source outer line that the target ray meets without crossing the
        /// source (or a port's parent), starting from scenePt revised by
        /// GetRevisePointWhenLogMosPtInShape. This is the first match, not the shortest.
        /// </summary>
        private Point[] GetPointsWhenSrcRayLineToTrgOutLine(IShape srcShape, RayLine[] srcOutLines, RayLine trgRayLine, Point scenePt)
        {
            foreach (RayLine mOut in srcOutLines)
            {
                Point crossPoint = GeoToolkit.LineSegmentIntersectsWithLineSegment(trgRayLine.StartPoint, trgRayLine.EndPoint, mOut.StartPoint, mOut.EndPoint);

                if (crossPoint != ExtendClass.EmptyPoint)
                {
                    IShape diaShape = srcShape is Port port ? port.Parent as IShape : srcShape;

                    if (diaShape != null && IsRayLineCrossShape(diaShape, trgRayLine.StartPoint, crossPoint)) continue;

                    Point newPt = srcShape.EndPointPostionInfer.RectangularInfer.GetRevisePointWhenLogMosPtInShape(scenePt);

                    //目前采取直角连线方式
                    return new Point[] { newPt, mOut.StartPoint, crossPoint, trgRayLine.StartPoint };
                }
            }

            return Array.Empty<Point>();
        }

        /// <summary>
        /// Source parallel lines are tested against target outer lines; the target-side leg must
        /// not cross the source (or a port's parent). Routes have six points and start at the
        /// revised outer-line start.
        /// </summary>
        private Point[] GetPointsWhenSrcParallelLineToTrgOutLine(IShape srcShape, RayLine[] srcOutLines,RayLine[] trgOutLines, RayLine trgRayLine, Point scenePt)
        {
            List<Point[]> ptList = new List<Point[]>();

            foreach (RayLine mOut in srcOutLines)
            {
                RayLine thisLine = srcShape.EndPointPostionInfer.RectangularInfer.GetParallelLine(mOut);

                foreach (RayLine tOut in trgOutLines)
                {
                    Point crossPoint = GeoToolkit.LineSegmentIntersectsWithLineSegment(tOut.StartPoint, tOut.EndPoint, thisLine.StartPoint, thisLine.EndPoint);

                    if (crossPoint != ExtendClass.EmptyPoint)
                    {
                        Point newPt = srcShape.EndPointPostionInfer.RectangularInfer.GetRevisePointWhenLogMosPtInShape(mOut.StartPoint);

                        IShape diaShape = srcShape is Port port ? port.Parent as IShape : srcShape;

                        if (diaShape != null && !IsRayLineCrossShape(diaShape, tOut.StartPoint, crossPoint))
                        {
                            //目前采取直角连线方式
                            Point[] pfs = new Point[] { newPt, mOut.StartPoint, thisLine.StartPoint, crossPoint, tOut.StartPoint, trgRayLine.StartPoint };
                            ptList.Add(pfs);
                        }
                    }
                }
            }

            if (ptList.Count == 1) return ptList[0];
            else if (ptList.Count == 2)
            {
                double dis1 = GetPointDistance(ptList[0]);
                double dis2 = GetPointDistance(ptList[1]);

                return dis1 < dis2 ? ptList[0] : ptList[1];
            }
            return Array.Empty<Point>();
        }
        #endregion

        #region 当src的Shape集合[middlePs]不为空
        /// <summary>
        /// 此方法来计算最后三个点【witch from srouceElement】
        /// </summary>
        /// <param name="srcElem"></param>
        /// <param name="trgElem"></param>
        /// <param name="middlePs"></param>
        /// <param name="scenePt"></param>
        /// <returns></returns> 
        private Point[] GetPointsWhenSrcNoEqualTrgMidPtsIsNotNull(IShape srcElem,IShape trgElem,Point[] middlePs, Point scenePt)
        {
            // Shape-to-shape routing with key points. The prefix is routed from the source to the
            // first key point. Rays from the last key point are then tried against the target ray
            // (taken from the revised scene point), then against the target's outer lines, then
            // against their parallel lines. The first tail found is merged after the prefix and
            // all key points; if none is found, the empty tail is returned.
            Point trgTempPoint = trgElem.EndPointPostionInfer.RectangularInfer.GetRevisePointWhenLogMosPtInShape(scenePt);

            Point[] pfs1 = GetPointsWhenNoTrgMidPointsIsNull(srcElem, middlePs[0]);

            RayLine[] srcRayLines = GetPointRayLines(middlePs[middlePs.Length - 1]);

            RayLine ray = trgElem.EndPointPostionInfer.RectangularInfer.GetRayLine(srcElem, trgTempPoint);

            Point[] pfs = GetPointsWhenPointRayLinesToTrgRayLine(srcElem,trgElem,srcRayLines,ray);

            if (pfs.Length != 0) return GetMergePoints(pfs1, middlePs,pfs);

            RayLine[] outLines = trgElem.EndPointPostionInfer.RectangularInfer.GetOutOfLine(srcElem, trgTempPoint,true);

            //处理中间矫正点与图形前后两点的连线【也就是图形可以画几个矩形框，但是射线只与一个有交点】
            pfs = GetPointsWhenPointRayLinesToTrgRayOutLine(srcElem, trgElem,srcRayLines,outLines, trgTempPoint);

            if (pfs.Length != 0) return GetMergePoints(pfs1, middlePs, pfs);

            pfs = GetPointsWhenPointRayLinesToTrgRayParallelLine(srcElem, trgElem, srcRayLines, outLines, trgTempPoint);

            if (pfs.Length != 0) return GetMergePoints(pfs1, middlePs, pfs);

            return pfs;
        }

        /// <summary>
        /// Plain concatenation in order, with no dedupe; the top-level collinear pass in
        /// GetTrgElementTempCrossPoint is what removes straight-run points.
        /// </summary>
        private Point[] GetMergePoints(Point[] prePs,Point[] middlePs, Point[] lastPs)
        {
            List<Point> ret = new List<Point>();

            ret.AddRange(prePs);
            ret.AddRange(middlePs);
            ret.AddRange(lastPs);

            return ret.ToArray();
        }

        /// <summary>
        /// Returns [hit, line start] for the first key-point ray that meets the line, provided the
        /// leg from the key point to the hit crosses neither shape. The key point itself is omitted
        /// because it is already the last key point in the merged route.
        /// </summary>
        private Point[] GetPointsWhenPointRayLinesToTrgRayLine(IShape srcShape,IShape trgShape, RayLine[] ptRayLines, RayLine line)
        {
            foreach (RayLine par in ptRayLines)
            {
                Point pt = GeoToolkit.LineSegmentIntersectsWithLineSegment(par.StartPoint, par.EndPoint, line.StartPoint, line.EndPoint);

                if (pt != ExtendClass.EmptyPoint)
                {
                    if (IsRayLineCrossShape(srcShape, par.StartPoint, pt) ||
                        IsRayLineCrossShape(trgShape, par.StartPoint, pt))
                    {
                        continue;
                    }

                    return new Point[] { pt, line.StartPoint };
                }
            }
            return Array.Empty<Point>();
        }

        /// <summary>
        /// For each target outer line a two-point tail is found, and the revised scene point is
        /// appended; one result is returned, or the shorter of two.
        /// </summary>
        private Point[] GetPointsWhenPointRayLinesToTrgRayOutLine(IShape srcShape, IShape trgShape, RayLine[] ptRayLines, RayLine[] outLines, Point logicMosPt)
        {
            List<Point[]> ptList = new List<Point[]>();

            foreach (RayLine outLine in outLines)
            {
                Point[] ps = GetPointsWhenPointRayLinesToTrgRayLine(srcShape, trgShape, ptRayLines, outLine);

                if (ps.Length != 0)
                {
                    ptList.Add(new Point[] { ps[0], ps[1], logicMosPt });
                }
            }

            if (ptList.Count == 1) return ptList[0];
            else if (ptList.Count == 2)
            {
                return GetPointDistance(ptList[0]) < GetPointDistance(ptList[1]) ? ptList[0] : ptList[1];
            }

            return Array.Empty<Point>();
        }

        /// <summary>
        /// Adds the outer line's start between the parallel-line tail and the revised scene point,
        /// so the route steps back onto the outer line before reaching the target.
        /// </summary>
        private Point[] GetPointsWhenPointRayLinesToTrgRayParallelLine(IShape srcShape, IShape trgShape, RayLine[] ptRayLines, RayLine[] outLines, Point logicMosPt)
        {
            List<Point[]> ptList = new List<Point[]>();

            foreach (RayLine outLine in outLines)
            {
                //因为存在矩形相交的情况下，找出的outline可能并不存在所以提前没有处理就查找crossPoint，会引起程序达不到预期
                RayLine parLine = trgShape.EndPointPostionInfer.RectangularInfer.GetParallelLine(outLine);

                Point[] ps = GetPointsWhenPointRayLinesToTrgRayLine(srcShape, trgShape, ptRayLines, parLine);

                if (ps.Length != 0)
                {
                    ptList.Add(new Point[] { ps[0], ps[1], outLine.StartPoint, logicMosPt });
                }
            }

            if (ptList.Count == 1) return ptList[0];
            else if (ptList.Count == 2)
            {
                return GetPointDistance(ptList[0]) < GetPointDistance(ptList[1]) ? ptList[0] : ptList[1];
            }

            return Array.Empty<Point>();
        }


        /// <summary>
        /// 绘图线的结束点为空，而src为线对象
        /// </summary>
        /// <param name="line"></param>
        /// <param name="ps"></param>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        private Point[] GetPointWhenSrcIsLineTrgIsNull(ILine line, Point[] ps, Point scenePt)
        {
            // Without key points, the route is projected directly from the source line to the
            // scene point; with key points, it passes through them first.
            if (ps.Length == 0)
            {
                ps = GetPointWhenSrcIsLine(line, scenePt);
            }
            else
            {
                ps = GetPointWhenSrcIsLine(line, ps, scenePt);
            }

            return ps;
        }

        private Point[] GetPointWhenSrcIsLine(ILine srcLine, Point[] ps, Point scenePt)
        {
            // The route from the line to the first key point ends at that key point, so its last
            // point is removed before all key points are appended. One bend then keeps the last
            // leg axis-aligned, using exact X equality, before the scene point. The container
            // always has at least two points here, since the line route has at least two.
            Point[] pointTemp = GetPointWhenSrcIsLine(srcLine, ps[0]);

            List<Point> container = new List<Point>();

            container.AddRange(pointTemp);
            container.RemoveAt(container.Count - 1);
            container.AddRange(ps);

            Point lastP = container[container.Count - 1];
            Point lastPre = container[container.Count - 2];

            Point newP;

            if (lastP.X == lastPre.X)
            {
                newP = new Point(scenePt.X, lastP.Y);
            }
            else
                newP = new Point(lastP.X, scenePt.Y);
            container.Add(newP);
            container.Add(scenePt);

            return container.ToArray();
        }

        /// <summary>
        /// The anchor is the Start end point's temporary point; if that is EmptyPoint, it is the
        /// source line's centre point for whichever of m_line's end points the source line holds.
        /// GetVerticalCrossPoint gives the segment index and foot point of the anchor's projection
        /// onto the source polyline. The route leaves that foot at right angles to the segment.
        /// </summary>
        private Point[] GetPointWhenSrcIsLine(ILine srcLine, Point scenePt)
        {
            //临时连接点或者临时点
            Point keyPoint = m_line.Start.GetTempPoint();
            if (keyPoint == ExtendClass.EmptyPoint)
            {
                if (srcLine.EndPoints.Contains(m_line.Start)) keyPoint = srcLine.GetCenterPoint(m_line.Start);
                else if (srcLine.EndPoints.Contains(m_line.End)) keyPoint = srcLine.GetCenterPoint(m_line.End);
            }

            int borderNo;
            Point[] ps = srcLine.GetScenePos();
            Point newP;

            GeoToolkit.GetVerticalCrossPoint(keyPoint, ps, out borderNo, out newP);

            // The segment from ps[borderNo] to ps[borderNo+1] is the one the foot lies on; its
            // dominant axis decides how the route leaves.
            Point pfCurrent1 = ps[borderNo];
            Point pfCurrent2 = ps[borderNo + 1];

            //横、纵
            if (Math.Abs(pfCurrent1.X - pfCurrent2.X) < Math.Abs(pfCurrent1.Y - pfCurrent2.Y))
            {
                // A mostly vertical segment means leaving horizontally: foot, (scene X, foot Y),
                // scene point. Example: foot (40,100), scene point (140,160) gives
                // (40,100),(140,100),(140,160); for scene point (140,100) the bend equals the
                // scene point, so only two points are returned.
                Point p = new Point(scenePt.X, newP.Y);
                if (p == scenePt) return new Point[] { newP, scenePt };
                else
                    return new Point[] { newP, new Point(scenePt.X, newP.Y), scenePt };
            }

            // Mostly horizontal segment, including equal extents: leave vertically, then run
            // horizontally to the scene point.
            Point p2=new Point(newP.X,scenePt.Y);

            if (p2==scenePt)
            {
                return new Point[] { newP,p2 };
            }

            return new Point[] { newP, new Point(newP.X, scenePt.Y), scenePt };

        }

        /// <summary>
        /// 当src或trg为线时，根据中间点集合是否为空选择解决方案
        /// </summary>
        /// <param name="srcElem"></param>
        /// <param name="trgElem"></param>
        /// <param name="middlePs"></param>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        private Point[] GetPointWhenSrcOrTrgIsLine(IElement srcElem, IElement trgElem, Point[] middlePs, Point scenePt)
        {
            // Without key points, the route runs line to line, line to shape or shape to line
            // directly; with them, it passes through the key points.
            if (middlePs.Length == 0)
            {
                return GetPointWhenSrcOrTrgIsLine(srcElem, trgElem, scenePt);
            }
            else
            {
                return GetPointWhenSrcOrTrgIsLine(srcElem, middlePs, trgElem, scenePt);
            }
        }

        private Point[] GetPointWhenSrcOrTrgIsLine(IElement srcElem, IElement trgElem, Point scenePt)
        {

            // The target is cast to ILine when the source is not a line; this holds because the
            // caller reaches here only when one end is a line.
            if (srcElem is ILine s1)
            {
                if (trgElem is ILine t1)
                {
                    return GetPointWhenSrcAndTrgIsLine(s1, t1, scenePt);
                }
                else
                {
                    return GetPointWhenSrcIsLine(s1, (IShape)trgElem, scenePt);
                }
            }
            else
            {
                return GetPointWhenTrgIsLine((IShape)srcElem, (ILine)trgElem, scenePt);
            }
        }

        private Point[] GetPointWhenSrcAndTrgIsLine(ILine src, ILine trg, Point scenePt)
        {
            // Starts from the source-line route (only its first two points are used, for the start
            // and its leaving direction) and projects the scene point onto the target line. If the
            // leaving leg is already perpendicular to the target segment, one bend is enough;
            // otherwise the route turns halfway. Example: start (0,0) leaving horizontally, foot
            // (100,50) on a vertical segment: (0,0),(50,0),(50,50),(100,50).
            Point[] ps1 = GetPointWhenSrcIsLine(src, scenePt);

            int borderNo;


            Point[] ps = trg.GetScenePos();
            Point newP;

            GeoToolkit.GetVerticalCrossPoint(scenePt, ps, out borderNo, out newP);

            Point pfCurrent1 = ps[borderNo];
            Point pfCurrent2 = ps[borderNo + 1];

            if (Math.Abs(pfCurrent1.X - pfCurrent2.X) < Math.Abs(pfCurrent1.Y - pfCurrent2.Y))
            {
                if (ps1[0].X == ps1[1].X)
                {
                    return new Point[] { ps1[0], new Point(ps1[0].X, newP.Y), newP };
                }
                else
                {
                    Point p = new Point((ps1[0].X + newP.X) / 2, ps1[0].Y);
                    Point p1 = new Point(p.X, newP.Y);

                    return new Point[] { ps1[0], p, p1, newP };
                }
            }
            else
            {
                if (ps1[0].X == ps1[1].X)
                {
                    Point p = new Point(ps1[0].X, (ps1[0].Y + newP.Y) / 2);
                    Point p1 = new Point(newP.X, p.Y);

                    return new Point[] { ps1[0], p, p1, newP };
                }
                else
                {
                    return new Point[] { ps1[0], new Point(newP.X, ps1[0].Y), newP };
                }
            }
        }


        private Point[] GetPointWhenSrcIsLine(ILine src, IShape trg, Point scenePt)
        {
            // Line-to-shape: the end is the scene point revised into the target by
            // GetRevisePointWhenLogMosPtInShape. Borders 0 and 2 are reached vertically, borders 1
            // and 3 horizontally. If the start leg already runs the way the arrival needs, one
            // corner joins them; otherwise a halfway jog is added. Example border 0, start (0,0)
            // leaving vertically, revised point (80,120): (0,0),(0,60),(80,60),(80,120).
            Point[] ps1 = GetPointWhenSrcIsLine(src, scenePt);

            //修正点
            int borderNo = trg.GetBorderNo(scenePt);
            Point revisePoint = trg.EndPointPostionInfer.RectangularInfer.GetRevisePointWhenLogMosPtInShape(scenePt);

            //横、纵
            if (borderNo == 0 || borderNo == 2)
            {
                if (ps1[0].X == ps1[1].X)
                {
                    Point p = new Point(ps1[0].X, (ps1[0].Y + revisePoint.Y) / 2);
                    Point p1 = new Point(revisePoint.X, p.Y);
                    return new Point[] { ps1[0], p, p1, revisePoint };
                }
                else
                {
                    return new Point[] { ps1[0], new Point(revisePoint.X, ps1[0].Y), revisePoint };
                }
            }
            else
            {
                if (ps1[0].X == ps1[1].X)
                {
                    return new Point[] { ps1[0], new Point(ps1[0].X, revisePoint.Y), revisePoint };
                }
                else
                {
                    Point p = new Point((ps1[0].X + revisePoint.X) / 2, ps1[0].Y);
                    Point p1 = new Point(p.X, revisePoint.Y);
                    return new Point[] { ps1[0], p, p1, revisePoint };
                }
            }
        }

        private Point[] GetPointWhenTrgIsLine(IShape src, ILine trg, Point scenePt)
        {
            // Routes from the shape toward the scene point, then reshapes the last leg to land on
            // the foot p1 of the scene point's projection onto the target line. The shape route
            // must have at least two points, since the last two are read.
            Point[] ps1 = GetPointsWhenNoTrgMidPointsIsNull(src, scenePt);
            
            List<Point> cs = new List<Point>(ps1);
            Point pfCurrent = cs[cs.Count - 1];
            Point currentPre = cs[cs.Count - 2];

            int borderNo;

            Point[] ps = trg.GetScenePos();
            Point p1;

            GeoToolkit.GetVerticalCrossPoint(scenePt, ps, out borderNo, out p1);

            Point pfCurrent1 = ps[borderNo];
            Point pfCurrent2 = ps[borderNo + 1];

            if (Math.Abs(pfCurrent1.X - pfCurrent2.X) < Math.Abs(pfCurrent1.Y - pfCurrent2.Y))
            {
                // The target segment is mostly vertical but the last leg is vertical, so the leg
                // is moved to X = p1.X shifted 20 toward the third-to-last point, leaving a
                // 20-unit horizontal stub onto the line. Example: (0,0),(60,0),(60,100) with p1
                // (150,120) becomes (0,0),(130,0),(130,120),(150,120).
                if (pfCurrent.X == currentPre.X)
                {
                    double x = p1.X;

                    if (cs.Count > 2)
                    {
                        if (x > cs[cs.Count - 3].X) x -= 20;
                        else x += 20;
                    }

                    pfCurrent = new Point(x, p1.Y);
                    currentPre = new Point(x, currentPre.Y);

                    cs[cs.Count - 1] = pfCurrent;
                    cs[cs.Count - 2] = currentPre;
                }
                else
                {
                    pfCurrent = new Point(pfCurrent.X, p1.Y);
                    cs[cs.Count - 1] = pfCurrent;
                }
            }
            else
            {
                // The target segment is mostly horizontal: a vertical last leg only needs its end
                // moved to p1.X, while a horizontal one is moved to p1.Y shifted 20 toward the
                // third-to-last point, giving a vertical stub.
                if (pfCurrent.X == currentPre.X)
                {
                    pfCurrent = new Point(p1.X, pfCurrent.Y);
                    cs[cs.Count - 1] = pfCurrent;
                }
                else
                {
                    double y = p1.Y;

                    if (cs.Count > 2)
                    {
                        if (y > cs[cs.Count - 3].Y) y -= 20;
                        else y += 20;
                    }

                    pfCurrent = new Point(p1.X, y);
                    currentPre = new Point(currentPre.X, y);

                    cs[cs.Count - 1] = pfCurrent;
                    cs[cs.Count - 2] = currentPre;
                }
            }

            cs.Add(p1);

            return cs.ToArray();
        }

        /// <summary>
        /// 当src是ILine，且中间点集合存在，且trg是IShape或者IElement
        /// </summary>
        /// <param name="srcElem"></param>
        /// <param name="middlePs"></param>
        /// <param name="trgElem"></param>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        private Point[] GetPointWhenSrcOrTrgIsLine(IElement srcElem, Point[] middlePs, IElement trgElem, Point scenePt)
        {
            // The same dispatch as the no-key-point overload, with the key points passed through;
            // the casts rely on the same guarantee that one end is a line.
            if (srcElem is ILine s1)
            {
                if (trgElem is ILine t1)
                {
                    return GetPointWhenSrcAndTrgIsLine(s1, middlePs, t1, scenePt);
                }
                else
                {
                    return GetPointWhenSrcIsLine(s1, middlePs, (IShape)trgElem, scenePt);
                }
            }
            else
            {
                return GetPointWhenTrgIsLine((IShape)srcElem, middlePs, (ILine)trgElem, scenePt);
            }
        }

        /// <summary>
        /// The source-line route to the first key point, minus its last point, is followed by all
        /// key points; the tail then joins the last fixed leg to the foot on the target line. When
        /// the last leg already runs along the needed approach axis, two bends 20 units short of
        /// the foot's X or Y, on lastP's side, create a perpendicular stub. Otherwise one bend
        /// joins them directly.
        /// </summary>
        private Point[] GetPointWhenSrcAndTrgIsLine(ILine src, Point[] middlePs, ILine trg, Point scenePt)
        {
            List<Point> result = new List<Point>();

            #region 处理SrcLine 连接目标图形
            Point[] pointTemp = GetPointWhenSrcIsLine(src, middlePs[0]);

            result.AddRange(pointTemp);
            result.RemoveAt(result.Count - 1);
            result.AddRange(middlePs);

            Point lastP = result[result.Count - 1];
            Point lastPre = result[result.Count - 2];

            #endregion

            #region 处理TrgLine 连接IShape

            int borderNo;


            Point[] ps = trg.GetScenePos();
            Point newP;

            GeoToolkit.GetVerticalCrossPoint(scenePt, ps, out borderNo, out newP);

            Point pfCurrent1 = ps[borderNo];
            Point pfCurrent2 = ps[borderNo + 1];

            if (Math.Abs(pfCurrent1.X - pfCurrent2.X) < Math.Abs(pfCurrent1.Y - pfCurrent2.Y))
            {
                if (lastP.X == lastPre.X)
                {
                    double newPfX = newP.X;

                    // Example: lastP (0,0) on a vertical leg, foot (100,50): newPfX becomes 80,
                    // giving (80,0),(80,50), then the foot (100,50).
                    if (newPfX > lastP.X) newPfX -= 20;
                    else newPfX += 20;

                    Point pf1 = new Point(newPfX, lastP.Y);
                    Point pf2 = new Point(newPfX, newP.Y);

                    result.Add(pf1);
                    result.Add(pf2);
                }
                else
                {
                    Point pf = new Point(lastP.X, newP.Y);
                    result.Add(pf);
                }
            }
            else
            {
                if (lastP.X == lastPre.X)
                {
                    Point pf = new Point(newP.X, lastP.Y);
                    result.Add(pf);
                }
                else
                {
                    double pfY = newP.Y;

                    if (pfY > lastP.Y) pfY -= 20;
                    else pfY += 20;


                    Point pf1 = new Point(lastP.X, pfY);
                    Point pf2 = new Point(newP.X, pfY);

                    result.Add(pf1);
                    result.Add(pf2);
                }
            }

            result.Add(newP);

            #endregion

            return result.ToArray();
        }

        private Point[] GetPointWhenSrcIsLine(ILine src, Point[] middlePs, IShape trg, Point scenePt)
        {
            // Builds on m_line's current scene points rather than routing again from the source
            // line, and needs at least two of them. One or two bends then reach the scene point
            // revised into the target shape: borders 0 and 2 are approached vertically, and
            // borders 1 and 3 horizontally.
            Point[] lps = m_line.GetScenePos();

            List<Point> result = new List<Point>(lps);

            Point lastP = lps[lps.Length - 1];
            Point lastPre = lps[lps.Length - 2];

            Point revisePoint = trg.EndPointPostionInfer.RectangularInfer.GetRevisePointWhenLogMosPtInShape(scenePt);

            int borderNo = trg.GetBorderNo(scenePt);

            #region 处理TrgLine 连接IShape
            //横、纵
            if (borderNo == 0 || borderNo == 2)
            {
                if (lastP.Y == lastPre.Y)
                {
                    double pfY = revisePoint.Y;
                    // The offset here moves toward lastP, the same direction as the other
                    // branches.
                    if (pfY > lastP.Y) pfY -= 20;
                    else
                        pfY += 20;

                    Point pf1 = new Point(lastP.X, pfY);
                    Point pf2 = new Point(revisePoint.X, pfY);

                    result.Add(pf1);
                    result.Add(pf2);
                }
                else
                {
                    Point pf = new Point(revisePoint.X, lastP.Y);

                    result.Add(pf);
                }
            }
            else
            {
                if (lastP.Y == lastPre.Y)
                {
                    Point pf = new Point(lastP.X, revisePoint.Y);
                    result.Add(pf);
                }
                else
                {
                    // A vertical last leg facing a side border gets two bends at an X 20 short of
                    // the revised point on lastP's side, so the final leg meets the border
                    // horizontally.
                    double pfX = revisePoint.X;

                    if (pfX > lastP.X) pfX -= 20;
                    else pfX += 20;

                    Point pf1 = new Point(pfX, lastP.Y);
                    Point pf2 = new Point(pfX, revisePoint.Y);

                    result.Add(pf1);
                    result.Add(pf2);
                }
            }

            result.Add(revisePoint);
            #endregion

            return result.ToArray();
        }

        private Point[] GetPointWhenTrgIsLine(IShape src, Point[] middlePs, ILine trg, Point scenePt)
        {
            // Routes from the shape through the key points to the scene point, then bends the end
            // onto the foot newPf projected on the target line. In the branches that shift by 20
            // relative to cs[Count-3], the route needs at least three points.
            Point[] ps1 = GetPointsWhenNoTrgMidPointsIsNoNull(src, middlePs, scenePt, false);

            List<Point> cs = new List<Point>(ps1);
            Point pfCurrent = cs[cs.Count - 1];
            Point currentPre = cs[cs.Count - 2];

            int borderNo;

            Point[] ps = trg.GetScenePos();
            Point newPf;

            GeoToolkit.GetVerticalCrossPoint(scenePt, ps, out borderNo, out newPf);

            Point pfCurrent1 = ps[borderNo];
            Point pfCurrent2 = ps[borderNo + 1];


            if (Math.Abs(pfCurrent1.X - pfCurrent2.X) < Math.Abs(pfCurrent1.Y - pfCurrent2.Y))
            {
                // Mostly vertical target with a horizontal last leg: the scene point is dropped
                // and the previous bend is moved to the foot's Y, so the route meets the line
                // horizontally at newPf.
                if (pfCurrent.Y == currentPre.Y)
                {
                    cs.RemoveAt(cs.Count - 1);

                    cs[cs.Count - 1] = new Point(cs[cs.Count - 1].X, newPf.Y);
                }
                else
                {
                    // Last leg vertical: both of its points move to the foot's X shifted 20 toward
                    // the third-to-last point, leaving a 20-unit horizontal stub onto the target
                    // line.
                    double x = newPf.X;

                    if (x > cs[cs.Count - 3].X) x -= 20;
                    else x += 20;

                    pfCurrent = new Point(x, newPf.Y);
                    currentPre = new Point(x, currentPre.Y);

                    cs[cs.Count - 1] = pfCurrent;
                    cs[cs.Count - 2] = currentPre;
                }

            }
            else
            {
                if (pfCurrent.Y == currentPre.Y)
                {
                    double y = newPf.Y;

                    if (y > cs[cs.Count - 3].Y) y -= 20;
                    else y += 20;

                    pfCurrent = new Point(newPf.X, y);
                    currentPre = new Point(currentPre.X, y);

                    cs[cs.Count - 1] = pfCurrent;
                    cs[cs.Count - 2] = currentPre;
                }
                else
                {
                    // Mostly horizontal target with a vertical last leg: the scene point is
                    // dropped and the previous bend takes the foot's X, so the route drops
                    // straight onto newPf.
                    cs.RemoveAt(cs.Count - 1);
                    currentPre = new Point(newPf.X, currentPre.Y);
                    cs[cs.Count - 1] = currentPre;
                }
            }

            cs.Add(newPf);

            return cs.ToArray();
        }

        #endregion

        /// <summary>
        /// 当Source与Target都为空时，获取绘图线的点集合
        /// </summary>
        /// <param name="scenePt"></param>
        /// <param name="isEnd"></param>
        /// <returns></returns>
        private Point[] GetNullConnPoints(Point scenePt, bool isEnd)
        {
            // Free-ended line (no source, no target). With no key points it is a simple L from the
            // start point. Otherwise the key points are kept and one bend plus the scene point are
            // appended.
            Point[] middlePs = m_line.GetKeyPoints();

            if (middlePs.Length == 0)
            {
                return GetNullConnPointWhenNoPoint(scenePt);
            }
            else
            {
                Point[] ps = m_line.GetScenePos();

                List<Point> container = new List<Point>(ps.Length + 2);

                // When not ending, all current scene points are kept and a right-angle bend from
                // the last scene segment leads to the scene point.
                if (!isEnd)
                {
                    Point lastP = ps[ps.Length - 2];
                    Point lps = ps[ps.Length - 1];

                    Point point = GetKeyPoint(lastP, lps, scenePt);

                    container.AddRange(ps);

                    container.Add(point);
                    container.Add(scenePt);
                }
                else
                {
                    // When ending, the route is rebuilt from the first scene point and the key
                    // points. The bend is taken from the segment before the last scene point (when
                    // there are more than two), because the last scene point is being replaced by
                    // scenePt.
                    container.Add(ps[0]);
                    container.AddRange(middlePs);


                    Point lastP = ps[ps.Length - 2];
                    Point lps = ps[ps.Length - 1];

                    if (ps.Length > 2)
                    {
                        lastP = ps[ps.Length - 3];
                        lps = ps[ps.Length - 2];
                    }

                    Point point = GetKeyPoint(lastP, lps, scenePt);

                    container.Add(point);
                    container.Add(scenePt);

                }




                return container.ToArray();
            }
        }

        /// <summary>
        /// 绘图线的start和stop都为空，且没有中间点时，由起点和当前点构造绘图点
        /// </summary>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        public Point[] GetNullConnPointWhenNoPoint(Point scenePt)
        {
            // Builds an L from the Start end point's temporary point along the larger offset
            // first. Example: start (0,0), scene point (30,100): |30| < |100|, so the bend is
            // (0,100) and the route is (0,0),(0,100),(30,100). When the bend equals the scene
            // point (for example a scene point of (0,100)), only two points are returned.
            Point startPt = m_line.Start.GetTempPoint();

            Point ret;

            if (Math.Abs(scenePt.X - startPt.X) < Math.Abs(scenePt.Y - startPt.Y)) ret = new Point(startPt.X, scenePt.Y);
            else ret = new Point(scenePt.X, startPt.Y);

            if (ret == scenePt) return new Point[] { startPt, scenePt };
            return new Point[] { startPt, ret, scenePt };
        }

        private Point[] GetNullConnLineWhenHavePoint(Point scenePt)
        {
            // Returns an empty array for any input.
            return Array.Empty<Point>();
        }

        #region 当Source为空，Trg存在


        private Point[] GetPointWhenSrcIsNullAndTrgIsNotNull(IElement trgElem, Point scenePt)
        {
            // Shape and line targets get their own routing; any other element type gives an empty
            // route.
            if (trgElem is IShape trgShape)
            {
                return GetPointWhenSrcIsNullAndTrgIsNotNull(trgShape, scenePt);
            }
            else
            {
                if (trgElem is ILine trgLine)
                {
                    return GetPointWhenSrcIsNullAndTrgIsNotNull(trgLine, scenePt);
                }
                else
                {
                    return Array.Empty<Point>();
                }
            }
        }


        private Point[] GetPointWhenSrcIsNullAndTrgIsNotNull(IShape trgShape, Point scenePt)
        {
            // Without key points the route starts at the Start temp point; with them it starts at
            // the last key point and is prefixed by the start and all key points.
            Point[] ps = m_line.GetKeyPoints();

            if (ps.Length == 0)
            {
                return GetPointWhenSrcIsNullAndTrgIsNotNullNotMidPoints(trgShape, scenePt);
            }
            else
            {
                return GetPointWhenSrcIsNullAndTrgIsNotNullHaveMidPoints(trgShape, ps, scenePt);
            }
        }

        private Point[] GetPointWhenSrcIsNullAndTrgIsNotNullNotMidPoints(IShape trgShape, Point scenePt)
        {
            Point startPt = m_line.Start.GetTempPoint();

            return GetPointWhenSrcIsNullAndTrgIsNotNullNotMidPoints(trgShape, startPt, scenePt);


        }

        /// <summary>
        /// Routes from startPt to the target shape. If startPt lies within the X span of corners 0
        /// and 1, a straight vertical leg drops to corner 0's Y when the start reports border 0,
        /// otherwise to corner 2's Y. If it lies within the Y span of corners 0 and 3, a horizontal
        /// leg runs to corner 0's X for border 3, otherwise to corner 1's X. Outside both spans, a
        /// two-bend route enters through the border under the scene point.
        /// </summary>
        private Point[] GetPointWhenSrcIsNullAndTrgIsNotNullNotMidPoints(IShape trgShape, Point startPt, Point scenePt)
        {
            //鼠标位置
            int borderNo = trgShape.GetBorderNo(scenePt);
            //起始点位置
            int index = trgShape.GetBorderNo(startPt);

            Point[] ps = trgShape.GetScenePos();

            //minX<x<maxX
            //y需要纠正
            if (startPt.X >= ps[0].X && startPt.X <= ps[1].X)
            {
                // Example: corners (100,100),(200,100),(200,160),(100,160), start (150,20)
                // reporting border 0: (150,20),(150,100).
                return new Point[] { startPt, new Point(startPt.X, index == 0 ? ps[0].Y : ps[2].Y) };
            }
            //minY<y<maxY
            //x需要纠正
            else if (startPt.Y >= ps[0].Y && startPt.Y <= ps[3].Y)
            {
                return new Point[] { startPt, new Point(index == 3 ? ps[0].X : ps[1].X, startPt.Y) };
            }
            //否则四个方向都可以画
            else
            {
                if (startPt.X < ps[0].X)
                {
                    // With the start to the left of the shape and the scene point on border 3, the
                    // route runs vertically to the scene Y and then horizontally onto the left
                    // edge; otherwise it runs horizontally to the scene X and then vertically onto
                    // the top or bottom edge, depending on whether the start is above corner 0.
                    if (borderNo == 3)
                    {
                        return new Point[] { startPt, new Point(startPt.X, scenePt.Y), new Point(ps[0].X, scenePt.Y) };
                    }

                    return new Point[] { startPt, new Point(scenePt.X, startPt.Y), new Point(scenePt.X, startPt.Y < ps[0].Y ? ps[0].Y : ps[3].Y) };
                }
                else if (startPt.X > ps[1].X)
                {
                    if (borderNo == 1)
                    {
                        return new Point[] { startPt, new Point(startPt.X, scenePt.Y), new Point(ps[1].X, scenePt.Y) };
                    }

                    return new Point[] { startPt, new Point(scenePt.X, startPt.Y), new Point(scenePt.X, startPt.Y < ps[0].Y ? ps[0].Y : ps[3].Y) };
                }
            }


            return Array.Empty<Point>();
        }

        private Point[] GetPointWhenSrcIsNullAndTrgIsNotNullHaveMidPoints(IShape trgShape, Point[] midPs, Point scenePt)
        {
            // The last key point serves as the start of the final approach. The first point of
            // that approach is skipped when appending, because it is the last key point already
            // added. The collinear cleanup runs here because the top-level cleanup applies only
            // when a source exists.
            Point last = midPs[midPs.Length - 1];

            Point[] pfs = GetPointWhenSrcIsNullAndTrgIsNotNullNotMidPoints(trgShape, last, scenePt);

            Point startPt = m_line.Start.GetTempPoint();

            List<Point> ps = new List<Point>();

            ps.Add(startPt);

            ps.AddRange(midPs);

            for (int i = 1; i < pfs.Length; i++) ps.Add(pfs[i]);

            Point[] cs = GetXOrYDistinctPointF(ps.ToArray(), true);

            cs = GetXOrYDistinctPointF(cs, false);

            return cs;
        }

        private Point[] GetPointWhenSrcIsNullAndTrgIsNotNull(ILine trgLine, Point scenePt)
        {
            Point[] ps = m_line.GetKeyPoints();

            if (ps.Length == 0)
            {
                return GetPointWhenSrcIsNullAndTrgIsNotNullNoMidPs(trgLine, scenePt);
            }
            else
            {
                return GetPointWhenSrcIsNullAndTrgIsNotNullHaveMidPs(trgLine, ps, scenePt);
            }
        }

        private Point[] GetPointWhenSrcIsNullAndTrgIsNotNullNoMidPs(ILine trgLine, Point scenePt)
        {
            Point startPt = m_line.Start.GetTempPoint();

            return GetPointWhenSrcIsNullAndTrgIsNotNullNoMidPs(trgLine, startPt, scenePt);
        }

        private Point[] GetPointWhenSrcIsNullAndTrgIsNotNullNoMidPs(ILine trgLine, Point startPt, Point scenePt)
        {
            // Uses the target-line segment under the scene point: ps[borderNo] to ps[borderNo+1].
            Point[] ps = trgLine.GetScenePos();
            int borderNo = trgLine.GetBorderNo(scenePt);

            //线段数目较少
            Point p1 = ps[borderNo];
            Point p2 = ps[borderNo + 1];

            // The angle is treated as radians: π is added to negative values and the result
            // converted to degrees (stored via Convert.ToSingle), folding every direction into
            // 0..180. Example: -π/6 becomes 5π/6, that is 150°, which counts as mostly horizontal.
            double angle = GeoToolkit.Angle(p1, p2);

            if (angle < 0) angle = Convert.ToSingle(angle + Math.PI);
            angle = Convert.ToSingle(1.0 * angle / Math.PI * 180);


            // A mostly horizontal segment (0–45° or 135–180°) gets a horizontal-then-vertical
            // route; any other gets vertical-then-horizontal. Both end at the scene point.
            if ((angle >= 0 && angle <= 45) || (angle >= 135 && angle <= 180))
            {
                return new Point[] { startPt, new Point(scenePt.X, startPt.Y), scenePt };
            }

            return new Point[] { startPt, new Point(startPt.X, scenePt.Y), scenePt };
        }

        private Point[] GetPointWhenSrcIsNullAndTrgIsNotNullHaveMidPs(ILine trgLine, Point[] midPs, Point scenePt)
        {
            // Same composition as the shape case: start temp point, key points, then the approach
            // from the last key point without its first point, followed by the collinear cleanup.
            Point last = midPs[midPs.Length - 1];

            Point[] pfs = GetPointWhenSrcIsNullAndTrgIsNotNullNoMidPs(trgLine, last, scenePt);

            Point startPt = m_line.Start.GetTempPoint();

            List<Point> ps = new List<Point>();

            ps.Add(startPt);

            ps.AddRange(midPs);

            for (int i = 1; i < pfs.Length; i++) ps.Add(pfs[i]);

            Point[] cs = GetXOrYDistinctPointF(ps.ToArray(), true);

            cs = GetXOrYDistinctPointF(cs, false);

            return cs;
        }
        #endregion

        /// <summary>
        /// Pairs a rectangular line with its scene points, oriented so that Points[0] lies on the
        /// source shape; sorting and slot finding read Points[0] and the direction of the second
        /// segment. Equality is by reference, which IndexOf depends on.
        /// </summary>
        public class SortLinePoint
        {
            public ILine Line { get; }

            public Point[] Points { get; }

            public SortLinePoint(ILine line, Point[] points)
            {
                this.Line = line;
                Points = points;
            }
        }

        /// <summary>
        /// Orders entries by the X of their first point; a null on either side compares as equal
        /// instead of throwing.
        /// </summary>
        public class SortLinePointComparerX : Comparer<SortLinePoint>
        {
            public override int Compare(SortLinePoint x, SortLinePoint y)
            {
                if (x == null || y == null) return 0;
                return x.Points[0].X.CompareTo(y.Points[0].X);
            }
        }

        /// <summary>
        /// Orders entries by the Y of their first point, with the same null handling as the X
        /// comparer.
        /// </summary>
        public class SortLinePointComparerY : Comparer<SortLinePoint>
        {
            public override int Compare(SortLinePoint x, SortLinePoint y)
            {
                if (x == null || y == null) return 0;
                return x.Points[0].Y.CompareTo(y.Points[0].Y);
            }
        }
    }
}
