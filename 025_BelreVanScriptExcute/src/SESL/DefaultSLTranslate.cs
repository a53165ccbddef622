/*
 * Translates a multi-line script line by line: each line is trimmed, cut at its first "//",
 * skipped if nothing is left, and otherwise handed to a new LineTranslate that shares this
 * object's PinParameters and the caller's vars. Successful lines are joined with line breaks, and
 * the variable names each line reports are merged without repeats. A failing line adds its message
 * to errinfo while later lines are still translated, and TargetCode and Parameters are set only
 * when all lines succeed.
 */
using BelreVan.ScriptExcute.Component;
using BelreVan.ScriptExcute.Component.Implementation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BelreVan.ScriptExcute.SESL
{
    public sealed class DefaultSLTranslate : AbstractSLTranslate
    {
        /// <summary>
        /// A null argument keeps the empty dictionary created by the base class.
        /// </summary>
        public DefaultSLTranslate(string srcCode, Dictionary<string, object> _pinParameters = null) : base(srcCode)
        {
            if(_pinParameters != null)
                PinParameters = _pinParameters;
        }

        /// <summary>
        /// 尝试将原始的SiSystemScript代码转换成内部语言代码。转换成功后，将资源分配代码和过程集合赋值给目标属性。
        /// </summary>
        /// <param name="errinfo">错误信息。</param>
        /// <returns>转换成功返回true, 否则返回false。</returns>
        public override bool TryTranslate(Dictionary<string, object> vars, out StringBuilder errinfo)
        {
            errinfo = new StringBuilder();
            var retVal = true; //默认true
            // Null or empty source returns true and leaves TargetCode and Parameters as they were.
            if (!string.IsNullOrEmpty(SourceCode))
            {
                using (var sr = new StringReader(SourceCode))
                {
                    var sb = new StringBuilder();
                    var pms = new List<string>();
                    while (sr.Peek() >= 0) //如果下一个字符小于0，则表示文本结束
                    {
                        var text = sr.ReadLine().Trim(); // 逐行读出文本内容
                        //去除每一行文本代码后可能存在的杂注
                        var index = text.IndexOf("//");
                        if (index >= 0)
                        {
                            // For "a = 1; // set a" this leaves "a = 1;".
                            text = text.Substring(0, index).Trim();
                        }
                        //仅对非空或非纯杂注代码行执行转换
                        if (!string.IsNullOrEmpty(text))
                        {
                            LineTranslate linetrans = new LineTranslate(text);
                            if(PinParameters!=null)
                                linetrans.PinParameters = PinParameters;
                            string err;
                            if (!linetrans.TryTranslate(vars, out err))
                            {

                                retVal = false; //任何一个语句的转换失败都将导致整体转换失败

                                errinfo.AppendLine(err);

                            }
                            else
                            {
                                sb.AppendLine(linetrans.TargetLineText); //收集转换成功后的目标代码
                                foreach (var pm in linetrans.Parameters) //实参参数是不允许重复的，因此需要事先进行判断，这样可以避免参数列表里出现重复现象。
                                    if (!pms.Contains(pm)) pms.Add(pm);
                            }
                        }
                    }
                    // On failure the earlier TargetCode and Parameters stay, and the caller learns
                    // the cause from errinfo.
                    if (retVal)
                    {
                        TargetCode = sb.ToString();
                        Parameters = pms.ToArray();
                    }
                }
            }
            return retVal;
        }
    }
}
