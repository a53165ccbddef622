/*
 * Drives a translator and a dynamic C# compiler: TryComplied translates the source with the given
 * vars and compiles the resulting TargetCode, recording the outcome in isCompliedOk. Both TryRun
 * overloads compile on first use and then execute TargetCode with vars and the translator's
 * PinParameters, so once a compile succeeds later runs reuse that code without translating again.
 * EvalCond takes its own route, evaluating the script body directly and falling back to a
 * temporary engine that wraps the body in return(...) only when direct evaluation yields null.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BelreVan.ScriptExcute.SESL
{
    /// <summary>
    /// 协同能力脚本解释器（或引擎）类。
    /// </summary>
    [Serializable]
    public sealed class SLEngine
    {
        /// <summary>
        /// Created on the first successful translation and reused by later compiles and runs of
        /// this engine.
        /// </summary>
        private BelreVan.ScriptExcute.CSharpScript.DynamicExecutionDotNetCode exec = null;
        /// <summary>
        /// Overwritten by every TryComplied call, success or not; the TryRun overloads read it to
        /// decide whether to compile first.
        /// </summary>
        private bool isCompliedOk = false;

        public SLEngine(AbstractSLTranslate abstractSLTranslate)
        {
            SLTranslate = abstractSLTranslate;
        }

        public AbstractSLTranslate SLTranslate { get; private set; }

        /// <summary>
        /// 尝试进行代码的编译
        /// </summary>
        /// <param name="errinfos">错误信息。</param>
        /// <returns>true=编译成功，false=编译失败。</returns>
        public bool TryComplied(Dictionary<string, object> vars, out StringBuilder errinfos, string retType = "void")
        {
            bool rts = false;
            errinfos = new StringBuilder();
            if (SLTranslate != null)
            {
                try
                {
                    // errinfos is swapped for the translator's own builder, so translation and
                    // compile messages collect in the one object returned.
                    rts = SLTranslate.TryTranslate(vars, out errinfos);
                    if (rts)
                    {
                        if (exec == null)
                        {
                            exec = new CSharpScript.DynamicExecutionDotNetCode();
                        }
                        //编译代码
                        var obj = exec.Compilering(SLTranslate.TargetCode, errinfos, retType);
                        // A null result from Compilering counts as a failed compile.
                        rts = (obj != null);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions become a false result with their message appended instead of
                    // propagating.
                    rts = false;
                    errinfos.AppendLine(ex.Message);
                }
            }
            isCompliedOk = rts;
            return rts;
        }

        /// <summary>
        /// 执行代码，可以运行前先进行编译，可以在需要的时候直接使用这个方法。
        /// </summary>
        /// <param name="vars">变量参数集合。</param>
        /// <param name="changedVars">改变的变量。</param>
        /// <returns>true=执行成功，false=执行失败。</returns>
        public bool TryRun(Dictionary<string, object> vars, out Dictionary<string, object> changedVars)
        {
            changedVars = new Dictionary<string, object>();
            if (SLTranslate != null)
            {
                StringBuilder errinfo=new StringBuilder();
                if (!isCompliedOk)
                {
                    // Compiles with a void return type; if that fails, the method returns false
                    // with an empty changedVars.
                    TryComplied(vars, out errinfo, "void");
                }
                if (isCompliedOk)
                {
                    //执行代码
                    return exec.ExecuteAction(SLTranslate.TargetCode, vars, errinfo, out changedVars, SLTranslate.PinParameters);
                }
            }
            return false;
        }
        
        public bool TryRun<TResult>(Dictionary<string, object> vars, out TResult retValue, out Dictionary<string, object> changedVars)
        {
            changedVars = new Dictionary<string, object>();
            if (SLTranslate != null)
            {
                StringBuilder errinfo=new StringBuilder();
                if (!isCompliedOk)
                {
                    // The compiler receives TResult's short name, for example "Boolean" for bool.
                    TryComplied(vars, out errinfo, typeof(TResult).Name);
                }
                if (isCompliedOk)
                {
                    //执行代码
                    return this.exec.ExecuteFunc<TResult>(SLTranslate.TargetCode, vars, errinfo, out retValue, out changedVars, SLTranslate.PinParameters);
                }
            }
            // retValue is assigned here only on failure; on the run path ExecuteFunc sets it.
            retValue = default(TResult);
            return false;
        }

        /// <summary>
        /// 计算给定上下文的条件判断式，不需提前对SLTranslate.TargetCode进行编译。
        /// </summary>
        /// <param name="vars"></param>
        /// <returns></returns>
        public bool EvalCond(Dictionary<string, object> vars)
        {
            var isTrue = false;

            try
            {
                //以下函数在解析和计算时会用到
                Func<string, object> getvar_callback = (name) =>
                {
                    // Unknown names resolve to null rather than throwing.
                    return vars.ContainsKey(name) ? vars[name] : null;
                };

                if (SLTranslate != null)
                {
                    // Works from SourceCode rather than TargetCode, so no prior TryComplied is
                    // needed; a {language:...}{...} header is removed first.
                    var cont = BelreVan.ScriptExcute.CollaborationScriptContent.Parsing(SLTranslate.SourceCode);

                    string srcCode = cont.Body.TrimStart("\r\n".ToCharArray()).TrimEnd("\r\n".ToCharArray());
                    {
                        // Single quotes become double quotes and every "@" is dropped, so "@x >
                        // 'a'" is evaluated as x > "a" with x fetched through the callback.
                        object v = BelreVan.ScriptExcute.Component.Parser.Evaluate((srcCode).Replace("'", "\"").Replace("@", ""), getvar_callback);

                        if(v == null) //说明不是简单的布尔表达式，而是一个条件语句
                        {
                            // Here "@" is kept, since the new translator handles "@x" itself; for
                            // "a>1;" the wrapped text is "return(a>1);", compiled with a Boolean
                            // return type and run against vars, and a failed compile leaves isTrue
                            // false.
                            var engine = new SESL.SLEngine(new DefaultSLTranslate("return(" + srcCode.Replace("'", "\"").TrimEnd(';') + ");"));
                            engine.TryRun<bool>(vars, out isTrue, out Dictionary<string, object> valuevars);
                        }
                        else if(v is bool)
                        {
                            // A result that is neither null nor bool leaves isTrue false.
                            isTrue = (bool)v;
                        }
                    }
                }
                return isTrue;
            }
            catch (Exception e)
            {
                string message = e.Message != null ? e.Message : e.GetType().Name;

                // Any exception is rethrown with TargetCode and the message in its text, and the
                // original is kept as InnerException.
                throw new Exception("EvalCond('" + SLTranslate.TargetCode + "'): " + message, e);
            }
        }
    }
}
