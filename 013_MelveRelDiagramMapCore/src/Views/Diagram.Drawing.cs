/*
 * Hit-tests and renders the diagram. Render scales the context by ZoomLevel and calls DrawElement,
 * which draws shapes recursively by attachment, then lines, then marks. Outside thumbnail mode it
 * then overlays feedback for dragging, the target element, the element being created, the
 * frame-select rectangle or the space-split guide. Line segments are rebuilt only while
 * m_reCalcuSegments is set. In that rebuild, crossings become HalfCircle hops and rounded corners
 * get Angle arc segments. Hit testing favours lines, either the lines connected to a shape's
 * attached elements or all lines before shapes sorted by area.
 */
namespace MelveRel.DiagramMap.Core.Views
{
    using MelveRel.DiagramMap.Core;
    using MelveRel.DiagramMap.Core.Algorithm;
    using MelveRel.DiagramMap.Core.Common;
    using MelveRel.DiagramMap.Core.Controls;
    using MelveRel.DiagramMap.Core.Interface;
    using MelveRel.DiagramMap.Core.Model.Shape;
    using MelveRel.DiagramMap.Core.Model.Text;
    using Avalonia;
    using Avalonia.Collections;
    using Avalonia.Controls;
    using Avalonia.Input;
    using Avalonia.Media;
    using Avalonia.Threading;
    using DynamicData;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using static MelveRel.DiagramMap.Core.Common.CommonFun;
    using static MelveRel.DiagramMap.Core.Common.ExtendClass;

    public partial class Diagram : UserControl, IDiagram, IDiagramProperty, IDiagramFun, IDisposable
    {
        /// <summary>
        /// 优先命中线和贴附此此图元的线和贴附文本上
        /// </summary>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        private HitTest? OnHitTest(IShape currShape, Point scenePt, MouseState state)
        {
            // Collects the lines connected to every visited element, so they are tested only after
            // all elements have missed.
            List<ILine> lines = new List<ILine>();
            List<IShape> shapes = currShape.GetAttachAllElement(null, true);
            // Reversed so the elements are hit-tested from the last one returned back to the
            // first.
            shapes.Reverse();
            foreach (var elem in shapes.Where(s => s.Visible))
            {
                var attText = elem as AttachText;
                // An AttachText whose parent is hidden is skipped even when it is visible itself.
                if (attText != null && attText.Parent != null && !attText.Parent.Visible) continue;
                var ht = elem.OnHitTest(this, scenePt, state);
                if (ht != null) return ht;
                foreach (ILine line in elem.GetLines())
                {
                    // The object casts make this a reference comparison, so a line is kept only
                    // when GetElement resolves its ID to this same instance. Contains stops a line
                    // touching two elements from being tested twice.
                    if ((object?)GetElement(line.ID) == line && !lines.Contains(line)) lines.Add(line);
                }
            }
            foreach (var elem in lines)
            {
                var ht = elem.OnHitTest(this, scenePt, state);
                if (ht != null) return ht;
            }
            // The shape itself is tested last, so its attached elements and their lines take
            // priority over it.
            var ht2 = currShape.OnHitTest(this, scenePt, state);
            return ht2 != null ? ht2 : null;
        }

        private HitTest? OnHitTest(List<IElement> allElems, Point scenePt, MouseState state)
        {
            // Every visible line is tested before any shape, so a line over a shape wins the hit.
            IEnumerable<IElement> scmAllElems = allElems.Where(s => s is ILine);
            foreach (var elem in scmAllElems.Where(s => s.Visible))
            {
                HitTest? ht = elem.OnHitTest(this, scenePt, state);
                if (ht != null) return ht;
            }
            // AttachText elements are left out here.
            List<IShape> shapeElems = allElems.Where(s => s.Visible && s is IShape && !(s is AttachText)).ToList().Get<IShape, IElement>();
            // DrawShape sorts with this same comparer and then reverses the order. The shape drawn
            // last is therefore tested first here.
            if (shapeElems.Count > 1) shapeElems.Sort(new ElementAreaComparer(true));
            foreach (var elem in shapeElems)
            {
                if (elem.Visible)
                {
                    HitTest? ht = elem.OnHitTest(this, scenePt, state);
                    if (ht != null) return ht;
                }
            }
            return null;
        }

        /// <summary>
        /// 绑定缩略图
        /// </summary>
        internal ThumbnailDgm? ThumbnailDgm { get; set; }

        public override void Render(DrawingContext context)
        {
            // Elements are drawn in scene coordinates, and this transform scales all of them,
            // including the overlays below, by ZoomLevel.
            Matrix matrix = Matrix.CreateScale(ZoomLevel, ZoomLevel);
            context.PushTransform(matrix);
            List<IElement> elems = GetAllElement(true);
            if (elems.Count > 0)
            {
                DrawElement(context, elems);
            }

            // A thumbnail draws only the elements, with no interaction overlays and no posted
            // redraws.
            if (DrawType != DrawType.Thumbnail)
            {
                // Drag frames are drawn only while elements are being moved and m_sumImage is
                // false.
                if (m_movElems.Count > 0 && !m_sumImage) DrawBorderFrameWhenIsDrag(context);
                if (m_trgMovElem != null) DrawTargetElement(context);
                if (CreatingParam != null) DrawCreatingElement(context);
                // The frame-select rectangle shows only when no mouse operation is active;
                // otherwise the operation's guide is drawn.
                if (MouseOper == MouseOper.None)
                {
                    DrawFrameSelectRect(context);
                }
                else
                {
                    DrawMouseOper(context);
                }
                // Both redraws are posted at Background priority, so they run after this render
                // pass instead of inside it.
                if (LifeHeader != null) Dispatcher.UIThread.Post(() => { LifeHeader.InvalidateVisual(); }, DispatcherPriority.Background);
                if (ThumbnailDgm != null) Dispatcher.UIThread.Post(DrawThumbnail, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Draws a red counter-clockwise arc from scene point (50,200) to (200,100), each converted
        /// to a diagram point first.
        /// </summary>
        private void DrawArg(DrawingContext context)
        {
            Point p1 = GetDiagramPtByScenePt(new Point(50, 200));
            Point p2 = GetDiagramPtByScenePt(new Point(200, 100));
            Size size = new Size(1, 1);
            bool isLargeArc = false;
            SweepDirection sd = SweepDirection.CounterClockwise;

            PathGeometry geo = new PathGeometry()
            {
                Figures = new PathFigures()
                {
                    new PathFigure()
                    {
                        StartPoint = p1,
                        Segments = new PathSegments()
                        {
                            new ArcSegment()
                            {
                                Point = p2,
                                Size = size,
                                IsLargeArc = isLargeArc,
                                SweepDirection = sd,
                            }
                        }
                    }
                }
            };
            context.DrawGeometry(Brushes.Red, Pens.Red, geo);
        }

        private void DrawElement(DrawingContext context, List<IElement> allElems)
        {
            // The capacity counts every IShape, but only Shape and AloneText shapes are added
            // below.
            int shapeCount = allElems.Count(s => s is IShape);
            int lineCount = allElems.Count - shapeCount;
            var shapes = new List<IShape>(shapeCount);
            var lines = new List<ILine>();
            foreach (var elem in allElems)
            {
                // Only Shape and AloneText shapes are passed in here. Shapes attached to another
                // shape are drawn recursively by DrawShape under their parent.
                if (elem is IShape shape && (shape.MapType == MapType.Shape || shape.MapType == MapType.AloneText)) shapes.Add(shape);
                else if (elem is ILine line) lines.Add(line);
            }
            //canvas
            DrawShape(context, shapes, null);
            // Lines are drawn after all shapes, so they appear above them, and the marks are drawn
            // last, on top of everything.
            DrawLine(context, lines);
            DrawMarkWhenAfterAllDrawed(context, allElems);
        }

        private void DrawShape(DrawingContext context, List<IShape> allShapes, IShape? pShape)
        {
            // A null parent selects the top-level shapes, those whose AttachID is null.
            string? attachID = pShape == null ? null : pShape.ID;
            List<IShape> shapes = allShapes.Where(s => s.AttachID == attachID).ToList();
            if (shapes.Count > 1)
            {
                // Sorting and then reversing draws siblings in the opposite order to the one the
                // list overload of OnHitTest tests them in.
                shapes.Sort(new ElementAreaComparer(true));
                shapes.Reverse();
            }

            //canvas
            var canvas = shapes.FirstOrDefault(s => s.ID == "Canvas");
            // The shape with ID "Canvas" is moved to the front so it is drawn first, beneath its
            // siblings.
            if (canvas != null && shapes.IndexOf(canvas) != 0)
            {
                shapes.Remove(canvas);
                shapes.Insert(0, canvas);
            }

            foreach (var shape in shapes)
            {
                // A hidden shape is skipped together with all its attached shapes, because the
                // recursion below is never reached.
                if (!shape.Visible) continue;
                shape.Draw(context, this);

                // Attached shapes are drawn right after their parent, above it but below the
                // parent's later siblings. The recursion ends only if AttachID links form no
                // cycle.
                if (allShapes.Any(s => s.AttachID == shape.ID)) DrawShape(context, allShapes, shape);
            }
        }

        private void DrawLine(DrawingContext context, List<ILine> lines)
        {
            // FromSegment clears the flag, so the segments are built once and reused until the
            // flag is set again.
            if (m_reCalcuSegments) FromSegment(lines);
            foreach (var line in lines)
            {
                if (!line.Visible) continue;
                //判断Line两端的元素是否隐藏了，如果隐藏了则不绘制
                if (line.Start.AttachElem != null && !line.Start.AttachElem.Visible) continue;
                if (line.End.AttachElem != null && !line.End.AttachElem.Visible) continue;
                line.Draw(context, this);
            }
        }

        #region 生成段
        private void FromSegment(List<ILine> lines)
        {
            // The flag is cleared first, so one call rebuilds every line in the list.
            m_reCalcuSegments = false;
            foreach (var line in lines)
            {
                // Old segments are dropped, and each branch below rebuilds them from the current
                // scene positions.
                line.Segments.Clear();
                //line的某段被其他某条line切断
                if (AllowLineIntersectPattern && line.LineType != LineType.Bezier && line.LineType != LineType.Curve)
                {
                    // In crossing mode a Bezier or Curve line takes the else branch and is never
                    // cut by other lines.
                    ProcessLineCrossPoint(line, lines);
                }
                else
                {
                    // When AllowSplitSegment is false, the Segments list stays empty unless a
                    // corner arc is added.
                    if (line.AllowSplitSegment) FormLineSegment(line);
                }

                //加入拐角的那个换向段
                if (line.IsRoundedCorner) FormKeyPointArcSegment(line);
            }
        }

        /// <summary>
        /// 不同类的线相交
        /// </summary>
        /// <param name="srcLine"></param>
        /// <param name="lines"></param>
        private void ProcessLineCrossPoint(ILine srcLine, List<ILine> lines)
        {
            // Bezier and Curve lines are also excluded as cutters.
            var crsLines = lines.Where(s => s != srcLine && s.LineType != LineType.Bezier && s.LineType != LineType.Curve).ToArray();
            var P = srcLine.GetScenePos();
            // Each pair of consecutive scene points is one leg, so n points give n-1 legs.
            for (int i = 0; i < P.Length - 1; i++)
            {
                List<Point> crsPs = new List<Point>();
                //遍历另一条线（连线）
                foreach (var crsLine in crsLines)
                {
                    var crsP1 = crsLine.GetScenePos();
                    for (int j = 0; j < crsP1.Length - 1; j++)
                    {
                        // MeetCrossPointFilter returns EmptyPoint for any crossing that must not
                        // produce a hop.
                        var crsPt = MeetCrossPointFilter(P[i], P[i + 1], crsP1[j], crsP1[j + 1]);
                        if (crsPt != EmptyPoint)
                        {
                            //遍历另一条线（连线）后获取线的所有交点
                            crsPs.Add(crsPt);
                        }
                    }
                }

                //已经遍历另一条线（连线）上的所有交点
                if (crsPs.Count > 0)
                {
                    // The crossings from all the other lines are gathered first, so one leg gets
                    // its hops in a single pass.
                    FormSegmentWhenHaveCrossPt(srcLine, P[i], P[i + 1], crsPs);
                }
                else
                {
                    //线的这段不与另一条线（连线）相交
                    srcLine.Segments.Add(new SegmentInfo(P[i], P[i + 1], SegmentType.Line));
                }
            }
        }

        private void FormSegmentWhenHaveCrossPt(ILine line, Point p1, Point p2, List<Point> crsPs)
        {
            List<CrossPointInfo> crossPts = new List<CrossPointInfo>();
            foreach (var crsP in crsPs)
            {
                crossPts.Add(new CrossPointInfo(p1, crsP));
            }
            //根据P1和此点的距离排序
            if (crossPts.Count > 1)
            {
                // The comparer is created on first use and kept for reuse.
                if (m_lineComparer == null) m_lineComparer = new CrossPointInfoComparer();
                crossPts.Sort(m_lineComparer);
            }
            // ShrinkLength is static and is read by GetShrinkPointBy, so it is scaled by the zoom
            // here and restored below. Convert.ToInt32 rounds to the nearest value, so 6 at zoom
            // 1.5 becomes 9.
            int oldShrinkLength = ConstantDefine.ShrinkLength;
            ConstantDefine.ShrinkLength = Convert.ToInt32(ConstantDefine.ShrinkLength * ZoomLevel);
            //生成线和半圆图形icls
            Point startPt = p1;
            for (int i = 0; i < crossPts.Count; i++)
            {
                // Each crossing leaves a straight piece from startPt to shrinkP1 and a HalfCircle
                // piece from shrinkP1 to shrinkP2. The next piece then starts at shrinkP2.
                var shrinkP1 = GeoToolkit.GetShrinkPointBy(startPt, crossPts[i].CrossPoint, false);
                var shrinkP2 = GeoToolkit.GetShrinkPointBy(crossPts[i].CrossPoint, p2, true);
                line.Segments.Add(new SegmentInfo(startPt, shrinkP1, SegmentType.Line));
                line.Segments.Add(new SegmentInfo(shrinkP1, shrinkP2, SegmentType.HalfCircle));
                startPt = shrinkP2;
            }
            ConstantDefine.ShrinkLength = oldShrinkLength;
            // The leg ends with a straight piece, so k crossings give 2k+1 segments. For example,
            // 2 crossings give line, hop, line, hop, line.
            line.Segments.Add(new SegmentInfo(startPt, p2, SegmentType.Line));
        }

        /// <summary>
        /// Returns a crossing only under four conditions. The source leg must not be vertical, and
        /// neither end of the other leg may lie within 0.2 of it. The crossing must also be at
        /// least 10*ZoomLevel from both ends of the source leg. Finally, the source leg must be
        /// nearer horizontal than the other leg.
        /// </summary>
        private Point MeetCrossPointFilter(Point p1, Point p2, Point p3, Point p4)
        {
            //为了解决直角线和side相交时形成加号
            if (!GeoToolkit.ValueIsEqual(p1.X, p2.X) && !GeoToolkit.PtInLine(p3, p1, p2, 0.2f) && !GeoToolkit.PtInLine(p4, p1, p2, 0.2f))
            {
                var crsPt = GeoToolkit.LineSegmentIntersectsWithLineSegment(p1, p2, p3, p4);
                //允许的交点到两边的距离
                if (crsPt != EmptyPoint)
                {
                    // At zoom 1.5 a crossing closer than 15 to either end of the leg is dropped.
                    double minLen = 10 * ZoomLevel;
                    if (GeoToolkit.GetDistance(p1, crsPt) < minLen || GeoToolkit.GetDistance(p2, crsPt) < minLen) return EmptyPoint;
                    // Each angle is folded to its angle from the horizontal: -135 becomes 45 and
                    // 120 becomes 60. A horizontal leg crossing a vertical one compares 0 with 90,
                    // so only the horizontal leg hops. Equal angles give no hop on either leg.
                    double angle1 = GeoToolkit.Angle(p1, p2) / Math.PI * 180;
                    double angle2 = GeoToolkit.Angle(p3, p4) / Math.PI * 180;
                    if (angle1 < 0) angle1 += 180;
                    if (angle2 < 0) angle2 += 180;
                    if (angle1 > 90) angle1 = 180 - angle1;
                    if (angle2 > 90) angle2 = 180 - angle2;
                    //p2在p3和p4的直角线里，夹角小的优先
                    return Math.Abs(angle1) < Math.Abs(angle2) ? crsPt : EmptyPoint;
                }
            }
            return EmptyPoint;
        }

        private void FormLineSegment(ILine line)
        {
            int srcLen = line.Segments.Count();
            // Each leg becomes one straight segment.
            var P = line.GetScenePos();
            for (int i = 0; i < P.Length - 1; i++)
            {
                line.Segments.Add(new SegmentInfo(P[i], P[i + 1], SegmentType.Line));
            }
        }

        /// <summary>
        ///  加入拐角的那个换向段
        /// </summary>
        private void FormKeyPointArcSegment(ILine line)
        {
            // Corners are read from the scene positions, the same ones the segments were built
            // from. The equality match on P1 below only finds segments when both give
            // the same points.
            var lnP = line.GetScenePos();
            // A corner needs three points, so shorter lines keep their sharp segments.
            if (lnP.Length < 3) return;
            // Each consecutive triple gives the corner at its middle point, P1.
            for (int i = 0; i <= lnP.Length - 3; i++)
            {
                Point P0 = lnP[i];
                Point P1 = lnP[i + 1];
                Point P2 = lnP[i + 2];
                // When GetCrossPointData returns false, the corner stays sharp.
                bool isOk = CommonFun.GetCrossPointData(P0, P1, P2, out TangentData tangentData);
                if (isOk)
                {
                    // An arc is inserted only when exactly two segments meet at the corner; any
                    // other count leaves the corner unchanged.
                    var segs = line.Segments.Where(s => s.Start == P1 || s.End == P1).ToArray();
                    if (segs.Length == 2)
                    {
                        SegmentInfo seg1;
                        SegmentInfo seg2;
                        // seg1 is the segment arriving at the corner and seg2 the one leaving it.
                        if (segs[0].End == P1)
                        {
                            seg1 = segs[0];
                            seg2 = segs[1];
                        }
                        else
                        {
                            seg2 = segs[0];
                            seg1 = segs[1];
                        }
                        // The arriving segment now ends at the first tangent point and the leaving
                        // one starts at the second, and the arc fills the gap between them.
                        seg1.End = tangentData.P1;
                        seg2.Start = tangentData.P2;
                        SegmentInfo angleSeg = new SegmentInfo(tangentData.P1, tangentData.P2, SegmentType.Angle);
                        CalcuAngle(tangentData);
                        angleSeg.AngleParam = new AngleParam(tangentData.Center, tangentData.Radius, tangentData.StartAngle, tangentData.SweepAngle);
                        // The arc goes right before the leaving segment, so the segments stay in
                        // path order.
                        int index = line.Segments.IndexOf(seg2);
                        line.Segments.Insert(index, angleSeg);
                    }
                }
            }
        }

        /// <summary>
        /// StartAngle is the direction from the centre to P1 in degrees. The sweep is folded into
        /// -180..180 so the arc takes the short way round. For example, 170 to -170 gives -340,
        /// which becomes 20.
        /// </summary>
        private void CalcuAngle(TangentData data)
        {
            Point P1 = data.P1;
            Point P2 = data.P2;
            Point P3 = data.Center;
            double angle13 = GeoToolkit.Angle(P3, P1) / Math.PI * 180;
            double angle23 = GeoToolkit.Angle(P3, P2) / Math.PI * 180;
            double sweepAngle = angle23 - angle13;
            if (sweepAngle > 180) sweepAngle -= 360;
            else if (sweepAngle < -180) sweepAngle += 360;
            data.StartAngle = angle13;
            data.SweepAngle = sweepAngle;
        }
        #endregion

        /// <summary>
        ///连线创建时根据拖动情况画出的线
        /// </summary>
        /// <param name="g"></param>
        private void DrawCreatingElement(DrawingContext context)
        {
            // While m_notifyWhenCreate is set, nothing is created or drawn.
            if (m_notifyWhenCreate) return;
            // The first pass only builds and places the element; it is drawn from the next render
            // on.
            if (m_creatingElem == null)
            {
                if (CreatingParam != null)
                {
                    m_creatingElem = CreateElement(CreatingParam.TypeID, CreatingParam.BaseTypeID);
                    if (m_creatingElem != null)
                    {
                        SetElementStyleByTemplate(m_creatingElem);
                        m_creatingElem.Name = CreatingParam.Name;
                        m_creatingElem.Text = CreatingParam.Text;
                        if (m_creatingElem is IShape shape)
                        {
                            // Image styles get the type's image and a border enlarged to fit it.
                            bool visIsImg = shape.Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImage || shape.Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImageAndText;
                            if (visIsImg)
                            {
                                shape.Image = GetElemImage(shape.TypeID);
                            }
                            // m_movePoint is a diagram point, and shapes are positioned in scene
                            // coordinates.
                            Point scenePt = GetScenePtByDiagramPt(m_movePoint);
                            shape.SetBorderPos(scenePt);
                            if (visIsImg) AdjustShapeBorderPointWhenShapeVisIsImage(shape);
                        }
                        else if (m_creatingElem is ILine line)
                        {
                            line.StartEndExChange = m_startEndExchanged;
                        }
                    }
                }
            }
            else
            {
                if (m_creatingElem is IShape shape)
                {
                    Point scenePt = GetScenePtByDiagramPt(m_movePoint);
                    if (AllowAlign)
                    {
                        if (shape.AllowAlignByGrid)
                        {
                            scenePt = ReviseShapeByGrid(shape, scenePt);
                        }
                        else if (shape.AllowAlignByElem)
                        {

                        }
                    }
                    // The shape follows the mouse while no button is down, or while the left
                    // button is held and the shape cannot be sized by dragging. Otherwise the drag
                    // sizes the shape and it stays in place.
                    if (m_mouseButton == MouseButton.None) shape.MoveTo(scenePt, false);
                    else if (m_mouseButton == MouseButton.Left && !shape.AllowDragSizeWhenCreating) shape.MoveTo(scenePt, false);
                    shape.Draw(context, this);
                }
                else if (m_creatingElem is ILine line && !line.Start.IsEmpty)
                {
                    Point ep = GetScenePtByDiagramPt(m_movePoint);
                    // The element under the cursor at the last mouse move becomes the candidate
                    // end of the line.
                    IElement? endElem = m_moveHitTest == null ? null : m_moveHitTest.Element;
                    ep = line.ReviseMousePointWhenTempDraw(ep);
                    // Grid snapping applies only to rectangular lines that neither end at nor
                    // start from a port.
                    if (line.LineType == LineType.Rectangular && !(endElem is IPort))
                    {
                        if (line.AllowAlignByGrid && !(line.GetSourceElement() is IPort))
                        {
                            ep = RevisePointByGridLine(ep);
                        }
                    }
                    // When the connection is not allowed, the temporary line is drawn to the free
                    // point with no end element.
                    bool can = OnAllowConnLine(line.Start.AttachElem, endElem, line, ep, false);
                    if (can) line.DrawTempLine(context, this, endElem, ep);
                    else line.DrawTempLine(context, this, null, ep);
                }
            }
        }

        /// <summary>
        /// Reads the points as corners: P[1].X-P[0].X is the width and P[2].Y-P[1].Y the height.
        /// Only the right and bottom edges grow. For example, a width of 40 with an optimal width
        /// of 64 moves P[1].X and P[2].X to P[0].X+64.
        /// </summary>
        private void AdjustShapeBorderPointWhenShapeVisIsImage(IShape shape)
        {
            Size size = shape.GetOptimalSize(OptimalSizeType.None, 0);
            var P = shape.GetScenePos();
            bool adjust = false;
            if (P[1].X - P[0].X < size.Width)
            {
                P[1] = P[1].WithX(P[0].X + size.Width);
                P[2] = P[2].WithX(P[1].X);
                adjust = true;
            }
            if (P[2].Y - P[1].Y < size.Height)
            {
                P[2] = P[2].WithY(P[1].Y + size.Height);
                P[3] = P[3].WithY(P[2].Y);
                adjust = true;
            }
            if (adjust)
            {
                // The border is reset only when a side was too small.
                shape.AddBorderPoint(P, false);
            }
        }

        private void DrawFrameSelectRect(DrawingContext context)
        {
            // EmptyRect means no frame selection is in progress.
            if (m_frameRect != EmptyRect)
            {
                var pen = new Pen(Brushes.Black, 1, null, PenLineCap.Flat, PenLineJoin.Miter, 10);
                context.DrawRectangle(pen, m_frameRect);
            }
        }

        private void DrawMouseOper(DrawingContext g)
        {
            // Increasing and decreasing space draw the same guide line.
            switch (MouseOper)
            {
                case MouseOper.IncreaseSpace: DrawSplitSpace(g); break;
                case MouseOper.DecreaseSpace: DrawSplitSpace(g); break;
            }
        }

        private void DrawSplitSpace(DrawingContext g)
        {
            // A guide needs both a press point and a current point.
            if (m_downPoint.IsEmpty() || m_movePoint.IsEmpty()) return;
            if (m_dragLineMovType == DragLineType.None) return;
            // The rectangle spans the display plus all margins, so the guide crosses the whole
            // diagram.
            Rect rect = new Rect(0, 0, DisMargin.ToLeft + DisplayWidth + DisMargin.ToRight, DisMargin.ToTop + DisplayHeight + DisMargin.ToBottom);
            Point p2 = GetDragLineMousePoint();
            var pen = Pens.Black;
            // Ver draws a horizontal guide at the mouse Y, and Hor a vertical guide at the mouse
            // X.
            if (m_dragLineMovType == DragLineType.Ver) g.DrawLine(pen, new Point(rect.X, p2.Y), new Point(rect.Right, p2.Y));
            else if (m_dragLineMovType == DragLineType.Hor) g.DrawLine(pen, new Point(p2.X, rect.Top), new Point(p2.X, rect.Bottom));
        }

        private void DrawBorderFrameWhenIsDrag(DrawingContext context)
        {
            foreach (var elem in m_movElems)
            {
                // This test does not depend on elem, so when the press hit a RoundMark, no moved
                // element gets a frame.
                if (m_downHitTest != null && m_downHitTest.Element != null && m_downHitTest.Code == HitTestCode.RoundMark)
                {
                    continue;
                }
                else if (elem.Element is ILine line && line.IsGenLine)
                {
                    // Generalization lines use their own drag drawing instead of the element's
                    // border frame.
                    DrawGeneralizationLineWhenIsDrag(context, elem, line);
                    continue;
                }
                else
                {
                    // The element's new positions are scene points and are converted to diagram
                    // points before drawing.
                    elem.Element.DrawBorderFrameWhenIsDrag(context, this, elem, GetDiagramPtsByScenePts([.. elem.NewPoints]));
                }
            }
        }
    }
}
