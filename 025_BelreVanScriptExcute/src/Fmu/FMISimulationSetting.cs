/*
 * Holds the time range, step size and file path for one simulation run. The string constructors
 * parse each number with double.TryParse under the current culture; text that is null or does not
 * parse leaves the default in place (start 0, stop 1, step 0.01). So "abc" as stop time still
 * gives StopTime 1.
 */
namespace BelreVan.ScriptExcute.Fmu
{
    public class FMISimulationSetting
    {
        public double StopTime { get; set; } = 1;

        public double StepSize { get; set; } = 0.01;

        public double StartTime { get; set; }

        public string FilePath { get; set; }

        public FMISimulationSetting(string filePath)
        {
            FilePath = filePath;
        }

        public FMISimulationSetting(string startTime, string stopTime, string stepSize, string filePath)
        {
            if (double.TryParse(startTime, out double start))
                StartTime = start;

            if (double.TryParse(stopTime, out double stop))
                StopTime = stop;

            if (double.TryParse(stepSize, out double step))
                StepSize = step;

            FilePath = filePath;
        }

        /// <summary>
        /// StartTime is not taken here and stays 0.
        /// </summary>
        public FMISimulationSetting(string stopTime, string stepSize, string filePath)
        {
            if (double.TryParse(stopTime, out double stop))
                StopTime = stop;

            if (double.TryParse(stepSize, out double step))
                StepSize = step;

            FilePath = filePath;
        }
    }
}
