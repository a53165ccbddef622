/*
 * Packageable element tying a ValueSpecification to a list of constrained elements and an owning
 * namespace, each assigned by its own setter with no cross-checks between them.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class Constraint : PackageableElement
    {
        public List<Element> constrainedElement = new List<Element>();

        /// <summary>
        /// The context back-reference carries OutputRemark(false), while constrainedElement and
        /// specification carry no attribute.
        /// </summary>
        [OutputRemark(false)]
        public Namespace context = null;

        public ValueSpecification specification = null;

        public void addConstrainedElement(Element element)
        {
            constrainedElement.Add(element);
        }

        public void setConstrainedElement(List<Element> elements)
        {
            constrainedElement = elements;
        }

        public void setContext(Namespace space)
        {
            context = space;
        }

        public void setSpecification(ValueSpecification specification)
        {
            this.specification = specification;
        }
    }
}
