using System;
using System.Collections.Generic;

namespace BelreVan.ScriptExcute.Fmu.Service
{
    /// <summary>
    /// A loaded FMU (FMI 2.0 co-simulation): its variables by name, and the native library that
    /// makes instances of it. Disposing unloads the library.
    /// </summary>
    public interface IModel : IDisposable
    {
        IReadOnlyDictionary<string, IVariable> Variables { get; }

        IInstance CreateCoSimulationInstance(string name, ICallbacks callbacks);
    }

    /// <summary>A variable of the model description.</summary>
    public interface IVariable
    {
        string Name { get; }

        string Description { get; }

        uint ValueReference { get; }
    }

    /// <summary>
    /// One running co-simulation slave. Variables may be written before <see cref="StartTime"/>
    /// (start values) and between steps (inputs).
    /// </summary>
    public interface IInstance : IDisposable
    {
        /// <summary>The time the slave has been stepped to.</summary>
        double CurrentTime { get; }

        /// <summary>Sets up the experiment from <paramref name="startTime"/> and initializes the slave.</summary>
        void StartTime(double startTime);

        /// <summary>Does one communication step of <paramref name="step"/>.</summary>
        void AdvanceTime(double step);

        IEnumerable<double> ReadReal(params IVariable[] variables);
        IEnumerable<int> ReadInteger(params IVariable[] variables);
        IEnumerable<bool> ReadBoolean(params IVariable[] variables);
        IEnumerable<string> ReadString(params IVariable[] variables);

        void WriteReal(params Tuple<IVariable, double>[] variables);
        void WriteInteger(params Tuple<IVariable, int>[] variables);
        void WriteBoolean(params Tuple<IVariable, bool>[] variables);
        void WriteString(params Tuple<IVariable, string>[] variables);
    }

    /// <summary>What the FMU reports while it runs.</summary>
    public interface ICallbacks
    {
        void Logger(IInstance instance, Status status, string category, string message);
    }

    /// <summary>fmi2Status.</summary>
    public enum Status
    {
        OK,
        Warning,
        Discard,
        Error,
        Fatal,
        Pending
    }
}
