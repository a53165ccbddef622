namespace MelveRel.Engine.SchedulingEngine.Interfaces
{
    /// <summary>
    /// One executable unit of a simulation (a state machine, an activity, an interaction or a
    /// parameter calculation), driven by JobManager.
    /// </summary>
    public interface IExecutionJob
    {
        /// <summary>
        /// True when the job reports its own end through the message queue (an End, Finish,
        /// Completed or close message sent by the job); false when the job has ended as soon as
        /// Start returns.
        /// </summary>
        bool IsSynchronized { get; }

        RunningStates RunningState { get; }

        JobContext ExecuteContext { get; set; }

        JobKinds JobKind { get; }

        /// <summary>Id of the element the job executes; scheduler messages address jobs by it.</summary>
        string Key { get; }

        string PreCondition { get; set; }

        string PostCondition { get; set; }

        object PreData { get; set; }

        object ContextData { get; set; }

        bool Build();

        void Start();

        void Pause();

        void Continue();

        void Stop();

        void RunStep();

        /// <summary>Detaches the job from the notification hub when it is discarded.</summary>
        void Unsubscribe();
    }

    public enum JobKinds
    {
        State,
        Activity,
        Script,
        ParameterExecutionEngine
    }

    /// <summary>
    /// Life cycle of a job. The upper-case names are the same states under the names some jobs use.
    /// </summary>
    public enum RunningStates
    {
        Created = 0,
        Ready = 1,
        Prepared = Ready,
        READY = Ready,
        Running = 2,
        Started = Running,
        RUNNING = Running,
        Pause = 3,
        PAUSEING = Pause,
        Stop = 4,
        Stopped = Stop,
        STOP = Stop,
        DEBUG = 5
    }
}
