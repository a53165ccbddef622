/*
 * Turns a calculation's parameters and script into MATLAB code and runs it through the shared
 * MatlabService, either as a plain script or as a Simulink model simulation, chosen at
 * construction. Build must run first: it loads the parameter list from DataCenter into _parameters
 * and starts the service, and both run paths read that list. The plain path writes one assignment
 * per parameter ahead of the user script; the Simulink path feeds inputs to the model as
 * time-series and reads the last sample of each output. UpdateDataCenter is handed to the service
 * as a callback that maps a variable name back to its parameter and writes the value into
 * DataCenter.
 */
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Matlab;

namespace MelveRel.Sim.ScriptSolver
{
    public class MATLABSolver : ISolver
    {
        /// <summary>
        /// Filled by InitParameterList during Build; read by both script generators and by
        /// UpdateDataCenter to map names back to parameter ids.
        /// </summary>
        private readonly List<ContextParameter> _parameters = new List<ContextParameter>();


        public MATLABSolver()
        {

        }

        /// <summary>
        /// Passing true selects the Simulink path in Run; the parameterless constructor keeps the
        /// plain script path.
        /// </summary>
        public MATLABSolver(bool isSimulink)
        {
            simulink = isSimulink;
        }

        private readonly Dictionary<string, string> _mathDictionary = new Dictionary<string, string>
        {
             { "abs", "Math.Abs" },{ "asin", "Math.Asin"}, { "acos", "Math.Acos"},{ "atan", "Math.Atan"},{ "cos", "Math.Cos"},{ "sin", "Math.Sin" },{ "tan", "Math.Tan" },{ "sqrt", "Math.Sqrt" },{ "pow", "Math.Pow" },
             { "log10","Math.Log10"},{ "log","Math.Log"}
        };

        private bool simulink = false;

        /// <inheritdoc />
        public required CalculationModel Calculate { get; set; }

        /// <inheritdoc />
        public bool Build()
        {
            // Must come before any Run, since the list it fills is what the generated script and
            // the result callback use.
            InitParameterList();
            MatlabService.Service.Start();
            return true;
        }

        /// <inheritdoc />
        public Dictionary<string, object> Run(CalculationMessage msg)
        {
            // The mode is fixed at construction; msg is not read by either path.
            if (simulink)
            {
                return SimulinkRun();
            }
            else
                return MatlabRun();
        }

        private Dictionary<string, object> MatlabRun()
        {
            var errStr = string.Empty;
            try
            {
                var gerScript = BuildingScript();
                // Item1 is the MATLAB text and Item2 the name-to-value map of all parameters;
                // UpdateDataCenter goes along as the write-back callback.
                return MatlabService.Service.Run(gerScript.Item1, UpdateDataCenter, gerScript.Item2, out errStr);
            }
            catch (Exception ex)
            {
                // Any failure, including a repeated parameter name in BuildingScript, is logged
                // with errStr, which stays empty if the failure came before the service call, and
                // yields an empty result instead of an exception.
                SimLog.Output(LogKind.Error, $"{ex.Message}\r\n{errStr}");
                return new Dictionary<string, object>();
            }
        }

        /// <inheritdoc />
        public void Interrupt()
        {

        }

        private Tuple<string,Dictionary<string,object>> BuildingScript()
        {
            var texts = new StringBuilder();
            var typeProperty = GetTypeItem();
            if(typeProperty!=null)
            {
                // The folder is WorkDir\Modelibs\<item Id>\; a cd into it is emitted once for each
                // .m file found there, making it MATLAB's current folder for the code below.
                var filePath = SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.WorkDir + "\\Modelibs\\" +  typeProperty.Id + "\\";
                if (Directory.Exists(filePath))
                {
                    var files = Directory.GetFiles(filePath);
                    foreach (var file in files)
                    {
                        if(Path.GetExtension(file)==".m")
                        {
                            texts.AppendLine($"cd('{filePath}');");
                        }
                    }
                }
            }
            var vardic=new Dictionary<string,object>();
            foreach (var item in _parameters)
            {
                // Type matching ignores case; a type outside these cases emits no assignment but
                // still goes into the variable map.
                switch (item.Type.ToLower())
                {
                    case "double":
                    case "real":
                        {
                            var value = Convert.ToDouble(item.RuntimeValue);
                            // Infinite or NaN values are replaced by 0 both in the script and in
                            // the stored RuntimeValue, e.g. a value of 1/0 is written as x=0;.
                            if (Double.IsInfinity(value) || Double.IsNaN(value) || Double.IsNegativeInfinity(value))
                            {
                                item.RuntimeValue = 0;
                                value = 0;
                            }
                            // Invariant culture keeps the decimal point a dot, e.g. 2.5 is written
                            // 2.5 even where the local culture would give 2,5.
                            texts.AppendLine($"{item.Name}={value.ToString(CultureInfo.InvariantCulture)};");
                            break;
                        }
                    case "int":
                    case "integer":
                        {
                            // Integers also pass through double, so 3 is written as 3 and a stored
                            // 3.7 is written 3.7 without rounding.
                            var value = Convert.ToDouble(item.RuntimeValue);
                            texts.AppendLine($"{item.Name}={value.ToString(CultureInfo.InvariantCulture)};");
                            break;
                        }
                    case "string":
                        {
                            // The value is inserted verbatim with no quotes added, so any MATLAB
                            // quoting must already be part of the stored value.
                            texts.AppendLine($"{item.Name}={item.RuntimeValue};");
                            break;
                        }
                    case "boolean":
                        {
                            // The text "true" in any letter case becomes 1, including a bool true
                            // printed as "True"; anything else, or null, becomes 0.
                            int value = string.Equals(item.RuntimeValue?.ToString(), "true", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                            texts.AppendLine($"{item.Name}={value};");
                        }
                        break;
                }
                // Every parameter is added whatever its type; Dictionary.Add throws on a repeated
                // name, which MatlabRun catches.
                vardic.Add(item.Name, item.RuntimeValue);
            }

            // The user script comes last so it sees every assignment above; FormatString adds a
            // closing semicolon if missing, which keeps MATLAB from echoing the final statement.
            if (!string.IsNullOrWhiteSpace(Calculate.Script)) texts.AppendLine(FormatString(Calculate.Script));
            return new Tuple<string, Dictionary<string, object>>(texts.ToString(),vardic);
        }

        /// <summary>
        /// Resolves the calculation's data item; if it has a type property, the referenced item is
        /// returned instead, and null when that reference or the item itself cannot be found.
        /// </summary>
        private DataItem GetTypeItem()
        {
            DataItem typeItem = null;
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, Calculate.Key, out var item))
            {
                if (ExtendMethodService.TryGetDataProperty(item, "type", out var typeProperty))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeProperty.Value, out var pItem))
                    {
                        typeItem = pItem;
                    }
                }
                else
                    typeItem = item;
            }
            return typeItem;
        }

        /// <summary>
        /// Only the last character is checked, so a script ending in a semicolon followed by a
        /// newline gets a second semicolon appended.
        /// </summary>
        private string FormatString(string str)
        {
            if (!str.EndsWith(";")) return str + ";";
            return str;
        }

        /// <summary>
        /// Repeats GetTypeItem's lookup to locate the model folder; path stays empty when no item
        /// resolves.
        /// </summary>
        private Dictionary<string, object> SimulinkRun()
        {
            DataItem item = null;
            string path = string.Empty;
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, Calculate.Key, out var cItem))
            {
                if (ExtendMethodService.TryGetDataProperty(cItem, "type", out var typeProperty))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeProperty.Value, out var pItem))
                    {
                        item = pItem;
                    }
                }
                else
                    item = cItem;
            }
            if (item != null)
            {
                var filePath = SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.WorkDir + "\\Modelibs\\" + item.Id + "\\";
                var fullPath = filePath + item.Value + ".slx";
                // GetDirectoryName drops the .slx file name and the trailing separator, so path
                // becomes WorkDir\Modelibs\<Id>.
                path=Path.GetDirectoryName(fullPath);
            }
            string errStr = string.Empty;
            try
            {
                var se = GenerateMatlabScript();
                // Only outputs (Direction 2) are passed, each mapped to null, as the names to
                // collect from the run.
                var parDic = _parameters.Where(c => c.Direction == 2).ToDictionary(c => c.Name, c => (object)null);
                return MatlabService.Service.Run(se, this.UpdateDataCenter, parDic, out errStr, path);
            }
            catch (Exception ex)
            {
                SimLog.Output(LogKind.Error, $"{ex.Message}\r\n{errStr}");
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Loads the model named by the type item's Value, gives every root inport a time-series,
        /// runs sim and keeps the final sample of each output parameter. A null GetTypeItem result
        /// throws at its first use here and is caught in SimulinkRun.
        /// </summary>
        private string GenerateMatlabScript()
        {
            var typeProperty = GetTypeItem();
            var sb = new StringBuilder();
            
           
            sb.AppendLine($"load_system('{typeProperty.Value}');");
            sb.AppendLine($"infoSimu = Simulink.MDLInfo('{typeProperty.Value}');");
            sb.AppendLine($"inputDataSet = Simulink.SimulationData.Dataset;");
            // Each inport first gets a placeholder timeseries(0) under its own name, so the
            // dataset matches the model's inports even where no parameter supplies a value.
            sb.AppendFormat("for runningIndexSimu = 1:size(infoSimu.Interface.Inports, 1)\r\ninputDataSet = inputDataSet.addElement(timeseries(0, 'Name', infoSimu.Interface.Inports(runningIndexSimu).Name));\r\nend\r\n");
            foreach (var item in _parameters.Where(c => c.Direction == 1))
            {
                sb.AppendLine($"[datasetOut, retIndex] = find(inputDataSet, 'Name', '{item.Name}');");
                // Inputs (Direction 1) replace their placeholder with a constant at time 0; a null
                // RuntimeValue is written as 0.
                sb.AppendLine($"inputDataSet = inputDataSet.setElement(retIndex, timeseries({Convert.ToString(item.RuntimeValue ?? 0, CultureInfo.InvariantCulture)}, 0, 'name', '{item.Name}'));");
            }
            sb.AppendLine($"set_param('{typeProperty.Value}', 'LoadExternalInput', 'on');");
            sb.AppendLine($"set_param('{typeProperty.Value}', 'ExternalInput', 'inputDataSet');");
            // ReturnWorkspaceOutputs makes sim return one output object, from which yout is read
            // below.
            sb.AppendLine($"set_param('{typeProperty.Value}', 'ReturnWorkspaceOutputs', 'on');");
            sb.AppendLine($"outputPort = sim('{typeProperty.Value}');");
            foreach (var item in _parameters.Where(c => c.Direction == 2))
            {
                // The element is found by matching the parameter name against the outport names,
                // so each output parameter must be named exactly as its outport.
                sb.AppendLine($"{item.Name} = outputPort.get('yout').get(find(ismember({{infoSimu.Interface.Outports.Name}}, '{item.Name}'))).Values.Data;");
                sb.AppendLine($"if ndims({item.Name})>2");
                // Only the final time step is kept: a 3-D signal keeps its last page, anything
                // else its last element, e.g. data [0 0.5 1] gives 1.
                sb.AppendLine($"{item.Name} = {item.Name}(:, :, size({item.Name}, 3));");
                sb.AppendLine($"else");
                sb.AppendLine($" {item.Name} = {item.Name}(length({item.Name}));");
                sb.AppendLine($"end");
            }
            String mScript = sb.ToString();
            return mScript;
        }

        #region 私有方法

        private void InitParameterList()
        {
            // Cleared first so that repeated Build calls do not duplicate entries.
            _parameters.Clear();
            foreach (string parId in Calculate.ParaIdList)
            {
                // Each id is resolved for this instance and calculation key, and the result is
                // added as returned.
                var parameter = DataCenter.Instance.GetDataByParameterId(Calculate.InstanceKey, parId, Calculate.Key);
                _parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Service callback: names with no matching parameter are ignored, and the first parameter
        /// with that name wins.
        /// </summary>
        private void UpdateDataCenter(string parName, object value)
        {
            var parameter = _parameters.Find(c => c.Name == parName);
            if (parameter == null)
                return;
            DataCenter.Instance.UpdateDataByParameterId(Calculate.InstanceKey, parameter.Id, Calculate.Key, value);
        }
        #endregion
    }
}
