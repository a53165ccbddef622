namespace MelveRel.Sim.Interfaces.Models
{
    /// <summary>
    /// Kind of behaviour or view a SimulationInstance runs; None is the default value.
    /// </summary>
    public enum ExecutionType
    {
        None,
        Actvity,
        Statemachine,
        Interaction ,
        OpaqueBehavior ,
        Parameter,
        IBD,
        UI,
        Tab,
        SimConfig
    }

    public enum ParametricKind
    {
        None,
        Calculation,
        FMU,
        Modelica,
        Simulink
    }
}
