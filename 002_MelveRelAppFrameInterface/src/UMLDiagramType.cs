namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// UML图类别
    /// </summary>
    public enum UMLDiagramType
    {
        // Summary:
        //     A class diagram shows a set of classes, interfaces, and collaborations and their
        //     relationships. Class diagrams are the most common diagram found in modeling object-oriented
        //     systems. Class diagrams are used to illustrate the static design view of a system.
        ClassDiagram = 0,
        //
        // Summary:
        //     A use case diagram shows a set of use cases and actors and their relationships.
        //     Use case diagrams are especially important in organizing and modeling the behaviors
        //     of a system.
        UseCaseDiagram = 1,
        //
        // Summary:
        //     A sequence diagram is an interaction diagram that focuses on the time ordering
        //     of messages.
        SequenceDiagram = 2,
        //
        // Summary:
        //     An activity diagram shows the flow from activity to activity within a system.
        //     An activity diagram focuses on the dynamic view of a system.
        ActivityDiagram = 3,
        //
        // Summary:
        //     A statechart diagram shows a state machine, consisting of states, transitions,
        //     events, and activities. Statechart diagrams are important in modeling the behaviors
        //     of an interface, class, or collaboration and emphasize the event-ordered behavior
        //     of an object.
        StateMachineDiagram = 4,
        //
        // Summary:
        //     A component diagram shows the organizations and dependencies among a set of
        //     components. A component diagram addresses the static implementation view of
        //     a system.
        ComponentDiagram = 5,
        //
        // Summary:
        //     An object diagram shows a set of objects and their relationships in the dynamic
        //     instantiated view.
        ObjectDiagram = 6,
        //
        // Summary:
        //     A package diagram shows the dependencies among the packages/namespaces to which
        //     a system's elements are assigned. Package diagrams are the most common diagram
        //     used in architectural/namespace modeling.
        PackageDiagram = 7,
        //
        // Summary:
        //     A deployment diagram shows the configuration of run-time elements (either hardware
        //     or software). Deployment diagrams are used to model the static deployment view
        //     of a system.
        DeploymentDiagram = 8,
        //
        // Summary:
        //     A communication diagram is an interaction diagram that allows the developer
        //     to focus on the role of objects or actors. It is similar to a collaboration
        //     diagram found in UML 1. Communication diagrams are used to model the dynamic
        //     behavior of a system.
        CommunicationDiagram = 9,
        //
        // Summary:
        //     A protocol state machine diagram shows the state machine illustrating the legal
        //     transitions and usage of the operations of an interface or classifier.
        ProtocolStateMachineDiagram = 10,
        //
        // Summary:
        //     A composite structure diagram shows collaborations and roles.
        CompositeStructureDiagram = 11,
        //
        // Summary:
        //     An interaction overview diagram is a combination of activity and interaction
        //     diagram that allows the modeler to go into a lower level of detail from activity
        //     diagrams.
        InteractionOverviewDiagram = 12,
        //
        // Summary:
        //     A profile diagram shows the dependences between profiles, profiling of packages,
        //     and stereotypes for profiling these packages.
        ProfileDiagram = 13,
        //
        // Summary:
        //     A sequence diagram owned by a use case; handled like a sequence diagram.
        UMLUseCaseSequenceDiagram = 14,
        // Base types that a custom diagram names (its wizard parses the name).
        UMLActivityDiagram = 34,
        UMLSequenceDiagram = 35,
        UMLStateMachineDiagram = 36,
        UMLCompositeStructure = 37,
        UMLCommunicationDiagram = 38,

        // Named by the parts that use them.
        Activity = 15,
        StateMachine = 16,
        BEHAVIOR_STATE_MACHINE = 17,
        BusinessMatrix = 18,
        ConstructionLogBookDiagram = 19,
        DEPLOYMENT_DIAGRAM = 20,
        Diagram = 21,
        GARVELIODescriptionDiagram = 22,
        Interaction = 23,
        OBJECT_DIAGRAM = 24,
        OrgChart = 25,
        PACKAGE_VIEW = 26,
        Sequence = 27,
        STATE_MACHINE = 28,
        Swimlane = 29,
        Timing = 30,
        UMLClass = 31,
        UMLClassDiagram = 32,
        UMLDeploymentDiagram = 33,
        MultiViewDiagram = 39,
        MultiViewDiagram_Software = 40,
        RequirementAnalysisDiagram = 41,
        DataDictionary = 42
    }

}
