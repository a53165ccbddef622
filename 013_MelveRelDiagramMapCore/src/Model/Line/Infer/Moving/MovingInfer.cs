/*
 * Recomputes the routes of orthogonal connector lines after a shape's position or outline has
 * changed, given each line's points from before the change and the shape's old outline. PointInfer
 * first corrects port border numbers, then groups the line records by the shape at their far end
 * and picks a strategy for each group. Lines cutting through the shape are trimmed, lines whose
 * relative placement is unchanged keep their bends, and the rest are routed again. Routing tries a
 * fixed cascade, from straight rays through elbows to detours around outer, parallel and opposite
 * lines supplied by each shape's CrossInfer, and stops at the first strategy that places every
 * line. Results go through SetEndPointInfo, which writes an end point's border and distance, and
 * SetLineBorderPoints, which cleans and stores the bends; borders are 0 top, 1 right, 2 bottom, 3
 * left, as GetRayLine shows, and (n + 2) % 4 is the opposite side.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line.LineOper;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using IPort = MelveRel.DiagramMap.Core.Interface.IPort;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Moving;

/// <summary>
/// Holds no state besides the diagram. In the no-cross cascade each helper removes the records it
/// places from the list it is given and reports true once that list is empty, so later steps only
/// see lines still unplaced.
/// </summary>
public class MovingInfer
{
    /// <summary>
    /// Receives every change made here, through UpdateValue for end point properties and
    /// UpdateBorderPoints for bend lists, and supplies GridSize for spacing steps.
    /// </summary>
    private Diagram m_dgm;

    public MovingInfer(Diagram dgm)
    {
        this.m_dgm = dgm;
    }

    /// <summary>
    /// oldPs is currShape's scene outline before the change, and each record in lineParams carries
    /// one attached line with its points from before the change. Border numbers are corrected
    /// first, so the ray and sort steps that follow read the updated sides. currShapeMove gates
    /// that first step and the port-side check in the per-shape pass.
    /// </summary>
    public void PointInfer(IShape currShape, Point[] oldPs, List<ElementCoordsRec> lineParams, bool currShapeMove)
    {
        SpecialProcessWhenIsPortOrConnIsPort(currShape, lineParams, currShapeMove);

        // Besides returning the distinct far shapes, this call already re-anchors lines whose far
        // end is another line and trims lines whose far end is empty; neither kind is in the
        // returned list, so the loop below never routes them.
        var list = GetLineConnOtherShape(currShape, lineParams);
        foreach (var otherShape in list)
        {
            // Selects the records joining currShape and this shape in either direction, so several
            // lines between the same pair are routed together and can share one edge.
            var res = lineParams
                .Where(s => (s.Line.GetSourceElement() == currShape && s.Line.GetTargetElement() == otherShape) || (s.Line.GetSourceElement() == otherShape && s.Line.GetTargetElement() == currShape))
                .ToList();
            PointInfer(currShape, oldPs, otherShape, res, currShapeMove);
        }


        // After routing, every line attached to a circle, ellipse, diamond or image-styled
        // currShape has its end on currShape passed to RevisePoint; this walks all lines from
        // GetLines, not only those in lineParams.
        if (currShape is Circle || currShape is Ellipse || currShape is Diamond
            || currShape.Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImage
            || currShape.Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImageAndText)
        {
            foreach (var line in ((IElement)currShape).GetLines())
            {
                var ep = line.GetSourceElement() == currShape ? line.Start : line.End;
                if (ep != null) line.RevisePoint(ep);
            }
        }
    }


    /// <summary>
    /// Returns at once unless currShapeMove is set. For a port, each end point whose BorderNo
    /// differs from the port's is moved to the port's side. For any other shape, the end of a line
    /// resting on a port takes that port's side, but only when the port's parent outline does not
    /// contain currShape.
    /// </summary>
    private void SpecialProcessWhenIsPortOrConnIsPort(IShape currShape, List<ElementCoordsRec> lineParams, bool currShapeMove)
    {
        if (!currShapeMove) return;
        if (currShape is Port port)
        {
            var borderNo = port.BorderNo;
            // Opposite side, e.g. border 1 gives (1 + 2) % 4 = 3 and border 3 gives 1.
            var anotherBorder = (port.BorderNo + 2) % 4;
            if (port.PortAttachType == PortAttachType.Inner)
            {
                
                // For an inner port every end point simply follows the port's own border.
                foreach (var ep in port.EndPoints)
                {
                    if (ep.BorderNo != borderNo)
                    {
                       
                        m_dgm.UpdateValue(ep.Line, ep, nameof(ep.BorderNo), borderNo, false);
                    }
                }
            }
            else
            {
                foreach (var ep in port.EndPoints)
                {
                    if (ep.BorderNo != borderNo)
                    {
     
                        // Only ports attached to the canvas switch their line ends to the opposite
                        // side; other outer ports keep the port's border.
                        if (port.AttachID=="Canvas") borderNo = anotherBorder;
                        m_dgm.UpdateValue(ep.Line, ep, nameof(ep.BorderNo), borderNo, false);
                    }
                }
            }
        }
        else
        {
            foreach (var line in ((IElement)currShape).GetLines())
            {
                // Which end rests on the far element decides whether End or Start is adjusted; the
                // end on currShape itself is not touched here.
                if (line.GetSourceElement() == currShape)
                {
                    if (line.GetTargetElement() is Port trgPort)
                    {
                        // Lines where currShape lies inside the port's parent are left unchanged.
                        if (!((IShape)trgPort.Parent).GetSceneRectangle().Contains(currShape.GetSceneRectangle()))
                        {
                            var borderNo = trgPort.BorderNo;
                            if (line.End.BorderNo != borderNo)
                            {
                                m_dgm.UpdateValue(line, line.End, nameof(line.End.BorderNo), borderNo, false);
                            }
                        }
                    }
                }
                else
                {
                    if (line.GetSourceElement() is Port srcPort)
                    {
                        if (!((IShape)srcPort.Parent).GetSceneRectangle().Contains(currShape.GetSceneRectangle()))
                        {
                            var borderNo = srcPort.BorderNo;
                            if (line.Start.BorderNo != borderNo)
                            {
                                m_dgm.UpdateValue(line, line.Start, nameof(line.Start.BorderNo), borderNo, false);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns each distinct shape found at a far end, in first-seen order. A far end that is a
    /// line is re-anchored on the spot, and a null far end is trimmed at currShape's outline;
    /// neither is added to the result.
    /// </summary>
    private List<IShape> GetLineConnOtherShape(IShape currShape, List<ElementCoordsRec> lineParams)
    {
        var trgShapes = new List<IShape>();
        var lines = lineParams.Select(s => s.Line).ToArray();
        for (int i = 0; i < lines.Length; i++)
        {
            var line = lines[i];
            IElement element = line.GetSourceElement() == currShape ? line.GetTargetElement() : line.GetSourceElement();
            if (element is IShape iShape)
            {
                if (!trgShapes.Contains(iShape)) trgShapes.Add(iShape);
            }
            else if (element is Interface.ILine)
            {
                // The end on currShape is Start when currShape is the source, else End; a missing
                // end point skips the line.
                IEndPoint ep = line.GetSourceElement() == currShape ? line.Start : line.End;
                if (ep == null)
                {
                    continue;
                }
                else
                {
                    // RevisePoint runs first so GetScenePos reflects currShape's new place. If the
                    // segment touching currShape still crosses its outline, shrunk by one unit per
                    // side, the end point is re-anchored at that segment's other point, measured
                    // on currShape's border.
                    line.RevisePoint(ep);
                    var ps = line.GetScenePos();
                    var rect = currShape.GetSceneRectangle();
                    rect = rect.Inflate(-1);
                    var points = GeoToolkit.GetPoints(rect);
                    // IsInput selects the first segment (points 0 and 1); otherwise the last
                    // segment (the last two points) is tested.
                    if (ep.IsInput)
                    {
                        if (GeoToolkit.GetCrossPoint(points, ps[0], ps[1]) != ExtendClass.EmptyPoint)
                        {
                            SetEndPointInfo(currShape, ep, ps[1]);
                        }
                    }
                    else
                    {
                        if (GeoToolkit.GetCrossPoint(points, ps[^1], ps[^2]) != ExtendClass.EmptyPoint)
                        {
                            SetEndPointInfo(currShape, ep, ps[^2]);
                        }
                    }
                }
            }
            else if (element == null)
            {
                // A dangling line: its record supplies the old points needed to cut it at
                // currShape's outline.
                var rec = lineParams.FirstOrDefault(s => s.Line == line);
                if (rec != null)
                    DoProcessLineWhenSrcOrTrgIsNULL(currShape, rec);
            }
        }

        return trgShapes;
    }

    /// <summary>
    /// Chooses which polyline to cut: when currShape's new outline crosses the old points, those
    /// are cut; otherwise the end on currShape is revised and the line's fresh points are cut.
    /// IsSrcConn decides whether the tail after the crossing or the head before it is kept.
    /// </summary>
    private void DoProcessLineWhenSrcOrTrgIsNULL(IShape currShape, ElementCoordsRec rec)
    {
        var ps = currShape.GetScenePos();
        if (GeoToolkit.ExistCrossPoint(ps, rec.OldPs))
        {
            var oldPs = rec.OldPs;
            if (rec.IsSrcConn)
            {
                DoProcessLineWhenCurrShapeIsSrc(currShape, rec, oldPs);
            }
            else
            {
                DoProcessLineWhenCurrShapeIsTrg(currShape, rec, oldPs);
            }
        }
        else
        {
            var ep = rec.IsSrcConn ? rec.Line.Start : rec.Line.End;
            if (ep != null) rec.Line.RevisePoint(ep);
            var newPs = rec.Line.GetScenePos();
            if (rec.IsSrcConn)
            {
                DoProcessLineWhenCurrShapeIsSrc(currShape, rec, newPs);
            }
            else
            {
                DoProcessLineWhenCurrShapeIsTrg(currShape, rec, newPs);
            }
        }
    }

    /// <summary>
    /// Cuts a line that starts at currShape. Every segment is scanned and the last one meeting the
    /// outline wins; with two hits on one segment, the one nearer that segment's first point is
    /// taken. Example: outline x 20..60, y 40..60 and ps [(0,0),(0,50),(80,50)]: segment 1 hits at
    /// (20,50) and (60,50), (20,50) is nearer (0,50), giving [(20,50),(80,50)] and no stored bends.
    /// </summary>
    private void DoProcessLineWhenCurrShapeIsSrc(IShape currShape, ElementCoordsRec rec, Point[] ps)
    {
        var index = 0;
        var crossPoint = ExtendClass.EmptyPoint;
        for (int j = 0; j < rec.OldPs.Length - 1; j++)
        {
            var p1 = ps[j];
            var p2 = ps[j + 1];
            var pts = GeoToolkit.GetCrossPoints(currShape.GetScenePos(), p1, p2);
            if (pts.Length != 0)
            {
                index = j;
                if (pts.Length == 1)
                {
                    crossPoint = pts[0];
                }
                else if (pts.Length == 2)
                {
                    crossPoint = GeoToolkit.GetDistance(p1, pts[0]) < GeoToolkit.GetDistance(p1, pts[1])
                        ? pts[0]
                        : pts[1];
                }
            }
        }

        var points = new List<Point>();
        points.Add(crossPoint);
        for (int j = index + 1; j < ps.Length; j++)
        {
            points.Add(ps[j]);
        }

        // IsSrcConn picks both the end point and which end of the result anchors it;
        // SetLineBorderPoints then keeps only the bends between the two ends.
        var ep = rec.IsSrcConn ? rec.Line.Start : rec.Line.End;
        if (ep != null)
        {
            SetEndPointInfo(currShape, ep, rec.IsSrcConn ? points[0] : points[^1]);
            SetLineBorderPoints(rec.Line, points.ToArray());
        }
    }

    /// <summary>
    /// Cuts a line that ends at currShape: stops at the first segment meeting the outline, takes
    /// the hit nearer that segment's first point, and keeps the points up to the segment start plus
    /// the hit. Example: outline x 40..80, y 40..80 and ps [(0,0),(60,0),(60,100)]: segment 1 hits
    /// at (60,40) and (60,80), giving [(0,0),(60,0),(60,40)].
    /// </summary>
    private void DoProcessLineWhenCurrShapeIsTrg(IShape currShape, ElementCoordsRec rec, Point[] ps)
    {
        var index = 0;
        var crossPoint = ExtendClass.EmptyPoint;
        for (int j = 0; j < rec.OldPs.Length - 1; j++)
        {
            var p1 = ps[j];
            var p2 = ps[j + 1];
            var pts = GeoToolkit.GetCrossPoints(currShape.GetScenePos(), p1, p2);
            if (pts.Length != 0)
            {
                index = j;
                if (pts.Length == 1)
                {
                    crossPoint = pts[0];
                }
                else if (pts.Length == 2)
                {
                    crossPoint = GeoToolkit.GetDistance(p1, pts[0]) < GeoToolkit.GetDistance(p1, pts[1])
                        ? pts[0]
                        : pts[1];
                }

                break;
            }
            else if (crossPoint != ExtendClass.EmptyPoint)
            {
                break;
            }
        }

        var points = new List<Point>();
        for (int j = 0; j <= index; j++)
        {
            points.Add(ps[j]);
        }

        points.Add(crossPoint);
        var ep = rec.IsSrcConn ? rec.Line.Start : rec.Line.End;
        if (ep != null)
        {
            SetEndPointInfo(currShape, ep, rec.IsSrcConn ? points[0] : points[^1]);
            SetLineBorderPoints(rec.Line, points.ToArray());
        }
    }

    /// <summary>
    /// Routes the records between currShape and one other shape. Text elements on either side use
    /// their own reset path. Otherwise lines whose old points cut through currShape are trimmed
    /// when currShape allows crossing, and the rest either keep their bends when the relative
    /// placement is unchanged or are routed afresh.
    /// </summary>
    private void PointInfer(IShape currShape, Point[] oldPs, IShape otherShape, List<ElementCoordsRec> recs,
        bool currShapeMove)
    {
        if (currShape is ITextMeta || otherShape is ITextMeta)
        {
            ProcessTextMetaLine(currShape, oldPs, otherShape, recs);
        }
        else

        {
            #region 判断里面是否有连接线和自己交叉， 如果交叉，则根据交叉看具体处理

            var posList = new List<ElementCoordsRec>();
            if (currShape.CrossInfer.AllowCrossWithLine)
            {
                foreach (var rec in recs)
                {
                    var rect = currShape.GetSceneRectangle();
                    rect = rect.Inflate(-1); //避免出现边线细的时候因为误差而判断失败
                    // Ports never take the trimming path. For other shapes a record is trimmed
                    // when its old polyline crosses currShape's shrunk outline;
                    // GetLinePointsWhenCross cuts it there and re-anchors the end.
                    var res = !(currShape is IPort) && GeoToolkit.ExistCrossPoint(GeoToolkit.GetPoints(rect), rec.OldPs);
                    if (res)
                    {
                        var ps = GetLinePointsWhenCross(currShape, oldPs, rec.Line, rec.OldPs);
                        SetLineBorderPoints(rec.Line, ps);
                    }
                    else
                    {
                        posList.Add(rec);
                    }
                }
            }
            else posList.AddRange(recs);

            #endregion

            if (posList.Count > 0)
            {
                var currPs = currShape.GetScenePos();
                var trgPs = otherShape.GetScenePos();
                // Region of currShape around otherShape for the old and the new outline; equal
                // values mean currShape stayed in the same region, so the existing bends are
                // adjusted rather than replaced.
                var oldLatIndex = GetLatticeIndex(oldPs, trgPs);
                var curLatIndex = GetLatticeIndex(currPs, trgPs);
                var flag = true;
                // A moved port also needs its line to still leave from the port's own side; only
                // the first remaining record is checked, and the answer applies to all of them.
                if (currShape is Port port)
                {
                    if (currShapeMove)
                    {
                        flag = IsNotChangedPortBorderIndex(port, oldPs, posList[0]);
                    }
                }

                // Circle, ellipse and diamond targets always go through ReInferLine, even when the
                // region did not change.
                if (oldLatIndex == curLatIndex && flag && !IsSpecialElement(otherShape))
                {
                    foreach (var rec in posList)
                    {
                        PointInferWhenSameRegion(currShape, otherShape, rec);
                    }
                }
                else
                {
                    ReInferLine(currShape, otherShape, posList);
                }
            }
        }
    }


    /// <summary>
    /// Resets each non-empty line and rebuilds its bends from the infer of the line's
    /// RectangularOper, aimed at the line's old last point; the line must be a Line whose
    /// LineTypeOper is a RectangularOper, or the casts throw. Every returned point but the last is
    /// stored, one or two returned points store an empty list, and none leaves the line as
    /// ClearPoints left it. The store bypasses the cleanup in SetLineBorderPoints.
    /// </summary>
    private void ProcessTextMetaLine(IShape currShape, Point[] oldPs, IShape otherShape, List<ElementCoordsRec> recs)
    {
        foreach (var rec in recs)
        {
            var ps = rec.Line.GetScenePos();
            if (ps.Length == 0)
            {
                continue;
            }
            else
            {
                // The old last point is read before ClearPoints resets the line's points.
                var trgEndPoint = ps[^1];
                rec.Line.ClearPoints();
                // 在线还原成默认的点的位置之后去计算，
                // 当前线在otherShape方向上最近的点，再进一步在两个的方向上进一步计算
                var currLinPs = ((RectangularOper)((Line)rec.Line).LineTypeOper).Infer
                    .GetTrgElementTempCrossPoint(rec.Line.GetSourceElement(), rec.Line.GetTargetElement(),
                        trgEndPoint, false);
                if (currLinPs.IsNotEmpty())
                {
                    var borderPs = new List<Point>();
                    if (currLinPs.Length > 2)
                    {
                        for (int i = 0; i < currLinPs.Length - 1; i++)
                        {
                            borderPs.Add(currLinPs[i]);
                        }
                    }

                    m_dgm.UpdateBorderPoints(rec.Line, borderPs.ToArray());
                }
            }
        }
    }

    //此时只有存在端口与父图形框的连线才需判断，若存在，判断是否发生横纵变化，如果变化需重新计算

    private bool IsNotChangedPortBorderIndex(Port port, Point[] oldPs, ElementCoordsRec lineRec)
    {
        // The reference point is the one next to the port in the old polyline: the second or
        // second-to-last point when there are bends, else the far end. GetNearestIndexWithShape
        // gives the border of the port's old outline closest to it; equality with port.BorderNo
        // means the line still leaves from the same side.
        var pt = ExtendClass.EmptyPoint;
        var otherElementInLine = lineRec.IsSrcConn ? lineRec.Line.GetTargetElement() : lineRec.Line.GetSourceElement();
        if (lineRec.OldPs.Length > 2)
        {
            pt = lineRec.IsSrcConn ? lineRec.OldPs[1] : lineRec.OldPs[^2];
        }
        else
        {
            pt = lineRec.IsSrcConn ? lineRec.OldPs[^1] : lineRec.OldPs[0];
        }

        var borderNo = GeoToolkit.GetNearestIndexWithShape(oldPs, pt);
        var res = borderNo == port.BorderNo;
        return res;
    }

    /// <summary>
    /// Takes a full route, ends included, and stores only the bends between the ends. Example:
    /// [(0,0),(0,0),(0,50),(0,80),(40,80)] loses the leading duplicate, then (0,50), which lies on
    /// the vertical run between its neighbours, leaving [(0,0),(0,80),(40,80)]; the original ends
    /// are put back around (0,80), and [(0,80)] is what reaches UpdateBorderPoints.
    /// </summary>
    private void SetLineBorderPoints(ILine line, Point[] linePs)
    {
        #region 高频点附加处理

        //1.下面循环删除不必要的点
        var borderPs = new List<Point>(linePs);
        if (borderPs.Count > 2)
        {
            // Duplicates are removed only while more than two points remain, so a two-point route
            // never collapses to one point.
            if (borderPs[0] == borderPs[1]) borderPs.RemoveAt(0);

            if (borderPs.Count > 2 && borderPs[^1] == borderPs[^2]) borderPs.RemoveAt(borderPs.Count - 1);

            for (var i = 1; i < borderPs.Count - 1; i++)
            {
                var pt1 = borderPs[i - 1];
                var pt2 = borderPs[i];
                var pt3 = borderPs[i + 1];
                // A point sharing X with both neighbours, or Y with both, adds no turn; after
                // removing it, i steps back so the new triple at the same index is checked again.
                if ((pt1.X == pt2.X && pt2.X == pt3.X) || (pt1.Y == pt2.Y && pt2.Y == pt3.Y))
                {
                    borderPs.RemoveAt(i);
                    i--;
                }
            }
        }

        var borderPs1 = new List<Point>();
        for (int i = 1; i < borderPs.Count - 1; i++)
        {
            borderPs1.Add(borderPs[i]);
        }

        //2.重新添加连接点
        var linePoints = new List<Point>();
        // The ends come from linePs, not from the cleaned list, so a removed duplicate never
        // shifts the route's first or last point. Empty input leaves linePoints empty and stores
        // no bends.
        if (linePs.Length != 0)
        {
            linePoints.Add(linePs[0]);
            linePoints.AddRange(borderPs1);
            linePoints.Add(linePs[^1]);
        }

        //3.在选中的时候切断处理
        if (linePoints.Count > 3)
        {
            // Only routes with more than three points are passed to CutoffRectangularLineSegment.
            GeoToolkit.CutoffRectangularLineSegment(linePoints);
        }

        //4.角落处理
        if (linePoints.Count > 2)
        {
            // If the first segment is diagonal, the first bend moves to the first point's Y when
            // the next segment is vertical, or to its X when the next segment is horizontal.
            // Example: [(0,0),(10,5),(10,40),...] becomes [(0,0),(10,0),(10,40),...].
            if (linePoints[0].X != linePoints[1].X && linePoints[0].Y != linePoints[1].Y)
            {
                if (linePoints[1].X == linePoints[2].X)
                {
                    linePoints[1] = linePoints[1].WithY(linePoints[0].Y);
                }
                else if (linePoints[1].Y == linePoints[2].Y)
                {
                    linePoints[1] = linePoints[1].WithX(linePoints[0].X);
                }
            }

            // The same rule mirrored at the route's last segment.
            if (linePoints[^1].X != linePoints[^2].X && linePoints[^1].Y != linePoints[^2].Y)
            {
                if (linePoints[^2].X == linePoints[^3].X)
                {
                    linePoints[^2] = linePoints[^2].WithY(linePoints[^1].Y);
                }
                else if (linePoints[^2].Y == linePoints[^3].Y)
                {
                    linePoints[^2] = linePoints[^2].WithX(linePoints[^1].X);
                }
            }
        }

        #endregion

        // Both ends are dropped before storing, so a two-point route stores an empty array and is
        // drawn straight between its end points.
        if (linePoints.Count >= 2)
        {
            linePoints.RemoveAt(0);
            linePoints.RemoveAt(linePoints.Count - 1);
        }

        m_dgm.UpdateBorderPoints(line, linePoints.ToArray());
        line.ClearEndPointPosition(); //清除缓存, 边上文本框需要改变
    }

    #region  计算交叉下标

    /// <summary>
    /// Places currShape in one of eight regions around trg, reading point 0 as the top-left corner,
    /// point 1 as the top-right and points 2 and 3 as bottom corners, with Y growing downward: 0
    /// above-left, 3 left, 5 below-left, 2 above-right, 4 right, 7 below-right, 1 above, and 6 for
    /// everything else, overlap included. An empty trg gives 0. Example: curr x 0..10, y 0..10 and
    /// trg x 20..30, y 0..10 give 3.
    /// </summary>
    public static int GetLatticeIndex(Point[] currPs, Point[] trgPs)
    {
        if (trgPs.Length == 0) return 0;
        if (currPs[1].X <= trgPs[0].X)
        {
            if (currPs[2].Y <= trgPs[0].Y)
            {
                return 0;
            }

            if (currPs[0].Y >= trgPs[3].Y)
            {
                return 5;
            }

            return 3;
        }

        if (currPs[0].X >= trgPs[1].X)
        {
            if (currPs[3].Y <= trgPs[1].Y)
            {
                return 2;
            }

            if (currPs[0].Y >= trgPs[2].Y)
            {
                return 7;
            }

            return 4;
        }

        if (currPs[2].Y <= trgPs[0].Y)
        {
            return 1;
        }

        return 6;
    }

    #endregion

    #region 平均得到值

    /// <summary>
    /// Spreads a connection coordinate along one border of otherShape. When an end point on that
    /// border already crosses at value (X for borders 0 and 2, Y for 1 and 3), the per-border
    /// helper steps away from it; otherwise, or for a border outside 0 to 3, value returns
    /// unchanged.
    /// </summary>
    public static double GetValueWhenAvage(IShape otherShape, double value, int borderNo, int lattIndex)
    {
        var halfSize = otherShape.Diagram.GridSize / 2;
        var ep = otherShape.EndPoints.Where(s => s.BorderNo == borderNo).FirstOrDefault(s =>
        {
            var pt = s.GetCrossPoint();
            if (borderNo == 0 || borderNo == 2) return pt.X == value;
            return pt.Y == value;
        });
        if (ep != null)
        {
            switch (borderNo)
            {
                case 0:
                    return GetValueWhenAvage0(otherShape, value, lattIndex);
                case 1:
                    return GetValueWhenAvage1(otherShape, value, lattIndex);
                case 2:
                    return GetValueWhenAvage2(otherShape, value, lattIndex);
                case 3:
                    return GetValueWhenAvage3(otherShape, value, lattIndex);
            }
        }

        return value;
    }

    /// <summary>
    /// Steps along the top border in half-grid steps, toward smaller X when lattIndex is 0 and
    /// larger X otherwise, until a free position is found. Example: GridSize 20, value 50,
    /// lattIndex 0 tries 40; if an end point sits at 40 it tries 30, and a free 30 is returned. A
    /// result beyond the border's X range falls back to the original value.
    /// </summary>
    public static double GetValueWhenAvage0(IShape otherShape, double value, int lattIndex)
    {
        var halfSize = otherShape.Diagram.GridSize / 2;
        var oldValue = value;
        IEndPoint ep = null;
        var borderPs = otherShape.GetScenePos();
        if (lattIndex == 0)
        {
            value -= halfSize;
            while (value >= borderPs[0].X)
            {
                ep = otherShape.EndPoints.Where(s => s.BorderNo == 0).FirstOrDefault(s => s.GetCrossPoint().X == value);
                if (ep != null) value -= halfSize;
                else break;
            }
        }
        else
        {
            value += halfSize;
            while (value <= borderPs[1].X)
            {
                ep = otherShape.EndPoints.Where(s => s.BorderNo == 0).FirstOrDefault(s => s.GetCrossPoint().X == value);
                if (ep != null) value += halfSize;
                else break;
            }
        }

        if (value < borderPs[0].X || value > borderPs[1].X) value = oldValue;
        return value;
    }

    /// <summary>
    /// Right border: steps toward smaller Y only when lattIndex is 2, otherwise toward larger Y,
    /// within the Y range from outline point 0 to point 3.
    /// </summary>
    public static double GetValueWhenAvage1(IShape otherShape, double value, int lattIndex)
    {
        var halfSize = otherShape.Diagram.GridSize / 2;
        var oldValue = value;
        IEndPoint ep = null;
        var borderPs = otherShape.GetScenePos();
        if (lattIndex == 2)
        {
            value -= halfSize;
            while (value >= borderPs[0].Y)
            {
                ep = otherShape.EndPoints.Where(s => s.BorderNo == 1).FirstOrDefault(s => s.GetCrossPoint().Y == value);
                if (ep != null) value -= halfSize;
                else break;
            }
        }
        else
        {
            value += halfSize;
            while (value <= borderPs[3].Y)
            {
                ep = otherShape.EndPoints.Where(s => s.BorderNo == 1).FirstOrDefault(s => s.GetCrossPoint().Y == value);
                if (ep != null) value += halfSize;
                else break;
            }
        }

        if (value < borderPs[0].Y || value > borderPs[3].Y) value = oldValue;
        return value;
    }

    /// <summary>
    /// Bottom border: steps toward smaller X only when lattIndex is 5, otherwise toward larger X,
    /// within the same X range as the top border.
    /// </summary>
    public static double GetValueWhenAvage2(IShape otherShape, double value, int lattIndex)
    {
        var halfSize = otherShape.Diagram.GridSize / 2;
        var oldValue = value;
        IEndPoint ep = null;
        var borderPs = otherShape.GetScenePos();
        if (lattIndex == 5)
        {
            value -= halfSize;
            while (value >= borderPs[0].X)
            {
                ep = otherShape.EndPoints.Where(s => s.BorderNo == 2).FirstOrDefault(s => s.GetCrossPoint().X == value);
                if (ep != null) value -= halfSize;
                else break;
            }
        }
        else
        {
            value += halfSize;
            while (value <= borderPs[1].X)
            {
                ep = otherShape.EndPoints.Where(s => s.BorderNo == 2).FirstOrDefault(s => s.GetCrossPoint().X == value);
                if (ep != null) value += halfSize;
                else break;
            }
        }

        if (value < borderPs[0].X || value > borderPs[1].X) value = oldValue;
        return value;
    }

    /// <summary>
    /// Left border: steps toward smaller Y only when lattIndex is 0, otherwise toward larger Y.
    /// </summary>
    public static double GetValueWhenAvage3(IShape otherShape, double value, int lattIndex)
    {
        var halfSize = otherShape.Diagram.GridSize / 2;
        var oldValue = value;
        IEndPoint ep = null;
        var borderPs = otherShape.GetScenePos();
        if (lattIndex == 0)
        {
            value -= halfSize;
            while (value >= borderPs[0].Y)
            {
                ep = otherShape.EndPoints.Where(s => s.BorderNo == 3).FirstOrDefault(s => s.GetCrossPoint().Y == value);
                if (ep != null) value -= halfSize;
                else break;
            }
        }
        else
        {
            value += halfSize;
            while (value <= borderPs[3].Y)
            {
                ep = otherShape.EndPoints.Where(s => s.BorderNo == 3).FirstOrDefault(s => s.GetCrossPoint().Y == value);
                if (ep != null) value += halfSize;
                else break;
            }
        }

        if (value < borderPs[0].Y || value > borderPs[3].Y) value = oldValue;
        return value;
    }

    #endregion

    /// <summary>
    /// Turns a scene point into the end point's stored form: the border attach reports for the
    /// point and the distance along that border. Only values that differ are written, border first,
    /// so an unchanged point produces no update.
    /// </summary>
    private void SetEndPointInfo(IShape attach, IEndPoint ep, Point point)
    {
        var borderIndex = attach.GetBorderNo(point);
        var dis = attach.GetPointDistance(borderIndex, point);
        if (borderIndex != ep.BorderNo) m_dgm.UpdateValue(ep.Line, ep, nameof(ep.BorderNo), borderIndex, false);
        if (dis != ep.Distance) m_dgm.UpdateValue(ep.Line, ep, nameof(ep.Distance), dis, false);
    }

    //处理连接线和自身发生交叉的逻辑
    private bool DoProcessCrossLineWithShape(IShape currShape, ILine line, Point[] newPs)
    {
        // Checks a candidate route against the given shape, which callers pass as the far shape.
        // When the deduplicated route crosses the shape's outline, shrunk by one unit, it is cut
        // there, Start is re-anchored if attached to this shape (else End), and the bends are
        // stored. The result is true whenever a crossing exists, including the port case below
        // that changes nothing, and callers then route the line afresh.
        newPs = GeoToolkit.GetDistinctPoints(newPs);

        var rect = currShape.GetSceneRectangle();
        rect = rect.Inflate(-1); //避免出现边线细的时候因为误差而判断失败
        var points = GeoToolkit.GetPoints(rect);
        var res = GeoToolkit.ExistCrossPoint(points, newPs); //当前图形和额点位连线没有发生交叉
        if (res)
        {
            // A port whose outline holds some of the route's points is left as it is.
            if (currShape is IPort && GeoToolkit.ContainPt(points, newPs))
            {
            }
            else
            {
                var ps = GetLinePointsWhenCross(currShape, newPs, line, newPs);
                if (!line.Start.IsEmpty && line.Start.AttachElem == currShape) SetEndPointInfo(currShape, line.Start, ps[0]);
                else if (!line.End.IsEmpty) SetEndPointInfo(currShape, line.End, ps[^1]);

                SetLineBorderPoints(line, ps);
            }
        }

        return res;
    }

    /// <summary>
    /// Intersection of the two finite segments from each start to its end; EmptyPoint marks no hit.
    /// </summary>
    private Point GetCrossPoint(RayLine ray1, RayLine ray2)
    {
        return GeoToolkit.IntersectLineSegments(ray1.StartPoint.X, ray1.StartPoint.Y, ray1.EndPoint.X, ray1.EndPoint.Y,
            ray2.StartPoint.X, ray2.StartPoint.Y, ray2.EndPoint.X, ray2.EndPoint.Y);
    }

    /// <summary>
    /// Applies a route described by a RaylineInfo. Points are requested with isSrcInfer and whether
    /// the source is a port, and reversed for a target end, so the near end is set from the first
    /// point for a source and the last for a target. The far end point is not updated here.
    /// </summary>
    private void SetLineAndEndPointInfo(IShape currShape, ElementCoordsRec rec, RaylineInfo info)
    {
        var res = rec.Line.GetSourceElement();
        var isSrcInfer = res == currShape ? false : true;
        var pts = info.GetPoints(isSrcInfer, res is IPort);

        #region 避免出现相连的端口在同一条边直线上，导致端口上的处理困难的情况出现

        // A route of more than three points whose far end is a port, with that port's parent
        // containing currShape, falls back to GetPoints(false, false) when it crosses the port's
        // or the parent's shrunk outline.
        if (pts.Count > 3)
        {
            var ep = rec.IsSrcConn ? rec.Line.End : rec.Line.Start;
            if (ep == null) return;
            var otherElement = ep.AttachElem as IShape;
            if (otherElement is IPort && otherElement.AttachElem is IShape attach &&
                attach.GetSceneRectangle().Contains(currShape.GetSceneRectangle()))
            {
                var otherRect = otherElement.GetSceneRectangle();
                otherRect = otherRect.Inflate(-1);
                var otherPts = GeoToolkit.GetPoints(otherRect);
                var attachRect = attach.GetSceneRectangle();
                attachRect = attachRect.Inflate(-1);
                var attachPts = GeoToolkit.GetPoints(attachRect);
                if (GeoToolkit.GetCrossPoints(otherPts, pts.ToArray()).Length != 0 ||
                    GeoToolkit.GetCrossPoints(attachPts, pts.ToArray()).Length != 0)
                    pts = info.GetPoints(false, false);
            }
        }

        #endregion

        //注意使用pts.Reverse方法处理数据就Okay了
        if (!rec.IsSrcConn) pts.Reverse();
        var tep = rec.IsSrcConn ? rec.Line.Start : rec.Line.End;
        if (tep != null)
        {
            SetEndPointInfo(currShape, tep, rec.IsSrcConn ? pts[0] : pts[^1]);
            SetLineBorderPoints(rec.Line, pts.ToArray());
        }
    }

    /// <summary>
    /// Applies a route given as points running from currShape to the far shape. For a target end
    /// the array is reversed in place, so the caller's array ends up source to target. Both ends
    /// are set: the near one on currShape and, when the far element is a shape with an end point,
    /// the far one on it. Empty input or a missing near end point leaves the line as it was.
    /// </summary>
    private void SetLineAndEndPointInfo(IShape currShape, ElementCoordsRec rec, Point[] ps)
    {
        if (ps.Length == 0) return;
        var ep = rec.IsSrcConn ? rec.Line.Start : rec.Line.End;
        if (ep == null) return;
        if (!rec.IsSrcConn) Array.Reverse(ps);
        SetEndPointInfo(currShape, ep, rec.IsSrcConn ? ps[0] : ps[^1]);
        SetLineBorderPoints(rec.Line, ps.ToArray());
        var otherShape = (rec.IsSrcConn ? rec.Line.GetTargetElement() : rec.Line.GetSourceElement()) as IShape; //比如current 图形是图形端口不是另一个
        if (otherShape != null)
        {
            var otherEp = ep.GetOtherEndPoint();
            if (otherEp != null)
            {
                SetEndPointInfo(otherShape, otherEp, rec.IsSrcConn ? ps[^1] : ps[0]);
            }
        }
    }

    #region 计算连接线和图形是否产生了交叉

    //判断连接线和图形是否产生交叉，要排除连接线和自身产生重叠情况的考虑
    private bool IsLineCrossWithShape(IShape currShape, Point p1, Point p2)
    {
        // True when segment p1-p2 crosses currShape's shrunk outline or, for a port attached to a
        // shape, that parent's shrunk outline.
        var rect = currShape.GetSceneRectangle();
        rect = rect.Inflate(-1);
        if (GeoToolkit.GetCrossPoint(GeoToolkit.GetPoints(rect), p1, p2) != ExtendClass.EmptyPoint) return true;
        if (currShape.AttachElem is IShape parent && currShape is IPort)
        {
            rect = parent.GetSceneRectangle();
            rect = rect.Inflate(-1);
            if (GeoToolkit.GetCrossPoint(GeoToolkit.GetPoints(rect), p1, p2) != ExtendClass.EmptyPoint) return true;
        }

        return false;
    }

    #endregion

    #region 对端口，但是端口如果比较靠近父图形框的情况下需要后期得到的点需要特殊处理朝端口没有连接线一侧延伸，即在端口的中心位置附加两个点

    /// <summary>
    /// Circle, ellipse and diamond targets skip the same-region and facing-edge layouts and have
    /// their line ends revised after routing.
    /// </summary>
    private bool IsSpecialElement(IShape shape) => shape is Circle || shape is Ellipse || shape is Diamond;

    #endregion

    #region 连线交叉

    /// <summary>
    /// Cuts a line crossing currShape: a source line keeps the part after the last crossing, a
    /// target line the part before the first. The near end point is re-anchored at the route's
    /// second or second-to-last point, and the first pair of equal neighbours is removed as a pair,
    /// e.g. [a, b, b, c] becomes [a, c].
    /// </summary>
    private Point[] GetLinePointsWhenCross(IShape currShape, Point[] shapeOldPs, ILine line, Point[] oldLinePs)
    {
        var oldPs = oldLinePs;
        var currShapePs = currShape.GetScenePos();
        Point[] newPs;
        Point ptEnd;
        IEndPoint ep;
        if (line.GetSourceElement() == currShape)
        {
            newPs = GetLinePointsWhenIsSrc(currShapePs, oldPs);
            ptEnd = newPs[1]; //开始index为1的点为拐角点， 从拐角的后一个点开始连线就是端点事先预留的位置
            ep = line.Start;
        }
        else
        {
            newPs = GetLinePointsWhenIsTrg(currShapePs, oldPs);
            ptEnd = newPs[^2];
            ep = line.End;
        }

        if (ep != null) SetEndPointInfo(currShape, ep, ptEnd);
        var index = -1;
        for (int i = 0; i < newPs.Length - 1; i++)
        {
            var p1 = newPs[i];
            var p2 = newPs[i + 1];
            if (GeoToolkit.IsEqual(p1, p2))
            {
                index = i;
                break;
            }
        }

        if (index > -1)
        {
            var list = new List<Point>(newPs);
            list.RemoveAt(index);
            list.RemoveAt(index);
            newPs = list.ToArray();
        }

        return newPs;
    }

    /// <summary>
    /// newPs is currShape's outline and ps the line. The last segment meeting the outline wins;
    /// with two hits the one nearer the segment's end point is kept. Returns the hit followed by
    /// the rest of the line, or ps itself when nothing meets.
    /// </summary>
    private Point[] GetLinePointsWhenIsSrc(Point[] newPs, Point[] ps)
    {
        var crossPoint = ExtendClass.EmptyPoint;
        var index = -1;
        for (int i = 0; i < ps.Length - 1; i++)
        {
            var p1 = ps[i];
            var p2 = ps[i + 1];
            var pts = GeoToolkit.GetCrossPoints(newPs, p1, p2);
            if (pts.Length != 0)
            {
                if (pts.Length == 2)
                {
                    if (GeoToolkit.GetDistance(p2, pts[0]) < GeoToolkit.GetDistance(p2, pts[1]))
                        crossPoint = pts[0];
                    else
                        crossPoint = pts[1];
                }
                else
                    crossPoint = pts[0];

                index = i;
            }
        }

        if (index > -1)
        {
            var points = new List<Point>();
            points.Add(crossPoint);
            for (int i = index + 1; i < ps.Length; i++)
            {
                points.Add(ps[i]);
            }

            return points.ToArray();
        }

        return ps;
    }

    /// <summary>
    /// Mirror for a target line: the first segment meeting the outline, the hit nearer that
    /// segment's start, and the points up to the segment start plus the hit; ps itself when nothing
    /// meets.
    /// </summary>
    private Point[] GetLinePointsWhenIsTrg(Point[] newPs, Point[] ps)
    {
        var crossPoint = ExtendClass.EmptyPoint;
        var index = -1;
        for (int i = 0; i < ps.Length - 1; i++)
        {
            var p1 = ps[i];
            var p2 = ps[i + 1];
            var pts = GeoToolkit.GetCrossPoints(newPs, p1, p2);
            if (pts.Length != 0)
            {
                if (pts.Length == 2)
                {
                    if (GeoToolkit.GetDistance(p1, pts[0]) < GeoToolkit.GetDistance(p1, pts[1]))
                        crossPoint = pts[0];
                    else
                        crossPoint = pts[1];
                }
                else
                    crossPoint = pts[0];

                index = i;
                break;
            }
        }

        if (index > -1)
        {
            var points = new List<Point>();
            for (int i = 0; i <= index; i++)
            {
                points.Add(ps[i]);
            }

            points.Add(crossPoint);
            return points.ToArray();
        }

        return ps;
    }

    #endregion

    /// <summary>
    /// A line with bends keeps them and only has its ends adjusted. A straight two-point line gets
    /// a fresh route from a ray out of its end on currShape, as computed by otherShape's
    /// CrossInfer, or the no-cross cascade when none comes back. Lines with fewer than two old
    /// points are left alone.
    /// </summary>
    private void PointInferWhenSameRegion(IShape currShape, IShape otherShape, ElementCoordsRec rec)
    {
        var isSrcConn = rec.Line.GetSourceElement() == currShape;
        if (rec.OldPs.Length > 2)
        {
            if (isSrcConn)
            {
                GetReviseLineBorderPointsWhenIsSrc(currShape, otherShape, rec);
            }
            else
            {
                GetReviseLineBorderPointsWhenisTrg(currShape, otherShape, rec);
            }
        }
        else if (rec.OldPs.Length == 2)
        {
            // The ray leaves the end on currShape straight out from the border it sits on.
            var rayLine = isSrcConn ? GetRayLine(rec.Line.Start) : GetRayLine(rec.Line.End);
            var pts = otherShape.CrossInfer.GetLinePointsCrossWithShape(rayLine, isSrcConn); //得到所有的可能点位
            if (pts.Length != 0)
            {
                // For a source line the far shape's end is the route's last point, for a target
                // line its first.
                var pt = isSrcConn ? pts[^1] : pts[0];
                var ep = isSrcConn ? rec.Line.End : rec.Line.Start;
                if (ep != null)
                {
                    SetEndPointInfo(otherShape, ep, pt);
                    SetLineBorderPoints(rec.Line, pts);
                }
            }
            else
            {
                var recs = new List<ElementCoordsRec>(new ElementCoordsRec[] { rec });
                PointInferWhenNoCross(currShape, otherShape, recs);
            }
        }
    }

    /// <summary>
    /// Variant of PointInferWhenSameRegion that hands the two-point case to separate source and
    /// target helpers instead of deciding inline.
    /// </summary>
    private void PointInferWhenSameRegion1(IShape currShape, IShape otherShape, ElementCoordsRec rec)
    {
        var isSrcConn = rec.Line.GetSourceElement() == currShape;
        if (rec.OldPs.Length > 2)
        {
            if (isSrcConn)
            {
                GetReviseLineBorderPointsWhenIsSrc(currShape, otherShape, rec);
            }
            else
            {
                GetReviseLineBorderPointsWhenisTrg(currShape, otherShape, rec);
            }
        }
        else if (rec.OldPs.Length == 2)
        {
            if (isSrcConn)
            {
                GetNewLineBorderPointsWhenIsSrc(currShape, otherShape, rec);
            }
            else
            {
                GetNewLineBorderPointsWhenisTrg(currShape, otherShape, rec);
            }
        }
    }

    //是源的情况下，需要先撤回到端点的位置开始处理
    private void GetReviseLineBorderPointsWhenIsSrc(IShape currShape, IShape otherShape, ElementCoordsRec rec)
    {
        // Keeps the old bends of a line leaving currShape. The first point moves to Start's
        // current crossing point and the second follows along the first segment's axis: a vertical
        // first segment shifts the second point's X, a horizontal one its Y. Example:
        // [(100,50),(100,20),(300,20)] with crossing point (120,50) becomes
        // [(120,50),(120,20),(300,20)].
        var line = rec.Line;
        var linePs = rec.OldPs.ToArray();
        var crossPt = line.Start.GetCrossPoint(true, true);
        var isPortPosBorderChanage =
            GeoToolkit.ValueIsEqual(linePs[0].X, linePs[1].X);
        if (isPortPosBorderChanage) linePs[1] = new Point(crossPt.X, linePs[1].Y);
        else linePs[1] = new Point(linePs[1].X, crossPt.Y);
        linePs[0] = crossPt;
        var rect = currShape.GetSceneRectangle();
        rect = rect.Inflate(-1);
        var isCrossShape = GeoToolkit.GetCrossPoint(GeoToolkit.GetPoints(rect), linePs[0], linePs[1]) != ExtendClass.EmptyPoint;
        // If that first segment now cuts through currShape, Start moves to the opposite border and
        // its crossing point is read again with a false second argument; only the first point is
        // updated then.
        if (isCrossShape)
        {
            //当前值撤回去
            var newBorderNo = (line.Start.BorderNo + 2) % 4;
            m_dgm.UpdateValue(line, line.Start, nameof(line.Start.BorderNo), newBorderNo, false);
            crossPt = line.Start.GetCrossPoint(true, false);
            linePs[0] = crossPt;
        }

        // A route that now cuts through otherShape is handed to the no-cross cascade; otherwise
        // the adjusted points are stored as they are.
        var res = DoProcessCrossLineWithShape(otherShape, rec.Line, linePs);
        if (!res) SetLineBorderPoints(rec.Line, linePs);
        else
            PointInferWhenNoCross(currShape, otherShape,
                new List<ElementCoordsRec>(new ElementCoordsRec[] { rec }));
    }

    /// <summary>
    /// Mirror for a line ending at currShape: the last two points follow End's crossing point, with
    /// the same switch to the opposite border when the last segment cuts through currShape.
    /// </summary>
    private void GetReviseLineBorderPointsWhenisTrg(IShape currShape, IShape otherShape, ElementCoordsRec rec)
    {
        var line = rec.Line;
        var linePs = rec.OldPs.ToArray();
        var crossPt = line.End.GetCrossPoint(true, true);
        var isPortPosBorderChanage =
            GeoToolkit.ValueIsEqual(linePs[linePs.Length - 1].X, linePs[linePs.Length - 2].X);
        if (isPortPosBorderChanage)
            linePs[^2] = new Point(crossPt.X, linePs[^2].Y);
        else
            linePs[^2] = new Point(linePs[^2].X, crossPt.Y);

        linePs[^1] = crossPt;
        var rect = currShape.GetSceneRectangle();
        rect = rect.Inflate(-1);
        var isCrossShape = GeoToolkit.GetCrossPoint(GeoToolkit.GetPoints(rect), linePs[^1], linePs[^2]) !=
                           ExtendClass.EmptyPoint;
        if (isCrossShape)
        {
            //当前值撤回去
            var newBorderNo = (line.End.BorderNo + 2) % 4;
            m_dgm.UpdateValue(line, line.End, nameof(line.End.BorderNo), newBorderNo, false);
            crossPt = line.End.GetCrossPoint(true, false);
            linePs[^1] = crossPt;
        }

        var res = DoProcessCrossLineWithShape(otherShape, rec.Line, linePs);
        if (!res) SetLineBorderPoints(rec.Line, linePs);
        else
            PointInferWhenNoCross(currShape, otherShape,
                new List<ElementCoordsRec>(new ElementCoordsRec[] { rec }));
    }

    //什么时候得到的线点只有两个， 且在同一条直线上
    private void GetNewLineBorderPointsWhenIsSrc(IShape currShape, IShape otherShape, ElementCoordsRec rec)
    {
        // Straight-line case for a source end: a ray from Start out of its border is given to
        // otherShape's CrossInfer; any returned points become the route with End anchored at the
        // last one, otherwise the no-cross cascade runs for this record.
        var rayLine = GetRayLine(rec.Line.Start);
        var pts = otherShape.CrossInfer.GetLinePointsCrossWithShape(rayLine, rec.IsSrcConn);
        if (pts.Length != 0)
        {
            SetEndPointInfo(otherShape, rec.Line.End, pts[^1]);
            SetLineBorderPoints(rec.Line, pts);
        }
        else
        {
            var recs = new List<ElementCoordsRec>(new ElementCoordsRec[] { rec });
            PointInferWhenNoCross(currShape, otherShape, recs);
        }
    }

    /// <summary>
    /// Mirror for a target end, anchoring Start at the first returned point.
    /// </summary>
    private void GetNewLineBorderPointsWhenisTrg(IShape currShape, IShape otherShape, ElementCoordsRec rec)
    {
        var rayLine = GetRayLine(rec.Line.End);
        var pts = otherShape.CrossInfer.GetLinePointsCrossWithShape(rayLine, rec.IsSrcConn);
        if (pts.Length != 0)
        {
            SetEndPointInfo(otherShape, rec.Line.Start, pts[0]);
            SetLineBorderPoints(rec.Line, pts);
        }
        else
        {
            var recs = new List<ElementCoordsRec>(new ElementCoordsRec[] { rec });
            PointInferWhenNoCross(currShape, otherShape, recs);
        }
    }

    #region 获取射线

    /// <summary>
    /// Ray from the end point's crossing point straight out of its border, up for 0, right for 1,
    /// down for 2 and left for 3, ending at a fixed far coordinate on that axis. Any other border
    /// gives RayLine.Empty.
    /// </summary>
    protected RayLine GetRayLine(IEndPoint ep)
    {
        var point = ep.GetCrossPoint();
        switch (ep.BorderNo)
        {
            case 0:
                return new RayLine(0, point, new Point(point.X, -10000));
            case 1:
                return new RayLine(1, point, new Point(10000, point.Y));
            case 2:
                return new RayLine(1, point, new Point(point.X, 10000));
            case 3:
                return new RayLine(1, point, new Point(-10000, point.Y));
        }

        return RayLine.Empty;
    }

    #endregion

    /// <summary>
    /// Full re-route. Regions 1, 3, 4 and 6 are the non-corner regions of GetLatticeIndex, where
    /// facing edges can be joined; they take the crossing layout unless otherShape is a circle,
    /// ellipse or diamond. All other cases use the no-cross cascade.
    /// </summary>
    public void ReInferLine(IShape currShape, IShape otherShape, List<ElementCoordsRec> res)
    {
        int latticeIndex = GetLatticeIndex(currShape.GetScenePos(), otherShape.GetScenePos());
        if (new[] { 1, 3, 4, 6 }.Contains(latticeIndex) &&
            !IsSpecialElement(otherShape)) //连线产生了交差
        {
            PointInferWhenCross(currShape, otherShape, res, latticeIndex);
        }
        else
        {
            PointInferWhenNoCross(currShape, otherShape, res);
        }

        // For round and diamond targets the line ends on otherShape are revised afterwards, as
        // PointInfer does for currShape.
        if (IsSpecialElement(otherShape))
        {
            foreach (var rec in res)
            {
                var ep = rec.Line.GetSourceElement() == otherShape ? rec.Line.Start : rec.Line.End;
                if (ep != null) rec.Line.RevisePoint(ep);
            }
        }
    }

    #region  函数总入口

    #region 连线产生了交差

    /// <summary>
    /// Ports always use the no-cross cascade. Otherwise, when both shapes allow even layout the
    /// lines are spread across the shared span; when not, each line gets its own ray pair from the
    /// facing edges.
    /// </summary>
    private void PointInferWhenCross(IShape currShape, IShape otherShape, List<ElementCoordsRec> res, int latticeIndex)
    {
        if (currShape is IPort || otherShape is IPort)
        {
            PointInferWhenNoCross(currShape, otherShape, res);
        }
        else
        {
            if (currShape.CrossInfer.AvageLayout && otherShape.CrossInfer.AvageLayout)
            {
                AvageLayoutCurrShapeOkOtherShapeOk(currShape, otherShape, res, latticeIndex);
            }
            else
            {
                AvageLayoutCurrShapeOkOtherShapeNot(currShape, otherShape, res, latticeIndex);
            }
        }
    }

    /// <summary>
    /// Turns a facing region into currShape's border that faces otherShape: above (1) gives bottom
    /// 2, left (3) gives right 1, right (4) gives left 3, and anything else top 0.
    /// </summary>
    private int ConvertLatticeIndexToEdgeIndexWhenCross(int latticeIndex)
    {
        if (latticeIndex == 1) return 2;
        if (latticeIndex == 3) return 1;
        if (latticeIndex == 4) return 3;
        return 0; //6
    }

    /// <summary>
    /// Lines are sorted by X for regions 1 and 6 and by Y for 3 and 4, the axis along which they
    /// are spread.
    /// </summary>
    private void AvageLayoutCurrShapeOkOtherShapeOk(IShape currShape, IShape otherShape, List<ElementCoordsRec> res,
        int index)
    {
        var recs = new List<ElementCoordsRec>(res);
        if (recs.Count > 1)
        {
            if (index == 1 || index == 6)
                recs.Sort(new ElementCoordsRecByX());
            else
                recs.Sort(new ElementCoordsRecByY());
        }

        double len1, len2;
        CalcuCrossLength(currShape, otherShape, index, out len1, out len2); //注意这里图形边框交点长度不能小于实际图形交点长度
        var crossLength = len2 - len1;
        // Each line needs half a grid of the shared span. Example with GridSize 20: three lines
        // need 30, so a span of 70 lays them all out evenly. With four lines and a span of 30,
        // fitCount is 30 / 10 - 1 = 2; the first two records of res, in incoming order, are spread
        // and the other two go to the no-cross cascade. A span of zero or less sends all sorted
        // records there.
        if (res.Count * m_dgm.GridSize / 2 < crossLength)
            AvageLayoutWhenCross(currShape, otherShape, recs, index, len1, len2);
        else
        {
            //有一条线路无法通过平分设置好……
            var posList = new List<ElementCoordsRec>();
            if (crossLength > 0)
            {
                var fitCount = Convert.ToInt32(crossLength) / (m_dgm.GridSize / 2) - 1;
                if (fitCount > 0)
                {
                    for (int i = 0; i < fitCount; i++)
                    {
                        posList.Add(res[i]);
                    }

                    AvageLayoutWhenCross(currShape, otherShape, posList, index, len1, len2);
                    posList.Clear();
                }

                if (fitCount > 0)
                {
                    for (int i = fitCount; i < res.Count; i++)
                        posList.Add(res[i]);
                }
                else posList.AddRange(res);
            }
            else
            {
                posList.AddRange(recs);
            }

            PointInferWhenNoCross(currShape, otherShape, posList);
        }
    }


    //注意兼容和前面单个return方法的问题，先处理 currShape为平均布局的传入条件
    private void AvageLayoutCurrShapeOkOtherShapeNot(IShape currShape, IShape otherShape, List<ElementCoordsRec> res,
        int latticeIndex)
    {
        // Sorts a copy like the even layout, then asks each shape's CrossInfer for one ray per
        // line on its facing edge, currShape on edgeIndex and otherShape on the opposite side;
        // both lists must hold at least res.Count rays, and lines are paired with rays by index.
        var recs = new List<ElementCoordsRec>(res);
        if (recs.Count > 1)
        {
            if (latticeIndex == 1 || latticeIndex == 6)
                recs.Sort(new ElementCoordsRecByX());
            else
                recs.Sort(new ElementCoordsRecByY());
        }

        var edgeIndex = ConvertLatticeIndexToEdgeIndexWhenCross(latticeIndex);
        var rayLines = currShape.CrossInfer.GetRayLines(otherShape, edgeIndex, res.Count);
        var otherLines = otherShape.CrossInfer.GetRayLines(currShape, (edgeIndex + 2) % 4, res.Count);
        // Vertical rays leave top or bottom edges, so the detour runs along the horizontal midline
        // between the first two ray starts. Example: starts (10,50) and (40,150) give Y 100 and
        // the route (10,50), (10,100), (40,100), (40,150); equal X values give a straight
        // two-point route.
        if (rayLines[0].StartPoint.X == rayLines[0].EndPoint.X) //左右类别的端点
        {
            var avageValue = (rayLines[0].StartPoint.Y + otherLines[0].StartPoint.Y) / 2;

            for (int i = 0; i < res.Count; i++)
            {
                SetLineAndEndpoint(currShape, otherShape, res[i], rayLines[i], otherLines[i], () =>
                {
                    if (rayLines[i].StartPoint.X != otherLines[i].StartPoint.X)
                    {
                        var midPs = new Point[]
                        {
                            new Point(rayLines[i].StartPoint.X, avageValue),
                            new Point(otherLines[i].StartPoint.X, avageValue)
                        };
                        return midPs;
                    }

                    return Array.Empty<Point>();
                });
            }
        }
        else
        {
            // Horizontal rays: the detour runs along the vertical line halfway between the first
            // two starts' X values.
            var avageValue = (otherLines[0].StartPoint.X + rayLines[0].StartPoint.X) / 2;

            for (int i = 0; i < res.Count; i++)
            {
                SetLineAndEndpoint(currShape, otherShape, res[i], rayLines[i], otherLines[i], () =>
                {
                    if (rayLines[i].StartPoint.X != otherLines[i].StartPoint.X)
                    {
                        var midPs = new Point[]
                        {
                            new Point(avageValue, rayLines[i].StartPoint.Y),
                            new Point(avageValue, otherLines[i].StartPoint.Y)
                        };
                        return midPs;
                    }

                    return Array.Empty<Point>();
                });
            }
        }
    }

    /// <summary>
    /// Builds the route from currShape's ray start through the middle points to otherShape's ray
    /// start, reverses it for a target end so it runs source to target, and sets both ends before
    /// storing the bends.
    /// </summary>
    private void SetLineAndEndpoint(IShape currShape, IShape otherShape, ElementCoordsRec rec, RayLine rayLine,
        RayLine otherLine, Func<Point[]> GetMidPs)
    {
        var points = new List<Point>(4);
        points.Add(rayLine.StartPoint);
        points.AddRange(GetMidPs());
        points.Add(otherLine.StartPoint);
        if (!rec.IsSrcConn) points.Reverse();
        if (rec.IsSrcConn)
        {
            SetEndPointInfo(currShape, rec.Line.Start, points[0]);
            SetEndPointInfo(otherShape, rec.Line.End, points[^1]);
        }
        else
        {
            SetEndPointInfo(currShape, rec.Line.End, points[^1]);
            SetEndPointInfo(otherShape, rec.Line.Start, points[0]);
        }


        SetLineBorderPoints(rec.Line, points.ToArray());
    }

    /// <summary>
    /// Measures the span both shapes share, as offsets from currShape's left edge for regions 1 and
    /// 6 or from its top for 3 and 4. Example: curr x 0..100 and other x 30..150 in region 1 give
    /// len1 30 and len2 100, a shared span of 70. Other regions leave both at zero.
    /// </summary>
    private void CalcuCrossLength(IShape currShape, IShape otherShape, int index, out double len1, out double len2)
    {
        len1 = 0;
        len2 = 0;
        var current = currShape.GetScenePos();
        var other = otherShape.GetScenePos();
        switch (index)
        {
            case 1:
            case 6:
                if (current[0].X < other[0].X)
                    len1 = other[0].X - current[0].X;
                else
                    len1 = 0;
                if (current[1].X > other[1].X)
                    len2 = other[1].X - current[0].X;
                else
                    len2 = current[1].X - current[0].X;
                break;
            case 3:
            case 4:
                if (current[0].Y < other[0].Y)
                    len1 = other[0].Y - current[0].Y;
                else
                    len1 = 0;
                if (current[2].Y > other[2].Y)
                    len2 = other[2].Y - current[0].Y;
                else
                    len2 = current[2].Y - current[1].Y;
                break;
        }
    }

    /// <summary>
    /// Spreads the lines over the shared span at an integer interval of span / (count + 1).
    /// Example: len1 0, len2 100 and three lines give 25, so the lines sit at 25, 50 and 75 from
    /// currShape's edge. Each region supplies the two end points: one on currShape's facing edge
    /// and one on otherShape's, at the same X or Y.
    /// </summary>
    private void AvageLayoutWhenCross(IShape currShape, IShape otherShape, List<ElementCoordsRec> res, int index,
        double len1, double len2)
    {
        int interval = Convert.ToInt32((len2 - len1) / (res.Count + 1));
        switch (index)
        {
            case 1:
                AvageLayoutWhenCross(currShape, otherShape, res, interval, (ps) => { return ps[0].X + len1; },
                    (v, ps, otherPs) =>
                    {
                        var currPt = new Point(v, ps[2].Y);
                        var otherPt = new Point(v, otherPs[0].Y);
                        return new Point[] { currPt, otherPt };
                    });
                break;
            case 3:
                AvageLayoutWhenCross(currShape, otherShape, res, interval, (ps) => { return ps[0].Y + len1; },
                    (v, ps, otherPs) =>
                    {
                        var currPt = new Point(ps[1].X, v);
                        var otherPt = new Point(otherPs[0].X, v);
                        return new Point[] { currPt, otherPt };
                    });
                break;
            case 4:
                AvageLayoutWhenCross(currShape, otherShape, res, interval, (ps) => { return ps[0].Y + len1; },
                    (v, ps, otherPs) =>
                    {
                        var currPt = new Point(ps[0].X, v);
                        var otherPt = new Point(otherPs[1].X, v);
                        return new Point[] { currPt, otherPt };
                    });
                break;
            case 6:
                AvageLayoutWhenCross(currShape, otherShape, res, interval, (ps) => { return ps[0].X + len1; },
                    (v, ps, otherPs) =>
                    {
                        var currPt = new Point(v, ps[0].Y);
                        var otherPt = new Point(v, otherPs[2].Y);
                        return new Point[] { currPt, otherPt };
                    });
                break;
        }
    }

    /// <summary>
    /// Positions count from GetStandardPtLength and are snapped to half-grid multiples; each line's
    /// two ends are set on the facing edges. A record missing either end point is skipped.
    /// </summary>
    private void AvageLayoutWhenCross(IShape currShape, IShape otherShape, List<ElementCoordsRec> res, int interval,
        Func<Point[], double> GetStandardPtLength, Func<double, Point[], Point[], Point[]> GetEndPointPt)
    {
        var currPs = currShape.GetScenePos();
        var otherPs = otherShape.GetScenePos();
        var length = GetStandardPtLength(currPs);

        for (int i = 0; i < res.Count; i++)
        {
            var value = length + interval * (i + 1);
            // Snaps to the nearest multiple of half the grid: with GridSize 20, 37 gives 37 / 10 =
            // 3.7, rounded to 4, times 10 = 40.
            value = Convert.ToInt32(1.0f * value / (m_dgm.GridSize / 2)) * m_dgm.GridSize / 2;
            var pts = GetEndPointPt(value, currPs, otherPs);
            var currPt = pts[0];
            var otherPt = pts[1];
            var ep = res[i].Line.Start;
            var ep1 = res[i].Line.End;
            if (ep == null || ep1 == null) continue;
            if (res[i].IsSrcConn)
            {
                SetEndPointInfo(currShape, ep, currPt);
                SetEndPointInfo(otherShape, ep1, otherPt);
            }
            else
            {
                SetEndPointInfo(currShape, ep1, currPt);
                SetEndPointInfo(otherShape, ep, otherPt);
            }

            // Both ends share the coordinate v, so clearing the bends leaves one straight
            // axis-aligned segment.
            SetLineBorderPoints(res[i].Line, Array.Empty<Point>());
        }
    }

    #endregion

    #region 连线没有发生交差

    /// <summary>
    /// Tries fixed strategies in order until one places every remaining line: direct hits on the
    /// far edge, meeting rays, the far shape's outer, parallel and opposite lines, port chains when
    /// the far shape is a port, and finally chains from currShape's own outer, parallel and
    /// opposite lines. An empty list returns at once.
    /// </summary>
    public void PointInferWhenNoCross(IShape currShape, IShape otherShape, List<ElementCoordsRec> res)
    {
        if (res.Count == 0) return;
        var recs = res.ToList();
        // Several lines are sorted by X when the first line's near end sits on a top or bottom
        // border, else by Y; the sorted copy feeds the first two steps, and the later steps work
        // on res itself.
        if (recs.Count > 1)
        {
            if (res[0].IsSrcConn)
            {
                var ep = res[0].Line.Start;
                if (ep != null && (ep.BorderNo == 0 || ep.BorderNo == 2))
                    recs.Sort(new ElementCoordsRecByX());
                else
                    recs.Sort(new ElementCoordsRecByY());
            }
            else
            {
                var ep = res[0].Line.End;
                if (ep != null && (ep.BorderNo == 0 || ep.BorderNo == 2))
                    recs.Sort(new ElementCoordsRecByX());
                else
                    recs.Sort(new ElementCoordsRecByY());
            }
        }

        var found = RayLineCrossWithEdge(currShape, otherShape, recs);
        if (!found) found = RayLineCrossWithRayLine(currShape, otherShape, recs);
        if (!found) found = RayLineCrossWithOutLine(currShape, otherShape, res);
        if (!found) found = RayLineCrossWithPalLine(currShape, otherShape, res);
        if (!found) found = RaylineCrosswWithOppsiteLine(currShape, otherShape, res);

        // Port chains run only when currShape is not a port and the far shape is a Port.
        if (!found && !(currShape is IPort) &&
            otherShape is Port otherPort) //为了防止边框处理的时候去取值取得是没有经过画布裁剪过的 5-26
        {
            found = OtherOutLineWithCurrShapeEdge(currShape, otherPort, res);
            if (!found) found = OtherParLineWithCurrShapeEdge(currShape, otherPort, res);
            if (!found) found = OtherOppsiteLineWithCurrShapeEdge(currShape, otherPort, res);
        }

        if (!found) found = OutlineCrossWithOtherShape(currShape, otherShape, res);
        if (!found) found = ParlineCrossWithOtherShape(currShape, otherShape, res);
        if (!found) OppsiteCrossWithOtherShape(currShape, otherShape, res);
    }

    /// <summary>
    /// Edge hits from currShape's side first; otherwise the same test is run from otherShape's
    /// side.
    /// </summary>
    private bool RayLineCrossWithEdge(IShape currShape, IShape otherShape, List<ElementCoordsRec> res)
    {
        var result = RayLineCrossWithEdgeLine(currShape, otherShape, res);
        if (!result)
        {
            result = OtherRaylineCrossWithCurrEdgeLine(currShape, otherShape, res);
        }

        return result;
    }


    //判断射线和边Edge是否有相交， 且判断射线和垂线是否有交点 别名RayLineCrossEdgeLine
    private bool RayLineCrossWithEdgeLine(IShape currShape, IShape otherShape, List<ElementCoordsRec> res)
    {
        // Two passes: first the normal ray from each near end, then the opposite ray for records
        // still left. Each placed record is removed, and true means none remain.
        var currPs = otherShape.GetScenePos();
        foreach (var rec in res.ToArray())
        {
            var pR1 = RayLineCrossWithEdge(currShape, otherShape, rec, () => { return false; });
            if (pR1) res.Remove(rec);
        }

        if (res.Count > 0)
        {
            foreach (var rec in res.ToArray())
            {
                var pR2 = RayLineCrossWithEdge(currShape, otherShape, rec, () => { return true; });
                if (pR2) res.Remove(rec);
            }
        }


        return res.Count == 0;
    }


    /// <summary>
    /// Runs the edge test from otherShape's side on fresh records built for otherShape. If that
    /// leaves records unplaced, res is replaced by records rebuilt for currShape from the remaining
    /// ones. The result is false on every path.
    /// </summary>
    private bool OtherRaylineCrossWithCurrEdgeLine(IShape currShape, IShape otherShape, List<ElementCoordsRec> res)
    {
        var sourceRecs = new List<ElementCoordsRec>();
        foreach (var rec in res)
        {
            sourceRecs.Add(new ElementCoordsRec(otherShape, rec.Line));
        }


        var otherResult = RayLineCrossWithEdgeLine(otherShape, currShape, sourceRecs);
        if (!otherResult)
        {
            res.Clear();
            foreach (var rec in sourceRecs)
            {
                res.Add(new ElementCoordsRec(currShape, rec.Line));
            }
        }


        return false;
    }

    //注意先延长射线线段3x，找到垂线才将点保存即可，否则没有必要保存点  66 平行线
    private bool RayLineCrossWithEdge(IShape currShape, IShape otherShape, ElementCoordsRec rec,
        Func<bool> GetOppsite)
    {
        // Tests one record: a ray from its end on currShape toward otherShape, normal or opposite
        // as GetOppsite says, against otherShape's edge lines. On a hit the far end is anchored at
        // the hit and the bends are cleared, giving a straight line; with the opposite ray the
        // near end also moves to the ray's start.
        var ep = rec.IsSrcConn ? rec.Line.Start : rec.Line.End;
        if (ep == null) return false;
        var rayLine = currShape.CrossInfer.GetRayLine(otherShape, ep, GetOppsite());
        if (rayLine == null) return false;
        var crossPoint = GetCrossPoint(otherShape.CrossInfer.GetEdgeLine(currShape), rayLine);
        if (crossPoint != ExtendClass.EmptyPoint)
        {
            //就是端口射线没有和端口所属图形相交, 但是端口也存在至少一边包围端口所属图形的情况改为边的关系
            var currPs = otherShape as Port;
            // For a port attached to something other than the canvas, a hit reached through the
            // port's parent outline is rejected.
            if (currPs != null && !(currPs.AttachElem is Canvas) && otherShape.AttachElem != null)
            {
                var res = GeoToolkit.GetCrossPoint(((IShape)otherShape.AttachElem).GetScenePos(), rayLine.StartPoint,
                    crossPoint);
                if (res != ExtendClass.EmptyPoint) return false;
            }

            var isOppsite = GetOppsite();
            if (isOppsite) SetEndPointInfo(currShape, ep, rayLine.StartPoint);
            var oep = ep.GetOtherEndPoint();
            if (oep != null)
            {
                SetEndPointInfo(otherShape, oep, crossPoint);
                SetLineBorderPoints(ep.Line, Array.Empty<Point>());
            }

            return true;
        }
        else return false;
    }

    /// <summary>
    /// Nearest hit of the ray against a set of segments: with two hits the one closer to the ray
    /// start, with one that hit, and with none or more than two EmptyPoint.
    /// </summary>
    private Point GetCrossPoint(RayLine[] edgeLines, RayLine rayline)
    {
        var list = new List<Point>();
        foreach (var ep1 in edgeLines)
        {
            var p = GeoToolkit.IntersectLineSegments(ep1.StartPoint, ep1.EndPoint, rayline.StartPoint, rayline.EndPoint);
            if (p != ExtendClass.EmptyPoint)
                list.Add(p);
        }

        if (list.Count == 2)
        {
            return GeoToolkit.GetDistance(rayline.StartPoint, list[0]) < GeoToolkit.GetDistance(rayline.StartPoint, list[1])
                ? list[0]
                : list[1];
        }

        if (list.Count == 1) return list[0];
        return ExtendClass.EmptyPoint;
    }

    #endregion

    #region  射线和射线的相交

    /// <summary>
    /// Rays from every near end are matched against rays from otherShape. If lines are left and
    /// both shapes are ports on different parents, it stops there; otherwise it tries again with
    /// the opposite rays.
    /// </summary>
    private bool RayLineCrossWithRayLine(IShape currShape, IShape otherShape, List<ElementCoordsRec> res)
    {
        var currRayLines = new List<RayLine>();
        foreach (var rec in res)
        {
            var ep1 = rec.IsSrcConn ? rec.Line.Start : rec.Line.End;
            if (ep1 != null)
            {
                var rayLine = currShape.CrossInfer.GetRayLine(otherShape, ep1, false);
                currRayLines.Add(rayLine);
            }
        }

        var found = RayLineCrossRayLine(currShape, otherShape, currRayLines, res);
        if (!found)
        {
            if (currShape is Port port && otherShape is Port otherPort)
            {
                if (port.Parent != otherPort.Parent) return false;
            }

            //继续寻找另一条射线
            currRayLines.Clear();
            foreach (var rec in res)
            {
                var ep1 = rec.IsSrcConn ? rec.Line.Start : rec.Line.End;
                if (ep1 != null)
                {
                    var rayLine = currShape.CrossInfer.GetRayLine(otherShape, ep1, true);
                    if (rayLine != null) currRayLines.Add(rayLine);
                }
            }

            found = RayLineCrossRayLine(currShape, otherShape, currRayLines, res);
        }

        return found;
    }

    /// <summary>
    /// Groups records by the border of otherShape whose single probe ray their own ray crosses,
    /// storing each record's ray in its Tag, then routes each group with as many rays on that
    /// border as the group has records. Routed records are removed from res.
    /// </summary>
    private bool RayLineCrossRayLine(IShape currShape, IShape otherShape, List<RayLine> currRayLines,
        List<ElementCoordsRec> res)
    {
        var indexList = otherShape.CrossInfer.GetBorderNo();
        var dic = new Dictionary<int, List<ElementCoordsRec>>();
        foreach (var index in indexList)
        {
            var otherRayLine = otherShape.CrossInfer.GetRayLines(currShape, index, 1); //公用点唯一
            if (otherRayLine.Count == 0) continue;
            var recs = new List<ElementCoordsRec>();
            var rayLines = new List<RayLine>();
            for (int i = 0; i < currRayLines.Count; i++)
            {
                if (GetCrossPoint(currRayLines[i], otherRayLine[0]) != ExtendClass.EmptyPoint)
                {
                    res[i].Tag = currRayLines[i];
                    recs.Add(res[i]);
                    rayLines.Add(currRayLines[i]);
                }
            }

            if (recs.Count != 0)
            {
                dic.Add(index, recs);
                currRayLines.Except(rayLines);
            }

            if (currRayLines.Count == 0)
                break;
        }


        var latticeIndex = GetLatticeIndex(currShape.GetScenePos(), otherShape.GetScenePos());
        foreach (var index in dic.Keys)
        {
            var rayLines = new List<RayLine>(dic[index].Count);
            foreach (var rec in dic[index])
            {
                var ray = rec.Tag as RayLine;
                if (ray != null) rayLines.Add(ray);
            }

            RayLineCrossRayLine(currShape, otherShape, rayLines, dic[index], index, latticeIndex);
            foreach (var temp in dic[index])
            {
                res.Remove(temp);
            }
        }

        return res.Count == 0;
    }

    /// <summary>
    /// Pairs each of currShape's rays with one on otherShape's edge, in reverse order for the
    /// diagonal regions 0 and 7, and joins each crossing pair with one elbow. Example: a ray right
    /// from (0,0) and one up from (50,40) meet at (50,0), giving [(0,0),(50,0),(50,40)] and the
    /// stored bend (50,0). Pairs that do not meet are skipped, and the method returns true
    /// regardless.
    /// </summary>
    private bool RayLineCrossRayLine(IShape currShape, IShape otherShape, List<RayLine> currRayLines,
        List<ElementCoordsRec> res, int edgeIndex,
        int lattIndex)
    {
        var otherRayLines = otherShape.CrossInfer.GetRayLines(currShape, edgeIndex, res.Count);
        if (lattIndex == 0 || lattIndex == 7) otherRayLines.Reverse();
        for (int i = 0; i < currRayLines.Count; i++)
        {
            var p = GetCrossPoint(currRayLines[i], otherRayLines[i]);
            if (p != ExtendClass.EmptyPoint)
            {
                Point[] ps;
                if (res[i].IsSrcConn)
                    ps = new Point[] { currRayLines[i].StartPoint, p, otherRayLines[i].StartPoint };
                else
                    ps = new Point[] { otherRayLines[i].StartPoint, p, currRayLines[i].StartPoint };
                SetLineBorderPoints(res[i].Line, ps);
                var ep = res[i].Line.Start;
                var ep1 = res[i].Line.End;
                if (ep != null && ep1 != null)
                {
                    if (res[i].IsSrcConn)
                    {
                        SetEndPointInfo(currShape, ep, ps[0]);
                        SetEndPointInfo(otherShape, ep1, ps[^1]);
                    }
                    else
                    {
                        SetEndPointInfo(currShape, ep1, ps[^1]);
                        SetEndPointInfo(otherShape, ep, ps[0]);
                    }
                }
            }
        }

        return true;
    }

    #endregion

    #region  射线和边线的相交

    //原本逻辑是大于三个点的返回空， 现在改为大于零个点的就返回空， 如果是这里面某个射线导致的发生交点既GetLinePointsWhenIsTrg section方法有报错
    private bool RayLineCrossWithOutLine(IShape currShape, IShape otherShape, List<ElementCoordsRec> res)
    {
        // For each record, a route turning onto one of otherShape's outer lines is tried with the
        // normal ray, then with the opposite ray; placed records are removed.
        foreach (var rec in res.ToArray())
        {
            var ep = rec.IsSrcConn ? rec.Line.Start : rec.Line.End;
            if (ep == null) continue;
            var rayline = currShape.CrossInfer.GetRayLine(otherShape, ep);
            if (rayline != null)
            {
                //判断是否不考虑垂线和射线交点情况， 就是直接射线和外边线的交点
                var found = GetOutlineWhenRayLineCrossWithOutLine(currShape, otherShape, rec, ep, rayline);
                if (!found)
                {
                    rayline = currShape.CrossInfer.GetRayLine(otherShape, ep, true);
                    if (rayline != null)
                        found = GetOutlineWhenRayLineCrossWithOutLine(currShape, otherShape, rec, ep, rayline);
                }

                if (found) res.Remove(rec);
            }
        }

        return res.Count == 0;
    }

    /// <summary>
    /// Outer lines come from otherShape's CrossInfer for the ray out of the far end. The first
    /// outer line the near ray meets gives the route, provided otherShape is attached to a shape;
    /// for a port whose parent does not contain currShape, routes crossing that parent's shrunk
    /// outline are skipped.
    /// </summary>
    private bool GetOutlineWhenRayLineCrossWithOutLine(IShape currShape, IShape otherShape, ElementCoordsRec rec,
        IEndPoint ep, RayLine rayline)
    {
        var oep = ep.GetOtherEndPoint();
        if (oep == null) return false;
        var otherRayLine = otherShape.CrossInfer.GetRayLine(currShape, oep);
        if (otherRayLine == null) return false;
        var lines = otherShape.CrossInfer.GetOutLine(currShape, otherRayLine);
        foreach (var line in lines)
        {
            var p = GetCrossPoint(rayline, line);
            if (p != ExtendClass.EmptyPoint && otherShape.AttachElem is IShape otherAttach)
            {
                var currRayInfo = new RaylineInfo(rayline, otherRayLine, line, RayLine.Empty, RayLine.Empty, p);
                if (otherShape is IPort && !otherAttach.GetSceneRectangle().Contains(currShape.GetSceneRectangle()))
                {
                    var attachRect = otherAttach.GetSceneRectangle();
                    attachRect = attachRect.Inflate(-1);
                    var attachPts = GeoToolkit.GetPoints(attachRect);
                    if (GeoToolkit.GetCrossPoints(attachPts, currRayInfo.GetPoints(false).ToArray()).Length != 0)
                        continue;
                }

                SetLineAndEndPointInfo(currShape, rec, currRayInfo);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Places each record whose ray reaches a parallel of one of otherShape's outer lines, and
    /// removes it.
    /// </summary>
    private bool RayLineCrossWithPalLine(IShape currShape, IShape otherShape, List<ElementCoordsRec> res)
    {
        foreach (var rec in res.ToArray())
        {
            var info = RayLineCrossWithPalLine(currShape, otherShape, rec);
            if (info != null)
            {
                SetLineAndEndPointInfo(currShape, rec, info);
                res.Remove(rec);
            }
        }

        return res.Count == 0;
    }

    /// <summary>
    /// Tries the normal and the opposite ray; when both give a route, the shorter by
    /// GeoToolkit.GetDistance over its points wins.
    /// </summary>
    private RaylineInfo RayLineCrossWithPalLine(IShape currShape, IShape otherShape, ElementCoordsRec rec)
    {
        List<RaylineInfo> infos = new List<RaylineInfo>();
        var ep = rec.IsSrcConn ? rec.Line.Start : rec.Line.End;
        if (ep == null) return null;
        var rayLine = currShape.CrossInfer.GetRayLine(otherShape, ep, false);
        var res = GetPointWhenRayLineCrossWithPalLine(currShape, otherShape, rayLine, ep, false);
        if (res != null) infos.Add(res);
        var rayLine1 = currShape.CrossInfer.GetRayLine(otherShape, ep, true);
        if (rayLine1 != null)
        {
            res = GetPointWhenRayLineCrossWithPalLine(currShape, otherShape, rayLine1, ep, true);
            if (res != null) infos.Add(res);
        }

        if (infos.Count == 2)
        {
            //哪个距离更近，就选择那个好……（排除一下错除的那个……）
            return GeoToolkit.GetDistance(infos[0].GetPoints(false).ToArray()) <
                   GeoToolkit.GetDistance(infos[1].GetPoints(false).ToArray())
                ? infos[0]
                : infos[1];
        }

        if (infos.Count == 1) return infos[0];
        return null;
    }

    /// <summary>
    /// For each outer line of the far end, the ray is tested against that line's parallel; with two
    /// hits the one nearer the ray start is kept.
    /// </summary>
    private RaylineInfo GetPointWhenRayLineCrossWithPalLine(IShape currShape, IShape otherShape, RayLine rayline,
        IEndPoint ep, bool oppsiteRayLine)
    {
        List<RaylineInfo> infos = new List<RaylineInfo>(2);
        var oep = ep.GetOtherEndPoint();
        if (oep == null) return null;
        var otherRay = otherShape.CrossInfer.GetRayLine(currShape, oep);
        if (otherRay == null) return null;
        var lines = otherShape.CrossInfer.GetOutLine(currShape, otherRay);
        foreach (var line in lines)
        {
            var parallel = otherShape.CrossInfer.GetParallelLine(currShape, line);
            if (parallel != null)
            {
                var p = GetCrossPoint(rayline, parallel);
                if (p != ExtendClass.EmptyPoint)
                {
                    infos.Add(new RaylineInfo(rayline, otherRay, line, parallel, RayLine.Empty, p));
                }
            }
        }

        if (infos.Count == 2)
        {
            if (GeoToolkit.GetDistance(rayline.StartPoint, infos[0].CrossPoint) <
                GeoToolkit.GetDistance(rayline.StartPoint, infos[1].CrossPoint))
            {
                return infos[0];
            }
            else
            {
                return infos[1];
            }
        }
        else if (infos.Count == 1)
        {
            return infos[0];
        }

        return null;
    }

    /// <summary>
    /// Two close facing ports get a fixed detour; otherwise a route through the far shape's
    /// opposite lines is tried.
    /// </summary>
    private bool RaylineCrosswWithOppsiteLine(IShape currShape, IShape otherShape, List<ElementCoordsRec> res)
    {
        foreach (var rec in res.ToArray())
        {
            if (PortIsCross(currShape, otherShape) && GetPointWhenRayLineCrossWithOppsiteLineShortDis(currShape, otherShape, rec))
            {
                res.Remove(rec);
            }
            else
            {
                var info = RaylineCrosswWithOppsiteLine(currShape, otherShape, rec);
                if (info != null) //是否射线和对端的零头相交
                {
                    SetLineAndEndPointInfo(currShape, rec, info);
                    res.Remove(rec);
                }
            }
        }

        return res.Count == 0;
    }

    /// <summary>
    /// Normal ray first, the opposite ray only when that finds nothing.
    /// </summary>
    private RaylineInfo RaylineCrosswWithOppsiteLine(IShape currShape, IShape otherShape, ElementCoordsRec rec)
    {
        var ep = rec.IsSrcConn ? rec.Line.Start : rec.Line.End;
        if (ep != null)
        {
            var rayLine = currShape.CrossInfer.GetRayLine(otherShape, ep, false);
            var res = GetPointWhenRayLineCrossWithOppsiteLine(currShape, otherShape, rayLine, ep);
            if (res == null)
            {
                rayLine = currShape.CrossInfer.GetRayLine(otherShape, ep, true);
                if (rayLine != null)
                {
                    res = GetPointWhenRayLineCrossWithOppsiteLine(currShape, otherShape, rayLine, ep);
                }
            }

            return res;
        }

        return null;
    }

    /// <summary>
    /// Follows each outer line to its parallel and that parallel's opposite line, which the ray
    /// must meet; with two candidates the shorter route wins.
    /// </summary>
    private RaylineInfo GetPointWhenRayLineCrossWithOppsiteLine(IShape currShape, IShape otherShape,
        RayLine rayline, IEndPoint ep)
    {
        List<RaylineInfo> infos = new List<RaylineInfo>(2);
        var oep = ep.GetOtherEndPoint();
        if (oep == null) return null;
        var otherRay = otherShape.CrossInfer.GetRayLine(currShape, oep);
        if (otherRay == null) return null;

        var lines = otherShape.CrossInfer.GetOutLine(currShape, otherRay);
        foreach (var line in lines)
        {
            var parallel = otherShape.CrossInfer.GetParallelLine(currShape, line);
            if (parallel == null || parallel == RayLine.Empty) continue;
            
            var oppsite = otherShape.CrossInfer.GetOppsiteLine(parallel);
            if (oppsite == null || oppsite == RayLine.Empty) continue;
            
            var p = GetCrossPoint(rayline, oppsite);
            if (p != ExtendClass.EmptyPoint)
            {
                infos.Add(new RaylineInfo(rayline, otherRay, line, parallel, oppsite, p));
            }
        }

        if (infos.Count == 2)
        {
            if (GeoToolkit.GetDistance(infos[0].GetPoints(false).ToArray()) <
                GeoToolkit.GetDistance(infos[1].GetPoints(false).ToArray()))
            {
                return infos[0];
            }
            else
            {
                return infos[1];
            }
        }
        else if (infos.Count == 1)
        {
            return infos[0];
        }

        return null;
    }

    #endregion
    #region 射线和射线穿过另一个图形的处理

    /// <summary>
    /// True when both are ports on opposite borders and the gap between their facing sides is below
    /// the fixed 30. Example: current port on border 1 with its right side at X 200 and the other's
    /// left side at X 220 give a gap of 20, so true.
    /// </summary>
    private bool PortIsCross(IShape currShape, IShape otherShape)
    {
        if (currShape is IPort currPort && otherShape is IPort otherPort && (currPort.BorderNo + 2) % 4 ==otherPort.BorderNo)
        {
            var currPs = currPort.GetScenePos();
            var otherPs = otherPort.GetScenePos();
            int length = 30;
            double val = 0;
            if (currPort.BorderNo == 1 || currPort.BorderNo == 3)
            {
                if (currPort.BorderNo ==1)
                {
                    val = Math.Abs(currPs[1].X - otherPs[0].X);
                }
                else
                {
                    val = Math.Abs(currPs[0].X - otherPs[1].X);
                }
                
            }
            else
            {
                if (currPort.BorderNo == 0)
                {
                    val = Math.Abs(currPs[0].Y - otherPs[3].Y);
                }
                else
                {
                    val = Math.Abs(currPs[3].Y - otherPs[0].Y);
                }
            }
            return val < length;

        };
        return false;
    }
    
    /// <summary>
    /// Builds a six-point detour between two ports: a stub of 20 out of each end along its border,
    /// joined halfway between the two centers. Example for border 1: ends (200,50) and (220,90),
    /// centers at Y 40 and 100 give (200,50), (220,50), (220,70), (200,70), (200,90), (220,90).
    /// Both ends are set; the far end point must exist.
    /// </summary>
    private bool GetPointWhenRayLineCrossWithOppsiteLineShortDis(IShape currShape, IShape otherShape, ElementCoordsRec rec)
    {
        int length = 20;
        if (currShape is not IPort currPort || otherShape is not IPort otherPort) return false;
        var ep = rec.IsSrcConn ? rec.Line.Start : rec.Line.End;
        var currShapeCenter = currShape.Center; //拿中心位置判断
        var otherShapeCenter = otherShape.Center;
        var currPt = ep.GetCrossPoint();
        var otherPt = ep.GetOtherEndPoint().GetCrossPoint();
        Point firstPt;
        Point secondPt;
        Point thirdPt;
        Point forthPt;
                    
        switch (currPort.BorderNo)
        {
            case 1 :
            case 3 :
                var middleValue = (currShapeCenter.Y + otherShapeCenter.Y) / 2;
                if (currPort.BorderNo == 1)
                {
                    firstPt = new Point(currPt.X + length, currPt.Y);
                    forthPt = new Point(otherPt.X - length, otherPt.Y);
                    
                }
                else
                {
                    firstPt = new Point(currPt.X - length, currPt.Y);
                    forthPt = new Point(otherPt.X + length, otherPt.Y);
                }
                secondPt = new Point(firstPt.X, middleValue);
                thirdPt = new Point(forthPt.X, middleValue);
                break;
            default :
                var val = (currShapeCenter.X + otherShapeCenter.X) / 2;
                if (currPort.BorderNo == 0)
                {
                    firstPt = new Point(currPt.X, currPt.Y - length);
                    forthPt = new Point(otherPt.X, otherPt.Y + length);
                }
                else
                {
                    firstPt = new Point(currPt.X, currPt.Y + length);
                    forthPt = new Point(otherPt.X, otherPt.Y - length);
                }

                secondPt = new Point(val, firstPt.Y);
                thirdPt = new Point(val, forthPt.Y);
                break;
        }
        var pts = new List<Point>(6)
        {
            currPt,
            firstPt,
            secondPt,
            thirdPt,
            forthPt,
            otherPt
        }; 
        SetLineAndEndPointInfo(currShape, rec, pts.ToArray());
        return true;
    }


    /// <summary>
    /// Finds how a ray from currShape reaches otherShape, trying in turn a direct edge hit (two
    /// points), a meeting with the far end's ray whose last leg misses currShape (three), an outer
    /// line (four), a parallel (five) and an opposite line (six). Lists start at the ray's start;
    /// the longer ones end at the far ray's start; empty means no fit.
    /// </summary>
    private Point[] RaylineCrossWithTargetCascadeLine(IShape currShape, IShape otherShape, RayLine rayline,
        ElementCoordsRec rec)
    {
        Point[] ptsInfo = Array.Empty<Point>();
        var crossPoint = GetCrossPoint(otherShape.CrossInfer.GetEdgeLine(currShape), rayline);
        if (crossPoint != ExtendClass.EmptyPoint) ptsInfo = new Point[] { rayline.StartPoint, crossPoint };
        if (ptsInfo.IsNotEmpty()) return ptsInfo;
        var ep = rec.IsSrcConn ? rec.Line.End : rec.Line.Start;
        if (ep == null) return Array.Empty<Point>();
        var otherRayline = otherShape.CrossInfer.GetRayLine(currShape, ep);
        crossPoint = GetCrossPoint(rayline, otherRayline);
        if (crossPoint != ExtendClass.EmptyPoint)
        {
            if (!IsLineCrossWithShape(currShape, crossPoint, otherRayline.StartPoint))
                ptsInfo = new Point[] { rayline.StartPoint, crossPoint, otherRayline.StartPoint };
        }

        if (ptsInfo.IsNotEmpty()) return ptsInfo;

        //外线
        var otherOutlines = otherShape.CrossInfer.GetOutLine(currShape, otherRayline);
        foreach (var otherOutline in otherOutlines)
        {
            crossPoint = GetCrossPoint(rayline, otherOutline);
            if (crossPoint != ExtendClass.EmptyPoint)
            {
                if (IsLineCrossWithShape(currShape, crossPoint, otherOutline.StartPoint))
                {
                    continue;
                }

                ptsInfo = new Point[] { rayline.StartPoint, crossPoint, otherOutline.StartPoint, otherRayline.StartPoint };
                break;
            }
        }

        if (ptsInfo.IsNotEmpty()) return ptsInfo;
        ptsInfo = RaylineCrossWithParline(currShape, otherShape, otherRayline, otherOutlines, rayline);
        if (ptsInfo.IsNotEmpty()) return ptsInfo;
        ptsInfo = RaylineCrossWithOppsiteline(currShape, otherShape, otherRayline, otherOutlines, rayline);
        return ptsInfo;
    }

    /// <summary>
    /// Each parallel the ray meets is kept unless the leg from the parallel's start to the hit cuts
    /// currShape; the hit nearer the ray start wins.
    /// </summary>
    private Point[] RaylineCrossWithParline(IShape currShape, IShape otherShape, RayLine otherRayline,
        RayLine[] otherOutlines, RayLine rayline)
    {
        List<RaylineInfo> infos = new List<RaylineInfo>();
        foreach (var line in otherOutlines)
        {
            //射线下的平行线
            var parallel = otherShape.CrossInfer.GetParallelLine(currShape, line);
            if (parallel == null) continue;
            var cp = GetCrossPoint(rayline, parallel);
            if (cp != ExtendClass.EmptyPoint)
            {
                //判断使用的平行线有四种共存的情况，需加以区分区别1， parallel相交， currShape也和parallel
                if (IsLineCrossWithShape(currShape, parallel.StartPoint, cp))
                {
                    continue;
                }

                infos.Add(new RaylineInfo(rayline, otherRayline, line, parallel, RayLine.Empty, cp));
            }
        }

        RaylineInfo info = null;
        if (infos.Count == 2)
            info = GeoToolkit.GetDistance(rayline.StartPoint, infos[0].CrossPoint) <
                   GeoToolkit.GetDistance(rayline.StartPoint, infos[1].CrossPoint)
                ? infos[0]
                : infos[1];
        else if (infos.Count == 1)
            info = infos[0];
        if (info != null)
            return new Point[]
                { rayline.StartPoint, info.CrossPoint, info.OtherParaline.StartPoint, info.OtherOutline.StartPoint, info.OtherRayline.StartPoint };

        return Array.Empty<Point>();
    }

    /// <summary>
    /// As the parallel case, but via the opposite line, and the leg check applies only when
    /// currShape is a port.
    /// </summary>
    private Point[] RaylineCrossWithOppsiteline(IShape currShape, IShape otherShape, RayLine otherRayline,
        RayLine[] otherOutlines, RayLine rayline)
    {
        List<RaylineInfo> infos = new List<RaylineInfo>();
        //首先判断射线和对端零头是不是相交
        foreach (var line in otherOutlines)
        {
            if (line == null) continue;
            var parallel = otherShape.CrossInfer.GetParallelLine(currShape, line);
            if (parallel == null) continue;
            var oppsite = otherShape.CrossInfer.GetOppsiteLine(parallel);
            if (oppsite == null) continue;
            var cp = GetCrossPoint(rayline, oppsite);
            if (cp != ExtendClass.EmptyPoint)
            {
                if (currShape is IPort) //端口的情况下， 延长线和端口外框没有相交需要单行单独处理 
                {
                    if (IsLineCrossWithShape(currShape, oppsite.StartPoint, cp))
                    {
                        continue;
                    }
                }
                
                infos.Add(new RaylineInfo(rayline, otherRayline, line, parallel, oppsite, cp));
            }
        }
        RaylineInfo info = null;
        if (infos.Count == 2)
            info = GeoToolkit.GetDistance(rayline.StartPoint, infos[0].CrossPoint) <
                   GeoToolkit.GetDistance(rayline.StartPoint, infos[1].CrossPoint)
                ? infos[0]
                : infos[1];
        else if (infos.Count == 1)
            info = infos[0];
        if (info != null)
            return new Point[]
            {
                rayline.StartPoint, info.CrossPoint, info.OtherOppsiteline.StartPoint, info.OtherParaline.StartPoint,
                info.OtherOutline.StartPoint, info.OtherRayline.StartPoint
            };

        return Array.Empty<Point>();
    }

    #endregion

    #region 边缘线相交

    /// <summary>
    /// Chain made of the outer line alone.
    /// </summary>
    private bool OutlineCrossWithOtherShape(IShape currShape, IShape otherShape, List<ElementCoordsRec> res)
    {
        return CrossWithOtherShape(currShape, otherShape, res, (outline) =>
        {
            return new RayLine[] { outline };
        });
    }

    /// <summary>
    /// Chain of the outer line plus currShape's parallel line when one exists.
    /// </summary>
    private bool ParlineCrossWithOtherShape(IShape currShape, IShape otherShape, List<ElementCoordsRec> res)
    {
        //1.parline 为空情况下 就是直接射线和外边线的交点
        return CrossWithOtherShape(currShape, otherShape, res, (outline) =>
        {
            var parline = currShape.CrossInfer.GetParallelLine(otherShape, outline);
            if (parline != null) return new RayLine[] { outline, parline };
            return new RayLine[] { outline };
            //2.parline 不为空情况下直接射线和平行线的交点
        });
    }

    /// <summary>
    /// Chain of currShape's outer, parallel and opposite lines, cut short where one is missing.
    /// </summary>
    private bool OppsiteCrossWithOtherShape(IShape currShape, IShape otherShape, List<ElementCoordsRec> res)
    {
        //0平行线基线上的不同的射线和射线零头平行线A外部的外边线的交点
        return CrossWithOtherShape(currShape, otherShape, res, (outline) =>
        {
            var prartLine = currShape.CrossInfer.GetParallelLine(otherShape, outline);
            if (prartLine == null) return new RayLine[] { outline };
            var oppsiteLine = currShape.CrossInfer.GetOppsiteLine(prartLine); //继续判断是否能和射线的零头的平行线相交
            if (oppsiteLine == null) return new RayLine[] { outline, prartLine };
            return new RayLine[] { outline, prartLine, oppsiteLine };
        });
        //3射线零头平行线上的射线查过射线零头的平行线
    }

    //GetCascadeLine有可能为空,就是上方的else方法，射线直接和外边线的交点
    private bool CrossWithOtherShape(IShape currShape, IShape otherShape, List<ElementCoordsRec> res,
        Func<RayLine, RayLine[]> GetCascadeLine)
    {
        // For each record, every outer line of currShape yields a chain; its last line is cast at
        // otherShape, and a found route is the near ray start, the starts of the earlier chain
        // lines, then the found points. Two candidates: the shorter wins; more than two: none is
        // used.
        var ptsInfos = new List<Point[]>();
        foreach (var rec in res.ToArray())
        {
            ptsInfos.Clear();
            var ep = rec.IsSrcConn ? rec.Line.Start : rec.Line.End;
            if (ep == null) continue;
            var rayLine = currShape.CrossInfer.GetRayLine(otherShape, ep, false);
            var lines = currShape.CrossInfer.GetOutLine(otherShape, rayLine); //当前垂直线为空的情况下
            foreach (var line in lines)
            {
                var cLines = GetCascadeLine(line);
                if (cLines.IsEmpty()) continue;
                var cLine = cLines[^1];
                var pts = RaylineCrossWithTargetCascadeLine(currShape, otherShape, cLine, rec);
                if (pts.IsNotEmpty())
                {
                    var pList = new List<Point>(pts.Length + 1);
                    pList.Add(rayLine.StartPoint);
                    if (cLines.IsNotEmpty())
                    {
                        for (int i = 0; i < cLines.Length - 1; i++)
                        {
                            pList.Add(cLines[i].StartPoint);
                        }
                    }

                    pList.AddRange(pts);
                    ptsInfos.Add(pList.ToArray());
                }
            }

            Point[] info = Array.Empty<Point>(); 
            if (ptsInfos.Count == 2)
            {
                info = GeoToolkit.GetDistance(ptsInfos[0]) < GeoToolkit.GetDistance(ptsInfos[1])
                    ? ptsInfos[0]
                    : ptsInfos[1];
            }
            else if (ptsInfos.Count == 1)
            {
                info = ptsInfos[0];
            }

            if (info.IsNotEmpty())
            {
                SetLineAndEndPointInfo(currShape, rec, info);
                res.Remove(rec);
            }
        }

        return res.Count == 0;
    }

    #endregion

    #region 端口相关发生交差的情况处理

    /// <summary>
    /// Port-side chain with no extra lines: the far ray, then an outer line.
    /// </summary>
    public bool OtherOutLineWithCurrShapeEdge(IShape currShape, Port otherPort, List<ElementCoordsRec> res)
    {
        return RayLineLineWithCurrShapeEdge(currShape, otherPort, res, (outline) => { return new List<RayLine>(); });
    }

    /// <summary>
    /// Port-side chain extended by the outer line's parallel, or none when there is no parallel.
    /// </summary>
    public bool OtherParLineWithCurrShapeEdge(IShape currShape, Port otherPort, List<ElementCoordsRec> res)
    {
        return RayLineLineWithCurrShapeEdge(currShape, otherPort, res, (outline) =>
        {
            var parline = otherPort.CrossInfer.GetParallelLine(currShape, outline);
            if (parline == null) return new List<RayLine>();
            return new List<RayLine>(new RayLine[] { parline });
        });
    }

    /// <summary>
    /// Port-side chain extended by the parallel and its opposite line, cut short where either is
    /// missing.
    /// </summary>
    public bool OtherOppsiteLineWithCurrShapeEdge(IShape currShape, Port otherPort, List<ElementCoordsRec> res)
    {
        return RayLineLineWithCurrShapeEdge(currShape, otherPort, res, (outline) =>
        {
            var parline = otherPort.CrossInfer.GetParallelLine(currShape, outline);
            if (parline == null) return new List<RayLine>();
            var oppsiteline = otherPort.CrossInfer.GetOppsiteLine(parline);
            if (oppsiteline == null) return new List<RayLine>(new RayLine[] { parline });
            return new List<RayLine>(new RayLine[] { parline, oppsiteline });
        });
    }

    /// <summary>
    /// Works from the port's side: the far end's ray, an outer line, and optional parallel or
    /// opposite lines form a chain. The last line must cross currShape's outline exactly twice, and
    /// the nearer crossing ends the route. The list is reversed so it runs from currShape.
    /// </summary>
    private bool RayLineLineWithCurrShapeEdge(IShape currShape, Port otherPort, List<ElementCoordsRec> res,
        Func<RayLine, List<RayLine>> GetRayLines)
    {
        var ps = currShape.GetScenePos();
        foreach (var rec in res.ToArray())
        {
            var infos = new List<Point[]>();
            var ep = rec.IsSrcConn ? rec.Line.End : rec.Line.Start;
            if (ep == null) continue;
            var rayline = otherPort.CrossInfer.GetRayLine(currShape, ep);
            if (rayline == null) continue;
            var pRayLines = otherPort.CrossInfer.GetOutLine(currShape, rayline);
            foreach (var pRayline in pRayLines)
            {
                var rayLines = GetRayLines(pRayline);
                // Two inserts at index 0 leave the order: far ray, outer line, then the extra
                // lines.
                rayLines.Insert(0, pRayline);
                rayLines.Insert(0, rayline);
                var cascadeRayline = rayLines[^1];
                Point cp = ExtendClass.EmptyPoint;
                var pts = GeoToolkit.GetCrossPoints(ps, new Point[] { cascadeRayline.StartPoint, cascadeRayline.EndPoint });
                if (pts.Length == 2)
                {
                    cp = GeoToolkit.GetDistance(cascadeRayline.StartPoint, pts[0]) <
                         GeoToolkit.GetDistance(cascadeRayline.StartPoint, pts[1])
                        ? pts[0]
                        : pts[1];
                }
                
                if (cp != ExtendClass.EmptyPoint)
                {
                    var list = rayLines.Select(s => s.StartPoint).ToList();
                    list.Add(cp);
                    list.Reverse();
                    infos.Add(list.ToArray());
                }
            }

            // Two candidates: the shorter wins; any count other than one or two leaves the record
            // for the next step.
            if (infos.Count == 2)
            {
                var info = GeoToolkit.GetDistance(infos[0]) < GeoToolkit.GetDistance(infos[1])
                    ? infos[0]
                    : infos[1];
                SetLineAndEndPointInfo(currShape, rec, info);
                res.Remove(rec);
            }
            else if (infos.Count == 1)
            {
                SetLineAndEndPointInfo(currShape, rec, infos[0].ToArray());
                res.Remove(rec);
            }
        }

        return res.Count == 0;
    }

    #endregion

    #endregion
}
