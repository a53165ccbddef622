using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Activities
{
    /// <summary>
    /// Handler of an ExecutableNode: the body run when an exception of one of the exceptionTypes
    /// reaches the protected node, with the object node that takes the exception.
    /// </summary>
    public class ExceptionHandler : Element
    {
        public ObjectNode exceptionInput = null;
        public List<Classifier> exceptionType = new List<Classifier>();
        public ExecutableNode handlerBody = null;
        public ExecutableNode protectedNode = null;

        public void setExceptionInput(ObjectNode exceptionInput)
        {
            this.exceptionInput = exceptionInput;
        }

        public void addExceptionType(Classifier exceptionType)
        {
            this.exceptionType.Add(exceptionType);
        }

        public void setHandlerBody(ExecutableNode handlerBody)
        {
            this.handlerBody = handlerBody;
        }

        public void setProtectedNode(ExecutableNode protectedNode)
        {
            this.protectedNode = protectedNode;
        }
    }
}
