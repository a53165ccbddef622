/*
 * Runs SCXMLExecutor over a three-state machine (Idle, then Running on "start", then the final
 * Done on "stop") and checks how SCXMLReader parses documents. Go blocks, so it runs on a worker
 * task. Each run test first spins until the status shows Idle, then sends events. TriggerEvents
 * must have moved the machine by the time it returns, because the next assertion does not wait.
 * The rerun test calls Go a second time on the same executor after it has finished. The reader
 * tests check that unknown elements are skipped without losing their siblings, and that script
 * text and CDATA are joined.
 */
using System.Text;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.Scxml2;
using Xunit;

namespace MelveRel.Engine.Tests
{
    public class Scxml2Tests
    {
        /// <summary>
        /// Done is declared as final, so the "stop" transition ends the run and lets Go return.
        /// </summary>
        private const string Machine = @"<?xml version=""1.0"" encoding=""utf-8""?>
<scxml xmlns=""http://www.w3.org/2005/07/scxml"" version=""1.0"" initial=""Idle"">
  <state id=""Idle"">
    <transition event=""start"" target=""Running"" />
  </state>
  <state id=""Running"">
    <transition event=""stop"" target=""Done"" />
  </state>
  <final id=""Done"" />
</scxml>";

        /// <summary>
        /// Returns the ids of the currently active states, read from the executor's status.
        /// </summary>
        private static string[] Active(SCXMLExecutor executor) =>
            executor.GetStatus().GetStates().Select(s => s.Id).ToArray();

        [Fact]
        public void Events_move_the_machine_through_its_states_to_the_final_state()
        {
            var executor = new SCXMLExecutor("sm1", "Lamp", new MemoryStream(Encoding.UTF8.GetBytes(Machine)),
                new JobContext { InstanceId = "scxml-test", ContextId = "ctx" });
            var run = Task.Run(() => executor.Go());
            // Exceptions from reading the status count as "not ready yet". The spin gives up after
            // 5 seconds, and the following assertion then reports the failure.
            SpinWait.SpinUntil(() => { try { return Active(executor).Contains("Idle"); } catch { return false; } }, 5000);
            Assert.Equal(new[] { "Idle" }, Active(executor));

            executor.TriggerEvents(new TriggerEvent("start", TriggerEvent.SIGNAL_EVENT, null));
            // Checked immediately after TriggerEvents returns, with no wait in between.
            Assert.Equal(new[] { "Running" }, Active(executor));

            executor.TriggerEvents(new TriggerEvent("stop", TriggerEvent.SIGNAL_EVENT, null));
            // Go must return within 5 seconds once the final state is reached.
            Assert.True(run.Wait(5000));
            Assert.True(executor.GetStatus().IsFinal);
        }

        [Fact]
        public void A_machine_that_reached_its_final_state_starts_again_from_its_initial_state()
        {
            var executor = new SCXMLExecutor("sm1", "Lamp", new MemoryStream(Encoding.UTF8.GetBytes(Machine)),
                new JobContext { InstanceId = "scxml-rerun", ContextId = "ctx" });
            var run = Task.Run(() => executor.Go());
            SpinWait.SpinUntil(() => { try { return Active(executor).Contains("Idle"); } catch { return false; } }, 5000);
            executor.TriggerEvents(new TriggerEvent("start", TriggerEvent.SIGNAL_EVENT, null));
            executor.TriggerEvents(new TriggerEvent("stop", TriggerEvent.SIGNAL_EVENT, null));
            Assert.True(run.Wait(5000));
            Assert.True(executor.GetStatus().IsFinal);

            // The same executor instance is started again; it must begin from Idle, not stay in
            // Done.
            var rerun = Task.Run(() => executor.Go());
            SpinWait.SpinUntil(() => { try { return Active(executor).Contains("Idle"); } catch { return false; } }, 5000);
            Assert.Equal(new[] { "Idle" }, Active(executor));

            executor.TriggerEvents(new TriggerEvent("start", TriggerEvent.SIGNAL_EVENT, null));
            executor.TriggerEvents(new TriggerEvent("stop", TriggerEvent.SIGNAL_EVENT, null));
            Assert.True(rerun.Wait(5000));
        }

        [Fact]
        public void An_unknown_element_inside_scxml_does_not_drop_the_states_after_it()
        {
            const string xml = @"<scxml xmlns=""http://www.w3.org/2005/07/scxml"" version=""1.0"" initial=""A"">
  <state id=""A""><unknown><x/></unknown><transition event=""go"" target=""B"" /></state>
  <unknown />
  <state id=""B"" />
</scxml>";
            var scxml = MelveRel.Engine.Scxml2.IO.SCXMLReader.Read(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            // Only the two state children are listed. The unknown element at the top level and the
            // one nested inside A are both skipped.
            Assert.Equal(new[] { "A", "B" }, scxml.GetChildren().Select(s => s.Id).ToArray());
        }

        [Fact]
        public void A_script_keeps_its_plain_text_and_cdata_body_as_its_script_text()
        {
            const string xml = @"<scxml xmlns=""http://www.w3.org/2005/07/scxml"" version=""1.0"" initial=""A"">
  <script>x = 1;<![CDATA[ y = x < 2;]]></script>
  <state id=""A"" />
</scxml>";
            var scxml = MelveRel.Engine.Scxml2.IO.SCXMLReader.Read(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            // The plain text and the CDATA section are joined in document order, and the < inside
            // the CDATA is kept as written.
            Assert.Equal("x = 1; y = x < 2;", scxml.GlobalScript.ScriptText);
        }
    }
}
