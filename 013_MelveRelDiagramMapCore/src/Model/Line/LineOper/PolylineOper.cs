/*
 * Handles interactive creation of polyline connectors. While the user drags, DrawTempLine builds a
 * preview from the start anchor, the clicked key points and the mouse. It stores that preview in
 * scene coordinates as TempPsWhenCreating and draws it with caps. On completion,
 * TempCreateComplete snaps each attached end point to its element's outline along the adjacent
 * segment. It skips this when both ends share an element, or when one shape's rectangle contains
 * the other's.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Model.Line.LineOper
{
    public class PolylineOper : BaseTypeOper
    {
        public PolylineOper(ILine line)
            : base(line)
        {
        }

        /// <summary>
        /// Nothing is drawn when GetStartPoint yields EmptyPoint, for example when the start is
        /// attached to an element that is neither a shape nor a line. Points are mapped to diagram
        /// space for drawing and mapped back to scene space for storage.
        /// </summary>
        public override void DrawTempLine(DrawingContext context, IDiagram dgm, IElement trgElem, Point sceneMousePt)
        {
            var start = GetStartPoint(sceneMousePt);
            if (start != ExtendClass.EmptyPoint)
            {
                List<Point> pts = new();
                start = dgm.GetDiagramPtByScenePt(start);
                pts.Add(start);
                Point[] keypts = this.Line.GetKeyPoints();
                pts.AddRange(dgm.GetDiagramPtsByScenePts(keypts));
                sceneMousePt = dgm.GetDiagramPtByScenePt(sceneMousePt);
                pts.Add(sceneMousePt);

                // When StartEndExChange is set, the point order is reversed before it is stored,
                // drawn and capped.
                if (this.Line.StartEndExChange)
                    pts.Reverse();

                Point[] screenPts = pts.ToArray();
                this.Line.TempPsWhenCreating = dgm.GetScenePtsByDiagramPts(screenPts);
                context.DrawLines(this.Line.LinePattern.Pen, screenPts);
                ((MelveRel.DiagramMap.Core.Model.Line.Line)(object)this.Line).DrawStartCap(context, this.Line.LinePattern.Pen, screenPts);
                ((MelveRel.DiagramMap.Core.Model.Line.Line)(object)this.Line).DrawEndCap(context, this.Line.LinePattern.Pen, screenPts);
            }
        }

        /// <summary>
        /// For a shape start, the outline crossing is aimed at the first key point, or at the mouse
        /// when no key point exists yet. For a line start, it is aimed at the start's own temporary
        /// point.
        /// </summary>
        private Point GetStartPoint(Point sceneMousePt)
        {
            var keypts = this.Line.GetKeyPoints();
            Point start;
            if (this.Line.Start.AttachElem == null)
            {
                start = this.Line.Start.GetTempPoint();
            }
            else if (this.Line.Start.AttachElem is IShape)
            {
                start = this.Line.Start.GetTempCrossPoint(keypts.Length > 0 ? keypts[0] : sceneMousePt);
            }
            else if (this.Line.Start.AttachElem is ILine)
            {
                start = this.Line.Start.GetTempCrossPoint(this.Line.Start.GetTempPoint());
            }
            else
            {
                start = ExtendClass.EmptyPoint;
            }

            return start;
        }

        /// <summary>
        /// Ends on the same element are left as they are; when one shape contains the other,
        /// ClearEndPointPosition is called instead of snapping.
        /// </summary>
        public override void TempCreateComplete()
        {
            if (this.Line.Start.AttachElem == this.Line.End.AttachElem)
                return;
            IShape startAttachShape = this.Line.Start.AttachElem as IShape;
            IShape endAttachShape = this.Line.End.AttachElem as IShape;
            if (startAttachShape != null && endAttachShape != null)
            {
                Rect startRect = startAttachShape.GetSceneRectangle();
                Rect endRect = endAttachShape.GetSceneRectangle();
                if (startRect.Contains(endRect) || endRect.Contains(startRect))
                {
                    this.Line.ClearEndPointPosition();
                    return;
                }
            }
            Point[] linePs = this.Line.GetScenePos(false);
            this.SetEndPoint(this.Line.Start, linePs);
            this.SetEndPoint(this.Line.End, linePs);
        }

        /// <summary>
        /// When IsInput is set, the crossing from the shape center is aimed at linePs[1]; otherwise
        /// it is aimed at linePs[^2], so for points A, B, C both ends aim at B. With one point or
        /// fewer, newPt stays EmptyPoint and is still passed to the base SetEndPoint.
        /// </summary>
        private void SetEndPoint(IEndPoint ep, Point[] linePs)
        {
            if (ep.AttachElem == null)
                return;
            Point newPt = ExtendClass.EmptyPoint;
            if (ep.AttachElem is IShape attachShape)
            {
                Point center = ep.AttachElem.GetCenterPoint(ep);
                if (linePs.Length > 1)
                {
                    if (ep.IsInput)
                    {
                        newPt = ep.AttachElem.GetScenePos(false).GetCrossPoint(center, linePs[1]);
                    }
                    else
                    {
                        newPt = ep.AttachElem.GetScenePos(false).GetCrossPoint(center, linePs[^2]);
                    }
                }
            }
            else if (ep.AttachElem is ILine attachLine)
            {
                if (attachLine.EndPointPostionInfer.StraightInfer != null)
                {
                    newPt = attachLine.EndPointPostionInfer.StraightInfer.GetTempCrossPoint(this.Line.Diagram, ep, ep.GetTempPoint());
                }
            }

            base.SetEndPoint(ep, newPt);
        }
    }
}
