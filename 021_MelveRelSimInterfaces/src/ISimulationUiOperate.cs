/*
 * Pairs a keyed, closable window that builds and then starts, pauses, continues and stops a run
 * with a subscriber list that adds operators and removes them by a key string.
 */
using MelveRel.Sim.Interfaces.Models;

namespace MelveRel.Sim.Interfaces
{
    public interface ISimulationUiOperate : IUiWindowService
    {
        string Key { get; set; }

        bool Build();

        void Start();

        void Pause();

        void Continue();

        void Stop();
    }

    public interface ISimulationUiOperateSubscriber
    {
        void AddSubscriber(ISimulationUiOperate operate);

        void RemoveSubscriber(string key);

        void Dispose();
    }
}
