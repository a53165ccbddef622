/*
 * Abstract base for every action in this namespace, storing the owning classifier context, input
 * and output pins, a reentrancy flag and local pre- and postcondition constraints. Subclasses add
 * their own pins and flags beside these lists rather than replacing them. Each collection has an
 * add method that appends one item and a set method that swaps in a whole list.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Classification;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public abstract class Action_ : ExecutableNode {

        [OutputRemark(false)]
    public Classifier context = null;

        [OutputRemark(false)]
    public List<InputPin> input = new List<InputPin>();

        public bool isLocallyReentrant = false;

    public List<Constraint> localPostcondition = new List<Constraint>();

    public List<Constraint> localPrecondition = new List<Constraint>();

        [OutputRemark(false)]
    public List<OutputPin> output = new List<OutputPin>();

        /// <summary>
        /// Protected so that only subclasses can be constructed; all fields keep their initializer
        /// values.
        /// </summary>
        protected Action_() {
        }

        public void setContext(Classifier classifier) {
            context = classifier;
        }

        public void addInput(InputPin input) {
            this.input.Add(input);
        }

        /// <summary>
        /// Stores the given list without copying, so the action and the caller share one list, and
        /// a null argument makes the next addInput throw; the other list setters here follow the
        /// same pattern.
        /// </summary>
        public void setInput(List<InputPin> inputs) {
            input = inputs;
        }

        public void setIsLocallyReentrant(bool isLocallyReentrant) {
            this.isLocallyReentrant = isLocallyReentrant;
        }

        public void addLocalPostcondition(Constraint constraint) {
            localPostcondition.Add(constraint);
        }

        public void setLocalPostcondition(List<Constraint> constraints) {
            localPostcondition = constraints;
        }

        public void addLocalPrecondition(Constraint constraint) {
            localPrecondition.Add(constraint);
        }

        public void setLocalPrecondition(List<Constraint> constraints) {
            localPrecondition = constraints;
        }

        public void addOutput(OutputPin output) {
            this.output.Add(output);
        }

        public void setOutput(List<OutputPin> outputs) {
            output = outputs;
        }
    }
}
