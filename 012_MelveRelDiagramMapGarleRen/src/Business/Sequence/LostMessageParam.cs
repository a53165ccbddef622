/*
 * Creates a lost message that leaves a source element and ends in no element. A temporary circle
 * endpoint shape is created to the right of the source. It serves as TrgID while the inherited
 * creation builds the message and is removed afterwards.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Business.Sequence
{
    public class LostMessageParam : BaseMessageParam
    {
        public int DefaultMsgLength { get; set; } = 60;

        protected const string TYPE_ID_CIRCLE_ENDPOINT = "2428";

        public override Message? CreateElement(IDiagram dgm)
        {
            IElement? srcElement = dgm.GetElement(SrcID);
            if(srcElement == null)
            {
                return null;
            }
            // Without EndpointY the message goes 96 below the lowest message's lower point (200
            // gives 296), else at the source's location, or at 32 when that is 0.
            if (EndpointY <= 0)
            {
                Message? lowerMessage = GetLowermostMessage(dgm);
                if (lowerMessage != null)
                {
                    this.EndpointY = lowerMessage.LowerPoint.Y + 96;
                }
                else
                {
                    double location = GetLocation(srcElement);
                    this.EndpointY = location != 0 ? location : 32;
                }
            }
            //这里不能用相对点坐标描述，否则消息创建对话框里定位会有问题
            Points = [new Point(0, EndpointY), new Point(0, EndpointY)];
            // The circle must exist before base.CreateElement so TrgID points at it; if it cannot
            // be made, TrgID keeps its earlier value.
            IShape? circle = CreateCircle(dgm);
            if(circle != null)
            {
                TrgID = circle.ID;
            }

            Message? item = base.CreateElement(dgm);
            item?.ResetAllTextMetasBorderPoints(dgm, true);
            if (circle != null)
            {
                // The circle is removed only after the text metas are reset, so it exists just for
                // this call.
                dgm.RemoveElement(circle);
            }
            return item;
        }

        private IShape? CreateCircle(IDiagram dgm)
        {
            if (dgm.GetElement(SrcID) is not IShape src)
            {
                return null;
            }
            Point[] tablePoint = src.GetScenePos(false);
            // X is the source's last scene point plus DefaultMsgLength plus 8, so 240 gives 308; Y
            // is EndpointY.
            Point position = new(tablePoint[^1].X + DefaultMsgLength + 8, EndpointY);

            ShapeCreatingParam circleParam = new(null, null, null, TYPE_ID_CIRCLE_ENDPOINT, position);
            IElement[]? circle = dgm.CreateShapeElement(circleParam);
            return circle.IsNotEmpty() ? circle[0] as IShape : null;
        }

        protected override bool AllowSrcAndTrgIsNull()
        {
            return true;
        }
    }
}
