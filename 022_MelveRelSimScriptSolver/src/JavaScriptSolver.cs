/*
 * Runs a JavaScript calculation script against values from the DataCenter. Build takes two strings
 * from the calculation key, the part scope and the scene id, and Run depends on both, so Build
 * must come first. Run answers an "else" condition at once. Otherwise it gathers inputs, taking
 * message values for input pins and then scene or global data for each parameter id, registers
 * script functions and runs the script. A boolean result is keyed by Calculate.Key. A map result
 * is written back to the DataCenter and, for whole-scene scripts, passed along the assignment
 * chain, with all scene changes pushed in one batch.
 */
using BelreVan.ScriptExcute.JavaScript;
using System;
using System.Linq;
using BelreVan.ScriptExcute;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using System.Collections.Generic;

namespace MelveRel.Sim.ScriptSolver
{
    internal class JavaScriptSolver : ISolver
    {
        /// <summary>
        /// A new engine is created on every Run, so no script state carries over between runs.
        /// </summary>
        private JavascriptEngine? _engine;
        private string _attachedPart = string.Empty;
        private string _sceneId = string.Empty;

        /// <summary>
        /// Set from the message on each Run. When it is null, input pins contribute nothing.
        /// </summary>
        private Dictionary<string, object>? _inputParameters;

        public required CalculationModel Calculate { get; set; }

        public bool Build()
        {
            // A key of the form "<id>_{language:...}{...}" (CollaborationScriptContent, as the C# solver
            // reads it) is a statement body: it applies to all scenes and its scene id uses the part
            // before the marker.
            var models = Calculate.Key.Split(new string[] { "_{language" }, StringSplitOptions.RemoveEmptyEntries);


            // Example: key "K1_{language:X}" with context key C splits into "K1" and ":X}", which
            // gives part "All" and scene "C_K1". A key without the marker, or one that starts with
            // it, leaves a single piece and gives part equal to the key and scene "C_C".
            if (models.Length >= 2)
            {
                _attachedPart = "All";
                _sceneId = Calculate.ContextKey + "_" + models[0];
            }
            else
            {
                _attachedPart = Calculate.Key;
                _sceneId = Calculate.ContextKey + "_" + Calculate.ContextKey;
            }
            return true;
        }

        public void Interrupt()
        {

        }
        public Dictionary<string, object> Run(Engine.SchedulingEngine.MQ.CalculationMessage msg)
        {
            _engine = new JavascriptEngine();
            // For condition scripts (ScriptType 1), a body of "else", in any letter case and with
            // surrounding whitespace, returns true without running the engine.
            if (Calculate.ScriptType == 1)
            {
                var script = Calculate.Script.Trim().ToLower();
                if (script == "else")
                {
                    // else分支直接返回true
                    return new Dictionary<string, object>()
                    {
                        { Calculate.Key, true }
                    };
                }
            }
            // The calculation is assigned through the type name, so the script built-ins see
            // whichever calculation ran last.
            BuiltinFunctions.Calculation = Calculate;
            _inputParameters = msg?.InputParameters;
            var parameters = new List<ContextParameter>();
            // The list made above is replaced by the out argument.
            var properties = GetParameterList(out parameters);


            var registry = new ScriptFunctionRegistry();
            registry.RegisterFunction(_engine, ScriptLanguage.Javascript, Calculate.ScriptTokens);
            var resultDictionary = _engine.Execute(Calculate.Script, properties);

            Dictionary<string, object> results;
            // For constraint messages the script result must be a boolean, because it is unboxed
            // directly to bool.
            if (msg != null && msg.CalculationMessageType == Engine.SchedulingEngine.MQ.CalculationMessageType.Constraint)
            {
                results = new Dictionary<string, object>()
                {
                    {Calculate.Key,(bool)resultDictionary}
                };
            }
            else if (resultDictionary is bool b)
            {
                var temResult = b;
                results = new Dictionary<string, object>()
                {
                    {Calculate.Key, temResult}
                };
                // In constraint validation every parameter id also maps to the same boolean. For
                // example, ids P1 and P2 with a false result give {Key: false, P1: false, P2:
                // false}.
                if (Calculate.IsContraintValidate)
                {
                    foreach (var parId in Calculate.ParaIdList)
                    {
                        results[parId] = temResult;
                    }
                }
            }
            else
            {
                // Any other result is treated as a name-to-value map. If UpdateDataCenter yields
                // no entries, the script's own map is returned unchanged.
                results = (Dictionary<string, object>)resultDictionary;
                var newResult = UpdateDataCenter(results, parameters);
                if (newResult.Any())
                {
                    results = newResult;
                }
            }
            return results;
        }

        private Dictionary<string, object> GetParameterList(out List<ContextParameter> parameters)
        {
            parameters = [];
            var propertyKeys = new Dictionary<string, object>();

            // Input pins are read only when the message carried input values. Each is keyed by its
            // converted name and takes the message value found under its plain name, or its
            // runtime value when that is absent.
            foreach (var input in Calculate.InputPinParameters)
            {
                //传入的入参则以传入的值为准
                if (_inputParameters != null)
                {
                    propertyKeys.Add(input.ConvertName, _inputParameters.TryGetValue(input.Name, out var value) ? value : input.RuntimeValue);
                    parameters.Add(input);
                }
            }

            //获取对应的sceneId的数据 对应具体构件及私有参数
            var items = DataCenter.Instance.GetData(Calculate.InstanceKey, _sceneId);

            ContextParameter? parData;
            // Instance构件级，Private私有参数级。直接获取所有的数据。当取不到时到DataCenter取全局数据
            foreach (var item in Calculate.ParaIdList)
            {
                parData = null;

                if (items != null)
                {
                    // The entry scoped to this part is preferred, then any entry with the id, then
                    // a DataCenter lookup by id and part. An id found nowhere is left out of the
                    // script's inputs.
                    parData = items.Find(o => o.Id == item && o.ActionScope == _attachedPart);
                    if (parData == null)
                    {
                        parData = items.Find(o => o.Id == item);
                    }
                }

                if (parData == null)
                {
                    parData = DataCenter.Instance.GetDataByParameterId(Calculate.InstanceKey, item, _attachedPart);
                }
                // A non-null MultipleValues is passed to the script instead of RuntimeValue.
                if (parData != null)
                {
                    // Under the model's name, which the script uses (it is not rewritten) and UpdateDataCenter
                    // looks the results up by; ConvertName is the C# solver's name for the same parameter.
                    propertyKeys.Add(parData.Name,
                        parData.MultipleValues ?? parData.RuntimeValue);
                    parameters.Add(parData);
                }
            }

            return propertyKeys;
        }
        private Dictionary<string, object> UpdateDataCenter(Dictionary<string, object> resultDic, List<ContextParameter> parameters)
        {
            var result = new Dictionary<string, object>();
            var updatedItems = new List<SceneData>();
            //单独的场景赋值

            ContextParameter? contextParameter;
            foreach (var dic in resultDic)
            {
                // Result names are matched against the gathered parameters by model name, and
                // unmatched names are dropped from the returned results.
                contextParameter = parameters.Find(c => c.Name == dic.Key);
                if (contextParameter == null)
                    continue;

                var (scenePropertyOK, sceneDataNull, changedItems) = DataCenter.Instance.UpdateDataByParameterId(Calculate.InstanceKey, contextParameter.Id, _attachedPart, dic.Value, 0, false, Calculate.SolverPid);

                // The first attempt writes only the solver's own parameters; for a specific part a
                // failed or rejected update is retried without that owner limit.
                if (!scenePropertyOK || !sceneDataNull)
                {
                    // 作用域参数作用范围只应该影响当前场景，除非显示表示传播范围。
                    //如果作用域范围更新当前场景下的作用域范围没有，或者没有跟新的空间，则更新作用域参数
                    if (_attachedPart != "All")
                        (scenePropertyOK, sceneDataNull, changedItems) = DataCenter.Instance.UpdateDataByParameterId(Calculate.InstanceKey, contextParameter.Id, _attachedPart, dic.Value, 0, false);
                }


                // A successful write is reported by parameter id, and an output whose scene
                // property was not found is reported by name. A double equal to MaxValue or
                // infinite is reported as null; for example, Infinity for parameter P gives {P:
                // null}.
                if (scenePropertyOK && sceneDataNull)
                {
                    if (dic.Value is double valueDouble && (valueDouble == double.MaxValue || double.IsInfinity(valueDouble)))
                        result[contextParameter.Id] = null!;
                    else
                        result[contextParameter.Id] = dic.Value;
                }
                else if (scenePropertyOK == false)
                {
                    if (dic.Value is double valueDouble && (valueDouble == double.MaxValue || double.IsInfinity(valueDouble)))
                        result[contextParameter.Name] = null!;
                    else
                        result[contextParameter.Name] = dic.Value;
                }
                // Changed scene data from every output is collected here and pushed to the
                // DataCenter once, after the loop.
                if (changedItems != null)
                {
                    updatedItems.AddRange(changedItems);
                }
                // Only whole-scene scripts follow the assignment chain, starting from the
                // parameter id in this calculation's key scope.
                if (_attachedPart == "All")
                {
                    List<SimplifyParameter> simplifyParameters = [];
                    CompleteAssignment(contextParameter.Id, Calculate.Key, dic.Value, simplifyParameters);
                    if (simplifyParameters.Count > 0)
                    {
                        updatedItems.AddRange(DataCenter.Instance.UpdateDataByParameterList(Calculate.InstanceKey, simplifyParameters, false));
                    }
                }

            }
            // Called after every run, even when the list is empty.
            DataCenter.Instance.UpdateSceneDatas(Calculate.InstanceKey, updatedItems);


            return result;
        }
        private void CompleteAssignment(string startId, string startScope, object? newValue, List<SimplifyParameter> simplifyParameters)
        {
            // Walks depth-first: for A to B to C the list gets B and then C, each carrying the
            // script's value for A.
            var assignments = Calculate.AssignmentChain.FindAll(o => o.SourceId == startId && o.SourceScope == startScope);
            foreach (var assignment in assignments)
            {
                simplifyParameters.Add(new SimplifyParameter(assignment.TargetScope, assignment.TargetId, newValue));
                CompleteAssignment(assignment.TargetId, assignment.TargetScope, newValue, simplifyParameters);
            }
        }
    }
}
