/*
 * Places the ends of found and lost messages on a circle endpoint. The pair of infers shares one
 * circle. The straight infer returns a point at the circle's middle height, on the side that faces
 * the other end of the message. It returns ExtendClass.EmptyPoint for every other line. While a
 * line is being drawn, its temporary point is pinned to that middle height and to a fixed side.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Infer
{
    public class CircleEndpointInfer : BaseEndPointPositionInfer
    {
        public CircleEndpointInfer(CircleEndpoint ele)
          : base(ele)
        {
            this.StraightInfer = new StraightCircleEndpointInfer(ele);
            this.RectangularInfer = new RectangleCircleEndpointInfer(ele);
        }
    }

    public class StraightCircleEndpointInfer : BaseStraightInfer
    {
        public CircleEndpoint m_circle;

        public StraightCircleEndpointInfer(CircleEndpoint endpoint)
          : base((IElement)endpoint) => this.m_circle = endpoint;

        public override Point GetCrossPoint(IDiagram diagram, IEndPoint endpoint, bool realValue = true)
        {
            // Only found and lost messages get a real point; x comes from the direction of the
            // message and y is always MiddleY.
            if (endpoint.Line is FoundMessage || endpoint.Line is LostMessage)
            {
                double lostOrFoundMsg = GetConnXWhenMsgIsLostOrFoundMsg(endpoint.Line, m_circle);
                double middleY = m_circle.MiddleY;
                return new Point(lostOrFoundMsg, middleY);
            }
            return ExtendClass.EmptyPoint;
        }

        /// <summary>
        /// 获取连接点x坐标
        /// </summary>
        /// <param name="line">连线</param>
        /// <param name="bar">圆形端点</param>
        /// <returns></returns>
        private double GetConnXWhenMsgIsLostOrFoundMsg(ILine line, CircleEndpoint bar)
        {
            IElement srcElem = line.GetSourceElement();
            IElement trgElem = line.GetTargetElement();
            if (srcElem == null || trgElem == null || srcElem.GetScenePos().Length == 0 || trgElem.GetScenePos().Length == 0)
                return 0.0;
            Point[] srcPoints = srcElem.GetScenePos();
            Point[] trgPoints = trgElem.GetScenePos();
            // If the source lies left of the target, as with source x 10 and target x 90, the
            // circle exits on Right when it is the source and is entered on Left when it is the
            // target. Otherwise the sides swap. Null ends, or ends without scene points, give 0.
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
            // y is pinned before x is chosen, so a line that is neither found nor lost keeps the
            // mouse x but moves to the middle height. Found messages take the Right edge and lost
            // messages the Left.
            mouseLocation = mouseLocation.WithY(this.m_circle.MiddleY);
            if (tempEndpoint.Line is FoundMessage)
                mouseLocation = mouseLocation.WithX(this.m_circle.Right);
            else if (tempEndpoint.Line is LostMessage)
                mouseLocation = mouseLocation.WithX(this.m_circle.Left);
            return mouseLocation;
        }
    }

    public class RectangleCircleEndpointInfer : BaseRectangularInfer
    {
        public RectangleCircleEndpointInfer(CircleEndpoint endpoint)
          : base((IElement)endpoint)
        {
        }
    }
}
