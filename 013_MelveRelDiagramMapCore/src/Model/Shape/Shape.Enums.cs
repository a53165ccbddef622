namespace MelveRel.DiagramMap.Core.Model.Shape
{
    /// <summary>
    /// 图片布局位置
    /// </summary>
    public enum ImagePicLayout
    {
        /// <summary>
        /// 拼贴（铺满）
        /// </summary>
        Tile,
        /// <summary>
        /// 拉伸
        /// </summary>
        Stretch,
        /// <summary>
        /// 缩放
        /// </summary>
        Zoom,
        /// <summary>
        /// 居中
        /// </summary>
        Center
    }

    /// <summary>
    /// Chooses between a summary picture and an overview picture of a diagram.
    /// </summary>
    public enum ImageType
    {
        /// <summary>
        /// 概要图
        /// </summary>
        Summary,
        /// <summary>
        /// 概览图
        /// </summary>
        Overview,

        // Named by the parts that use them.
        Show = 2,
        Hide = 3
    }
    /// <summary>
    /// Top-level representation style: none, map, or table/matrix.
    /// </summary>
    public enum RepresentType
    {
        /// <summary>
        /// 无
        /// </summary>
        None,
        /// <summary>
        /// 地图型
        /// </summary>
        Map,
        /// <summary>
        /// 表格型、矩阵型
        /// </summary>
        TableOrMartrix
    }

    /// <summary>
    /// How an item is drawn: as a small square, a rectangle, a line or an extendable line.
    /// </summary>
    public enum RepresentAs
    {
        /// <summary>
        /// 小方块
        /// </summary>
        Square,
        /// <summary>
        /// 矩形方块
        /// </summary>
        Rectangle,
        /// <summary>
        /// 线
        /// </summary>
        Line,
        /// <summary>
        /// 可扩展的线
        /// </summary>
        ExtendedLine
    }
}
