/*
 * Declares a breakpoint store that exposes its current list, adds a breakpoint by model, removes
 * one by id and clears them all.
 */
using MelveRel.Sim.Interfaces.Models;
using System.Collections.Generic;

namespace MelveRel.Sim.Interfaces
{
    public interface ISimulationBreakpoint
    {
        List<BreakpointModel> AllBreakpoint { get; }

        void AddBreakpoint(BreakpointModel model);

        void RemoveBreakpoint(string id);

        void ClearBreakpoint();
    }
}
