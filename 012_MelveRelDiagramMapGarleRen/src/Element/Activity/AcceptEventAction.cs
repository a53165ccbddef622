/*
 * Draws an event-action shape derived from SendEventAction in one of two forms. The normal form is
 * an outline with a notch cut into its right or left side, chosen by FacingRight. When IsTimeEvent
 * is set it is drawn as a 20-wide hourglass instead. BuildBorderPoints makes the notched outline.
 * GetBorderNo and GetPointCorrection rebuild the same outline with DefaultExtension, so line ends
 * on the notched side land on the notch edges. IsTimeEvent comes from business update 0x80015 and
 * is saved as "isTimeEvent". It switches drawing, the drag frame, text placement and optimal size.
 */
using Avalonia;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Text;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
    public class AcceptEventAction : SendEventAction
    {
        /// <summary>
        /// Width of the hourglass used for a time event. GetPathPoints, the main-text position and
        /// GetOptimalSize all use it, so the text starts right where the hourglass ends.
        /// </summary>
        private int m_timeEventWidth = 20;
        private bool m_isTimeEvent = false;
        public bool IsTimeEvent
        {
            get
            {
                return m_isTimeEvent;
            }
            set
            {
                // Acts only on a real change. On a diagram it recomputes the text border points,
                // because GetTextMetaRectangle places the main text differently in time-event
                // mode.
                if (m_isTimeEvent != value)
                {
                    m_isTimeEvent = value;
                    if (this.Diagram != null)
                    {
                        this.ResetAllTextMetasBorderPoints(this.Diagram, true);
                    }
                }
            }
        }


        public AcceptEventAction() : base()
        {
        }

        protected override void DrawShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            if (this.IsTimeEvent)
            {
                var points = this.GetPathPoints(screenPs);

                IBrush? brushFill = null;
                if (this.FillPattern.IsFill)
                {
                    brushFill = this.FillPattern.FillBrush;
                }

                IPen? brushBorder = null;
                if (BorderPattern.IsDraw)
                {
                    brushBorder = BorderPattern.Pen;
                }

                context.DrawPolygon(brushFill, brushBorder, points);
            }
            else
            {
                base.DrawShape(context, dgm, screenPs);
            }
        }

        protected virtual Point[] GetPathPoints(Point[] points)
        {
            // The order top-left, top-left plus width, points[3], bottom plus width makes two
            // crossing edges, an hourglass. Example: points[0]=(10,10), points[2].Y=40,
            // points[3]=(10,40) gives (10,10),(30,10),(10,40),(30,40).
            return new Point[] { points[0], new Point(points[0].X + m_timeEventWidth, points[0].Y), points[3], new Point(points[0].X + m_timeEventWidth, points[2].Y) };
        }

        public override void DrawBorderFrameWhenIsDrag(DrawingContext graphics, IDiagram diagram, MovedElement mov, Point[] screenPoints)
        {
            if (this.IsTimeEvent)
            {
                var points = this.GetPathPoints(screenPoints);
                // In time-event mode the drag frame follows the hourglass rather than the base
                // outline.
                this.DrawBorderFrame(graphics, diagram, points);
            }
            else
            {
                base.DrawBorderFrameWhenIsDrag(graphics, diagram, mov, screenPoints);
            }
        }

        protected override Point[] BuildBorderPoints(Point[] originalPoints)
        {
            // Inserts a notch point pulled inward by Extension at the middle height of one side.
            // Example: corners (0,0),(100,0),(100,40),(0,40) with Extension 10 and FacingRight
            // give the point (90,20) between the right-hand corners.
            var rectangleBorderPoints = new Point[5];
            if (FacingRight)
            {
                rectangleBorderPoints[0] = originalPoints[0];
                rectangleBorderPoints[1] = originalPoints[1];
                rectangleBorderPoints[2] = new Point(originalPoints[1].X - Extension, (originalPoints[1].Y + originalPoints[2].Y) / 2);
                rectangleBorderPoints[3] = originalPoints[2];
                rectangleBorderPoints[4] = originalPoints[3];
            }
            else
            {
                rectangleBorderPoints[0] = originalPoints[0];
                rectangleBorderPoints[1] = originalPoints[1];
                rectangleBorderPoints[2] = originalPoints[2];
                rectangleBorderPoints[3] = originalPoints[3];
                rectangleBorderPoints[4] = new Point(originalPoints[0].X + Extension, (originalPoints[0].Y + originalPoints[3].Y) / 2);
            }
            return rectangleBorderPoints;
        }

        public override Point GetPointCorrection(ILine line, IEndPoint ep, Point crossPt)
        {
            // Only the notched side needs correction: the right side (border 1) when facing right,
            // the left side (border 3) otherwise. Top and bottom pass through unchanged.
            if (ep.BorderNo == 0 || ep.BorderNo == 2) return crossPt;
            if (FacingRight && ep.BorderNo == 3) return crossPt;
            if (!FacingRight && ep.BorderNo == 1) return crossPt;

            // Rebuilds the five-point notched outline the same way GetBorderNo does, using
            // DefaultExtension, so both agree on the notch position.
            var ps = GetScenePos();
            var points = new List<Point>(ps);
            if (FacingRight)
                points.Insert(2, new Point(ps[1].X - DefaultExtension, (ps[1].Y + ps[2].Y) / 2));
            else
                points.Add(new Point(ps[0].X + DefaultExtension, (ps[1].Y + ps[2].Y) / 2));
            ps = points.ToArray();

            Point pFrom, pTo, p3, probeStart, probeEnd;
            if (FacingRight)
            {
                pFrom = ps[1];
                pTo = ps[2];
                p3 = ps[3];
                probeStart = new Point(crossPt.X + 1, crossPt.Y);
                probeEnd = new Point(pTo.X - 1, probeStart.Y);
            }
            else
            {
                pFrom = ps[0];
                pTo = ps[4];
                p3 = ps[3];
                probeStart = new Point(crossPt.X - 1, crossPt.Y);
                probeEnd = new Point(pTo.X + 1, probeStart.Y);
            }

            // A horizontal probe runs from just outside the border to just past the notch tip and
            // is tested against both notch edges. Example: corners (0,0)-(100,40),
            // DefaultExtension 10, facing right, crossPt (100,30): the probe (101,30)-(89,30)
            // meets the edge (90,20)-(100,40) at (95,30).
            var p = GeoToolkit.LineSegmentIntersectsWithLineSegment(probeStart, probeEnd, pFrom, pTo);
            if (p.IsEmpty()) p = GeoToolkit.LineSegmentIntersectsWithLineSegment(probeStart, probeEnd, pTo, p3);
            // If neither notch edge is hit, the original crossing point is kept.
            if (p.IsEmpty()) return crossPt;
            return p;
        }

        public override Int32 GetBorderNo(Point point)
        {
            var ps = GetScenePos();
            var points = new List<Point>(ps);
            if (FacingRight)
                points.Insert(2, new Point(ps[1].X - DefaultExtension, (ps[1].Y + ps[2].Y) / 2));
            else
                points.Add(new Point(ps[0].X + DefaultExtension, (ps[1].Y + ps[2].Y) / 2));
            ps = points.ToArray();

            Rect rt;
            if (FacingRight)
            {
                // The box between the notch tip and the outer side, shrunk by 1 at top and bottom
                // so the corners still belong to the top and bottom borders. Example: for
                // (0,0)-(100,40) with DefaultExtension 10 it is (90,1,10,38).
                rt = new Rect(ps[2].X, ps[1].Y + 1, DefaultExtension, ps[3].Y - ps[1].Y - 2);
            }
            else
            {
                rt = new Rect(ps[0].X, ps[0].Y + 1, DefaultExtension, ps[2].Y - ps[1].Y - 2);
            }
            if (rt.Contains(point))
            {
                // A point inside the notch area counts as the notched side, matching the border
                // numbers GetPointCorrection adjusts.
                return FacingRight ? 1 : 3;
            }
            var result = base.GetBorderNo(point);
            return result;
        }

        protected override void UpdatePropertyValue(IDiagram? dgm, ITextMeta?[] textMetas, BusinessUpdateContent content)
        {
            if (content.UpdateType == 0x80015)
            {
                // True only when the first item's text is exactly "1"; no items or any other text
                // gives false.
                var v = content.Items.Count > 0 && content.Items[0].Text == "1";
                dgm.UpdateValue(this, nameof(IsTimeEvent), v, false);
            }
            else
            {
                base.UpdatePropertyValue(dgm, textMetas, content);
            }
        }

        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta textElem)
        {
            if (this.IsTimeEvent)
            {
                return this.GetTextMetaRectangleWhenIsTimeEvent(dgm, textElem);
            }
            else
            {
                return base.GetTextMetaRectangle(dgm, textElem);
            }
        }

        public Rect GetTextMetaRectangleWhenIsTimeEvent(IDiagram dgm, ITextMeta textElem)
        {
            if (IsTimeEvent)
            {
                if (textElem.IsMainText)
                {
                    // A null full text is replaced by a fixed placeholder string, so the rectangle
                    // keeps a measurable size.
                    String str = this.TextMeta.FullText ?? "杉石";
                    var size = dgm.MeasureString(str, TextMeta.FontPattern);
                    var points = this.GetScenePos();
                    points = this.GetPathPoints(points);
                    // The text starts at the hourglass's right edge and is centred vertically,
                    // rounded up. Example: top 10, bottom 40, text height 15 gives y = ceil(17.5)
                    // = 18.
                    int y = (Int32)Math.Ceiling((points[3].Y + points[0].Y - size.Height) / 2);
                    return new Rect(points[1].X, y, size.Width, size.Height);
                }
                else
                {
                    // Only the main text is placed in time-event mode; other texts get an empty
                    // rectangle.
                    return ExtendClass.EmptyRect;
                }
            }
            else
            {
                return base.GetTextMetaRectangle(dgm, textElem);
            }
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, Boolean isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            if (this.IsTimeEvent)
            {
                // Written only when true, so a missing key leaves the default false on read.
                entities.Add(new EntityDefinition("isTimeEvent", this.IsTimeEvent.ToString()));
            }
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, Boolean isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            entities.ReadValueFrom("isTimeEvent", ed =>
            {
                // An unparsable value leaves IsTimeEvent unchanged.
                if (bool.TryParse(ed.Value, out var value))
                {
                    this.IsTimeEvent = value;
                }
            }, !isTemplate);
        }

        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.Default, Double cwidth = 0)
        {
            if (this.IsTimeEvent)
            {
                var ps = GetScenePos();
                var textSize = ElementExtend.GetTextMetaSize(this.TextMeta, true);
                // Width is the hourglass plus the text width, and height is capped at 20. Example:
                // text width 60 and current height 40 give 80x20.
                return new Size(m_timeEventWidth + textSize.Width, Math.Min(m_timeEventWidth, ps[2].Y - ps[0].Y));
            }
            else
            {
                return base.GetOptimalSize(type, cwidth);
            }
        }
    }
}
