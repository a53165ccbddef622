using System;

namespace GARVELIO.MelveRel.CommonClass;

public enum ImExportFileType
{
	Matlab,
	Modelica,
	FMU,
	IDE,
	ICD,
	ReqIF,
	Simulink
}

public enum LinesDashStyle
{
	Solid,
	Dash,
	Dot,
	DashDot,
	DashDotDot,
	Custom
}

public enum MapUpdateType
{
	None,
	Caption
}

public enum MatrixRelationType
{
	/// <summary>
	/// Numbering starts at 1, so 0 has no name yet is the default value. Each relation takes an odd
	/// RowToCol and the next even ColToRow, e.g. Satisfy is 13 and 14.
	/// </summary>
	RelatedRowToCol = 1,
	RelatedColToRow,
	GeneralRowToCol,
	GeneralColToRow,
	RealizeRowToCol,
	RealizeColToRow,
	ExposeRowToCol,
	ExposeColToRow,
	ImportRowToCol,
	ImportColToRow,
	AssignRowToCol,
	AssignColToRow,
	SatisfyRowToCol,
	SatisfyColToRow,
	DeriveRowToCol,
	DeriveColToRow,
	SpecifyRowToCol,
	SpecifyColToRow,
	VerifyRowToCol,
	VerifyColToRow,
	DependentRowToCol,
	DependentColToRow,
	TrackRowToCol,
	TrackColToRow,
	CopyRowToCol,
	CopyColToRow,
	FitRowToCol,
	FitColToRow,
	BindingConnectorRowToCol,
	BindingConnectorColToRow,
	ConnectorRowToCol,
	ConnectorColToRow,
	ItemFlowRowToCol,
	ItemFlowColToRow,
	DirectedAssociationRowToCol,
	DirectedAssociationColToRow,
	PartAssociationRowToCol,
	PartAssociationColToRow,
	DirectedPartAssociationRowToCol,
	DirectedPartAssociationColToRow,
	SharedAssociationRowToCol,
	SharedAssociationColToRow,
	DerectionSharedAssociationRowToCol,
	DerectionSharedAssociationColToRow,
	InstanceLinkRowToCol,
	InstanceLinkColToRow,
	TransitionRowToCol,
	TransitionColToRow,
	ControlFlowRowToCol,
	ControlFlowColToRow,
	ObjectFlowRowToCol,
	ObjectFlowColToRow,
	IncludeRowToCol,
	IncludeColToRow,
	ExtendedRowToCol,
	ExtendedColToRow
}

/// <summary>
/// Flags: DataModify | MapModify = 3 means both kinds changed; Normal = 0 means neither.
/// </summary>
[Flags]
public enum ModifyType
{
	Normal = 0,
	DataModify = 1,
	MapModify = 2,
	None = Normal
}

public enum NodeLevel
{
	Parent,
	Peer,
	Child
}

public enum NumberingScheme
{
	Consecutive,
	MultiLevel,
	// Other names of the schemes above: consecutive (连续性) numbers a prefix plus an increasing
	// number; multi-level (多层级) numbers by the owner's path with a separator.
	NonHierarchy = Consecutive,
	Increase = Consecutive,
	Prefix = Consecutive,
	Hierarchy = MultiLevel,
	OwnerPath = MultiLevel,
	PrefixSeparator = MultiLevel
}

public enum OperateAreaType
{
	ModelValidation,
	Simulation,
	All,
	// Areas named by the callers, appended so the numbers above stay.
	AppResult,
	PropertyWindow,
	// Other names of the areas above; the bottom-left tab control holds all of them.
	Validation = ModelValidation,
	SimulationArea = Simulation,
	ActivitySimulation = Simulation,
	TabControlLeftBottom = All
}

public enum PluginDownloadKind
{
	URL,
	Import,
	Server
}

public enum ProjectMode
{
	Person,
	Team,
	View,
	// Modes named by the model tree, appended so the numbers above stay.
	Closing,
	ModelHistory,
	Hardware,
	// The resource (library) project mode.
	RESOURCE,
	// Other names of the modes above: the local (personal) project, the team (cooperative)
	// project and the read-only view.
	Local = Person,
	LOCAL = Person,
	Normal = Person,
	ModelingMode = Person,
	WorkingMode = Person,
	TeamProductMode = Team,
	TeamCooperation = Team,
	COOPERATED = Team,
	Collaborative = Team,
	Coop = Team,
	Cooperate = Team,
	CooperateMode = Team,
	ServerCooperate = Team,
	FullProjectCooperate = Team,
	ReadOnly = View,

	// Named by the parts that use them.
	Architecture = 7,
	Lite = 8,
	Online = 9,
	WAD = 10
}

public enum PropertyTabType
{
	Specification,
	HyperLink,
	// Other names of the tabs above: the general (specification) tab and the hyperlink tab.
	General = Specification,
	Genral = Specification,
	Base = Specification,
	BasicProperty = Specification,
	CommonProperty = Specification,
	UmlProperties = Specification,
	Information = Specification,
	DetailedInformation = Specification,
	Hyperlink = HyperLink,
	Link = HyperLink,

	// Named by the parts that use them.
	Map = 2,
	PropertyTab = 3
}

[Serializable]
public enum PropertyType
{
	umlProperty = 0,
	stereotypeProperty = 1,

	// Named by the parts that use them.
	UML_Property = 2,
	UML_PropertyAnyOwner = 3,
	element = 4,
	elementFeatureExpressionSpecification = 5,
	stereotypeFeatureExpressionSpecification = 6
}

public enum RelationDirection
{
	OnlyIn,
	OnlyOut,
	InAndOut
}

public enum RepositoryRefreshType
{
	Name,
	Owner,
	HyperLink,
	MapElement,
	AddElement,
	DeleteElement,
	PropertyForm,
	PropertyArea,
	MatrixForm,
	PropertyFriend,
	Creating,
	Selected,
	NoneProperties,
	Default,
	Tag,
	Stereotype
}

public enum ResourceType
{
	Plugin,
	Profile,
	Sample,
	Template
}

[Serializable]
public enum SharedDataItemTypes
{
	None = 0,
	Copy = 1,
	Cut = 2
}

public enum ShortcutArea
{
	Menu,
	Tree,
	Canvas
}

/// <summary>
/// Values come from position, starting at 0 with CreatNewProject; reordering changes every later
/// number.
/// </summary>
public enum ShortcutType
{
	CreatNewProject,
	OpenProject,
	SaveProject,
	CloseProject,
	Refresh,
	Undo,
	Redo,
	TreeRename,
	TreeCopy,
	TreePaste,
	TreeDeleteModel,
	TreeProperty,
	MapCopy,
	MapPaste,
	MapDeleteModel,
	MapRemoveElement,
	MapZoomIn,
	MapZoomOut,
	MapZoomAjust,
	MapGraphicNomal,
	MapFixedToProjectTree,
	MapSelectAll,
	MapPlacedTurningPoint,
	MapTextWrap,
	MapLineOptimize,
	MatrixDeleteModel,
	MatrixRemoveModel,
	MatrixUp,
	MatrixDown,
	MatrixLeft,
	MatrixRight,
	MatrixFixedToProjectTree
}

/// <summary>
/// Flags and serializable: states combine by OR, e.g. CompositeState | OrthogonalState = 6.
/// </summary>
[Serializable]
[Flags]
public enum StateType
{
	Normal = 0,
	SimpleState = 1,
	CompositeState = 2,
	OrthogonalState = 4,
	SubmachineState = 8,
	// Other names of the states above. AbstractState, Basic and General name no particular kind
	// (EqualType's stateType argument, whose default is Normal).
	Simple = SimpleState,
	Compostite = CompositeState,
	Orthogonal = OrthogonalState,
	Submachine = SubmachineState,
	AbstractState = Normal,
	Basic = Normal,
	General = Normal,

	// Named by the parts that use them.
	Fork = 16
}

public enum TableDisplayMode
{
	CompleteTree,
	CompactTree,
	List,
	Complete = CompleteTree,
	Compact = CompactTree,

	// Named by the parts that use them.
	MATRIX = 3,
	Optimized = 4,
	Order = 5,
	RELATION_NAVIGATION = 6,
	STRUCTURE = 7
}

public enum TaggedValueStyle
{
	DoNotDisplay,
	InHeader,
	InCompartment,
	// Styles named by the callers, appended so the numbers above stay.
	Comment,
	InTagSty,
	HasBody,
	InLine,
	// Other names of the styles above.
	OnHead = InHeader,
	OnCompartment = InCompartment,
	// Names used by the property grid editor: the comment style, and a style of its own.
	ElementTaggedValue = Comment,
	ProductTaggedValue = 7,

	// Named by the parts that use them.
	Key_Value_Pair = 8,
	List = 9,
	Multiple_categories = 10,
	Property = 11,
	ToggleWithDetail = 12
}

public enum TreeNodeStatus
{
	NewCreatedFromTree,
	NewCreatedFromView,
	// Statuses named by the callers of ResetTreeNodeStatus, appended so the numbers above stay:
	// the tree enters name editing on Edit and leaves it on Normal; the others only move the focus.
	Normal,
	Edit,
	Modify,
	Added,
	Connected,
	// Other names of the statuses above.
	Same = Normal,
	Edited = Modify,
	Modified = Modify,
	New = Added
}

/// <summary>
/// Values are powers of two for combining by OR, e.g. Bold | Error = 0x12; without [Flags],
/// ToString of such a combination gives the number.
/// </summary>
public enum TreeNodeStyle : long
{
	Normal = 0,
	Gray = 1,
	Bold = 2,
	Italic = 4,
	Share = 8,
	Error = 0x10,
	Warning = 0x20,
	Info = 0x40,
	Debug = 0x80,
	Used = 0x100,
	Unload = 0x200,
	Accepted = 0x400,
	Rejected = 0x800,
	Contains = 0x1000,
	// Flags named by the callers, each on its own bit.
	StrikeThrough = 0x2000,
	LocalSource = 0x4000,
	Redefine = 0x8000,
	Abstract = 0x10000,
	Filtered = 0x20000,
	ValidaFatal = 0x40000,
	ReadOnly = 0x80000,
	Delete = 0x100000,
	New = 0x200000,
	Inherit = 0x400000,
	Modify = 0x800000,
	Deepvolume = 0x1000000,
	MarkNewAdd = 0x2000000,
	IsUnLocked = 0x4000000,
	DataLockIconOpacity = 0x8000000,
	// Flags named by the model tree; the 32 bits of int ran out, so the enum is stored in a long.
	RootNode = 0x10000000,
	Base = 0x20000000,
	Virt_2 = 0x40000000,
	Style_1 = 0x80000000,
	LineBlue = 0x100000000,
	LineRed = 0x200000000,
	LineGreen = 0x400000000,
	Generalization = 0x800000000,
	// Other names of the flags above.
	None = Normal,
	Shared = Share,
	Unloaded = Unload,
	ValidaError = Error,
	ValidaWarning = Warning,
	ValidaInfo = Info,

	// Named by the parts that use them.
	// The style of a node that may be edited (deleted, pasted into) is the plain style.
	Editable = Normal,
	NodeNondeterminate = 137438953472,
	Structure = 274877906944
}

public enum TreeOperate
{
	Normal,
	Copy,
	OnlyMount,
	SpecialMount,
	NotTriggerMap,
	Hide,
	DeleteAlone,
	// The tree service's default: no special handling, the same as Normal.
	None = Normal,
	// Operations named by the callers, appended so the numbers above stay.
	Insert = DeleteAlone + 1,
	Modify,
	ReWorkDelete,
	Add,
	Delete,
	Remove,
	Refresh,
	LoadProfile,
	LoadLayout,
	DeleteMap,
	DeleteSubNode,
	UpdateAll,
	RecoveryAttachPosition,
	LOCATION_ORIGINAL,
	AssociateOwner,
	CreateMode,
	Manual,
	OperateSelf,
	RemoveDelete,
	// Other names of the operations above.
	add = Add,
	AddNew = Add,
	AddNode = Add,
	AddTree = Add,
	AddChild = Add,
	ADD_CHILD = Add,
	NewNode = Add,
	CreateNew = Add,
	增加 = Add,
	TreeDelete = Delete,
	DeleteNode = Delete,
	DeleteItem = Delete,
	DeleteDataItem = Delete,
	DELETE_DATA = Delete,
	ONLY_REMOVE_NODE = Remove,
	REFRESH_TREE_DATA = Refresh,
	ThisNodeLevel = Add,
	IncrementNew = Add,
	AppendData = Add,
	AddAndEdit = Add,

	// Named by the parts that use them.
	ModelTree = 26,
	Control = 27,
	Create = 28,
	FromGraph = 29,
	UiFresh = 30,
	NoAskAndAuthor = 31,
	SelfDataDelete = 32,
	AllPath = 33,
	Append = 34,
	DeleteForWork = 35,
	DeleteIn = 36,
	EChildren = 37,
	History = 38,
	InsertTop = 39,
	localDelete = 40,
	Product = 41,
	Skip = 42,
	STANDARD_LOGOUT = 43
}

/// <summary>
/// None is 0, the default; the other members are numbered by position.
/// </summary>
public enum ValueCategory
{
	None,
	LiteralNull,
	LiteralString,
	LiteralInteger,
	LiteralBoolean,
	LiteralReal,
	LiteralUnlimitedNatural,
	LiteralSpecification,
	IntanceValue,
	Expressions,
	OpaqueExpressions,
	TimeExpression,
	StringExpression,
	Interval,
	TimeInterval,
	Duration,
	DurationInterval,
	Complex,
	ElementValue,

	// Named by the parts that use them.
	TextValue = 19,
	ValueDesign = 20
}
