namespace MelveRel.Engine.SchedulingEngine
{
    /// <summary>Tells that a job started: its key, context and instance.</summary>
    public class JobStartInfo
    {
        public string Key { get; set; }

        public string ContextKey { get; set; }

        public string InstanceKey { get; set; }
    }

    /// <summary>Tells that a job ended: its key, context and instance.</summary>
    public class JobEndInfo
    {
        public string Key { get; set; }

        public string ContextKey { get; set; }

        public string InstanceKey { get; set; }
    }
}
