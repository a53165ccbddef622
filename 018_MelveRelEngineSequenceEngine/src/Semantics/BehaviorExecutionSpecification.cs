/*
 * Execution specification that also records the behaviour it runs, held as a plain string and set
 * through setBehavior.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class BehaviorExecutionSpecification : ExecutionSpecification
    {
        public string behavior = null;
        public void setBehavior(string beha)
        {
            behavior = beha;
        }
    }
}
