/*
 * Creates a message that has only a target element. A temporary circle shape is placed to the left
 * of the target and used as the source while the base builds the message. The circle is then
 * removed from the diagram. AllowSrcAndTrgIsNull returns true for this message type.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Business.Sequence
{
    public class FoundMessageParam : BaseMessageParam
    {
        protected const string TYPE_ID_CIRCLE_ENDPOINT = "2428";
        public int DefaultMsgLength { get; set; } = 60;

        public override Message CreateElement(IDiagram dgm)
        {
            IElement trg = dgm.GetElement(TrgID)!;
            if (trg == null)
                return null;
            // An unset Y is placed 96 below the lowest message, else at the target's GetLocation,
            // else at 32.
            if (EndpointY <= 0)
            {
                Message message = GetLowermostMessage(dgm);
                if (message != null)
                {
                    EndpointY = message.LowerPoint.Y + MESSAGE_OFFSET;
                }
                else
                {
                    var location = GetLocation(trg);
                    EndpointY = (0 != location ? location : FIRST_ELEMENT_OFFSET);
                }
            }
            // Both points share EndpointY, so the message is horizontal.
            Points = [new Point(0, EndpointY), new Point(0, EndpointY)];
            IShape src = CreateCircle(dgm);
            if (src != null)
            {
                SrcID = src.ID;
            }
            Message msg = base.CreateElement(dgm);
            msg?.ResetAllTextMetasBorderPoints(dgm, true);
            //去掉空心圆
            if (src != null)
            {
                // The circle is removed only after base creation has used its ID as SrcID.
                dgm.RemoveElement(src);
            }
            return msg;
        }

        private IShape CreateCircle(IDiagram dgm)
        {
            if (dgm.GetElement(TrgID) is not IShape trg)
                return null;
            var pts = trg.GetScenePos(false);
            // The circle sits DefaultMsgLength + 8 left of the target's last scene point. For
            // example, an X of 400 with the default length of 60 gives 332.
            Point pos = new Point(pts[^1].X - DefaultMsgLength - 8, this.EndpointY);
            ShapeCreatingParam param = new ShapeCreatingParam(null, null, null, TYPE_ID_CIRCLE_ENDPOINT, pos);
            var eles = dgm.CreateShapeElement(param);
            return eles.IsNotEmpty() ? eles[0] as IShape : null;
        }

        protected override bool AllowSrcAndTrgIsNull()
        {
            return true;
        }
    }
}
