/*
 * Runs a Modelica model through the OpenModelica controller and writes the final simulated values
 * back into DataCenter. Build resolves the .mo file path, plus pin parameters for an
 * fmu-stereotyped algorithm item, and reports whether the file exists; Run relies on what it set.
 * Run initialises OMC, turns the parameters into a -override string, loads the model, simulates
 * into a CSV file, reads its last row and writes each column that matches a parameter name back by
 * name. Failures are logged and give an empty case-insensitive result, and OMC is told to quit at
 * the end of each Run.
 */
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Engine.SchedulingEngine.MQ;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.OpenModelica;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.Extends;

namespace MelveRel.Sim.ScriptSolver
{
    public class ModelicaSolver : ISolver
    {
        
        /// <summary>
        /// Set at the start of each Run; Interrupt and Run's finally block call Quit on it.
        /// </summary>
        private OpenModelicaController _modelicaService;

        
        public CalculationModel Calculate { get; set; } = null;

        /// <summary>
        /// Set by GetFmuFilePath to WorkDir/Modelibs/&lt;item Id&gt;/&lt;modelName&gt;.mo; stays
        /// null if no item or modelName property is found.
        /// </summary>
        private string _moFilePath = null;

        /// <summary>
        /// Refilled by BuildParameters on each Run; UpdateParameter only writes back results whose
        /// name matches an entry here.
        /// </summary>
        private readonly List<ContextParameter> _parameters = new List<ContextParameter>();

        /// <summary>
        /// Pins of an fmu-stereotyped algorithm item, named by the pin and typed by its type item's
        /// Value; added to the override list where no parameter already has the same name.
        /// </summary>
        private List<ContextParameter> _pinParameters = null;
        public bool Build()
        {
            // 获取模型文件路径
            GetFmuFilePath();

            var path = _moFilePath;
            // Build succeeds only when a path was found and the file exists on disk.
            bool fileExists = !string.IsNullOrEmpty(path) && System.IO.File.Exists(path);
            return fileExists;
        }

        public Dictionary<string, object> Run(CalculationMessage msg)
        {
            try
            {
                _modelicaService = OpenModelicaController.Instance;

                if (_modelicaService == null)
                    throw new InvalidOperationException("OpenModelicaController 实例不可用。");

                // 初始化 OMC 服务（Init 返回 int）
                int initResult = _modelicaService.Init();
                // A result of zero or below counts as failure and ends in the catch.
                if (initResult <= 0)
                    throw new InvalidOperationException("OpenModelica 服务初始化失败，请检查安装路径或权限。");

                var parameter = BuildParameters();

                // 仿真参数
                int numberOfIntervals = 500;
                string outputFormat = "csv"; // 此版本生成 .csv 输出

               
                // With parameters a=1.5 and flag true this gives -override=a=1.5,flag=1; with no
                // pairs, no override is passed.
                string overrideFinal = string.IsNullOrEmpty(parameter) ? string.Empty : "-override=" + parameter;
                if (string.IsNullOrEmpty(_moFilePath))
                    throw new InvalidOperationException("模型文件路径未设置。");

                // Backslashes become forward slashes before the path is handed to OMC.
                var loadPath = _moFilePath.Replace('\\', '/');
                // 动态加载模型文件
                string loadedClassName = _modelicaService.LoadModel(loadPath);

                // The class name returned by the load is what gets simulated, not the file path.
                if (string.IsNullOrEmpty(loadedClassName))
                    throw new InvalidOperationException("无法从文件加载有效的模型类: " + _moFilePath);

                string tempDir = System.IO.Path.Combine(Global.LocalConfigPath, "TempData", "ModelicaTemp");

                // Output goes to Global.LocalConfigPath/TempData/ModelicaTemp, which is created on
                // demand.
                if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);
                // 传入解析到的模型类名以避免传入路径或空字符串
                string resultFile = _modelicaService.Simulate(tempDir, loadedClassName, SimulationTime.StartTime, SimulationTime.EndTime, SimulationTime.StepSize, numberOfIntervals, outputFormat, overrideFinal);

                // An empty result path or a missing file makes the code fetch OMC's error text for
                // the exception message.
                if (string.IsNullOrEmpty(resultFile) || !System.IO.File.Exists(resultFile))
                {
                    string omcError = _modelicaService.GetErrorString();
                    throw new InvalidOperationException("仿真执行失败或未生成结果文件。OMC 错误: " + omcError);
                }

                var result = ReadCsvResult(resultFile);
                // Values are written back before the dictionary is returned, so the caller gets
                // the raw strings while DataCenter gets converted values.
                UpdateParameter(result);
                return result;
            }
            catch (Exception ex)
            {
                // Every failure above, including the explicit throws, lands here.
                SimLog.Output(LogKind.Error, "Modelica 解算失败: " + ex.Message);

                // 返回空结果，保持调用方期望的返回类型
                return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            }
            finally
            {
                // 确保退出并释放资源
                try { _modelicaService?.Quit(); }
                catch { SimLog.Output(LogKind.Error, "Omc退出失败"); }
            }
        }

        /// <summary>
        /// Header names are trimmed and unquoted, every line is read while keeping the last
        /// non-blank one, and columns are paired by position. Values stay strings, and a repeated
        /// header name keeps the later column. Read errors are logged, and whatever was collected,
        /// possibly nothing, is returned.
        /// </summary>
        private Dictionary<string, object> ReadCsvResult(string resultFile)
        {
            var results = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (var sr = new System.IO.StreamReader(resultFile, Encoding.UTF8))
                {
                    // CSV 的首行为列名（变量名）
                    var headerLine = sr.ReadLine();
                    if (string.IsNullOrWhiteSpace(headerLine))
                        return results;

                    var names = headerLine.Split(',').Select(n => n.Trim().Trim('"')).ToArray();

                    // 读取直到最后一行（仅需要最后一行作为最终值）
                    string lastLine = null;
                    while (true)
                    {
                        var line = sr.ReadLine();
                        if (line == null) break;
                        if (!string.IsNullOrWhiteSpace(line)) lastLine = line;
                    }

                    if (!string.IsNullOrWhiteSpace(lastLine))
                    {
                        var values = lastLine.Split(',');
                        // If a row has fewer fields than the header, e.g. 3 names and 2 values,
                        // only the first 2 columns are kept.
                        int len = Math.Min(names.Length, values.Length);
                        for (int i = 0; i < len; i++)
                        {
                            var name = names[i];
                            var valStr = values[i].Trim().Trim('"');
                            results[name] = valStr;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SimLog.Output(LogKind.Error, "读取 CSV 结果失败: " + ex.Message);
            }

            return results;
        }
        /// <summary>
        /// Columns whose name matches no parameter, compared without case, are skipped.
        /// </summary>
        private void UpdateParameter(Dictionary<string, object> dic)
        {
            if (dic.Count == 0)
                return;
            foreach (var pair in dic)
            {
                var param = _parameters.FirstOrDefault(c => string.Equals(c.Name, pair.Key, StringComparison.OrdinalIgnoreCase));
                if (param == null) continue;

                object toSet = pair.Value;
                // A Boolean parameter becomes true only for 1 or true after trimming and
                // lowercasing, so 1.0 or yes become false.
                if (!string.IsNullOrEmpty(param.Type) && (string.Equals(param.Type, "Boolean", StringComparison.OrdinalIgnoreCase) || string.Equals(param.Type, "boolean", StringComparison.OrdinalIgnoreCase)))
                {
                    var s = pair.Value?.ToString()?.Trim().ToLowerInvariant() ?? string.Empty;
                    toSet = (s == "1" || s == "true");
                }
                else if (pair.Value is string s)
                {
                    // Other numeric strings are stored as double, e.g. 2.5 becomes 2.5d, and
                    // unparsable text is stored as the string.
                    if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var d)) toSet = d;
                    else if (int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var i)) toSet = i;
                }

                try
                {
                    // The write-back uses the CSV column name, not the parameter id; a failed
                    // write is logged and the loop goes on.
                    DataCenter.Instance.UpdateDataByParameterName(Calculate.InstanceKey, pair.Key, toSet);
                }
                catch
                {
                    SimLog.Output(LogKind.Error, $"回写参数失败: {pair.Key}={toSet}");
                }
            }
        }

        /// <summary>
        /// Rebuilds _parameters from the calculation's ids plus unmatched pins, and returns
        /// name=value pairs joined by commas.
        /// </summary>
        private string BuildParameters()
        {
            var sb = new StringBuilder();
            _parameters.Clear();
            List<ContextParameter> needCalParameter = new List<ContextParameter>();
            foreach (string parId in Calculate.ParaIdList)
            {
                var parameter = DataCenter.Instance.GetDataByParameterId(Calculate.InstanceKey, parId, Calculate.Key);
                needCalParameter.Add(parameter);
            }
            if (_pinParameters != null)
            {
                foreach (var pin in _pinParameters)
                {
                    // A pin is only added when no parameter has its name, compared without case.
                    if (!needCalParameter.Any(p => string.Equals(p.Name, pin.Name, StringComparison.OrdinalIgnoreCase)))
                        needCalParameter.Add(pin);
                }
            }
            foreach (ContextParameter parameter in needCalParameter)
            {
                _parameters.Add(parameter);
                // A parameter typed by a built-in primitive that is no element of the project has no Type.
                var type = parameter.Type?.ToLowerInvariant() ?? string.Empty;
                string? script = null;
                // Names containing der( stay in _parameters for write-back but are left out of the
                // override string.
                if (parameter.Name.Contains("der("))
                {

                }
                else
                {
                    try
                    {
                        switch (type)
                        {
                            case "string":
                                // Strings are wrapped in backslash-escaped quotes, e.g. abc
                                // becomes \"abc\" in the override text.
                                script = $"\\\"{parameter.RuntimeValue}\\\"";  // 字符串用双引号囲む
                                break;
                            case "boolean":
                                // Convert.ToBoolean throws on text other than true or false, which
                                // the catch below turns into 0.
                                script = Convert.ToBoolean(parameter.RuntimeValue) ? "1" : "0";
                                break;
                            default:
                                var str = parameter.RuntimeValue?.ToString() ?? string.Empty;
                                // Any other type, including an empty one, must parse as a number
                                // under invariant culture, or 0 is sent.
                                if (double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out var d))
                                {
                                    script = d.ToString(CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    script = "0";
                                }
                                break;
                        }
                    }
                    catch
                    {
                        script = (type == "string") ? "\\\"\\\"" : "0";
                    }
                    sb.Append($"{parameter.Name}={script},");
                }
            }

            // Drops the trailing comma; with no pairs, the result is empty.
            return sb.Length > 0 ? sb.ToString(0, sb.Length - 1) : string.Empty;
        }

        /// <summary>
        /// A key containing language: means Script holds the id of the algorithm item; otherwise
        /// the key's item, or the item its type property points to, is used. Without a current work
        /// nothing changes.
        /// </summary>
        private void GetFmuFilePath()
        {
            DataItem fmuItem = null;

            var work = SingleApp.Instance().CurrentWork;
            if (work == null)
                return;
            if (!string.IsNullOrEmpty(Calculate.Key) && Calculate.Key.Contains("language:"))
            {
                if (DataExtends.TryGetDataItem(work, Calculate.Script, out var algoItem))
                {
                    fmuItem = algoItem;
                    if (DataExtends.IsApplyStereotypes(work, algoItem, CustomizationExtend.ToStereotypeId("fmu", SchemaOrigin.Customization)))
                    {
                        if (DataExtends.TryGetChildDataItemsByOwner(work, algoItem.Id, out var pinItems))
                        {
                            // Keeps only child items whose schema derives from the customization
                            // Pin schema.
                            var pItems = pinItems.FindAll(c => CustomizationExtend.IsGeneralizationFrom(c.SchemaId, CustomizationExtend.ToSchemaId("Pin", SchemaOrigin.Customization)));
                            _pinParameters = new List<ContextParameter>();
                            foreach (var pin in pItems)
                            {
                                // Pins whose type cannot be resolved are left out.
                                if (ExtendMethodService.TryGetDataProperty(pin, "type", out var pinType) && DataExtends.TryGetDataItem(work, pinType.Value, out var pinTypeItem))
                                {
                                    _pinParameters.Add(new ContextParameter() { Name = pin.Value, Type = pinTypeItem.Value });
                                }
                            }


                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(Calculate.Key) && DataExtends.TryGetDataItem(work, Calculate.Key, out var item))
            {
                if (ExtendMethodService.TryGetDataProperty(item, "type", out var typeProperty) && DataExtends.TryGetDataItem(work, typeProperty.Value, out var typeItem))
                {
                    fmuItem = typeItem;
                }
                else
                    fmuItem = item;
            }
            if (fmuItem != null)
            {
                if (ExtendMethodService.TryGetDataProperty(fmuItem, "modelName", out var modelPath))
                {

                    var workDir = work.ProjectMode.ProjectService.WorkDir;
                    // For example, an item with id M1 and modelName Tank gives
                    // WorkDir/Modelibs/M1/Tank.mo.
                    _moFilePath = Path.Combine(workDir, "Modelibs", fmuItem.Id, modelPath.Value + ".mo");

                }
            }
        }

        /// <summary>
        /// Quits OMC if a run has set the controller; any error from Quit is swallowed.
        /// </summary>
        public void Interrupt()
        {
            try
            {
                _modelicaService?.Quit();
            }
            catch { }
        }
    }
}
