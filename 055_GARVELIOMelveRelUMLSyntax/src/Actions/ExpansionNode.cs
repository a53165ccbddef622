/*
 * An object node that can point back to the ExpansionRegion using it as input or as output; both
 * references start null and are set separately, with no check that only one is used.
 */
using GARVELIO.MelveRel.UMLSyntax.Activities;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class ExpansionNode : ObjectNode {

        public ExpansionRegion regionAsOutput = null;
        public ExpansionRegion regionAsInput = null;

        public void setRegionAsInput(ExpansionRegion regionAsInput) {
            this.regionAsInput = regionAsInput;
        }

        public void setRegionAsOutput(ExpansionRegion regionAsOutput) {
            this.regionAsOutput = regionAsOutput;
        }
    }
}
