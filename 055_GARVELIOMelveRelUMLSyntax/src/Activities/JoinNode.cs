/*
 * Control node carrying a join specification, null by default, and an isCombineDuplicate flag that
 * starts true.
 */
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Activities {

    public class JoinNode : ControlNode {

        public bool isCombineDuplicate = true;
        public ValueSpecification joinSpec = null;

        public void setIsCombineDuplicate(bool bValue) {
            isCombineDuplicate = bValue;
        }

        public void setJoinSpec(ValueSpecification specification) {
            joinSpec = specification;
        }
    }
}
