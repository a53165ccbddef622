/*
 * Declares an asynchronous start of a simulation from a data item and a specified-behavior data
 * item.
 */
using MelveRel.AppFrame.Interface;
using System.Threading.Tasks;

namespace MelveRel.Sim.Interfaces
{
    public interface ISimulationContainer
    {
        Task SimulationInit(DataItem dataItem, DataItem specifiedBehavior);
    }
}
