/*
 * Works out where a message line meets an activation bar on a sequence diagram. ActivationInferer
 * pairs a straight infer and a rectangular infer for one bar. The straight infer chooses x from
 * the kind of bar and the kind of message, and takes y from the bar top plus the endpoint's stored
 * distance. While a message is being drawn, its temporary point is snapped to the bar's middle x
 * and kept no higher than the bar's top.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Polyline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Infer
{
    public class ActivationInferer : BaseEndPointPositionInfer
    {
        public ActivationInferer(Activation.Activation ele) : base(ele)
        {
            this.StraightInfer = new ActivationConnStraightInfer(ele);
            this.RectangularInfer = new ActivationConnRectangularInfer(ele);
        }
    }

    public class ActivationConnStraightInfer : BaseStraightInfer
    {
        private readonly Activation.Activation m_bar;

        public ActivationConnStraightInfer(Activation.Activation ele) : base(ele)
        {
            m_bar = ele;
        }

        /// <summary>
        /// The checks run in order and the first match wins: a delete bar gives its center for both
        /// x and y, an invisible bar gives its middle x, and a recursive message gives the right
        /// edge. Found and lost messages take the side that faces the other end. Any other message
        /// asks InfererExtensions, using the element the far end is attached to. Example: Top 100
        /// and Distance 25 give y 125 for every bar kind except delete.
        /// </summary>
        public override Point GetCrossPoint(IDiagram diagram, IEndPoint endpoint, bool realValue = true)
        {
            Activation.Activation activation = this.m_bar;
            double x;
            double y = activation.Top + endpoint.Distance;
            if (activation is DeleteActivation)
            {
                Point center = activation.Center;
                x = center.X;
                y = center.Y;
            }
            else if (activation is InvisibleActivation)
                x = activation.MiddleX;
            else if (endpoint.Line is RecursiveMessage)
                x = activation.Right;
            else if (endpoint.Line is FoundMessage || endpoint.Line is LostMessage)
            {
                x = GetConnXWhenMsgIsLostOrFoundMsg(endpoint.Line, activation);
            }
            else
            {
                IEndPoint otherEndPoint = endpoint.GetOtherEndPoint();
                if (otherEndPoint != null)
                {
                    IElement attachElem = ((IAttach)otherEndPoint).AttachElem;
                    // A far end that is not yet attached to anything falls back to this endpoint's
                    // temporary point.
                    if (attachElem == null)
                        return endpoint.GetTempPoint();
                    x = InfererExtensions.GetCrossPointX(activation, endpoint.IsInput, attachElem);
                }
                else
                    x = 0.0;
            }
            return new Point(x, y);
        }

        /// <summary>
        /// 获取连接点x坐标
        /// </summary>
        /// <param name="line">连线</param>
        /// <param name="bar">激活条</param>
        /// <returns></returns>
        private double GetConnXWhenMsgIsLostOrFoundMsg(ILine line, Activation.Activation bar)
        {
            IElement srcElem = line.GetSourceElement();
            IElement trgElem = line.GetTargetElement();
            // Missing ends, or ends with no scene points, give 0 so the indexing below never runs
            // on an empty array.
            if (srcElem == null || trgElem == null || trgElem.GetScenePos().Length == 0 || srcElem.GetScenePos().Length == 0)
                return 0.0;
            Point[] srcPoints = srcElem.GetScenePos();
            Point[] trgPoints = trgElem.GetScenePos();
            // The first scene points show which way the message runs. With the source at x 50 and
            // the target at x 200, a bar that is the source exits on Right and a bar that is the
            // target is entered on Left. Equal x falls to the mirrored branch.
            if (srcPoints[0].X < trgPoints[0].X)
            {
                if (srcElem == bar)
                    return bar.Right;
                return bar.Left;
            }
            else
            {
                if (srcElem == bar)
                    return bar.Left;
                return bar.Right;
            }
        }

        public override Point GetTempCrossPoint(IDiagram diagram, IEndPoint tempEndpoint, Point mouseLocation)
        {
            Message.Message line = tempEndpoint.Line as Message.Message;
            if (line != null)
            {
                // A diagonal message revises the endpoint's own temporary point instead of the
                // mouse location. Lines that are not messages pass through unchanged.
                if (line is DiagonalMessage)
                {
                    Point tempPoint = tempEndpoint.GetTempPoint();
                    mouseLocation = ReviseTempSourcePoint(tempPoint);
                }
                else
                    mouseLocation = ReviseTempSourcePoint(mouseLocation);
            }
            return mouseLocation;
        }

        protected virtual Point ReviseTempSourcePoint(Point tempSourcePoint)
        {
            // Only raises y up to the bar top: a mouse y of 80 on a bar with Top 100 becomes 100,
            // while points lower on the bar keep their y.
            if (tempSourcePoint.Y < m_bar.Top)
                tempSourcePoint = tempSourcePoint.WithY(m_bar.Top);
            tempSourcePoint = tempSourcePoint.WithX(m_bar.MiddleX);
            return tempSourcePoint;
        }
    }

    public class ActivationConnRectangularInfer : BaseRectangularInfer
    {
        public ActivationConnRectangularInfer(Activation.Activation ele)
          : base(ele)
        {
        }
    }
}
