/*
 * Compiles a caller-supplied C# snippet into an in-memory assembly, then calls its public method
 * named by FunctionName through reflection. ExecuteCSharpCode first builds the compiler options.
 * These find library DLLs, from a fixed list plus names taken from the snippet's using lines, and
 * collect the namespaces those libraries contain. It then removes the using lines, wraps the rest
 * as the body of class EvalGuy._Evaluator, compiles it and keeps one instance. Run only does
 * something after a successful ExecuteCSharpCode; before that _instance is null and Run returns
 * null.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CSharp;

namespace BelreVan.ScriptExcute.CSharpScript
{
    public class CSharpEngine
    {
        /// <summary>
        /// The snippet must declare a public method with this name. Run looks it up by name alone,
        /// so overloads of it make the lookup fail.
        /// </summary>
        public const string FunctionName = "DoAction";

        private CompilerParameters _options;

        /// <summary>
        /// Only read for the compile error message. ExecuteCSharpCode does not set it, so the
        /// message shows whatever the caller assigned.
        /// </summary>
        public string Script { get; set; }
        public string Id { get; private set; }
        /// <summary>
        /// 脚本代码
        /// </summary>
        private string ScriptCode { get; set; }
        /// <summary>
        /// 构建代码
        /// </summary>
        protected string BuildCode { get; set; }

        /// <summary>
        /// Instance from the last successful compile; a failed compile leaves the previous one in
        /// place.
        /// </summary>
        private object _instance;

        /// <summary>
        /// 执行CSharp代码
        /// </summary>
        /// <param name="code">C#代码</param>
        public CSharpEngine ExecuteCSharpCode(string code)
        {
            Id = System.Guid.NewGuid().ToString();
            ScriptCode = code;
            CodeDomProvider provider = new RoslynCodeProvider();

            //植入的类库
            List<string> usingList = new List<string>();
            //组装编译参数
            _options = CompilerParameters(ref usingList);

            var scriptLines = code.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The test is textual, so every line whose trimmed start is "using" is dropped,
            // whatever follows. The dropped directives are replaced by the namespaces gathered
            // from the resolved libraries.
            ScriptCode = string.Join(Environment.NewLine, scriptLines.Where(line => !line.TrimStart().StartsWith("using")));

            StringBuilder builder = new StringBuilder();

            #region 组装代码
            builder.AppendLine("using System;");
            builder.AppendLine("using System.Text;");
            builder.AppendLine("using System.Drawing;");
            builder.AppendLine("using System.Linq;");
            builder.AppendLine("using System.Net;");
            builder.AppendLine("using System.Xml;");
            builder.AppendLine("using System.Diagnostics;");
            builder.AppendLine("using System.Net.Sockets;");
            builder.AppendLine("using System.Collections.Generic;");

            foreach (var s in usingList)
            {
                builder.AppendLine("using " + s + ";");
            }

            // The snippet becomes the class body, so it must consist of member declarations such
            // as the DoAction method, not loose statements.
            builder.AppendLine("namespace EvalGuy{");
            builder.AppendLine("public class _Evaluator{");
            builder.AppendLine(ScriptCode);
            builder.AppendLine("}");
            builder.AppendLine("}");

            #endregion

            var compilerResults = provider.CompileAssemblyFromSource(_options, new[] { builder.ToString() });

            // Stored even when compilation fails, so the wrapped source can be inspected after the
            // exception.
            BuildCode = builder.ToString();

            if (compilerResults.Errors.HasErrors)
            {
                StringBuilder errorRet = new StringBuilder();
                errorRet.AppendLine("编译有错误的表达式: " + Script);

                foreach (CompilerError e in compilerResults.Errors)
                    errorRet.AppendLine(e.ErrorText);
                // Rewrites every "double" in the whole message, the compiler texts included, to
                // "real".
                errorRet.Replace("double", "real");
                throw new Exception("编译错误: \n" + errorRet);
            }

            var compiledAssembly = compilerResults.CompiledAssembly;
            _instance = compiledAssembly.CreateInstance("EvalGuy._Evaluator");
            return this;
        }

        public object Run(object[] parameters)
        {
            try
            {
                // Any exception, from the lookup or from inside the invoked method, is caught, and
                // the input array itself is returned in place of a result.
                MethodInfo evalMethod = _instance?.GetType().GetMethod(FunctionName);
                return evalMethod?.Invoke(_instance, parameters);
            }
            catch (Exception)
            {
                return parameters;
            }
        }
        //组装compilerParameters
        private CompilerParameters CompilerParameters(ref List<string> usingList)
        {
            _options = new CompilerParameters() { GenerateInMemory = true, GenerateExecutable = false };
            _options.ReferencedAssemblies.Add("system.dll");
            _options.ReferencedAssemblies.Add("System.Core.dll");
            _options.ReferencedAssemblies.Add("system.data.dll");
            _options.ReferencedAssemblies.Add("System.Drawing.dll");
            _options.ReferencedAssemblies.Add("System.Net.dll");
            _options.ReferencedAssemblies.Add("System.Xml.dll");
            _options.ReferencedAssemblies.Add("Microsoft.CSharp.dll");

            //执行脚本需要的库
            List<string> libras = new List<string>()
            {
                "MelveRel.Engine.Scxml2.dll",
                "BelreVan.ScriptExcute.dll",
                "MelveRel.Sim.ScriptSolver.dll",
                "MelveRel.Engine.SchedulingEngine.dll",
                "SydevikDDS.dll",
                "Newtonsoft.Json.dll"
            };
            //获取脚本中定义的库
            GetExtendLibrary(ref libras);

            foreach (var lib in libras)
            {
                // Names that resolve to no file are skipped: they are neither referenced nor
                // scanned for namespaces.
                string file = GetFullPathName(lib);
                if (!string.IsNullOrEmpty(file))
                {
                    // For this one library only its namespace name is imported; its types are not
                    // loaded.
                    if (lib == "SydevikDDS.dll")
                    {
                        //DDS的特殊处理
                        usingList.Add("SydevikDDS");
                    }
                    else
                    {
                        //引用库
                        Assembly ass = Assembly.LoadFrom(file);
                        var namespaces =
                            ass.GetTypes().Where(t => t.Namespace != null).Select(t => t.Namespace).Distinct();
                        usingList.AddRange(namespaces);
                    }

                    _options.ReferencedAssemblies.Add(file);
                }
            }
            return _options;
        }
        //获取DLL的完整路径
        private string GetFullPathName(string dllFileName)
        {
            string curPath = Assembly.GetCallingAssembly().Location;

            //当前dll就是命名空间所在的dll，则直接返回
            if (curPath.ToLower().EndsWith(dllFileName.ToLower().Trim())) return curPath;

            //在当前目录下找
            var currentDic = new FileInfo(curPath).Directory;
            if (currentDic != null)
            {
                // The first match in this folder or any subfolder wins, in the order the file
                // system lists them.
                foreach (var file in currentDic.GetFiles(dllFileName, SearchOption.AllDirectories))
                    return file.FullName;
            }

            //在程序基目录下找
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            // Fallback: the application base directory, also searched recursively.
            foreach (var file in Directory.GetFiles(directory, dllFileName, SearchOption.AllDirectories))
                return file;

            // Empty means not found; the caller then skips the library.
            return string.Empty;

        }
        //获取需要编译的扩展库
        private void GetExtendLibrary(ref List<string> libras)
        {
            using (StringReader reader = new StringReader(ScriptCode))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!line.TrimStart().StartsWith("using")) continue;

                    // Captures everything between "using" plus one whitespace character and the
                    // last semicolon on the line. For example, "using Foo.Bar;" gives "Foo.Bar",
                    // which is stored as "Foo.Bar.dll". In the same way "using System;" becomes
                    // "System.dll" and is searched for like any other file.
                    Match match = Regex.Match(line, "using\\s(.*);");
                    if (!match.Success) continue;

                    string lib = match.Groups[1].Value;
                    if (!lib.EndsWith(".dll")) lib += ".dll";
                    libras.Add(lib);
                }
            }

        }
    }
}
