using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.Actions
{
    /// <summary>
    /// A structured node that runs its setup part once, then its test and body parts in turn
    /// (test first when isTestedFirst) until the decider pin gives false. The part lists point at
    /// executable nodes held in the inherited node list; all lists start empty.
    /// </summary>
    public class LoopNode : StructuredActivityNode
    {
        public void addBodyOutput(OutputPin bodyOutput)
        {
            this.bodyOutput.Add(bodyOutput);
        }

        public void addBodyPart(Activities.ExecutableNode bodyPart)
        {
            this.bodyPart.Add(bodyPart);
        }

        public void setDecider(OutputPin decider)
        {
            this.decider = decider;
        }

        public void setIsTestedFirst(bool isTestedFirst)
        {
            this.isTestedFirst = isTestedFirst;
        }

        public void addLoopVariable(OutputPin loopVariable)
        {
            this.loopVariable.Add(loopVariable);
        }

        public void addLoopVariableInput(InputPin loopVariableInput)
        {
            this.loopVariableInput.Add(loopVariableInput);
        }

        public void addResult(OutputPin result)
        {
            this.result.Add(result);
        }

        public void addSetupPart(Activities.ExecutableNode setupPart)
        {
            this.setupPart.Add(setupPart);
        }

        public void addTest(Activities.ExecutableNode test)
        {
            this.test.Add(test);
        }

        /**
        * The output pins whose values are moved into the loop variables at the end of each body pass.
        */
        public List<OutputPin> bodyOutput = new List<OutputPin>();
        /**
        * The executable nodes run in each pass of the loop.
        */
        public List<Activities.ExecutableNode> bodyPart = new List<Activities.ExecutableNode>();
        /**
        * The output pin of the test part whose boolean value decides whether the loop goes on.
        */
        public OutputPin decider = null;
        /**
        * If true, the test is run before the first pass of the body; otherwise after it.
        */
        public bool isTestedFirst = false;
        public List<OutputPin> loopVariable = new List<OutputPin>();
        public List<InputPin> loopVariableInput = new List<InputPin>();
        public List<OutputPin> result = new List<OutputPin>();
        /**
        * The executable nodes run once before the first test or body pass.
        */
        public List<Activities.ExecutableNode> setupPart = new List<Activities.ExecutableNode>();
        public List<Activities.ExecutableNode> test = new List<Activities.ExecutableNode>();
    }
}
