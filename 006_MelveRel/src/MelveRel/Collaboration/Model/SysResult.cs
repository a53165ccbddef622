using System;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// 操作结果
    /// </summary>
    [Serializable]
    public class SysResult
    {
        /// <summary>
        /// 结果代码
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// 结果消息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 结果对象
        /// </summary>
        public object Result { get; set; }
    }
}
