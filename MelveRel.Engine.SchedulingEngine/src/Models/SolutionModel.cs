using System.Collections;

namespace MelveRel.Engine.SchedulingEngine.Models
{
    /// <summary>
    /// One calculation unit of a parametric simulation: an element with its script, its
    /// parameters and the binding connections between parameters.
    /// </summary>
    public class SolutionModel
    {
        public string Id { get; set; }

        /// <summary>Id of the model element the script belongs to.</summary>
        public string DataId { get; set; }

        /// <summary>DataId of the owning model (the parent in the part tree).</summary>
        public string Pid { get; set; }

        public string Key { get; set; }

        public string Name { get; set; }

        /// <summary>Scope (part path) in which the parameters of this model live.</summary>
        public string ActionScope { get; set; }

        /// <summary>The script body; a model without one only carries bindings.</summary>
        public string ScriptExpress { get; set; }

        public ScriptExpressType ExpressType { get; set; } = ScriptExpressType.General;

        public string Language { get; set; }

        /// <summary>Number of instances the model stands for (the ids in its slot); above 1 each gets its own copy.</summary>
        public int Multiplicity { get; set; }

        public List<SolutionParameter> Parameters { get; set; } = new List<SolutionParameter>();

        public List<ConnectionLine> ConnectionLines { get; set; } = new List<ConnectionLine>();

        public List<SolutionParameter> PinParameters { get; set; } = new List<SolutionParameter>();

        /// <summary>Ids of the constraints already turned into models for this one.</summary>
        public List<string> OwnedContraints { get; set; } = new List<string>();

        /// <summary>Tokens found in the script by a language analyser, kept for the solver.</summary>
        public IEnumerable ScriptTokens { get; set; }
    }

    /// <summary>
    /// A solution model made for a constraint of a block.
    /// </summary>
    public class ContraintSolutionModel : SolutionModel
    {
    }

    /// <summary>
    /// A parameter of a solution model.
    /// </summary>
    public class SolutionParameter
    {
        public string DataId { get; set; }

        public string ActionScope { get; set; }

        public string Name { get; set; }

        /// <summary>Scope-qualified name, with "@" between the levels.</summary>
        public string FullName { get; set; }

        public string OwnerId { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }

        public DirectionEnum Direction { get; set; } = DirectionEnum.NA;

        /// <summary>Number of value slots; a parameter with several slots is calculated once per slot.</summary>
        public int MultipleSlots { get; set; } = 1;

        public string Multiplicity { get; set; }

        /// <summary>Whether the parameter has a value of its own (a default or a given value).</summary>
        public bool IsInitialized { get; set; }

        /// <summary>Kind of the parameter value; 2 and 3 are the random distributions (normal, uniform region).</summary>
        public int ParameterKind { get; set; }

        /// <summary>Settings of the value kind, e.g. "mean" and "standardDeviation" of a normal distribution.</summary>
        public Dictionary<string, object> Mark { get; set; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// A binding from one parameter to another.
    /// </summary>
    public class ConnectionLine
    {
        public string LineId { get; set; }

        public SolutionParameter SourceParameter { get; set; }

        public SolutionParameter TargetParameter { get; set; }

        /// <summary>A line replaced by another (for example by a redefinition) takes no part in assignment.</summary>
        public bool IsObsolete { get; set; }
    }

    /// <summary>
    /// A watched output value of a cyclic calculation, compared between passes.
    /// </summary>
    public class SolutionResult
    {
        public string Id { get; set; }

        public string Scope { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Parameter direction; a flag set, so InOut contains In and Out.
    /// </summary>
    [Flags]
    public enum DirectionEnum
    {
        NA = 0,
        In = 1,
        IN = In,
        Input = In,
        Out = 2,
        OUT = Out,
        Output = Out,
        InOut = In | Out
    }

    /// <summary>
    /// What a script is. An Expression is a condition (a comparison such as "x &gt; 3"), which is
    /// what a validation checks, so Validation is the same kind.
    /// </summary>
    public enum ScriptExpressType
    {
        General = 0,
        Expression = 1,
        Validation = Expression,
        Output = 2,
        Time = 3
    }

    /// <summary>
    /// How a parameter calculation is run: in dependency order, in dependency order with values
    /// rolled up over the part tree, or repeated until its outputs stop changing.
    /// </summary>
    public enum AlgorithmType
    {
        Simple,
        RollUp,
        Terminate
    }
}
