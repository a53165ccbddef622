/*
 * Loads an XMI model into the job's environment, then runs one activity from it and passes control
 * and parameter calls through for that run. A constructor reads the model with
 * IncrementalArtifactLoader, from either a file or a stream. Start builds an
 * ActivityMemoryRepository, registers it with the job's in-memory repository, finds the activity
 * and executes it. When there is nothing to run, Start posts an ExecutionFinish message instead.
 * Stop, Pause, RunningStep, TriggerStep and the Fire methods act on that repository, so they do
 * nothing before Start. The parameter and step-time methods go straight to the job's in-memory
 * repository.
 */
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Fuml.Elbenix.IO;
using Fuml.Elbenix.Environment;
using Fuml.Elbenix.IO;
using Fuml.Elbenix.Repository.Model;
using Fuml.Syntax.Activities;
using Fuml.Syntax.CommonBehavior;
using Serilog;

namespace Fuml
{
    public class FUMLExecutor
    {
        /// <summary>
        /// Used in the repository key, and joined with _activityName in the behavior lookup key.
        /// </summary>
        private string _activityId;
        private string _activityName;
        private JobContext jobContext;
        /// <summary>
        /// Null until Start runs; the control methods use null-conditional calls, so they are
        /// no-ops before then.
        /// </summary>
        private ActivityMemoryRepository activityRepository;

        /// <summary>
        /// Load errors are written to the console and rethrown, so no executor is built when the
        /// model file is missing or fails to load.
        /// </summary>
        public FUMLExecutor(string activityId, string activityName, string fileName, JobContext context)
        {
            _activityId = activityId;
            _activityName = activityName;
            jobContext = context;


            var finfo = new FileInfo(fileName); //输入文件名     

            try
            {
                IncrementalArtifactLoader l = new IncrementalArtifactLoader();

                // jobContext is assigned before read so it is already in place for the whole read.
                l.jobContext = context;
                l.read(new FileArtifact(finfo, finfo.Name));
            }
            catch (Exception e)
            {
                Console.WriteLine("Compiled:" + e.Message);
                throw;
            }
        }


        /// <summary>
        /// Unlike the file constructor, load failures here are only written to the console, so the
        /// executor is still built. A null stream returns early with nothing loaded.
        /// </summary>
        public FUMLExecutor(string activityId, string activityName, Stream stream, JobContext jobContext)
        {
            _activityId = activityId;
            _activityName = activityName;
            this.jobContext = jobContext;
            try
            {
                if (stream == null)
                {
                    Console.WriteLine("Xmi stream is null");
                    return;
                }
                IncrementalArtifactLoader l = new IncrementalArtifactLoader();
                l.jobContext = jobContext;
                l.read(new StreamArtifact(stream));
                // Reached only when read returns, so the stream is closed after a completed load.
                stream.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("Compiled:" + e.Message);
            }
        }

        /// <summary>
        /// 执行
        /// </summary>
        public void Start()
        {
            try
            {
                activityRepository = new ActivityMemoryRepository(_activityId, jobContext);
                // Registered under ContextId + "_" + activityId before it is started; context "C7"
                // and activity "A1" give "C7_A1".
                InMemoryRepositoryManage.GetInMemoryRepository(jobContext).AddActivityMemoryRepository(jobContext.ContextId+"_"+_activityId, activityRepository);
                activityRepository.Start();

                var environment = EnvironmentManager.GetEnvironment(jobContext);

                var executionLocus = new ExecutionEnvironment(environment);

                // The behavior is looked up by activityId + "_" + activityName; "A1" and "Main"
                // give "A1_Main".
                var behav = environment.findBehavior(_activityId + "_" + _activityName);
                if (behav != null && behav as Activity != null)
                {
                    // An activity with no nodes is not executed; it is reported as finished at
                    // once, as a missing behavior is.
                    if (behav as Activity != null && ((Activity)behav).node.Count > 0)
                    {
                        ((Activity)behav).ExecuteContext = jobContext;
                        // ExecuteContext is set just before execute so the activity runs with this
                        // job's context.
                        executionLocus.execute((Activity)behav);
                    }
                    else
                    {
                        var id = jobContext.InstanceId;
                        var arg = new ExecuteMessageEventArg
                        {
                            Context = jobContext.ContextId,
                            State = ExecuteState.ExecutionFinish,
                            Sender = _activityId
                        };

                        // The finish message goes to the queue addressed by the job's InstanceId,
                        // with this activity as sender.
                        SchedulingMQ.SendMessage(id, arg);
                    }
                }
                else
                {
                    var id = jobContext.InstanceId;
                    var arg = new ExecuteMessageEventArg
                    {
                        Context = jobContext.ContextId,
                        State = ExecuteState.ExecutionFinish,
                        Sender = _activityId
                    };

                    SchedulingMQ.SendMessage(id, arg);
                }
            }
            catch (Exception ex)
            {
                // Start failures are logged and printed but not rethrown, so the caller sees no
                // exception and no finish message is sent from here.
                Log.Error(ex, "Activity仿真启动失败");
                Console.WriteLine(ex);
            }
        }

        public void Stop()
        {
            activityRepository?.Stop();
        }

        public void Pause(Boolean isPausing = true)
        {
            activityRepository?.Pause(isPausing);
        }

        public void RunningStep(bool isRunStep = false)
        {
            activityRepository?.RunningStep(isRunStep);
        }

        public void TriggerStep(bool isStep = false)
        {
            activityRepository?.TriggerStep(isStep);
        }

        public void FireSignalEvent(SignalMessage message)
        {
            activityRepository?.FireSignalEvent(message);
        }

        public void FireChangeEvent(List<string> paraNames)
        {
            activityRepository?.FireChangeEvent(paraNames);
        }

        public void SetParameter(string paraName, object paraValue)
        {
            // Parameters are keyed by _activityId alone, not by the ContextId-prefixed key used
            // for the repository.
            InMemoryRepositoryManage.GetInMemoryRepository(jobContext).SetActivityParameter(_activityId, paraName, paraValue);
        }

        public Dictionary<string,object> GetParameters()
        {
            return InMemoryRepositoryManage.GetInMemoryRepository(jobContext).GetActivityParameters(_activityId);
        }

        public void ClearParameter()
        {
            InMemoryRepositoryManage.GetInMemoryRepository(jobContext).ClearActivityParameters(_activityId);
        }

        public void SetStepMilliseconds(int stepMilliseconds)
        {
            // Set on the job's in-memory repository, not on this activity's own repository.
            InMemoryRepositoryManage.GetInMemoryRepository(jobContext).StepMilliseconds = stepMilliseconds;
        }
    }
}
