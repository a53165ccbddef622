using System;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 对齐方式
    /// </summary>
    public enum Alignment
    {
        Left = 0,
        Right = 1,
        Top = 2,
        Bottom = 3,
        CenterLeft = 4,
        CenterRight = 5,
        CenterTop = 6,
        CenterBottom = 7,
        /// <summary>
        /// 垂直方向居中对齐
        /// </summary>
        VerticalAlign = 8,
        /// <summary>
        /// 水平方向居中对齐
        /// </summary>
        HorizontalAlign = 9,

        // Named by the parts that use them.
        BOTTOM = Bottom,
        HORIZONTALCENTER = 10,
        LEFT = Left,
        RIGHT = Right,
        TOP = Top,
        VERTICALCENTER = 11
    }

    /// <summary>
    /// 端口方向
    /// </summary>
    public enum ArrowType
    {
        None = 0,
        Input = 1,
        Output = 2,
        Both = 3,
        /// <summary>
        /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
        /// above keep their numbers.
        /// </summary>
        empty = 4,
    }

    /// <summary>
    /// 图形拖放到另一图形上时的附着方式
    /// </summary>
    public enum AttachType
    {
        /// <summary>
        /// 不允许放置
        /// </summary>
        None = 0,
        /// <summary>
        /// 只移动，不附着
        /// </summary>
        Move = 1,
        /// <summary>
        /// 附着到目标图形
        /// </summary>
        Attach = 2,
        /// <summary>
        /// 附着到目标图形，随后交还给业务处理
        /// </summary>
        AttachReturn = 3,

        // Named by the parts that use them.
        OnlyAttach = 4,
        NotAttach = 5,
        ConnectionOnly = 6,
        AttachAndConnection = 7
    }

    /// <summary>
    /// 字体样式标志
    /// </summary>
    [Flags]
    public enum AvaloniaFontStyle
    {
        None = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
    }

    /// <summary>
    /// 矩形的边，数值与 BorderNo 一致（顺时针，从上边开始）
    /// </summary>
    public enum BorderType
    {
        Up = 0,
        Right = 1,
        Down = 2,
        Left = 3,
    }

    /// <summary>
    /// 获取级联元素时的操作类型
    /// </summary>
    public enum CascadeElemOperType
    {
        Created = 0,
        Delete = 1,
        Move = 2,
        Copy = 3,
        /// <summary>
        /// Other names for Delete and Move, the operations GetCascadeElements is asked about. Used
        /// by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values above
        /// keep their numbers.
        /// </summary>
        ElemsDelete = Delete,
        ElemsMove = Move,
    }

    /// <summary>
    /// 复制点时复制的坐标分量
    /// </summary>
    public enum CopyPointType
    {
        Xp = 0,
        Yp = 1,
        XYp = 2,
        /// <summary>
        /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
        /// above keep their numbers.
        /// </summary>
        LocatingPoint = 3,
        Relative = 4,
        Right = 5,
    }

    /// <summary>
    /// 图表的绘制方式
    /// </summary>
    public enum DrawType
    {
        None = 0,
        Simple = 1,
        Advanced = 2,
        Image = 3,
        Thumbnail = 4,
    }

    /// <summary>
    /// 元素所处状态
    /// </summary>
    public enum ElementState
    {
        None = 0,
        Creating = 1,
        Loading = 2,
        Deleting = 3,
        Deleted = 4,
        /// <summary>
        /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
        /// above keep their numbers.
        /// </summary>
        Undo = 5,
    }

    /// <summary>
    /// 图表填满显示区域的方式
    /// </summary>
    public enum FillFullType
    {
        None = 0,
        Width = 1,
        Height = 2,

        // Named by the parts that use them.
        FullFill = 3,
        Print = 4
    }

    /// <summary>
    /// 命中测试结果
    /// </summary>
    public enum HitTestCode
    {
        None = 0,
        Element = 1,
        Point = 2,
        Segment = 3,
        ShapeEdge = 4,
        RoundMark = 5,
        OptimalSize = 6,
        HyperLink = 7,
        GotoLink = 8,
        Other = 9,
        /// <summary>
        /// Area and MoveShape are other names for Element, the code of a hit on an element's body.
        /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
        /// above keep their numbers.
        /// </summary>
        Area = Element,
        MoveShape = Element,
        Body = 10,
        BorderPoint = 11,
        BorderResize = 12,
        BorderInside = 13,
        BorderPointOrEdgeOrSelectOutter = 14,
        Inner = 15,
        BORDER = 16,
        BottomRight = 17,
        Interior = 18,
        MOVE_BORDER = 19,
        MOVE_LINE = 20,
        VertexResize = 21,
    }

    /// <summary>
    /// 插入图形时的位置
    /// </summary>
    public enum InsertType
    {
        Default = 0,
        Up = 1,
        Down = 2,
        Child = 3,
    }

    /// <summary>
    /// 方向键
    /// </summary>
    public enum KeyType
    {
        Up = 0,
        Down = 1,
        Left = 2,
        Right = 3,
    }

    /// <summary>
    /// 布局方向
    /// </summary>
    public enum LayoutDirectionType
    {
        TopToBottom = 0,
        BottomToTop = 1,
        LeftToRight = 2,
        RightToLeft = 3,

        // Named by the parts that use them.
        DownLeft = 4,
        LeftTop = 5,
        RightBottom = 6,
        TREE = 7
    }

    /// <summary>
    /// 连线的访问方向
    /// </summary>
    public enum LineAcessType
    {
        Forward = 0,
        Reverse = 1,
    }

    /// <summary>
    /// 线端样式（数值与图文件中 capType 的取值一致）。同一样式的不同叫法取同一值
    /// </summary>
    public enum LineCapType
    {
        None = 0,
        Nono = None,
        OpenArrow = 1,
        Arrow = OpenArrow,
        ClosedArrow = 2,
        Triangle = ClosedArrow,
        Diamond = 3,
        Rhombus = Diamond,
        Circle = 4,
        CirclePlus = 5,
        /// <summary>
        /// Another name for ClosedArrow. Used by the diagram elements of
        /// MelveRel.DiagramMap.GarleRen; appended so the values above keep their numbers.
        /// </summary>
        CloseArrow = ClosedArrow,
    }

    /// <summary>
    /// 线型（数值与图文件中 dashStyle 的取值一致）
    /// </summary>
    public enum LineDashStyle
    {
        Solid = 0,
        Dash = 1,
        Dot = 2,
        DashDot = 3,
        DashDotDot = 4,
        Custom = 5,
        /// <summary>
        /// Other names for Dash and Custom (10 on, 5 off). Used by the diagram elements of
        /// MelveRel.DiagramMap.GarleRen; appended so the values above keep their numbers.
        /// </summary>
        DashLine = Dash,
        CustomDash2 = Custom,
    }

    /// <summary>
    /// 连线类型
    /// </summary>
    public enum LineType
    {
        None = 0,
        Straight = 1,
        Rectangular = 2,
        Polyline = 3,
        Bezier = 4,
        Curve = 5,
        /// <summary>
        /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
        /// above keep their numbers.
        /// </summary>
        empty = 6,
        straight = 7,
        verhor = 8,
        curve = 9,
        Line = 10,
        PolyLine = 11,
        Connection = 12,
        Excalibur = 13,
        Link = 14,
        Orthogonal = 15,
        RECTANGULAR = 16,
        StraightLineGroup = 17,
        // Other names used by the property part's line style trigger ("折线" and the default path style).
        Broken = Polyline,
        Polygon = Rectangular,

        // Named by the parts that use them.
        CURVE = curve,
        ManyToMany = 18,
        OneToOne = 19,
        RIGHT = 20,
        STRAIGHT = straight
    }

    /// <summary>
    /// 元素映射类型
    /// </summary>
    public enum MapType
    {
        None = 0,
        Shape = 1,
        Line = 2,
        ShapeText = 3,
        LineText = 4,
        AloneText = 5,
        NoteText = 6,

        // Named by the parts that use them.
        UI = 7
    }

    /// <summary>
    /// 通知业务的鼠标操作
    /// </summary>
    public enum MouseNotifyType
    {
    }

    /// <summary>
    /// 类图形（BaseMetaClass）的业务更新编码，与业务侧刷新指令的数值一致
    /// </summary>
    public enum GUID
    {
        /// <summary>
        /// 条目值域操作（0x40000）；次级类型 0 为重建值域，MapClasspart_Operproper 为条目排序，
        /// 其他为值域类型ID
        /// </summary>
        MapClass_OperComparts = 262144,
        /// <summary>
        /// 结构值域中创建图形
        /// </summary>
        MapClass_CreateMapElement = 262145,
        /// <summary>
        /// 显示状态
        /// </summary>
        MapClass_Visible = 262146,
        /// <summary>
        /// 主动（Active）状态
        /// </summary>
        MapClass_ActionType = 262147,
        /// <summary>
        /// 模板参数
        /// </summary>
        MapClass_UpdateTempParams = 262151,
        /// <summary>
        /// 条目文字移到其他值域
        /// </summary>
        MapClass_UpdateTextMetaCompart = 262152,
        /// <summary>
        /// 条目排序（次级类型）
        /// </summary>
        MapClasspart_Operproper = 262153,
        /// <summary>
        /// 元类标识文字
        /// </summary>
        MapClass_RequireCompart = 16393,
    }

    /// <summary>
    /// 图例的业务更新编码
    /// </summary>
    public enum PropType
    {
        /// <summary>
        /// 添加图例项
        /// </summary>
        AddNewLegendItem = 41,
        /// <summary>
        /// 图例项的表示形状
        /// </summary>
        RepresentAs = 43,
    }

    /// <summary>
    /// 图元属性的业务更新编码
    /// </summary>
    public enum PropertyUpdateType
    {
        /// <summary>
        /// 端口方向
        /// </summary>
        PortDirection = 12,
        /// <summary>
        /// 背景色
        /// </summary>
        BackColor = 51,
        /// <summary>
        /// 时间事件与接收事件之间的转换
        /// </summary>
        TimeEventIsAcceptEvent = 524310,
        /// <summary>
        /// Name visibility. Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended
        /// so the values above keep their numbers.
        /// </summary>
        Name_Vis = 52,
    }

    /// <summary>
    /// 构造型相关的业务更新编码
    /// </summary>
    public static class StereotypeUpdateType
    {
        /// <summary>
        /// 构造型约束
        /// </summary>
        public const int Constraint = 6;
        /// <summary>
        /// 超链接图片
        /// </summary>
        public const int HyperlinkImage = 28;
    }

    /// <summary>
    /// 图形自身的业务更新编码
    /// </summary>
    public static class BusinessUpdateType
    {
        /// <summary>
        /// 用例的链接标记（0x10002）
        /// </summary>
        public const int EllipseExistSign = 65538;
    }

    /// <summary>
    /// 射线所在的边：上(T)、右(R)、下(S)、左(L)，数值与边号一致
    /// </summary>
    public static class ResizeType
    {
        public const int T = 0;
        public const int R = 1;
        public const int S = 2;
        public const int L = 3;
    }
}
