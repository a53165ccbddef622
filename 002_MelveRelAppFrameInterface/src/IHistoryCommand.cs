/*
 * An undoable command with an id and a name, run by Execute and reverted by Undo.
 */
namespace MelveRel.AppFrame.Interface
{
    public interface IHistoryCommand
    {
        string Id { get; }
        string Name { get; }
        void Execute();
        void Undo();
    }
}
