/*
 * Reads script expressions through the RawParser token list: one method lists the distinct
 * variable names that are not directly followed by "(", one labels each variable as read, written
 * or both, and one tells an assignment from a condition. Each method parses its own input and
 * keeps no state between calls, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelreVan.ScriptExcute.Component;
using BelreVan.ScriptExcute.Component.Implementation;

namespace BelreVan.ScriptExcute
{
    /// <summary>
    /// 从JSON文件解析得到的协同参数类
    /// </summary>
    public sealed class CollaborationParameters
    {
        /// <summary>
        /// 获取表达式中的变量参数
        /// </summary>
        /// <param name="expression">表达式</param>
        /// <returns>实际的变量参数集合</returns>
        public static string[] GetVariableParameters(string expression)
        {
            // The list keeps first-seen order while the Contains check drops repeats; for "a+b*a"
            // the result is [a, b].
            List<string> paramList = new List<string>();
            // The parse message is ignored; when the result is null, i < exp?.Count is false, so
            // an empty array comes back.
            var exp = RawParser.Parse(expression, out string errString);
            for (int i = 0; i < exp?.Count; i++)
            {
                var node = exp[i];
                if (node.Type == ComponentType.Variable)
                {
                    if (i < exp.Count - 1)
                    {
                        var nextNode = exp[i + 1];
                        // Only the immediately next token is checked: for "sin(x)" the name sin is
                        // skipped and only x is returned.
                        if (nextNode.Type == ComponentType.BracketOpen && nextNode.Text == "(")
                            continue; //当前变量是函数名，跳过不处理
                    }
                    #region 给paramList列表添加元素
                    if (!paramList.Contains(node.Text))
                    {
                        paramList.Add(node.Text);
                    }
                    #endregion
                }
            }
            return paramList.ToArray();
        }

        /// <summary>
        /// 获取参数的传入传出方向
        /// </summary>
        /// <param name="code">表达式</param>
        /// <returns>包含参数方向的字典，1-传入，2-传出</returns>
        public static Dictionary<string, int> GetParametersDirection(string code)
        {
            // Values are 1 for read only, 2 for written only and 3 for both; the local AddItem is
            // the only writer.
            Dictionary<string, int> dic = new Dictionary<string, int>();
            var cs = BelreVan.ScriptExcute.Component.Implementation.RawParser.Parse(code, out var _);
            if (cs?.Count > 0)
            {
                cs.RemoveAll(c => c.Type == ComponentType.Space);
                for (int i = 0; i < cs.Count; i++)
                {
                    var c = cs[i];
                    switch (c.Type)
                    {
                        //挨着等号左边向左看，一次性全部赋值目标参数都是传出
                        //将其向左以逗号相连的目标参数设置为传出，下标中的参数不算
                        case ComponentType.Binary:
                            if (c.Text == "=")
                            {
                                // Walks left from "=": depth rises at ")" or "]" and falls at "("
                                // or "[", so names inside a subscript are not targets, and
                                // afterTarget lets only a comma continue the chain. For "a, b = 5"
                                // both a and b get 2; for "a[i] = 1", a gets 2 and i keeps 1.
                                int depth = 0;
                                bool afterTarget = false;
                                for (int j = i - 1; j >= 0; j--)
                                {
                                    var ca = cs[j];
                                    if (depth == 0 && afterTarget)
                                    {
                                        if (ca.Text != ",")
                                            break;
                                        afterTarget = false;
                                        continue;
                                    }
                                    if (ca.Text == "]" || ca.Text == ")")
                                    {
                                        depth++;
                                    }
                                    else if (ca.Text == "[" || ca.Text == "(")
                                    {
                                        depth--;
                                        // A negative depth means the "=" sits inside brackets
                                        // opened further left, as in "f(x = 1)", and the walk
                                        // stops there.
                                        if (depth < 0)
                                            break;
                                    }
                                    else if (depth == 0 && ca.Type == ComponentType.Variable)
                                    {
                                        // overwrite replaces the 1 this token got when the forward
                                        // loop passed it earlier; a later read raises it to 3, so
                                        // "a = a + 1" ends with a = 3.
                                        AddItem(ca.Text, 2, true);
                                        afterTarget = true;
                                    }
                                    else if (depth == 0)
                                    {
                                        break;
                                    }
                                }
                            }
                            break;
                        default:
                            // Any Variable token not handled above counts as input, function names
                            // included, since no "(" check is made here.
                            if (c.Type == ComponentType.Variable)
                            {
                                AddItem(c.Text, 1);
                            }
                            break;
                    }
                }
            }
            return dic;

            //方法体中会用到dic
            void AddItem(string text, int dir, bool overwrite = false)
            {
                if (overwrite)
                {
                    dic[text] = dir;
                    return;
                }
                if (dic.ContainsKey(text))
                {
                    // Directions add up: 1 then 2 (or 2 then 1) gives 3; a repeat of the same
                    // value, or anything arriving after 3, is ignored because it equals the stored
                    // value or would pass 3.
                    if (dic[text] != dir && (dir + dic[text]) <= 3)
                    {
                        dic[text] += dir;
                    }
                }
                else
                {
                    dic[text] = dir;
                }
            }
        }

        /// <summary>
        /// 获取表达式类型
        /// </summary>
        /// <param name="code">表达式</param>
        /// <returns>0-赋值表达式，1-条件表达式</returns>
        public static int GetExpressType(string code)
        {
            // A plain "=" anywhere returns 0 at once, even after a comparison; otherwise any of
            // ==, <=, >=, >, < or != gives 1. So "x = a > b" is 0, "a >= b" is 1, and "a + b" or
            // unparsable text is 0.
            bool isCond = false;
            var cs = BelreVan.ScriptExcute.Component.Implementation.RawParser.Parse(code, out var _);
            if (cs?.Count > 0)
            {
                cs.RemoveAll(c => c.Type == ComponentType.Space);
                for (int i = 0; i < cs.Count; i++)
                {
                    var c = cs[i];
                    switch (c.Type)
                    {
                        case ComponentType.Binary:
                            if (c.Text == "=")
                            {
                                return 0;
                            }
                            else if (c.Text == "==" || c.Text == "<=" || c.Text == ">=" || c.Text == ">" || c.Text == "<" || c.Text == "!=")
                            {
                                isCond = true;
                            }
                            break;
                    }
                }
            }
            return isCond == true ? 1 : 0;
        }

    }
}
