using System.Collections.Generic;
using MelveRel.Sim.Interfaces.Models;

namespace MelveRel.Sim.DataService.DataDefinition
{
    /// <summary>
    /// Raised when the variable view exports instance values: the parameters in output order
    /// (each model, its detail rows, then its child models) and whether a new instance is made
    /// (true) or an existing one is updated (false).
    /// </summary>
    public delegate void OutputInstanceEventHandler(List<SimulationParameter> parameters, bool isNew);
}
