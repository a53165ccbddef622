/*
 * Builds activities in the app model, writes them as XMI with FumlXmiService, and in the first
 * test runs that XMI on FUMLExecutor. FumlXmiService is a shared instance, so each test calls
 * Dispose before generating. UseScratchHome sends any files written under the home folder to a
 * temporary folder. The XMI stream is parsed for checks, rewound, and then handed to the executor,
 * which reports its end through NotificationEventHub.
 */
using System.Xml.Linq;
using Fuml;
using Fuml.Elbenix.Environment;
using Fuml.Syntax.Activities;
using MelveRel.AppFrame.Interface;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Sim.DataService.GenerateXmi;
using Xunit;
using static MelveRel.Sim.Tests.ModelFixture;

namespace MelveRel.Sim.Tests;

public class FumlGenerationTests
{
    [Fact]
    public void An_activity_of_the_project_is_written_as_xmi_and_runs_to_its_final_node_on_the_fuml_engine()
    {
        UseScratchHome();
        const string p = "fuml-";
        Schemas(p, "Activity", "InitialNode", "ActivityFinalNode", "ControlFlow");
        var activity = Item("act", p + "Activity", "Drive", "business");
        Load(activity,
            Item("init", p + "InitialNode", "start", "act"),
            Item("final", p + "ActivityFinalNode", "end", "act"),
            Item("flow", p + "ControlFlow", "", "act", sourceId: "init", targetId: "final"));
        var ends = new List<string>();
        // Collects each end report as "sender:state".
        NotificationEventHub.ExecuteStop += (instance, e) => ends.Add(e.Sender + ":" + e.State);

        var xmi = FumlXmiService.Instance;
        xmi.Dispose();
        xmi.GenerateFumlFile(activity);
        var stream = xmi.GetXmiStream();
        var doc = XDocument.Load(stream);
        // XDocument.Load reads the stream to its end; rewinding lets the executor read the XMI
        // from the start.
        stream.Position = 0;

        var written = doc.Descendants("packagedElement").Single();
        // The id is read from the XMI namespace attribute.
        Assert.Equal("act", written.Attribute(XName.Get("id", "http://www.omg.org/spec/XMI/20131001"))?.Value);
        // Only the two nodes are written as node elements; the control flow becomes the single
        // edge.
        Assert.Equal(new[] { "init", "final" }, written.Elements("node").Select(n => n.Attribute(XName.Get("id", "http://www.omg.org/spec/XMI/20131001"))?.Value));
        Assert.Single(written.Elements("edge"));

        var context = new JobContext { InstanceId = "sim-fuml", ContextId = "ctx" };
        var executor = new FUMLExecutor(activity.Id, activity.Value, stream, context);
        executor.Start();

        // The behavior is looked up by the activity id and name joined with an underscore: "act" +
        // "_" + "Drive".
        var behavior = (Activity)EnvironmentManager.GetEnvironment(context).findBehavior("act_Drive");
        Assert.Equal(2, behavior.node.Count);
        // The activity's completion was reported with the activity id as sender.
        Assert.Contains("act:Completed", ends);
    }

    [Fact]
    public void An_activity_that_calls_itself_is_written_once_with_its_call()
    {
        UseScratchHome();
        const string p = "fuml-self-";
        Schemas(p, "Activity", "CallBehaviorAction");
        var activity = Item("self", p + "Activity", "Countdown", "business");
        var call = Item("again", p + "CallBehaviorAction", "again", "self");
        // The call's "behavior" property names its own activity "self", which makes the activity
        // call itself.
        call.DataProperties.Add(new DataProperty { Id = "again-behavior", OwnerId = "again", SchemaId = "behavior", Value = "self" });
        Load(activity, call);

        var xmi = FumlXmiService.Instance;
        xmi.Dispose();
        xmi.GenerateFumlFile(activity);
        var doc = XDocument.Load(xmi.GetXmiStream());

        var written = doc.Descendants("packagedElement").Single();
        // The activity is written once, and its single call node refers back to "self".
        Assert.Equal("self", written.Elements("node").Single().Attribute("behavior")?.Value);
    }
}
