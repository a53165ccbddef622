/*
 * Collects SysML and related stereotype names as compile-time string constants, used to match or
 * tag model elements by name. Ordinary string equality is case-sensitive, and several values
 * differ from their identifiers in case or punctuation, so callers must use the constant rather
 * than retyping the name. Const values are copied into each referencing assembly at compile time,
 * so editing a value takes effect only after every caller is recompiled.
 */
namespace GARVELIO.MelveRel.CommonClass
{
	public class SysMLStereotypeConst
	{

		public const string AbstractRequirement = "AbstractRequirement";

		public const string Allocate = "Allocate";

		public const string AllocateActivityPartition = "AllocateActivityPartition";

		public const string BoundReference = "BoundReference";

		public const string Block = "Block";

		public const string BindingConnector = "BindingConnector";

		public const string ConstraintBlock = "ConstraintBlock";

		public const string Continuous = "Continuous";

		public const string Copy = "Copy";

		public const string Constraint = "Constraint";

		public const string ControlOperator = "ControlOperator";

		public const string ConstraintProperty = "ConstraintProperty";

		public const string ConstraintParameter = "ConstraintParameter";

		public const string ConnectorProperty = "ConnectorProperty";

		public const string ClassifierBehaviorProperty = "ClassifierBehaviorProperty";

		public const string Conform = "Conform";

		public const string Derive = "Derive";

		public const string Discrete = "Discrete";

		public const string DistributedProperty = "DistributedProperty";

		public const string DirectedFeature = "DirectedFeature";

		public const string DeriveReqt = "DeriveReqt";

		public const string Domain = "Domain";

		public const string ElementGroup = "ElementGroup";

		public const string External = "External";

		public const string FlowProperty = "FlowProperty";

		public const string FlowPort = "FlowPort";

		public const string FullPort = "FullPort";

		/// <summary>
		/// The value is lower-case fmu while the identifier is upper-case, so ordinal comparisons
		/// have to use the lower-case form.
		/// </summary>
		public const string FMU = "fmu";

		public const string FlowSpecification = "FlowSpecification";

		public const string HierarchyElement = "HierarchyElement";

		public const string ItemFlow = "ItemFlow";

		public const string InterfaceBlock = "InterfaceBlock";

		public const string InvocationOnNestedPortAction = "InvocationOnNestedPortAction";

		/// <summary>
		/// The value is InterfaceBlock with a leading tilde, so it is a distinct string from
		/// InterfaceBlock and needs its own match.
		/// </summary>
		public const string ConjugatedInterfaceBlock = "~InterfaceBlock";

		/// <summary>
		/// This has the same value as MelveRelStereotypeConst.Modelica, so either constant matches
		/// the same stereotype.
		/// </summary>
		public const string Modelica = "Modelica";

		/// <summary>
		/// ModelicaBlock, ModelicaParameter and ModelicaPort share the Modelica prefix but are
		/// separate values, so prefix matching on Modelica would also catch all three.
		/// </summary>
		public const string ModelicaBlock = "ModelicaBlock";

		public const string ModelicaParameter = "ModelicaParameter";

		public const string ModelicaPort = "ModelicaPort";

		public const string MetricSuite = "MetricSuite";

		public const string NoBuffer = "NoBuffer";

		/// <summary>
		/// Starts with a lower-case letter, as Streaming below does; both differ from the casing of
		/// their identifiers.
		/// </summary>
		public const string NonStreaming = "nonStreaming";

		public const string Normal = "Normal";

		public const string Overwrite = "Overwrite";

		public const string Optional = "Optional";

		public const string ORMRequirementDocument = "ORMRequirementDocument";

		public const string ORMRequirement = "ORMRequirement";

		public const string ObjectProperties = "ObjectProperties";

		/// <summary>
		/// The value starts with a lower-case letter, unlike most constants here.
		/// </summary>
		public const string ObjectiveFunction = "objectiveFunction";

		public const string PropertySpecificType = "PropertySpecificType";

		public const string Probability = "Probability";

		public const string PartProperty = "PartProperty";

		public const string ProxyPort = "ProxyPort";

		public const string PhSVariable = "PhSVariable";

		public const string PhSConstant = "PhSConstant";

		public const string ParticipantProperty = "ParticipantProperty";

		public const string NestedConnectorEnd = "NestedConnectorEnd";

		public const string QuantityKind = "QuantityKind";

		public const string Requirement = "Requirement";

		/// <summary>
		/// The requirement kinds from here through UsabilityRequirement all start with a lower-case
		/// letter, while the base Requirement does not, so case-sensitive lookups must keep that
		/// difference.
		/// </summary>
		public const string BusinessRequirement = "businessRequirement";

		public const string DesignConstraint = "designConstraint";

		public const string ExtendedRequirement = "extendedRequirement";

		public const string FunctionalRequirement = "functionalRequirement";

		public const string InterfaceRequirement = "interfaceRequirement";

		public const string PerformanceRequirement = "performanceRequirement";

		public const string PhysicalRequirement = "physicalRequirement";

		public const string UsabilityRequirement = "usabilityRequirement";

		public const string Refine = "Refine";

		public const string Rate = "Rate";

		public const string ReferenceProperty = "ReferenceProperty";

		/// <summary>
		/// The value uses a dot where the identifier has an underscore, because a dot cannot appear
		/// in a C# identifier.
		/// </summary>
		public const string ReqIf_Identifiable = "ReqIf.Identifiable";

		public const string Satisfy = "Satisfy";

		public const string Streaming = "streaming";

		/// <summary>
		/// SimulinkBlock, SimulinkParameter and SimulinkPort are three separate values; there is no
		/// plain Simulink constant here.
		/// </summary>
		public const string SimulinkBlock = "SimulinkBlock";

		public const string SimulinkParameter = "SimulinkParameter";

		public const string SimulinkPort = "SimulinkPort";

		public const string Specification = "Specification";

		public const string SharedProperty = "SharedProperty";

		public const string Subsystem = "Subsystem";

		public const string System = "System";

		/// <summary>
		/// The value contains a space and a lower-case second word, so it differs from the
		/// identifier SystemContext.
		/// </summary>
		public const string SystemContext = "System context";

		public const string Trace = "Trace";

		public const string TestCase = "TestCase";

		public const string TriggerOnNestedPort = "TriggerOnNestedPort ";

		public const string Unit = "Unit";

		public const string Uniform = "Uniform";

		public const string Verify = "Verify";

		public const string ValueProperty = "ValueProperty";

		public const string ValueType = "ValueType";

		public const string Viewpoint = "Viewpoint";

		/// <summary>
		/// CheckBox through Frame form a run of user-interface control names, each value identical
		/// to its identifier.
		/// </summary>
		public const string CheckBox = "CheckBox";

		public const string RadioButton = "RadioButton";

		public const string ComboBox = "ComboBox";

		public const string Label = "Label";

		public const string TextArea = "TextArea";

		public const string TextField = "TextField";

		public const string ProgressBar = "ProgressBar";

		public const string Slider = "Slider";

		public const string ImageSwitcher = "ImageSwitcher";

		public const string ActiveImage = "ActiveImage";

		public const string Frame = "Frame";

		/// <summary>
		/// MetricInstance through ValidationBasedMetricDefinition name metric and parameter
		/// definitions, each value identical to its identifier.
		/// </summary>
		public const string MetricInstance = "MetricInstance";

		public const string MetricDefinition = "MetricDefinition";

		public const string ParameterDefinition = "ParameterDefinition";

		public const string ValidationBasedMetricDefinition = "ValidationBasedMetricDefinition";

		public const string Term = "Term";
	}

}
