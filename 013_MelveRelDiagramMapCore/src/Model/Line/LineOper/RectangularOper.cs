/*
 * Handles interactive creation of rectangular connectors and hands path routing to a CreatingInfer
 * created on demand. DrawTempLine asks the infer for a routed path from the start element to the
 * target or the mouse, corrects both ends against their elements, stores the path as
 * TempPsWhenCreating and draws it with caps. AddTempClickPoint turns a click into a bend point
 * taken from the same routing. TempCreateComplete routes the final path, snaps both end points and
 * keeps only the interior points as the line's Points.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Model.Line.LineOper
{
    public class RectangularOper : BaseTypeOper
    {
        private MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.CreatingInfer m_infer = null;

        public RectangularOper(ILine line)
            : base(line)
        {
        }

        /// <summary>
        /// Created on first access and bound to this operator's line.
        /// </summary>
        public MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.CreatingInfer Infer
        {
            get
            {
                if (m_infer == null)
                    m_infer = new MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.CreatingInfer(this.Line);
                return m_infer;
            }
        }

        public override void DrawTempLine(DrawingContext context, IDiagram dgm, IElement trgElem, Point sceneMousePt)
        {
            IShape startShp;
            List<Point> pts = new();

            // A target whose ID is "Canvas", or any text element, is treated as no target, so
            // routing then follows the mouse.
            if (!(trgElem == null || trgElem.ID != "Canvas") || trgElem is ITextMeta)
                trgElem = null;

            // When the start shape is itself attached to another element, a different target shape
            // whose rectangle contains the start shape's rectangle is also dropped.
            if (!this.Line.Start.IsEmpty && (startShp = this.Line.Start.AttachElem as IShape) != null && startShp.AttachElem != null)
            {
                if (trgElem != null)
                {
                    if (trgElem is IShape trgShp && this.Line.Start.AttachElem != trgShp
                        && trgShp.GetSceneRectangle().Contains(startShp.GetSceneRectangle()))
                        trgElem = null;
                }
            }

            Point[] pt = this.Infer.GetTrgElementTempCrossPoint(this.Line.Start.AttachElem, trgElem, sceneMousePt, false);
            if (pt != null && pt.Length > 0)
            {
                pts.AddRange(pt.ToList());
            }
            // A path is drawn only when routing yields at least two points.
            if (pts.Count > 1)
            {
                if (this.Line.StartEndExChange)
                    pts.Reverse();
                Point[] sceneLinePts = pts.ToArray();
                // The start is corrected by the source element when there is one, and the end only
                // when a target remains; with no target, the last point stays at the routed mouse
                // end.
                Point newStart = sceneLinePts[0];
                IElement elem = this.Line.GetSourceElement();
                if (elem != null)
                    newStart = elem.GetPointCorrection(this.Line, this.Line.Start, sceneLinePts[0]);
                Point newTrgPt = sceneLinePts[^1];
                if (trgElem != null)
                    newTrgPt = trgElem.GetPointCorrection(this.Line, this.Line.End, sceneLinePts[^1]);
                sceneLinePts[0] = newStart; sceneLinePts[^1] = newTrgPt;
                this.Line.TempPsWhenCreating = sceneLinePts;
                Point[] screenPts = dgm.GetDiagramPtsByScenePts(sceneLinePts);
                context.DrawLines(this.Line.LinePattern.Pen, screenPts);
                ((MelveRel.DiagramMap.Core.Model.Line.Line)(object)this.Line).DrawStartCap(context, this.Line.LinePattern.Pen, screenPts);
                ((MelveRel.DiagramMap.Core.Model.Line.Line)(object)this.Line).DrawEndCap(context, this.Line.LinePattern.Pen, screenPts);
            }
        }

        /// <summary>
        /// Returns EmptyPoint when the start is empty or routing yields fewer than two points. On
        /// the first click, with no key points yet, it returns the second routed point; after that
        /// it returns the second to last. For a route S, P1, P2, M this gives P1 first and P2
        /// later.
        /// </summary>
        public override Point AddTempClickPoint(IDiagram dgm, Point scenePt)
        {
            if (!this.Line.Start.IsEmpty)
            {
                Point[] pts = this.Infer.GetTrgElementTempCrossPoint(this.Line.Start.AttachElem, null, scenePt, false);
                if (pts.Length > 1)
                {
                    Point[] keys = this.Line.GetKeyPoints();
                    if (keys.Length == 0)
                        return pts[1];
                    return pts[^2];
                }
                else
                    return ExtendClass.EmptyPoint;
            }

            return ExtendClass.EmptyPoint;
        }

        /// <summary>
        /// Routes with the real end element and the final flag set to true. The start is snapped
        /// directly, while the end asks the attached shape's or line's RectangularInfer for its
        /// crossing point.
        /// </summary>
        public override void TempCreateComplete()
        {
            if (this.Line.Diagram == null)
                return;
            List<Point> linePts = new();
            Point[] pts = this.Infer.GetTrgElementTempCrossPoint(this.Line.Start.AttachElem, this.Line.End.AttachElem, this.Line.End.GetTempPoint(), true);
            if (pts != null && pts.Length > 0)
            {
                linePts.AddRange(pts.ToList());
            }

            if (linePts.Count > 0)
            {
                Point start = linePts[0];
                Point end = linePts[^1];
                this.SetEndPoint(this.Line.Start, start);
                if (this.Line.End.AttachElem is IShape attachShape)
                    end = attachShape.EndPointPostionInfer.RectangularInfer.GetTempCrossPoint(this.Line.Diagram, this.Line.End, end);
                else if (this.Line.End.AttachElem is ILine attachLine)
                    end = attachLine.EndPointPostionInfer.RectangularInfer.GetTempCrossPoint(this.Line.Diagram, this.Line.End, this.Line.End.GetTempPoint());
                this.SetEndPoint(this.Line.End, end);
                // The first and last routed points now live in the end points, so only bend points
                // are kept in Points; for example a route A, B, C, D stores B, C.
                linePts.RemoveAt(linePts.Count - 1);
                linePts.RemoveAt(0);
                this.Line.Points = linePts.ToArray();
            }
        }
    }
}
