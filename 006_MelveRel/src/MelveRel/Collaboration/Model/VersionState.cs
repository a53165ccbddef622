namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// 提交版本的状态
    /// </summary>
   public enum VersionState
    {
        /// <summary>
        /// 正常
        /// </summary>
        Normal = 0,

        /// <summary>
        /// 审阅中
        /// </summary>
        UnderReview = 1,

        /// <summary>
        /// 中断
        /// </summary>
        Interruption = 2,

        /// <summary>
        /// Unlike its siblings, this member is lowercase. Its value 3 is the number stored, so
        /// renaming it does not change stored data.
        /// </summary>
        completed=3
    }
}
