/*
 * Places message ends on the left or right edge of a sequence-diagram canvas. CanvasRandomInferer
 * pairs a straight infer and a rectangular infer for one canvas. The straight infer derives the
 * edge point from the border number or from the element at the other end. It also snaps a point
 * being dragged onto the nearer vertical edge, leaving y as it is.
 */
using System;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Infer
{
    public class CanvasRandomInferer : BaseEndPointPositionInfer
    {
        public CanvasRandomInferer(Canvas ele)
          : base(ele)
        {
            this.StraightInfer = new CanvasRandomStraightInfer(ele);
            this.RectangularInfer = new CanvasRandomRectanglePointInfer(ele);
        }
    }

    public class CanvasRandomStraightInfer : BaseStraightInfer
    {
        private Canvas m_canvas;

        public CanvasRandomStraightInfer(Canvas ele)
          : base(ele)
            => this.m_canvas = ele;

        public override Point GetCrossPoint(IDiagram dgm, IEndPoint ep, bool realValue = true)
        {
            // For a lost message, BorderNo 1 means the right edge and any other value means the
            // left edge. y is the canvas top plus the stored distance, so Top 40 and Distance 15
            // on border 1 give (Right, 55).
            if (ep.Line is LostMessage)
            {
                double x;
                switch (ep.BorderNo)
                {
                    case 1:
                        x = this.m_canvas.Right;
                        break;
                    default:
                        x = this.m_canvas.Left;
                        break;
                }
                return new Point(x, this.m_canvas.Top + ep.Distance);
            }
            IEndPoint otherEndPoint = ep.GetOtherEndPoint();
            if (otherEndPoint != null)
            {
                IElement attachElem = ((IAttach)ep.GetOtherEndPoint())?.AttachElem;
                if (attachElem != null)
                {
                    double crossPointX = InfererExtensions.GetCrossPointX((IShape)this.m_canvas, ep.IsInput, attachElem);
                    return new Point(crossPointX, this.m_canvas.Top + ep.Distance);
                }
            }
            // With no far endpoint, or nothing attached to it, ExtendClass.EmptyPoint is returned
            // instead of a real coordinate.
            return ExtendClass.EmptyPoint;
        }

        public override Point GetTempCrossPoint(IDiagram dgm, IEndPoint tempEp, Point point)
        {
            Message.Message line = tempEp.Line as Message.Message;
            if (line != null)
            {
                // A diagonal message snaps the endpoint's temporary point, and other messages snap
                // the mouse location. Lines that are not messages keep the mouse location.
                if (line is DiagonalMessage)
                {
                    Point tempPoint = tempEp.GetTempPoint();
                    point = this.ReviseTempSourcePoint(tempPoint);
                }
                else
                    point = this.ReviseTempSourcePoint(point);
            }
            return point;
        }

        protected virtual Point ReviseTempSourcePoint(Point tempSrcPt)
        {
            if (tempSrcPt.X != this.m_canvas.Left || tempSrcPt.X != this.m_canvas.Right)
            {
                // Picks whichever vertical edge is closer, and a tie goes to Left. With Left 0 and
                // Right 300, x 120 snaps to 0 and x 180 snaps to 300.
                if (Math.Abs(tempSrcPt.X - this.m_canvas.Left) <= Math.Abs(tempSrcPt.X - this.m_canvas.Right))
                    tempSrcPt = tempSrcPt.WithX(this.m_canvas.Left);
                else
                    tempSrcPt = tempSrcPt.WithX(this.m_canvas.Right);
            }
            return tempSrcPt;
        }
    }

    public class CanvasRandomRectanglePointInfer : BaseRectangularInfer
    {
        public CanvasRandomRectanglePointInfer(Canvas ele)
          : base(ele)
        {
        }
    }
}
