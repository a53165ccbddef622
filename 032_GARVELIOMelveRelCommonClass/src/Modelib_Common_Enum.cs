using System;

namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    ///AttachIDChangedNoticeState
    /// </summary>   
    public enum AttachIDChangedNoticeState
    {
        NoNotice = 0,  //无备份，无通知
        OnlyCompositeStructure = 1,  //仅复合结构一级，有备份，无通知
        Notice = 2  //有通知，有备份
    }

    /// <summary>
    ///ChangeSelectionState
    /// </summary>
    public enum ChangeSelectionState
    {
        Normal = 0,  //正常
        Accepted = 1, //通过
        Rejected = 2, //不通过
        // Other names of the states above.
        UnChange = Normal,
        Selected = Accepted,
        NotSelected = Rejected
    }

    /// <summary>
    /// Both is its own bit (4), not Source | Target, which gives 3, so Both must be tested
    /// separately.
    /// </summary>
    [Flags]
    public enum CompareSource
    {
        /// <summary>
        /// 普通
        /// </summary>
        Normal = 0,
        /// <summary>
        /// 原版
        /// </summary>
        Source = 1,
        /// <summary>
        /// 比较
        /// </summary>
        Target = 2,
        /// <summary>
        /// 原版和比较
        /// </summary>
        Both = 4
    }

    /// <summary>
    /// CriteriaItemType
    /// </summary>   
    public enum CriteriaItemType
    {
        Undefined = 0,  
        Relation = 1, 
        Property = 2, 
        MetaChain = 3, 
        Multiple = 4,
        /// <summary>
        /// 关系 and 属性 are separate values (5, 6), not aliases of Relation (1) and Property (2).
        /// </summary>
        关系 = 5,
        属性 = 6,
        // Other names of Relation, Property and MetaChain (元链接至目标).
        relationship = Relation,
        property = Property,
        propertyToOwner = MetaChain,

        // Named by the parts that use them.
        Attribute = 7,
        Class = 8,
        Condition = 9,
        CustomProperty = 10,
        DataItem = 11,
        DynamicConnection = 12,
        ELEMT2ATTR = 13,
        ELEMT2CLASSEREL = 14,
        ELEMT2ELMT = 15
    }

    /// <summary>
    /// DataOperate
    /// </summary>
    public enum DataOperate
    {
        Add = 0,
        Update = 1,
        Delete = 2,
        Copy = 3,
        // Other names of the operations above.
        Modify = Update,
        Deleted = Delete,
        Remove = Delete
    }

    /// <summary>
    ///DifferentType
    /// </summary>
    public enum DifferentType
    {
        Normal = 0,  //正常
        Add = 1, //增加
        Delete = 2, //删除
        Modify = 3, //变化
        // Other names of the kinds above.
        Default = Normal,
        Same = Normal,
        Remove = Delete,
        Subtraction = Delete,
        PropertyValue = Modify,
        新增 = Add,
        删除 = Delete,
        修改 = Modify
    }

    /// <summary>
    /// 方向类型
    /// </summary>
    [Serializable]
    public enum DirectionType
    {
        /// <summary>
        /// Serializable with explicit numbers; keep them fixed so stored directions read back the
        /// same.
        /// </summary>
        DIRECT = 0, // 直

        OPPOSITE = 1, // 反

        BOTH = 2, // 双向

        // Other names of the directions above: source to target (源到目标), target to source
        // (目标到源) and both ways (双向).
        source = DIRECT,
        Forward = DIRECT,
        row_to_col = DIRECT,
        target = OPPOSITE,
        Backward = OPPOSITE,
        col_to_row = OPPOSITE,
        both = BOTH,
        BiDirect = BOTH
    }

    /// <summary>
    /// Members follow DragPosition in the same order, so both share the numbers None = 0 through
    /// After = 3.
    /// </summary>
    public enum DragInsertPosition
    {
        None,     // 不允许插入
        AsChild,  // 作为子节点插入
        Before,   // 在目标节点之前插入
        After,    // 在目标节点之后插入
        // Other names of the positions above.
        In = AsChild,
        Above = Before,
        Below = After
    }

    /// <summary>
    /// DragNodeType
    /// </summary>
    public enum DragNodeType
    {
        None,//无
        SingleNode,//单节点
        MultiNode,//多节点
        ModelibNode,//3d模型节点

        // Named by the parts that use them.
        DirectoryStrucTree = 4,
        DirectoryTree = 5,
        ManyNode = 6,
        ModelEntity = 7,
        // A library item dragged onto a diagram: GetDragInfo names it ModelEntity, the drop's check Modelib, the drop TemplateModelib.
        Modelib = ModelEntity,
        ModelTreeMultipleNode = 9,
        ModelTreeNode = 10,
        OnlyOneNode = 11,
        OtherNode = 12,
        TemplateModelib = ModelEntity
    }

    public enum DragPosition
    {
        None,     // 无放置目标
        AsChild,  // 作为子节点
        Before,   // 放置在目标节点之前
        After     // 放置在目标节点之后
    }

    /// <summary>
    /// 元素分类类型
    /// </summary>
    public enum ElementClassType
    {
        PropertyManager = 0, //属性属性管理
        ElementListProperty, //节点列表属性类型
        StringProperty, //字符串属性
        NumberProperty, // 数值属性
        BooleanProperty, // 布尔属性
        ChoiceProperty,//选项属性
        ElementProperty, //节点属性
        // Value kinds of legend property tests, appended so the numbers above stay.
        default_,
        integer_real,
        boolean,
        combo_box,
        single_choice_box,
        multiple_choice_and_table,
        Diagram,
        ID
    }

    public enum ElementConditionType
    {
        ElementType = 0, // 元素类型
        Property // 属性
    }

    /// <summary>
    /// 枚举数据类型
    /// </summary>
    public enum EnumDataType
    {
        /// <summary>
        /// Later members take implicit values by position, so Element is 1 and BHGuider is 13;
        /// inserting a member shifts every later value.
        /// </summary>
        None = 0, // 什么也不是
        Element, // 元素
        Diagram, // 图表
        Relation, // 依赖关系
        Package, // 目录
        Virtual, // 虚拟目录
        Hyperlink, // 超级链接
        Matrix, // 矩阵
        Table, // 数据表
        Project,// 项目
        RelationMap,//关联图
        Gantt,//甘特图
        UAFGrid,//UAFGrid
        BHGuider,//不可逆转图
        // Kinds named by the callers, appended so the numbers above stay.
        MapSet,//图集
        MapUnit,//图中单元
        BusinessModel,//业务模型
        SubProject,//子项目
        SubTable,//子表
        TableMatrix,//表格矩阵
        Work,//工作
        MSGraph,//MS图表
        Attachment,//附件
        CombinedFragment,//片段块
        Binding,//标记值
        Classifier,//分类器
        Attribute,//属性
        Port,//端口
        Method,//操作
        Repository,//模型库
        IdValueTag,//id值标记
        图元,//图中节点引用
        画布对象,//画布对象
        视口,//视口
        // Kinds the model tree names, appended so the numbers above stay.
        UMLClass,//UML类
        UMLPackage,//UML包
        UCBehavior,//用例行为
        EventBehavior,//事件行为
        Instance,//实例
        MessageType,//消息类型
        Chart,//图
        Stage,//阶段
        Family,//族
        Form,//表单
        Flow,//流程
        Situation,//情景
        Usecase,//用例
        Match,//匹配
        呈现,//呈现
        接口,//接口
        IndependentRelation,//独立关系
        PSM,//PSM
        RSM,//RSM
        VSM,//VSM
        ActiveDomainPropertyTreeNode,//活动域属性树节点
        // Other names of the kinds above.
        Unkown = None,
        暂无 = None,
        Node = Element,
        Relationship = Relation,
        RelationShip = Relation,
        Link = Relation,
        WireLine = Relation,
        DIAGRAMLINE = Relation,
        关系 = Relation,
        Folder = Package,
        Map = Diagram,
        Grid = Diagram,//视图 (UAF_GRID)
        DiagramMap = Diagram,
        图表 = Diagram,
        图集 = MapSet,
        DT_Matrix = Matrix,
        DataTable = Table,
        CustomTable = Table,
        RelationalMap = RelationMap,
        GanttChart = Gantt,
        数据 = Element,
        模型 = Package,
        连接 = Relation,
        图形 = Diagram,
        标记值 = Binding,
        Model = BusinessModel,//业务模型（以BusinessModel形式保存）
        Customization = MapSet,//定制（以MapSetModel形式保存）

        // Named by the parts that use them.
        Construction = 56,
        DTRelaiton = 57,
        EnumerableCollection = 58,
        _图 = 59,
        ActionUsage = 60,
        AssembleDiagram = 61,
        AuditReport = 62,
        Block = 63,
        BOMMatrix = 64,
        ComAtteDgm = 65,
        Component = 66,
        CONNECTION_POINT_REFERENCE = 67,
        ConstraintUsage = 68,
        datatype = 69,
        DiagramComparer = 70,
        FILE = 71,
        InteractionUsage = 72,
        MAP_DATA_SET = 73,
        MetaAbstract = 74,
        MetaClass = 75,
        metadata_item = 76,
        MetaDiagram = 77,
        MetaOperation = 78,
        MetaType = 79,
        PhysicalMatrix = 80,
        RelationElement = 81,
        ReviewTable = 82,
        SET_DATA = 83,
        StaticDgm = 84,
        StructDgm = 85,
        TABLE_MATRIX = 86,
        TableAndTree = 87,
        TechnologyMatrix = 88,
        TextDgm = 89,
        TraceabilityMatrix = 90,
        Transmission = 91,
        UILayout = 92,
        VariantMatrix = 93,
        二维图 = 94,
        制品 = 95,
        属性 = 96
    }

    /// <summary>
    /// 语义形式类型
    /// </summary>
    [Serializable]
    public enum ExpressionType
    {
        /// <summary>
        /// Explicit numbers for a serializable enum; a new kind should take the next free number,
        /// 8.
        /// </summary>
        relationExpressionSpecification = 0,// 关系表达式规范

        dslRelationExpressionSpecification = 1,

        interpretElementExpressionSpecification = 2,// 解释元素表达式规范

        propertyExpressionSpecification = 3,// 属性表达式规范

        makeInlineExpressionSpecification = 4,// 制作内联表达式规范

        metaChainExpressionSpecification = 5,

        tagExpressionSpecification = 6,

        associationExpressionSpecification = 7,// 关联表达式规范

        // Named by the parts that use them.
        ElementExpression = 8,
        elementExpressionSpecification = 9,
        featureExpressionSpecification = 10,
        stereotypeExpressionSpecification = 11,
        explicit_setting = 12,
        focusExpressionSpecification = 13,
        property = 14,
        SequenceExpressionSpecification = 15,
        binding = 16,
        call = 17,
        unspecifiedFeatureExpressionSpecification = 18
    } // 枚举结束
}
