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
        True = 1,


        // Named by the parts that use them.
        Success = True,
        成功 = True,
        Correct = True,
        Ok = True,
        NotAllowed = -2,
        Successful = True
    }
}
