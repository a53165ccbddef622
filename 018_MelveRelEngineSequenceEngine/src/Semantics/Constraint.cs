/*
 * Constraint that lists the elements it restricts and a value specification giving its condition.
 * IntervalConstraint and DurationConstraint each declare their own field named specification,
 * which hides this one rather than replacing it, so a value set at one level is not seen through
 * the others.
 */
using System.Collections.Generic;

namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class Constraint : NamedElement
    {
        public List<Element> constrainedElement = new List<Element>();
        public ValueSpecification specification = null;

        public void addConstrainedElement(Element element)
        {
            constrainedElement.Add(element);
        }
        public void setConstrainedElement(List<Element> elements)
        {
            constrainedElement = elements;
        }
        public void setSpecification(ValueSpecification specification)
        {
            this.specification = specification;
        }
    }
}
