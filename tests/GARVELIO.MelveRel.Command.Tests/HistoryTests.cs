/*
 * Covers the business undo history and the transaction service built on it. BusinessHistoryOper
 * counts nested Begin and End calls in M_AggIndex. When the outermost End closes, it records the
 * gathered commands as one AggregatedBusinessCommand. Outside a group, a command is kept only
 * while IsSubscribeCommand is true. The last test drives the process-wide WholeCommandService and
 * BusinessCommandService singletons, with the menu view replaced by a Recorder so the undo and
 * redo tooltip calls can be checked.
 */
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using Xunit;

namespace GARVELIO.MelveRel.Command.Tests;

public class HistoryTests
{
    [Fact]
    public void Nested_groups_are_recorded_once_when_the_outermost_ends()
    {
        var log = new List<string>();
        var hist = new BusinessHistoryOper { IsSubscribeCommand = true };

        hist.BeginAggregatingCommands();
        hist.BeginAggregatingCommands();
        hist.AddCommand(new Step("A", log));
        hist.EndAggregatingCommands();
        // The inner End only brings the depth from 2 back to 1, so A is still pending and nothing
        // is recorded yet.
        Assert.Empty(hist.Commands);
        hist.AddCommand(new Step("B", log));
        hist.EndAggregatingCommands();

        var group = Assert.IsType<AggregatedBusinessCommand>(Assert.Single(hist.Commands));
        // Steps added at the inner and the outer level end up in one group, whose description
        // joins theirs in order: "A,B".
        Assert.Equal("A,B", group.Description);

        // An empty group is dropped, and a stray End does not drive the depth negative.
        hist.BeginAggregatingCommands();
        hist.EndAggregatingCommands();
        // This End arrives with the depth already at 0; M_AggIndex must stay 0 rather than reach
        // -1, or later groups would never close.
        hist.EndAggregatingCommands();
        Assert.Single(hist.Commands);
        Assert.Equal(0, hist.M_AggIndex);
    }

    [Fact]
    public void A_group_begun_after_clearing_inside_a_group_is_recorded()
    {
        var hist = new BusinessHistoryOper { IsSubscribeCommand = true };

        hist.BeginAggregatingCommands();
        // Clear happens with the depth at 1; the Begin and End pair that follows must still record
        // a group and leave the depth at 0.
        hist.Clear();
        hist.BeginAggregatingCommands();
        hist.AddCommand(new Step("A", new List<string>()));
        hist.EndAggregatingCommands();

        Assert.IsType<AggregatedBusinessCommand>(Assert.Single(hist.Commands));
        Assert.Equal(0, hist.M_AggIndex);
    }

    [Fact]
    public void Outside_a_group_a_command_is_kept_only_while_subscribed()
    {
        var hist = new BusinessHistoryOper();
        hist.AddCommand(new Step("A", new List<string>()));
        Assert.Empty(hist.Commands);

        hist.IsSubscribeCommand = true;
        hist.AddCommand(new Step("B", new List<string>()));
        Assert.Single(hist.Commands);
        Assert.Throws<ArgumentNullException>(() => hist.AddCommand(null));
    }

    [Fact]
    public void Aggregated_business_command_runs_logic_members_last()
    {
        var log = new List<string>();
        var cmd = new AggregatedBusinessCommand(new List<IBusinessCommand>
        {
            new Step("L1", log), new DataStep("D1", log), new Step("L2", log), new DataStep("D2", log),
        });

        cmd.Execute();
        // Members that are not LogicCommand (the DataSteps) run first, then the logic members,
        // each kind in list order.
        Assert.Equal(new[] { "do D1", "do D2", "do L1", "do L2" }, log);

        log.Clear();
        cmd.Revert();
        // Revert undoes the data members last to first, then the logic members last to first.
        Assert.Equal(new[] { "undo D2", "undo D1", "undo L2", "undo L1" }, log);
    }

    [Fact]
    public void A_transaction_becomes_one_undo_step_named_after_its_begin()
    {
        var (menu, calls) = Recorder<IMenuViewOperate>.Create();
        GlobalInterfaceController.Instance().MenuViewOperate = menu;
        var whole = WholeCommandService.Instance();
        whole.Dispose();
        var log = new List<string>();

        whole.BeginTransactionCommandSet("Move");
        BusinessCommandService.Instance().ExecuteCommand(new DataStep("A", log));
        BusinessCommandService.Instance().ExecuteCommand(new DataStep("B", log));
        whole.EndTransactionCommandSet();

        Assert.Empty(log); // recorded, not run again
        // The recorded tooltip call carries the name "Move" given to BeginTransactionCommandSet.
        Assert.Contains("SetUndoRedoToolTip(撤销Move,True)", calls.Calls);

        whole.Undo();
        Assert.Equal(new[] { "undo B", "undo A" }, log); // the business steps form one group, undone last to first
        Assert.Contains("SetUndoRedoToolTip(恢复Move,False)", calls.Calls);

        log.Clear();
        whole.Redo();
        // Redo replays the group in its original order.
        Assert.Equal(new[] { "do A", "do B" }, log);

        log.Clear();
        whole.Redo(); // nothing left to redo
        Assert.Empty(log);
        // IsDoing is expected to be false once Redo returns, even when there was nothing to redo.
        Assert.False(whole.IsDoing);
    }
}
