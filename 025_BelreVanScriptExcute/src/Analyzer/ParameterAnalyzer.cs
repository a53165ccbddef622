/*
 * Turns a constraint script into named parameters with a direction kind. GetScriptContent strips
 * surrounding whitespace and one outer brace pair, and AnalyzeParameters maps the numeric
 * direction codes from CollaborationParameters onto WordTypes.
 */
using System.Collections.Generic;

namespace BelreVan.ScriptExcute.Analyzer
{
    /// <summary>
    /// 脚本中词的种类：Variable 只被读取（传入），Global 被赋值（传出），Const 既读又写（传入传出）
    /// </summary>
    public enum WordTypes
    {
        Variable,
        Global,
        Const
    }

    /// <summary>
    /// 脚本分析得到的一个词：名称及其种类
    /// </summary>
    public class AnalyResultModel
    {
        public string Caption { get; set; }

        public WordTypes WordType { get; set; }
    }

    /// <summary>
    /// 分析约束脚本中的参数及其方向
    /// </summary>
    public static class ParameterAnalyzer
    {
        /// <summary>
        /// 取出脚本内容：去掉首尾空白及包住整段脚本的一对花括号
        /// </summary>
        public static string GetScriptContent(string script)
        {
            // A null script is treated as an empty string, which is also what is returned.
            var content = (script ?? string.Empty).Trim();
            // The length check stops a lone "{" from counting as both ends, so "{ a = b }" becomes
            // "a = b" while "{" stays unchanged.
            if (content.Length >= 2 && content[0] == '{' && content[content.Length - 1] == '}')
                content = content.Substring(1, content.Length - 2).Trim();
            return content;
        }

        /// <summary>
        /// 按脚本中参数的读写方向给出每个参数的种类，顺序为参数在脚本中首次出现的顺序
        /// </summary>
        public static List<AnalyResultModel> AnalyzeParameters(string content)
        {
            var result = new List<AnalyResultModel>();
            // Codes other than 2 and 3 fall to Variable, so both 1 and any unknown code are read
            // as input.
            foreach (var pair in CollaborationParameters.GetParametersDirection(content))
            {
                // 1-传入，2-传出，3-传入传出
                var wordType = pair.Value switch
                {
                    2 => WordTypes.Global,
                    3 => WordTypes.Const,
                    _ => WordTypes.Variable
                };
                result.Add(new AnalyResultModel { Caption = pair.Key, WordType = wordType });
            }
            return result;
        }
    }
}
