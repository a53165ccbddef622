using MelveRel.Engine.SchedulingEngine.DC;

namespace MelveRel.Engine.SchedulingEngine.MQ
{
    /// <summary>
    /// Common part of every message put on the scheduling queue: who sent it and in which context.
    /// </summary>
    public abstract class SchedulingEventArg : EventArgs
    {
        /// <summary>Key of the sending job or element.</summary>
        public string Sender { get; set; }

        /// <summary>Context id of the sending job.</summary>
        public string Context { get; set; }
    }

    /// <summary>Progress of a job: a state entered or left, a transition taken, the job ended.</summary>
    public class ExecuteMessageEventArg : SchedulingEventArg
    {
        public ExecuteState State { get; set; }

        public ExecuteMessage Message { get; set; }
    }

    public class ExecuteMessage
    {
        /// <summary>Id of the element the progress is about.</summary>
        public string Id { get; set; }

        public string SourceId { get; set; }

        public string TargetId { get; set; }

        /// <summary>Event that fired the transition.</summary>
        public string Event { get; set; }

        /// <summary>Condition or slot index the message was produced under.</summary>
        public string Cond { get; set; }

        /// <summary>Values to show with the progress, keyed by parameter ("scope@id" or id).</summary>
        public Dictionary<string, object> ParAnimationMsg { get; set; }
    }

    public enum ExecuteState
    {
        NotPerformed,
        Begin,
        Enter,
        Exit,
        TransitionChanging,
        Aware,
        Wait,
        CALCULATERESULTINDEX,
        ChangeEnd,
        End,
        Finish,
        ExecutionFinish,
        Completed
    }

    /// <summary>A signal sent to the jobs of an instance.</summary>
    public class SignalMessageEventArg : SchedulingEventArg
    {
        public SignalMessage Message { get; set; }
    }

    public class SignalMessage
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public SignalSendType SendType { get; set; }

        public SignalParameter[] Parameters { get; set; }

        /// <summary>Port the signal is sent through.</summary>
        public string ViaPort { get; set; }

        /// <summary>Port the signal arrived from.</summary>
        public string FormPort { get; set; }

        /// <summary>The engine's own event occurrence, handed on unchanged.</summary>
        public object EventOccurrence { get; set; }
    }

    public enum SignalSendType
    {
        Sync,
        Async,
        Signal,
        Direct,
        Local,
        Remote,
        Constant,
        ActivateTrigger,
        OnceImmediately,
        EnvironmentTriggerEvent,
        SimulationTriggerSignal
    }

    /// <summary>Asks the calculation job to evaluate a script.</summary>
    public class CalculationMessageEventArg : SchedulingEventArg
    {
        public CalculationMessage Message { get; set; }
    }

    public class CalculationMessage
    {
        /// <summary>Key of the solver, "&lt;owner id&gt;_&lt;script&gt;".</summary>
        public string Key { get; set; }

        public CalculationMessageType CalculationMessageType { get; set; } = CalculationMessageType.Simulation;

        /// <summary>Values given to the script in place of the stored ones, by parameter name.</summary>
        public Dictionary<string, object> InputParameters { get; set; }

        public bool IsStateMachineOrActivity { get; set; }

        /// <summary>Receives the solver's result (null when no solver ran).</summary>
        public Action<Dictionary<string, object>> CallBack { get; set; }

        /// <summary>Set once the result has been handed to CallBack.</summary>
        public EventWaitHandle WaitEvent { get; set; }
    }

    public enum CalculationMessageType
    {
        Simulation,
        Condition,
        EvalCond,
        CHECK_CONDITION,
        Constraint,
        Aware
    }

    /// <summary>Asks the scheduler to run another job (a called behaviour) and report its end.</summary>
    public class SchedulerMessageEventArg : SchedulingEventArg
    {
        public SchedulerMessage Message { get; set; }
    }

    public class SchedulerMessage
    {
        /// <summary>Key of the job to run.</summary>
        public string Key { get; set; }

        public object PreData { get; set; }

        public string PreCondition { get; set; }

        /// <summary>Whether the caller may cut the called job short when it moves on.</summary>
        public bool Interruptible { get; set; }

        /// <summary>Called when the called job has ended.</summary>
        public Action CallBack { get; set; }

        /// <summary>Set when the called job has ended.</summary>
        public EventWaitHandle WaitEvent { get; set; }
    }

    /// <summary>Asks the scheduler to let a duration pass.</summary>
    public class DurationMessageEventArg : SchedulingEventArg
    {
        public DurationMessage Message { get; set; }
    }

    public class DurationMessage
    {
        /// <summary>Shortest duration, in milliseconds.</summary>
        public int MinValue { get; set; }

        /// <summary>Longest duration, in milliseconds.</summary>
        public int MaxValue { get; set; }

        /// <summary>Called with the duration that passed.</summary>
        public Action<int> CallBack { get; set; }
    }

    /// <summary>A notice for observers (animation, sequence recording, output).</summary>
    public class ListenMessageEventArg : SchedulingEventArg
    {
        public ListenMessage Message { get; set; }
    }

    public class ListenMessage
    {
        public MessageType Type { get; set; }

        public string Sender { get; set; }

        public string Receiver { get; set; }

        public object Content { get; set; }

        public enum MessageType
        {
            SimulationStep,
            EnterState,
            StateMachineCurrentState,
            StateMachineClose,
            Transition,
            Condition,
            RecvCondition,
            RecvEvent,
            SendIOProcessor,
            Signal,
            MessageToSelf,
            NormalMessageParamValues,
            FireStateInvariant,
            Assign,
            Output,
            Statistics,
            SchedulerEnd,
            EndExecution
        }
    }

    /// <summary>A call of an application function from a script.</summary>
    public class CallMessageEventArg : SchedulingEventArg
    {
        public CallMessage Message { get; set; }
    }

    public class CallMessage
    {
        /// <summary>Name of the function to call.</summary>
        public string Function { get; set; }

        /// <summary>An Action&lt;object&gt; that receives the function's result.</summary>
        public object CallBack { get; set; }
    }
}
