/*
 * Creates a slanted message whose target end sits below its source end. Source and target Y are
 * filled in only when unset (zero or below). The source is revised first because the target Y is
 * derived from it. Both values are then handed to the base creation as two points.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Business.Sequence
{
    /// <summary>
    /// 斜的消息
    /// </summary>
    public class DiagonalMessageParam : BaseMessageParam
    {
        public virtual double SourceEndpointY { get; set; }

        public virtual double TargetEndpointY { get; set; }

        protected int TARGET_OFFSET = 50;

        public override Message CreateElement(IDiagram dgm)
        {
            IElement src = dgm.GetElement(SrcID)!;
            IElement trg = dgm.GetElement(TrgID)!;
            // If either endpoint ID does not resolve in the diagram, no message is created.
            if (src == null || trg == null)
                return null;
            ReviseSourceEndpointY(dgm, src, trg);
            ReviseTargetEndpointY(src, trg);
            // Both X values are 0; this class supplies only the two Y values.
            Points = [new Point(0, SourceEndpointY), new Point(0, TargetEndpointY)];
            Message msg = base.CreateElement(dgm);
            msg?.ResetAllTextMetasBorderPoints(dgm, true);
            return msg;
        }
        protected virtual void ReviseSourceEndpointY(IDiagram dgm, IElement sourceElement, IElement targetElement)
        {
            // Placement order: 96 below the lowest existing message, else the source element's
            // GetLocation, else 32. For example, a lowest message at Y 300 puts the source at 396.
            if (SourceEndpointY <= 0)
            {
                Message message = GetLowermostMessage(dgm);
                if (message != null)
                {
                    SourceEndpointY = message.LowerPoint.Y + MESSAGE_OFFSET;
                }
                else
                {
                    var location = GetLocation(sourceElement);
                    if (0 != location)
                        SourceEndpointY = location;
                    else
                        SourceEndpointY = FIRST_ELEMENT_OFFSET;
                }
            }
        }

        protected virtual void ReviseTargetEndpointY(IElement sourceElement, IElement targetElement)
        {
            if (TargetEndpointY <= 0)
            {
                // The target sits 50 below the source, for example 396 to 446, which produces the
                // slant.
                TargetEndpointY = SourceEndpointY + TARGET_OFFSET;
            }
        }
    }
}
