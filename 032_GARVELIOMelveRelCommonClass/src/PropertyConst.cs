/*
 * Defines the shared string keys for model properties, stereotype tags, view and table options,
 * simulation settings and basic data type names, so that code sharing a property can refer to it
 * by one member instead of retyping the string. Each key is a public const string. One static
 * array at the end collects four of the type names for callers that need them as a list. Values
 * mix lower camel case, Pascal case, phrases with spaces, a dotted form and Chinese text. Some
 * members differ from each other only by letter case, so any case-sensitive lookup treats them as
 * separate keys. The class keeps no other state and needs no order of calls.
 */
namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// Because the members are const, the C# compiler copies each value into every assembly that
    /// reads it. After changing a value, rebuild every assembly that uses this class, or it keeps
    /// the old string. The class has no instance members, so members are read as PropertyConst.Name
    /// and an instance adds nothing.
    /// </summary>
    public class PropertyConst
    {
        /// <summary>
        /// 概念构造类型
        /// </summary>
        public const string AppliedStereotype = "Applied Stereotype";
        /// <summary>
        /// Several values contain spaces: this one, Allocated From, Allocated To, Sync Element,
        /// Tagged Value, Trace From, To Do and the dated metadata keys near the end. The spaces are
        /// part of each key, so trimming them or joining the words gives a different string.
        /// </summary>
        public const string ActiveHyperlink = "Active Hyperlink";
        public const string Aggregation = "aggregation";
        public const string AllocatedFrom = "Allocated From";
        public const string AllocatedTo = "Allocated To";
        /// <summary>
        /// 扩张值集合
        /// </summary>
        public const string Addition = "addition";
        /// <summary>
        /// 级联应用剖面
        /// </summary>
        public const string AppliedProfile = "appliedProfile";
        /// <summary>
        /// "扩张"等于
        /// </summary>
        public const string ApplyingPackage = "applyingPackage";
        public const string Alias = "alias";
        /// <summary>
        /// 实际资源
        /// </summary>
        public const string ActualResource = "actualResource";
        public const string Argument = "argument";
        public const string ActivityScope = "activityScope";
        public const string Activity = "activity";
        public const string Association = "association";
        public const string AssociationEnd = "associationEnd";
        public const string AssociatedElement = "associatedElement";
        public const string AnnotatedElement = "annotatedElement";
        /// <summary>
        ///"调整"集合
        /// </summary>
        public const string Abstraction = "abstraction";
        public const string Actual = "actual";
        public const string After = "after";
        public const string Action = "action";
        public const string AllowSubstitutable = "allowSubstitutable";
        /// <summary>
        /// "事项"切割
        /// </summary>
        public const string ActiveElement = "activeElement";
        public const string Attribute = "attribute";
        public const string Adornment = "adornment";
        /// <summary>
        /// The member name and value differ here. The key is lower-case 'author', while Author
        /// further down holds capitalised 'Author', so the two members are not interchangeable.
        /// </summary>
        public const string AttachedFileAuthor = "author";
        public const string AttachedAt = "attachedAt";
        /// <summary>
        /// BehaviorType and BehaviorElement have Pascal-case values equal to their member names, as
        /// do EventType and EventElement further down. Behavior, by contrast, holds lower-case
        /// 'behavior', so the first letter depends on the key.
        /// </summary>
        public const string BehaviorType = "BehaviorType";
        public const string BehaviorElement = "BehaviorElement";
        public const string Behavior = "behavior";
        public const string Body = "body";
        public const string BodyPart = "bodyPart";
        public const string BodyOutput = "bodyOutput";
        public const string BodyCondition = "bodyCondition";
        /// <summary>
        ///4个数值，“区间”切割
        /// </summary>
        public const string Bounds = "Bounds";
        /// <summary>
        /// "基本分类程序"切割
        /// </summary>
        public const string BaseClassifier = "BaseClassifier";
        public const string BoundaryCondition = "boundaryCondition";
        public const string BoundElement = "boundElement";
        public const string Before = "before";
        public const string BoundEnd = "boundEnd";
        public const string BindingPath = "bindingPath";
        /// <summary>
        /// ConveyedItemProperty keeps a capital first letter, while Conveyed and ItemProperty are
        /// lower camel case. Joining 'conveyed' and 'itemProperty' gives 'conveyeditemProperty',
        /// which is not this key.
        /// </summary>
        public const string ConveyedItemProperty = "ConveyedItemProperty";
        public const string Conveyed = "conveyed";
        public const string Content = "content";
        public const string Client = "client";
        public const string ClientDependency = "clientDependency";
        /// <summary>
        ///"分类程序"切割
        /// </summary>
        public const string Classifier = "classifier";
        public const string ClassifierBehavior = "classifierBehavior";
        public const string Container = "container";
        public const string ContainedEdge = "containedEdge";
        public const string ContainedNode = "containedNode";
        public const string CollaborationUse = "collaborationUse";
        public const string CollaborationRole = "collaborationRole";
        public const string Collection = "collection";
        public const string Contract = "contract";
        public const string ChangeExpression = "changeExpression";
        public const string Condition = "condition";
        /// <summary>
        /// Pairs with ProducingActivity further down, as ConsumingFunction pairs with
        /// ProducingFunction. The value, not the member name, is the string that ends up compared
        /// or stored.
        /// </summary>
        public const string ConsumingAcitity = "consumingActivity";
        /// <summary>
        /// "消耗功能"切割
        /// </summary>
        public const string ConsumingFunction = "consumingFunction";
        public const string ConstrainedElement = "constrainedElement";
        public const string ConformsTo = "conformsTo";
        /// <summary>
        /// Conform with a capital, and Conformance and ConformsTo in lower camel case, are three
        /// separate strings. Choosing one by a similar-looking name yields a different key.
        /// </summary>
        public const string Conform = "Conform";
        public const string Conformance = "conformance";
        public const string Concurrency = "concurrency";
        public const string Covered = "covered";
        public const string CoveredBy = "coveredBy";
        public const string CompletionStatusColor = "completionStatusColor";
        public const string Class = "class";
        public const string Connector = "connector";
        public const string ConnectionPoint = "connectionPoint";
        public const string ConstrainingClassifier = "constrainingClassifier";
        public const string Criterion = "criterion";
        public const string Context = "context";
        public const string ConcernList = "concernList";
        /// <summary>
        /// CreateNew and CustomizationTarget keep capitalised values, unlike the lower camel
        /// Context and ConcernList just above them.
        /// </summary>
        public const string CreateNew = "CreateNew";
        public const string CustomizationTarget = "CustomizationTarget";
        public const string DoActivity = "doActivity";
        public const string Documentation = "Documention";
        public const string DeferrableTrigger = "deferrableTrigger";
        public const string DefaultValue = "defaultValue";
        public const string Definition = "Definition";
        public const string Derived = "derived";
        public const string DestroyAt = "destroyAt";
        public const string DerivedFrom = "derivedFrom";
        public const string DefiningFeature = "definingFeature";
        public const string DefiningEnd = "definingEnd";
        public const string Datatype = "datatype";
        /// <summary>
        /// DocumentID and DocumentVersion keep upper-case values, and so do ElementID and GUID
        /// below. ID holds lower-case 'id'. Identifier-like keys follow no single case pattern, so
        /// each must be copied exactly.
        /// </summary>
        public const string DocumentID = "DocumentID";
        public const string DocumentVersion = "DocumentVersion";
        public const string Direction = "direction";
        public const string Default = "default";
        public const string DeployedArtifact = "deployedArtifact";
        public const string DeployedElement = "deployedElement";
        public const string DeploymentLocation = "deploymentLocation";
        public const string Deployment = "deployment";
        public const string DecomposedAs = "decomposedAs";
        public const string DecisionInputFlow = "decisionInputFlow";
        public const string DecisionInput = "decisionInput";
        public const string Decider = "decider";
        public const string End = "end";
        public const string EndType = "endType";
        public const string Effect = "effect";
        public const string Edge = "edge";
        public const string Entry = "entry";
        public const string EntryData = "entryData";
        public const string EntryElementType = "entryElementType";
        public const string Exit = "exit";
        public const string Event = "event";
        public const string EventType = "EventType";
        public const string EventElement = "EventElement";
        public const string ExceptionInput = "exceptionInput";
        public const string Exception = "exception";
        public const string ExceptionType = "exceptionType";
        public const string ExtensionLocation = "extensionLocation";
        public const string ExtendedCase = "extendedCase";
        public const string ExtendedRegion = "extendedRegion";
        public const string Extension = "extension";
        public const string ElementID = "ElementID";
        public const string ElementImport = "elementImport";
        public const string EndDate = "endDate";
        public const string EndData = "endData";
        public const string Expr = "expr";
        public const string EnableExecutionSpecification = "enableExecutionSpecification";
        public const string Execution = "execution";
        public const string ExecutionLocation = "executionLocation";
        public const string ExhibitElementType = "exhibitElementType";
        public const string ExhibitsCapability = "ExhibitsCapability";
        public const string Enumeration = "enumeration";
        public const string ExchangeKind = "exchangeKind";
        public const string EnvironmentalConditions = "environmentalConditions";
        public const string ExtendedSignature = "extendedSignature";
        public const string ExtendedStateMachine = "extendedStateMachine";
        public const string EnclosingInteraction = "enclosingInteraction";
        public const string EnclosingOperand = "enclosingOperand";
        public const string Element = "element";
        /// <summary>
        /// The value spells 'by' in lower case. A string rebuilt from the member name,
        /// 'elementsByCondition', would not match it under a case-sensitive comparison.
        /// </summary>
        public const string ElementsByCondition = "elementsbyCondition";
        /// <summary>
        /// Three From/To pairs follow: operational performers, resource performers and services.
        /// Each value equals its member name, including the capital first letter.
        /// </summary>
        public const string FlowFromOperationalPerformer = "FlowFromOperationalPerformer";
        public const string FlowToOperationalPerformer = "FlowToOperationalPerformer";
        public const string FlowFromResourcePerformer = "FlowFromResourcePerformer";
        public const string FlowToResourcePerformer = "FlowToResourcePerformer";
        public const string FlowFromService = "FlowFromService";
        public const string FlowToService = "FlowToService";
        public const string Finish = "finish";
        public const string FirstEvent = "firstEvent";
        public const string First = "first";
        public const string ForecastPeriod = "forecastPeriod";
        public const string FormalGate = "formalGate";
        public const string Function = "function";
        public const string Formal = "formal";
        public const string Format = "format";
        public const string FeaturingClassifier = "featuringClassifier";
        public const string FeatureDirection = "featureDirection";
        public const string FileName = "fileName";
        public const string FromAction = "fromAction";
        /// <summary>
        /// The value keeps the capital letters of the member name. Compare FMUUrl further down,
        /// whose value is only 'url' without any prefix.
        /// </summary>
        public const string FMIVersion = "FMIVersion";
        public const string Fragment = "fragment";
        public const string Feature = "feature";
        public const string File = "file";
        public const string Guard = "guard";
        public const string General = "general";
        public const string Goal = "goal";
        public const string GeneralizationSet = "generalizationSet";
        public const string Generalization = "generalization";
        public const string GeneralMachine = "generalMachine";
        public const string GeneralOrdering = "generalOrdering";
        public const string GUID = "GUID";
        public const string HandlerBody = "handlerBody";
        /// <summary>
        /// Members whose names start with Is have values starting with lower-case 'is', such as
        /// 'isNavigable'. The one exception is IsProvidedByOperationalActivity, whose value starts
        /// with a capital I.
        /// </summary>
        public const string IsNavigable = "isNavigable";
        public const string Identifier = "Identifier";
        public const string Image = "Image";
        public const string IsAbstract = "isAbstract";
        public const string IsSynchronous = "isSynchronous";
        public const string IsAssured = "isAssured";
        public const string IsDeterminate = "isDeterminate";
        public const string IsBehavior = "isBehavior";
        public const string IsComposite = "isComposite";
        public const string IsCombineDuplicate = "isCombineDuplicate";
        public const string Instance = "instance";
        public const string InsertAt = "insertAt";
        public const string InteractionOperator = "interactionOperator";
        public const string IsConjugated = "isConjugated";
        public const string IsIndirectlyInstantiated = "isIndirectlyInstantiated";

        /// <summary>
        /// The key is lower-case 'id'. It is a different string from ElementID, DocumentID, GUID,
        /// Identifier and ReqID, so none of them can stand in for it.
        /// </summary>
        public const string ID = "id";

        public const string IsLeaf = "isLeaf";
        public const string IsLocallyReentrant = "isLocallyReentrant";
        public const string IsActive = "isActive";
        public const string IsDerived = "isDerived";
        public const string IsDestroyLinks = "isDestroyLinks";
        public const string IsDestroyOwnedObjects = "isDestroyOwnedObjects";
        public const string IsDestroyDuplicates = "isDestroyDuplicates";
        public const string IsStatic = "isStatic";
        public const string IsStrict = "isStrict";
        public const string IsReadOnly = "isReadOnly";
        public const string IsTestedFirst = "isTestedFirst";
        public const string IsReplaceAll = "isReplaceAll";
        public const string IsRemoveDuplicates = "isRemoveDuplicates";
        public const string IsReentrant = "isReentrant";
        public const string IsDerivedUnion = "isDerivedUnion";
        public const string IsOrdered = "isOrdered";
        public const string IsUnique = "isUnique";
        public const string IsUnmarshall = "isUnmarshall";
        public const string IsID = "isID";
        public const string IsQuery = "isQuery";
        public const string IsService = "isService";
        public const string IsSubmachineState = "isSubmachineState";
        public const string IsSubstitutable = "isSubstitutable";
        public const string ImplementingClassifier = "implementingClassifier";
        public const string InformationSource = "informationSource";
        public const string InformationTarget = "informationTarget";
        public const string IncludingCase = "includingCase";
        public const string IsRelative = "isRelative";
        public const string Incoming = "incoming";
        public const string InState = "inState";
        public const string InStructuredNode = "inStructuredNode";
        public const string ImportedElement = "importedElement";
        public const string ImportedMember = "importedMember";
        public const string ImportingNamespace = "importingNamespace";
        public const string ImportedPackage = "importedPackage";
        public const string IsComposedOfCapabilities = "isComposedOfCapabilities";
        /// <summary>
        /// This is the only Is-named key whose value starts with a capital letter. Building the
        /// value as 'is' plus the rest of the name would miss it.
        /// </summary>
        public const string IsProvidedByOperationalActivity = "IsProvidedByOperationalActivity";
        public const string IsExhibitedByResourcePerformer = "isExhibitedByResourcePerformer";
        public const string IsExhibitedByOperationalPerformer = "isExhibitedByOperationalPerformer";
        public const string Invariant = "invariant";
        public const string IsMarkToday = "isMarkToday";
        public const string IsMultireceive = "isMultireceive";
        public const string IsMulticast = "isMulticast";
        public const string Interface = "interface";
        public const string InterfaceRealization = "interfaceRealization";
        public const string Interaction = "interaction";
        public const string InheritedParameter = "inheritedParameter";
        public const string InheritedMember = "inheritedMember";
        public const string Items = "items";
        public const string ItemProperty = "itemProperty";
        public const string Invert = "invert";
        public const string InActivity = "inActivity";
        public const string InInterruptibleRegion = "inInterruptibleRegion";
        public const string InGroup = "inGroup";
        public const string InPartition = "inPartition";
        public const string IsSimple = "isSimple";
        public const string IsSingleExecution = "isSingleExecution";
        public const string IsOrthogonal = "isOrthogonal";
        public const string IsControlType = "isControlType";
        /// <summary>
        /// IsControl and IsControlType are two keys whose values share a prefix. A prefix test on
        /// 'isControl' therefore matches both.
        /// </summary>
        public const string IsControl = "isControl";
        public const string IsStream = "isStream";
        public const string IsFinalSpecialization = "isFinalSpecialization";
        public const string Inputs = "inputs";
        public const string IsRequired = "isRequired";
        public const string InterruptingEdge = "interruptingEdge";
        public const string Interrupts = "interrupts";
        public const string IsCovering = "isCovering";
        public const string IsDisjoint = "isDisjoint";
        public const string IsDimension = "isDimension";
        public const string IsDirect = "isDirect";
        public const string IsException = "isException";
        public const string IsExternal = "isExternal";
        public const string Icon = "icon";
        public const string InputValue = "inputValue";
        public const string InputElement = "inputElement";
        public const string JoinSpec = "joinSpec";
        public const string Kind = "kind";
        public const string KnobPosition = "knobPosition";
        public const string Language = "language";
        /// <summary>
        /// Lower and LowerValue have counterparts Upper and UpperValue further down. UpperBound has
        /// no lower counterpart in this class.
        /// </summary>
        public const string Lower = "lower";
        public const string LowerValue = "lowerValue";
        public const string Location = "location";
        public const string LocalPrecondition = "localPrecondition";
        public const string LocalPostcondition = "localPostcondition";
        public const string Multiplicity = "multiplicity";
        public const string Mode = "mode";
        public const string MustIsolate = "mustIsolate";
        public const string Method = "method";
        public const string MergedPackage = "mergedPackage";
        public const string Min = "min";
        public const string Message = "message";
        public const string Metaclass = "metaclass";
        /// <summary>
        /// Metaclass just above holds 'metaclass', while this member holds 'Metaclass'. The member
        /// names and the values differ only by case, so choosing the wrong member silently gives
        /// the other key.
        /// </summary>
        public const string MetaClass = "Metaclass";
        public const string MessageKind = "messageKind";
        public const string MessageSort = "messageSort";
        public const string Master = "master";
        public const string Max = "max";
        public const string Mapping = "mapping";
        /// <summary>
        /// Maxint and Minint are separate keys from Max and Min. Their lower-case 'int' suffix is
        /// part of the value.
        /// </summary>
        public const string Maxint = "maxint";
        public const string Minint = "minint";
        public const string MarkingData = "markingData";
        public const string MarkingMode = "markingMode";
        public const string MarkingStartDate = "markingStartDate";
        public const string MarkingEndDate = "markingEndDate";
        public const string Milestone = "milestone";
        public const string MaximumValue = "maximumValue";
        public const string MinimumValue = "minimumValue";
        /// <summary>
        /// 最小化
        /// </summary>
        public const string Minimize = "minimize";
        /// <summary>
        /// 最大化
        /// </summary>
        public const string Maximize = "maximize";
        public const string MandatedDate = "mandatedDate";
        public const string Manifestation = "manifestation";
        public const string Member = "member";
        public const string ModelName = "modelName";
        public const string ModelIdentifier = "modelIdentifier";
        public const string MemberEnd = "memberEnd";
        public const string Mean = "mean";
        public const string ModifiedAt = "modifiedAt";
        public const string Name = "name";
        public const string Node = "node";
        public const string Namespace = "namespace";
        public const string NameExpression = "nameExpression";
        public const string NavigableOwnedEnd = "navigableOwnedEnd";
        public const string NestingPackage = "nestingPackage";
        public const string NewClassifier = "newClassifier";
        public const string NestedClassifier = "nestedClassifier";
        /// <summary>
        /// OnlyImportRequirements keeps a capital first letter, unlike the lower camel Owner and
        /// Operation that follow it.
        /// </summary>
        public const string OnlyImportRequirements = "OnlyImportRequirements";
        public const string Owner = "owner";
        public const string Operation = "operation";
        public const string Operand = "operand";
        public const string Outgoing = "outgoing";
        public const string Object = "object";
        public const string OldClassifier = "oldClassifier";
        public const string Observation = "observation";
        public const string Ordering = "ordering";
        public const string OnPort = "onPort";
        public const string OnNestedPort = "onNestedPort";
        public const string OperationalArchitectureOfStrategicPhase = "operationalArchitectureOfStrategicPhase";
        public const string OwnedElement = "ownedElement";
        public const string OwnedAttribute = "ownedAttribute";
        public const string OwnedActual = "ownedActual";
        public const string OwnedDefault = "ownedDefault";
        public const string OwnedTemplateSignature = "ownedTemplateSignature";
        public const string OwnedEnd = "ownedEnd";
        public const string OwningInstance = "owningInstance";
        public const string OwningTemplateParameter = "owningTemplateParameter";
        public const string OwningAssociation = "owningAssociation";
        public const string OwningExpression = "owningExpression";
        public const string OwnedPort = "ownedPort";
        public const string OwnedParameteredElement = "ownedParameteredElement";
        public const string OwnedParameter = "ownedParameter";
        public const string Outputs = "outputs";
        public const string OutputElement = "outputElement";
        public const string OperationalExchanges = "operationalExchanges";
        public const string Opposite = "opposite";
        public const string OnClick = "onClick";
        public const string OrderedMember = "orderedMember";
        public const string Original = "original";
        public const string ProtectedNode = "protectedNode";
        public const string Parameter = "parameter";
        public const string PackageImport = "packageImport";
        public const string Package = "package";
        public const string ParameterSet = "parameterSet";
        public const string ParameteredElement = "parameteredElement";
        public const string ProducingActivity = "producingActivity";
        public const string Port = "port";
        public const string PhasesCapability = "phasesCapability";
        public const string ProducingFunction = "producingFunction";
        public const string PartWithPort = "partWithPort";
        public const string Part = "part";
        public const string ProvisionBarLabeling = "provisionBarLabeling";
        public const string ProvisionBarColor = "provisionBarColor";
        public const string Protocol = "protocol";
        public const string Provided = "provided";
        public const string Profile = "profile";
        /// <summary>
        /// PreCondition ('preCondition') and Precondition ('precondition') differ only in the case
        /// of the second c, as do PostCondition and Postcondition below. A case-sensitive store
        /// keeps each pair apart, while a case-insensitive one would merge them.
        /// </summary>
        public const string PreCondition = "preCondition";
        public const string Precondition = "precondition";
        public const string PredecessorClause = "predecessorClause";
        public const string PostCondition = "postCondition";
        public const string Postcondition = "postcondition";
        public const string Powertype = "powertype";
        public const string PowertypeExtent = "powertypeExtent";
        public const string ProxyLocalPath = "proxyLocalPath";
        public const string PropertyPath = "propertyPath";
        public const string QualifiedName = "qualifiedName";
        public const string Qualifier = "qualifier";
        public const string QuantityKind = "quantityKind";
        public const string Role = "role";
        public const string RoleKind = "roleKind";
        /// <summary>
        /// Refines, Satisfies and Verifies have capitalised values, while their reverse forms
        /// RefinedBy, SatisfiedBy and VerifiedBy use lower camel case. The direction of a relation
        /// therefore also changes the first letter of its key.
        /// </summary>
        public const string Refines = "Refines";
        public const string RelatedElement = "relatedElement";
        public const string RefinedBy = "refinedBy";
        public const string Representation = "representation";
        public const string Represented = "represented";
        public const string ReplyValue = "replyValue";
        public const string ReplyToCall = "replyToCall";
        public const string Result = "result";
        public const string ReceivingPackage = "receivingPackage";
        public const string Realization = "realization";
        public const string RegionAsInput = "regionAsInput";
        public const string RegionAsOutput = "regionAsOutput";
        public const string RealizingConnector = "realizingConnector";
        public const string RealizingActivityEdge = "realizingActivityEdge";
        public const string RealizingMessage = "realizingMessage";
        public const string ResourceArchitectureOfStrategicPhase = "resourceArchitectureOfStrategicPhase";
        public const string Represents = "represents";
        public const string ReceiveEvent = "receiveEvent";
        public const string Risk = "risk";
        public const string ResourceExchanges = "resourceExchanges";
        public const string RefersTo = "refersTo";
        public const string Referred = "referred";
        public const string RedefinedProperty = "redefinedProperty";
        public const string RedefinedPort = "redefinedPort";
        public const string RedefinedOperation = "redefinedOperation";
        public const string RedefinedBehavior = "redefinedBehavior";
        public const string Reducer = "reducer";
        public const string RedefinedNode = "redefinedNode";
        public const string RedefinedClassifier = "redefinedClassifier";
        public const string RedefinedConnector = "redefinedConnector";
        public const string RedefinedInterface = "redefinedInterface";
        public const string RedefinedElement = "redefinedElement";
        public const string RedefinedEdge = "redefinedEdge";
        public const string RedefinedTransition = "redefinedTransition";
        public const string RedefinitionContext = "redefinitionContext";
        public const string RedefinedVertex = "redefinedVertex";
        public const string ReqID = "reqID";
        public const string Request = "request";
        public const string Required = "required";
        public const string RealizingClassifier = "realizingClassifier";
        public const string ReturnValue = "returnValue";
        public const string ReturnInformation = "returnInformation";
        public const string ReturnValueRecipient = "returnValueRecipient";
        public const string RaisedException = "raisedException";
        public const string RemoveAt = "removeAt";
        public const string ResponsibleRoleKind = "responsibleRoleKind";
        /// <summary>
        /// C# identifiers cannot contain a dot, so the member names use an underscore where the
        /// values use 'ReqIf.'. A lookup by value must include the dot.
        /// </summary>
        public const string ReqIf_longName = "ReqIf.longName";
        public const string ReqIf_identifier = "ReqIf.identifier";
        public const string Supplier = "supplier";
        public const string Signal = "signal";
        public const string Submachine = "submachine";
        public const string SubExpression = "subExpression";
        public const string SubmachineState = "submachineState";
        public const string StateInvariant = "stateInvariant";
        public const string Source = "source";
        public const string Satisfies = "Satisfies";
        public const string SatisfiedBy = "satisfiedBy";
        public const string Specific = "specific";
        public const string StructuralFeature = "structuralFeature";
        public const string StartDate = "startDate";
        public const string Symbol = "symbol";
        public const string SendEvent = "sendEvent";
        public const string Specification = "specification";
        public const string Slot = "slot";
        public const string Start = "start";
        public const string Signature = "signature";
        public const string Selector = "selector";
        /// <summary>
        /// "所选"切割
        /// </summary>
        public const string Selection = "selection";
        public const string Second = "second";
        public const string ShowElementIcons = "showElementIcons";
        public const string ShowHorizontalGridLines = "showHorizontalGridLines";
        public const string ShowOptionsArea = "showOptionsArea";
        public const string State = "state";
        public const string Selected = "selected";
        public const string Spacing = "spacing";
        public const string StatusImage = "statusImage";
        public const string SubsettedProperty = "subsettedProperty";
        /// <summary>
        /// SpecificClassifier keeps a capital first letter, while Specific holds 'specific' and
        /// NewClassifier and OldClassifier are lower camel case.
        /// </summary>
        public const string SpecificClassifier = "SpecificClassifier";
        public const string Subject = "subject";
        public const string StateMachine = "stateMachine";
        public const string SubstitutingClassifier = "substitutingClassifier";
        public const string Substitution = "substitution";
        public const string SuperPartition = "superPartition";
        public const string SuperClass = "superClass";
        public const string SuccessorClause = "successorClause";
        public const string SuperGroup = "superGroup";
        /// <summary>
        /// The value has a space between the words. 'SyncElement' without it is a different string.
        /// </summary>
        public const string SyncElement = "Sync Element";
        /// <summary>
        /// This value is Chinese text, as are YiAxisTitle, Input, SimulationType, SimoxType and
        /// ConfigFilePath below. The source file must stay in an encoding that keeps these
        /// characters, or the compiled values change.
        /// </summary>
        public const string SimSetting = "仿真设置";
        public const string SpecificMachine = "specificMachine";
        public const string Setting = "setting";
        public const string SetupPart = "setupPart";
        public const string SupplierDependency = "supplierDependency";
        public const string Size = "size";
        public const string Stakeholder = "stakeholder";
        public const string SpecificDiagrams = "specificDiagrams";
        public const string SpecificElements = "specificElements";
        public const string StandardDeviation = "standardDeviation";
        /// <summary>
        /// Type holds lower-case 'type'. The Type-prefixed members near the end, such as
        /// TypeInteger, hold capitalised data type names like 'Integer' instead.
        /// </summary>
        public const string Type = "type";
        public const string Text = "text";
        public const string Title = "title";
        public const string Titled = "titled";
        public const string Trigger = "trigger";
        public const string Target = "target";
        public const string TaggedValue = "Tagged Value";
        /// <summary>
        /// Trace From is a spaced, capitalised phrase, while TracedTo is the lower camel
        /// 'tracedTo'. The two directions differ in form as well as wording.
        /// </summary>
        public const string TraceFrom = "Trace From";
        public const string TracedTo = "tracedTo";
        public const string Transformation = "transformation";
        public const string ToDo = "To Do";
        public const string ToAfter = "toAfter";
        public const string ToBefore = "toBefore";
        public const string TemplateParameter = "templateParameter";
        public const string TemplateBinding = "templateBinding";
        public const string Template = "template";
        public const string Test = "test";

        /// <summary>
        /// Both values begin with a dollar sign. They follow neither the lower camel nor the Pascal
        /// form of the surrounding keys.
        /// </summary>
        public const string TermNumSymbol = "$1";
        public const string TermNameSymbol = "$vp";
        /// <summary>
        /// 统一资源定位器
        /// </summary>
        public const string URI = "URI";
        /// <summary>
        /// url
        /// </summary>
        public const string FMUUrl = "url";
        public const string Unit = "unit";
        public const string UnmarshallType = "unmarshallType";
        public const string UseCase = "useCase";
        public const string Upper = "upper";
        public const string UpperValue = "upperValue";
        public const string UpperBound = "upperBound";
        public const string UtilizedElement = "utilizedElement";
        public const string Verifies = "Verifies";
        public const string VerifyMethod = "VerifyMethod";
        public const string Vision = "vision";
        public const string VersionReleased = "versionReleased";
        public const string VersionWithdrawn = "versionWithdrawn";
        public const string Visibility = "visibility";
        public const string Vertical = "vertical";
        public const string Value = "value";
        public const string Values = "values";
        public const string Viewpoint = "viewpoint";
        public const string Variable = "variable";
        public const string VerifiedBy = "verifiedBy";
        public const string VersionReleasedAtMilestone = "versionReleasedAtMilestone";
        public const string VersionWithdrawnAtMilestone = "versionWithdrawnAtMilestone";
        public const string When = "when";
        public const string Weight = "weight";
        /// <summary>
        /// The value mixes a Latin Y with Chinese characters, and the Latin letter is part of the
        /// key. XLabel and YLabel further down are separate English keys with different strings.
        /// </summary>
        public const string YiAxisTitle = "Y轴标题";
        public const string Input = "输入";
        public const string SimulationType = "类别";
        public const string SimoxType = "仿真类型";
        public const string Script = "script";
        public const string ConfigFilePath = "配置文件";
        /// <summary>
        /// AutoStart is 'autoStart' with a capital S, while AutoStartActiveObjects is
        /// 'autostartActiveObjects' with a lower-case s. One cannot be built from the other by
        /// appending 'ActiveObjects'.
        /// </summary>
        public const string AutoStart = "autoStart";
        public const string AutoStartActiveObjects = "autostartActiveObjects";
        public const string ExecutionTarget = "executionTarget";
        public const string UI = "UI";
        public const string Silent = "silent";
        public const string RefreshRate = "refreshRate";
        public const string XLabel = "xLabel";
        public const string YLabel = "yLabel";
        public const string GridY = "gridY";
        public const string GridX = "gridX";
        public const string KeepOpenAfterTermination = "keepOpenAfterTermination";
        public const string PlotStyle = "plotStyle";
        public const string PlotColor = "plotColor";
        public const string Config = "config";
        public const string TimeVariableName = "timeVariableName";
        public const string TimeUnit = "timeUnit";
        public const string TimeValue = "timeValue";
        public const string ClockRatio = "clockRatio";
        public const string NumberOfRuns = "numberOfRuns";
        public const string FireValueChangeEvent = "fireValueChangeEvent";
        public const string DurationSimulationMode = "durationSimulationMode";
        public const string StartTime = "startTime";
        public const string EndTime = "endTime";
        public const string StepSize = "stepSize";
        public const string StepDelay = "stepDelay";
        /// <summary>
        /// Many keys from here to GroupingCriterion come in Row and Column pairs, such as rowQuery
        /// and columnQuery, whose values differ only in that prefix.
        /// </summary>
        public const string Component = "component";
        /// <summary>
        /// The value is singular 'hideType' although the member name is plural, and ShowElements
        /// below holds 'showElement'. Use the constant rather than a string rebuilt from its name.
        /// </summary>
        public const string HideTypes = "hideType";
        public const string HideScope = "hideScope";
        public const string HideDependencyCriteria = "hideDependencyCriteria";
        public const string RowSortingMode = "rowSortingMode";
        public const string ColumnSortingMode = "columnSortingMode";
        public const string RowOwnerDisplayMode = "rowOwnerDisplayMode";
        public const string ColumnOwnerDisplayMode = "columnOwnerDisplayMode";
        public const string TakeWholeModelAsScope = "takeWholeModelAsScope";
        public const string LegendLocation = "legendLocation";
        public const string DescriptionArea = "descriptionArea";
        public const string ColumnTextDirection = "columnTextDirection";
        public const string ColumnQuery = "columnQuery";
        public const string RowQuery = "rowQuery";
        public const string ColumnPropertyFilter = "columnPropertyFilter";
        public const string RowPropertyFilter = "rowPropertyFilter";
        public const string ColumnHeaderHeight = "columnHeaderHeight";
        public const string RowHeaderWidth = "rowHeaderWidth";
        /// <summary>
        /// These two values use singular 'Type' where the member names say 'Types'.
        /// TypeIncludeSubtypes and IncludeSubtypes below are further distinct keys, so four
        /// different strings end in 'IncludeSubtypes'.
        /// </summary>
        public const string ColumnTypesIncludeSubtypes = "columnTypeIncludeSubtypes";
        public const string RowTypesIncludeSubtypes = "rowTypeIncludeSubtypes";
        public const string ColumnScopeDefined = "columnScopeDefined";
        public const string RowScopeDefined = "rowScopeDefined";
        /// <summary>
        /// ReadOnly holds 'readOnly' and IsReadOnly holds 'isReadOnly'. They are separate keys, and
        /// one does not stand for the other.
        /// </summary>
        public const string ReadOnly = "readOnly";
        public const string RowElementType = "rowElementType";
        public const string RowScope = "rowScope";
        public const string RemoveRowElement = "removeRowElement";
        public const string ColumnElementType = "columnElementType";
        public const string ColumnScope = "columnScope";
        public const string RemoveColumnElement = "removeColumnElement";
        public const string DependencyCriteria = "dependencyCriteria";
        /// <summary>
        /// Scope holds plain 'scope', distinct from rowScope, columnScope, showScope and hideScope.
        /// A suffix test on 'Scope' would match some of those but not this lower-case value.
        /// </summary>
        public const string Scope = "scope";
        public const string ShowElements = "showElement";
        public const string DisplayNumbers = "DisplayNumbers";
        public const string DisplayMode = "displayMode";
        public const string DefaultRowElementOwner = "defaultRowElementOwner";
        public const string ShowInnerDependencies = "showInnerDependencies";
        public const string HideSetArea = "HideSetArea";
        public const string SuppressCriteriaArea = "suppressCriteriaArea";
        public const string ColumnCustomOrder = "columnCustomOrder";
        public const string RowCustomOrder = "rowCustomOrder";
        public const string ColumnCollapsedNodes = "columnCollapsedNodes";
        public const string RowCollapsedNodes = "rowCollapsedNodes";
        public const string ColumnIds = "columnIds";
        public const string RelationType = "relationType";
        public const string ShowFullPath = "showFullPath";
        public const string ShowFilter = "showFilter";
        public const string ShowElementType = "showElementType";
        /// <summary>
        /// ShowDetailedColumnName, ShowScopeAsRoot, ShowColumnIcons, HideSetArea, DisplayNumbers,
        /// RowFilter, Query and WrapText start with a capital letter. Neighbouring keys such as
        /// showScope, rowQuery and hideColumn are lower camel case, so the casing is fixed per key.
        /// </summary>
        public const string ShowDetailedColumnName = "ShowDetailedColumnName";
        public const string ShowScope = "showScope";
        public const string ShowScopeAsRoot = "ShowScopeAsRoot";
        public const string ShowColumnIcons = "ShowColumnIcons";
        public const string ColumnWidth = "columnWidth";
        /// <summary>
        /// ShowElementNumber ('showElementNumber') and ShowElementNumbers ('showElementNumbers')
        /// below are two keys that differ only by a final s.
        /// </summary>
        public const string ShowElementNumber = "showElementNumber";
        public const string CustomColumns = "customColumns";
        public const string HideColumn = "hideColumn";
        public const string RowFilter = "RowFilter";
        public const string Query = "Query";
        public const string TypeIncludeSubtypes = "typeIncludeSubtypes";
        public const string WrapText = "WrapText";
        public const string ExcludeElement = "excludeElement";
        public const string AdditionalElements = "additionalElements";
        public const string ColumnOrder = "columnOrder";
        public const string RowOrder = "rowOrder";
        public const string Options = "options";
        public const string Sort = "sort";
        public const string ExpandedRows = "expandedRows";
        public const string LimitRowHeight = "limitRowHeight";
        public const string RowElements = "rowElements";
        public const string ContextElement = "contextElement";
        public const string ShowLegend = "showLegend";
        public const string CutElementNames = "cutElementNames";
        public const string ShowElementNumbers = "showElementNumbers";
        public const string ShowParameters = "showParameters";
        public const string ShowAppliedStereotypes = "showAppliedStereotypes";
        public const string RelationCriterion = "relationCriterion";
        public const string ElementTypes = "elementTypes";
        public const string Layout = "layout";
        public const string Depth = "depth";
        public const string FilterAreaExpanded = "filterAreaExpanded";
        public const string ShowContext = "showContext";
        public const string ShowRelationCriterion = "showRelationCriterion";
        public const string RemovedElements = "removedElements";
        public const string IncludeSubtypes = "includeSubtypes";
        public const string ShowSingleNodePerElement = "showSingleNodePerElement";
        public const string ShowRelationStyles = "showRelationStyles";
        public const string PossibleContextTypes = "possibleContextTypes";
        public const string ExpandedElements = "expandedElements";
        public const string SuppressedElements = "suppressedElements";
        public const string MakeSelectedAsContext = "makeSelectedAsContext";
        public const string ShowGrouping = "showGrouping";
        public const string ShowFullTypes = "showFullTypes";
        public const string GroupingCriterion = "groupingCriterion";
        /// <summary>
        /// These four metadata keys are spaced phrases in which only the first word is capitalised,
        /// apart from the single word 'Author'. 'Author' is distinct from the lower-case 'author'
        /// of AttachedFileAuthor.
        /// </summary>
        public const string CreationDate = "Creation date";
        public const string Author = "Author";
        public const string ModificationDate = "Modification date";
        public const string LastModifiedBy = "Last modified by";
        /// <summary>
        /// These values are capitalised type names. TypeInteger ('Integer') and TypeInt ('Int') are
        /// separate strings, and only some of these names appear in TypeOfBasicDataType.
        /// </summary>
        public const string TypeInteger = "Integer";
        public const string TypeInt = "Int";
        public const string TypeBoolean = "Boolean";
        public const string TypeVoid = "Void";
        public const string TypeReal = "Real";
        public const string TypeString = "String";
        public const string TypeEnum = "Enum";
        public const string TypeInstance = "Instance";
        public const string TypeValueType = "ValueType";
        public const string IsContinuous = "isContinuous";
        public const string IsConserved = "isConserved";
        public const string ChangeCycle = "changeCycle";
        public const string CustomNumberingData = "customNumberingData";



        /// <summary>
        /// Holds 'Integer', 'Boolean', 'Real' and 'String' in that order, taken from the constants
        /// above when the class is initialised. 'Int', 'Void', 'Enum', 'Instance' and 'ValueType'
        /// are not included, so a membership test on this array is false for them. As a static
        /// field rather than a const, it is read at run time instead of being copied into calling
        /// assemblies.
        /// </summary>
        public static string[] TypeOfBasicDataType = new string[] {
            TypeInteger,
            TypeBoolean,
            TypeReal,
            TypeString
        };
    }
}
