using System;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// 结果枚举
    /// </summary>
    [Serializable]
    public enum ResultFlag
    {
        /// <summary>
        /// 错误
        /// </summary>
        False = -1,
        /// <summary>
        /// 警告
        /// </summary>
        Error = 0,

        /// <summary>
        /// 成功
        /// </summary>
        True = 1

    }
}
