using System;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// 方向，端点对齐指针方向
    /// </summary>
    [Serializable]
    public enum DirectionType
    {
        /// <summary>
        /// 正
        /// </summary>
        DIRECT,
        /// <summary>
        /// 反
        /// </summary>
        OPPOSITE,
        /// <summary>
        /// 双向
        /// </summary>
        BOTH
    }
}
