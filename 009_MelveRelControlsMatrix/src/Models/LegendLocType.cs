namespace MelveRel.Controls.Matrix.Models
{
    /// <summary>
    /// 图例位置
    /// </summary>
    public enum LegendLocType
    {
        /// <summary>
        /// 不显示图例
        /// </summary>
        None,
        /// <summary>
        /// 顶部左左侧
        /// </summary>
        Top_Left_Corner,
    }
}
