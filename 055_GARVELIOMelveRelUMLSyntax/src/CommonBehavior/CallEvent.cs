/*
 * Message event that records which Operation it refers to; the reference stays null until
 * setOperation is called.
 */
using GARVELIO.MelveRel.UMLSyntax.Classification;

namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    public class CallEvent : MessageEvent
    {
        public Operation operation = null;

        public void setOperation(Operation operation)
        {
            this.operation = operation;
        }
    }
}
