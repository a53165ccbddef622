/*
 * Reactive model deriving from ReactiveObject that declares no properties of its own.
 */
using ReactiveUI;

namespace MelveRel.Sim.UI.Models
{
    public class SimulationUIModel : ReactiveObject
    {
        public SimulationUIModel()
        {

        }

    }
}
