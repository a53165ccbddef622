using Avalonia.Media;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 图表引擎的常量与全局设置
    /// </summary>
    public static class ConstantDefine
    {
        /// <summary>
        /// 端口的默认边长，图文件可改写（见 Diagram 的 portSize）
        /// </summary>
        public static int PortSize = 16;
        /// <summary>
        /// 端口的最大边长，图文件可改写（见 Diagram 的 maxPortSize）
        /// </summary>
        public static int MaxPortSize = 32;
        /// <summary>
        /// 图元到图表右边和下边保留的距离
        /// </summary>
        public static int Ele_To_Dgm_Right_Bottom_Edge = 20;
        /// <summary>
        /// 连线交叉处跨线弧的半径（在交点两侧各让出的长度）
        /// </summary>
        public static int ShrinkLength = 5;
        /// <summary>
        /// 无效坐标值，GeoToolkit.GetRect 计算外接矩形时跳过该分量
        /// </summary>
        public const double InvaildValue = double.MinValue;
        /// <summary>
        /// 图例符号与文字之间的间距
        /// </summary>
        public const int ToEdge = 5;
        /// <summary>
        /// 默认字体颜色
        /// </summary>
        public static readonly Color FONT_COLOR = Colors.Black;
        /// <summary>
        /// 选中标记的填充色
        /// </summary>
        public static readonly Color SelectedMarkFillColor = Color.FromRgb(255, 255, 255);
        /// <summary>
        /// 选中标记的边框色
        /// </summary>
        public static readonly Color SelectedMarkBorderColor = Color.FromRgb(5, 52, 90);
        /// <summary>
        /// 是否记录创建图形的耗时
        /// </summary>
        public static bool LogCreateShape = false;
    }
}
