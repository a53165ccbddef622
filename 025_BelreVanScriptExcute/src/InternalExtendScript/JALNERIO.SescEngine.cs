/*
 * Rewrites a tokenized user script into C# text for a script engine. ParseMathFunction walks the
 * tokens once, swapping math names, helper function names and constants for their full C# forms
 * and renaming listed variables to generated names. It then rewrites dotted call names, replaces
 * the context keywords with the quoted instance key and finally expands ConvertToJson calls into
 * dictionaries. The lookup tables and the last calculation are static and shared by all callers,
 * and GetInstanceKey reads whatever calculation the latest ParseMathFunction call stored.
 */
using BelreVan.ScriptExcute.Component;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.LibAPI.Script.Service;
using MelveRel.Engine.SchedulingEngine.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BelreVan.ScriptExcute.InternalExtendScript
{
    public class ScriptUnits
    {
        /// <summary>
        /// Set on every ParseMathFunction call and read by GetInstanceKey and
        /// GetInstanceKeyToValue. Calling either of those before any parse finds it null and throws
        /// NullReferenceException.
        /// </summary>
        public static CalculationModel _calculation;

        public static Dictionary<string, CSharpScript.CSharpEngine> EngineDictionary = new Dictionary<string, CSharpScript.CSharpEngine>();
        public static string[] CsharpAccessModifiers = { "public", "private", "protected", "internal", "protected internal", "private protected" };

        //Math 함수들
        public static Dictionary<string, string> MathDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "abs", "Math.Abs" },
            { "asin", "Math.Asin" },
            { "acos", "Math.Acos" },
            { "atan", "Math.Atan" },
            { "atan2", "Math.Atan2" },
            { "bigmul", "Math.BigMul" },
            { "cos", "Math.Cos" },
            { "cosh", "Math.Cosh" },
            { "sin", "Math.Sin" },
            { "tan", "Math.Tan" },
            { "sqrt", "Math.Sqrt" },
            { "pow", "Math.Pow" },
            { "log10", "Math.Log10" },
            { "log", "Math.Log" },
            { "exp", "Math.Exp" },
            { "floor", "ScriptHelper.Floor" },
            { "round", "ScriptHelper.Round" },
            { "ceiling", "ScriptHelper.Ceiling" },
        };

        /// <summary>
        ///     FullText에서 특정 기능에 대한 명칭을 변경하여 RoslynExcute에서 사용할 수 있도록 하는 함수에 대한 변환 모델
        ///     ex) max(1,3) => BelreVan.ScriptExcute.SESL.SydevikMath.Max(1,3)으로 변환하여 Roslyn 엔진에서 사용
        /// </summary>
        public static Dictionary<string, string> FunctionDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "print", "CustomizeFunctions.Logger_Output.Invoke" },
            { "input_int", "CustomizeFunctions.Input_Int.Invoke" },
            { "input_real", "CustomizeFunctions.Input_Real.Invoke" },
            { "input_bool", "CustomizeFunctions.Input_Bool.Invoke" },
            { "input_string", "CustomizeFunctions.Input_String.Invoke" },

            { "min", "BelreVan.ScriptExcute.SESL.SydevikMath.Min" },
            { "max", "BelreVan.ScriptExcute.SESL.SydevikMath.Max" },
            { "sum", "BelreVan.ScriptExcute.SESL.SydevikMath.Sum" },
            { "nextNormal", "BelreVan.ScriptExcute.SESL.SydevikMath.NextNormal" },
            { "nextUniform", "BelreVan.ScriptExcute.SESL.SydevikMath.NextUniform" },
            { "ceil", "BelreVan.ScriptExcute.SESL.SydevikMath.Ceil" },



            //parametrics.executeObject 하위호환성보장
            {"ParametricsHelper.executeObject","ParametricsHelper.ExecuteObject" },                 //기존 Camel-Case에서 Pascal-Case로 스크립트 명칭 전체 변경
            { "GetTime", "ScriptHelper.GetCurrentSimulationTime" },
            { "GetLastSignal", "ScriptHelper.GetLastSignal" },
            { "SendSignal", "ScriptHelper.SendSignal" },
            { "GetValue", "ScriptHelper.GetValue" },
            { "SetValue", "ScriptHelper.SetValue" },


            //Evaluate 기능 추가
            { "EvaluationHelper.evaluate", "EvaluationHelper.Evaluate" },

            { "LoadAssembly", "AssemblyHelper.Instance.LoadAssembly" },
            { "CallMethod", "AssemblyHelper.Instance.CallMethod" },
            {"ConvertToJson","AssemblyHelper.Instance.ConvertToJson"},

            {"BlockToJson","AssemblyHelper.Instance.BlockToJson"},
            {"JsonToBlock","AssemblyHelper.Instance.JsonToBlock"},

            //DDS 명령 추가
            { "DDS.Pub", "DdsHelper.Instance.SendDdsMsg" },        // 일반 Msg Publish
            { "DDS.PubRdr", "DdsHelper.Instance.SendDdsRdr" },     // Subscribe의 단서가 되는 Reader 정보를 보내는 Publish
            { "DDS.Sub", "DdsHelper.Instance.ReceiveDdsMsg" },     // Subscribe
            { "DDS.WaitMsg", "DdsHelper.Instance.WaitMsg" },       // 적정 시간을 대기

            //탄 발사 DDS 추가
            { "DDS.PubMissile", "DdsHelper.Instance.SendDdsMissile" },        // 일반 Msg Publish
            

            //소켓 통신 UDP TCP
            { "UDP.Init", "SocketHelper.Instance.InitializeUdpClient" },
            { "UDP.Send", "SocketHelper.Instance.SendMessage" },
            { "UDP.Receive", "SocketHelper.Instance.ReceiveMessage" },
            { "UDP.Mapping", "SocketHelper.Instance.MappingName" },

            //ExcelHelper 추가
            { "ExcelHelper.GetCellValue", "ExcelService.Instance.GetCellValue" },
            { "ExcelHelper.GetLatestRowNum", "ExcelService.Instance.GetLatestRowNum" },
            { "ExcelHelper.ReadObjectFromSpreadSheet", "ExcelService.Instance.ReadObjectFromSpreadSheet" },
            { "ExcelHelper.SetCellValue", "ExcelService.Instance.SetCellValue" },
        };

        /// <summary>
        ///     FullText에서 특정 기능에 대한 명칭을 내부전용으로 사용하기 위해 변환 모델을 적용.
        /// </summary>
        public static List<string> InternalFunction = new List<string>
        {
            "DeserializeObject"
        };

        /// <summary>
        ///     FullText에서 특정 기능에 대한 명칭을 변경하여 RoslynExcute에서 사용할 수 있도록 하는 상수에 대한 변환 모델
        /// </summary>
        public static Dictionary<string, string> ConstantDictionary = new Dictionary<string, string>
        {
            {"E", "Math.E" },
            {"PI", "Math.PI" }
        };

        /// <summary>
        /// $context$, _context_ 와 같은 Simulation Instance를 담는 예약어 정의를 맵핑하여 사용할 수 있도록 재정의
        /// </summary>
        public static Dictionary<string, Func<string>> PredefinedVariables = new Dictionary<string, Func<string>>
             {
                 { "$context$", GetInstanceKey },
                 { "_context_", GetInstanceKey }
             };

        /// <summary>
        ///     이항 연산자 목록
        /// </summary>
        public static List<string> BinaryList = new List<string>
        {
            "||",
            "&&",
            "==",
            "!=",
            "<",
            "<=",
            ">",
            ">="
        };

        /// <summary>
        ///     단항 연산자 목록
        /// </summary>
        public static List<string> Unary = new List<string>
    {
        "!",
    };

        /// <summary>
        /// Returns the script text. As a side effect, each renamed parameter from paraList gets its
        /// ConvertName set, which lets ConvertToJson match generated names back to parameters.
        /// </summary>
        public static string ParseMathFunction(CalculationModel calculation, List<IComponent> tokens, List<ContextParameter> paraList)
        {
            // Must be stored before the PredefinedVariables pass below, whose delegates read it.
            _calculation = calculation;
            // Holds only the parameters renamed in this call, which ConvertToJson then searches by
            // generated name.
            List<ContextParameter> convertedParameters = new List<ContextParameter>();
            StringBuilder builder = new StringBuilder();

            foreach (IComponent item in tokens)
            {
                // Math names, function names and constants are looked up in that order before any
                // variable check, so a token such as "max" or "PI" is rewritten even when it is a
                // variable token. Math and function names match in any letter case, so "SQRT"
                // gives Math.Sqrt, while constants match only as "E" or "PI" exactly.
                if (MathDictionary.TryGetValue(item.Text, out string mathFunction))
                {
                    builder.Append(mathFunction);
                }
                else if (FunctionDictionary.TryGetValue(item.Text, out string function))
                {
                    builder.Append(function);
                }
                else if (ConstantDictionary.TryGetValue(item.Text, out string constant))
                {
                    builder.Append(constant);
                }
                else
                {
                    // Example: the tokens sqrt, (, x, ), ; with a parameter named x give
                    // Math.Sqrt(, the generated name, ), and then ";" plus a line break.
                    if (item.Type == ComponentType.Variable)
                    {
                        // The first parameter with exactly that name wins. A variable with no
                        // match is copied through unchanged.
                        ContextParameter parameter = paraList.FirstOrDefault(c => c.Name == item.Text);
                        if (parameter != null)
                        {
                            string convertedName = DataConfuseManager.Instance.GenerateRandomString(parameter);
                            builder.Append(convertedName);
                            parameter.ConvertName = convertedName;
                            convertedParameters.Add(parameter);
                            // continue skips the plain append below, so the original variable name
                            // never reaches the output.
                            continue;
                        }
                    }

                    // Semicolons end an output line. Other tokens are joined with no separator, so
                    // any spacing comes only from the tokens themselves.
                    if (item.Type == ComponentType.Semicolon)
                        builder.AppendLine(item.Text);
                    else
                        builder.Append(item.Text);
                }
            }

            string script = builder.ToString();
            // Finds dotted names directly followed by "(", such as "DDS.Pub(" or
            // "ParametricsHelper.executeObject(". All matches are collected once, from the text as
            // it stood before the replacements below.
            MatchCollection matches = Regex.Matches(script, @"((\w+\.)+)(\w+)\(");
            foreach (Match match in matches)
            {
                // Example: "DDS.Pub(" trims to "DDS.Pub", which FunctionDictionary knows, so every
                // "DDS.Pub" directly followed by "(" becomes DdsHelper.Instance.SendDdsMsg. The
                // lookahead leaves "DDS.PubRdr(" alone, because "Rdr" sits between the name and
                // the parenthesis.
                string functionName = match.Value.TrimEnd('(');
                if (FunctionDictionary.TryGetValue(functionName, out string replacement))
                    script = Regex.Replace(script, Regex.Escape(functionName) + @"(?=\()", replacement);
            }

            // This is a plain text replacement, so "$context$" anywhere, string literals included,
            // becomes the instance key in double quotes. For key k1, the script gets "k1".
            foreach (KeyValuePair<string, Func<string>> predefined in PredefinedVariables)
            {
                script = script.Replace(predefined.Key, predefined.Value());
            }

            // Runs last, so it sees the generated names and any ConvertToJson already renamed by
            // the passes above.
            ConvertToJson(ref script, convertedParameters);
            return script;
        }

        /// <summary>
        /// Rewrites each ConvertToJson(...) call only when its arguments contain no ')'
        /// character. Each argument becomes an entry keyed by the last dotted segment of the
        /// original name. For example, "a.b.speed" becomes {"speed",x1}. Arguments that are not
        /// generated names are dropped. Splitting uses ',' with no trimming, so "x1, x2" fails to
        /// match x2.
        /// </summary>
        private static void ConvertToJson(ref string script, List<ContextParameter> parameters)
        {
            // The pattern has no prefix anchor, so it also matches the tail of
            // AssemblyHelper.Instance.ConvertToJson( produced by the FunctionDictionary rewrite,
            // and that prefix is kept.
            string pattern = @"ConvertToJson\((.*?)\)";
            Match match = Regex.Match(script, pattern);
            if (match.Success)
            {
                // Each ConvertToJson call in the script gets the body built from its own arguments.
                script = Regex.Replace(script, pattern, m =>
                {
                    // Example: with x1 generated for "a.b.speed" and x2 for "mass",
                    // ConvertToJson(x1,x2) becomes ConvertToJson(new Dictionary<string,
                    // object>(){{"speed",x1},{"mass",x2},}). C# accepts the trailing comma inside
                    // a collection initializer.
                    string converted = "ConvertToJson(new Dictionary<string, object>(){";
                    string[] arguments = m.Groups[1].Value.Split(',');
                    foreach (string argument in arguments)
                    {
                        // The match is by exact generated name, so only names renamed in this
                        // ParseMathFunction call count. If none match, the call receives an empty
                        // dictionary.
                        ContextParameter parameter = parameters.FirstOrDefault(c => c.ConvertName == argument);
                        if (parameter != null)
                        {
                            // Two parameters with the same last segment, such as "a.speed" and
                            // "b.speed", produce the same key, and the Dictionary initializer
                            // throws ArgumentException when the script runs.
                            string[] nameParts = parameter.Name.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                            converted = converted + "{\"" + nameParts.Last() + "\"," + argument + "},";
                        }
                    }
                    converted += "})";
                    return converted;
                });
            }
        }

        /// <summary>
        /// Returns the key as a C# string literal for splicing into script text, so key k1 gives
        /// "k1" with its quotes.
        /// </summary>
        public static string GetInstanceKey()
        {
            return "\"" + _calculation.InstanceKey + "\"";
        }

        /// <summary>
        /// Returns the same key without quotes, for callers that need the raw value.
        /// </summary>
        public static string GetInstanceKeyToValue()
        {
            return _calculation.InstanceKey;
        }
    }
}
