/*
 * Base for translators: the source text is fixed at construction, while a subclass's TryTranslate
 * fills TargetCode and Parameters and reports errors. PinParameters starts as an empty dictionary
 * but has a public setter.
 */
using System.Collections.Generic;
using System.Text;

namespace BelreVan.ScriptExcute.SESL
{
    /// <summary>
    /// 对协同能力描述语言进行转换操作的抽象类。
    /// </summary>
    public abstract class AbstractSLTranslate
    {
        protected AbstractSLTranslate(string srcCode)
        {
            SourceCode = srcCode;
        }

        /// <summary>
        /// 原始代码（能力描述语言）。
        /// </summary>
        public string SourceCode { get; private set; }

        /// <summary>
        /// 转换过的代码。
        /// </summary>
        public string TargetCode { get; protected set; }

        /// <summary>
        /// 参数提取。
        /// </summary>
        public string[] Parameters { get; protected set; }

        public Dictionary<string, object> PinParameters { get; set; } = new Dictionary<string, object>();

        public abstract bool TryTranslate(Dictionary<string, object> vars, out StringBuilder errinfo);
    }
}
