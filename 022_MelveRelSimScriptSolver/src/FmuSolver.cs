/*
 * Runs an FMU model as one step of a calculation schedule. Build finds the model item in the
 * current work, builds the .fmu file path from it, unpacks the file through the shared FMU
 * execution service and keeps the unpack directory. Run needs that directory and any pins that
 * Build recorded, so Build must come first. Run takes its inputs from the DataCenter parameter
 * list and fills unset pins with defaults, then simulates. Each value the simulation reports is
 * written back to the DataCenter, passed along the assignment chain and gathered into the returned
 * dictionary. The constructor clears the shared temporary unpack folder.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.Models;
using BelreVan.ScriptExcute.Fmu;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace MelveRel.Sim.ScriptSolver;

public class FmuSolver : ISolver
{
    /// <summary>
    /// Set by GetFmuFilePath only when a model item is found; otherwise it stays null and is passed
    /// to extraction as it is.
    /// </summary>
    private string? _filePath;
    /// <summary>
    /// Filled through the ref argument during Build and handed to every simulation run.
    /// </summary>
    private string fmiPath;
    /// <summary>
    /// Pin names and type names read from a stereotyped statement body. Null means there are no
    /// pins, so BuildParameters returns before adding pin defaults.
    /// </summary>
    private List<ContextParameter>? _pinParameters;
    /// <summary>
    /// Holds the parameters fetched on the latest BuildParameters call. UpdateDataCenter matches
    /// output names against them, so an output missing from this list is returned but not stored.
    /// </summary>
    private readonly List<ContextParameter> _parameters = [];
    public required CalculationModel Calculate { get; set; }

    public FmuSolver()
    {
        try
        {
            // Any exception during this cleanup is swallowed, so a failed delete does not stop the
            // solver from being created.
            var temDir = Path.Combine(Path.GetTempPath(), "ScriptExcute");
            if (Directory.Exists(temDir))
            {
                Directory.Delete(temDir, true);
            }
        }
        catch (Exception)
        {
        }


    }

    public bool Build()
    {
        try
        {
            // Any failure while resolving or unpacking the file makes Build return false instead
            // of throwing, and the exception is discarded.
            GetFmuFilePath();
            var path = string.Empty;
            FmuExecuteService.Instance().ExtractToDirectory(_filePath, ref path);
            fmiPath = path;
        }
        catch (Exception ex)
        {

            return false;
        }
        return true;
    }
    public Dictionary<string, object> Run(Engine.SchedulingEngine.MQ.CalculationMessage msg)
    {
        var resultDictionary = new Dictionary<string, object>() { };
        // The callback runs each time the simulation reports a value. A name reported twice
        // overwrites its earlier entry, so the returned map keeps the last value for each name.
        FmuExecuteService.Instance().FmuSimulationCore(fmiPath, BuildParameters(msg?.InputParameters), (name, value) =>
 {
     UpdateDataCenter(name, value);
     resultDictionary[name] = value;
 });
        return resultDictionary;
    }

    public void Interrupt()
    {
        // Cancellation goes through the shared service instance rather than through any state held
        // by this solver.
        FmuExecuteService.Instance().CancelExecute();
    }
    private void GetFmuFilePath()
    {
        DataItem? dataItem = null;
        // A key containing "language:" names a statement body, which is looked up by
        // Calculate.Script. Its pins are read only when it carries the fmu stereotype, but the
        // file path comes from that item even without the stereotype.
        if (Calculate.Key.Contains("language:"))
        {
            //   "key":"C1778F4FF9F34584AE6A9A225DFAC9BA_{{language:C1778F4FF9F34584AE6A9A225DFAC9BA}}"
            //{{language:C1778F4FF9F34584AE6A9A225DFAC9BA}}一般表示关联的语句体DataItem
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, Calculate.Script, out var instanceDataItem))
            {
                dataItem = instanceDataItem;
                if (DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, instanceDataItem, "fmu".ToStereotypeId()))
                {
                    // 获取CFi里输入或输出
                    if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, instanceDataItem.Id, out var dataItemChildren))
                    {
                        // Only children whose schema derives from Pin become parameters. A pin
                        // with no type property, or whose type id does not resolve, is skipped.
                        var dataItemCPins = dataItemChildren.FindAll(c => c.SchemaId.IsGeneralizationFrom("Pin".ToSchemaId()));
                        // A fresh list is made each time a stereotyped item with children is
                        // found, so repeated builds do not pile up pins.
                        _pinParameters = [];
                        // 获取输入输出
                        foreach (var dataItemChild in dataItemCPins)
                        {
                            //获取类型
                            if (!dataItemChild.TryGetDataProperty("type", out var property))
                                continue;
                            if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, property.Value, out var dataItemWithType))
                                continue;
                            _pinParameters.Add(new ContextParameter()
                            {
                                Name = dataItemChild.Value,
                                Type = dataItemWithType.Value
                            });
                        }
                    }
                }
            }
        }
        else
        {
            // A plain key names an instance. If it has a type property, the type's item is the
            // model, and a type id that does not resolve leaves no file path. Without a type
            // property, the instance itself is the model.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, Calculate.Key, out var instanceDataItem))
            {
                if (instanceDataItem.TryGetDataProperty("type", out var property))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, property.Value, out var item))
                    {
                        dataItem = item;
                    }
                }
                else
                {
                    dataItem = instanceDataItem;
                }
            }
        }
        if (dataItem != null)
        {
            dataItem.TryGetDataProperty("modelName", out var property2);
            // 获取二进制文件路径
            var modelLibDir = SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.WorkDir + "\\Modelibs\\" + dataItem.Id + "\\";
            // Example: work dir W, item id A and model name M give W\Modelibs\A\M.fmu, with the
            // backslash separators written into the string.
            this._filePath = modelLibDir + property2.Value + ".fmu";
        }
    }

    private Dictionary<string, object> BuildParameters(Dictionary<string, object>? dic)
    {
        // A null input map becomes a new empty one; a map that is passed in is filled in place and
        // returned.
        dic ??= [];
        // Cleared on each call so that UpdateDataCenter sees only the parameters of the current
        // run.
        _parameters.Clear();
        if (Calculate.ParaIdList != null)
        {
            foreach (var id in Calculate.ParaIdList)
            {
                var para = DataCenter.Instance.GetDataByParameterId(Calculate.InstanceKey, id, Calculate.Key);
                _parameters.Add(para);
                // Type names match regardless of case. A parameter of any other type is still
                // recorded in _parameters but is never put into the input map.
                switch (para.Type.ToLower())
                {
                    case "double":
                    case "real":
                        // Only non-finite values are replaced, and the map receives RuntimeValue
                        // rather than the converted double. So a string "1.5" stays a string,
                        // while a NaN becomes the integer 0 on the fetched parameter object.
                        double value = Convert.ToDouble(para.RuntimeValue);
                        if (double.IsInfinity(value) || double.IsNaN(value) || double.IsNegativeInfinity(value))
                        {
                            para.RuntimeValue = 0;
                        }
                        if (para.RuntimeValue == null)
                        {
                            para.RuntimeValue = 0;
                        }
                        dic[para.Name] = para.RuntimeValue;
                        break;
                    case "int":
                    case "integer":
                        if (para.RuntimeValue == null)
                        {
                            para.RuntimeValue = 0;
                        }
                        dic[para.Name] = para.RuntimeValue;
                        break;
                    case "string":
                        if (para.RuntimeValue == null)
                        {
                            para.RuntimeValue = "";
                        }
                        dic[para.Name] = para.RuntimeValue;
                        break;
                    case "boolean":
                        if (para.RuntimeValue == null)
                        {
                            para.RuntimeValue = false;
                        }
                        dic[para.Name] = para.RuntimeValue;
                        break;
                }
            }

        }

        // Pins fill only names that are not already present, so a value from the caller or from
        // the parameter list wins over a pin default.
        if (_pinParameters == null)
            return dic;
        foreach (var p in _pinParameters)
        {
            //有可能构件的初始值不为0，所以要优先从pin获取其初始值，后面再次赋
            if (dic.Keys.Contains(p.Name))
                continue;
            // Defaults are 0.0 for double or real, 0 for int or integer, "" for string and false
            // for boolean. A pin of any other type gets no entry.
            switch (p.Type.ToLower())
            {
                case "double":
                case "real":
                    dic[p.Name] = 0.0;
                    break;
                case "int":
                case "integer":
                    dic[p.Name] = 0;
                    break;
                case "string":
                    dic[p.Name] = "";
                    break;
                case "boolean":
                    dic[p.Name] = false;
                    break;
            }
        }
        return dic;
    }

    private void UpdateDataCenter(string parName, object value)
    {
        // Uses the first parameter with that name. An output with no match is neither stored nor
        // passed on.
        var parameter = _parameters.Find(c => c.Name == parName);
        if (parameter == null)
            return;
        DataCenter.Instance.UpdateDataByParameterId(Calculate.InstanceKey, parameter.Id, parameter.ActionScope,
                                                        value, 0, true, "");
        if (Calculate.AssignmentChain.Count > 0)
        {
            // Only assignments that leave this parameter within this calculation's key scope are
            // followed. Unlike the JavaScript solver's CompleteAssignment, the targets' own onward
            // assignments are not followed.
            var models = Calculate.AssignmentChain.FindAll(o => o.SourceId == parameter.Id && o.SourceScope == Calculate.Key);
            foreach (var model in models)
            {
                DataCenter.Instance.UpdateDataByParameterId(Calculate.InstanceKey, model.TargetId, model.TargetScope, value, 0, true, "");
            }
        }
    }
}
