/*
 * Splits a script written as {language:NAME}{BODY} into Language and Body, and ToString writes the
 * same layout back. Text without that layout becomes the Body as a whole, with the Default tag.
 * The constants name the language and content tags, and a static helper strips a trailing time
 * unit from an expression.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace BelreVan.ScriptExcute
{
    /// <summary>
    /// 协同脚本内容结构类
    /// </summary>
    public class CollaborationScriptContent
    {
        /// <summary>
        /// 脚本类型
        /// </summary>
        public const string SESL = "SESL";

        public const string MATLAB = "matlab";

        public const string IDE = "ide";

        /// <summary>
        /// 英语语言脚本类型
        /// </summary>
        public const string English = "English";

        public const string STK = "stk";

        /// <summary>
        /// Same text as SESL; the constructor uses it whenever no tag is found.
        /// </summary>
        public const string Default = "SESL";
        /// <summary>
        /// 脚本内容类型
        /// </summary>
        public const string FMU = "fmu";

        public const string MODELICA = "modelica";

        public const string SIMULINK = "simulink";


        /// <summary>
        /// 脚本体内容
        /// </summary>
        public string Body { get; set; } = string.Empty;

        /// <summary>
        /// 模式匹配表达式
        /// </summary>
        private const string PATTERN = @"{language:(\w*)}{(.+)}";

        /// <summary>
        /// 私有构造方法
        /// </summary>
        /// <param name="script">协同脚本</param>
        CollaborationScriptContent(string script)
        {
            // Singleline lets the body span lines, and the greedy (.+) runs to the last "}", so
            // braces inside the body survive: "{language:matlab}{if(a){b=1;}}" gives Language
            // "matlab" and Body "if(a){b=1;}". The match is not anchored, so text before the
            // header is dropped.
            Match m = Regex.Match(script, PATTERN, RegexOptions.Singleline);
            if (m.Success)
            {
                Language = string.IsNullOrWhiteSpace(m.Groups[1].Value) ? Default : m.Groups[1].Value.Trim();
                Body = m.Groups[2].Value.Trim();
            }
            else
            {
                // Without a header the script is kept exactly as given, with no trimming.
                this.Body = script;
                this.Language = Default;
            }
        }

        /// <summary>
        /// 协同脚本语言类型
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// 解析协同脚本信息
        /// </summary>
        /// <param name="script">协同脚本</param>
        /// <returns>协同脚本内容结构类</returns>
        public static CollaborationScriptContent Parsing(string script)
        {
            return new CollaborationScriptContent(script);
        }

        /// <summary>
        /// 时间表达式转换为可求解的脚本：去掉末尾的时间单位（ms、s、min、h），
        /// 例如"x*2s"得到"x*2"；单位换算由调用方按同样的后缀完成。
        /// </summary>
        /// <param name="timeExpression">时间表达式</param>
        /// <returns>不含时间单位的表达式</returns>
        public static string GteTimeScript(string timeExpression)
        {
            // Null, empty or blank input gives an empty string.
            if (string.IsNullOrWhiteSpace(timeExpression))
                return string.Empty;
            string text = timeExpression.Trim();
            // Order matters: "5ms" loses "ms" as a whole, "2min" matches neither "ms" nor "s" and
            // loses "min", and "3h" gives "3".
            foreach (var unit in new[] { "ms", "s", "min", "h" })
            {
                if (text.EndsWith(unit))
                    return text.Substring(0, text.Length - unit.Length).Trim();
            }
            return text;
        }

        /// <summary>
        /// 输出字符串
        /// </summary>
        /// <returns>规范字符串</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Mirrors the constructor's pattern, so parsing this output gives back the same
            // Language (when it is made of word characters) and the trimmed Body.
            sb.Append("{language:" + this.Language + "}");
            sb.Append("{" + this.Body + "}");

            return sb.ToString();
        }
    }
}
