/*
 * Points an occurrence specification at the execution specification it belongs to; the link is
 * null until setExecution runs.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class ExecutionOccurrenceSpecification : OccurrenceSpecification
    {
        public ExecutionSpecification? execution;

        public void setExecution(ExecutionSpecification specification)
        {
            this.execution = specification;
        }
    }
}
