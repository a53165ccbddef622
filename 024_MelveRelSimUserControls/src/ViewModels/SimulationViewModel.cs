/*
 * Holds one slider value, initially 90, and notifies bound views through ReactiveUI only when it
 * changes.
 */
using ReactiveUI;

namespace MelveRel.Sim.UserControls.ViewModels
{
    public class SimulationViewModel : ReactiveObject
    {
        private double _sliderValue = 90;

        public double SliderValue
        {
            get => _sliderValue;
            set => this.RaiseAndSetIfChanged(ref _sliderValue, value);
        }
    }
}
