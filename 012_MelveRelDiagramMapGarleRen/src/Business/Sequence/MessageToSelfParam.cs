/*
 * Creates a message whose target is forced to equal its source, then defers to the recursive
 * message creation.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Business.Sequence
{
    public class MessageToSelfParam : RecursiveMessageParam
    {
        public override Message? CreateElement(IDiagram dgm)
        {
            TrgID = SrcID;
            return base.CreateElement(dgm);
        }
    }
}
