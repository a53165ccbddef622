/*
 * A named element that links two occurrence specifications as before and after. Each link stays
 * null until its setter runs, and the setters may run in either order.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class GeneralOrdering : NamedElement
    {
        public OccurrenceSpecification? after;
        public OccurrenceSpecification? before;

        public void setAfter(OccurrenceSpecification specification)
        {
            this.after = specification;
        }

        public void setBefore(OccurrenceSpecification specification)
        {
            this.before = specification;
        }
        

    }
}
