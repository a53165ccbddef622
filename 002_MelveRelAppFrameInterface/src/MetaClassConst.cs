/*
 * Lists metaclass names as string constants. Most are UML2 metaclass names; tagged-value kinds,
 * relationship variants and customization kinds are appended after them. Every value equals its
 * identifier except the three Direct variants, whose values contain a space. Because these are
 * const fields, the values are compiled into every referencing assembly, so changing one means
 * rebuilding those assemblies.
 */
namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// The values are exact, case-sensitive text, so under an ordinal comparison "class" does not
    /// equal Class.
    /// </summary>
    public sealed class MetaClassConst 
    {
		/// <summary>
		/// UML元类描述
		/// 
		///  理解：这里是UML2标准中定义元数据【抽象类】的标记名称。
		///  
		/// </summary>
		public const string Abstraction = "Abstraction";
		/// <summary>
		/// From Abstraction through WriteVariableAction the names are in alphabetical order
		/// ignoring case; for example, MDObject sits between Manifestation and MergeNode. Keeping
		/// that order means placing a new name at its sorted spot.
		/// </summary>
		public const string AcceptCallAction = "AcceptCallAction";
		public const string AcceptEventAction = "AcceptEventAction";
		/// <summary>
		/// In UML2, Action is the abstract general kind of the names below that end in Action, such
		/// as CallBehaviorAction, SendSignalAction and ReadSelfAction.
		/// </summary>
		public const string Action = "Action";
		public const string ActionExecutionSpecification = "ActionExecutionSpecification";
		public const string ActionInputPin = "ActionInputPin";
		/// <summary>
		/// In UML2, an Activity is a graph of ActivityNode and ActivityEdge elements; ControlFlow
		/// and ObjectFlow, further down, are the two concrete edge kinds.
		/// </summary>
		public const string Activity = "Activity";
		public const string ActivityEdge = "ActivityEdge";
		public const string ActivityFinalNode = "ActivityFinalNode";
		public const string ActivityGroup = "ActivityGroup";
		public const string ActivityNode = "ActivityNode";
		public const string ActivityParameterNode = "ActivityParameterNode";
		/// <summary>
		/// ActivityPartition, InterruptibleActivityRegion and StructuredActivityNode are all
		/// ActivityGroup kinds in UML2.
		/// </summary>
		public const string ActivityPartition = "ActivityPartition";
		public const string Actor = "Actor";
		public const string AddStructuralFeatureValueAction = "AddStructuralFeatureValueAction";
		public const string AddVariableValueAction = "AddVariableValueAction";
		public const string AnyReceiveEvent = "AnyReceiveEvent";
		public const string Artifact = "Artifact";
		/// <summary>
		/// In UML2, AssociationClass is both an Association and a Class. The Composition,
		/// Aggregation and Direct variants near the end are separate names, not UML2 metaclasses.
		/// </summary>
		public const string Association = "Association";
		public const string AssociationClass = "AssociationClass";
		public const string BaseElement = "BaseElement";
		/// <summary>
		/// Activity, Interaction, StateMachine and OpaqueBehavior all specialize Behavior in UML2.
		/// </summary>
		public const string Behavior = "Behavior";
		public const string BehavioralFeature = "BehavioralFeature";
		public const string BehavioredClassifier = "BehavioredClassifier";
		public const string BehaviorExecutionSpecification = "BehaviorExecutionSpecification";
		public const string BroadcastSignalAction = "BroadcastSignalAction";
		public const string CallAction = "CallAction";
		public const string CallBehaviorAction = "CallBehaviorAction";
		/// <summary>
		/// CallEvent, ChangeEvent, SignalEvent, TimeEvent and AnyReceiveEvent are UML2 Event kinds
		/// that a Trigger refers to.
		/// </summary>
		public const string CallEvent = "CallEvent";
		public const string CallOperationAction = "CallOperationAction";
		public const string CentralBufferNode = "CentralBufferNode";
		public const string ChangeEvent = "ChangeEvent";
		public const string Class = "Class";
		/// <summary>
		/// Classifier is abstract in UML2 and generalizes Class, Interface, DataType, Signal,
		/// Actor, UseCase and others listed here.
		/// </summary>
		public const string Classifier = "Classifier";
		public const string ClassifierTemplateParameter = "ClassifierTemplateParameter";
		public const string Clause = "Clause";
		public const string ClearAssociationAction = "ClearAssociationAction";
		public const string ClearStructuralFeatureAction = "ClearStructuralFeatureAction";
		public const string ClearVariableAction = "ClearVariableAction";
		public const string Collaboration = "Collaboration";
		public const string CollaborationUse = "CollaborationUse";
		public const string CombinedFragment = "CombinedFragment";
		public const string Comment = "Comment";
		public const string CommunicationPath = "CommunicationPath";
		public const string Component = "Component";
		public const string ComponentRealization = "ComponentRealization";
		/// <summary>
		/// ConditionalNode, LoopNode, SequenceNode and ExpansionRegion are StructuredActivityNode
		/// kinds in UML2.
		/// </summary>
		public const string ConditionalNode = "ConditionalNode";
		public const string ConnectableElement = "ConnectableElement";
		public const string ConnectableElementTemplateParameter = "ConnectableElementTemplateParameter";
		public const string ConnectionPointReference = "ConnectionPointReference";
		public const string Connector = "Connector";
		public const string ConnectorEnd = "ConnectorEnd";
		public const string ConsiderIgnoreFragment = "ConsiderIgnoreFragment";
		public const string Constraint = "Constraint";
		public const string Continuation = "Continuation";
		public const string ControlFlow = "ControlFlow";
		public const string ControlNode = "ControlNode";
		public const string CreateLinkAction = "CreateLinkAction";
		public const string CreateLinkObjectAction = "CreateLinkObjectAction";
		public const string CreateObjectAction = "CreateObjectAction";
		public const string DataStoreNode = "DataStoreNode";
		public const string DataType = "DataType";
		public const string DecisionNode = "DecisionNode";
		/// <summary>
		/// In UML2, Dependency is the parent of Abstraction, Usage and Deployment. Manifestation
		/// and Realization derive from Abstraction, and ComponentRealization and
		/// InterfaceRealization derive from Realization.
		/// </summary>
		public const string Dependency = "Dependency";
		public const string DeployedArtifact = "DeployedArtifact";
		public const string Deployment = "Deployment";
		public const string DeploymentSpecification = "DeploymentSpecification";
		public const string DeploymentTarget = "DeploymentTarget";
		public const string DestroyLinkAction = "DestroyLinkAction";
		public const string DestroyObjectAction = "DestroyObjectAction";
		public const string DestructionOccurrenceSpecification = "DestructionOccurrenceSpecification";
		public const string Device = "Device";
		public const string Diagram = "Diagram";
		public const string DirectedRelationship = "DirectedRelationship";
		public const string Duration = "Duration";
		public const string DurationConstraint = "DurationConstraint";
		public const string DurationInterval = "DurationInterval";
		public const string DurationObservation = "DurationObservation";
		/// <summary>
		/// Element is the root of the UML2 metaclass hierarchy, and every other UML2 name here
		/// specializes it.
		/// </summary>
		public const string Element = "Element";
		public const string ElementCommon = "ElementCommon";
		public const string ElementImport = "ElementImport";
		public const string ElementRelation = "ElementRelation";
		public const string ElementValue = "ElementValue";
		public const string EncapsulatedClassifier = "EncapsulatedClassifier";
		public const string Enumeration = "Enumeration";
		/// <summary>
		/// In UML2, EnumerationLiteral is an InstanceSpecification owned by an Enumeration.
		/// </summary>
		public const string EnumerationLiteral = "EnumerationLiteral";
		public const string Event = "Event";
		public const string ExceptionHandler = "ExceptionHandler";
		public const string ExecutableNode = "ExecutableNode";
		public const string ExecutionEnvironment = "ExecutionEnvironment";
		public const string ExecutionOccurrenceSpecification = "ExecutionOccurrenceSpecification";
		public const string ExecutionSpecification = "ExecutionSpecification";
		public const string ExpansionNode = "ExpansionNode";
		public const string ExpansionRegion = "ExpansionRegion";
		public const string Expression = "Expression";
		public const string Extend = "Extend";
		public const string Extension = "Extension";
		public const string ExtensionEnd = "ExtensionEnd";
		public const string ExtensionPoint = "ExtensionPoint";
		public const string Feature = "Feature";
		public const string FinalNode = "FinalNode";
		public const string FinalState = "FinalState";
		public const string FlowFinalNode = "FlowFinalNode";
		public const string ForkNode = "ForkNode";
		public const string FunctionBehavior = "FunctionBehavior";
		public const string Gate = "Gate";
		public const string Generalization = "Generalization";
		public const string GeneralizationSet = "GeneralizationSet";
		public const string GeneralOrdering = "GeneralOrdering";
		public const string Image = "Image";
		public const string Include = "Include";
		public const string InformationFlow = "InformationFlow";
		public const string InformationItem = "InformationItem";
		public const string InitialNode = "InitialNode";
		public const string InputPin = "InputPin";
		public const string InstanceSpecification = "InstanceSpecification";
		public const string InstanceValue = "InstanceValue";
		/// <summary>
		/// Interaction, InteractionFragment, Lifeline, Message, CombinedFragment,
		/// InteractionOperand and the OccurrenceSpecification kinds make up the UML2 interaction
		/// metamodel.
		/// </summary>
		public const string Interaction = "Interaction";
		public const string InteractionConstraint = "InteractionConstraint";
		public const string InteractionFragment = "InteractionFragment";
		public const string InteractionOperand = "InteractionOperand";
		public const string InteractionUse = "InteractionUse";
		public const string Interface = "Interface";
		public const string InterfaceRealization = "InterfaceRealization";
		public const string InterruptibleActivityRegion = "InterruptibleActivityRegion";
		public const string Interval = "Interval";
		public const string IntervalConstraint = "IntervalConstraint";
		public const string InvocationAction = "InvocationAction";
		public const string JoinNode = "JoinNode";
		public const string Lifeline = "Lifeline";
		public const string LinkAction = "LinkAction";
		public const string LinkEndCreationData = "LinkEndCreationData";
		public const string LinkEndData = "LinkEndData";
		public const string LinkEndDestructionData = "LinkEndDestructionData";
		/// <summary>
		/// The seven Literal names are LiteralSpecification kinds that hold a boolean, integer,
		/// null, real, string or unlimited natural value.
		/// </summary>
		public const string LiteralBoolean = "LiteralBoolean";
		public const string LiteralInteger = "LiteralInteger";
		public const string LiteralNull = "LiteralNull";
		public const string LiteralReal = "LiteralReal";
		public const string LiteralSpecification = "LiteralSpecification";
		public const string LiteralString = "LiteralString";
		public const string LiteralUnlimitedNatural = "LiteralUnlimitedNatural";
		public const string LoopNode = "LoopNode";
		public const string Manifestation = "Manifestation";
		public const string MDObject = "MDObject";
		public const string MergeNode = "MergeNode";
		public const string Message = "Message";
		public const string MessageEnd = "MessageEnd";
		public const string MessageEvent = "MessageEvent";
		public const string MessageOccurrenceSpecification = "MessageOccurrenceSpecification";
		public const string Model = "Model";
		public const string ModelObject = "ModelObject";
		public const string MultiplicityElement = "MultiplicityElement";
		public const string NamedElement = "NamedElement";
		public const string Namespace = "Namespace";
		public const string Node = "Node";
		public const string ObjectFlow = "ObjectFlow";
		public const string ObjectNode = "ObjectNode";
		public const string Observation = "Observation";
		public const string OccurrenceSpecification = "OccurrenceSpecification";
		public const string OpaqueAction = "OpaqueAction";
		public const string OpaqueBehavior = "OpaqueBehavior";
		public const string OpaqueExpression = "OpaqueExpression";
		public const string Operation = "Operation";
		public const string OperationTemplateParameter = "OperationTemplateParameter";
		public const string OutputPin = "OutputPin";
		/// <summary>
		/// Model and Profile both specialize Package in UML2.
		/// </summary>
		public const string Package = "Package";
		public const string PackageableElement = "PackageableElement";
		public const string PackageImport = "PackageImport";
		public const string PackageMerge = "PackageMerge";
		public const string Parameter = "Parameter";
		public const string ParameterableElement = "ParameterableElement";
		public const string ParameterSet = "ParameterSet";
		public const string PartDecomposition = "PartDecomposition";
		public const string Pin = "Pin";
		public const string Port = "Port";
		public const string PrimitiveType = "PrimitiveType";
		public const string Profile = "Profile";
		/// <summary>
		/// ProfileApplication links a Package to an applied Profile; that Profile's Stereotype
		/// entries extend metaclasses through Extension and ExtensionEnd.
		/// </summary>
		public const string ProfileApplication = "ProfileApplication";
		/// <summary>
		/// In UML2, Property is both a StructuralFeature and a ConnectableElement, and Port
		/// specializes Property.
		/// </summary>
		public const string Property = "Property";
		public const string ProtocolConformance = "ProtocolConformance";
		public const string ProtocolStateMachine = "ProtocolStateMachine";
		public const string ProtocolTransition = "ProtocolTransition";
		public const string Pseudostate = "Pseudostate";
		public const string QualifierValue = "QualifierValue";
		public const string RaiseExceptionAction = "RaiseExceptionAction";
		/// <summary>
		/// The Read names are UML2 actions that read extents, classification, links, link ends,
		/// self, structural features and variables.
		/// </summary>
		public const string ReadExtentAction = "ReadExtentAction";
		public const string ReadIsClassifiedObjectAction = "ReadIsClassifiedObjectAction";
		public const string ReadLinkAction = "ReadLinkAction";
		public const string ReadLinkObjectEndAction = "ReadLinkObjectEndAction";
		public const string ReadLinkObjectEndQualifierAction = "ReadLinkObjectEndQualifierAction";
		public const string ReadSelfAction = "ReadSelfAction";
		public const string ReadStructuralFeatureAction = "ReadStructuralFeatureAction";
		public const string ReadVariableAction = "ReadVariableAction";
		public const string Realization = "Realization";
		public const string Reception = "Reception";
		public const string ReclassifyObjectAction = "ReclassifyObjectAction";
		public const string RedefinableElement = "RedefinableElement";
		public const string RedefinableTemplateSignature = "RedefinableTemplateSignature";
		public const string ReduceAction = "ReduceAction";
		public const string Region = "Region";
		public const string Relationship = "Relationship";
		public const string RemoveStructuralFeatureValueAction = "RemoveStructuralFeatureValueAction";
		public const string RemoveVariableValueAction = "RemoveVariableValueAction";
		public const string ReplyAction = "ReplyAction";
		public const string SendObjectAction = "SendObjectAction";
		public const string SendSignalAction = "SendSignalAction";
		public const string SequenceNode = "SequenceNode";
		public const string Signal = "Signal";
		public const string SignalEvent = "SignalEvent";
		public const string Slot = "Slot";
		public const string StartClassifierBehaviorAction = "StartClassifierBehaviorAction";
		public const string StartObjectBehaviorAction = "StartObjectBehaviorAction";
		/// <summary>
		/// State, FinalState, Pseudostate, Region, Transition and Vertex form UML2 state machines;
		/// State, Pseudostate and ConnectionPointReference are Vertex kinds.
		/// </summary>
		public const string State = "State";
		public const string StateInvariant = "StateInvariant";
		public const string StateMachine = "StateMachine";
		public const string Stereotype = "Stereotype";
		public const string StringExpression = "StringExpression";
		public const string StructuralFeature = "StructuralFeature";
		public const string StructuralFeatureAction = "StructuralFeatureAction";
		public const string StructuredActivityNode = "StructuredActivityNode";
		public const string StructuredClassifier = "StructuredClassifier";
		public const string Substitution = "Substitution";
		public const string TemplateableElement = "TemplateableElement";
		public const string TemplateBinding = "TemplateBinding";
		public const string TemplateParameter = "TemplateParameter";
		public const string TemplateParameterSubstitution = "TemplateParameterSubstitution";
		public const string TemplateSignature = "TemplateSignature";
		public const string TestIdentityAction = "TestIdentityAction";
		/// <summary>
		/// TimeConstraint, TimeInterval, TimeExpression and TimeObservation parallel
		/// DurationConstraint, DurationInterval, Duration and DurationObservation above.
		/// </summary>
		public const string TimeConstraint = "TimeConstraint";
		public const string TimeEvent = "TimeEvent";
		public const string TimeExpression = "TimeExpression";
		public const string TimeInterval = "TimeInterval";
		public const string TimeObservation = "TimeObservation";
		public const string Transition = "Transition";
		public const string Trigger = "Trigger";
		/// <summary>
		/// Holds "Type" with a capital T, whereas CustomizationPropertyConst.Type holds "type", so
		/// an ordinal comparison treats the two as different.
		/// </summary>
		public const string Type = "Type";
		public const string TypedElement = "TypedElement";
		public const string UnmarshallAction = "UnmarshallAction";
		public const string Usage = "Usage";
		public const string UseCase = "UseCase";
		public const string ValuePin = "ValuePin";
		public const string ValueSpecification = "ValueSpecification";
		public const string ValueSpecificationAction = "ValueSpecificationAction";
		public const string Variable = "Variable";
		public const string VariableAction = "VariableAction";
		public const string Vertex = "Vertex";
		public const string WriteLinkAction = "WriteLinkAction";
		public const string WriteStructuralFeatureAction = "WriteStructuralFeatureAction";
		public const string WriteVariableAction = "WriteVariableAction";
		/// <summary>
		/// Alphabetical order stops here: TaggedValue and its five typed kinds, one for each value
		/// type, follow without sorting.
		/// </summary>
		public const string TaggedValue = "TaggedValue";
		public const string ElementTaggedValue = "ElementTaggedValue";
		public const string StringTaggedValue = "StringTaggedValue";
		public const string IntegerTaggedValue = "IntegerTaggedValue";
		public const string BooleanTaggedValue = "BooleanTaggedValue";
		public const string RealTaggedValue = "RealTaggedValue";
		/// <summary>
		/// Unlike the other entries, apart from DirectComposition and DirectAggregation, this value
		/// contains a space. As a result, nameof(DirectAssociation) gives "DirectAssociation",
		/// which does not equal this value.
		/// </summary>
		public const string DirectAssociation = "Direct Association";
		/// <summary>
		/// Composition and Aggregation hold values without a space; only their Direct forms contain
		/// one.
		/// </summary>
		public const string Composition = "Composition";
		public const string DirectComposition = "Direct Composition";
		public const string Aggregation = "Aggregation";
		public const string DirectAggregation = "Direct Aggregation";
		/// <summary>
		/// Customization, MetaProperty, DerivedPropertySpecification, PropertyGroup and LegendItem
		/// are appended after the relationship variants, without sorting.
		/// </summary>
		public const string Customization = "Customization";
		public const string MetaProperty = "MetaProperty";
		public const string DerivedPropertySpecification = "DerivedPropertySpecification";
		public const string PropertyGroup = "PropertyGroup";
		public const string LegendItem = "LegendItem";
	}
}
