using System;

namespace MelveRel.AppFrame.Interface
{

    /// <summary>
    /// 元数据类型（标记）
    /// </summary>
    public enum MetaDataType
    {
        /// <summary>
        /// None, the first member, is the default value 0.
        /// </summary>
        None,
        Boolean,
        Integer,
        Real,
        String,
        UnlimitedNatural,
        Complex,
        Enumeration,
        Specification,
        PrimitiveType,
        DataType,
        ValueType,
        Metaclass,
        Stereotype,
        Type,
        // Other names of the kinds above.
        Bool = Boolean,
        Int = Integer,
        Float = Real,
        Enum = Enumeration,
        SignalDataType = ValueType,
        DataItem = Metaclass,
        Default = None,
        // Kinds named by the callers, each a value of its own after Type (14).
        Artifact = 15,
        Blueprint = 16,
        MethodParameter = 17,
        // The property kinds that the simulation data service tells apart (a value typed by a
        // part, a reference or a value), and the kinds a typed element (class, block, instance)
        // counts as, which GetMetaDataType gives as Type. Boolean, Integer, Real, String,
        // Enumeration and Specification get no further names here: their ToString() is the editor
        // control type (TableSlotValueEditor), and every added member can change which of a
        // value's names ToString() returns (see EnumNameTests).
        Value = 18,
        UserRef = 19,
        Part = Type,
        Ref = Type,
        Instance = Type,

        // Named by the parts that use them.
        BOOLEAN = 43,
        ENUMERATION = 44,
        ExistingFile = 20,
        Pin = 21,
        Primitive = 22,
        Box = 23,
        Element = 24,
        Object = 25,
        Task = 26,
        Time = 27,
        ANYURI = 28,
        BOOL = 45,
        Character = 29,
        ElementReference = 30,
        ENUM = 46,
        EnumerationLiteral = 31,
        Expression = 32,
        FLOAT = 47,
        Hex = 33,
        InstanceSpecification = 34,
        INT = 48,
        IntegerLiteral = 35,
        INTERGER = 36,
        Property = 37,
        REAL = 49,
        RealLiteral = 38,
        STRING = 50,
        StringLiteral = 39,
        Unknown = 40,
        ValueSpecification = 41,
        Void = 42
    }

    /// <summary>
    /// 数据项投影模型
    /// </summary>
    [Serializable]
    public enum DataItemState
    {
        /// <summary>
        /// 正常
        /// </summary>
        Normal = 0,
        /// <summary>
        /// 仅限内部使用的数据项
        /// </summary>
        Internal = 0x0001,
        /// <summary>
        /// 被其它元模型环境共用
        /// </summary>
        Share = 0x0002,
        /// <summary>
        /// 数据模型投影已经载入。
        /// 主要用于数据模型裁剪，标记需要直接载入的第一批数据项
        /// 同时用于被其他模型载入标记，防止重复载入
        /// </summary>
        Imported = 0x0004,
        /// <summary>
        /// 被引用次数
        /// </summary>
        Referenced = 0x0008,
        /// <summary>
        /// 不可见（模型元素的约束元素不可见）
        /// </summary>
        Invisible = 0x0010,
        /// <summary>
        /// 该数据项允许进行任何操作
        /// </summary>
        Unlocked = 0x0020,

        /// <summary>
        /// 该数据项已使用
        /// 
        /// </summary>
        Used = 0x0040,
        /// <summary>
        /// 该数据项未载入
        /// </summary>
        UnLoad = 0x0080,

        /// <summary>
        /// 
        /// 被冻结的结果数据，不被导出
        /// 
        /// </summary>
        Encapsulated = 0x0100,
        /// <summary>
        /// 已打开（非默认）的数据项/属性
        /// </summary>
        Opened = 0x0200,
        // States named by the callers, each on its own bit.
        /// <summary>
        /// 已评审通过（ORM）
        /// </summary>
        Agreed = 0x0400,
        /// <summary>
        /// 随项目存储的数据
        /// </summary>
        ProjectStored = 0x0800,
        /// <summary>
        /// 团队模式下未解包下载的数据
        /// </summary>
        UnPackDownload = 0x1000,
        /// <summary>
        /// 树节点状态：新建、编辑、删除、修改、继承
        /// </summary>
        New = 0x2000,
        Edit = 0x4000,
        Delete = 0x8000,
        Modify = 0x10000,
        Inherit = 0x20000,
        /// <summary>
        /// 偏离（树节点状态）
        /// </summary>
        Deviated = 0x40000,
        /// <summary>
        /// 虚拟节点（树节点状态）
        /// </summary>
        Virtual = 0x80000,
        /// <summary>
        /// 资源数据项（树节点状态）
        /// </summary>
        RESOURCE = 0x100000,
        /// <summary>
        /// 作为关系边显示的属性（树节点状态）
        /// </summary>
        PROPERTY_AS_RELATION_EDGE = 0x200000,
        // Other names of the states above.
        None = Normal,
        NORMAL = Normal,
        Default = Normal,
        DataState_Normal = Normal,
        Unmodified = Normal,
        Unaltered = Normal,
        KNEW = New,
        Modified = Modify,

        // Named by the parts that use them.
        Add = 4194304,
        Attached = 8388608,
        Do = 16777216,
        Locked = 33554432,
        NotMatched = 67108864
    }



    /// <summary>
    /// 元数据-标记使用目的
    /// </summary>
    public enum PurposeType
    {
        /// <summary>
        /// 常规
        /// </summary>
        None,
        /// <summary>
        /// 控制选择项，用于输入向导的控制选则
        /// </summary>
        ControlFilling,
        /// <summary>
        /// 数据获取，用于输入向导的数据获取
        /// </summary>
        DataAcquisition,
        /// <summary>
        /// 建议值
        /// </summary>
        SuggestedValue,
    }

    /// <summary>
    /// 数据类型：
    /// </summary>
    public enum DataCategory
    {
        None,
        /// <summary>
        /// 元模型元素
        /// </summary>
        Element,
        /// <summary>
        /// 元模型关系
        /// </summary>
        Relation,
        /// <summary>
        /// 元模型的可视化容器-图
        /// </summary>
        Diagram,
        /// <summary>
        /// 元模型的可视化容器-表
        /// </summary>
        Table,
        /// <summary>
        /// 元模型的可视化容器-矩阵
        /// </summary>
        Matrix,
        /// <summary>
        /// Has no summary; it sits between Matrix and Report, so inserting a member before it would
        /// renumber Report and Gantt.
        /// </summary>
        RelationMap,
        /// <summary>
        /// 元模型的可视化容器-格式化报表
        /// </summary>
        Report,
        /// <summary>
        /// 
        /// 元模型的可视化容器-甘特图
        /// </summary>
        Gantt,
        // Other names of the categories above.
        COMMON_Property = Element,
        COMMON_Relation = Relation,
        COMMON_Diagram = Diagram,
        COMMON_Table = Table,
        COMMON_Matrix = Matrix,
        COMMON_RelationMap = RelationMap,
        COMMON_Report = Report,
        COMMON_Gantt = Gantt,
        UNION_Primitive = None,
        // A map set (MapSetModel) is a diagram.
        MapSet = Diagram,
        // Categories named by the callers, each a value of its own after Gantt (8).
        Classifier = 9,
        Property = 10,
        Port = 11,
        Operation = 12,
        Repository = 13,
        DSM_NodeRef = 14,
        DSM_TagdValue = 15,
        DSM_CanvasObject = 16,
        DSM_Viewport = 17,
        // DSM_ names of the element, relation and diagram categories above.
        DSM_DataItem = Element,
        DSM_Relation = Relation,
        DSM_Diagram = Diagram,

        // Named by the parts that use them; as the criteria editors use them, Schema is the element kinds, SchemaData the relation kinds; DataView, an owned view, the diagrams.
        Schema = Element,
        SchemaData = Relation,
        AppliedStereotype = 20,
        DataView = Diagram
    }

    /// <summary>
    /// 定义数据项的操作类型
    /// </summary>
    [Serializable]

    public enum DataOpertationTypes
    {

        /// <summary>
        /// 添加数据项
        ///</summary>
        AddDataItem = 0x0001,
        /// <summary>
        /// 更新数据项
        /// </summary>
        UpdateDataItem = 0x0002,
        /// <summary>
        /// 删除数据项
        /// </summary>
        DeleteDataItem = 0x0004,

        /// <summary>
        /// 添加关系
        /// </summary>
        AddDataRelation = 0x0008,
        /// <summary>
        /// 更新关系
        /// </summary>
        UpdateDataRelation = 0x0010,
        /// <summary>
        /// 删除关系
        /// </summary>
        DeleteDataRelation = 0x0020,
        /// <summary>
        /// 添加UI节点
        /// </summary>
        AddElementItem = 0x0040,
        /// <summary>
        /// 更新UI节点
        /// </summary>
        UpdateElementItem = 0x0080,
        /// <summary>
        /// 删除UI节点
        /// </summary>
        DeleteElementItem = 0x0100,
        /// <summary>
        /// 选择指定节点
        /// </summary>
        SelectNode = 0x0200,

        /// <summary>
        /// 选择指定元模型关系图上的元素
        /// </summary>
        SelectMapElement = 0x0400,
        /// <summary>
        /// 打开元模型关系图
        /// </summary>
        OpenMap = 0x0800,
        /// <summary>
        /// 关闭元模型关系图
        /// </summary>
        CloseMap = 0x1000,
        // Other names of the operations above.
        ModifyDataItem = UpdateDataItem,
        AddRelation = AddDataRelation,
        ModifyElementItem = UpdateElementItem,
    }


    /// <summary>
    /// 控制可视性模式
    /// </summary>
    [Serializable]
    public enum ControlVisibility
    {
        /// <summary>
        /// 不可见
        /// </summary>
        NotVisible,
        /// <summary>
        /// 标准
        /// </summary>
        Standard,
        /// <summary>
        /// 专家
        /// </summary>
        Expert,
        /// <summary>
        /// 隐藏
        /// </summary>
        Hide = 0x0004
    }

    /// <summary>
    /// 特性类别
    /// </summary>
    public enum FeatureType
    {
        /// <summary>
        /// None is 0 and ReadOnly is 1, so Derived (2) and Ordered (4) can be OR-ed together as
        /// flags.
        /// </summary>
        None,
        /// <summary>
        /// 只读
        /// </summary>
        ReadOnly,
        /// <summary>
        /// 衍生
        /// </summary>
        Derived = 0x0002,
        /// <summary>
        /// 有序
        /// </summary>
        Ordered = 0x0004,

    }

}
