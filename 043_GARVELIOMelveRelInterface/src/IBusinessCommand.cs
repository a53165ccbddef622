/*
 * Contract for an identified, named command that can be executed and reverted.
 */
namespace GARVELIO.MelveRel.Interface
{
    public interface IBusinessCommand
    {
        string Id { get; }
        string Name { get; }
        string Description { get; }
        void Execute();
        void Revert();
    }
}
