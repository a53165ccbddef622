/*
 * Declares how a session is focused by id, how listeners receive the selected SimulationSession,
 * and how the sessions are cleared.
 */
using MelveRel.Sim.Interfaces.Models;
using System;

namespace MelveRel.Sim.Interfaces
{
    public interface ISessionOperate
    {
        void SetFocusedSession(string id);

        event Action<SimulationSession> SelectNodeChanged;

        void Clear();
    }
}
