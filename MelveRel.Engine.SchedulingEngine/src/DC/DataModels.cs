namespace MelveRel.Engine.SchedulingEngine.DC
{
    /// <summary>
    /// A value held by the data center for one simulation instance.
    /// </summary>
    public class ContextParameter
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>Name the parameter has inside generated script code, when it differs from Name.</summary>
        public string ConvertName { get; set; }

        /// <summary>Value type: "Real", "Integer", "Boolean", "String" or another type name.</summary>
        public string Type { get; set; }

        /// <summary>Scope (part path) of the parameter; "All" is visible from every scope.</summary>
        public string ActionScope { get; set; }

        public string OwnerId { get; set; }

        /// <summary>The DirectionEnum of the parameter, as an int.</summary>
        public int Direction { get; set; }

        public string InitialValue { get; set; }

        public object RuntimeValue { get; set; }

        /// <summary>Values of the slots of a multi-slot parameter; empty for a single value.</summary>
        public object[] AlternateValues { get; set; } = Array.Empty<object>();

        /// <summary>Collected values of a parameter with multiplicity "*"; null otherwise.</summary>
        public List<object> MultipleValues { get; set; }
    }

    /// <summary>
    /// The parameters of one scene (context and classifier) of an instance.
    /// </summary>
    public class SceneData
    {
        public string SceneId { get; set; }

        public List<ContextParameter> ContextParameters { get; set; } = new List<ContextParameter>();
    }

    /// <summary>
    /// A parameter to register, with the instance and scene it belongs to.
    /// </summary>
    public class DataCenterModel
    {
        public string InstanceId { get; set; }

        public string sceneId { get; set; }

        public ContextParameter Parameter { get; set; }
    }

    /// <summary>
    /// A signal that can be sent in an instance, with its parameters.
    /// </summary>
    public class SignalData
    {
        public string SignalId { get; set; }

        public string SignalName { get; set; }

        public List<SignalParameter> SignalParameters { get; set; } = new List<SignalParameter>();
    }

    public class SignalParameter
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string InitialValue { get; set; }

        public object RuntimeValue { get; set; }
    }

    /// <summary>
    /// Copies the value of one parameter to another.
    /// </summary>
    public class AssignmentModel
    {
        public string SourceId { get; set; }

        public string SourceScope { get; set; }

        public string SourceFullName { get; set; }

        public string TargetId { get; set; }

        public string TargetScope { get; set; }

        public string TargetFullName { get; set; }
    }

    /// <summary>
    /// A value to write to a parameter, addressed by scope and id.
    /// </summary>
    public class SimplifyParameter
    {
        public SimplifyParameter(string scope, string id, object value)
        {
            Scope = scope;
            Id = id;
            Value = value;
        }

        public string Scope { get; }

        public string Id { get; }

        public object Value { get; }
    }
}
