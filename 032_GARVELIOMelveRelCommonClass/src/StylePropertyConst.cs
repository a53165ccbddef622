/*
 * Defines public string constants that give callers one shared spelling for each key; in nearly
 * every entry the value is the identifier itself. The keys run from diagram-wide and shape-wide
 * settings, through families for the Attributes, Ports, Operations, Receptions and Behaviors
 * compartments, to a few name and display settings. Because the members are const, each value is
 * copied into calling code when that code is compiled. Changing a string therefore takes effect
 * elsewhere only after dependents are rebuilt, and text already holding the old string will no
 * longer compare equal.
 */
namespace GARVELIO.MelveRel.CommonClass;

/// <summary>
/// The class holds no instance state or methods, so it serves only as a name scope for the
/// constants, and creating an instance of it gains nothing.
/// </summary>
public class StylePropertyConst
{
    /// <summary>
    /// Under default C# string equality these keys are exact and case-sensitive, so
    /// ShowDiagramInfo, ShowDiagramName and ShowDiagramType share a prefix but never match one
    /// another.
    /// </summary>
    public const string ShowDiagramInfo = "ShowDiagramInfo";

    public const string ShowOwner = "ShowOwner";

    public const string ShowGrid = "ShowGrid";

    public const string BackgroundColor = "BackgroundColor";

    public const string SnapShapesToGrid = "SnapShapesToGrid";

    public const string GridSize = "GridSize";

    public const string EnableLineJumpTo = "EnableLineJumpTo";

    public const string ShowDiagramFrame = "ShowDiagramFrame";

    public const string ShowAbbreviatedType = "ShowAbbreviatedType";

    public const string ShowDiagramName = "ShowDiagramName";

    public const string ShowDiagramType = "ShowDiagramType";

    public const string ShowContextName = "ShowContextName";

    public const string ShowContextType = "ShowContextType";

    public const string ShowContextKind = "ShowContextKind";

    /// <summary>
    /// UseRoundedCorners and RoundedCorners, defined further down, are two distinct strings, so a
    /// lookup by one will not find a value stored under the other.
    /// </summary>
    public const string UseRoundedCorners = "UseRoundedCorners";

    public const string ShowConstraint = "ShowConstraint";

    /// <summary>
    /// UseFillColor, FillColor, FillColor1 and FillColor2 are four separate keys, and nothing here
    /// ties the numbered ones to the plain FillColor.
    /// </summary>
    public const string UseFillColor = "UseFillColor";

    public const string ConstraintTextMode = "ConstraintTextMode";

    public const string TextFont = "TextFont";

    public const string PathStyle = "PathStyle";

    public const string WrapWords = "WrapWords";

    public const string ShowName = "ShowName";

    public const string ShowTaggedValues = "ShowTaggedValues";

    public const string ShowDirectionArrow = "ShowDirectionArrow";

    public const string TextColor = "TextColor";

    public const string RoundedCorners = "RoundedCorners";

    public const string ShowConveyedInformationA = "ShowConveyedInformationA";

    public const string ShowConveyedInformationB = "ShowConveyedInformationB";

    public const string ShowNameOfInformationFlow = "ShowNameOfInformationFlow";

    public const string ShowStereotypes = "ShowStereotypes";

    public const string FillColor = "FillColor";

    public const string PenColor = "PenColor";

    public const string LabelOrientation = "LabelOrientation";

    public const string LineWidth = "LineWidth";

    public const string StereotypeFont = "StereotypeFont";

    public const string SuppressStructure = "SuppressStructure";

    public const string ShowMultiplicity = "ShowMultiplicity";

    /// <summary>
    /// AutoResizing and the later Autosize differ in spelling and case, so they are separate keys.
    /// </summary>
    public const string AutoResizing = "AutoResizing";

    public const string ShowInherited = "ShowInherited";

    public const string ShowMember = "ShowMember";

    public const string StereotypeColor = "StereotypeColor";

    public const string HeaderInBold = "HeaderInBold";

    public const string UseFixedConnectionPoints = "UseFixedConnectionPoints";

    public const string Autosize = "Autosize";

    public const string FillColor1 = "FillColor1";

    public const string FillColor2 = "FillColor2";

    public const string ShowType = "ShowType";

    /// <summary>
    /// Each compartment family below joins a family word with a fixed set of aspects. The
    /// Attributes family defines fifteen keys: Properties, Stereotypes, Visibility, Font, default
    /// value, compartment name, inherited sign, Type, Constraints, TaggedValues, association ends,
    /// ConstraintTextMode, Color, SortMode and Suppress.
    /// </summary>
    public const string ShowAttributesProperties = "ShowAttributesProperties";

    public const string ShowAttributesStereotypes = "ShowAttributesStereotypes";

    public const string ShowAttributesVisibility = "ShowAttributesVisibility";

    public const string AttributesFont = "AttributesFont";

    public const string ShowDefaultAttributesValue = "ShowDefaultAttributesValue";

    public const string ShowAttributesCompartmentName = "ShowAttributesCompartmentName";

    public const string ShowAttributesInheritesSign = "ShowAttributesInheritesSign";

    public const string ShowAttributesType = "ShowAttributesType";

    public const string ShowAttributesConstraints = "ShowAttributesConstraints";

    public const string ShowAttributesTaggedValues = "ShowAttributesTaggedValues";

    public const string ShowAssociationEndsAsAttributes = "ShowAssociationEndsAsAttributes";

    public const string AttributesConstraintTextMode = "AttributesConstraintTextMode";

    public const string AttributesColor = "AttributesColor";

    public const string AttributesSortMode = "AttributesSortMode";

    public const string SuppressAttributes = "SuppressAttributes";

    /// <summary>
    /// The Ports family has a counterpart for each of the fifteen Attributes keys, with Ports in
    /// place of Attributes. For example, ShowAttributesType pairs with ShowPortsType, and
    /// ShowAssociationEndsAsAttributes pairs with ShowAssociationEndsAsPorts.
    /// </summary>
    public const string SuppressPorts = "SuppressPorts";

    public const string ShowPortsVisibility = "ShowPortsVisibility";

    public const string ShowAssociationEndsAsPorts = "ShowAssociationEndsAsPorts";

    public const string PortsFont = "PortsFont";

    public const string PortsSortMode = "PortsSortMode";

    public const string PortsConstraintTextMode = "PortsConstraintTextMode";

    public const string ShowPortsInheritesSign = "ShowPortsInheritesSign";

    public const string ShowPortsConstraints = "ShowPortsConstraints";

    public const string ShowDefaultPortsValue = "ShowDefaultPortsValue";

    public const string ShowPortsTaggedValues = "ShowPortsTaggedValues";

    public const string ShowPortsProperties = "ShowPortsProperties";

    public const string ShowPortsCompartmentName = "ShowPortsCompartmentName";

    public const string ShowPortsType = "ShowPortsType";

    public const string ShowPortsStereotypes = "ShowPortsStereotypes";

    public const string PortsColor = "PortsColor";

    /// <summary>
    /// Operations, Receptions and Behaviors each carry Signature and ParametersDirectionKnd keys
    /// that the Attributes and Ports families lack, while none of the three has a Type,
    /// default-value or association-ends key.
    /// </summary>
    public const string ShowOperationsParametersDirectionKnd =
        "ShowOperationsParametersDirectionKnd";

    public const string ShowOperationsStereotypes = "ShowOperationsStereotypes";

    /// <summary>
    /// The value is singular, while SuppressAttributes, SuppressPorts, SuppressReceptions and
    /// SuppressBehaviors use plural family words, so joining "Suppress" with a plural family name
    /// does not produce this key; refer to the constant.
    /// </summary>
    public const string SuppressOperation = "SuppressOperation";

    public const string ShowOperationsTaggedValues = "ShowOperationsTaggedValues";

    public const string ShowOperationsCompartmentName = "ShowOperationsCompartmentName";

    public const string ShowOperationsInheritesSign = "ShowOperationsInheritesSign";

    public const string OperationsConstraintTextMode = "OperationsConstraintTextMode";

    public const string OperationsColor = "OperationsColor";

    public const string ShowOperationsSignature = "ShowOperationsSignature";

    public const string ShowOperationsVisibility = "ShowOperationsVisibility";

    public const string ShowOperationsProperties = "ShowOperationsProperties";

    public const string OperationsSortMode = "OperationsSortMode";

    public const string ShowOperationsConstraints = "ShowOperationsConstraints";

    public const string OperationsFont = "OperationsFont";

    public const string ReceptionsSortMode = "ReceptionsSortMode";

    public const string ReceptionsFont = "ReceptionsFont";

    public const string ShowReceptionsParametersDirectionKnd =
        "ShowReceptionsParametersDirectionKnd";

    public const string ShowReceptionsConstraints = "ShowReceptionsConstraints";

    public const string ShowReceptionsInheritesSign = "ShowReceptionsInheritesSign";

    public const string ReceptionsColor = "ReceptionsColor";

    public const string ShowReceptionsSignature = "ShowOperationsSignature";

    public const string ShowReceptionsVisibility = "ShowReceptionsVisibility";

    public const string ReceptionsConstraintTextMode = "ReceptionsConstraintTextMode";

    public const string ShowReceptionsCompartmentName = "ShowReceptionsCompartmentName";

    public const string ShowReceptionsProperties = "ShowReceptionsProperties";

    public const string ShowReceptionsTaggedValues = "ShowReceptionsTaggedValues";

    public const string SuppressReceptions = "SuppressReceptions";

    public const string ShowReceptionsStereotypes = "ShowReceptionsStereotypes";

    /// <summary>
    /// The Behaviors family defines eleven keys and has no Visibility, compartment-name or SortMode
    /// entry, so code that walks every family by one list of aspects finds no constant for those
    /// three here.
    /// </summary>
    public const string ShowBehaviorsStereotypes = "ShowBehaviorsStereotypes";

    public const string ShowBehaviorsSignature = "ShowBehaviorsSignature";

    public const string BehaviorsConstraintTextMode = "BehaviorsConstraintTextMode";

    public const string ShowBehaviorsConstraints = "ShowBehaviorsConstraints";

    public const string ShowBehaviorsProperties = "ShowBehaviorsProperties";

    public const string BehaviorsColor = "BehaviorsColor";

    public const string ShowBehaviorsInheritesSign = "ShowBehaviorsInheritesSign";

    public const string BehaviorsFont = "BehaviorsFont";

    public const string ShowBehaviorsParametersDirectionKnd = "ShowBehaviorsParametersDirectionKnd";

    public const string SuppressBehaviors = "SuppressBehaviors";

    public const string ShowBehaviorsTaggedValues = "ShowBehaviorsTaggedValues";

    /// <summary>
    /// These last keys belong to no compartment family and carry no family word.
    /// </summary>
    public const string NameDisplayMode = "NameDisplayMode";

    public const string OpaqueBehaviorDisplayMode = "OpaqueBehaviorDisplayMode";

    public const string NamePosition = "NamePosition";

    public const string ShowMetaclasses = "ShowMetaclasses";
}
