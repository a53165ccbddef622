using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.MQ;

namespace MelveRel.Engine.SchedulingEngine
{
    /// <summary>
    /// The events through which the scheduler tells jobs and displays what happens in a
    /// simulation. Every event carries the instance id first. A handler that throws is logged and
    /// does not keep the other handlers from running.
    /// </summary>
    public static class NotificationEventHub
    {
        /// <summary>Values of an instance changed (the scenes hold only the changed parameters).</summary>
        public static event Action<string, List<SceneData>> ParameterChanged;

        /// <summary>The same changes, for the jobs (change events of behaviours).</summary>
        public static event Action<string, List<SceneData>> JobParameterChanged;

        public static event Action<string, SignalMessageEventArg> SignalTrigger;

        public static event Action<string, ListenMessageEventArg> MessageListened;

        /// <summary>A state or node was entered, or a message begun.</summary>
        public static event Action<string, ExecuteMessageEventArg> ExecuteEntry;

        public static event Action<string, ExecuteMessageEventArg> ExecuteExit;

        /// <summary>A transition or edge is taken.</summary>
        public static event Action<string, ExecuteMessageEventArg> ExecuteTransform;

        /// <summary>A job reported its end.</summary>
        public static event Action<string, ExecuteMessageEventArg> ExecuteStop;

        /// <summary>A validation produced its results (in Message.ParAnimationMsg).</summary>
        public static event Action<string, ExecuteMessageEventArg> ExecuteValidate;

        public static event Action<string, CallMessageEventArg> FunctionCalled;

        public static event Action<SimulationStatus> SimulationStatusChanged;

        /// <summary>The external clock moved; the new time in the configured unit.</summary>
        public static event Action<double> ExternalTimeChanged;

        /// <summary>Removes every subscription of handler to ParameterChanged, however often it was added.</summary>
        public static void RemoveSpecificEvents(Action<string, List<SceneData>> handler)
        {
            if (handler == null)
                return;
            var list = ParameterChanged?.GetInvocationList();
            if (list == null)
                return;
            foreach (var d in list)
            {
                if (d.Equals(handler))
                    ParameterChanged -= (Action<string, List<SceneData>>)d;
            }
        }

        /// <summary>Drops every subscription of every event.</summary>
        public static void Dispose()
        {
            ParameterChanged = null;
            JobParameterChanged = null;
            SignalTrigger = null;
            MessageListened = null;
            ExecuteEntry = null;
            ExecuteExit = null;
            ExecuteTransform = null;
            ExecuteStop = null;
            ExecuteValidate = null;
            FunctionCalled = null;
            SimulationStatusChanged = null;
            ExternalTimeChanged = null;
        }

        internal static void OnParameterChanged(string instanceId, List<SceneData> datas)
        {
            Raise(ParameterChanged, h => h(instanceId, datas));
            Raise(JobParameterChanged, h => h(instanceId, datas));
        }

        internal static void OnSignalTrigger(string instanceId, SignalMessageEventArg e) => Raise(SignalTrigger, h => h(instanceId, e));

        internal static void OnMessageListened(string instanceId, ListenMessageEventArg e) => Raise(MessageListened, h => h(instanceId, e));

        internal static void OnExecuteEntry(string instanceId, ExecuteMessageEventArg e) => Raise(ExecuteEntry, h => h(instanceId, e));

        internal static void OnExecuteExit(string instanceId, ExecuteMessageEventArg e) => Raise(ExecuteExit, h => h(instanceId, e));

        internal static void OnExecuteTransform(string instanceId, ExecuteMessageEventArg e) => Raise(ExecuteTransform, h => h(instanceId, e));

        internal static void OnExecuteStop(string instanceId, ExecuteMessageEventArg e) => Raise(ExecuteStop, h => h(instanceId, e));

        internal static void OnExecuteValidate(string instanceId, ExecuteMessageEventArg e) => Raise(ExecuteValidate, h => h(instanceId, e));

        internal static void OnFunctionCalled(string instanceId, CallMessageEventArg e) => Raise(FunctionCalled, h => h(instanceId, e));

        internal static void OnSimulationStatusChanged(SimulationStatus status) => Raise(SimulationStatusChanged, h => h(status));

        internal static void OnExternalTimeChanged(double time) => Raise(ExternalTimeChanged, h => h(time));

        private static void Raise<T>(T handlers, Action<T> invoke) where T : Delegate
        {
            if (handlers == null)
                return;
            foreach (var d in handlers.GetInvocationList())
            {
                try
                {
                    invoke((T)d);
                }
                catch (Exception ex)
                {
                    SimLog.Output(LogKind.Error, $"{typeof(T).Name} handler failed: {ex.Message}", ex);
                }
            }
        }
    }

    public enum SimulationStatus
    {
        Initialized,
        Works,
        Paused,
        Stopped
    }
}
