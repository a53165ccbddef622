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

        /// <summary>
        /// 已部署（团队工程另存为本地工作副本）
        /// </summary>
        Deployed = 8,

        // Other names of the states above.
        NOTSAVE = Changed,
        Project_Modify = Changed,
        SAVED = Saved,
        AllSaved = Saved,
        Project_Check_In = None,
        // Ready to be written (backup, Save As): holds changes and is neither read-only nor saved.
        Ready = Changed,

    }
}
