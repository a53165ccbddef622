using System;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// Name, Type and Value are never initialized and may be null.
    /// </summary>
    public class ModelicaParameter
    {
        /// <summary>
        /// 参数名称
        /// </summary>
        public string Name { set; get; }

        /// <summary>
        /// 参数类型
        /// </summary>
        public string Type { set; get; }

        /// <summary>
        /// 流向
        /// 0：输入参数
        /// 1：输出参数
        /// 2：混合型参数
        /// </summary>

        public int Direct { set; get; }

        /// <summary>
        /// 初始值
        /// </summary>
        public string Value { set; get; }
    }
}
