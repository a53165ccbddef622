/*
 * Abstract relationship adding source and target element references, both marked
 * OutputRemark(false) and stored by their setters without touching relatedElement.
 */
using GARVELIO.MelveRel.UMLSyntax.Packages;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public abstract class DirectedRelationship : Relationship
    {
        [OutputRemark(false)]
        public Element source = null;
        [OutputRemark(false)]
        public Element target = null;

        protected DirectedRelationship()
        {
        }

        public void setSource(Element element)
        {
            source = element;
        }

        public void setTarget(Element element)
        {
            target = element;
        }
    }
}
