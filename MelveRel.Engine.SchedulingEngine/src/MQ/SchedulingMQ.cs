namespace MelveRel.Engine.SchedulingEngine.MQ
{
    /// <summary>
    /// The queue through which jobs talk to the scheduler and to each other. A message is handed
    /// on at once: progress, signals, notices and function calls go to the matching
    /// NotificationEventHub event; a calculation is run by the calculation job and its result
    /// handed to the message's call back; a scheduler message starts the called job; a duration
    /// is waited out on a timer. End messages of a job also end it in JobManager.
    /// </summary>
    public static class SchedulingMQ
    {
        private static readonly Random _random = new Random();

        /// <summary>Duration timers not yet fired; held here so that they are not collected.</summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<Timer, byte> _timers = new System.Collections.Concurrent.ConcurrentDictionary<Timer, byte>();

        /// <summary>Silent run: displays skip the animation of signals.</summary>
        public static bool Slient { get; set; }

        /// <summary>
        /// Which duration a duration constraint takes: "min", "max", "average", or anything else
        /// for a random duration between the two.
        /// </summary>
        public static string DurationMode { get; set; }

        /// <summary>Whether calculations rerun when values they depend on change.</summary>
        public static bool FireValueChangeEvent { get; set; } = true;

        /// <summary>
        /// Hands a message of an instance on. Returns false when it could not be delivered (an
        /// unknown kind of message, no calculation job, or no job to schedule).
        /// </summary>
        public static bool SendMessage(string instanceId, SchedulingEventArg message)
        {
            switch (message)
            {
                case ExecuteMessageEventArg execute:
                    Dispatch(instanceId, execute);
                    return true;
                case SignalMessageEventArg signal:
                    NotificationEventHub.OnSignalTrigger(instanceId, signal);
                    return true;
                case ListenMessageEventArg listen:
                    NotificationEventHub.OnMessageListened(instanceId, listen);
                    if (listen.Message?.Type == ListenMessage.MessageType.StateMachineClose)
                        JobManager.JobReportedEnd(instanceId, listen.Context, listen.Message.Sender ?? listen.Sender);
                    return true;
                case CalculationMessageEventArg calculation:
                    return Calculate(instanceId, calculation);
                case SchedulerMessageEventArg scheduler:
                    return JobManager.Schedule(instanceId, scheduler);
                case DurationMessageEventArg duration:
                    return Wait(duration);
                case CallMessageEventArg call:
                    NotificationEventHub.OnFunctionCalled(instanceId, call);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Called before a job leaves the state from which it called other jobs; see
        /// JobManager. Returns false while a called job that may not be interrupted still runs.
        /// </summary>
        public static bool InterruptSubjobs(string instanceId, string contextId, string callerId, string stateId)
        {
            return JobManager.InterruptSubjobs(instanceId, contextId, callerId, stateId);
        }

        private static void Dispatch(string instanceId, ExecuteMessageEventArg e)
        {
            switch (e.State)
            {
                case ExecuteState.Begin:
                case ExecuteState.Enter:
                    NotificationEventHub.OnExecuteEntry(instanceId, e);
                    break;
                case ExecuteState.Exit:
                    NotificationEventHub.OnExecuteExit(instanceId, e);
                    break;
                case ExecuteState.TransitionChanging:
                case ExecuteState.Aware:
                    NotificationEventHub.OnExecuteTransform(instanceId, e);
                    break;
                case ExecuteState.CALCULATERESULTINDEX:
                    NotificationEventHub.OnExecuteValidate(instanceId, e);
                    break;
                case ExecuteState.ChangeEnd:
                case ExecuteState.End:
                case ExecuteState.Finish:
                case ExecuteState.ExecutionFinish:
                case ExecuteState.Completed:
                    NotificationEventHub.OnExecuteStop(instanceId, e);
                    JobManager.JobReportedEnd(instanceId, e.Context, e.Sender);
                    break;
            }
        }

        /// <summary>
        /// Runs the solver the message names; the result (null when there was none) goes to the
        /// call back, and the wait event is set afterwards in every case.
        /// </summary>
        private static bool Calculate(string instanceId, CalculationMessageEventArg e)
        {
            var message = e.Message;
            if (message == null)
                return false;
            Dictionary<string, object> result = null;
            var calculation = JobManager.Calculation;
            try
            {
                if (calculation != null && message.Key != null)
                    result = calculation.Run(instanceId, e.Context ?? string.Empty, message.Key, message);
                message.CallBack?.Invoke(result);
            }
            catch (Exception ex)
            {
                SimLog.Output(LogKind.Error, $"Calculation {message.Key} failed: {ex.Message}", ex);
            }
            finally
            {
                message.WaitEvent?.Set();
            }
            return calculation != null;
        }

        /// <summary>Lets the duration pass on a timer (scaled by the clock ratio), then calls back with it.</summary>
        private static bool Wait(DurationMessageEventArg e)
        {
            var message = e.Message;
            if (message == null)
                return false;
            var duration = ChooseDuration(message.MinValue, message.MaxValue);
            var delay = (long)duration * SimulationTime.ClockRatio;
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (timer != null && _timers.TryRemove(timer, out var _))
                    timer.Dispose();
                try
                {
                    message.CallBack?.Invoke(duration);
                }
                catch (Exception ex)
                {
                    SimLog.Output(LogKind.Error, "Duration call back failed: " + ex.Message, ex);
                }
            }, null, Timeout.Infinite, Timeout.Infinite);
            _timers[timer] = 0;
            timer.Change(Math.Max(0, delay), Timeout.Infinite);
            return true;
        }

        internal static int ChooseDuration(int min, int max)
        {
            if (max < min)
                (min, max) = (max, min);
            switch (DurationMode?.Trim().ToLowerInvariant())
            {
                case "min":
                    return min;
                case "max":
                    return max;
                case "average":
                    return min + (max - min) / 2;
                default:
                    lock (_random)
                        return _random.Next(min, max + 1);
            }
        }
    }
}
