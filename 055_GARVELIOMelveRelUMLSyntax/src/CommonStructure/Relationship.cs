/*
 * Abstract named element holding a list of related elements, marked OutputRemark(false), that can
 * be appended to or replaced by the caller's list object.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public abstract class Relationship : NamedElement
    {
        [OutputRemark(false)]
        public List<Element> relatedElement = new List<Element>();

        protected Relationship()
        {
        }

        public void addRelatedElement(Element element)
        {
            relatedElement.Add(element);
        }

        public void setRelatedElement(List<Element> elements)
        {
            relatedElement = elements;
        }
    }
}
