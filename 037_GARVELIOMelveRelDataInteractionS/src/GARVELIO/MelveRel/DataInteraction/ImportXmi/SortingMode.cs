namespace GARVELIO.MelveRel.DataInteraction.ImportXmi
{
    /// <summary>
    /// 元素排序类型
    /// </summary>
    public enum SortingMode
    {
        /// <summary>
        /// 按元素名称，升序排列
        /// </summary>
        Ascending,
        /// <summary>
        /// 按元素名称，降序排列
        /// </summary>
        Descending,
        /// <summary>
        /// 按自定义规则排序
        /// </summary>
        Custom
    }
}
