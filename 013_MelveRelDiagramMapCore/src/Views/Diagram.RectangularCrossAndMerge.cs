/*
 * Reshapes the point lists of right-angled connector lines while a line, one of its segments or
 * one of its endpoints is dragged. Each drag carries a MovedElement with the original points, a
 * working NewPoints list and the indices of the moved points. The methods rewrite NewPoints so
 * that end segments stop on the border of the source or target shape instead of entering it, and
 * so that moved segments snap to nearby bends. ModifyRectangularSegmentAndPoint then commits the
 * interior bends through UpdateBorderPoints, processes both ends, merges collinear bends, and
 * resets the endpoints of lines attached to this line. m_downHitTest and m_moveHitTest decide
 * which extra bend is dropped and which shape captures a dragged end.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using AvPoint = Avalonia.Point;
using Rectangle = MelveRel.DiagramMap.Core.Model.Shape.Rectangle;

namespace MelveRel.DiagramMap.Core.Views {

  public partial class Diagram : UserControl, IDiagram, IDiagramProperty, IDiagramFun, IDisposable {

    /// <summary>
    /// Returns true when the moved segment touches an end attached to a port. That is the case when
    /// the first moved point is index 0 and the source is a port, or when the second moved point is
    /// the last scene point and the target is a port. Non-line elements give false.
    /// </summary>
    private bool MoveSegmentIsPort(MovedElement movEle) {
      ILine line = movEle.Element as ILine;
      if (line != null) {
        if (line.GetSourceElement() is IPort && movEle.MovedPoints[0].Index == 0)
          return true;
        if (line.GetTargetElement() is IPort && movEle.MovedPoints[1].Index == line.GetScenePos().Length - 1)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Starts from the mouse Y for a horizontal segment or the mouse X for a vertical one. When the
    /// segment's end sits on a port, the value is clamped into that port. The source end is checked
    /// first, and the target end only when the source test fails.
    /// </summary>
    private double GetValueWhenConnEPIsPort(MovedElement movEle, AvPoint mousePt, bool lineIsHor) {
      double value = lineIsHor ? mousePt.Y : mousePt.X;
      ILine line = movEle.Element as ILine;
      if (line != null) {
        IPort port = line.GetSourceElement() as IPort;
        if (port != null && movEle.MovedPoints[0].Index == 0) {
          value = GetValue((IShape)port, value, lineIsHor);
        } else {
          port = line.GetTargetElement() as IPort;
          if (port != null && movEle.MovedPoints[1].Index == line.GetScenePos().Length - 1) {
            value = GetValue((IShape)port, value, lineIsHor);
          }
        }
      }
      return value;
    }

    /// <summary>
    /// Clamps the value to lie 1 unit inside the shape. It reads ps[0]→ps[1] as the horizontal
    /// extent and ps[1]→ps[2] as the vertical one. Example: ps[0]=(10,20), ps[1]=(50,20),
    /// ps[2]=(50,60); a horizontal value of 5 becomes 21 and 70 becomes 59, and a vertical value of
    /// 5 becomes 11.
    /// </summary>
    private double GetValue(IShape shape, double value, bool lineIsHor) {
      AvPoint[] ps = shape.GetScenePos();
      if (lineIsHor) {
        if (value < ps[1].Y + 1) value = ps[1].Y + 1;
        else if (value > ps[2].Y - 1) value = ps[2].Y - 1;
      }
      else {
        if (value < ps[0].X + 1) value = ps[0].X + 1;
        else if (value > ps[1].X - 1) value = ps[1].X - 1;
      }
      return value;
    }

    // 如果连线的箭头进入了图形内部，那么去除部分图线
    private void RemoveCrossSegment(MovedElement movEle, bool movIsLastPoint = false) {
      // Only ends attached to shapes are trimmed; if either end hangs on another line nothing
      // changes. The start is trimmed before the end, and both edit the same NewPoints list.
      ILine line = (ILine)movEle.Element;
      if (line.Start.AttachElem is ILine || line.End.AttachElem is ILine) {
        return;
      }

      ModifyStartSegmentCross(movEle);
      ModifyEndSegmentCross(movEle, movIsLastPoint);
    }

    /// <summary>
    /// When the first segment NewPoints[0]→[1] crosses the source outline, the start point moves
    /// onto the crossing so the line begins at the border.
    /// </summary>
    private void ModifyStartSegmentCross(MovedElement movEle) {
      IShape src = ((ILine)movEle.Element).GetSourceElement() as IShape;
      if (src == null) return;

      AvPoint portPt = movEle.NewPoints[0];
      AvPoint nextPt = movEle.NewPoints[1];
      AvPoint crossPt = GetCrossPoint(src, portPt, nextPt);
      if (crossPt != ExtendClass.EmptyPoint) {
        movEle.NewPoints[0] = crossPt;
      }

      // 处理一些特殊情况
      if (movEle.NewPoints.Count > 2 && !(src is IPort)) {
        AvPoint secNextPt = movEle.NewPoints[2];
        crossPt = GetCrossPoint(src, nextPt, secNextPt);
        if (crossPt != ExtendClass.EmptyPoint) {
          AvPoint revPt = src.EndPointPostionInfer.RectangularInfer.GetRevisePointWhenLogMosPtInShape(crossPt);
          if (revPt == crossPt) {
            movEle.NewPoints[0] = crossPt;
            if (m_downHitTest != null) {
              if (m_downHitTest.Code == HitTestCode.Element || m_downHitTest.Code == HitTestCode.Segment) {
                if (movEle.MovedPoints[0].Index == 1)
                  movEle.NewPoints.RemoveAt(1);
              }
              else if (m_downHitTest.Code == HitTestCode.Point) {
                if (movEle.MovedPoints[0].Index == 2)
                  movEle.NewPoints.RemoveAt(1);
              }
            }
          }
          else {
            ProcessSpecialSrcShapeWhenDragSecLine(movEle, revPt);
          }
        }
      }
    }

    /// <summary>
    /// If revPt is the current start, bends 1 and 2 both take the start's X (when bend 1→2 is
    /// vertical) or its Y. Otherwise the start becomes revPt, old bend 1 is removed, and the new
    /// bend 1 is aligned to revPt. Example: (0,0),(10,0),(10,30),(40,30) with revPt (5,0) becomes
    /// (5,0),(5,30),(40,30).
    /// </summary>
    private void ProcessSpecialSrcShapeWhenDragSecLine(MovedElement movEle, AvPoint revPt) {
      if (revPt == movEle.NewPoints[0]) {
        if (movEle.NewPoints[1].X == movEle.NewPoints[2].X) {
          movEle.NewPoints[1] = new AvPoint(movEle.NewPoints[0].X, movEle.NewPoints[1].Y);
          movEle.NewPoints[2] = new AvPoint(movEle.NewPoints[1].X, movEle.NewPoints[2].Y);
        }
        else {
          movEle.NewPoints[1] = new AvPoint(movEle.NewPoints[1].X, movEle.NewPoints[0].Y);
          movEle.NewPoints[2] = new AvPoint(movEle.NewPoints[2].X, movEle.NewPoints[1].Y);
        }
      }
      else {
        if (movEle.NewPoints[1].X == movEle.NewPoints[2].X) {
          movEle.NewPoints[0] = revPt;
          movEle.NewPoints.RemoveAt(1);
          movEle.NewPoints[1] = new AvPoint(revPt.X, movEle.NewPoints[1].Y);
        }
        else {
          movEle.NewPoints[0] = revPt;
          movEle.NewPoints.RemoveAt(1);
          movEle.NewPoints[1] = new AvPoint(movEle.NewPoints[1].X, revPt.Y);
        }
      }
    }

    /// <summary>
    /// Mirror of the start trimming, applied to the last segment and the target shape.
    /// </summary>
    private void ModifyEndSegmentCross(MovedElement movEle, bool movIsLastPoint) {
      IShape trg = ((ILine)movEle.Element).GetTargetElement() as IShape;
      if (trg == null) return;

      // 判断俘获图形的情况
      if (movIsLastPoint 
        && m_moveHitTest != null && m_moveHitTest.Code == HitTestCode.Element
        && m_moveHitTest.Element is IShape shp
        && trg != shp) {
        trg = shp;
      }

      AvPoint portPt = movEle.NewPoints[movEle.NewPoints.Count - 1];
      AvPoint ppPt = movEle.NewPoints[movEle.NewPoints.Count - 2];
      AvPoint crossPt = GetCrossPoint(trg, portPt, ppPt);
      if (crossPt != ExtendClass.EmptyPoint) {
        movEle.NewPoints[movEle.NewPoints.Count - 1] = crossPt;
      }

      // 处理一些特殊情况
      if (movEle.NewPoints.Count > 2 && !(trg is IPort)) {
        AvPoint nppPt = movEle.NewPoints[movEle.NewPoints.Count - 3];
        crossPt = GetCrossPoint(trg, ppPt, nppPt);
        if (crossPt != ExtendClass.EmptyPoint) {
          AvPoint revPt = trg.EndPointPostionInfer.RectangularInfer.GetRevisePointWhenLogMosPtInShape(crossPt);
          if (revPt == crossPt) {
            movEle.NewPoints[movEle.NewPoints.Count - 1] = crossPt;
            if (m_downHitTest != null) {
              if (m_downHitTest.Code == HitTestCode.Segment) {
                if (movEle.MovedPoints[0].Index == movEle.OrignalPoints.Length - 3)
                  movEle.NewPoints.RemoveAt(movEle.NewPoints.Count - 2);
              }
              else if (m_downHitTest.Code == HitTestCode.Point) {
                if (movEle.MovedPoints[0].Index == movEle.OrignalPoints.Length - 3)
                  movEle.NewPoints.RemoveAt(movEle.NewPoints.Count - 2);
              }
            }
          }
          else {
            ProcessSpecialTrgShapeWhenDragSecLine(movEle, revPt);
          }
        }
      }
    }

    /// <summary>
    /// Same realignment as the source case, counted from the end of NewPoints.
    /// </summary>
    private void ProcessSpecialTrgShapeWhenDragSecLine(MovedElement movEle, AvPoint revPt) {
      if (revPt == movEle.NewPoints[movEle.NewPoints.Count - 1]) {
        if (movEle.NewPoints[movEle.NewPoints.Count - 2].X == movEle.NewPoints[movEle.NewPoints.Count - 3].X) {
          movEle.NewPoints[movEle.NewPoints.Count - 2] = new AvPoint(movEle.NewPoints[movEle.NewPoints.Count - 1].X, movEle.NewPoints[movEle.NewPoints.Count - 2].Y);
          movEle.NewPoints[movEle.NewPoints.Count - 3] = new AvPoint(movEle.NewPoints[movEle.NewPoints.Count - 2].X, movEle.NewPoints[movEle.NewPoints.Count - 3].Y);
        }
        else {
          movEle.NewPoints[movEle.NewPoints.Count - 2] = new AvPoint(movEle.NewPoints[movEle.NewPoints.Count - 2].X, movEle.NewPoints[movEle.NewPoints.Count - 1].Y);
          movEle.NewPoints[movEle.NewPoints.Count - 3] = new AvPoint(movEle.NewPoints[movEle.NewPoints.Count - 3].X, movEle.NewPoints[movEle.NewPoints.Count - 2].Y);
        }
      }
      else {
        if (movEle.NewPoints[movEle.NewPoints.Count - 2].X == movEle.NewPoints[movEle.NewPoints.Count - 3].X) {
          movEle.NewPoints[movEle.NewPoints.Count - 1] = revPt;
          movEle.NewPoints.RemoveAt(movEle.NewPoints.Count - 2);
          movEle.NewPoints[movEle.NewPoints.Count - 2] = new AvPoint(revPt.X, movEle.NewPoints[movEle.NewPoints.Count - 2].Y);
        }
        else {
          movEle.NewPoints[movEle.NewPoints.Count - 1] = revPt;
          movEle.NewPoints.RemoveAt(movEle.NewPoints.Count - 2);
          movEle.NewPoints[movEle.NewPoints.Count - 2] = new AvPoint(movEle.NewPoints[movEle.NewPoints.Count - 2].X, revPt.Y);
        }
      }
    }

    /// <summary>
    /// Intersects inPt→outPt with every outline edge, closing the last vertex back to the first. No
    /// hit returns EmptyPoint and one hit returns that point. With more hits only the first two are
    /// compared, and the one nearer outPt wins. Example: (-50,50)→(200,50) across a box spanning X
    /// 0..100 yields (100,50).
    /// </summary>
    private AvPoint GetCrossPoint(IShape shape, AvPoint inPt, AvPoint outPt) {
      List<AvPoint> ps = new List<AvPoint>(2);
      AvPoint[] shapePs = shape.GetScenePos();
      for (int i = 0; i < shapePs.Length; i++) {
        AvPoint p1 = shapePs[i];
        AvPoint p2 = i == shapePs.Length - 1 ? shapePs[0] : shapePs[i + 1];
        AvPoint pt = GeoToolkit.IntersectLineSegments(inPt, outPt, p1, p2);
        if (pt != ExtendClass.EmptyPoint) {
          ps.Add(pt);
        }
      }

      int cnt = ps.Count;
      if (cnt == 0) return ExtendClass.EmptyPoint;
      else if (cnt == 1) return ps[0];
      else {
        return GeoToolkit.GetDistance(ps[0], outPt) < GeoToolkit.GetDistance(ps[1], outPt) ? ps[0] : ps[1];
      }
    }

    /// <summary>
    /// ModifyPolylineElementPoint decides whether the right-angle revision runs. The attached lines
    /// are reset either way.
    /// </summary>
    private void ModifyRectangularElementPoint(MovedElement mov, ILine line) {
      // 如果是非端头折线节点，则直接所有节点画直角折线
      bool modify = ModifyPolylineElementPoint(mov, line);
      if (modify)
        ModifyRectangularSegmentAndPoint(mov, line);
      ModiflyLineConnLineEndPoint(line);
    }

    /// <summary>
    /// On mouse-up after a segment drag, the revision and the reset always run.
    /// </summary>
    private void ModifyRectangularSegmentMouseUp(MovedElement mov, ILine line) {
      ModifyRectangularSegmentAndPoint(mov, line);
      ModiflyLineConnLineEndPoint(line);
    }

    /// <summary>
    /// For each line in GetLines, picks its Start when this line is that line's source and its End
    /// otherwise, and sets it to the empty point.
    /// </summary>
    private void ModiflyLineConnLineEndPoint(ILine line) {
      foreach (ILine curLine in line.GetLines()) {
        IEndPoint ep = curLine.GetSourceElement() == line ? curLine.Start : curLine.End;
        ep?.SetPoint(ExtendClass.EmptyPoint, false);
      }
    }

    /// <summary>
    /// The order matters. Snapping runs before the commit, and the merge runs last because it reads
    /// the committed scene points.
    /// </summary>
    private void ModifyRectangularSegmentAndPoint(MovedElement mov, ILine line) {
      ReviseMovedPoint(mov);
      SumitRevisePoints(line, mov.NewPoints.ToArray());
      // A free end or an end attached to a line is processed with the end point itself. An end
      // attached to a shape is processed with the adjacent bend instead.
      if (line.Start.AttachElem == null)
        line.ProcessEndPoint(line.Start, mov.NewPoints[0]);
      else {
        if (line.Start.AttachElem is ILine) {
          line.ProcessEndPoint(line.Start, mov.NewPoints[0]);
          // An end hanging on another line also gets its neighbouring bend realigned to keep the
          // first segment right-angled.
          ReviseSecordPontWhenConnIsLine(mov, line, true);
        }
        else
          line.ProcessEndPoint(line.Start, mov.NewPoints[1]);
      }

      if (line.End.AttachElem == null)
        line.ProcessEndPoint(line.End, mov.NewPoints[mov.NewPoints.Count - 1]);
      else {
        if (line.End.AttachElem is ILine) {
          line.ProcessEndPoint(line.End, mov.NewPoints[mov.NewPoints.Count - 1]);
          ReviseSecordPontWhenConnIsLine(mov, line, false);
        }
        else
          line.ProcessEndPoint(line.End, mov.NewPoints[mov.NewPoints.Count - 2]);
      }

      // An end on a shape that uses fixed connection points is switched to that mode for this
      // line.
      if ((line.Start.AttachElem as IShape) != null) {
        if ((line.Start.AttachElem as IShape).UseFixedConnectionPoint) {
          line.SetUseFixedConnectionPoint(line.Start);
        }
      }

      if ((line.End.AttachElem as IShape) != null) {
        if ((line.End.AttachElem as IShape).UseFixedConnectionPoint) {
          line.SetUseFixedConnectionPoint(line.End);
        }
      }

      MergeLinePoint(line);
    }

    /// <summary>
    /// Only interior bends are committed; the two ends go through ProcessEndPoint.
    /// </summary>
    private void SumitRevisePoints(ILine line, AvPoint[] allPs) {
      AvPoint[] ps = GetLineKeyPoints(allPs);
      UpdateBorderPoints(line, ps);
    }

    /// <summary>
    /// Drops the first and last points. Five points give indices 1..3, and two or fewer give an
    /// empty array.
    /// </summary>
    private AvPoint[] GetLineKeyPoints(AvPoint[] allPs) {
      List<AvPoint> ps = new List<AvPoint>();
      for (int i = 1; i < allPs.Length - 1; i++)
        ps.Add(allPs[i]);
      return ps.ToArray();
    }

    /// <summary>
    /// Runs only with two moved points on a line that has bends. isVer is true when the moved
    /// points' X values differ by less than 2. A first segment snaps only toward a Rectangle
    /// source, and a last segment only toward a Rectangle target. A middle segment is checked both
    /// ways, but only when the point count has not changed.
    /// </summary>
    private void ReviseMovedPoint(MovedElement mov) {
      if (mov.MovedPoints.Count == 1) return;
      if (mov.OrignalPoints.Length == 2) return;

      ILine line = (ILine)mov.Element;
      AvPoint[] ps = line.GetScenePos();
      if (ps.Length == 2) return;
      int idx1 = mov.MovedPoints[0].Index, idx2 = mov.MovedPoints[1].Index;
      bool isVer = Math.Abs(ps[idx1].X - ps[idx2].X) < 2;

      if (idx1 == 0) {
        if (line.GetSourceElement() is Rectangle) {
          ReviseMovedPointBackward(mov, ps, idx1, idx2, isVer);
        }
      }
      else if (idx2 == ps.Length - 1) {
        if (line.GetTargetElement() is Rectangle) {
          ReviseMovedPointForward(mov, ps, idx1, idx2, isVer);
        }
      }
      else {
        if (mov.OrignalPoints.Length == mov.NewPoints.Count) {
          if (line.GetSourceElement() is Rectangle)
            ReviseMovedPointBackward(mov, ps, idx1, idx2, isVer);

          if (line.GetTargetElement() is Rectangle)
            ReviseMovedPointForward(mov, ps, idx1, idx2, isVer);
        }
      }

    }

    /// <summary>
    /// Snaps the moved segment onto the original point after it when they are within 3 units, so
    /// MergeLinePoint can later remove the redundant bend. Example: a vertical segment dragged to
    /// X=48 beside a next point at X=50 moves both of its points to X=50.
    /// </summary>
    private void ReviseMovedPointBackward(MovedElement mov, AvPoint[] ps, int idx1, int idx2, bool isVer) {
      if (isVer) {
        if (mov.NewPoints.Count > idx2 && Math.Abs(ps[idx2 + 1].X - mov.NewPoints[idx2].X) < 3) {
          mov.NewPoints[idx1] = new AvPoint(ps[idx2 + 1].X, mov.NewPoints[idx1].Y);
          mov.NewPoints[idx2] = new AvPoint(ps[idx2 + 1].X, mov.NewPoints[idx2].Y);
        }
      }
      else {
        if (mov.NewPoints.Count > idx2 &&  Math.Abs(ps[idx2 + 1].Y - mov.NewPoints[idx2].Y) < 3) {
          mov.NewPoints[idx1] = new AvPoint(mov.NewPoints[idx1].X, ps[idx2 + 1].Y);
          mov.NewPoints[idx2] = new AvPoint(mov.NewPoints[idx2].X, ps[idx2 + 1].Y);
        }
      }
    }

    /// <summary>
    /// Same snap as the backward case, but measured against the original point before idx1.
    /// </summary>
    private void ReviseMovedPointForward(MovedElement mov, AvPoint[] ps, int idx1, int idx2, bool isVer) {
      if (isVer) {
        if (mov.NewPoints.Count > idx1 && Math.Abs(ps[idx1 - 1].X - mov.NewPoints[idx1].X) < 3) {
          mov.NewPoints[idx1] = new AvPoint(ps[idx1 - 1].X, mov.NewPoints[idx1].Y);
          mov.NewPoints[idx2] = new AvPoint(ps[idx1 - 1].X, mov.NewPoints[idx2].Y);
        }
      }
      else {
        if (mov.NewPoints.Count > idx1 && Math.Abs(ps[idx1 - 1].Y - mov.NewPoints[idx1].Y) < 3) {
          mov.NewPoints[idx1] = new AvPoint(mov.NewPoints[idx1].X, ps[idx1 - 1].Y);
          mov.NewPoints[idx2] = new AvPoint(mov.NewPoints[idx2].X, ps[idx1 - 1].Y);
        }
      }
    }

    /// <summary>
    /// Removes collinear bends, first by equal X and then by equal Y. It commits only when the
    /// count changed.
    /// </summary>
    private void MergeLinePoint(ILine line) {
      AvPoint[] ps = line.GetScenePos();
      AvPoint[] newPs;
      if (ps.Length > 1) {
        newPs = GetXOrYDistinctPointF(line, ps, true);
        newPs = GetXOrYDistinctPointF(line, newPs, false);
      }
      else newPs = new AvPoint[0];

      if (ps.Length != newPs.Length) {
        SumitRevisePoints(line, newPs);
      }
    }

    /// <summary>
    /// Marks every middle point whose neighbours share exactly its X (or Y), then removes the marks
    /// by value after the loop, so every test sees the unchanged list. Example by X:
    /// (0,0),(0,10),(0,20),(30,20) becomes (0,0),(0,20),(30,20). The point just before the end is
    /// kept when the target is a port.
    /// </summary>
    private AvPoint[] GetXOrYDistinctPointF(ILine line, AvPoint[] ps, bool byX) {
      if (ps.Length < 3) return ps;

      List<AvPoint> ls = new List<AvPoint>(ps);
      List<AvPoint> delPs = new List<AvPoint>();
      for (int i = 1; i < ls.Count - 1; i++) {
        AvPoint pre = ls[i - 1];
        AvPoint cur = ls[i];
        AvPoint nxt = ls[i + 1];
        if (byX) {
          if (pre.X == cur.X && cur.X == nxt.X) {
            if (line.GetTargetElement() is IPort && i == ls.Count - 2) {
              // nothing todo
            }
            else
              delPs.Add(cur);
          }
        }
        else {
          if (pre.Y == cur.Y && cur.Y == nxt.Y) {
              if (line.GetTargetElement() is IPort && i == ls.Count - 2) {
              // nothing todo
            }
            else
              delPs.Add(cur);
          }
        }
      }
      foreach (AvPoint pt in delPs) {
        ls.Remove(pt);
      }

      return ls.ToArray();
    }

    /// <summary>
    /// Reads the original first (or last) segment. If its X values agree within 1 it is vertical,
    /// and the neighbouring bend takes the end's X; otherwise it takes the end's Y. subPs is sized
    /// from NewPoints while the copy length comes from the scene points, so the two counts are
    /// expected to match here.
    /// </summary>
    private void ReviseSecordPontWhenConnIsLine(MovedElement mov, ILine line, bool isStart) {
      AvPoint[] oriPs = mov.OrignalPoints;
      AvPoint[] pts = line.GetScenePos();
      if (isStart) {
        if (GeoToolkit.ValueIsEqual(oriPs[0].X, oriPs[1].X, 1))
          pts[1] = new AvPoint(pts[0].X, pts[1].Y);
        else
          pts[1] = new AvPoint(pts[1].X, pts[0].Y);

        AvPoint[] subPs = new AvPoint[mov.NewPoints.Count - 2];
        Array.Copy(pts, 1, subPs, 0, pts.Length - 2);
        UpdateBorderPoints(line, subPs);
      }
      else {
        if (GeoToolkit.ValueIsEqual(oriPs[oriPs.Length - 1].X, oriPs[oriPs.Length - 2].X, 1))
          pts[pts.Length - 2] = new AvPoint(pts[pts.Length - 1].X, pts[pts.Length - 2].Y);
        else
          pts[pts.Length - 2] = new AvPoint(pts[pts.Length - 2].X, pts[pts.Length - 1].Y);

        AvPoint[] subPs = new AvPoint[mov.NewPoints.Count - 2];
        Array.Copy(pts, 1, subPs, 0, pts.Length - 2);
        UpdateBorderPoints(line, subPs);
      }
    }

    /// <summary>
    /// Delegates loop removal to GeoToolkit, which edits the list in place.
    /// </summary>
    private void MergeRectangularLinePoint(List<AvPoint> ps) {
      GeoToolkit.CutoffRectangularLineSegment(ps);
    }

    /// <summary>
    /// Needs more than four points. Finds the first pair of interior points within 5 units of each
    /// other and removes the first point of the pair. When the pair is the last interior pair, the
    /// point before it is realigned to the point after it. Otherwise the point after is realigned
    /// to the point before. It returns after one removal, so a caller repeats until false.
    /// </summary>
    private bool CutoffRectangularLinePoint(List<AvPoint> ps) {
      if (ps.Count <= 4) return false;
      for (int i = 1; i < ps.Count - 2; i++) {
        AvPoint prep = ps[i];
        AvPoint postp = ps[i + 1];
        if (GeoToolkit.IsEqual(prep, postp, 5)) {
          if (i == ps.Count - 3) {
            AvPoint t = ps[i - 1];
            if (GeoToolkit.ValueIsEqual(prep.X, postp.X, 5))
              t = new AvPoint(ps[i + 2].X, t.Y);
            else
              t = new AvPoint(t.X, ps[i + 2].Y);
            ps[i - 1] = t;
          }
          else {
            AvPoint t = ps[i + 2];
            if (GeoToolkit.ValueIsEqual(prep.X, postp.X, 5))
              t = new AvPoint(t.X, ps[i - 1].Y);
            else
              t = new AvPoint(ps[i - 1].X, t.Y);
            ps[i + 2] = t;
          }
          
          ps.RemoveAt(i);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// For each segment, finds the first later non-adjacent segment crossing it. It removes the
    /// points in between and inserts the crossing, cutting out the loop. Example: segment 1
    /// crossing segment 4 at c turns p0..p6 into p0,p1,c,p5,p6. Indices are removed in descending
    /// order so earlier ones stay valid, and only one loop is cut per call.
    /// </summary>
    private void CutoffRectangularLineSegment(List<AvPoint> ps) {
      if (ps.Count <= 4) return;
      for (int i = 0; i < ps.Count - 1; i++) {
        // 判断当前线段是否和后续的线段相交
        int origIdx = i;
        int crossIdx;
        AvPoint crossPt = GetCrossSegmentIndex(ps.ToArray(), i, out crossIdx);
        if (crossIdx > -1) {
          List<int> idxs = new List<int>();
          while (i < crossIdx) {
            idxs.Add(i + 1);

            i++;
          }
          idxs.Reverse();
          foreach(int j in idxs) {
            ps.RemoveAt(j);
          }
          ps.Insert(origIdx + 1, crossPt);
          return;
        }
      }
    }

    /// <summary>
    /// Starts at index+2, skipping the adjacent segment because it shares a point. It returns the
    /// first crossing and the crossed segment's start index, or EmptyPoint with -1.
    /// </summary>
    private AvPoint GetCrossSegmentIndex(AvPoint[] ps, int index, out int crsIdx) {
      crsIdx = -1;
      AvPoint prep = ps[index];
      AvPoint postp = ps[index + 1];
      for (int i = index + 2; i < ps.Length - 1; i++) {
        AvPoint prep2 = ps[i];
        AvPoint postp2 = ps[i + 1];
        AvPoint crsPt = GeoToolkit.LineSegmentIntersectsWithLineSegment(prep, postp, prep2, postp2);
        if (crsPt != ExtendClass.EmptyPoint) {
          crsIdx = i;
          return crsPt;
        }
      }
      return ExtendClass.EmptyPoint;
    }
    
    /// <summary>
    /// The source is another line. A straight line gets two new bends, while a line with bends
    /// shifts its first two points. Both paths work from OrignalPoints, so deltaPt is the total
    /// offset since the drag began.
    /// </summary>
    private void ModifyFirstPointWhenSrcIsLine(MovedElement movEle, ILine line, AvPoint deltaPt) {
      AvPoint[] ps = line.GetScenePos();
      if (ps.Length == 2) { // 折线还没有转折点
        ModifyMFirstPointWhenNoPointWhenSrcIsLine(movEle, movEle.OrignalPoints, deltaPt);
      }
      else {
        ModifyFirstPointWhenHavePointWhenSrcIsLine(movEle, movEle.OrignalPoints, deltaPt);
      }
    }

    /// <summary>
    /// Example: ps (0,0),(0,100) with delta X 30 inserts (30,50) and (0,50) at indices 1 and 2;
    /// NewPoints[0] is left as it was.
    /// </summary>
    private void ModifyMFirstPointWhenNoPointWhenSrcIsLine(MovedElement movEle, AvPoint[] ps, AvPoint deltaPt) {
      AvPoint newFirPt;
      AvPoint newSecPt;
      if (ps[0].X == ps[1].X) {
        newFirPt = new AvPoint(ps[0].X + deltaPt.X, (ps[0].Y + ps[1].Y) / 2);
        newSecPt = new AvPoint(ps[1].X, newFirPt.Y);
      }
      else {
        newFirPt = new AvPoint((ps[0].X + ps[1].X) / 2, ps[0].Y + deltaPt.Y);
        newSecPt = new AvPoint(newFirPt.X, ps[1].Y);
      }
      movEle.NewPoints.Insert(1, newFirPt);
      movEle.NewPoints.Insert(2, newSecPt);
    }

    /// <summary>
    /// Example: ps[0]=(0,0), ps[1]=(0,40), delta (5,3) gives a start of (5,3) and a second point of
    /// (5,40), keeping the first segment vertical.
    /// </summary>
    private void ModifyFirstPointWhenHavePointWhenSrcIsLine(MovedElement movEle, AvPoint[] ps, AvPoint deltaPt) {
      AvPoint newFirPt = new AvPoint(ps[0].X + deltaPt.X, ps[0].Y + deltaPt.Y);
      AvPoint secPt = ps[1];
      if (ps[0].X == secPt.X) {
        secPt = new AvPoint(newFirPt.X, secPt.Y);
      }
      else {
        secPt = new AvPoint(secPt.X, newFirPt.Y);
      }
      movEle.NewPoints[0] = newFirPt;
      movEle.NewPoints[1] = secPt;
    }

    /// <summary>
    /// The target is another line; this mirrors the first-point handling at the other end.
    /// </summary>
    private void ModifyLastPointWhenTrgIsLine(MovedElement movEle, ILine line, AvPoint deltaPt) {
      AvPoint[] ps = line.GetScenePos();
      if (ps.Length == 2) { // 折线还没有转折点
        ModifyLastPointWhenNoPointWhenTrgIsLine(movEle, deltaPt);
      }
      else {
        ModifyLastPointWhenHavePointWhenTrgIsLine(movEle, deltaPt);
      }
    }

    /// <summary>
    /// Moves the end by delta and splits the path at the midpoint. Example: (0,0) to (100,0) with
    /// delta (0,40) yields (0,0),(50,0),(50,40),(100,40). Inserting at index 1 twice puts midPost
    /// before newPost2.
    /// </summary>
    private void ModifyLastPointWhenNoPointWhenTrgIsLine(MovedElement movEle, AvPoint deltaPt) {
      AvPoint newPost = movEle.OrignalPoints[1];
      AvPoint prevPost = movEle.OrignalPoints[0];
      newPost = new AvPoint(newPost.X + deltaPt.X, newPost.Y + deltaPt.Y);
      AvPoint midPost;
      AvPoint newPost2;
      if (GeoToolkit.ValueIsEqual(newPost.X, prevPost.X, 1)) {
        midPost = new AvPoint(prevPost.X, (newPost.Y + prevPost.Y) / 2);
        newPost2 = new AvPoint(newPost.X, midPost.Y);
      }
      else {
        midPost = new AvPoint((newPost.X + prevPost.X) / 2, prevPost.Y);
        newPost2 = new AvPoint(midPost.X, newPost.Y);
      }
      movEle.NewPoints[0] = prevPost;
      movEle.NewPoints[1] = newPost;
      movEle.NewPoints.Insert(1, newPost2);
      movEle.NewPoints.Insert(1, midPost);
    }

  }
}
