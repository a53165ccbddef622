/*
 * Gathers the string constants and small types the parser uses to read XMI model exports.
 * UMLNodeConst holds node names, most in lowercase, while AttributeConst holds attribute names in
 * mixed case. TypeValueConst holds xmi:type values, and NameSpaceConst pairs namespace URIs with
 * short prefix names. RefProperty pairs an object with a field name and a raw string. XmiDataView
 * bundles what a parse yields: project type, model, stereotype nodes, diagrams, referenced
 * projects and a map of profile nodes by id. Both enums give some members alias names that share a
 * value, so a switch cannot have separate cases for an alias and its target.
 */
#region Using;

using System.Security.Cryptography;
using System.Xml;

using GARVELIO.MelveRel.UMLParser.MDElement;
using GARVELIO.MelveRel.UMLSyntax.Packages;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using System.Dynamic;

#endregion Using;


namespace GARVELIO.MelveRel.UMLParser
{
	/// <summary>
	/// Stores the three constructor arguments as given, with no null check on any of them.
	/// </summary>
	public class RefProperty
	{
		public RefProperty(object obj, string fieldName, string value)
		{
			ObjectModel = obj;
			Value = value;
			FieldName = fieldName;
		}
		public object ObjectModel { get; set; }
		public string Value { get; set; }
		/// <summary>
		/// Names a member of ObjectModel as a plain string. Nothing here checks that such a member
		/// exists.
		/// </summary>
		public string FieldName { get; set; }
	}

	/// <summary>
	/// Most values here are all lowercase, even for names written in mixed case in XMI, such as
	/// packagedelement. Several keep mixed case, such as xmi:XMI, base_Property, upperValue and
	/// isQuery. An ordinal comparison against a lowercased node name would match only the lowercase
	/// entries. Changing the case of any value changes which input it matches.
	/// </summary>
	public class UMLNodeConst
	{
		public const string xmi_XMI = "xmi:XMI";
		public const string xmlns_xmi = "xmlns:xmi";
		public const string xmlns_xsi = "xmlns:xsi";
		public const string xmlns_uml = "xmlns:uml";
		public const string xmlns_mofext = "xmlns:mofext";
		public const string xmlns_SysML = "xmlns:sysml";
		public const string xmlns_StandardProfile = "xmlns:standardprofile";

		public const string uml_Profile = "uml:profile";
		/// <summary>
		/// Lowercase, so an exact-case comparison against a mixed-case node name needs that name
		/// lowercased first.
		/// </summary>
		public const string packagedElement = "packagedelement";
		public const string xmi_id = "xmi:id";
		public const string xmi_type = "xmi:type";
		public const string base_Property = "base_Property";
		public const string name = "name";
		public const string URI = "URI";
		public const string ownedAttribute = "ownedattribute";
		public const string ownedComment = "ownedcomment";
		public const string body = "body";
		public const string xmi_idref = "xmi:idref";
		public const string association = "association";
		public const string value = "value";
		public const string href = "href";
		public const string language = "language";
		public const string isSubstitutable = "isSubstitutable";
		public const string type = "type";
		public const string visibility = "visibility";
		public const string aggregation = "aggregation";
		/// <summary>
		/// upperValue and lowerValue keep mixed case while nearby names such as ownedrule are
		/// lowercase. One lowercased input can therefore match the lowercase entries but not these
		/// two.
		/// </summary>
		public const string upperValue = "upperValue";
		public const string ownedRule = "ownedrule";
		public const string specification = "specification";
		public const string generalization = "generalization";
		/// <summary>
		/// Lowercase, unlike AttributeConst.base_DataType, which keeps mixed case. The two are
		/// different strings under ordinal comparison.
		/// </summary>
		public const string base_DataType = "base_datatype";
		public const string lowerValue = "lowerValue";
		public const string metamodelReference = "metamodelreference";
		public const string isQuery = "isQuery";
		public const string isStatic = "isStatic";
		public const string isDerived = "isDerived";
		public const string isOrdered = "isOrdered";
		public const string isReadOnly = "isReadOnly";
		public const string isUnique = "isUnique";
		public const string isAbstract = "isAbstract";
		public const string general = "general";
		public const string packageImport = "packageimport";
		public const string ownedEnd = "ownedend";
		public const string memberEnd = "memberend";
		public const string navigableOwnedEnd = "navigableownedend";
		public const string redefinedProperty = "redefinedproperty";
		public const string ownedOperation = "ownedoperation";
		public const string ownedLiteral = "ownedliteral";
		public const string importedPackage = "importedpackage";
		public const string bodyCondition = "bodycondition";
		public const string ownedParameter = "ownedparameter";
		public const string defaultValue = "defaultvalue";
		public const string instance = "instance";
		public const string profileApplication = "profileapplication";
		public const string appliedProfile = "appliedprofile";
		public const string subsettedProperty = "subsettedproperty";

		/// <summary>
		/// Values with a colon carry the prefix as part of the string. A match depends on the
		/// prefix written in the file as well as the local name.
		/// </summary>
		public const string StandardProfile_ModelLibrary = "standardprofile:modellibrary";
		public const string base_Package = "base_package";

		/// <summary>
		/// base_Class here is lowercase, while AttributeConst.base_Class keeps mixed case. Pick the
		/// class that matches how the compared name is cased.
		/// </summary>
		public const string SysML_Block = "sysml:block";
		public const string base_Class = "base_class";

		public const string base_Port = "base_port";

		public const string SysML_ValueType = "sysml:valuetype";
		public const string mofext_Tag = "mofext:tag";
		public const string documentation = "documentation";
		public const string shortDescription = "shortdescription";
		public const string annotatedElement = "annotatedelement";
		public const string constrainedElement = "constrainedelement";
		public const string redefinedOperation = "redefinedoperation";
		public const string precondition = "precondition";
		public const string postcondition = "postcondition";
		public const string classifier = "classifier";
		public const string slot = "slot";
		public const string definingFeature = "definingfeature";
		public const string quantityKind = "quantitykind";
		public const string unit = "unit";
		public const string direction = "direction";
		public const string effect = "effect";
		public const string element = "element";
		public const string uml_model = "uml:model";
		public const string uml_Package = "uml:package";
		public const string ownedConnector = "ownedconnector";
		public const string end = "end";

		/// <summary>
		/// Lowercase form, in line with the other node names around it.
		/// </summary>
		public const string eAnnotations = "eannotations";
		public const string references = "references";

		public const string sysml_InterfaceBlock = "sysml:interfaceblock";

		public const string sysml_FlowProperty = "sysml:flowproperty";

		public const string SysPhS_PhSVariable = "sysphs:phsvariable";

		/// <summary>
		/// The Modelica and Simulink names come in pairs for ports, blocks and parameters.
		/// MultidimensionalElement has no such partner.
		/// </summary>
		public const string SysPhSPlatformProfile_ModelicaPort = "sysphsplatformprofile:modelicaport";
		public const string SysPhSPlatformProfile_SimulinkPort = "sysphsplatformprofile:simulinkport";

		public const string SysPhSPlatformProfile_ModelicaBlock = "sysphsplatformprofile:modelicablock";
		public const string SysPhSPlatformProfile_SimulinkBlock = "sysphsplatformprofile:simulinkblock";

		public const string SysPhSPlatformProfile_MultidimensionalElement = "sysphsplatformprofile:multidimensionalelement";

		public const string SysPhSPlatformProfile_ModelicaParameter = "sysphsplatformprofile:modelicaparameter";
		public const string SysPhSPlatformProfile_SimulinkParameter = "sysphsplatformprofile:simulinkparameter";

		/// <summary>
		/// Lowercase like most node names. The same word does not appear in AttributeConst.
		/// </summary>
		public const string extensionLocation = "extensionlocation";
	}

	/// <summary>
	/// Attribute names kept in mixed case. Many duplicate a UMLNodeConst name in a different case,
	/// for example memberEnd here against memberend there. Choose this class when comparing
	/// attribute names as written.
	/// </summary>
	public class AttributeConst
	{
		//EAnnotation
		public const string isContinuous = "isContinuous"; //value block shape
		public const string isConserved = "isConserved"; //valueType
		public const string changeCycle = "changeCycle"; //valueType

		//multiplicityElement
		public const string base_MultiplicityElement = "base_MultiplicityElement"; //occurence
		public const string base_DataType = "base_DataType"; //DataType
		public const string base_Class = "base_Class"; //Block & Value Block
		public const string base_Signal = "base_Signal"; //Signal
		public const string base_Property = "base_Property"; //Part, Value, ...
		public const string base_ConnectorEnd = "base_ConnectorEnd"; //Link에서 사용
		public const string base_InformationFlow = "base_InformationFlow"; //Dependency에서 사용
		public const string base_Port = "base_Port"; //Proxy Port 등
		/// <summary>
		/// Has no counterpart in UMLNodeConst.
		/// </summary>
		public const string base_Abstraction = "base_Abstraction";

		public const string name = "name";
		public const string URI = "URI";

		/// <summary>
		/// Same string as UMLNodeConst.xmi_id. Either constant yields the identical value.
		/// </summary>
		public const string xmi_id = "xmi:id"; //pk id
		public const string xmi_type = "xmi:type";
		//anchor도 this entityID가 있다. xsi:type = "uml:Comment" xmi:id = "-23f86d32:184c394d997:-8000:00000000000008C5" 이런식으로..

		//tag
		public const string xsi_type = "xsi:type";
		/// <summary>
		/// referentPath, referentType and originalID sit under the tag group next to xsi_type. They
		/// are separate constants with no link between them.
		/// </summary>
		public const string referentPath = "referentPath";
		public const string referentType = "referentType";
		public const string originalID = "originalID";

		/// <summary>
		/// Keeps the mixed-case Namespace spelling with the xmi prefix.
		/// </summary>
		public const string xmi_Namespace = "xmi:Namespace";

		public const string isAbstract = "isAbstract";

		public const string type = "type";

		public const string isDerived = "isDerived";

		public const string isOrdered = "isOrdered";

		public const string isReadOnly = "isReadOnly";

		public const string isUnique = "isUnique";

		public const string visibility = "visibility";
		public const string aggregation = "aggregation";
		public const string association = "association";

		public const string value = "value";
		public const string body = "body";
		public const string xmi_idref = "xmi:idref";
		public const string href = "href";
		public const string language = "language";

		public const string isSubstitutable = "isSubstitutable";

		public const string general = "general";

		public const string isQuery = "isQuery";
		public const string isStatic = "isStatic";

		public const string direction = "direction";
		public const string effect = "effect";

		public const string isEncapsulated = "isEncapsulated";

		public const string unit = "unit";

		public const string element = "element";

		/// <summary>
		/// Mixed case, unlike UMLNodeConst.memberEnd, which holds the lowercase memberend.
		/// </summary>
		public const string memberEnd = "memberEnd";
		public const string partWithPort = "partWithPort";
		//In UMLTool metaclass uml:package & uml:class: partWithPort = Instace class -> uml:Class;
		public const string role = "role";

		public const string conveyed = "conveyed";

		//Flow
		public const string informationSource = "informationSource";
		public const string informationTarget = "informationTarget";
		public const string realizingConnector = "realizingConnector";
		/// <summary>
		/// Starts with a capital letter, unlike every other attribute name in this class.
		/// </summary>
		public const string Source = "Source";

		/// <summary>
		/// An instance field rather than const or static, so reading it needs an AttributeConst
		/// instance, and each instance allocates its own array. It lists twelve attribute names
		/// whose entries can be replaced in place.
		/// </summary>
		public string[] Attributes_XmiValue = new string[]{"type", "lineStyle", "nameVisible", "visible", "compartment",
															"isCreated", "resizedByUser", "rotated", "edge", "value", "choice", "index"};

		/// <summary>
		/// Eleven attribute names, each ending in ID. Like the array above, it is per instance and
		/// mutable.
		/// </summary>
		public string[] Attributes_Idref = new string[]{"firstShapeID", "secondShapeID", "linkNameID", "linkConstraintID", "associationFirstEndID",
													"associationSecondEndID", "linkStereotypeID", "extensionPointID", "connectorEndAID", "connectorEndBID", "nameID" };
	}

	/// <summary>
	/// xmi:type values in mixed case, such as uml:Package. UMLNodeConst.uml_Package holds lowercase
	/// uml:package instead, and the two are different strings.
	/// </summary>
	public class TypeValueConst
	{
		public const string uml_Package = "uml:Package";
		public const string uml_Class = "uml:Class";
		public const string uml_TimeEvent = "uml:TimeEvent";
		public const string uml_TimeExpression = "uml:TimeExpression";
		public const string uml_LiteralString = "uml:LiteralString";
		public const string uml_LiteralBoolean = "uml:LiteralBoolean";
		public const string uml_LiteralInteger = "uml:LiteralInteger";
		public const string uml_LiteralReal = "uml:LiteralReal";
		public const string uml_LiteralNull = "uml:LiteralNull";
		/// <summary>
		/// The constant name leaves out Literal, but its value is the full LiteralUnlimitedNatural
		/// type.
		/// </summary>
		public const string uml_UnlimitedNatural = "uml:LiteralUnlimitedNatural";

		public const string uml_Extend = "uml:Extend"; //is this element for useCase?
		public const string uml_Include = "uml:Include"; //is this element for UseCase?
		public const string uml_ExtensionPoint = "uml:ExtensionPoint"; //is this element for UseCase?

		/// <summary>
		/// Holds uml:Association in mixed case; UMLNodeConst.association is the bare lowercase
		/// word.
		/// </summary>
		public const string uml_Association = "uml:Association";
		public const string uml_DataType = "uml:DataType";
		public const string uml_Collaboration = "uml:Collaboration";
		public const string uml_Property = "uml:Property";
		public const string uml_Parameter = "uml:Parameter";
		public const string uml_Operation = "uml:Operation";
	}

	/// <summary>
	/// Namespace URIs first, then short prefix names. Constants starting with rh form one group and
	/// the rest another. Some URIs share a value: additionalURI and
	/// MD_Customization_for_Requirements__additional_stereotypesURI are equal, as are xsiURI and
	/// rhxsiURI. A lookup by URI cannot tell those apart, and a switch on these values cannot list
	/// both members of a pair as separate cases.
	/// </summary>
	public class NameSpaceConst
	{
		public const string xmiURI = "http://www.omg.org/spec/XMI/20131001"; //2.x ~ Cameo, MagicDraw
        public const string rhxmiURI = "http://schema.omg.org/spec/XMI/2.1"; //1.x ~ Rhapsody
        public const string rhxsiURI = "http://www.w3.org/2001/XMLSchema-instance";
        public const string rhBlocksURI = "http://stm.RHPSysML/schemas/Blocks/_KQklIu6hEeeafbdHjG-0qQ/0";
        public const string rhPredefinedTypes_profileURI = "http://RhapsodyStandardModel.PredefinedTypes/schemas/PredefinedTypes_profile/_KQqrwO6hEeeafbdHjG-0qQ/0";
        public const string rhRHPURI = "http://RhapsodyStandardModel.RhpProperties/schemas/RHP/_KQklIO6hEeeafbdHjG-0qQ/0";
        public const string rhRhapsodyProfileURI = "http://RhapsodyStandardModel/schemas/RhapsodyProfile/_KQj-EO6hEeeafbdHjG-0qQ/0";
        public const string rhStandardURI = "http://www.omg.org/spec/UML/20090901/StandardProfileL2.xmi";
        public const string rhecoreURI = "http://www.eclipse.org/emf/2002/Ecore";
        public const string rhsysmlURI = "http://www.omg.org/spec/SysML/20120401/SysML";
        public const string rhumlURI = "http://www.omg.org/spec/UML/20090901";
        /// <summary>
        /// One string of space-separated pairs, each a namespace URI followed by its location, in
        /// the form of an xsi:schemaLocation value. The pieces are joined with + only for layout
        /// and form a single constant.
        /// </summary>
        public const string rhschemaLocationURI = "http://stm.RHPSysML/schemas/Blocks/_KQklIu6hEeeafbdHjG-0qQ/0 #_Kj37z-6hEeeafbdHjG-0qQ " +
                                                    "http://RhapsodyStandardModel.PredefinedTypes/schemas/PredefinedTypes_profile/_KQqrwO6hEeeafbdHjG-0qQ/0 #_KkK3Fe6hEeeafbdHjG-0qQ " +
                                                    "http://RhapsodyStandardModel.RhpProperties/schemas/RHP/_KQklIO6hEeeafbdHjG-0qQ/0 #_KkK24O6hEeeafbdHjG-0qQ " +
                                                    "http://RhapsodyStandardModel/schemas/RhapsodyProfile/_KQj-EO6hEeeafbdHjG-0qQ/0 #_KkJoc-6hEeeafbdHjG-0qQ " +
                                                    "http://www.omg.org/spec/UML/20090901/StandardProfileL2.xmi http://www.omg.org/spec/UML/20090901/StandardProfileL2.xmi#_yzU58YinEdqtvbnfB2L_5w " +
                                                    "http://www.omg.org/spec/SysML/20120401/SysML http://www.omg.org/spec/SysML/20120401/SysML.xmi#_68xpIWbXEeKKCp6QknzCFw " +
                                                    "http://www.omg.org/spec/UML/20090901 http://www.eclipse.org/uml2/2.0.0/UML";
		public const string umlURI = "http://www.omg.org/spec/UML/20131001";
		public const string additionalURI = "http://www.magicdraw.com/spec/Customization/180/SysML";
		public const string sysmlURI = "http://www.omg.org/spec/SysML/20181001/SysML";
		public const string diagramURI = "http://www.nomagic.com/ns/magicdraw/core/diagram/1.0";
		public const string binaryURI = "http://www.nomagic.com/ns/cameo/client/binary/1.0";
		public const string xsiURI = "http://www.w3.org/2001/XMLSchema-instance";
		/// <summary>
		/// Differs from xmiURI, and is a separate constant from the rh XMI URI as well.
		/// </summary>
		public const string xmiURI0 = "http://www.omg.org/XMI";
		public const string magicDrawURI = "http://www.omg.org/spec/UML/20131001/MagicDrawProfile";
		public const string Personnel_PackagesURI = "http://www.magicdraw.com/schemas/Personnel_Packages.xmi";
		public const string Dependency_Matrix_ProfileURI = "http://www.magicdraw.com/schemas/Dependency_Matrix_Profile.xmi";
		public const string DSL_CustomizationURI = "http://www.magicdraw.com/schemas/DSL_Customization.xmi";
		public const string Strategy_PackagesURI = "http://www.magicdraw.com/schemas/Strategy_Packages.xmi";
		public const string UAF_CustomizationURI = "http://www.magicdraw.com/schemas/UAF_Customization.xmi";
		public const string UAFURI = "https://www.omg.org/spec/UAF/20190615/UAF";
		public const string DoDAF_Class_LibraryURI = "http://www.omg.org/spec/UPDM/20121004/DoDAFLibrary";
		public const string Extra_stereotypesURI = "http://www.magicdraw.com/schemas/Extra_stereotypes.xmi";
		public const string Services_PackagesURI = "http://www.magicdraw.com/schemas/Services_Packages.xmi";
		public const string UAF_ProductsURI = "http://www.magicdraw.com/schemas/UAF_Products.xmi";
		public const string StandardProfileURI = "http://www.omg.org/spec/UML/20131001/StandardProfile";
		public const string Projects_PackagesURI = "http://www.magicdraw.com/schemas/Projects_Packages.xmi";
		public const string ProductsURI = "http://www.magicdraw.com/schemas/Products.xmi";
		public const string MD_Customization_for_Requirements__additional_stereotypesURI = "http://www.magicdraw.com/spec/Customization/180/SysML";
		public const string UAF_PackagesURI = "http://www.magicdraw.com/schemas/UAF_Packages.xmi";
		public const string PackagesURI = "http://www.magicdraw.com/schemas/Packages.xmi";
		public const string MeasurementsURi = "http://www.magicdraw.com/schemas/Measurements.xmi";
		public const string Validation_ProfileURI = "http://www.magicdraw.com/schemas/Validation_Profile.xmi";
		public const string Actual_Resources_PackagesURI = "http://www.magicdraw.com/schemas/Actual_Resources_Packages.xmi";
		public const string Security_PackagesURI = "http://www.magicdraw.com/schemas/Security_Packages.xmi";
		public const string Standards_PackagesURI = "http://www.magicdraw.com/schemas/Standards_Packages.xmi";
		public const string Operations_PackagesURI = "http://www.magicdraw.com/schemas/Operations_Packages.xmi";
		public const string Architecture_Management_PackagesURI = "http://www.magicdraw.com/schemas/Architecture_Management_Packages.xmi";
		public const string Resources_PackagesURI = "http://www.magicdraw.com/schemas/Resources_Packages.xmi";

		/// <summary>
		/// Prefixes without the colon. UMLNodeConst values carry the prefix with its colon inside
		/// the string.
		/// </summary>
		public const string xmiNameSpace = "xmi";
		public const string umlNameSpace = "uml";
		/// <summary>
		/// The prefix name differs from the stem of additionalURI, so code cannot derive one from
		/// the other.
		/// </summary>
		public const string additionalNameSpace = "MD_Customization_for_SysML__additional_stereotypes";
		public const string sysmlNameSpace = "sysml";
		public const string xsiNameSpace = "xsi";

		/// <summary>
		/// The names below line up with the URI constants above only by naming. Examples are Blocks
		/// with rhBlocksURI, magicDrawNameSpace with magicDrawURI, and UAF_Packages with
		/// UAF_PackagesURI. Nothing in the code links a name to its URI, so renaming or editing one
		/// side leaves the other unchanged.
		/// </summary>
		public const string Blocks = "Blocks";
        public const string PredefinedTypes_profile = "PredefinedTypes_profile";
        public const string RHP = "RHP";
        public const string RhapsodyProfile = "RhapsodyProfile";
        public const string magicDrawNameSpace = "MagicDraw_Profile";
        public const string Personnel_Packages = "Personnel_Packages";
        public const string Dependency_Matrix_Profile = "Dependency_Matrix_Profile";
        public const string DSL_Customization = "DSL_Customization";
        public const string Strategy_Packages = "Strategy_Packages";
        public const string UAF_Customization = "UAF_Customization";
        public const string UAF = "UAF";
        public const string DoDAF_Class_Library = "DoDAF_Class_Library";
        public const string Extra_stereotypes = "Extra_stereotypes";
        public const string Services_Packages = "Services_Packages";
        public const string UAF_Products = "UAF_Products";
        public const string StandardProfile = "StandardProfile";
        public const string Projects_Packages = "Projects_Packages";
        public const string Products = "Products";
        public const string MD_Customization_for_Requirements__additional_stereotypes = "MD_Customization_for_Requirements__additional_stereotypes";
        public const string UAF_Packages = "UAF_Packages";
        public const string Packages = "Packages";
        public const string Measurements = "Measurements";
        public const string Validation_Profile = "Validation_Profile";
        public const string Actual_Resources_Packages = "Actual_Resources_Packages";
        public const string Security_Packages = "Security_Packages";
        public const string Standards_Packages = "Standards_Packages";
        public const string Operations_Packages = "Operations_Packages";
        public const string Architecture_Management_Packages = "Architecture_Management_Packages";
        public const string Resources_Packages = "Resources_Packages";
	}

	public partial class ParseService
	{
	}
}

namespace GARVELIO.MelveRel.UMLParser
{
	/// <summary>
	/// UML is the zero value and so the default for an unset ProjectType. DeveloperView and
	/// ProjectManagementView reuse the values of UML and SysML. ToString on those values may print
	/// either name, and a switch cannot list an alias and its target as separate cases.
	/// </summary>
	public enum ProjectType
	{
		UML,
		SysML,
		UAF,
        /// <summary>
        /// DoDAF is the last member with a value of its own.
        /// </summary>
        DoDAF,
        // Other names callers use for the views that export with the UML/SysML template.
        DeveloperView = UML,
        ProjectManagementView = SysML
	}

	/// <summary>
	/// The first five members take 0 through 4, and the three aliases after them reuse those
	/// values. Because the aliases refer to their targets by name, inserting a member before
	/// UMLStandard shifts the targets and the aliases together. Any value kept as an integer
	/// outside this enum would then point at a different member.
	/// </summary>
	public enum XMICategory
	{
        MagicDraw, /* Includes Cameo. */
        Qualera,
        Rhapsody,
        SimConductor,
        UMLStandard,
        // Other names callers use: UML is the MagicDraw (nomagic) flavour; Selected is the
        // context-menu export sent to SimConductor; PartialModel is the export of a selection in
        // the standard UML form.
        UML = MagicDraw,
        Selected = SimConductor,
        PartialModel = UMLStandard
    }

	/// <summary>
	/// Mdzip is the zero value, so an unset XMIFileType reads as Mdzip.
	/// </summary>
	public enum XMIFileType
	{
		Mdzip,
		XmiFile
	}

	/// <summary>
	/// The three lists and RefProfileDataDic start empty, so callers can add to them at once.
	/// ModelView stays null, and ProjectType reads as UML until set. RefProfileDataDic is a public
	/// field, not a property. Because it is a Dictionary, Add with an existing id throws, while
	/// indexer assignment replaces the stored node.
	/// </summary>
	public class XmiDataView
	{
		public ProjectType ProjectType{ get; set; }
		public Model ModelView { get; set; }
		public List<AdditionalStereotypeNode> AdditionalStereotypeNodes { get; set; } = new List<AdditionalStereotypeNode>();
		public List<Diagram> OwnedDiagrams { get; set; } = new List<Diagram>();
		/// <summary>
		/// Starts empty. Nothing here checks for duplicate entries.
		/// </summary>
		public List<string> UsedOtherProject { get; set; } = new List<string>();

		//<id string, refDatas node>
		public Dictionary<string, XmlNode> RefProfileDataDic = new ();
	}
}
