/*
 * Occurrence specification that refers to one execution specification, null until setExecution
 * assigns it.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class ExecutionOccurrenceSpecification : OccurrenceSpecification
    {
        public ExecutionSpecification execution = null;//执行
        public void setExecution(ExecutionSpecification specification)
        {
            execution = specification;
        }
    }
}
