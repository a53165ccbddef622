using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Engine.SchedulingEngine.MQ;

namespace MelveRel.Engine.SchedulingEngine.Interfaces
{
    /// <summary>
    /// Evaluates one script (expression, constraint, external model) over the data center values
    /// of its instance.
    /// </summary>
    public interface ISolver
    {
        CalculationModel Calculate { get; set; }

        bool Build();

        /// <summary>Runs the script; the result maps result keys to values (null when it failed).</summary>
        Dictionary<string, object> Run(CalculationMessage msg);

        void Interrupt();
    }

    /// <summary>
    /// Holds every solver of a simulation and runs the one a calculation message names.
    /// </summary>
    public interface ICalculationJob
    {
        string Key { get; }

        string Caller { get; }

        object ContextData { get; set; }

        void AddSolver(ISolver solver);

        ISolver CreateSolver(CalculationModel calculation);

        bool Build();

        Dictionary<string, object> Run(string instanceKey, string contextKey, string key, CalculationMessage msg);

        void Interrupt();

        void Clear();
    }
}
