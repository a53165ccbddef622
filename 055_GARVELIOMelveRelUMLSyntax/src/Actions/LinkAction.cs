/*
 * Abstract link action carrying one LinkEndData and one inputValue pin; its protected constructor
 * leaves both null until their setters run.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public abstract class LinkAction : Action_ {

        public LinkEndData endData = null;
        public InputPin inputValue = null;

        protected LinkAction() {
        }

        public void setEndData(LinkEndData endData) {
            this.endData = endData;
        }

        public void setInputValue(InputPin inputValue) {
            this.inputValue = inputValue;
        }
    }
}
