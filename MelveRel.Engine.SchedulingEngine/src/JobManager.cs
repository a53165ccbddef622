using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.MQ;

namespace MelveRel.Engine.SchedulingEngine
{
    /// <summary>
    /// Runs the jobs of a simulation. Run starts every job that starts by itself (a top-level job
    /// whose context allows auto start); the other jobs are started by scheduler messages of the
    /// jobs that call them. Each job runs on its own thread. A job has ended when it reports its
    /// end through the queue or, for a job that does not report, when its Start returns; then the
    /// callers waiting for it are called back.
    /// </summary>
    public static class JobManager
    {
        private static readonly object _sync = new object();
        private static readonly List<JobEntry> _jobs = new List<JobEntry>();
        private static readonly List<PendingCall> _pendingCalls = new List<PendingCall>();
        private static bool _running;
        private static int _runGeneration;

        /// <summary>The calculation job that holds the solvers.</summary>
        public static ICalculationJob Calculation { get; private set; }

        /// <summary>How often a self-starting job is run in one simulation.</summary>
        public static int NumberOfRuns { get; set; } = 1;

        public static event Action<JobStartInfo> JobStartAction;

        public static event Action<JobEndInfo> JobEndAction;

        public static void Initialize(ICalculationJob calculation)
        {
            Calculation = calculation;
        }

        public static void AddJob(IExecutionJob job)
        {
            if (job == null)
                return;
            lock (_sync)
                _jobs.Add(new JobEntry(job));
        }

        /// <summary>Builds the solvers and every job; true only when all built.</summary>
        public static bool Build()
        {
            SimulationTime.Reset();
            var result = true;
            try
            {
                result &= Calculation?.Build() ?? true;
            }
            catch (Exception ex)
            {
                SimLog.Output(LogKind.Error, "Solvers could not be built: " + ex.Message, ex);
                result = false;
            }
            foreach (var entry in Snapshot())
            {
                try
                {
                    result &= entry.Job.Build();
                }
                catch (Exception ex)
                {
                    SimLog.Output(LogKind.Error, $"Job {SafeKey(entry.Job)} could not be built: {ex.Message}", ex);
                    result = false;
                }
                entry.Runs = 0;
            }
            NotificationEventHub.OnSimulationStatusChanged(SimulationStatus.Initialized);
            return result;
        }

        /// <summary>Starts the clock and every self-starting job.</summary>
        public static void Run()
        {
            int generation;
            lock (_sync)
            {
                _running = true;
                generation = ++_runGeneration;
            }
            SimulationTime.Start();
            NotificationEventHub.OnSimulationStatusChanged(SimulationStatus.Works);
            foreach (var entry in Snapshot())
            {
                if (IsSelfStarting(entry))
                    StartJob(entry);
            }
            WatchEndTime(generation);
        }

        public static void Pause()
        {
            SimulationTime.Pause();
            foreach (var entry in Snapshot().Where(e => e.Running))
                Try(entry.Job.Pause, entry.Job);
            NotificationEventHub.OnSimulationStatusChanged(SimulationStatus.Paused);
        }

        public static void Continue()
        {
            SimulationTime.Resume();
            NotificationEventHub.OnSimulationStatusChanged(SimulationStatus.Works);
            foreach (var entry in Snapshot().Where(e => e.Running))
            {
                var job = entry.Job;
                // Some jobs resume by running again, so each resumes on its own thread.
                StartThread(() => Try(job.Continue, job));
            }
        }

        /// <summary>
        /// Stops every job and the clock. Callers still waiting for a job are released without
        /// being called back.
        /// </summary>
        public static void Stop()
        {
            List<JobEntry> ended;
            List<PendingCall> released;
            lock (_sync)
            {
                _running = false;
                _runGeneration++;
                ended = _jobs.Where(e => e.Running).ToList();
                foreach (var entry in _jobs)
                    entry.Running = false;
                released = _pendingCalls.ToList();
                _pendingCalls.Clear();
            }
            foreach (var entry in Snapshot())
                Try(entry.Job.Stop, entry.Job);
            try
            {
                Calculation?.Interrupt();
            }
            catch (Exception ex)
            {
                SimLog.Output(LogKind.Error, "Solvers could not be interrupted: " + ex.Message, ex);
            }
            SimulationTime.Stop();
            foreach (var call in released)
                call.Message.WaitEvent?.Set();
            foreach (var entry in ended)
                RaiseJobEnd(entry);
            NotificationEventHub.OnSimulationStatusChanged(SimulationStatus.Stopped);
        }

        /// <summary>Drops every job (detaching them from the hub) and every solver.</summary>
        public static void Clear()
        {
            List<JobEntry> jobs;
            List<PendingCall> released;
            lock (_sync)
            {
                jobs = _jobs.ToList();
                _jobs.Clear();
                released = _pendingCalls.ToList();
                _pendingCalls.Clear();
                _running = false;
                _runGeneration++;
            }
            foreach (var call in released)
                call.Message.WaitEvent?.Set();
            foreach (var entry in jobs)
                Try(entry.Job.Unsubscribe, entry.Job);
            try
            {
                Calculation?.Clear();
            }
            catch (Exception ex)
            {
                SimLog.Output(LogKind.Error, "Solvers could not be cleared: " + ex.Message, ex);
            }
        }

        /// <summary>Stops what still runs, drops every job and forgets the calculation job.</summary>
        public static void Dispose()
        {
            bool anyRunning;
            lock (_sync)
                anyRunning = _jobs.Any(e => e.Running);
            if (anyRunning)
                Stop();
            Clear();
            Calculation = null;
        }

        /// <summary>
        /// The job with this key and the jobs that called it, innermost first, followed by the
        /// context of the outermost one.
        /// </summary>
        public static Queue<string> GetCallHierarchyOfJob(string instanceId, string key)
        {
            var queue = new Queue<string>();
            var visited = new HashSet<string>();
            lock (_sync)
            {
                var current = key;
                JobEntry last = null;
                while (!string.IsNullOrEmpty(current) && visited.Add(current))
                {
                    queue.Enqueue(current);
                    var entry = _jobs.Find(e => SafeKey(e.Job) == current && e.Job.ExecuteContext?.InstanceId == instanceId);
                    if (entry == null)
                        break;
                    last = entry;
                    current = !string.IsNullOrEmpty(entry.Caller) ? entry.Caller : entry.Job.ExecuteContext?.Caller;
                }
                var context = last?.Job.ExecuteContext?.ContextId;
                if (!string.IsNullOrEmpty(context) && !visited.Contains(context))
                    queue.Enqueue(context);
            }
            return queue;
        }

        /// <summary>
        /// Runs the job a scheduler message names, for the sending job. The caller is called back
        /// when that job ends; a job that is already running is not started again, the caller just
        /// waits for its end. When no such job exists the caller is called back at once.
        /// </summary>
        internal static bool Schedule(string instanceId, SchedulerMessageEventArg e)
        {
            var message = e.Message;
            if (message == null)
                return false;
            JobEntry entry;
            lock (_sync)
            {
                var candidates = _jobs.Where(j => SafeKey(j.Job) == message.Key && j.Job.ExecuteContext?.InstanceId == instanceId).ToList();
                entry = candidates.Find(j => !string.IsNullOrEmpty(e.Sender) && j.Job.ExecuteContext?.Caller == e.Sender)
                        ?? candidates.Find(j => !string.IsNullOrEmpty(e.Context) && j.Job.ExecuteContext?.ContextId == e.Context)
                        ?? candidates.FirstOrDefault();
                if (entry != null)
                {
                    entry.Caller = e.Sender;
                    _pendingCalls.Add(new PendingCall(instanceId, e.Sender, e.Context, entry, message));
                }
            }
            if (entry == null)
            {
                SimLog.Output(LogKind.Error, $"No job {message.Key} to run for {e.Sender}");
                CallBack(message);
                return false;
            }
            if (message.PreData != null)
                entry.Job.PreData = message.PreData;
            if (message.PreCondition != null)
                entry.Job.PreCondition = message.PreCondition;
            StartJob(entry);
            return true;
        }

        /// <summary>
        /// Before a caller leaves the state it called other jobs from: the interruptible jobs it
        /// called are stopped and their callers not called back. Returns false, leaving everything
        /// running, while a job it called that may not be interrupted has not ended.
        /// </summary>
        internal static bool InterruptSubjobs(string instanceId, string contextId, string callerId, string stateId)
        {
            List<PendingCall> interrupted;
            lock (_sync)
            {
                var calls = _pendingCalls.Where(c => c.InstanceId == instanceId && c.CallerKey == callerId
                                                     && (string.IsNullOrEmpty(contextId) || string.IsNullOrEmpty(c.CallerContext) || c.CallerContext == contextId)).ToList();
                if (calls.Any(c => !c.Message.Interruptible && c.Callee.Running))
                    return false;
                interrupted = calls.Where(c => c.Message.Interruptible).ToList();
                foreach (var call in interrupted)
                {
                    _pendingCalls.Remove(call);
                    if (!_pendingCalls.Any(c => c.Callee == call.Callee))
                        call.Callee.Running = false;
                }
            }
            foreach (var call in interrupted)
            {
                Try(call.Callee.Job.Stop, call.Callee.Job);
                call.Message.WaitEvent?.Set();
                RaiseJobEnd(call.Callee);
            }
            return true;
        }

        /// <summary>A job reported its end (sender is its key).</summary>
        internal static void JobReportedEnd(string instanceId, string contextId, string key)
        {
            if (string.IsNullOrEmpty(key))
                return;
            JobEntry entry;
            lock (_sync)
            {
                entry = _jobs.Find(e => e.Running && SafeKey(e.Job) == key && e.Job.ExecuteContext?.InstanceId == instanceId
                                        && (string.IsNullOrEmpty(contextId) || e.Job.ExecuteContext?.ContextId == contextId))
                        ?? _jobs.Find(e => e.Running && SafeKey(e.Job) == key && e.Job.ExecuteContext?.InstanceId == instanceId);
            }
            if (entry != null)
                JobEnded(entry, true);
        }

        private static void StartJob(JobEntry entry)
        {
            int generation;
            lock (_sync)
            {
                if (entry.Running)
                    return;
                entry.Running = true;
                entry.Runs++;
                generation = _runGeneration;
            }
            var job = entry.Job;
            Raise(JobStartAction, new JobStartInfo { Key = SafeKey(job), ContextKey = job.ExecuteContext?.ContextId, InstanceKey = job.ExecuteContext?.InstanceId });
            StartThread(() =>
            {
                try
                {
                    job.Start();
                }
                catch (Exception ex)
                {
                    SimLog.Output(LogKind.Error, $"Job {SafeKey(job)} failed: {ex.Message}", ex);
                }
                if (!job.IsSynchronized)
                {
                    bool current;
                    lock (_sync)
                        current = generation == _runGeneration;
                    if (current)
                        JobEnded(entry, true);
                }
            });
        }

        private static void JobEnded(JobEntry entry, bool natural)
        {
            List<PendingCall> calls;
            bool again;
            lock (_sync)
            {
                if (!entry.Running)
                    return;
                entry.Running = false;
                calls = _pendingCalls.Where(c => c.Callee == entry).ToList();
                foreach (var call in calls)
                    _pendingCalls.Remove(call);
                again = natural && _running && IsSelfStarting(entry) && entry.Runs < NumberOfRuns;
            }
            RaiseJobEnd(entry);
            foreach (var call in calls)
                CallBack(call.Message);
            if (again)
                StartJob(entry);
        }

        private static void CallBack(SchedulerMessage message)
        {
            try
            {
                message.CallBack?.Invoke();
            }
            catch (Exception ex)
            {
                SimLog.Output(LogKind.Error, $"Call back after job {message.Key} failed: {ex.Message}", ex);
            }
            finally
            {
                message.WaitEvent?.Set();
            }
        }

        /// <summary>Stops the simulation when the clock reaches the end time.</summary>
        private static void WatchEndTime(int generation)
        {
            if (SimulationTime.EndTime <= SimulationTime.StartTime)
                return;
            StartThread(() =>
            {
                while (true)
                {
                    lock (_sync)
                    {
                        if (!_running || generation != _runGeneration)
                            return;
                    }
                    if (SimulationTime.IsEndReached)
                    {
                        Stop();
                        return;
                    }
                    Thread.Sleep(20);
                }
            });
        }

        private static bool IsSelfStarting(JobEntry entry)
        {
            var context = entry.Job.ExecuteContext;
            return context == null || (context.IsAutoStart && string.IsNullOrEmpty(context.Caller));
        }

        private static void RaiseJobEnd(JobEntry entry)
        {
            var job = entry.Job;
            Raise(JobEndAction, new JobEndInfo { Key = SafeKey(job), ContextKey = job.ExecuteContext?.ContextId, InstanceKey = job.ExecuteContext?.InstanceId });
        }

        private static void Raise<T>(Action<T> handlers, T info)
        {
            if (handlers == null)
                return;
            foreach (Action<T> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(info);
                }
                catch (Exception ex)
                {
                    SimLog.Output(LogKind.Error, "Job event handler failed: " + ex.Message, ex);
                }
            }
        }

        private static void Try(Action action, IExecutionJob job)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                SimLog.Output(LogKind.Error, $"Job {SafeKey(job)}: {ex.Message}", ex);
            }
        }

        private static void StartThread(Action action)
        {
            new Thread(() => action()) { IsBackground = true, Name = "SimulationJob" }.Start();
        }

        private static string SafeKey(IExecutionJob job)
        {
            try
            {
                return job.Key;
            }
            catch (Exception)
            {
                // A job whose model is not set yet has no key.
                return null;
            }
        }

        private static List<JobEntry> Snapshot()
        {
            lock (_sync)
                return _jobs.ToList();
        }

        private sealed class JobEntry
        {
            public JobEntry(IExecutionJob job)
            {
                Job = job;
            }

            public IExecutionJob Job { get; }

            public bool Running { get; set; }

            public int Runs { get; set; }

            /// <summary>Key of the job that last called this one through the queue.</summary>
            public string Caller { get; set; }
        }

        private sealed class PendingCall
        {
            public PendingCall(string instanceId, string callerKey, string callerContext, JobEntry callee, SchedulerMessage message)
            {
                InstanceId = instanceId;
                CallerKey = callerKey;
                CallerContext = callerContext;
                Callee = callee;
                Message = message;
            }

            public string InstanceId { get; }

            public string CallerKey { get; }

            public string CallerContext { get; }

            public JobEntry Callee { get; }

            public SchedulerMessage Message { get; }
        }
    }
}
