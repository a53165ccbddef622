/*
 * Compiles a fragment of C# script into an in-memory class and runs it against a dictionary of
 * variables. ExecuteAction and ExecuteFunc both call Compilering, which references framework
 * assemblies and two project libraries. It has BuildingFullCode wrap the script in a generated
 * ActionDll._Evaluator class with one method named __foo, then compiles the source and creates an
 * instance of that class. When the object is built with a parameter dictionary, the wrapper
 * declares each script variable found in it as a local and copies the locals back into @vars in a
 * finally block. After the call, the Execute methods compare vars against a snapshot and report
 * changed numeric, string and boolean entries.
 */
using Microsoft.CSharp;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BelreVan.ScriptExcute.Component;

namespace BelreVan.ScriptExcute.CSharpScript
{
    /// <summary>
    /// Each Execute call compiles a new assembly from the given code, and nothing is cached between
    /// calls.
    /// </summary>
    public sealed class DynamicExecutionDotNetCode
    {
        /// <summary>
        /// Name of the generated method. BuildingFullCode emits it and both Execute methods look it
        /// up by reflection, so they must share this constant.
        /// </summary>
        private const string staticMethodName = "__foo";

        /// <summary>
        /// Values used to initialize the declared locals. They are read, through HasParameter and
        /// GetParameterValue, only when needDeclare is true.
        /// </summary>
        private Dictionary<string, object> paras = null;

        /// <summary>
        /// True exactly when a non-null dictionary was passed in. The parameterless constructor
        /// leaves it false, so those scripts get no declared locals and no write-back.
        /// </summary>
        private bool needDeclare = false;


        public DynamicExecutionDotNetCode()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_paras">变量信息名称列表; 当该项不为空时,将自动引申该名称至方法体内</param>
        public DynamicExecutionDotNetCode(Dictionary<string, object> _paras)
        {
            this.needDeclare = _paras != null;
            this.paras = _paras;
        }

        /// <summary>
        /// The finalizer only clears the two fields and releases nothing else.
        /// </summary>
        ~DynamicExecutionDotNetCode()
        {
            this.paras = null;
            this.needDeclare = false;
        }

        /// <summary>
        /// 编译方法
        /// </summary>
        /// <param name="code">类方法体</param>
        /// <param name="error">出错信息</param>
        /// <param name="retType">方法返回值类型</param>
        /// <returns>编译出的对象</returns>
        public object Compilering(string code, StringBuilder error, string retType = "void")
        {
            //创建C#编译器对象
            ICodeCompiler compiler = new RoslynCodeProvider().CreateCompiler();

            //设置编译参数
            CompilerParameters paramenters = new CompilerParameters();

            //添加引入文件
            paramenters.ReferencedAssemblies.Add("system.dll");
            paramenters.ReferencedAssemblies.Add("System.Core.dll");
            paramenters.ReferencedAssemblies.Add("system.data.dll");
            paramenters.ReferencedAssemblies.Add("System.Drawing.dll");
            paramenters.ReferencedAssemblies.Add("System.Net.dll");
            paramenters.ReferencedAssemblies.Add("System.Xml.dll");
            paramenters.ReferencedAssemblies.Add("System.Windows.Forms.dll");

            // Project libraries located on disk with GetFullPathName. A name that is not found is
            // left out of the references instead of causing an error here.
            string[] aPathNames = {
                "MelveRel.Engine.Scxml2.dll",
                "BelreVan.ScriptExcute.dll",
            };

            foreach (String pathName in aPathNames)
            {
                String dllFullPathName = GetFullPathName(pathName);
                if (!String.IsNullOrEmpty(dllFullPathName))
                {
                    paramenters.ReferencedAssemblies.Add(dllFullPathName);
                }
            }

            //是否产生执行文件
            paramenters.GenerateExecutable = false;
            //是否产生内存级
            paramenters.GenerateInMemory = true;

            StringBuilder fullCode = new StringBuilder();

            //组织代码
            BuildingFullCode(fullCode, staticMethodName, code, retType);

            //调用编程器
            CompilerResults result = compiler.CompileAssemblyFromSource(paramenters, fullCode.ToString());

            //检查错误
            if (result.Errors.HasErrors)
            {
                // Messages are appended to error without clearing it first. Each compiler error
                // adds one line with its error number and text.
                error.AppendLine("编译有错误的代码: ");

                foreach (CompilerError err in result.Errors)
                {
                    error.AppendLine("发生错误码为[" + err.ErrorNumber + "],错误内容为[" + err.ErrorText + "]的编译问题");
                }

                // null tells both Execute methods that compilation failed. They then return false
                // with the messages already in error.
                return null;
            }

            //加载程序集装置
            Assembly asm = result.CompiledAssembly;

            //加载指定类的实例
            var evalObj = asm.CreateInstance("ActionDll._Evaluator");
            // CreateInstance uses the full name "ActionDll._Evaluator", which must match the
            // namespace and class emitted by BuildingFullCode, and returns null if no such type
            // exists.
            return evalObj;

        }

        private void BuildingFullCode(StringBuilder sb, string methodName, string code, string retType)
        {
            sb.AppendLine("using System;");
            sb.AppendLine("using System.Text;");
            sb.AppendLine("using System.Drawing;");
            sb.AppendLine("using System.Linq;");
            sb.AppendLine("using System.Net;");
            sb.AppendLine("using System.Xml;");
            sb.AppendLine("using System.Net.Sockets;");
            sb.AppendLine("using System.Collections.Generic;");
            sb.AppendLine("using BelreVan.ScriptExcute.CSharpScript;");
            sb.AppendLine("using BelreVan.ScriptExcute.SESL;");

            sb.AppendLine("namespace ActionDll");
            sb.AppendLine("{");
            sb.AppendLine("    public class _Evaluator ");
            sb.AppendLine("    {");

            // retType is pasted in as text. For example, typeof(int).FullName gives "public
            // System.Int32 __foo(...)", and the default "void" gives a method with no return
            // value.
            sb.AppendLine("        public " + retType + " " + methodName + "(Dictionary<string, object> @vars, Dictionary<string, object> PinParameters)");
            sb.AppendLine("        { ");

            //插入运行体之前的声明变量名
            var body = CollaborationScriptContent.Parsing(code);
            // Records which names were actually declared, in declaration order, so the finally
            // block can write exactly those back.
            var originalKeys = new List<string>();

            if (needDeclare)
            {
                // Only components of type Variable are used, with duplicates removed through
                // IComponentCompare so each name is declared once. Names missing from paras are
                // skipped by the check below.
                var list = Parser.GetRawComponents(code).FindAll(x => x.Type == ComponentType.Variable).Distinct(new IComponentCompare());
                foreach (var item in list)
                {
                    if (HasParameter(item.Text))
                    {
                        var parameterValue = GetParameterValue(item.Text);

                        // The value's runtime type decides how the literal is written. A string
                        // a"b becomes @"a""b", a verbatim string with quotes doubled. True becomes
                        // true. The double 0.1 becomes 0.1d, using round-trip format and invariant
                        // culture so the decimal separator is always a dot. null becomes an
                        // object-typed local, because var cannot infer a type from null.
                        if (parameterValue is string)
                        {
                            sb.AppendLine(string.Format("            var {0} = @\"{1}\";", item.Text, parameterValue.ToString().Replace("\"", "\"\"")));
                        }
                        else if (parameterValue is bool)
                        {
                            sb.AppendLine("            var " + item.Text + " = " + parameterValue.ToString().ToLower() + ";");
                        }
                        else if (parameterValue is double)
                        {
                            sb.AppendLine("            var " + item.Text + " = " + ((double)parameterValue).ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "d;");
                        }
                        else if (parameterValue == null)
                        {
                            sb.AppendLine("            object " + item.Text + " = null;");
                        }
                        else
                        {
                            // Any other value is written with its ToString text. For example, the
                            // int 5 stored under count produces "var count = 5;".
                            sb.AppendLine(string.Format("            var {0} = {1};", item.Text, parameterValue));
                        }

                        originalKeys.Add(item.Text);
                    }
                }
            }

            if (needDeclare)
            {
                // Wrapping the body in try/finally makes the write-back run even when the script
                // throws.
                sb.AppendLine("            try {");
            }

            // Inserts the body produced by CollaborationScriptContent.Parsing, with any leading or
            // trailing carriage-return and line-feed characters removed.
            sb.AppendLine("            " + body.Body.TrimStart("\r\n".ToCharArray()).TrimEnd("\r\n".ToCharArray()));


            //将声明出来的变量重新赋值进去
            if (needDeclare)
            {
                sb.AppendLine("            } finally {");
                foreach (var item in originalKeys)
                {
                    // Copies each local back under its own name, for example @vars["count"] =
                    // count;. This is how the script's assignments reach the vars dictionary
                    // passed to __foo.
                    sb.AppendLine("            @vars[\"" + item + "\"] = " + item + ";");
                }
                sb.AppendLine("            }");
            }

            sb.AppendLine("        }");
            sb.AppendLine("    }");

            sb.AppendLine("");

            // Helper emitted into every compiled assembly. Scripts can call TransToString on a
            // dictionary to get one "key = value" line per entry, or an empty string for null.
            sb.AppendLine("    public static class DicExtend");
            sb.AppendLine("    {");
            sb.AppendLine("        public static string TransToString(this Dictionary<string, object> dic)");
            sb.AppendLine("        {");

            sb.AppendLine("            StringBuilder sb = new StringBuilder();");
            sb.AppendLine("            if (dic != null)");
            sb.AppendLine("            {");
            sb.AppendLine("                foreach (var item in dic)");
            sb.AppendLine("                {");
            sb.AppendLine("                    sb.AppendLine(\"\" + item.Key + \" = \" + item.Value );");
            sb.AppendLine("                }");
            sb.AppendLine("            }");
            sb.AppendLine("            return sb.ToString().TrimEnd(\"\\r\\n\".ToArray());");

            sb.AppendLine("        }");
            sb.AppendLine("    }");
            sb.AppendLine("}");
        }

        /// <summary>
        /// Searches in the same order as elsewhere: the calling assembly's file if its path ends
        /// with the name (ignoring case), then its directory tree, then the AppDomain base
        /// directory tree. The first match wins, and String.Empty is returned if there is none.
        /// </summary>
        private String GetFullPathName(String dllFileName)
        {
            String executablePath = Assembly.GetCallingAssembly().Location;
            if (executablePath.ToLower().EndsWith(dllFileName.ToLower().Trim()))
            {
                return executablePath;
            }
            else
            {
                var files = new FileInfo(executablePath).Directory.GetFiles(dllFileName, SearchOption.AllDirectories);
                foreach (var fileInfo in files)
                {
                    return fileInfo.FullName;
                }

                String baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                String[] aFilePath = Directory.GetFiles(baseDirectory, dllFileName, SearchOption.AllDirectories);
                foreach (String filePath in aFilePath)
                {
                    return filePath;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Compiles code as a void method and runs it with vars and PinParameters. changedVars
        /// receives the entries whose values differ afterwards. vars must not be null, and on any
        /// failure false is returned with changedVars left empty or partly filled.
        /// </summary>
        public bool ExecuteAction(string code, Dictionary<string, object> vars, StringBuilder strError, out Dictionary<string, object> changedVars, Dictionary<string, object> PinParameters = null)
        {
            changedVars = new Dictionary<string, object>();
            var evaluator = Compilering(code, strError, "void");


            //获取系统方法
            if (evaluator == null)
            {
                return false;
            }

            try
            {
                var type = evaluator.GetType();
                var method = type.GetMethod(staticMethodName);


                // Shallow copy of vars taken before the call. The script writes into vars itself,
                // so this copy is the only record of the earlier values.
                var ndict = new Dictionary<string, object>();
                foreach (var item in vars.Keys)
                {
                    ndict[item] = vars[item];
                }

                // vars is passed directly, so the generated finally block updates the caller's
                // dictionary. The return value of a void method is null and is ignored.
                var result = method.Invoke(evaluator, new object[] { vars, PinParameters });
                foreach (var item in ndict.Keys)
                {
                    var pre = ndict[item];
                    var after = vars[item];

                    // Entries that were null beforehand, and keys the script added, are never
                    // reported.
                    if (pre != null)
                    {
                        // Types are matched by Name. Int32 and Double values are both parsed as
                        // doubles, so 3 becoming 3.0 is not a change while 3 becoming 4 is. Values
                        // of any other type are never reported.
                        if (typeof(Double).Name == pre.GetType().Name || typeof(Int32).Name == pre.GetType().Name)
                        {
                            if (!double.Parse(pre.ToString()).Equals(double.Parse(after.ToString())))
                            {
                                changedVars[item] = after;
                            }
                        }
                        else if (typeof(String).Name == pre.GetType().Name)
                        {
                            // Strings are compared by text, so "a" becoming "b" is reported.
                            if (pre.ToString() != after.ToString())
                            {
                                changedVars[item] = after;
                            }
                        }
                        else if (typeof(Boolean).Name == pre.GetType().Name)
                        {
                            // Booleans are compared after parsing their ToString text.
                            if (Boolean.Parse(pre.ToString()) != Boolean.Parse(after.ToString()))
                            {
                                changedVars[item] = after;
                            }
                        }
                    }
                }

                return true;
            }
            catch(Exception e)
            {
                // The exception message is appended, and strError is not cleared first.
                strError.AppendLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Follows the same steps as ExecuteAction, but the generated method returns the type named
        /// by typeof(TResult).FullName and its value is handed back through result.
        /// </summary>
        public bool ExecuteFunc<TResult>(string code, Dictionary<string, object> vars, StringBuilder strError, out TResult result, out Dictionary<string, object> changedVars, Dictionary<string, object> PinParameters = null)
        {

            changedVars = new Dictionary<string, object>();
            // Assigned first so result holds its default value on the compile-failure path, since
            // an out parameter must be set before any return.
            result = default(TResult);

            var evaluator = Compilering(code, strError, typeof(TResult).FullName);

            //获取系统方法
            if (evaluator == null)
            {
                return false;
            }

            try
            {
                var type = evaluator.GetType();
                var method = type.GetMethod(staticMethodName);

                var ndict = new Dictionary<string, object>();
                foreach (var item in vars.Keys)
                {
                    ndict[item] = vars[item];
                }

                // The cast happens before the change scan. For example, with TResult = int the
                // script's boxed Int32 is unboxed here.
                result = (TResult)method.Invoke(evaluator, new object[] { vars, PinParameters });
                foreach (var item in ndict.Keys)
                {
                    var pre = ndict[item];
                    var after = vars[item];

                    if (pre != null)
                    {
                        if (typeof(Double).Name == pre.GetType().Name || typeof(Int32).Name == pre.GetType().Name)
                        {
                            if (!double.Parse(pre.ToString()).Equals(double.Parse(after.ToString())))
                            {
                                changedVars[item] = after;
                            }
                        }
                        else if (typeof(String).Name == pre.GetType().Name)
                        {
                            if (pre.ToString() != after.ToString())
                            {
                                changedVars[item] = after;
                            }
                        }
                        else if (typeof(Boolean).Name == pre.GetType().Name)
                        {
                            if (Boolean.Parse(pre.ToString()) != Boolean.Parse(after.ToString()))
                            {
                                changedVars[item] = after;
                            }
                        }
                    }
                }

                return true;
            }
            catch(Exception e)
            {
                strError.AppendLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// The indexer throws for a missing name, which is why BuildingFullCode calls HasParameter
        /// first.
        /// </summary>
        private object GetParameterValue(string name)
        {
            return paras[name];
        }

        /// <summary>
        /// Called only when needDeclare is true, which means paras is not null.
        /// </summary>
        private bool HasParameter(string name)
        {
            return paras.ContainsKey(name);
        }
    }

}
