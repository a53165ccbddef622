/*
 * A ValueSpecification that refers to one InstanceSpecification, null until setInstance is called.
 */
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    public class InstanceValue : ValueSpecification
    {
        public InstanceSpecification instance=null;

        public void setInstance(InstanceSpecification instance)
        {
            this.instance = instance;
        }
    }
}
