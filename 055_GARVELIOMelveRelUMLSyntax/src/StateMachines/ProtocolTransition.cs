/*
 * A transition that adds precondition and postcondition constraints and a list of referred
 * operations.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.StateMachines
{
    public class ProtocolTransition : Transition
    {
        public Constraint postCondition = null;
        public Constraint preCondition = null;
        public List<Classification.Operation> referred = new List<Classification.Operation>();

        /// <summary>
        /// Both conditions start null, and each setter replaces only its own field.
        /// </summary>
        public void setPostCondition(Constraint constraint)
        {
            postCondition = constraint;
        }
        public void setPreCondition(Constraint constraint)
        {
            preCondition = constraint;
        }

        public void addReferred(Classification.Operation operation)
        {
            referred.Add(operation);
        }
        /// <summary>
        /// setReferred stores the given list itself, so the caller and this transition share it.
        /// Passing null makes a later addReferred throw.
        /// </summary>
        public void setReferred(List<Classification.Operation> operations)
        {
            referred = operations;
        }
    }
}
