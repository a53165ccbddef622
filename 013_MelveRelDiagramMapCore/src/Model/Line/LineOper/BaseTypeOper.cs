/*
 * Holds the drawing, hit-testing and temporary-creation behavior shared by the line operators,
 * working on the ILine given at construction. Draw renders either the line's split segments
 * (straight lines, half circles or angled arcs), mapping each segment's scene points to diagram
 * coordinates, or the passed screen polyline, and then adds selection marks. The temporary-line
 * methods here do nothing or return their input, so subclasses can override them. SetEndPoint
 * records where an end point meets its attached element before moving it. OnHitTest tries point
 * hits, then whole-element hits, then segment hits, and returns the first non-null result.
 */
using System;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Model.Line.LineOper
{
    public class BaseTypeOper
    {
        public ILine Line { get; private set; }

        public BaseTypeOper(ILine line)
        {
            this.Line = line;
        }

        /// <summary>
        /// With fewer than two screen points nothing is drawn, not even the selection marks. When
        /// UsingLegend is set, each stroke is drawn first with BackPen and then with Pen, so Pen
        /// lies on top of the backing stroke.
        /// </summary>
        public virtual void Draw(DrawingContext graphics, IDiagram dgm, Point[] screenPts)
        {
            if (screenPts.Length < 2)
                return;
            // Split segments are drawn from their own scene coordinates, so in this branch
            // screenPts is used only for the length check and the selection marks.
            if (this.Line.AllowSplitSegment && this.Line.Segments.Count > 0)
            {
                foreach (var item in this.Line.Segments)
                {
                    if (item.SegmentType == SegmentType.Line)
                    {
                        Point start = dgm.GetDiagramPtByScenePt(item.Start);
                        Point end = dgm.GetDiagramPtByScenePt(item.End);
                        if (this.Line.LinePattern.UsingLegend)
                            graphics.DrawLine(this.Line.LinePattern.BackPen, start, end);
                        graphics.DrawLine(this.Line.LinePattern.Pen, start, end);
                    }
                    else if (item.SegmentType == SegmentType.HalfCircle)
                    {
                        this.DrawArc(graphics, dgm, item);
                    }
                    else if (item.SegmentType == SegmentType.Angle && item.AngleParam != null)
                    {
                        double radius = item.AngleParam.Radius;
                        // The arc box is a square of side 2*radius around the angle center, mapped
                        // to diagram space, and half its size is the arc radius; a positive
                        // SweepAngle draws clockwise and any other value counter-clockwise.
                        Rect rect = dgm.GetDiagramRectangle(new Rect(item.AngleParam.CenterPt.X - radius, item.AngleParam.CenterPt.Y - radius, radius * 2, radius * 2));
                        Point start = dgm.GetDiagramPtByScenePt(item.Start);
                        Point end = dgm.GetDiagramPtByScenePt(item.End);
                        if (this.Line.LinePattern.UsingLegend)
                            graphics.DrawArc(this.Line.LinePattern.BackPen, start, end, rect.Size / 2, false, item.AngleParam.SweepAngle > 0 ? SweepDirection.Clockwise : SweepDirection.CounterClockwise);
                        graphics.DrawArc(this.Line.LinePattern.Pen, start, end, rect.Size / 2, false, item.AngleParam.SweepAngle > 0 ? SweepDirection.Clockwise : SweepDirection.CounterClockwise);
                    }
                }
            }
            else
            {
                if (this.Line.LinePattern.UsingLegend)
                    graphics.DrawLines(this.Line.LinePattern.BackPen, screenPts);
                graphics.DrawLines(this.Line.LinePattern.Pen, screenPts);
            }

            if (this.Line.Selected && this.Line.MouseUpState)
            {
                // Generated lines take the separate selection drawing only when they have more
                // than three points; otherwise the generic marks are drawn.
                if (this.Line.IsGenLine && screenPts.Length > 3)
                {
                    this.DrawSelectedGenLine(graphics, dgm, screenPts);
                }
                else
                {
                    graphics.DrawSelectedMark(screenPts);
                }
            }
        }

        /// <summary>
        /// 绘制弧段
        /// </summary>
        private void DrawArc(DrawingContext graphics, IDiagram dgm, SegmentInfo seg)
        {
            // The arc's bounding square is centered on the segment midpoint with half-side
            // ShrinkLength; for example Start (0,0) and End (20,0) give a square centered at
            // (10,0).
            int shrinkLength = ConstantDefine.ShrinkLength;
            Rect rect = new((seg.Start.X + seg.End.X) / 2 - shrinkLength, (seg.Start.Y + seg.End.Y) / 2 - shrinkLength, shrinkLength * 2, shrinkLength * 2);
            // The angle is converted from radians to degrees, and only the resulting sweep sign
            // affects drawing. From -90 to 90 inclusive the sweep stays +180 (clockwise). Above
            // 90, or below -90 down to -180, it becomes -180 (counter-clockwise); for example 135
            // degrees gives -180.
            double angle = GeoToolkit.Angle(seg.Start, seg.End) / Math.PI * 180;
            double sweepAngle = 180;
            if (angle >= 0 && angle <= 90)
            {
                angle += 180;
            }
            else if (angle > 90 && angle < 181)
            {
                angle -= 180;
                sweepAngle = -180;
            }
            else if (angle >= -90 && angle < 0)
            {
                angle += 180;
            }
            else if (angle <= -90 && angle >= -180)
            {
                angle += 180;
                sweepAngle = -180;
            }

            rect = dgm.GetDiagramRectangle(rect);
            // If the mapped box is 2 units or smaller in either dimension, the arc is skipped, so
            // at small zoom this segment draws nothing.
            if (rect.Width > 2 && rect.Height > 2)
            {
                Point start = dgm.GetDiagramPtByScenePt(seg.Start);
                Point end = dgm.GetDiagramPtByScenePt(seg.End);
                if (this.Line.LinePattern.UsingLegend)
                    graphics.DrawArc(this.Line.LinePattern.BackPen, start, end, rect.Size / 2, false, sweepAngle > 0 ? SweepDirection.Clockwise : SweepDirection.CounterClockwise);
                graphics.DrawArc(this.Line.LinePattern.Pen, start, end, rect.Size / 2, false, sweepAngle > 0 ? SweepDirection.Clockwise : SweepDirection.CounterClockwise);
            }
        }


        private void DrawSelectedGenLine(DrawingContext graphics, IDiagram dgm, Point[] screenPts)
        {
        }

        public virtual void DrawTempLine(DrawingContext context, IDiagram dgm, IElement trgElem, Point sceneMousePt)
        { }

        public virtual Point AddTempClickPoint(IDiagram dgm, Point scenePt)
        {
            return scenePt;
        }

        public virtual void TempCreateComplete()
        { }

        /// <summary>
        /// For an attached end, the border number is chosen relative to the other end's attached
        /// element, and the distance along that border is stored. The point itself is then set
        /// unless the attached element is a text element; an unattached end point still gets its
        /// point set.
        /// </summary>
        public void SetEndPoint(IEndPoint ep, Point point)
        {
            IElement elem = ep.AttachElem;
            if (elem != null)
            {
                int borderNo = elem.GetBorderNo(ep.GetOtherEndPoint().AttachElem, point);
                int distance = elem.GetPointDistance(borderNo, point);
                ep.BorderNo = borderNo;
                ep.Distance = distance;
            }
            if (elem is not ITextMeta)
                ep.SetPoint(point, true);
        }

        /// <summary>
        /// Point and element hits are tried only when the line is selected and allows point moves.
        /// Segment hits are always tried last.
        /// </summary>
        public virtual HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            Point[] scenePts = this.Line.GetScenePos(false);
            HitTest halt = null;
            if (this.Line.Selected && this.Line.AllowPointMove)
            {
                halt = this.Line.OnHitTestPoint(dgm, scenePt, state, scenePts);
                if (halt != null)
                    return halt;
                var arr = dgm.Selections;
                // When exactly two elements are selected and the second is a text element attached
                // to the first, the element hit test is skipped, leaving only the segment test.
                if (arr.Length > 1)
                {
                    if (arr.Length == 2)
                    {
                        if (arr[1] is ITextMeta textMeta && textMeta.AttachID == arr[0].ID)
                        {

                        }
                        else
                        {
                            halt = this.Line.OnHitTestElement(scenePt, scenePts);
                        }
                    }
                    else
                    {
                        halt = this.Line.OnHitTestElement(scenePt, scenePts);
                    }
                    if (halt != null)
                        return halt;
                }
             

            }
            halt = this.Line.OnHitTestSegment(dgm, scenePt, state, scenePts);
            return halt;
        }
    }
}
