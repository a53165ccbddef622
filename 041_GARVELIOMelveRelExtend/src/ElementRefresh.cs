using MelveRel.AppFrame.Core.Extends;

namespace GARVELIO.MelveRel.Extend
{
    public struct CompartmentType
    {
        public CompartmentType(int t, string n, string s, string o, string cn = "", bool e = true)
        {
            Type = t;
            Name = n;
            // An empty cn makes CompartName fall back to Name, so callers pass cn only when the
            // displayed compartment name differs.
            CompartName = cn == "" ? n : cn;
            // Both the schema and the owning schema go through ToSchemaId, so raw strings passed
            // in are stored in converted form.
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
    /// Values are explicit and grouped by high bits rather than declaration order. For example,
    /// 0x40000 (262144) holds compartment commands, 0x60000 holds UI, 0x70000 holds sequence, and
    /// 0x80000 and 0x90000 hold activity and state. Keep new members inside their group's range.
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
        /// <summary>
        /// This value sits in the 262144 compartment group even though it is declared among the
        /// low-numbered commands.
        /// </summary>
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
        /// 262144 is 0x40000, the upper bound of the requirement range noted below and the base of
        /// the compartment group.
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
        ST_EntryBehavior = 589824,
        ST_ExitBehavior = 589826,
        ST_DoBehavior = 589825,
        ST_DelayTrigger = 589830,
        ST_InnerConvert = 589831,
        ST_Region = 589828,
        ST_SubStateSymobl = 589829,

        /// <summary>
        /// Sequence commands use base 0x70000 (458752), so 458758 is offset 6.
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
        /// UI commands use base 0x60000 (393216), so UI_MinimumValue is offset 1.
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
        /// <summary>
        /// 196629 is 0x30000 plus 21.
        /// </summary>
        Package_HeaderPosition = 196629,

        // Other names of the sequence commands above, used by the simulation and property parts.
        CreateMessage = Seq_CreateMessage,
        DeleteMessage = Seq_DeleteMessage,
        ReplyMessage = Seq_Reply,
        Name = Caption,

        // Commands named by the data-creation part, in a range of their own from 0x100000.
        ChangePropertyValue = 0x100000,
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
        ProductTaggedValue = 0x10001F
    }

    /// <summary>
    /// 2级图形刷新指令
    /// </summary>
    public enum MapRefreshSecondType
    {
        None = 0,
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

        Structure = 262145,

        /// <summary>
        /// Caption and Stereotype reuse the first-level values 1 and 2, so the two enums must not
        /// be compared or cast into each other.
        /// </summary>
        Caption = 1,
        Multiplicity = 7,
        Attributes = 32,
        Stereotype = 2,

        // Other names used by the higher parts: no second-level type, and the attribute
        // (property) compartment.
        NONE = None,
        Default = None,
        Attribute = Property,
        Normal = None,
        多重性 = Multiplicity,

        // Second-level types named by the data-creation part, from 2001.
        ChangeStereotypeRequirementId = 2001,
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
        ChangeProductTaggedValue = 2012
    }
}
