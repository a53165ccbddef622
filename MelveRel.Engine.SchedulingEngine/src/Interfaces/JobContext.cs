namespace MelveRel.Engine.SchedulingEngine.Interfaces
{
    /// <summary>
    /// Where a job runs: the simulation instance it belongs to, the context (owning object) it
    /// acts for, and, for a behaviour called by another behaviour, the caller's key.
    /// </summary>
    public class JobContext
    {
        /// <summary>Key of the simulation instance; every message of the job is sent under it.</summary>
        public string InstanceId { get; set; }

        /// <summary>Id of the context element (class, property or instance) the job acts for.</summary>
        public string ContextId { get; set; }

        public ContextKind ContextKind { get; set; } = ContextKind.None;

        /// <summary>Type id of the context when the context is a property.</summary>
        public string ContextType { get; set; }

        /// <summary>Key of the behaviour that owns this one, empty for a top-level job.</summary>
        public string Caller { get; set; } = string.Empty;

        /// <summary>Whether JobManager.Run starts the job itself; otherwise another job calls it.</summary>
        public bool IsAutoStart { get; set; } = true;
    }

    /// <summary>
    /// What kind of element the context of a job is.
    /// </summary>
    public enum ContextKind
    {
        None,
        Class,
        Property
    }
}
