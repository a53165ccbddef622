/*
 * Declares a generator that has a settable instance id, a generate call and a close call.
 */
namespace MelveRel.Sim.Interfaces
{
    public interface ISequenceGenerator
    {
        string InstanceId { get; set; }

        void GenerateSequence();

        void Close();
    }
}
