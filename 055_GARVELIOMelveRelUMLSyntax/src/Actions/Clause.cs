using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Actions
{
    /// <summary>
    /// A clause of a ConditionalNode: test and body nodes, the decider pin and the clauses that
    /// come before and after it. All references point at elements owned elsewhere.
    /// </summary>
    public class Clause : Element
    {
        public List<ExecutableNode> body = new List<ExecutableNode>();
        public List<OutputPin> bodyOutput = new List<OutputPin>();
        public OutputPin decider = null;
        public List<Clause> predecessorClause = new List<Clause>();
        public List<Clause> successorClause = new List<Clause>();
        public List<ExecutableNode> test = new List<ExecutableNode>();

        public void addBody(ExecutableNode body)
        {
            this.body.Add(body);
        }

        public void addBodyOutput(OutputPin bodyOutput)
        {
            this.bodyOutput.Add(bodyOutput);
        }

        public void setDecider(OutputPin decider)
        {
            this.decider = decider;
        }

        public void addPredecessorClause(Clause predecessorClause)
        {
            this.predecessorClause.Add(predecessorClause);
        }

        public void addSuccessorClause(Clause successorClause)
        {
            this.successorClause.Add(successorClause);
        }

        public void addTest(ExecutableNode test)
        {
            this.test.Add(test);
        }
    }
}
