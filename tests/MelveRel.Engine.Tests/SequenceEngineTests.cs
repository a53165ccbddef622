/*
 * Runs SequenceExecuteEngine over hand-built UML Interaction models and records the
 * NotificationEventHub events it raises. Messages are added out of order, so SortIndex, not list
 * order, must set the run order. A synchronous call whose operation has an OpaqueBehavior goes to
 * a RecordingCalculation installed with JobManager.Initialize, which logs the key and the input
 * parameters. The second test pauses from inside a signal handler and then continues.
 * EngineTestBase resets the process-wide hub and scheduler around each test, which matters because
 * handlers are added to static events.
 */
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Engine.SequenceEngine;
using MelveRel.Engine.SequenceEngine.Semantics;
using Xunit;

namespace MelveRel.Engine.Tests
{
    public class SequenceExecuteEngineTests : EngineTestBase
    {
        /// <summary>
        /// Builds a message with an id, a SortIndex, a message kind and the element it refers to:
        /// an operation for a call, or a signal for an asynchronous signal.
        /// </summary>
        private static Message NewMessage(string id, int sortIndex, MessageSort sort, Element signature)
        {
            var message = new Message { SortIndex = sortIndex, signature = signature };
            message.setXmiId(id);
            message.setMessageSort(sort);
            return message;
        }

        [Fact]
        public void Messages_run_in_order_a_synchronous_call_waits_for_its_calculation_and_the_end_is_reported()
        {
            var body = new OpaqueBehavior { Body = "{language:SESL}{x+1}" };
            body.setXmiId("ob");
            var operation = new Operation();
            operation.addMethod(body);
            var parameter = new Parameter();
            parameter.setName("x");
            var argument = new LiteralInteger { value = 4 };
            // setSyncElement links the literal 4 to parameter x; the calculation receives it as
            // input "x".
            argument.setSyncElement(parameter);
            // m2 has SortIndex 2 but is added to the interaction before m1, which has SortIndex 1.
            var call = NewMessage("m2", 2, MessageSort.synchCall, operation);
            call.addArgument(argument);
            var signal = new Signal();
            signal.setXmiId("sig");
            signal.setName("Alarm");
            var interaction = new Interaction();
            interaction.setXmiId("seq");
            interaction.message.Add(call);
            interaction.message.Add(NewMessage("m1", 1, MessageSort.asynchSignal, signal));

            var calculation = new RecordingCalculation();
            JobManager.Initialize(calculation);
            var events = new List<string>();
            NotificationEventHub.ExecuteEntry += (i, e) => events.Add("begin " + e.Message.Id);
            NotificationEventHub.SignalTrigger += (i, e) => events.Add("signal " + e.Message.Name);
            NotificationEventHub.ExecuteStop += (i, e) => events.Add("end " + e.Sender);
            var engine = new SequenceExecuteEngine { ExecuteContext = new JobContext { InstanceId = "i", ContextId = "ctx" }, ContextData = interaction };

            Assert.True(engine.Build());
            engine.Start();

            // Events come in this order: m1 with its signal, then m2, then the end, whose sender
            // is the interaction id "seq".
            Assert.Equal(new[] { "begin m1", "signal Alarm", "begin m2", "end seq" }, events);
            var (instance, context, key, message) = Assert.Single(calculation.Calls);
            // The key is the behavior id and its body joined with an underscore: "ob" + "_" +
            // "{language:SESL}{x+1}".
            Assert.Equal(("i", "ctx", "ob_{language:SESL}{x+1}"), (instance, context, key));
            Assert.Equal(4, message.InputParameters["x"]);
            // Start returns only after every message has run, so the state is already Stopped
            // here.
            Assert.Equal(RunningStates.Stopped, engine.RunningState);
        }

        [Fact]
        public void A_paused_run_continues_after_the_last_message_sent_and_reports_its_end_once()
        {
            // Uses the name as both the xmi id and the signal name.
            Signal NewSignal(string name)
            {
                var signal = new Signal();
                signal.setXmiId(name);
                signal.setName(name);
                return signal;
            }
            var interaction = new Interaction();
            interaction.setXmiId("seq");
            interaction.message.Add(NewMessage("m1", 1, MessageSort.asynchSignal, NewSignal("A")));
            interaction.message.Add(NewMessage("m2", 2, MessageSort.asynchSignal, NewSignal("B")));
            var events = new List<string>();
            var engine = new SequenceExecuteEngine { ExecuteContext = new JobContext { InstanceId = "i", ContextId = "ctx" }, ContextData = interaction };
            NotificationEventHub.SignalTrigger += (i, e) =>
            {
                events.Add("signal " + e.Message.Name);
                // Pause is called from inside the handler for signal A, so the run halts before m2
                // is sent.
                if (e.Message.Name == "A")
                    engine.Pause();
            };
            NotificationEventHub.ExecuteStop += (i, e) => events.Add("end " + e.Sender);

            engine.Build();
            engine.Start();
            // Start has returned with only signal A raised and no end event.
            Assert.Equal(new[] { "signal A" }, events);

            engine.Continue();
            // Continue resumes with m2, and the end is reported exactly once.
            Assert.Equal(new[] { "signal A", "signal B", "end seq" }, events);
        }
    }
}
