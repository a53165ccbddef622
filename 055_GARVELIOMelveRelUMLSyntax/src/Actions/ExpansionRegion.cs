/*
 * A structured node with an expansion mode, iterative by default, plus one input and one output
 * expansion node.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class ExpansionRegion : StructuredActivityNode {

        public ExpansionKind mode = ExpansionKind.iterative;
        /// <summary>
        /// Each region starts with its own fresh ExpansionNode objects; the setters replace them
        /// but do not set regionAsInput or regionAsOutput on the new node, so callers link both
        /// sides themselves.
        /// </summary>
        public ExpansionNode outputElement = new ExpansionNode();
        public ExpansionNode inputElement = new ExpansionNode();

        public void setMode(ExpansionKind mode) {
            this.mode = mode;
        }

        public void setInputElement(ExpansionNode inputElement) {
            this.inputElement = inputElement;
        }

        public void setOutputElement(ExpansionNode outputElement) {
            this.outputElement = outputElement;
        }
    }
}
