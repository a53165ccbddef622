namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// 台账数据类型
    /// </summary>
    public enum ModelibKind
    {
        /// <summary>
        /// 文件夹
        /// </summary>
        Folder = 0,

        /// <summary>
        /// 模型
        /// </summary>
        Model = 1,

        /// <summary>
        /// 数据节点
        /// </summary>
        DB = 2
    }
}
