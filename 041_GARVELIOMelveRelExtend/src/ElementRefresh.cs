/*
 * Declares a descriptor struct for a shape compartment and two enums of integer codes, a
 * first-level one and a second-level one that a caller can pair. Neither enum has behaviour. Many
 * members are aliases that share a value with another member, so each enum works as a table of
 * codes rather than a set of distinct names. The shown code does not link the two enums. Values
 * that are equal as integers stay distinct only while they keep their enum type.
 */
using MelveRel.AppFrame.Core.Extends;

namespace GARVELIO.MelveRel.Extend
{
    /// <summary>
    /// Because this is a struct with public setters, changing a property on a copy (a local
    /// variable, a foreach variable or a value read out of a collection) leaves the original
    /// unchanged.
    /// </summary>
    public struct CompartmentType
    {
        /// <summary>
        /// Arguments map by position: t to Type, n to Name, s to SchemaId, o to Belong, cn to
        /// CompartName and e to Expand. Both s and o go through the ToSchemaId extension rather
        /// than being stored as given.
        /// </summary>
        public CompartmentType(int t, string n, string s, string o, string cn = "", bool e = true)
        {
            Type = t;
            Name = n;
            // Only an exact empty string falls back to n. For example, n "Ports" with cn omitted
            // gives CompartName "Ports", while a null cn is not equal to "" and is stored as null.
            CompartName = cn == "" ? n : cn;
            SchemaId = s.ToSchemaId();
            Belong = o.ToSchemaId();
            Expand = e;
        }
        public int Type { get; set; }
        public string Name { get; set; }
        public string CompartName { get; set; }
        public string SchemaId { get; set; }
        public string Belong { get; set; }
        public bool Expand { get; set; }
    }

    /// <summary>
    /// Members are not in value order, and several share a value. For example, None and
    /// CommunicationLine are both 0, and ChangePropertyValue, AddMembersAttachText and
    /// TaggedValueBottom all equal Compartment (262144). ToString or Enum.GetName on a shared value
    /// may return any of its names. A switch cannot list two aliases of one value as separate case
    /// labels.
    /// </summary>
    public enum MapRefreshFirstType
    {
        None = 0,
        ElementStyleConvert = 14,
        Caption = 1,
        Stereotype = 2,
        StereotypeStyle = 38,
        Delete = 3,
        Image = 4,
        Constraint = 6,
        TaggedValues = 262150,
        HyperlinkImage = 28,
        DeleteAllAttachs = 29,
        DeleteAllChildElementExceptPort = 52,
        Icon = 13,
        Overview = 39,
        OverviewType = 40,
        DigramHeader = 17,
        AddLegendItem = 41,
        UsingLegend = 42,
        LegendShapeType = 43,
        LineWidth = 44,
        LineStyle = 45,
        LineColor = 46,
        IsDrawLine = 47,
        FillColor = 48,
        IsFill = 49,
        TextColor = 50,
        BackColor = 51,
        MoveInCompartment = 262152,
        /// <summary>
        /// The values from 262144 to 262152 form one block spread across the list: Compartment
        /// 262144, Structpartment 262145, IsActive 262147, TaggedValues 262150, TempParams 262151
        /// and MoveInCompartment 262152. Check them all before adding a number here.
        /// </summary>
        Compartment = 262144,
        Structpartment = 262145,
        TempParams = 262151,

        Metaclass = 16393,
        Line_Condition = 5,
        Line_ChangeSource = 8,
        Line_ChangeTarget = 9,
        Line_Start = 10,
        Line_End = 11,
        Line_Expception = 31,
        Line_GenSetName = 33,
        Line_StartFixText = 36,
        Line_EndFixText = 37,

        //Range : 131072 -> 262144,
        Req_ID = 131072,
        /// <summary>
        /// Req_ID and Req_Text take only 131072 and 131073 of the range noted above.
        /// </summary>
        Req_Text = 131073,

        IsActive = 262147,
        IsComposite = 27,
        FontStyle = 24,
        FontItalic = 25,
        FlowFromTrgToSrc = 16,
        FlowFromSrcToTrg = 15,
        Warning = 26,
        Port = 19,
        Port_TopBotLayout = 22,
        Port_Direction = 12,
        Port_Required = 20,
        Port_Provided = 21,
        Port_LineCross = 30,

        ExtendLocation = 23,

        ElementRefactor = 53,
        PortLayoutByIndex = 54,

        //static_Range : 524288 -> 589824,
        ACT_OperOwner = 524288,
        /// <summary>
        /// The ACT values are not contiguous: 524288, then 524297, then 524304 to 524310.
        /// </summary>
        ACT_Text = 524304,
        ACT_Clause = 524297,
        ACT_ElseClause = 524305,
        ACT_ShowFork = 524306,
        ACT_ParamState = 524307,
        ACT_CreateSublane = 524308,
        ACT_AcceptEventConvertToTimeEvent = 524309,
        ACT_TimeEventToAcceptEventConvert = 524310,

        //static_Range : 589824 -> 655360
        ST_State = 589827,
        ST_ReadonlyText = 589832,
        /// <summary>
        /// The nine ST values fill 589824 to 589832 with no gap, listed out of order. The next free
        /// number in this range is 589833.
        /// </summary>
        ST_EntryBehavior = 589824,
        ST_ExitBehavior = 589826,
        ST_DoBehavior = 589825,
        ST_DelayTrigger = 589830,
        ST_InnerConvert = 589831,
        ST_Region = 589828,
        ST_SubStateSymobl = 589829,

        /// <summary>
        /// The Seq values lie between 458755 and 458766 and are listed out of order.
        /// </summary>
        Seq_Region = 458758,
        Seq_FragmentName = 458760,
        Seq_SynchCall = 458755,
        Seq_AsynchCall = 458756,
        Seq_AsynchSignal = 458757,
        Seq_CreateMessage = 458761,
        Seq_DeleteMessage = 458762,
        Seq_Reply = 458763,
        Seq_FragmentLifeline = 458764,
        Seq_StateInvariant = 458765,
        Seq_ShowFork = 458766,

        /// <summary>
        /// The UI values lie between 393217 and 393235 and are not contiguous, so check the whole
        /// group before picking a new number.
        /// </summary>
        UI_MinimumValue = 393217,
        UI_MaximumValue = 393218,
        UI_Value = 393219,
        UI_Minimize = 393222,
        UI_Maximize = 393223,
        UI_Vertival = 393232,
        UI_Items = 393225,
        UI_IntervalCount = 393233,
        UI_Selected = 393234,
        UI_Titled = 393235,


        //static_Range : 65536
        Uc_ExtendPoint = 0x10000,
        Uc_LinkSign = 0x10002,

        //Union Types
        CommunicationLine = 0,
        TextCanEdit = 35,
        Package_HeaderPosition = 196629,

        // Other names of the sequence commands above, used by the simulation and property parts.
        CreateMessage = Seq_CreateMessage,
        DeleteMessage = Seq_DeleteMessage,
        ReplyMessage = Seq_Reply,
        Name = Caption,

        // Commands named by the data-creation part: a property value goes to a compartment, the rest in a range of their own from 0x100001.
        ChangePropertyValue = Compartment,
        /// <summary>
        /// This hex block runs without a gap from 0x100001 to ProductTaggedValue at 0x10001F. The
        /// decimal block below continues it at 1048608 (0x100020).
        /// </summary>
        EvenEqual = 0x100001,
        LINE_TEXT = 0x100002,
        PROXY_PORT = 0x100003,
        THREE_LINE_COLOR = 0x100004,
        创建连线结束端文本 = 0x100005,
        创建连线起始端文本 = 0x100006,
        强刷子元素文本信息 = 0x100007,
        换行 = 0x100008,
        ActiveHyperlink = 0x100009,
        Color = 0x10000A,
        LINE = 0x10000B,
        LINE_END_NAME = 0x10000C,
        LINE_ICON = 0x10000D,
        LINE_START_NAME = 0x10000E,
        Multiplicity = 0x10000F,
        NODE_ICON_TEXT = 0x100010,
        NoPropertyRefrsh = 0x100011,
        Property = 0x100012,
        RefreshAggregationElementConnectors = 0x100013,
        RefreshDBProperyOfElement = 0x100014,
        RefreshVisual = 0x100015,
        SetElementItemProperty = 0x100016,
        SINGGLE_CLASS_COMPARTMENT = 0x100017,
        SpecialProperty = 0x100018,
        StereotypeCaption = 0x100019,
        刷新连接点文本 = 0x10001A,
        连接点图形 = 0x10001B,

        // Commands named by the property part's style triggers.
        Element = 0x10001C,
        Value = 0x10001D,
        Child = 0x10001E,
        // Named by the property grid editor.
        ProductTaggedValue = 0x10001F,

        // Named by the parts that use them.
        StereotypeDefinition = 1048608,
        Replace = 1048609,
        Attribute = 1048610,
        ModelElementPolygonDisplay = 1048611,
        AddMembersAttachText = Compartment,
        ATTRIBUTE = Attribute,
        Check = 1048613,
        Interrupt = 1048614,
        Compartments = 1048615,
        AcceptEventActionTiggerType = 1048616,
        StereotypeAndCompartment = 1048617,
        Abstract = 1048618,
        AGGREGATION_VALUE = 1048619,
        Direction = 1048620,
        DIRECTION = Direction,
        Model = 1048621,
        PortsInterface = 1048622,
        PropertyActiveDisplay = 1048623,
        PropertyLines = 1048624,
        ProvideInterfaceNotation = 1048625,
        RequireInterfaceNotation = 1048626,
        ACTIVE_HYPERLINK = 1048627,
        Active_SubMachine_Text = 1048628,
        ActiveState = 1048629,
        ActivityFlow = 1048630,
        ADD_CPRS = 1048631,
        ArrowDirection = 1048632,
        AttachText = 1048633,
        Custom_DataProperty_None = 1048634,
        DISPLAY = Stereotype, // the shape's stereotype names (013 BaseElement.UpdateStereotype)
        Entry = 1048636,
        InteractionFragment = 1048637,
        IS_EXTENSION_POINT = 1048638,
        Layout = 1048639,
        MapDirection = 1048640,
        MapPropertyRecordUpdate = 1048641,
        MapType = 1048642,
        MemberCount = 1048643,
        ModifyDirection = 1048644,
        OwnerRelation = 1048645,
        PartDivisionLine = 1048646,
        PortDirection = 1048647,
        Property_End_Stereotype = 1048648,
        Property_Start_Stereotype = 1048649,
        PropertyChange = 1048650,
        ProvidedElement = 1048651,
        ReferenceDataKind = 1048652,
        RefreshIntrface = 1048653,
        RequiredElement = 1048654,
        STYLE = 1048655,
        SubmachineType = 1048656,
        Symbol = 1048657,
        SynchCallMessage = 1048658,
        SynchMessage = 1048659,
        Theme = 1048660,
        TypeMain = 1048661,
        UpdateDashedStyleARSVariable = 1048662,
        UpdateExtendLabelText = 1048663,
        UpdateMessageElement = 1048664,
        UpdateSyncCallMessageStyle = 1048665,
        validationResult = 1048666,
        WithInTheRange = 1048667,
        值域逻辑显示 = 1048668,
        总参数更新 = 1048669,
        Active_Do_Text = 1048670,
        Active_Entry_Text = 1048671,
        Active_Exit_Text = 1048672,
        Active_Region_Text = 1048673,
        Active_StateInvariant_Text = 1048674,
        Active_Trigger_Text = 1048675,
        ActiveClass = 1048676,
        ActivityBar = 1048677,
        ActivityCount = 1048678,
        Add = 1048679,
        AddPort = 1048680,
        Anchor = 1048681,
        AssociationNavigability = 1048682,
        AssociationNavigabilityEnd = 1048683,
        AsynchCallMessage = 1048684,
        AsynchMessage = 1048685,
        AsynchMessage1 = 1048686,
        AsynchSignalMessage = 1048687,
        Attach = 1048688,
        AttachedElement = 1048689,
        CALL_BEHAVIOR_ACTION = 1048690,
        ClauseAdjustLifeline = 1048691,
        Composite = 1048692,
        CPR_LINE_STYLE = 1048693,
        Deferrable = 1048694,
        DisplayAllParams = Port, // the shape lays the items out as its ports
        DoActivity = 1048696,
        ElseClauseAdjustLifeline = 1048697,
        ErrorMark = 1048698,
        Exit = 1048699,
        ImageDisplayMode = 1048700,
        InactiveElementDisplayText = 1048701,
        InState = 1048702,
        Items = UI_Items, // the shape takes its list's items (012 SimComboBox.UpdatePropertyValue)
        KnobPosition = 1048704,
        Laels = 1048705,
        Lead_end_change = Line_ChangeTarget, // the line's target end moves to the element given
        LegendItem_Text = 1048707,
        LifeLineDisplay = 1048708,
        LifeLinePrintTitle = 1048709,
        LifeLineWidth = 1048710,
        Link = 1048711,
        MapPropertyItem = 1048712,
        Maximize = 1048713,
        MaximumValue = 1048714,
        Minimize = 1048715,
        MinimumValue = 1048716,
        /// <summary>
        /// This resolves through Name to Caption, so its value is 1.
        /// </summary>
        NAME = Name,
        OPAQUE_EXPRESSION_BODY = ACT_Text, // the action's body text (012 OpaqueAction.UpdatePropertyValue)
        OpaqueActionCaption = 1048718,
        OverviewImage = 1048719,
        Ownerreference = 1048720,
        PinAndAction = 1048721,
        PrependPort = 1048722,
        PreviousElementModify = Line_ChangeSource, // the line's source end moves to the element given
        PropertyTypeCompartment = 1048724,
        Rake = 1048725,
        ReferenceDataId = 1048726,
        REFRESH_BELONG_PACKAGE = 1048727,
        REFRESH_BORDER = 1048728,
        SaveState = 1048729,
        SetDiagramId = 1048730,
        SourceSymbol = 1048731,
        SoureDirection = 1048732,
        STATE_DO_ACTIVITY = 1048733,
        STATE_ENTRY = 1048734,
        STATE_EXIT = 1048735,
        StateInvariant = 1048736,
        SubordinateComponent = 1048737,
        TagContent = 1048738,
        TaggedValueBottom = Compartment,
        TargetDirection = 1048740,
        TargetSymbol = 1048741,
        Template = 1048742,
        TemplatePart = 1048743,
        TopColorLabel = 1048744,
        UpdateAsyncCallMessageStyle = 1048745,
        UpdateAsyncSignalMessageStyle = 1048746,
        UpdateCreateMessageStyle = 1048747,
        UpdateDeleteMessageStyle = 1048748,
        UpdateEndLabelText = 1048749,
        UpdateReplyMessageStyle = 1048750,
        UpdateStartLabelText = 1048751,
        Vertical = 1048752,
        VerticalValue = 1048753,
        Within = 1048754,
        标题 = 1048755,
        格式描述 = 1048756
    }

    /// <summary>
    /// 2级图形刷新指令
    /// </summary>
    public enum MapRefreshSecondType
    {
        None = 0,
        /// <summary>
        /// These values run from 1001 to 1019, then Slot and ExtensionPoint take 1030 and 1031.
        /// Some of them are shared by aliases further down.
        /// </summary>
        Property = 1001,
        Port = 1002,
        Reception = 1003,
        Operation = 1004,
        EnumerationLiteral = 1005,
        Constraints = 1006,
        TaggedValue = 1007,
        PartProeprty = 1010,//属性部件
        RefProperty = 1011,//属性引用
        ConstraintProperty = 1012,
        FlowProperty = 1013,
        ValueProperty = 1014,
        FullPort = 1015,
        ProxyPort = 1016,
        ConstraintParam = 1017, //约束参数节点显示于《约束块》图标
        Measurement = 1018,
        FlowPort = 1019,
        Slot=1030,
        ExtensionPoint=1031,

        /// <summary>
        /// This has the same number as MapRefreshFirstType.Structpartment (262145), so the two
        /// compare equal once converted to int.
        /// </summary>
        Structure = 262145,

        /// <summary>
        /// Casting between the two enums maps by number, not by name. Caption (1) and Stereotype
        /// (2) match their first-level namesakes, but MapRefreshFirstType.Multiplicity (0x10000F)
        /// does not become Multiplicity (7).
        /// </summary>
        Caption = 1,
        Multiplicity = 7,
        Attributes = 32,
        Stereotype = 2,

        // Other names used by the higher parts: no second-level type, and the attribute
        // (property) compartment.
        NONE = None,
        /// <summary>
        /// NONE, Default and Normal are all 0 together with None, so they cannot be told apart at
        /// run time.
        /// </summary>
        Default = None,
        Attribute = Property,
        Normal = None,
        多重性 = Multiplicity,

        // Second-level types named by the data-creation part: a requirement's id is a tagged value, the rest from 2002.
        ChangeStereotypeRequirementId = TaggedValue,
        /// <summary>
        /// These values run from 2002 to 2012 with no gap, counting ShowContent and
        /// ChangeProductTaggedValue below.
        /// </summary>
        DIRECTION = 2002,
        LINE_STYLE = 2003,
        REFRESH_NAME = 2004,
        ReloadSemanticProperty = 2005,
        参与者文本 = 2006,
        强制刷新 = 2007,
        LayOutRelGeneProp = 2008,
        REFRESH_COMPARTMENT = 2009,
        TEXT = 2010,
        // Named by the property part's line style trigger.
        ShowContent = 2011,
        // Named by the property grid editor.
        ChangeProductTaggedValue = 2012,

        // Named by the parts that use them.
        FullTextDisplayModel = 262146,
        Update = 262147,
        Name = 262148,
        Visible = 262149,
        Add = 262150,
        VerifyStyle = 262151,
        LocalReferto = 262152,
        NAVIGABLE_ROLE = 262153,
        Common = 262154,
        TaggedValue_Text = TaggedValue,
        ArrowDirection = 262156,
        Change = 262157,
        ClassifierName = 262158,
        Constraint = 262159,
        PropertyValueUpdate = 262160,
        Refresh = 262161,
        SymbolStyle = 262162,
        Tag = 262163,
        TimeEventDisplayModel = 262164,
        Void = 262165,
        Base = 262166,
        DisplayAllPorts = 262167,
        ELementExtendAttribute = 262168,
        /// <summary>
        /// This equals Slot (1030), so it cannot be told apart from Slot after the value is stored.
        /// </summary>
        InstanceSlotText = Slot,
        Namespace = 262170,
        NavigableEnds = 262171,
        Nothing = 262172,
        Ownerreference = 262173,
        PropertyA = 262174,
        PropertyChange = 262175,
        SymbolAttribute = 262176,
        TaggedValueSetting = TaggedValue,
        ValidationResult = 262178
    }
}
