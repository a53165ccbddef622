/*
 * Abstract fragment spanning an execution between two occurrence specifications, start and finish.
 * Both stay null until their setters run, and nothing here checks that they are paired or ordered.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public abstract class ExecutionSpecification : InteractionFragment//执行阶层 ,抽象的,互动碎片对象
    {
        public OccurrenceSpecification finish = null;
        public OccurrenceSpecification start = null;
        public void setFinish(OccurrenceSpecification specification)
        {
            finish = specification;
        }
        public void setStart(OccurrenceSpecification specification)
        {
            start = specification;
        }

    }
}
