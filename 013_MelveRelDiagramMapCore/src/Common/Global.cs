using Avalonia;
using System;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 鼠标操作
    /// </summary>
    public enum MouseOper
    {
        /// <summary>
        /// Zero is the idle value, so a default-initialised field means no mouse operation is in
        /// progress.
        /// </summary>
        None = 0,
        /// <summary>
        /// 拖拽画布
        /// </summary>
        DragCanvas = 1,
        /// <summary>
        /// 增加空间
        /// </summary>
        IncreaseSpace = 2,
        /// <summary>
        /// 减少空间
        /// </summary>
        DecreaseSpace = 3,
        /// <summary>
        /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
        /// above keep their numbers.
        /// </summary>
        MoveLeftTop = 4,

        // Named by the parts that use them. Normal (053's editable diagram) and ReadWrite (an editable relation map)
        // grant every permission, as Full does.
        DragAll = 5,
        Select = 6,
        CompactSet = 7,
        ExpandSet = 8,
        Selected = 9
    }

    /// <summary>
    /// 鼠标状态
    /// </summary>
    public enum MouseState
    {
        /// <summary>
        /// Zero means no mouse state. The values are separate states, not bit flags: MouseDownMove
        /// (3) is its own state and is not MouseDown (1) OR MouseMove (2) tested bitwise.
        /// </summary>
        None = 0,
        MouseDown = 1,
        MouseMove = 2,
        MouseDownMove = 3,
        MouseUp = 4,
        MouseDoubleClick = 5,
        /// <summary>
        /// Down and Click are other names for MouseDown, the press the canvas raises. Used by the
        /// diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values above keep
        /// their numbers.
        /// </summary>
        Down = MouseDown,
        Click = MouseDown,
    }

    /// <summary>
    /// 移动方向
    /// </summary>
    public enum MoveDirectionType
    {
        /// <summary>
        /// Values are paired by axis. The low bit marks vertical (Up 1, Down 17) versus horizontal
        /// (Left 0, Right 16), and bit 16 marks the positive direction (Down, Right). Changing one
        /// value breaks that pairing for any code that tests these bits.
        /// </summary>
        Up = 1,
        Down = 17,
        Left = 0,
        Right = 16,
        /// <summary>
        /// Space moves across a container. They keep the bit scheme above (low bit vertical, bit 16
        /// positive) in their own range from 32 up. Used by the diagram elements of
        /// MelveRel.DiagramMap.GarleRen; appended so the values above keep their numbers.
        /// </summary>
        UpForHor = 33,
        DownForHor = 49,
        UpForVer = 65,
        DownForVer = 81,
        Right_To_Left = 96,
        Left_To_Right = 112,
    }

    /// <summary>
    /// 操作类型
    /// </summary>
    public enum OperType
    {
        /// <summary>
        /// Values are distinct, not flags, so one operation cannot be both an add and an update.
        /// </summary>
        Add = 0,
        Update = 1,
        Delete = 2,
        /// <summary>
        /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
        /// above keep their numbers.
        /// </summary>
        Edit = 3,
        Insert = 4,
        Remove = 5,
        Create = 6,
        New = 7,
        Set = 8,
        // No operation: the element is only refreshed.
        None = 9,
        NONE = None,

        // Named by the parts that use them.
        Modify = 10,
        modify = Modify,
        delete = Delete,
        add = Add,
        MapDelete = 11,
        Void = 12,
        ADD = Add,
        Added = 13,
        AttachPort = Add, // a port laid out on its shape (MapRefreshFirstType.Port adds the Add items)
        Clear = 15,
        Del = 16,
        Deleted = 17,
        Refresh = 18,
        Reload = 19,
        REMOVE = Remove,
        SetEveMapElement = 20
    }

    /// <summary>
    /// 最佳尺寸类型
    /// </summary>
    public enum OptimalSizeType
    {
        /// <summary>
        /// Zero means no optimal-size request. The other values are mutually exclusive modes.
        /// </summary>
        None = 0,
        DragPoint = 1,
        DragUp = 2,
        Nature = 3,
        /// <summary>
        /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
        /// above keep their numbers.
        /// </summary>
        Default = 4,
        Width = 5,
        OnlyText = 6,
        HeadPart = 7,
        Normal = 8,
        OnlyDisplayElement = 9,
        ShowAll = 10,
        All = 11,
        Property = 12,
        SameWidthAndHeight = 13,
        TextOptimal = 14,
    }

    /// <summary>
    /// 权限类型
    /// </summary>
    [Flags]
    public enum PermissionType
    {
        /// <summary>
        /// Flags enum, so one value can hold several permissions. For example, Read | Update = 5
        /// and Read | Create | Update | Delete = 15. Test each permission with HasFlag or a bit
        /// mask, not ==. None (0) grants nothing and HasFlag(None) is always true.
        /// </summary>
        None = 0,
        Read = 1,
        Create = 2,
        Update = 4,
        Delete = 8,
        /// <summary>
        /// Every permission. Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended
        /// so the values above keep their numbers.
        /// </summary>
        Full = Read | Create | Update | Delete,
        /// <summary>
        /// Read-only, as the diagram comparer shows both diagrams: the same grant as Read.
        /// </summary>
        Readonly = Read,

        // Named by the parts that use them.
        Reviewer = 16,
        ReadOnly = Readonly,
        BaseReadable = 32,
        Null = 64,
        ReadonlyShowAll = 128,
        Commandable = 256,
        Normal = Full,
        OnlyRead = 1024,
        ReadWrite = Full,
        SimulationUI = 4096
    }

    /// <summary>
    /// 点类型
    /// </summary>
    public enum PointType
    {
        ScenPs = 0,
        ElemPs = 1,
    }

    /// <summary>
    /// 端口连接类型
    /// </summary>
    public enum PortAttachType
    {
        /// <summary>
        /// Values are distinct modes, not flags.
        /// </summary>
        Out = 0,
        Inner = 1,
        Half = 2,
        /// <summary>
        /// 可附着在父图形任意一边
        /// </summary>
        AnySide = 3,
        /// <summary>
        /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
        /// above keep their numbers.
        /// </summary>
        Reference = 4,
    }

    /// <summary>
    /// 端口引脚类型
    /// </summary>
    public enum PortPinType
    {
        /// <summary>
        /// Zero means the port has no pin.
        /// </summary>
        None = 0,
        Long = 1,
        Short = 2,
    }

    /// <summary>
    /// 端口类型
    /// </summary>
    public enum PortType
    {
        /// <summary>
        /// 矩形
        /// </summary>
        Rectangle = 0,
        /// <summary>
        /// 圆形
        /// </summary>
        Circle,
    }

    /// <summary>
    /// 方位
    /// </summary>
    public enum PositionAllType
    {
        /// <summary>
        /// Center is 0. The eight outer positions run clockwise from Left (1) to LeftBottom (8), so
        /// the opposite side is ((v - 1 + 4) % 8) + 1; for example, Left 1 gives Right 5 and
        /// LeftTop 2 gives RightBottom 6. Reordering the members breaks that arithmetic.
        /// </summary>
        Center = 0,
        Left = 1,
        LeftTop = 2,
        Top = 3,
        RightTop = 4,
        Right = 5,
        RightBottom = 6,
        Bottom = 7,
        LeftBottom = 8,
    }

    /// <summary>
    /// 线段类型
    /// </summary>
    public enum SegmentType
    {
        /// <summary>
        /// Values are distinct segment shapes, not flags.
        /// </summary>
        Line = 0,
        HalfCircle = 1,
        Angle = 2,
    }

    /// <summary>
    /// 设置尺寸类型
    /// </summary>
    public enum SetSizeType
    {
        /// <summary>
        /// Zero means no size change is pending.
        /// </summary>
        None = 0,
        DragUp = 1,
        Do = 2,
        /// <summary>
        /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
        /// above keep their numbers.
        /// </summary>
        Default = 3,
        Both = 4,
        Set = 5,
        Height = 6,
        Max = 7,
        SetAll = 8,

        // Named by the parts that use them.
        AUTO = 9,
        DEFAULT = Default
    }

    /// <summary>
    /// 标准点类型
    /// </summary>
    public enum StandardPointType
    {
        /// <summary>
        /// Zero means no standard point applies.
        /// </summary>
        None = 0,
        Center = 1,
        Start = 2,
        End = 3,
        /// <summary>
        /// 连线起点端（即 Start）
        /// </summary>
        LineInputEndPoint = Start,
        /// <summary>
        /// 连线终点端（即 End）
        /// </summary>
        LineOutputEndPoint = End,
        /// <summary>
        /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
        /// above keep their numbers.
        /// </summary>
        Default = 4,

        // Named by the parts that use them.
        SourceName = 5,
        TargetName = 6
    }

    /// <summary>
    /// 构件位置类型
    /// </summary>
    public enum StereotypeLocType
    {
        /// <summary>
        /// Element (0) is the default, so an unset value refers to the element rather than to a
        /// line end.
        /// </summary>
        Element = 0,
        Start = 1,
        End = 2,
        /// <summary>
        /// 连线起点端下方（即 Start）
        /// </summary>
        LineInputEndPointBottom = Start,
        /// <summary>
        /// 连线终点端下方（即 End）
        /// </summary>
        LineOutputEndPointBottom = End,
    }

    /// <summary>
    /// 构件显示样式
    /// </summary>
    public enum StereotypeVisibleStyle
    {
        /// <summary>
        /// Numeric values may be stored or compared, so append new styles after OnlyShapeImage (6)
        /// rather than inserting them.
        /// </summary>
        IconAndText = 0,
        Icon = 1,
        TextOnly = 2,
        ShapeImageAndText = 3,
        ShapeImage = 4,
        DoNotDisplay = 5,
        OnlyShapeImage = 6,
        /// <summary>
        /// 图标和文字都显示（即 IconAndText）
        /// </summary>
        Both = IconAndText,
        /// <summary>
        /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
        /// above keep their numbers.
        /// </summary>
        IconOnly = 7,
        Default = 8,
        Outside_ElementName = 9,
        IconAndTexts = 10,
        None = 11,
        OnlyDisplayNameWithIDIcon = 12,
        Any = 13,
        DisplayStereotypeNameWithIDIcon = 14,
        DisplayStereotypeNameWithoutIDIcon = 15,
        InnerLeftTop = 16,
        InnerRightTop = 17,
        NamePanel = 18,
        NoneVisible = 19,
        OnlyDisplayNameWithoutIDIcon = 20,
        OnlyName = 21,
        Removed = 22,
        StandardOnly = 23,
        Text = 24,
        // Other names used by the property part's style triggers.
        HideAll = DoNotDisplay,
        ShowFree = TextOnly,
        TextAndIcon = IconAndText,
        NoteAndText = ShapeImageAndText,
        NoteOnly = ShapeImage,

        // Named by the parts that use them.
        BLACKBOXDISPLAY = 25,
        Caption = 26,
        LargeIcon = 27,
        PICTURE_AND_ELEMENT = 28,
        SmallIcon = 29,
        Stereotype_Icon = 30
    }

    /// <summary>
    /// 文本对齐方式
    /// </summary>
    public enum StringAlignment
    {
        /// <summary>
        /// Near is 0, so a default-initialised alignment is Near.
        /// </summary>
        Near = 0,
        Center = 1,
        Far = 2,
    }

    /// <summary>
    /// 文本扩展方向
    /// </summary>
    public enum TextExtensionType
    {
        /// <summary>
        /// Zero means the text does not extend in either direction.
        /// </summary>
        None = 0,
        Hor = 1,
        Ver = 2,
        /// <summary>
        /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
        /// above keep their numbers.
        /// </summary>
        Dg_SelfDef = 3,
        Free = 4,
    }

    /// <summary>
    /// 文本元素类型
    /// </summary>
    [Flags]
    public enum TextMetaType
    {
        /// <summary>
        /// Although this enum is marked Flags, its values share bits rather than using one bit
        /// each. OR-ing two members can give another member, for example Stereotype 257 | Sec 258 =
        /// 259 = Third. Compare these values with ==, not with HasFlag or a mask.
        /// </summary>
        Main = 256,
        Stereotype = 257,
        Sec = 258,
        Third = 259,
        Condition = 260,
        Constraint = 261,
        Multiplicity = 262,
        ExtendLocation = 263,
        TagValue = 264,
        Exception = 265,
        Characteristic = 272,
        GenSetName = 273,
        Metaclas = 274,
        /// <summary>
        /// One bit each from 512 up, so a combination such as DefinationProperties | Name is a
        /// value of its own. Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended
        /// so the values above keep their numbers.
        /// </summary>
        Name = 512,
        Merge = 1024,
        Mtt_SelfDef = 2048,
        Ptt_StateName = 4096,
        Ptt_StateText = 8192,
        CenterBottom = 16384,
        Custom = 32768,
        DefinationProperties = 65536,
        Extend = 131072,
        IsLabelDetail = 262144,

        // Named by the parts that use them.
        UmlTerShaLab = 524288,
        TerShaLab = 1048576,
        Annotation = 2097152,
        TtSm35ConnectionBetween = 4194304,
        Label = 8388608,
        Attach = 16777216,
    }

    /// <summary>
    /// 消息框架类型
    /// </summary>
    public enum TipsFrameType
    {
        /// <summary>
        /// Without explicit values, None is 0 and Debug through Error are 1 to 4 in declaration
        /// order. Reordering the members changes those numbers.
        /// </summary>
        None,
        /// <summary>
        /// 调试
        /// </summary>
        Debug,
        /// <summary>
        /// 提示
        /// </summary>
        Infor,
        /// <summary>
        /// 警告
        /// </summary>
        Warning,
        /// <summary>
        /// 错误
        /// </summary>
        Error,
    }

    /// <summary>
    /// 业务操作触发类型
    /// </summary>
    public enum TriggerBusinessOperType
    {
        /// <summary>
        /// Zero means no business trigger. The other values name a single operation each.
        /// </summary>
        None = 0,
        Create = 1,
        Delete = 2,
        UdateEndPont = 3,
        InsertShape = 4,
        Moving = 5,
        NameChanged = 6,
        TextChanged = 7,
        Paste = 8,
        /// <summary>
        /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
        /// above keep their numbers.
        /// </summary>
        AttachTrigger = 9,

        // Named by the parts that use them.
        Draw = Create,
        ElementMove = Moving,
        ElementPaste = Paste,
        PointMove = UdateEndPont,
        TxtElementModify = TextChanged,
        删除图元 = Delete,
        名称修改 = NameChanged,
        图元移动 = Moving,
        插入图元 = InsertShape,
        改变线头 = UdateEndPont,
        文本修改 = TextChanged,
        新建图元 = Create,
        移动复制 = Paste
    }

    /// <summary>
    /// 缩放比例
    /// </summary>
    public enum ZoomType
    {
        /// <summary>
        /// Each attribute pairs a display label with the scale factor. Per_100 (index 3) has factor
        /// 1, and indexes rise with the factor, so stepping to index + 1 zooms in one level. Keep
        /// the list sorted when adding levels.
        /// </summary>
        [ZoomDesc("30%", 0.3f)]
        Per_30 = 0,
        [ZoomDesc("50%", 0.5f)]
        Per_50 = 1,
        [ZoomDesc("85%", 0.85f)]
        Per_85 = 2,
        [ZoomDesc("100%", 1f)]
        Per_100 = 3,
        [ZoomDesc("125%", 1.25f)]
        Per_125 = 4,
        [ZoomDesc("150%", 1.5f)]
        Per_150 = 5,
        [ZoomDesc("175%", 1.75f)]
        Per_175 = 6,
        [ZoomDesc("200%", 2f)]
        Per_200 = 7,
        [ZoomDesc("300%", 3f)]
        Per_300 = 8,
    }
}
