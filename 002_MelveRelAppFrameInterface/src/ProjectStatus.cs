namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 项目状态
    /// </summary>
    public enum ProjectStatus
    {


        /// <summary>
        /// The values are powers of two, so Changed | ReadOnly is 5.
        /// </summary>
        None = 0,
        /// <summary>
        /// 修改过
        /// </summary>
        Changed = 1,
        /// <summary>
        /// 保存过
        /// </summary>
        Saved = 2,

        /// <summary>
        /// 写保护不可修改
        /// </summary>
        ReadOnly = 4,

        /// <summary>
        /// Another name of Changed.
        /// </summary>
        Edited = Changed,

    }
}
