/*
 * Abstract base whose start and finish occurrence specifications bound an execution. Both stay
 * null until setStart and setFinish run, either setter may be called first, and neither checks
 * what it is given.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public abstract class ExecutionSpecification : InteractionFragment
    {
        public OccurrenceSpecification? finish;
        public OccurrenceSpecification? start;

        public void setFinish(OccurrenceSpecification specification)
        {
            this.finish = specification;
        }

        public void setStart(OccurrenceSpecification specification)
        {
            this.start = specification;
        }
        
    }
}
