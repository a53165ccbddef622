/*
 * Creates a communication self message through the shared line import and switches a created
 * message to a curve line, returning null when nothing was created.
 */
using MelveRel.DiagramMap.GarleRen.Element.Communication;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Business.Import
{
    public class DCommuSefMsgParam : BaseLineParam<CommunicationSelfMsg>
    {
        public override CommunicationSelfMsg CreateElement(IDiagram dgm)
        {
            var msgline = base.CreateElement(dgm);
            if (msgline is not null)
            {
                msgline.LineType = LineType.curve;
                return msgline;
            }

            return null;
        }
    }
}
