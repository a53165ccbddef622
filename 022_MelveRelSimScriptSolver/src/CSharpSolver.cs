/*
 * Turns a calculation model's script into C# members, compiles them once through CSharpEngine, and
 * runs them against parameter values taken from the calculation message and the DataCenter store.
 * Build fixes the part and scene keys and collects the parameters. It then generates fields, a
 * DoAction method whose return type follows ScriptType, and helper methods. Run must follow a
 * successful Build: it passes one dictionary of values keyed by ConvertName, then shapes the
 * returned bool, double or dictionary into a result keyed by Calculate.Key, parameter ids or
 * names. Dictionary results are also written back to DataCenter and pushed along the assignment
 * chain.
 */
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.LibAPI.Script.Service;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Engine.SchedulingEngine.MQ;
using BelreVan.ScriptExcute.Component;
using BelreVan.ScriptExcute.Component.Implementation;
using BelreVan.ScriptExcute.CSharpScript;
using BelreVan.ScriptExcute;
using BelreVan.ScriptExcute.InternalExtendScript;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Transactions;

namespace MelveRel.Sim.ScriptSolver
{
    /// <summary>
    /// One instance serves one CalculationModel. Build and Run share the parameter list, the part
    /// and scene keys and the engine, and ConvertName values set while generating become the keys
    /// GetParameterList uses later.
    /// </summary>
    public class CSharpSolver : ISolver
    {
        /// <summary>
        /// Filled by GetALlParameters on each generation, input pin parameters first and chain
        /// parameters after. UpdateDataCenter maps result names back to ids through it.
        /// </summary>
        private List<ContextParameter> _parameters = new List<ContextParameter>();
        /// <summary>
        /// 要归属的部分
        /// </summary>
        private string _attachedPart = string.Empty;
        /// <summary>
        /// Scene key for DataCenter.GetData, set by Build from the context key or from the action
        /// scope.
        /// </summary>
        private string _sceneId = string.Empty;
        /// <summary>
        /// Overwritten on every Run. A value found here under a pin's Name wins over that pin's
        /// RuntimeValue.
        /// </summary>
        private Dictionary<string, object> _inputParameters;
        /// <summary>
        /// Null means not built. Build compiles only while this is null, and a failed Build or
        /// Dispose sets it back to null so the next Build regenerates.
        /// </summary>
        private CSharpEngine engine = null;//C#执行引擎
        /// <summary>
        /// Holds the script with its declarations, while _strippedScript holds what
        /// GetGlobalVariable wrote back to Calculate.Script. A later generation compares the two to
        /// tell that the script is unchanged and restore the declarations.
        /// </summary>
        private string _rawScript = null;
        private string _strippedScript = null;
        /// <summary>
        /// GetGlobalVariable rewrites its Script, and GenerateScript may set ConvertName on its
        /// parameter objects.
        /// </summary>
        public required CalculationModel Calculate { get; set; }

        public bool Build()
        {
            // A key containing "_{language" yields two or more pieces, e.g. "calc_{language}cs"
            // gives ["calc", "}cs"], so the scene becomes "<ContextKey>_calc". RemoveEmptyEntries
            // makes a key that starts with the marker count as a single piece.
            string[] keys = Calculate.Key.Split(new string[] { "_{language" }, StringSplitOptions.RemoveEmptyEntries);
            if (keys.Length >= 2)
            {
                _attachedPart = "All";
                _sceneId = $"{Calculate.ContextKey}_{keys[0]}";

            }
            else
            {
                // The scope its parameters carry (SimulationParameterService): "<scope>@<part>", and for the
                // top model, whose scope is empty, the part alone.
                _attachedPart = string.IsNullOrEmpty(Calculate.ActionScope) ? Calculate.Key : $"{Calculate.ActionScope}@{Calculate.Key}";
                // The scene is the scope itself, which is empty for the top model.
                _sceneId = $"{Calculate.ActionScope}";
            }
            string tempScript = string.Empty;
            try
            {
                // A second Build on a built solver returns at once without regenerating, so
                // changes to Calculate after a successful Build take effect only after Dispose.
                if (engine == null)
                {
                    engine = new CSharpEngine() { Script = Calculate.Script };
                }
                else
                {
                    return true;
                }
                tempScript=GenerateScript();

                // An "else" condition yields null, so nothing is compiled. The engine still
                // exists, and later Builds return true without generating.
                if (string.IsNullOrWhiteSpace(tempScript)) return true;
                engine.ExecuteCSharpCode(tempScript);
                return true;
            }
            catch (Exception ex)
            {
                // The generated text, not the model script, is logged. Clearing the engine lets a
                // retry generate from scratch, and the exception still reaches the caller.
                SimLog.Output(LogKind.Error, tempScript);
                engine = null;
                throw ex;
            }
        }

        /// <summary>
        /// Any exception, including one from a missing engine or a failed cast of the result, is
        /// logged with the script and turns into a null return.
        /// </summary>
        public Dictionary<string, object> Run(CalculationMessage msg)
        {
            try
            {
                _inputParameters = msg?.InputParameters;
                Dictionary<string, object> parameters = GetParameterList();
                if (msg == null)
                {
                    // Without a message the script sees isStateMachineOrActivity as false, which
                    // makes a parameterless condition return false.
                    parameters.Add("isStateMachineOrActivity", false);
                }
                else
                {
                    parameters.Add("isStateMachineOrActivity", msg.IsStateMachineOrActivity);
                }
                // The engine receives this single dictionary as DoAction's arguments parameter.
                var arguments = new object[] { parameters };
                object value = engine.Run(arguments);
                Dictionary<string, object> dic;
                // Condition checks always cast to bool, so a script of another type throws here
                // and Run returns null.
                if (msg?.CalculationMessageType == CalculationMessageType.CHECK_CONDITION)
                {
                    dic = new Dictionary<string, object>() { { Calculate.Key, (bool)value } };
                }
                else
                if (value is bool)
                {
                    bool rst = (bool)value;
                    dic = new Dictionary<string, object>() { { Calculate.Key, rst } };
                    // For constraint validation the same verdict is copied to every chain
                    // parameter id, e.g. true with ids p1 and p2 gives {Key:true, p1:true,
                    // p2:true}.
                    if (Calculate.IsContraintValidate)
                    {
                        foreach (var id in Calculate.ParaIdList)
                        {
                            dic[id] = rst;
                        }
                    }
                }
                else if (value is double)
                {
                    double rst = (double)value;
                    dic = new Dictionary<string, object>() { { Calculate.Key, rst } };
                }
                else
                {
                    // Any other result must be the dictionary from the dictionary form of
                    // DoAction, keyed by parameter Name.
                    dic = (Dictionary<string, object>)value;
                    Dictionary<string, object> rstDic = UpdateDataCenter(dic);
                    // If nothing was written back under an id or a name, the raw Name-keyed
                    // dictionary is returned instead.
                    if (rstDic.Any())
                    {
                        dic = rstDic;
                    }
                }
                return dic;
            }
            catch (Exception ex)
            {
                SimLog.Output(LogKind.Error, engine?.Script, ex);
                return null;
            }
        }

        public void Interrupt()
        {

        }
        /// <summary>
        /// 判断计算结果的有效性。
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        private bool IsMeetConditionOfRun(Dictionary<string, object> dic)
        {
            // Each nested dictionary overwrites validCount, so only the last one decides. A nested
            // dictionary with at most one entry returns true at once, and a dic with no nested
            // dictionary leaves the count at 0 and returns false.
            int validCount = 0;
            foreach (var item in dic.Values)
            {
                //以下过滤是为了处理如:Part之类的连续赋值如：Simulator.Part.feedRate = inputPart1.Voltage; 
                if (item is Dictionary<string, object> temp)
                {
                    if (temp.Count <= 1)
                    {
                        return true;
                    }
                    validCount = temp.Count;

                    foreach (var subItem in temp)
                    {

                        if (subItem.Value is List<object> list && list.Count == 0)//参数空值：如果参数，为空则不执行后续的事件及其指派(如：Push PortX 0,则会赋机器人值)
                        {
                            // Each empty list counts as a missing value, e.g. a nested dictionary
                            // {self:1, a:[], b:2} has count 3 and ends at 2, so the check passes.
                            validCount--;
                        }
                    }
                }
            }
            if (validCount <= 1)//只剩下一个，表示只有本身算式
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 释放C#编译器和编译后的程序集
        /// </summary>
        public void Dispose()
        {
            // The next Build creates a new engine and regenerates. A Run before that returns null.
            engine = null;//编译类加载器对象集合置空，让其被回收。
        }
        /// <summary>
        /// 生成待执行的脚本代码
        /// </summary>
        /// <returns></returns>
        private string GenerateScript()
        {
            // Parameters must be collected first, since the declarations, the conversions and the
            // math-function rewrite all read _parameters.
            GetALlParameters();
            StringBuilder sb = new StringBuilder();
            // Extracted declarations go first so they become members beside DoAction. This call
            // also strips them from Calculate.Script before AnalyzeAndReplaceScript parses it.
            var content = GetGlobalVariable();
            foreach (var item in content)
            {
                sb.AppendLine(item);
            }
            var tempScript = AnalyzeAndReplaceScript();
            //转条件判断语句
            if (Calculate.ScriptType == 1)
            {
                if (Calculate.Script.Trim().ToLower()=="else")
                {
                    return null;
                }
                sb.AppendLine("public bool DoAction(Dictionary<string,object> arguments){");
                // With no parameters, the condition is handed as text to ConditionalSelection when
                // running from a state machine or activity, and is false otherwise.
                if (_parameters.Count <= 0)
                {
                    sb.AppendLine("if((bool)arguments[\"isStateMachineOrActivity\"])");
                    sb.AppendLine("{");
                    string replaceStr = ConvertDoubleQuotesToSingleQuotes(tempScript);
                    sb.AppendLine($"return CustomizeFunctions.ConditionalSelection(\"{replaceStr}\");");
                    sb.AppendLine("}else{");
                    sb.AppendLine("return false;");
                    sb.AppendLine("}");
                }
                else
                {
                    List<string> varNameList = new List<string>();
                    foreach (var param in _parameters)
                    {
                        if (string.IsNullOrEmpty(param.ConvertName))
                        {
                            // A missing ConvertName is filled in on the parameter object itself,
                            // so GetParameterList later uses the same key.
                            string newVarName = DataConfuseManager.Instance.GenerateRandomString(param);
                            param.ConvertName = newVarName;
                        }
                        Tuple<string, string> rst = GetCsharpTypeString(param.Type, param.ConvertName);
                        // Inserting at 0 puts each field ahead of everything built so far, in
                        // reverse order: parameters a then b yield the declaration of b above that
                        // of a.
                        sb.Insert(0, rst.Item2 + "\r\n");
                        var convertScript = GeneratingConvertScript(rst.Item1, param.ConvertName, param.ConvertName, "arguments");
                        sb.AppendLine(convertScript);
                        varNameList.Add(param.ConvertName);
                    }

                    // Both branches of each block return, so at run time only the block for the
                    // first variable decides. It falls back to ConditionalSelection only when that
                    // argument is null inside a state machine or activity.
                    foreach (var item in varNameList)
                    {
                        sb.AppendLine($"if(arguments[\"{item}\"]==null&&(bool)arguments[\"isStateMachineOrActivity\"])");
                        sb.AppendLine("{");
                        string replaceStr = ConvertDoubleQuotesToSingleQuotes(tempScript);
                        sb.AppendLine($"return CustomizeFunctions.ConditionalSelection(\"{replaceStr}\");");
                        sb.AppendLine("}else{");
                        sb.AppendLine($"return {tempScript};");
                        sb.AppendLine("}");
                    }
                }
                sb.AppendLine("}");
            }
            else if (Calculate.ScriptType == 3)//布尔运算
            {
                sb.AppendLine("public bool DoAction(Dictionary<string,object> arguments){");
                // Unlike the condition form, ConvertName is used as it stands here, and the
                // expression is returned directly.
                foreach (var param in _parameters)
                {
                    Tuple<string, string> rst = GetCsharpTypeString(param.Type, param.ConvertName);
                    sb.Insert(0, rst.Item2 + "\r\n");
                    var convertScript = GeneratingConvertScript(rst.Item1, param.ConvertName, param.ConvertName, "arguments");
                    sb.AppendLine(convertScript);
                }
                sb.AppendLine($"return {tempScript};");
                sb.AppendLine("}");
            }
            else if (Calculate.ScriptType == 4)//数值运算
            {
                // Same shape as the boolean form, but DoAction returns a double, which Run reports
                // under Calculate.Key.
                sb.AppendLine("public double DoAction(Dictionary<string,object> arguments){");
                foreach (var param in _parameters)
                {
                    Tuple<string, string> rst = GetCsharpTypeString(param.Type, param.ConvertName);
                    sb.Insert(0, rst.Item2 + "\r\n");
                    var convertScript = GeneratingConvertScript(rst.Item1, param.ConvertName, param.ConvertName, "arguments");
                    sb.AppendLine(convertScript);
                }
                sb.AppendLine($"return {tempScript};");
                sb.AppendLine("}");

            }
            else
            {
                // Default form: the script is a block of statements that assigns to the parameter
                // fields, and DoAction returns their final values keyed by Name.
                sb.AppendLine("public Dictionary<string,object> DoAction(Dictionary<string,object> arguments){");
                foreach (var param in _parameters)
                {
                    if (string.IsNullOrWhiteSpace(param.ConvertName))
                    {
                        // Without a ConvertName the field is named after the parameter, and the
                        // object keeps that name for GetParameterList.
                        param.ConvertName = param.Name;
                    }
                    Tuple<string, string> rst = GetCsharpTypeString(param.Type, param.ConvertName);
                    // Parameters with Direction 2 skip the value check. For the rest, an unusable
                    // incoming value is logged and DoAction returns the arguments unchanged, which
                    // Run then treats as a result dictionary.
                    if (param.Direction != 2)
                    {
                        sb.AppendLine($"if(!ParameterValueCalibration(arguments[\"{param.ConvertName}\"],\"{rst.Item1}\"))");
                        sb.AppendLine("{");
                        sb.AppendLine("//将无法识别的参数转换为字符串打印");
                        sb.AppendLine($"CustomizeFunctions.Logger_Output.Invoke(ToString(arguments[\"{param.ConvertName}\"]));");
                        sb.AppendLine("return arguments;");
                        sb.AppendLine("}");
                    }
                    if (param.MultipleValues == null)
                    {
                        sb.Insert(0, rst.Item2 + "\r\n");
                        var convertScript = GeneratingConvertScript(rst.Item1, param.ConvertName, param.ConvertName, "arguments");
                        sb.AppendLine(convertScript);
                    }
                    else
                    {
                        // List parameters get a list field with an initializer, so a missing
                        // argument leaves an empty list rather than null.
                        sb.Insert(0, $"List<{rst.Item1}> {param.ConvertName}=new List<{rst.Item1}>();");
                        sb.AppendLine($"if(arguments.ContainsKey(\"{param.ConvertName}\"))");
                        sb.AppendLine("{");
                        sb.AppendLine(GeneratingMultipleValuesConvertScript(param.ConvertName, rst.Item1, "arguments"));
                        sb.AppendLine("}");
                    }
                }
                // FormatString adds a trailing semicolon, so a single assignment written without
                // one still compiles as a statement.
                if (!string.IsNullOrWhiteSpace(tempScript)) sb.AppendLine(FormatString(tempScript));
                sb.AppendLine("Dictionary<string, object> dic = new Dictionary<string, object>();");
                foreach (var param in _parameters)
                {
                    // Results are keyed by Name while arguments are keyed by ConvertName.
                    // UpdateDataCenter relies on the Name keys to find each parameter.
                    sb.AppendLine($"dic.Add(\"{param.Name}\",{param.ConvertName});");
                }
                sb.AppendLine("return dic;");
                sb.AppendLine("}");
            }
            // These helper methods are appended for every form, the bool and double ones included.
            DeserializeObject(sb);
            sb.AppendLine(GeneratingIsRun());
            sb.AppendLine(GenerationToString());
            return sb.ToString();
        }
        /// <summary>
        /// 生成反序列化脚本对象
        /// </summary>
        /// <returns></returns>
        private void DeserializeObject(StringBuilder sb)
        {
            // Scalar fields read their value under the parameter Name. List fields read under
            // ConvertName, since GeneratingMultipleValuesConvertScript uses that one name on both
            // sides.
            sb.AppendLine(" private void DeserializeObject(string json)");
            sb.AppendLine("{");
            // Newtonsoft.Json is among the libraries the script is compiled with (CSharpEngine); its JsonConvert
            // reads the text into plain numbers and strings that the conversions below take.
            sb.AppendLine("Dictionary<string, object> dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);");
            foreach (var param in _parameters)
            {
                if (string.IsNullOrWhiteSpace(param.ConvertName))
                {
                    param.ConvertName = param.Name;
                }
                Tuple<string, string> rst = GetCsharpTypeString(param.Type, param.ConvertName);
                if (param.MultipleValues == null)
                {
                    sb.AppendLine(GeneratingConvertScript(rst.Item1, param.ConvertName, param.Name, "dictionary"));
                }
                else
                {
                    // No ContainsKey guard is emitted here, so a list missing from the JSON throws
                    // when the generated method runs.
                    sb.AppendLine(GeneratingMultipleValuesConvertScript(param.ConvertName, rst.Item1, "dictionary"));
                }
            }
            sb.AppendLine("}");

        }
        /// <summary>
        /// 获取计算指派的所有参数
        /// </summary>
        private void GetALlParameters()
        {
            // Cleared so that a regeneration after Dispose or a failed Build does not list
            // parameters twice.
            _parameters.Clear();
            foreach (var param in Calculate.InputPinParameters)//输入引脚的参数始终要参与前置计算
            {
                _parameters.Add(param);
            }
            //主动装配链上的参数要参与计算
            List<ContextParameter> list = DataCenter.Instance.GetData(Calculate.InstanceKey, _sceneId);
            foreach (var item in Calculate.ParaIdList)
            {
                // Each is taken as GetParameterList takes it at run time, so the script's names are those of
                // the values handed in. Chain parameters that the data store cannot find are skipped silently.
                // Their variables then never appear in the generated script.
                var param = FindChainParameter(list, item);
                if (param != null) _parameters.Add(param);
            }
        }
        /// <summary>
        /// A chain parameter: the scoped match of the scene is preferred, and any parameter of the scene with the
        /// same Id is the next choice. The global data store lookup comes last.
        /// </summary>
        private ContextParameter FindChainParameter(List<ContextParameter> list, string id)
        {
            // A null list skips both scene searches and goes straight to the data store.
            return list?.Find(o => o.Id == id && o.ActionScope == _attachedPart) ?? list?.Find(o => o.Id == id)
                ?? DataCenter.Instance.GetDataByParameterId(Calculate.InstanceKey, id, _attachedPart);
        }
        /// <summary>
        /// 获取脚本类型对应的C#类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private Tuple<string, string> GetCsharpTypeString(string type, string varName)
        {
            // A null type throws here. Matching ignores case, so "Real" maps to double, and any
            // unlisted type becomes object, e.g. ("real","x") gives ("double","private double
            // x=0d;").
            switch (type.ToLower())
            {
                case "double":
                case "real":
                    return new Tuple<string, string>("double", $"private double {varName}=0d;");
                case "int":
                case "integer":
                    return new Tuple<string, string>("int", $"private int {varName}=0;");
                case "string":
                    return new Tuple<string, string>("string", $"private string {varName}=null;");
                case "boolean":
                    return new Tuple<string, string>("bool", $"private bool {varName}=false;");
                default:
                    return new Tuple<string, string>("object", $"private object {varName}=null;");
            }
        }
        /// <summary>
        /// 生成转换脚本
        /// </summary>
        /// <param name="type">C#的类型字符段</param>
        /// <param name="varName1">变量引用字符串</param>
        /// <param name="varName2">参数名</param>
        /// <returns></returns>
        private string GeneratingConvertScript(string type, string varName1, string varName2, string dicName)
        {
            StringBuilder sb = new StringBuilder();
            // When the key is absent no assignment is emitted, so the field keeps its initializer,
            // such as 0d or false.
            sb.AppendLine($"if({dicName}.ContainsKey(\"{varName2}\"))");
            sb.AppendLine("{");
           
            switch (type.ToLower())
            {
                case "double":
                    // A null value becomes double.MaxValue here and int.MaxValue below, which
                    // UpdateDataCenter later reports as null; e.g. {x:null} leaves x equal to
                    // double.MaxValue.
                    sb.AppendLine($"{varName1} ={dicName}[\"{varName2}\"]==null?double.MaxValue:Convert.ToDouble({dicName}[\"{varName2}\"]);");
                    break;
                case "int":
                    sb.AppendLine($"{varName1} ={dicName}[\"{varName2}\"]==null?int.MaxValue:Convert.ToInt32({dicName}[\"{varName2}\"]);");
                    break;
                case "string":
                    sb.AppendLine($"{varName1} ={dicName}[\"{varName2}\"]==null?null:{dicName}[\"{varName2}\"].ToString();");
                    break;
                case "bool":
                    // Convert.ToBoolean turns null into false, so booleans have no sentinel value.
                    sb.AppendLine($"{varName1} = Convert.ToBoolean({dicName}[\"{varName2}\"]);");
                    break;
                default:
                    // Unlisted types take the value as an object without conversion.
                    sb.AppendLine($"{varName1}={dicName}[\"{varName2}\"];");
                    break;
            }
            sb.AppendLine("}");
            return sb.ToString();
        }
        /// <summary>
        /// 生成数组的转换脚本
        /// </summary>
        /// <param name="parName"></param>
        /// <param name="parType"></param>
        /// <param name="dicName"></param>
        /// <returns></returns>
        private string GeneratingMultipleValuesConvertScript(string parName, string parType, string dicName)
        {
            // Only "double" lists convert to doubles; every other element type is read through
            // Convert.ToInt32. The value must already be a List<object>, or the cast throws.
            if (parType.ToLower() == "double")
            {
                return $"{parName} = ((List<object>){dicName}[\"{parName}\"]).Select(Convert.ToDouble).ToList();";
            }
            else
            {
                return $"{parName} = ((List<object>){dicName}[\"{parName}\"]).Select(Convert.ToInt32).ToList();";
            }
        }
        /// <summary>
        /// 生成是否可以执行事件的函数脚本
        /// </summary>
        /// <returns></returns>
        private string GeneratingIsRun()
        {
            StringBuilder sb = new StringBuilder();
            // This generated check is called before each parameter whose Direction is not 2 is
            // converted.
            sb.AppendLine("private bool ParameterValueCalibration(object value,string type){");
            sb.AppendLine("if(value==null){");
            // Null becomes a boxed int 0, so a null value always passes; the conversion step then
            // replaces it with the sentinel value.
            sb.AppendLine("value=0;");
            sb.AppendLine("}");
            sb.AppendLine("if (value is System.Collections.IList){");
            sb.AppendLine("return true;");
            sb.AppendLine("}");
            sb.AppendLine(" if (type==\"double\"||type==\"int\"){");
            // Numbers must arrive boxed as exactly double or int. A long, float or decimal fails,
            // as does a numeric string.
            sb.AppendLine(" return value is double|| value is int;");
            sb.AppendLine("}");
            sb.AppendLine("else{");
            // Strings, booleans and values of any other declared type are never rejected.
            sb.AppendLine("return true;");
            sb.AppendLine("}");
            sb.AppendLine("}");
            return sb.ToString();
        }

        private string GenerationToString()
        {
            StringBuilder sb = new StringBuilder();
            // Used only for the log line of a rejected argument. The check passes null and lists,
            // so obj here is never null.
            sb.Append(@"private string ToString(object obj)
                {
                    StringBuilder sb = new StringBuilder();
                    if (obj is Dictionary<string,object>)
                    {
                        var dic = obj as Dictionary<string, object>;
                        foreach (var item in dic)
                        {
                            sb.AppendLine(string.Format(""{0}={1}"", item.Key, item.Value));
                        }
                    }
                    else
                    {
                     sb.AppendLine(obj.ToString());
                    }
                    return sb.ToString();
                }");
            return sb.ToString();
        }

        private Dictionary<string, object> GetParameterList()
        {
            Dictionary<string, object> rst = new Dictionary<string, object>();

            // GenerateScript may already have set ConvertName on these same pin objects, so the
            // keys match the fields DoAction reads. A null ConvertName makes Add throw, and Run
            // returns null.
            foreach (var param in Calculate.InputPinParameters)
            {
                //检测该参数是否在powerSim里面计算之前已经修改过值了
                rst.Add(param.ConvertName, _inputParameters != null && _inputParameters.TryGetValue(param.Name, out var value) ? value : param.RuntimeValue);
            }
            // Chain parameters are looked up again at run time, so the values are what the store
            // holds now, not what it held at Build.
            List<ContextParameter> list = DataCenter.Instance.GetData(Calculate.InstanceKey, _sceneId);
            //主动装配链上的参数要参与计算
            ContextParameter tempParam;
            foreach (var item in Calculate.ParaIdList)
            {
                // A duplicate key from this Add throws and makes Run return null.
                tempParam = FindChainParameter(list, item);
                if (tempParam != null)
                {
                    // Lists are passed as MultipleValues, scalars as RuntimeValue.
                    rst.Add(tempParam.ConvertName ?? tempParam.Name, tempParam.MultipleValues ?? tempParam.RuntimeValue);
                }
            }
            return rst;
        }
        /// <summary>
        /// 更新数据中心的数据
        /// </summary>
        /// <param name="resultDic"></param>
        private Dictionary<string, object> UpdateDataCenter(Dictionary<string, object> resultDic)
        {
            // Collects what Run returns, keyed by parameter id when both update flags are true and
            // by Name when the first flag is false. Entries whose update gave true then false are
            // left out.
            Dictionary<string, object> rst = new Dictionary<string, object>();
            List<SceneData> sceneDatas = new List<SceneData>();
            foreach (var dic in resultDic)
            {
                // Only result keys that match a parameter Name are processed; any other key is
                // skipped.
                var param = _parameters.Find(c => c.Name == dic.Key);
                if (param != null)
                {
                    var rstUpdate = DataCenter.Instance.UpdateDataByParameterId(Calculate.InstanceKey, param.Id, _attachedPart, dic.Value,0,false,Calculate.SolverPid);
                    if(!rstUpdate.Item1||!rstUpdate.Item2) {
                        // The retry drops the solver id and is not made for the "All" part.
                        if(_attachedPart != "All") rstUpdate = DataCenter.Instance.UpdateDataByParameterId(Calculate.InstanceKey, param.Id, _attachedPart, dic.Value, 0, false, "");

                    }
                    if (rstUpdate.Item1&& rstUpdate.Item2)
                    {
                        // Sentinel numbers and infinite doubles, which come from null inputs in the
                        // generated script, are reported as null rather than as huge numbers.
                        if ((dic.Value is double tempDouble && (tempDouble == double.MaxValue|| tempDouble == double.MinValue || double.IsInfinity(tempDouble))) || (dic.Value is int tempInt && tempInt == int.MaxValue))
                        {
                            rst[param.Id] = null;
                        }
                        else
                        {
                            rst[param.Id] = dic.Value;
                        }
                    }
                    else if (!rstUpdate.Item1)
                    {
                        if ((dic.Value is double tempDouble && (tempDouble == double.MaxValue|| tempDouble == double.MinValue || double.IsInfinity(tempDouble))) || (dic.Value is int tempInt && tempInt == int.MaxValue))
                        {
                            rst[param.Name] = null;
                        }
                        else
                        {
                            rst[param.Name] = dic.Value;
                        }
                    }
                    // Scene data from every update is gathered and sent to the store in one call
                    // at the end.
                    if (rstUpdate.Item3 != null)
                    {
                        sceneDatas.AddRange(rstUpdate.Item3);
                    }
                    //assignment chain 链条指派,处理装配链上参数的联动
                    if (_attachedPart == "All")
                    {
                        List<SimplifyParameter> simplifyParameters = new List<SimplifyParameter>();
                        // The chain starts from this parameter with the model Key as its scope,
                        // and every target reached gets the same value, whether or not the update
                        // above succeeded.
                        CompleteAssignment(param.Id, Calculate.Key, dic.Value, simplifyParameters);
                        if (simplifyParameters.Count > 0)
                        {
                            sceneDatas.AddRange(DataCenter.Instance.UpdateDataByParameterList(Calculate.InstanceKey, simplifyParameters,false));
                        }
                    }
                }
            }
            DataCenter.Instance.UpdateSceneDatas(Calculate.InstanceKey, sceneDatas);
            return rst;
        }
        /// <summary>
        /// 完成指派
        /// </summary>
        /// <param name="startId"></param>
        /// <param name="startScope"></param>
        /// <param name="newValue"></param>
        /// <param name="simplifyParameters"></param>
        private void CompleteAssignment(string startId, string startScope, object newValue, List<SimplifyParameter> simplifyParameters)
        {
            CompleteAssignment(startId, startScope, newValue, simplifyParameters, new HashSet<(string, string)>());
        }

        private void CompleteAssignment(string startId, string startScope, object newValue, List<SimplifyParameter> simplifyParameters, HashSet<(string, string)> visited)
        {
            // Tracking visited (scope, id) pairs stops cycles. With A→B and B→A in one scope,
            // starting at A adds B, then A, then stops.
            if (!visited.Add((startScope, startId))) return;
            var chains = Calculate.AssignmentChain.FindAll(o => o.SourceId == startId && o.SourceScope == startScope);
            foreach (var chain in chains)
            {
                simplifyParameters.Add(new SimplifyParameter(chain.TargetScope, chain.TargetId, newValue));
                // The recursion follows each chain target as a new source. A source already
                // visited is not followed again. A target reached by two paths is added twice.
                CompleteAssignment(chain.TargetId, chain.TargetScope, newValue, simplifyParameters, visited);      
            }
        }

        private string FormatString(string str)
        {
            // E.g. "x = 1 " becomes "x = 1 ;". Text already ending in a semicolon before trailing
            // whitespace is left alone.
            if (!str.TrimEnd().EndsWith(";"))
            {
                return str += ";";
            }
            return str;
        }
        //解析和替换数学函数，运行时解析函数和参数
        private string AnalyzeAndReplaceScript()
        {
            // If parsing fails the components are null, and the script, already stripped of
            // declarations, is used unchanged.
            var components = RawParser.Parse(Calculate.Script, out var errorMessage);
            if (components != null)
            {
                var string_ = ScriptUnits.ParseMathFunction(Calculate, components, _parameters);//转MAP关联传递函数
                return string_;
            }
            return Calculate.Script;
        }
        //获取全局变量
        private IEnumerable<string> GetGlobalVariable()
        {
            // Calculate.Script is overwritten below with the stripped text. On a later generation,
            // if it still equals that text, the saved raw script is used, so the declarations are
            // found again instead of being lost.
            string content = Calculate.Script;
            if (_rawScript != null && content == _strippedScript) content = _rawScript;
            _rawScript = content;
            List<string> list = new List<string>();
            foreach (var item in ScriptUnits.CsharpAccessModifiers)
            {
                int startIndex = 0;
                while (startIndex < content.Length)
                {
                    //获取当前程序集的访问修饰符第一个索引
                    var modifierIndex= content.IndexOf(item, startIndex);
                    //没有则推出，寻找下一个修饰符
                    if (modifierIndex == -1)
                    {
                        break;
                    }
                    //寻找本行的分号
                    var semicolonIndex = content.IndexOf(';', modifierIndex);
                    // A modifier with no semicolon after it ends the search for that modifier
                    // only.
                    if (semicolonIndex == -1)
                    {
                        break;
                    }
                    // The declaration runs from the modifier through the next semicolon. Replace
                    // then removes every copy of it, and scanning restarts at 0 on the shortened
                    // text.
                    string declaration = content.Substring(modifierIndex, semicolonIndex - modifierIndex + 1);
                    list.Add(declaration);
                    content = content.Replace(declaration, "");
                    startIndex = 0;
                }
            }
            Calculate.Script=content.Trim();
            _strippedScript = Calculate.Script;
            return list;
        }
        //替换双引号为单引号
        private string ConvertDoubleQuotesToSingleQuotes(string stringValue)
        {
            // The condition is placed inside a double-quoted literal in the generated
            // ConditionalSelection call, so its own double quotes become single quotes, e.g.
            // a=="on" becomes a=='on'.
            string rst = stringValue.Replace("\"", "'");
            return rst.Trim();
        }
    }
}
