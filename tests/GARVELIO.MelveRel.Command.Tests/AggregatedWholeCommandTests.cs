/*
 * Checks the ordering and membership rules of aggregated whole commands. Members run in list order
 * and revert in reverse. The description is the comma-joined member descriptions, rebuilt on Add
 * and Remove. Bad members throw. A WholeCommand with no diagram commands undoes its business steps
 * last to first and keeps its given description. Every Step writes into one shared log, so the log
 * order is the call order.
 */
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.Interface;
using Xunit;

namespace GARVELIO.MelveRel.Command.Tests;

public class AggregatedWholeCommandTests
{
    [Fact]
    public void Execute_runs_in_order_and_Revert_in_reverse()
    {
        var log = new List<string>();
        var cmd = new AggregatedWholeCommand(new List<IBusinessCommand> { new Step("A", log), new Step("B", log) });

        cmd.Execute();
        cmd.Revert();

        Assert.Equal(new[] { "do A", "do B", "undo B", "undo A" }, log);
    }

    [Fact]
    public void Description_joins_members_and_is_rebuilt_after_changes()
    {
        var log = new List<string>();
        var a = new Step("A", log);
        var cmd = new AggregatedWholeCommand(new List<IBusinessCommand> { a });
        // The description is "A", then "A,B" after Add, then "B" after removing A, so it follows
        // the current members rather than being fixed at construction.
        Assert.Equal("A", cmd.Description);

        cmd.Add(new Step("B", log));
        Assert.Equal("A,B", cmd.Description);

        cmd.Remove(a);
        Assert.Equal("B", cmd.Description);
    }

    [Fact]
    public void Bad_members_are_refused()
    {
        var cmd = new AggregatedWholeCommand();
        Assert.Throws<ArgumentNullException>(() => cmd.Add(null));
        Assert.Throws<ArgumentNullException>(() => new AggregatedWholeCommand(null));
        // Removing a step that was never added is expected to throw, not to be ignored.
        Assert.Throws<ArgumentOutOfRangeException>(() => cmd.Remove(new Step("X", new List<string>())));
    }

    [Fact]
    public void WholeCommand_undoes_its_data_commands_in_reverse_order()
    {
        var log = new List<string>();
        // The first list holds diagram-level commands and is empty here, so only the business
        // steps reach the log. The full type name is written out because WholeCommand is also a
        // namespace.
        var cmd = new GARVELIO.MelveRel.Command.WholeCommand.WholeCommand(
            new List<global::MelveRel.DiagramMap.Core.Interface.ICommand>(),
            new List<IBusinessCommand> { new Step("A", log), new Step("B", log) }, "whole");

        cmd.Execute();
        cmd.Revert();

        Assert.Equal(new[] { "do A", "do B", "undo B", "undo A" }, log);
        Assert.Equal("whole", cmd.Description);
    }
}
