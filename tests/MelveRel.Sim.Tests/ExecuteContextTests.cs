/*
 * Checks SimConvertService.ConvertToExecuteContext and ParametricSimulationService against small
 * models that ModelFixture places in the app's current work. Each test registers its metaclasses
 * with the "ctx-" prefix and loads the items that the code under test looks up. The last test
 * reaches the private simulationInstance field and the private ExportParaInstances method through
 * reflection.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Sim.Interfaces.Models;
using MelveRel.Sim.UI.Services;
using Xunit;
using static MelveRel.Sim.Tests.ModelFixture;

namespace MelveRel.Sim.Tests;

public class ExecuteContextTests
{
    const string p = "ctx-";

    /// <summary>
    /// Loads both items into the current project before building the instance. startsItself sets
    /// UsedStartObjectBehaviorAction.
    /// </summary>
    static SimulationInstance Instance(DataItem context, DataItem element, bool startsItself = false)
    {
        Load(context, element);
        return new SimulationInstance { Context = context, Element = element, UsedStartObjectBehaviorAction = startsItself };
    }

    [Fact]
    public void A_behavior_run_in_a_block_has_the_block_as_context_and_its_owner_instance_as_caller()
    {
        Schemas(p, "Class", "Property", "Behavior");
        var block = Item("car", p + "Class", "Car", "business");
        var behavior = Item("drive", p + "Behavior", "Drive", "car");

        // The block "car" owns the behavior and is the instance's context. "owner-run" is passed
        // as the caller.
        var job = SimConvertService.Instance().ConvertToExecuteContext(Instance(block, behavior), "run-1", "owner-run");

        // A class context gives ContextKind.Class, and auto start is on by default.
        Assert.Equal(("run-1", "car", ContextKind.Class, "owner-run", true), (job.InstanceId, job.ContextId, job.ContextKind, job.Caller, job.IsAutoStart));
    }

    [Fact]
    public void A_property_context_carries_its_type_and_a_start_object_behavior_action_turns_auto_start_off()
    {
        Schemas(p, "Class", "Property", "Behavior");
        var part = Item("wheel", p + "Property", "wheel", "car");
        // The "type" property value "Wheel" must come out as the context type.
        part.DataProperties.Add(new DataProperty { Id = "wheel.type", OwnerId = "wheel", SchemaId = "type", Value = "Wheel" });
        var behavior = Item("roll", p + "Behavior", "Roll", "wheel");

        var job = SimConvertService.Instance().ConvertToExecuteContext(Instance(part, behavior, startsItself: true), "run-2");

        Assert.Equal((ContextKind.Property, "Wheel", false), (job.ContextKind, job.ContextType, job.IsAutoStart));
    }

    [Fact]
    public void Exporting_a_parametric_run_ends_when_a_block_has_a_part_of_its_own_type()
    {
        Schemas(p, "Class", "Property");
        var block = Item("node", p + "Class", "Node", "business");
        var next = Item("next", p + "Property", "next", "node");
        // The part's type points back at "node", its own owner, so the block contains a part of
        // its own type.
        next.DataProperties.Add(new DataProperty { Id = "next.type", OwnerId = "next", SchemaId = "type", Value = "node" });
        Load(block, next);
        var service = new ParametricSimulationService();
        // The export reads its starting element from this private field.
        typeof(ParametricSimulationService).GetField("simulationInstance", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
            .SetValue(service, new SimulationInstance { Element = block });

        var export = (Dictionary<string, List<SimulationParameter>>)typeof(ParametricSimulationService)
            .GetMethod("ExportParaInstances", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.Invoke(service, null)!;

        // The export for "node" ends with an empty list instead of following the self-typed part
        // again.
        Assert.Empty(export["node"]);
    }
}
