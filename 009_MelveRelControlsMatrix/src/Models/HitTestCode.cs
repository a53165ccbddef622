namespace MelveRel.Controls.Matrix.Models
{
    /// <summary>
    /// 命中测试代码，用于判断鼠标位置对应的元素
    /// </summary>
    public enum HitTestCode
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// Values are fixed from None = 0, so a default or unset HitTestCode reads as None, meaning
        /// no element is under the mouse.
        /// </summary>
        VerFold = 1,
        /// <summary>
        /// 顶部树折叠节点
        /// </summary>
        VerNode = 2,
        /// <summary>
        /// 顶部树分割区
        /// </summary>
        VerSplit = 3,
        /// <summary>
        /// 左侧树折叠节点
        /// </summary>
        HorFold = 4,
        /// <summary>
        /// 左侧树折叠区
        /// </summary>
        HorNode = 5,
        /// <summary>
        /// 左侧树分割区
        /// </summary>
        HorSplit = 6,
        /// <summary>
        /// 报警矩阵单元格
        /// </summary>
        Cell = 7,
        /// <summary>
        /// 路径树折叠节点
        /// </summary>
        TreeCross = 8,
    }
}
