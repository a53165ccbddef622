/*
 * Imports a Modelica file into the current workspace as a constraint block, with one constraint
 * parameter for each model variable. ImportModelicaModel starts the OpenModelica engine behind a
 * loading indicator, loads the file and reads the model's instance JSON. It then runs a short
 * simulation so the engine also reports derivative variables such as der(x). GetAllVariables
 * merges those derivatives into the parsed element list. ImportModel is then posted to the UI
 * thread, where it creates the block, its parameters and their start values, and copies the source
 * file. The _ownerId field carries the target container from the import call into those later
 * UI-thread helpers.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.Interface;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.OpenModelica
{
    public class ImportModelicaService
    {
        /// <summary>
        /// Set by each ImportModelicaModel call and read later by CreateConstraintBlock and
        /// CreateProperty, which run from the posted UI-thread callback.
        /// </summary>
        private string _ownerId;
        private string _tempDirectoryPath;
        private OpenModelicaController _modelica;

        public async Task ImportModelicaModel(string ownerId, string fileName)
        {
            try
            {
                _modelica = OpenModelicaController.Instance;
                _ownerId = ownerId;   // 这个 ownerId 是装载数据的容器Id，比如模块Block或者需求AP_Requirement等

                // The early returns inside this lambda end only the lambda, so the finally block
                // below still quits the engine on every path.
                await ProgressService.Instance().RunWithLoadingAsync("导入 Modelica 模型中...", async () =>
                {
                    //启动OpenModelica引擎
                    if (_modelica.Init() <= 0)
                    {
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            SysMessageBox.Show("当前环境可能未安装 OpenModelica，请安装后再试", "导入失败");
                        });
                        return;
                    }

                    //替换掉path中的反斜杠
                    string path = fileName.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                    //加载模型
                    var id = _modelica.LoadModel(path);
                    if (string.IsNullOrEmpty(id))
                    {
                        // omc's own errors say why the file does not load (a parser error, a missing file).
                        var error = _modelica.GetErrorString();
                        await Dispatcher.UIThread.InvokeAsync(() => SysMessageBox.Show(error, "导入失败"));
                        return;
                    }
                    //获取当前打开的模型信息
                    var modelJson = _modelica.GetModelInstanceJson(id);

                    //设置模型文件存储路径
                    _tempDirectoryPath = Path.Combine(Global.LocalConfigPath, "TempData", "ModelicaTemp");
                    if (!Directory.Exists(_tempDirectoryPath))
                    {
                        Directory.CreateDirectory(_tempDirectoryPath);
                    }

                    //为了获取模型变量，所以需要先进行仿真
                    var jsonFile = _modelica.Simulate(_tempDirectoryPath, id, 0.0, 1.0, 0.002, 500, "csv", "");

                    //获取所有变量，包含各种status变量
                    var _modelVars = _modelica.GetModelVars(jsonFile);

                    //解析模型信息
                    var modelInfo = JsonSerializer.Deserialize<ModelicaModel>(modelJson, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
                    // The merged model holds the elements from the instance JSON plus one extra
                    // element for each der(...) name found in the simulation variables.
                    ModelicaModel modelicaModel = GetAllVariables(_modelVars, modelInfo);

                    //跳转到UI线程进行数据创建
                    Dispatcher.UIThread.Post(() => ImportModel(modelicaModel, fileName));
                });
            }
            catch (Exception ex)
            {
                // Failures are only logged here, and the user sees no message for them.
                Serilog.Log.Error(ex, "Modelica 导入异常");
            }
            finally
            {
                // Runs even when Init failed or loading returned early, so the engine is shut down
                // after every attempt.
                _modelica.Quit();
            }
        }

        /// <summary>
        /// 获取模型中所有变量(包括status变量)
        /// </summary>
        /// <param name="vars"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        private ModelicaModel GetAllVariables(List<string> vars, ModelicaModel model)
        {
            // Builds a new Elements list so the derivative entries added below do not change
            // model.Elements; a null list becomes an empty one.
            ModelicaModel cloneModel = new ModelicaModel()
            {
                Name = model.Name,
                Restriction = model.Restriction,
                Elements = new List<Element>(model.Elements ?? new List<Element>())
            };

            // The lazy group stops at the first closing parenthesis, so "der(body.v)" yields the
            // base name "body.v"; variable names without der( are skipped because they already
            // appear among the model elements.
            string pattern = @"der\((.*?)\)";
            foreach (var item in vars)
            {
                Match match = Regex.Match(item, pattern);
                if (match.Success)
                {
                    string baseName = match.Groups[1].Value;
                    // The derivative takes its base element's type, or "Real" when no element has
                    // that name; a missing base also gives the comment "der()" because the null
                    // comment concatenates as empty.
                    Element? info = model.Elements?.FirstOrDefault(c => c.Name == baseName);
                    cloneModel.Elements.Add(new Element
                    {
                        Name = item,
                        Type = info?.Type ?? "Real",
                        Comment = "der(" + info?.Comment + ")"
                    });
                }
            }
            return cloneModel;
        }

        /// <summary>
        /// 导入模型
        /// </summary>
        /// <param name="modelicaModel"></param>
        private void ImportModel(ModelicaModel modelicaModel, string fileName)
        {
            // A null result means the owner has no package owner or the instance could not be
            // created; nothing is then added, and the file is not copied.
            var item = CreateConstraintBlock(modelicaModel);
            if (item == null)
                return;

            //创建属性在模块图中显示
            CreateProperty(item, modelicaModel);

            // The copied file is linked to the new block through its id, so it is copied only
            // after the block exists: into Modelibs\<block id>\<modelName>.mo of the working folder,
            // where the Modelica solver reads it.
            var target = Path.Combine(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.WorkDir, "Modelibs", item.Id, modelicaModel.Name + ".mo");
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // Overwrites any earlier copy at the same path, so re-importing under the same block
            // id replaces the file.
            File.Copy(fileName, target, true);
            // Marks the project as changed after the block, its parameters and the copied file all
            // exist.
            GlobalInterfaceController.Instance().MainViewOperate?.SetProjectStatus(ProjectStatus.Changed);
        }
        /// <summary>
        /// 创建模块-约束模块
        /// </summary>
        /// <param name="modelicaModel"></param>
        private DataItem? CreateConstraintBlock(ModelicaModel modelicaModel)
        {
            ICurrentService iCurrent = SingleApp.Instance().CurrentWork;

            //获取父节点
            if (!iCurrent.TryGetPackageOwner(_ownerId, out var parentBusinessModel))
                return null;

            // The block is instantiated under the owner id but added to the package owner's id;
            // its Value and the modelName property both hold the model name, which also names the
            // copied .mo file.
            DataItem? constraintBlock = iCurrent.CreateInstance("ConstraintBlock".ToSchemaId(), _ownerId);
            if (constraintBlock != null)
            {
                constraintBlock.Value = modelicaModel.Name;
                iCurrent.AddNew(parentBusinessModel.Id, constraintBlock);
                // Attaches the Modelica stereotype on top of the constraint block's own type.
                iCurrent.TryAttachExtraStereotypes(constraintBlock, "Modelica".ToStereotypeId());
                constraintBlock.TrySetDataPropertyValue("modelName", modelicaModel.Name);
                ProductTreeServiceProxyer.Instance().AddTreeNode(constraintBlock);
            }
            return constraintBlock;
        }

        /// <summary>
        /// 创建属性
        /// </summary>
        /// <param name="blockItem"></param>
        /// <param name="modelicaModel"></param>
        private void CreateProperty(DataItem blockItem, ModelicaModel modelicaModel)
        {
            //获取当前工作区
            ICurrentService iCurrent = SingleApp.Instance().CurrentWork;

            //获取block的父节点
            if (!iCurrent.TryGetPackageOwner(_ownerId, out var parentBusinessModel))
                return;

            // Creates one parameter per element, including the der(...) entries added by
            // GetAllVariables, in list order.
            foreach (var ele in modelicaModel.Elements)
            {
                var paramProp = iCurrent.CreateInstance("ConstraintParameter".ToSchemaId(), blockItem.Id);
                paramProp.Value = ele.Name;

                // 获取变量对应的Type和DataValue
                var (typeId, dataValueType) = GetTypeInfo(ele.Type);
                // 设置属性的Type
                paramProp.TrySetDataPropertyValue("type", typeId);
                iCurrent.AddNew(parentBusinessModel.Id, paramProp);

                string startValue = ExtractInitialValue(ele);
                // A literal value object is created only when a start value was found, so
                // parameters without one get no default value.
                if (!string.IsNullOrWhiteSpace(dataValueType) && !string.IsNullOrWhiteSpace(startValue))
                {
                    // 创建对应的Value对象
                    var valueProp = iCurrent.CreateInstance(dataValueType, paramProp.Id);
                    valueProp.TrySetDataPropertyValue("value", startValue);

                    iCurrent.AddNew(parentBusinessModel.Id, valueProp);

                    // The parameter's defaultValue holds the value object's id, which links the
                    // two.
                    paramProp.TrySetDataPropertyValue("defaultValue", valueProp.Id);

                    // The parameter node is added to the tree before its value node.
                    ProductTreeServiceProxyer.Instance().AddTreeNode(paramProp);
                    ProductTreeServiceProxyer.Instance().AddTreeNode(valueProp);
                }
                else
                {
                    ProductTreeServiceProxyer.Instance().AddTreeNode(paramProp);
                }
            }
        }

        /// <summary>
        /// 从变量元素中提取初始值
        /// </summary>
        /// <param name="ele"></param>
        /// <returns></returns>
        private string ExtractInitialValue(Element ele)
        {
            //优先从Modifiers中获取初始值
            if (ele.Modifiers.ValueKind != JsonValueKind.Undefined && ele.Modifiers.ValueKind != JsonValueKind.Null)
            {
                // A string modifier is taken as the start value itself; an object modifier
                // contributes only its "start" member, so {"start":"1.5"} yields "1.5".
                if (ele.Modifiers.ValueKind == JsonValueKind.String)
                {
                    return ele.Modifiers.GetString() ?? string.Empty;
                }
                else if (ele.Modifiers.ValueKind == JsonValueKind.Object)
                {
                    if (ele.Modifiers.TryGetProperty("start", out JsonElement start))
                    {
                        // An object without "start", and any other JSON kind, falls through to the
                        // binding check below.
                        return start.ToString();
                    }
                }

            }

            //尝试从value.binding获取
            if (ele.Value != null && ele.Value.Binding.ValueKind != JsonValueKind.Undefined && ele.Value.Binding.ValueKind != JsonValueKind.Null)
            {
                // JsonElement.ToString gives the raw JSON text for numbers, so a binding of 2.0
                // yields "2.0".
                return ele.Value.Binding.ToString();
            }

            // An empty string tells CreateProperty to skip creating a value object.
            return string.Empty;
        }

        /// <summary>
        /// 获取类型Id 和 对应的DataValue类型ID
        /// </summary>
        /// <param name="itemType"></param>
        /// <returns></returns>
        private (string typeId, string dataValueType) GetTypeInfo(string itemType)
        {
            ICurrentService iCurrent = SingleApp.Instance().CurrentWork;
            // The match ignores case, and anything else, including a null type or a name like
            // "Modelica.Units.SI.Length", falls to Real with a LiteralReal value.
            switch (itemType?.ToLower())
            {
                case "bool":
                case "boolean":
                    return (iCurrent.GetTypeValueByName("Boolean")!, "LiteralBoolean".ToSchemaId());
                case "int":
                case "integer":
                    return (iCurrent.GetTypeValueByName("Integer")!, "LiteralInteger".ToSchemaId());
                case "string":
                    return (iCurrent.GetTypeValueByName("String")!, "LiteralString".ToSchemaId());
                default:
                    return (iCurrent.GetTypeValueByName("Real")!, "LiteralReal".ToSchemaId());
            }
        }
    }

}
