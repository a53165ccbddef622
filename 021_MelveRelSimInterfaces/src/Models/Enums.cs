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
        SimConfig,
        Virtual,
        VirtualConstraint,
        SubInstance,
        SubTarget,
        InterfaceRealize,

        // The names the run code uses for the kinds above: the instance service sets one name
        // and the container and the session tree read another, so each pair is the same value.
        BlockSimulation = None,
        Activity = Actvity,
        ActivitySimulation = Actvity,
        StateMachine = Statemachine,
        StateMachineSimulation = Statemachine,
        InteractionSimulation = Interaction,
        ParametricSolveMaster = Parameter,
        ParameterSimulation = Parameter,
        CompositeStructure = IBD,
        ComponentSimulation = IBD,
        SimulationUi = UI,
        InstanceSpecificationTable = Tab,
        AggregationSimulation = Tab,
        VirtualParent = Tab,
        SimulationConfig = SimConfig,
        SimulationConfigSimulation = SimConfig,
        ExecutionTarget = SimConfig,
        ConstraintSimulation = VirtualConstraint
    }

    public enum ParametricKind
    {
        None,
        Calculation,
        FMU,
        Modelica,
        Simulink,

        // Names the instance service uses for the kinds above.
        Constraint = Calculation,
        Strong = Modelica,
        SimulinkBlock = Simulink
    }
}
