/*
 * Handles interactive creation of straight connectors. DrawTempLine previews one segment from the
 * start anchor to the mouse, stores it in scene coordinates and draws caps. TempCreateComplete
 * then snaps each attached end to its element, aiming from the element's center toward the other
 * end.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Model.Line.LineOper
{
    public class StraightOper : BaseTypeOper
    {
        public StraightOper(ILine line)
            : base(line)
        {
        }

        /// <summary>
        /// The start is the temporary point for a free start, the outline crossing toward the mouse
        /// for a shape, or the crossing at its own temporary point for a line. Any other element
        /// leaves EmptyPoint, and nothing is drawn.
        /// </summary>
        public override void DrawTempLine(DrawingContext context, IDiagram dgm, IElement trgElem, Point sceneMousePt)
        {
            if (this.Line.Start == null)
                return;
            Point start = ExtendClass.EmptyPoint;
            if (this.Line.Start.AttachElem == null)
            {
                start = this.Line.Start.GetTempPoint();
            }
            else if (this.Line.Start.AttachElem is IShape)
            {
                start = this.Line.Start.GetTempCrossPoint(sceneMousePt);
            }
            else if (this.Line.Start.AttachElem is ILine)
            {
                start = this.Line.Start.GetTempCrossPoint(this.Line.Start.GetTempPoint());
            }
            if (start != ExtendClass.EmptyPoint)
            {
                start = dgm.GetDiagramPtByScenePt(start);
                sceneMousePt = dgm.GetDiagramPtByScenePt(sceneMousePt);
                this.Line.TempPsWhenCreating = dgm.GetScenePtsByDiagramPts(new Point[] { start, sceneMousePt });
                // The segment is drawn in its original order and TempPsWhenCreating keeps that
                // order; only the points given to the caps are reversed when StartEndExChange is
                // set.
                context.DrawLine(this.Line.LinePattern.Pen, start, sceneMousePt);


                List<Point> pts = new(new Point[] { start, sceneMousePt });
                if (this.Line.StartEndExChange)
                    pts.Reverse();
         
                Point[] screenPts = pts.ToArray();
                ((MelveRel.DiagramMap.Core.Model.Line.Line)(object)this.Line).DrawStartCap(context, this.Line.LinePattern.Pen, screenPts);
                ((MelveRel.DiagramMap.Core.Model.Line.Line)(object)this.Line).DrawEndCap(context, this.Line.LinePattern.Pen, screenPts);

            }
        }

        public override void TempCreateComplete()
        {
            this.SetEndPoint(this.Line.Start);
            this.SetEndPoint(this.Line.End);
        }

        /// <summary>
        /// A shape end aims from its center toward the other end's shape center, or toward that
        /// end's temporary point when the other end is not on a shape.
        /// </summary>
        private void SetEndPoint(IEndPoint ep)
        {
            if (ep.AttachElem == null)
                return;
            Point newPt = ExtendClass.EmptyPoint;
            if (ep.AttachElem is IShape attachShape)
            {
                Point center = ep.AttachElem.GetCenterPoint(ep);
                var otherEp = ep.GetOtherEndPoint();
                // Without another end point, this end is left untouched and never reaches the base
                // SetEndPoint.
                if (otherEp == null)
                    return;
                Point other = otherEp.AttachElem is IShape ? ((IShape)otherEp.AttachElem).GetCenterPoint() : otherEp.GetTempPoint();
                // For shapes shown as images, an existing temporary point is kept as it is instead
                // of being snapped to the outline.
                if ((attachShape.Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImage ||
                    attachShape.Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImageAndText) &&
                    ep.GetTempPoint() != ExtendClass.EmptyPoint)
                {
                    newPt = ep.GetTempPoint();
                }
                else
                {
                    if (ep.IsInput)
                    {
                        newPt = ep.AttachElem.GetScenePos(false).GetCrossPoint(center, other);
                    }
                    else
                    {
                        newPt = ep.AttachElem.GetScenePos(false).GetCrossPoint(center, other);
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

            this.SetEndPoint(ep, newPt);
        }
    }
}
