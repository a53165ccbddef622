/*
 * Abstract base for nodes that hold objects, extended by pins and expansion nodes. It records
 * required states, a type, an ordering that defaults to FIFO, a selection behavior and an upper
 * bound, each settable through its own method. The inState list starts empty and grows through
 * addInState or is replaced by setInState.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Activities {

    public abstract class ObjectNode : ActivityNode {

        public List<State> inState = new List<State>();
        public bool isControlType = false;
        public ObjectNodeOrderingKind ordering = ObjectNodeOrderingKind.FIFO;
        /// <summary>
        /// ObjectFlow declares its own selection field, so a flow and a node each keep a separate
        /// selection behavior.
        /// </summary>
        public Behavior selection = null;
        public Type type = null;
        public ValueSpecification upperBound = null;

        protected ObjectNode() {
        }

        public void setType(Type kind) {
            type = kind;
        }

        public void addInState(State state) {
            inState.Add(state);
        }

        /// <summary>
        /// Swaps in the caller's list without copying; a null list would make the next addInState
        /// throw NullReferenceException.
        /// </summary>
        public void setInState(List<State> states) {
            inState = states;
        }

        public void setIsControlType(bool controlType) {
            isControlType = controlType;
        }

        public void setOrdering(ObjectNodeOrderingKind kind) {
            ordering = kind;
        }

        public void setSelection(Behavior behavior) {
            selection = behavior;
        }

        public void setUpperBound(ValueSpecification specification) {
            upperBound = specification;
        }
    }
}
