/*
 * Drives the process-wide history pool through register, undo and redo, using commands that log
 * each call, and checks both the log and the pool's stacks. The pool is cleared before and after
 * because it is shared by the whole process.
 */
using Xunit;

namespace MelveRel.AppFrame.Core.Tests;

public class HistoryTests
{
    [Fact]
    public void Undo_and_redo_walk_the_history_and_a_new_command_drops_the_redo_list()
    {
        var log = new List<string>();
        var pool = HistoryCommandPool.Single();
        pool.Clear();
        pool.Register(new LoggingCommand("a", log));
        pool.Register(new LoggingCommand("b", log));

        // Register does not execute a command: the first log entry comes from this Undo.
        pool.Undo();
        Assert.Equal(new[] { "undo b" }, log);
        Assert.Equal("a", pool.GetTopUndoCommand().Name);
        Assert.Equal("b", pool.GetTopRedoCommand().Name);

        pool.Redo();
        Assert.Equal(new[] { "undo b", "do b" }, log);
        Assert.Equal((2, 0), (pool.DidCommandCount, pool.UndidCommandCount));

        pool.Undo();
        pool.Register(new LoggingCommand("c", log));
        Assert.Equal(0, pool.UndidCommandCount);
        // Registering c cleared the redo list, so this Redo does nothing and the log stays at
        // three entries.
        pool.Redo();
        Assert.Equal(3, log.Count);

        pool.Undo();
        pool.Undo();
        // Only c and a are left to undo, so the third Undo adds nothing to the log.
        pool.Undo();
        Assert.Equal(new[] { "undo b", "do b", "undo b", "undo c", "undo a" }, log);
        pool.Clear();
    }

    private sealed class LoggingCommand : AbstractHistoryCommand
    {
        private readonly List<string> log;
        public LoggingCommand(string name, List<string> log) : base(name) { this.log = log; }
        public override void Execute() => log.Add("do " + Name);
        public override void Undo() => log.Add("undo " + Name);
    }
}
