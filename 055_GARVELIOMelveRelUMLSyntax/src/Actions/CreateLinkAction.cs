/*
 * Gives a link write its own endData field typed as LinkEndCreationData, null until setEndData
 * stores one.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class CreateLinkAction : WriteLinkAction {

        public LinkEndCreationData endData = null;
    
        public void setEndData(LinkEndCreationData endData) {
            this.endData = endData;
        }
    }
}
