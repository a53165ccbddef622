/*
 * A link write whose endData is typed LinkEndDestructionData, starting null until setEndData
 * stores one.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {
    
    public class DestroyLinkAction : WriteLinkAction {

        public LinkEndDestructionData endData = null;
    
        public void setEndData(LinkEndDestructionData endData) {
            this.endData = endData;
        }
    }
}
