using System.Collections;
using MelveRel.Engine.SchedulingEngine.DC;

namespace MelveRel.Engine.SchedulingEngine.Models
{
    /// <summary>
    /// What a solver needs to evaluate one script: its text and language, where its parameters
    /// live in the data center, and the bindings to follow after it has run.
    /// </summary>
    public class CalculationModel
    {
        /// <summary>Key the calculation messages use to address this script.</summary>
        public string Key { get; set; }

        public string InstanceKey { get; set; }

        public string ContextKey { get; set; }

        public string ActionScope { get; set; }

        public string FullName { get; set; }

        /// <summary>DataId of the model that owns the script's solution model.</summary>
        public string SolverPid { get; set; }

        public string Language { get; set; }

        public string Script { get; set; }

        /// <summary>The ScriptExpressType of the script, as an int.</summary>
        public int ScriptType { get; set; }

        public IEnumerable ScriptTokens { get; set; }

        /// <summary>Ids of the parameters the script reads and writes.</summary>
        public List<string> ParaIdList { get; set; } = new List<string>();

        public List<ContextParameter> InputPinParameters { get; set; } = new List<ContextParameter>();

        public List<AssignmentModel> AssignmentChain { get; set; } = new List<AssignmentModel>();

        /// <summary>A validation script checks a constraint instead of computing values.</summary>
        public bool IsContraintValidate => ScriptType == (int)ScriptExpressType.Validation;
    }
}
