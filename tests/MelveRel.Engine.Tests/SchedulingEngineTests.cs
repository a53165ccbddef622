/*
 * Tests the data center, the scheduling message queue and the job manager, all reached through
 * static instances and events. DataCenterTests write parameters by instance, scene and scope and
 * read them back, covering type conversion, scope matching, slot pushing, assignment copying and
 * multiple-value collection. SchedulingMQTests send each kind of message through SendMessage and
 * watch the callbacks, wait handles and NotificationEventHub events it triggers. JobManagerTests
 * add, build and run jobs, then drive called jobs with scheduler messages and interrupts, using
 * ManualJob to control when a job ends.
 */
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.MQ;
using Xunit;

namespace MelveRel.Engine.Tests
{
    public class DataCenterTests : EngineTestBase
    {
        [Fact]
        public void Update_converts_to_the_parameter_type_and_announces_the_changed_scene()
        {
            // The value is stored as the string 1, and the update with the string 2.5 reads back
            // as the double 2.5.
            AddParameter("i", "scene", "p", "S", "1");
            List<SceneData> announced = null;
            NotificationEventHub.ParameterChanged += (instance, scenes) => announced = scenes;

            // The result holds found, updated and the list of changed scenes.
            var (found, updated, changed) = DataCenter.Instance.UpdateDataByParameterId("i", "p", "S", "2.5");

            Assert.True(found && updated);
            Assert.Equal(2.5d, DataCenter.Instance.GetDataByParameterId("i", "p", "S").RuntimeValue);
            Assert.Equal("scene", Assert.Single(announced).SceneId);
            // The ParameterChanged event receives the same list object that the update returns.
            Assert.Same(changed, announced);
        }

        [Fact]
        public void Update_reports_unknown_ids_and_values_of_the_wrong_type()
        {
            AddParameter("i", "scene", "p", "S", 1d);

            // An unknown id gives found false and updated false, while a known id with text that
            // cannot be converted gives found true, updated false and keeps the old value 1.
            Assert.Equal((false, false), Take2(DataCenter.Instance.UpdateDataByParameterId("i", "nope", "S", 1)));
            Assert.Equal((true, false), Take2(DataCenter.Instance.UpdateDataByParameterId("i", "p", "S", "abc")));
            Assert.Equal(1d, DataCenter.Instance.GetDataByParameterId("i", "p").RuntimeValue);
        }

        [Fact]
        public void Scope_All_reaches_every_scope_and_a_named_scope_only_its_own()
        {
            AddParameter("i", "scene", "p", "A", 0d);
            AddParameter("i", "scene", "p", "B", 0d);

            DataCenter.Instance.UpdateDataByParameterId("i", "p", "A", 1d);
            Assert.Equal(1d, DataCenter.Instance.GetDataByParameterId("i", "p", "A").RuntimeValue);
            Assert.Equal(0d, DataCenter.Instance.GetDataByParameterId("i", "p", "B").RuntimeValue);

            // A named scope A left B at 0, but the scope All updates p in both A and B.
            DataCenter.Instance.UpdateDataByParameterId("i", "p", "All", 2d);
            Assert.Equal(2d, DataCenter.Instance.GetDataByParameterId("i", "p", "A").RuntimeValue);
            Assert.Equal(2d, DataCenter.Instance.GetDataByParameterId("i", "p", "B").RuntimeValue);
        }

        [Fact]
        public void Pushing_a_slot_gives_multi_slot_parameters_that_slot_value()
        {
            DataCenter.Instance.AddData(new DataCenterModel
            {
                InstanceId = "i",
                sceneId = "scene",
                Parameter = new ContextParameter { Id = "p", Name = "p", ActionScope = "S", Type = "Real", RuntimeValue = "1", AlternateValues = new object[] { "1", "2", "3" } }
            });

            // Slots count from zero, so slot 2 gives p its third alternate value, 3, read back as
            // the Real 3d.
            DataCenter.Instance.PushValue("i", 2);

            Assert.Equal(3d, DataCenter.Instance.GetDataByParameterId("i", "p", "S").RuntimeValue);
        }

        [Fact]
        public void Assignment_copies_the_source_and_a_star_target_collects_until_reset()
        {
            AddParameter("i", "scene", "src", "S", 4d);
            DataCenter.Instance.AddData(new DataCenterModel
            {
                InstanceId = "i",
                sceneId = "scene",
                Parameter = new ContextParameter { Id = "sum", Name = "sum", ActionScope = "S", Type = "Real", MultipleValues = new List<object>() }
            });
            AddParameter("i", "scene", "copy", "T", 0d);
            var toCopy = new AssignmentModel { SourceId = "src", SourceScope = "S", TargetId = "copy", TargetScope = "T" };
            var toSum = new AssignmentModel { SourceId = "src", SourceScope = "S", TargetId = "sum", TargetScope = "S" };

            // toSum appears twice, so sum collects 4 twice, while copy in scope T simply receives
            // 4.
            DataCenter.Instance.UpdateDataByAssignRelations("i", "k", new List<AssignmentModel> { toCopy, toSum, toSum });

            Assert.Equal(4d, DataCenter.Instance.GetDataByParameterId("i", "copy", "T").RuntimeValue);
            Assert.Equal(new object[] { 4d, 4d }, DataCenter.Instance.GetDataByParameterId("i", "sum", "S").MultipleValues);
            // ResetMultipleValues empties the collected list but leaves the list in place.
            DataCenter.Instance.ResetMultipleValues();
            Assert.Empty(DataCenter.Instance.GetDataByParameterId("i", "sum", "S").MultipleValues);
        }

        /// <summary>
        /// Drops the changed-scenes list so that the two flags can be compared as a pair.
        /// </summary>
        private static (bool, bool) Take2((bool, bool, List<SceneData>) r) => (r.Item1, r.Item2);
    }

    public class SchedulingMQTests : EngineTestBase
    {
        [Fact]
        public void A_calculation_runs_in_the_calculation_job_then_calls_back_and_releases_the_waiter()
        {
            // RecordingCalculation records the instance, context and key of each call.
            var calculation = new RecordingCalculation();
            JobManager.Initialize(calculation);
            Dictionary<string, object> result = null;
            var wait = new AutoResetEvent(false);

            // SendMessage returns true here because a calculation job took the message.
            var sent = SchedulingMQ.SendMessage("i", new CalculationMessageEventArg
            {
                Sender = "m",
                Context = "c",
                Message = new CalculationMessage { Key = "m_x>1", CallBack = r => result = r, WaitEvent = wait }
            });

            Assert.True(sent);
            // WaitOne(0) only succeeds if the event was already signalled, so the waiter is
            // released before SendMessage returns, and the default answer maps the key to true.
            Assert.True(wait.WaitOne(0));
            Assert.Equal(true, result["m_x>1"]);
            Assert.Equal(("i", "c", "m_x>1"), (calculation.Calls[0].Instance, calculation.Calls[0].Context, calculation.Calls[0].Key));
        }

        [Fact]
        public void Without_a_calculation_job_the_caller_gets_null_and_is_still_released()
        {
            var wait = new AutoResetEvent(false);
            var called = false;

            // No calculation job is initialized here, so SendMessage returns false, yet it still
            // calls back with null and signals the waiter.
            var sent = SchedulingMQ.SendMessage("i", new CalculationMessageEventArg
            {
                Message = new CalculationMessage { Key = "k", CallBack = r => called = r == null, WaitEvent = wait }
            });

            Assert.False(sent);
            Assert.True(called);
            Assert.True(wait.WaitOne(0));
        }

        [Fact]
        public void Progress_states_go_to_their_events()
        {
            var seen = new List<string>();
            NotificationEventHub.ExecuteEntry += (i, e) => seen.Add("entry:" + e.Message.Id);
            NotificationEventHub.ExecuteExit += (i, e) => seen.Add("exit:" + e.Message.Id);
            NotificationEventHub.ExecuteTransform += (i, e) => seen.Add("transform:" + e.Message.Id);
            NotificationEventHub.ExecuteValidate += (i, e) => seen.Add("validate:" + e.Message.Id);
            NotificationEventHub.ExecuteStop += (i, e) => seen.Add("stop:" + e.Sender);

            // Wait raises none of the five events, and End reaches ExecuteStop carrying the sender
            // instead of a message id.
            foreach (var (state, id) in new[] { (ExecuteState.Enter, "s1"), (ExecuteState.TransitionChanging, "t1"), (ExecuteState.Exit, "s1"), (ExecuteState.CALCULATERESULTINDEX, "v"), (ExecuteState.Wait, "w"), (ExecuteState.End, "e") })
                SchedulingMQ.SendMessage("i", new ExecuteMessageEventArg { Sender = "job", State = state, Message = new ExecuteMessage { Id = id } });

            Assert.Equal(new[] { "entry:s1", "transform:t1", "exit:s1", "validate:v", "stop:job" }, seen);
        }

        [Fact]
        public void A_duration_passes_and_calls_back_with_the_chosen_length()
        {
            // In min mode the duration picks MinValue, 20 of the range 20 to 5000. The callback
            // arrives asynchronously, hence the -1 sentinel and the polling wait.
            SchedulingMQ.DurationMode = "min";
            var chosen = -1;

            SchedulingMQ.SendMessage("", new DurationMessageEventArg { Message = new DurationMessage { MinValue = 20, MaxValue = 5000, CallBack = v => chosen = v } });

            Assert.True(Wait.Until(() => chosen >= 0));
            Assert.Equal(20, chosen);
        }
    }

    public class JobManagerTests : EngineTestBase
    {
        /// <summary>
        /// A non-empty caller marks the job as one called by that job.
        /// </summary>
        private static JobContext Context(string caller = "") => new JobContext { InstanceId = "i", ContextId = "ctx", Caller = caller };

        [Fact]
        public void Run_starts_top_level_jobs_and_a_scheduler_message_runs_the_called_job_until_it_ends()
        {
            // top has no caller and starts on Run, while sub is called by top and waits for a
            // scheduler message.
            var top = new ManualJob("top", Context());
            var sub = new ManualJob("sub", Context("top"));
            JobManager.Initialize(new RecordingCalculation());
            JobManager.AddJob(top);
            JobManager.AddJob(sub);
            var ended = new List<string>();
            JobManager.JobEndAction += info => ended.Add(info.Key);
            var calledBack = false;

            Assert.True(JobManager.Build());
            JobManager.Run();
            Assert.True(Wait.Until(() => top.Starts == 1));
            Assert.Equal(0, sub.Starts);

            // The message from top asks to run sub, passing PreData and a callback that fires only
            // when sub ends.
            SchedulingMQ.SendMessage("i", new SchedulerMessageEventArg
            {
                Sender = "top",
                Context = "ctx",
                Message = new SchedulerMessage { Key = "sub", PreData = "signal", CallBack = () => calledBack = true }
            });
            Assert.True(Wait.Until(() => sub.Starts == 1));
            Assert.Equal("signal", sub.PreData);
            Assert.False(calledBack);
            // The call hierarchy runs from the job up through its caller to the context id.
            Assert.Equal(new[] { "sub", "top", "ctx" }, JobManager.GetCallHierarchyOfJob("i", "sub"));

            // Finishing sub triggers the callback and JobEndAction, which reports only sub because
            // top is still running.
            sub.Finish();

            Assert.True(calledBack);
            Assert.Equal(new[] { "sub" }, ended);
        }

        [Fact]
        public void Leaving_a_state_stops_interruptible_called_jobs_but_waits_for_the_others()
        {
            var top = new ManualJob("top", Context());
            var sub = new ManualJob("sub", Context("top"));
            JobManager.AddJob(top);
            JobManager.AddJob(sub);
            JobManager.Build();
            JobManager.Run();
            var calledBack = false;

            SchedulingMQ.SendMessage("i", new SchedulerMessageEventArg { Sender = "top", Context = "ctx", Message = new SchedulerMessage { Key = "sub", CallBack = () => calledBack = true } });
            Assert.True(Wait.Until(() => sub.Starts == 1));
            // The call was not interruptible, so leaving the state returns false and sub keeps
            // running until it finishes and calls back.
            Assert.False(SchedulingMQ.InterruptSubjobs("i", "ctx", "top", "state"));
            sub.Finish();
            Assert.True(calledBack);

            calledBack = false;
            // The same job is called again, this time as interruptible, and starts a second time.
            SchedulingMQ.SendMessage("i", new SchedulerMessageEventArg { Sender = "top", Context = "ctx", Message = new SchedulerMessage { Key = "sub", Interruptible = true, CallBack = () => calledBack = true } });
            Assert.True(Wait.Until(() => sub.Starts == 2));
            // Now the interrupt returns true, stops sub once and skips the callback.
            Assert.True(SchedulingMQ.InterruptSubjobs("i", "ctx", "top", "state"));
            Assert.Equal(1, sub.Stops);
            Assert.False(calledBack);
        }
    }
}
