using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.Activities
{
    /// <summary>
    /// ExecutableNode is an abstract class for ativity nodes that may have exception handlers.
	/// 
	/// (UML Superstructure V2.1.2 p.319)
    /// </summary>
    public abstract class ExecutableNode : ActivityNode
    {
        public List<ExceptionHandler> handler = new List<ExceptionHandler>();

        public void addHandler(ExceptionHandler exception)
        {
            handler.Add(exception);
        }

        /// <summary>
        /// Stores the caller's list itself rather than a copy; a null list makes later addHandler
        /// calls throw.
        /// </summary>
        public void setHandler(List<ExceptionHandler> exceptions)
        {
            this.handler = exceptions;
        }


	}
}
