/*
 * Turns a model item and everything it owns into Modelica source text and writes it to a .mo file.
 * ExportModelica clears the shared collections, then CreateModel and ParsingBlock recurse through
 * blocks, ports, properties, generalizations, constraints, connectors and state machines. Along
 * the way they register one element per exported type in _dicModelElements and append
 * declarations, equations and annotation strings to those elements. Value types found during the
 * walk are gathered and turned into unit type definitions by CreateUnit only after the walk ends.
 * Diagram geometry from map sets and element XML is converted to centred coordinates and appended
 * as placement and line annotations. When more than one element was produced, they are wrapped in
 * a package named after the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Media;
using Serilog;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using Rectangle = System.Drawing.Rectangle;

namespace GARVELIO.MelveRel.OpenModelica;

/// <summary>
/// Only one instance exists, created lazily. Every export reuses its fields and the static
/// ValueProperties list, and each export starts by clearing them.
/// </summary>
public class ModelicaExportService
{
    private MDocument _document;
    
    /// <summary>
    /// Counts the input and output interface ports already placed, per model name. The running
    /// count sets the vertical slot of each new port's placement annotation.
    /// </summary>
    private readonly Dictionary<string,int> inPortDic = new Dictionary<string,int>();
    private readonly Dictionary<string, int> outPortDic = new Dictionary<string,int>();
    // 存储参数的元素映射
    private readonly List<MElement> _parametersElements = new();

    // 存储方程的元素映射
    private readonly Dictionary<string, MElement> _equationElements = new();

    /// <summary>
    /// Ids of state-graph sources and targets already connected during one StmEquation walk.
    /// GetConnection uses how often an id occurs as the port index, and stops when a source
    /// repeats.
    /// </summary>
    private readonly List<string> _sourceList = new();
    private readonly List<string> _targetList = new();

    // 存储创建的模型的元素映射
    private readonly Dictionary<string, MElement> _dicModelElements = new();

    // 存储模型的泛化关系
    private readonly List<GeneralizationDataItem> _generalizationElements = new();

    // 存储连接器的方程语句（connector类型）
    private readonly Dictionary<string, MElement> _dicConnectors = new();

    // 存储值类型
    private readonly List<DataItem> _valueTypeList = new();

    /// <summary>
    /// Shared list of state-graph entries, looked up by id in StmAlgorithm and GetConnection; it is
    /// cleared at the start of each export.
    /// </summary>
    internal static List<ValueProperty> ValueProperties = new();

    /// <summary>
    /// Set from the caller's exportType. It decides how CreateProperty declares properties that
    /// carry neither the PhSConstant nor the PhSVariable stereotype.
    /// </summary>
    private PropertyExportEnum exportEnum;

    // 单元类型字典
    private readonly Dictionary<string, List<string>> _unitDic = new();

    // 当前image数据
    private MapSetModel _currentMapSetModel;

    // 是否导出了图的信息
    private bool _exportDiagramInfo = true;
    /// <summary>
    /// Diagram size last read by GetDiagramSize. ConvertToCenterCoordinates uses it, so it must be
    /// set before any rectangle is converted.
    /// </summary>
    private int _height = 0;
    private int _width = 0;

    #region 单例

    /// <summary>
    /// Lazy creates the instance on the first access to Instance and not before.
    /// </summary>
    private static readonly Lazy<ModelicaExportService> Lazy =
        new(() => new ModelicaExportService());

    public static ModelicaExportService Instance => Lazy.Value;
    
    /// <summary>
    /// Read on every use, so each call works against whatever work the application holds at that
    /// moment.
    /// </summary>
    private ICurrentService CurrentService => SingleApp.Instance().CurrentWork;

    #endregion

    private ModelicaExportService()
    {
    }

    #region 对外导出方法

    /// <summary>
    /// 导出Modelica
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="fullName"></param>
    /// <param name="exportType"></param>
    public void ExportModelica(DataItem dataItem, string fullName, int exportType)
    {
        // 先清除之前导出的信息
        _dicModelElements.Clear();
        // Every collection that feeds the output is cleared first, because the same instance and
        // the static list are reused across exports and leftover entries would appear in the next
        // file.
        ValueProperties.Clear();
        _parametersElements.Clear();
        _equationElements.Clear();
        _dicConnectors.Clear();
        _valueTypeList.Clear();
        _generalizationElements.Clear();
        outPortDic.Clear();
        inPortDic.Clear();

        // 设置导入属性的导出枚举
        exportEnum = (PropertyExportEnum)exportType;

        // Any exception during the export is logged below and not rethrown, so the caller sees no
        // failure and no file is written.
        try
        {
            // 1.获取当前的包名称
            var stringBuilder = new StringBuilder();
            // The package name, also used for a single model, is the file name up to its last
            // ".mo"; for "C:\out\Motors.mo" it is "Motors".
            var packageName = Path.GetFileName(fullName);
            var lastIndex = packageName.LastIndexOf(".mo", System.StringComparison.Ordinal);
            // A file name without ".mo" gives index -1, so Substring throws and the catch below
            // logs it.
            var projectName = packageName.Substring(0, lastIndex);
            stringBuilder.Append(projectName);

            // 1.创建MDocument文档
            _document = new MDocument();

            // 获取当前子对象
            if (!CurrentService.TryGetChildDataItemsByOwner(dataItem.Id, out var childDataItems)) return;

            // The map set owned by the exported item is kept so ExportElementPointInfo can tell
            // shapes drawn on this diagram from those drawn on other diagrams.
            _currentMapSetModel =
                (MapSetModel)childDataItems?.FirstOrDefault(c => c is MapSetModel);

            // 获取当前images的尺寸信息
            var diagramSize = GetDiagramInfo(_currentMapSetModel);

            // 创建当前model
            CreateModel(dataItem).Annotation = diagramSize;

            // Runs after the model walk, because CreateProperty collects the value types it turns
            // into type definitions during that walk.
            CreateUnit();

            // A single exported element is written on its own. Two or more, such as a block plus
            // its part types or unit types, are nested under a package named after the file.
            if (_dicModelElements.Count > 1)
            {
                var package = new MElement("package", projectName);
                _document.Add(package);
                foreach (var dicModelElement in _dicModelElements)
                {
                    package.Add(dicModelElement.Value);
                }
            }
            else
            {
                // With a single entry, this is the model of the exported item itself, since
                // CreateModel registered it first.
                _document.Add(_dicModelElements.FirstOrDefault().Value);
            }
            var text = _document.GetString();
            // The rendered text is saved only if every step above succeeded.
            Save(fullName, text);
        }
        catch (Exception e)
        {
            // Only the stack trace is logged, not the exception message.
            Log.Error("Modelica文件导出失败:" + e.StackTrace);
        }
    }

    #endregion

    #region 解析功能块

    /// <summary>
    /// 解析功能块
    /// </summary>
    /// <param name="dataItem">功能块</param>
    /// <param name="children"></param>
    private void ParsingBlock(DataItem dataItem, List<DataItem> children)
    {
        // Cleared per block, because CreateModel calls this method for every nested type. In the
        // loop below the kind checks run in order Port, FlowProperty, Property, Generalization, so
        // an item that matches several kinds is handled by the first. State machines, constraint
        // properties and connectors are left out of the loop and handled afterwards.
        _parametersElements.Clear();
        // 获取功能快下的所有子对象
        foreach (var c in children.Where(c => !c.SchemaId.IsGeneralizationFrom("StateMachine".ToSchemaId()) &&
                                              !c.SchemaId.IsGeneralizationFrom("ConstraintProperty".ToSchemaId()) &&
                                              !c.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId())).ToList())
            // 判断子对象的类别
            if (c.SchemaId.IsGeneralizationFrom("Port".ToSchemaId()))
            {
                // 获取对应的当前功能块下的 modelica 的元素 同时在全局变量model 写入一个此功能下的端口且modelica中type类型为uint,由后续的GetModel方法改下添加
                var modelElement = _dicModelElements.Keys.Contains(dataItem.Id)
                    ? _dicModelElements[dataItem.Id]
                    : CreateModel(dataItem);
                // CreateModel registers the block before calling this method, so the lookup above
                // finds the existing model and CreateModel is not reached from here.
                CreatePort(c, modelElement);
            }
            else if (c.SchemaId.IsGeneralizationFrom("FlowProperty".ToSchemaId()))
            {
                var modelElement = _dicModelElements.Keys.Contains(dataItem.Id)
                    ? _dicModelElements[dataItem.Id]
                    : CreateModel(dataItem);
                FlowProperties(c, modelElement);
            }
            else if (c.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()))
            {
                var modelElement = _dicModelElements.Keys.Contains(dataItem.Id)
                    ? _dicModelElements[dataItem.Id]
                    : CreateModel(dataItem);
                // Plain properties become declarations through CreateProperty, which also exports
                // the property's type as its own model or collects it as a value type.
                CreateProperty(c, modelElement);
            }
            // 判断序列化后的数据是否是泛化，并且泛化的目标是一个功能块
            else if (c.SchemaId.IsGeneralizationFrom("Generalization".ToSchemaId()) &&
                     dataItem.SchemaId.IsGeneralizationFrom("Block".ToSchemaId()))
            {
                // 获取当前的源数据和目的数据
                if (CurrentService.TryGetDataItem(c.TargetId, out var targetItem))
                {
                    // 创建继承关系
                    var generalizationDataItem = _generalizationElements.FirstOrDefault(c =>
                        c.PDataItem.Id == targetItem.Id);
                    // All blocks that specialize the same parent share one entry: the first adds
                    // itself and the parent, and later ones only add themselves.
                    if (generalizationDataItem == null)
                    {
                        generalizationDataItem = new GeneralizationDataItem
                        {
                            MapSet = (MapSetModel)children.FirstOrDefault(c =>
                                c is MapSetModel),
                            PDataItem = targetItem
                        };
                        generalizationDataItem.DataItems.Add(dataItem);
                        generalizationDataItem.DataItems.Add(targetItem);
                        _generalizationElements.Add(generalizationDataItem);
                    }
                    else
                    {
                        // The map set is filled from the first specializing block that owns one.
                        if (generalizationDataItem.MapSet == null)
                        {
                            generalizationDataItem.MapSet =
                                (MapSetModel)children.FirstOrDefault(c =>
                                    c is MapSetModel);
                        }
                        generalizationDataItem.DataItems.Add(dataItem);
                    }

                    // The parent type is exported as its own model, so the extends clause below
                    // names a model present in the output.
                    if (!_dicModelElements.ContainsKey(targetItem.Id)) CreateModel(targetItem);
                    // 输出最终数据
                    var extendsElement = new MElement("extends", targetItem.Value);
                    // The extends element's value is the parent's name. CreateProperty may later
                    // append a redeclare clause to it.
                    var modelElement =
                        _dicModelElements.Keys.Contains(dataItem.Id)
                            ? _dicModelElements[dataItem.Id]
                            : CreateModel(dataItem);
                    modelElement.Add(extendsElement);
                }
            }

        // 添加方程语句
        DataProperty typeProperty = default;
        // Each typed constraint property adds an equation section built from the constraints of
        // its constraint block; see ConstraintProperty.
        foreach (var constraintBlock in children.Where(c => c.SchemaId.IsGeneralizationFrom("ConstraintProperty".ToSchemaId())).ToList())
        {
            // A constraint property with no type, or with an unresolved type, is skipped; the
            // later constraints, connections and state machines are still exported for this block.
            if (!CurrentService.TryGetDataProperty(constraintBlock, "type", out typeProperty)) continue;

            if (!CurrentService.TryGetDataItem(typeProperty.Value, out var constrainBlock)) continue;
            ConstraintProperty(dataItem, constrainBlock);
        }

        // 添加连接关系
        foreach (var connector in children.Where(c => c.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId())).ToList())
            if (!connector.SchemaId.IsGeneralizationFrom("BindingConnector".ToSchemaId()))
            {
                // 数据item的model
                var modelElement = _dicModelElements.Keys.Contains(dataItem.Id)
                    ? _dicModelElements[dataItem.Id]
                    : CreateModel(dataItem);
                // All connect statements of a block share one equation section, kept in
                // _equationElements under the block id.
                MElement equation;
                if (!_equationElements.ContainsKey(dataItem.Id))
                {
                    equation = new MElement("equation", "");
                    modelElement.Add(equation);
                    _equationElements.Add(dataItem.Id, equation);
                }
                else
                {
                    equation = _equationElements[dataItem.Id];
                }

                // The connector's owned items are its ends, and each end contributes one argument
                // to connect().
                CurrentService.TryGetChildDataItemsByOwner(connector.Id,
                    out var dataItems);
                var connectorSigns = new StringBuilder();
                foreach (var connectorChild in dataItems)
                {
                    // An end's role names the connected port or property, and partWithPort names
                    // the part that owns it, if there is one.
                    connectorChild.TryGetDataProperty("role", out var roleProperty);
                    connectorChild.TryGetDataProperty("partWithPort", out var partWithPortProperty);

                    CurrentService.TryGetDataItem(roleProperty?.Value, out var roleItem);
                    // Without a part, the argument is the bare role name; otherwise it is
                    // part.role. Ends r1/p and (no part)/n give "connect(r1.p,n)".
                    if (!CurrentService.TryGetDataItem(partWithPortProperty?.Value, out var partWithPointItem))
                    {
                        connectorSigns.Append(roleItem?.Value + ",");
                    }
                    else
                    {
                        connectorSigns.Append((partWithPointItem?.Value + "." + roleItem?.Value + ","));
                    }

                }

                var s = ("connect(" + connectorSigns.ToString().TrimEnd(',') + ")").Trim();
                // If the connector's drawn line is found, it is appended to the statement as a
                // Line annotation with its points and colour.
                ExportElementPointInfo(connector, ref s);
                equation?.Add(s);
            }

        // 添加辅助分支
        if (dataItem.TryGetDataProperty("classifierBehavior", out DataProperty stateMachineIdProperty))
        {
            // The classifier behaviour is exported only when it resolves to a state machine.
            CurrentService.TryGetDataItem(stateMachineIdProperty.Value, out DataItem stateMachineParent);
            if (stateMachineParent != null &&
                stateMachineParent.SchemaId.IsGeneralizationFrom("StateMachine".ToSchemaId()))
            {
                // 数据item的model
                var modelElement = _dicModelElements.Keys.Contains(dataItem.Id)
                    ? _dicModelElements[dataItem.Id]
                    : CreateModel(dataItem);

                DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess);
                var firstBehavior = dataItemAccess.GetFirstBehaviorDiagram(stateMachineParent.Id);
                // Declares an instance named "_" plus the first behavior diagram's name, typed by
                // the nested block of that name added next. For "Stm1" these are "Stm1 _Stm1" and
                // "block Stm1".
                modelElement.Add(new MElement(firstBehavior.Value, "_" + firstBehavior.Value));
                MElement behaviorRootElement = new MElement("block", firstBehavior.Value);
                modelElement.Add(behaviorRootElement);
                // Fills the nested block with steps, transitions, the block's value properties,
                // the state-graph equations and the state algorithm.
                StateMachinesDiagram(dataItem, stateMachineParent, behaviorRootElement);
            }
        }
    }

    #endregion

    #region 添加所有属性

    /// <summary>
    /// 添加所有属性
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="stMElement"></param>
    private void GetAllPropertiesByBlock(DataItem dataItem, MElement stMElement)
    {
        // 添加一些扩展的属性
        if (CurrentService.TryGetChildDataItemsByOwner(dataItem.Id, out var childDataItems))
        {
            // All owned properties, not only value properties, are passed on to EquationParameters
            // below.
            var allProperties = childDataItems.FindAll(c => c.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()));

            // Flow ports become interface declarations inside the nested block. Value properties
            // with a resolvable type become "<type> <name>" lines. Other properties add no
            // declaration here.
            foreach (var extendDataItem in allProperties)
                // 获取接口
                if (extendDataItem.SchemaId.IsGeneralizationFrom("FlowPort".ToSchemaId()))
                {
                    CreatePort(extendDataItem, stMElement);
                }
                else
                {
                    if (extendDataItem.SchemaId.IsGeneralizationFrom("ValueProperty".ToSchemaId()))
                    {
                        if (extendDataItem.TryGetDataProperty("type", out var extendProperty))
                        {
                            if (CurrentService.TryGetDataItem(extendProperty.Value,
                                    out var extendPropertyDataItem))
                            {
                                // 添加参数属性
                                stMElement.Elements.Add(extendPropertyDataItem.Value + " " +
                                                        extendDataItem.Value);
                            }
                        }
                    }
                }

            // 进入方程语句的添加
            EquationParameters(dataItem, stMElement, allProperties);
        }
    }

    /// <summary>
    /// 添加方程语句
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="stmElement"></param>
    /// <param name="allProperties"></param>
    private void EquationParameters(DataItem dataItem, MElement stmElement, List<DataItem> allProperties)
    {
        // The linking equations go into the outer model of the block that owns the state machine.
        var modelElement = _dicModelElements.Keys.Contains(dataItem.Id)
            ? _dicModelElements[dataItem.Id]
            : CreateModel(dataItem);

        // An equation section already registered under the model's key is extended; otherwise a
        // new section is created and registered.
        if (_equationElements.ContainsKey(modelElement.Value))
        {
            var equation = _equationElements[modelElement.Name];
            // Each property p becomes "p=_<nested block name>.p", tying the block's property to
            // the same-named member of the instance declared in ParsingBlock. For property x and
            // block Stm1 this gives "x=_Stm1.x".
            foreach (var extendDataItem in allProperties) equation.Add($"{extendDataItem.Value}=_{stmElement?.Value}.{extendDataItem.Value}");
        }
        else
        {
            // First linking equations for this model: a new section holds them and is registered
            // so later calls reuse it.
            var equation = new MElement("equation", "");
            foreach (var extendDataItem in allProperties) equation.Add($"{extendDataItem.Value}=_{stmElement?.Value}.{extendDataItem.Value}");

            modelElement.Add(equation);
            _equationElements.Add(modelElement.Value, equation);
        }
    }

    #endregion

    #region ConstraintProperty

    /// <summary>
    /// ConstraintProperty:创建约束的方程变量
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="constrainBlock"></param>
    private void ConstraintProperty(DataItem dataItem, DataItem constrainBlock)
    {
        // A constraint block with no owned items adds nothing.
        if (!CurrentService.TryGetChildDataItemsByOwner(constrainBlock.Id, out var children)) return;

        // Constraint texts are taken as displayed from each constraint's specification, in owner
        // order. Inherited ones are appended later by the local function.
        var constraints = children.FindAll(
            c => c.SchemaId.IsGeneralizationFrom("Constraint".ToSchemaId()));
        var constraintValues = new List<string>();
        string value = default;
        ValueCategory category = default;
        // 获取constraint的变量
        foreach (var constraint in constraints)
        {
            // The value is added as it is, even when blank, unlike inherited constraints, which
            // are skipped when blank.
            constraint.TryGetDisplayValueOfValueSpecification("specification", out value, out category);
            constraintValues.Add(value);
        }


        // 获取constraintParameters
        var properties = children.FindAll(
            c => c.SchemaId.IsGeneralizationFrom("ConstraintParameter".ToSchemaId()));
        // 让properties 获取嵌套的约束参数
        GetConstraintParameterByGeneralization(children);
        // 存储端口属性的名称和值
        var stringDic = new Dictionary<string, string>();

        // Each parameter name is mapped to the text that replaces it in the equations, found
        // through the binding line connected to the parameter.
        foreach (var constraintParameter in properties)
        {
            // The line where the parameter is the target is tried first, taking that line's
            // source. If that yields no item, the line where the parameter is the source is used,
            // taking its target.
            CurrentService.TryGetDataItemByTarget(constraintParameter.Id, out var connectList);
            CurrentService.TryGetDataItem(connectList.FirstOrDefault()?.SourceId, out var portItem);
            if(portItem == null)
            {
                CurrentService.TryGetDataItemBySource(constraintParameter.Id, out connectList);
                CurrentService.TryGetDataItem(connectList.FirstOrDefault()?.TargetId, out portItem);
            }
           
            // 获取端口的方程，若存在端口设置值，优先端口值，否则为连接的块设置的值
            var paramter = GetPortParameter(portItem, connectList.FirstOrDefault());
            // If GetPortParameter finds no diagram path, the connected item's own name is used.
            // Dictionary.Add throws if the same parameter name occurs twice.
            stringDic.Add(constraintParameter.Value, string.IsNullOrWhiteSpace(paramter) ? portItem.Value : paramter);
        }


        // No equation section is written when no constraint text was found, even if parameters
        // exist.
        if (constraintValues.Count > 0)
        {
            var modelElement = _dicModelElements.Keys.Contains(dataItem.Id)
                ? _dicModelElements[dataItem.Id]
                : CreateModel(dataItem);
            var equation = new MElement("equation", "");
            modelElement.Add(equation);
            foreach (var constraintValue in constraintValues)
            {
                // The name map built above is handed to ParameterParser.ReplaceParameter together
                // with each constraint text, and the result is one equation line.
                var constraintMethodValue = ParameterParser.ReplaceParameter(constraintValue, stringDic);
                equation.Add(constraintMethodValue);
            }
        }

        // 获取继承的约束块中的ConstraintParameter和约束
        void GetConstraintParameterByGeneralization(List<DataItem> childDataItems)
        {
            // Walks the generalization chains of the constraint block. It adds inherited
            // parameters to properties, and non-blank inherited constraint texts to
            // constraintValues, before the loops above read them.
            string specification = default;
            ValueCategory specificationCategory = default;
            foreach (var child in childDataItems.FindAll(c =>
                         c.SchemaId.IsGeneralizationFrom("Generalization".ToSchemaId())))
            {
                CurrentService.TryGetDataItem(child.TargetId, out var constraintBlock);

                if (!CurrentService.TryGetChildDataItemsByOwner(constraintBlock.Id, out var cptChildDataItems)) continue;

                var equationParameters = cptChildDataItems.FindAll(
                    c => c.SchemaId.IsGeneralizationFrom("ConstraintParameter".ToSchemaId()));
                // 添加 "ConstraintParameter" 属性
                properties.AddRange(equationParameters);
                foreach (var cptConstraint in cptChildDataItems.FindAll(cptChild =>
                             cptChild.SchemaId.IsGeneralizationFrom("Constraint".ToSchemaId())))
                {
                    cptConstraint.TryGetDisplayValueOfValueSpecification("specification", out specification, out specificationCategory);
                    if (!string.IsNullOrWhiteSpace(specification))
                    {
                        constraintValues.Add(specification);
                    }
                }

                // Recurses into the parent's own items, so grandparents and further ancestors are
                // included too.
                GetConstraintParameterByGeneralization(cptChildDataItems);
            }
        }
    }

    /// <summary>
    /// 获取端口parameter的参数
    /// </summary>
    /// <param name="data"></param>
    /// <param name="line"></param>
    /// <returns></returns>
    private string GetPortParameter(DataItem data, DataItem line)
    {
        // 根据线获取相连的图元ID
        var value = string.Empty;
        // Finds the diagram path from a binding line to the outermost shape, and builds the
        // replacement text from that shape's name.
        DataAccessService.GetProxy().GetService<IElementAccess>(out var iElement);

        // These are the diagram elements of the line and of the connected item. The matching line
        // element is the one with either end on one of the item's elements.
        var elementItems = iElement.GetMainElementItems(line.Id);
        var elementItems1 = iElement.GetMainElementItems(data.Id);
        var elementItemId = string.Empty;
        foreach (var elementItem in elementItems)
        {
            // 获取当前线链接的第一个图元
            var fistItem = iElement.GetEndElementByLine(elementItem, true);
            // 获取当前线链接的第二个图元
            var secondItem = iElement.GetEndElementByLine(elementItem, false);
            var elementItem1 =
                elementItems1.Find(c => c.Id == fistItem?.Id || c.Id == secondItem?.Id);
            if (elementItem1 != null)
            {
                elementItemId = elementItem1.Id;
                break;
            }
        }

        // When no line element touches the item, elementItemId stays empty and an empty string is
        // returned.
        GetAttach(elementItemId);

        return value;

        void GetAttach(string attachId)
        {
            if (string.IsNullOrWhiteSpace(attachId)) return;

            CurrentService.TryGetElementItem(attachId, out var elementItem);
            // Climbs AttachId parents up to the element attached directly to the canvas; that
            // element's name is the part name on the diagram.
            if (elementItem.AttachId != "Canvas") GetAttach(elementItem.AttachId);
            else
            {
                // Flow properties and flow ports give the part name alone. Anything else gives
                // part.item, for example "r1.mass".
                if (data.SchemaId.IsGeneralizationFrom("FlowProperty".ToSchemaId()) ||
                    data.SchemaId.IsGeneralizationFrom("FlowPort".ToSchemaId()))
                    value = elementItem.Name;
                else
                    value = elementItem.Name + "." + data.Value;
            }
        }
    }

    #endregion

    #region CreateProperty

    /// <summary>
    /// 创建元素的Property
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="pElement"></param>
    private void CreateProperty(DataItem dataItem, MElement pElement)
    {
        // A redefining property marks the redefined declarations as replaceable and adds a
        // redeclare clause to the owner's extends, instead of getting a normal declaration.
        if (dataItem.TryGetDataProperty("redefinedProperty", out var redefinedProperty))
        {
            CurrentService.TryGetDataItem(dataItem.OwnerId, out var ownerData);
            // The owner must already be in _dicModelElements. This holds when the call comes from
            // ParsingBlock of that owner.
            var parentElement = _dicModelElements[ownerData.Id];
            dataItem.TryGetDataProperty("type", out var typeProperty);
            CurrentService.TryGetDataItem(typeProperty.Value, out var typeData);
            // The redefining type is exported as its own model, so the redeclare clause names a
            // model present in the output.
            CreateModel(typeData);
            var bindTypes = true;
            DataProperty sourceTypeProperty = default;
            // Ids are separated by ";", and empty parts are dropped.
            foreach (var value in redefinedProperty.Value.Split(new string[] { ";" },
                         StringSplitOptions.RemoveEmptyEntries))
            {
                CurrentService.TryGetDataItem(value, out var propertyData);
                CurrentService.TryGetDataProperty(propertyData, "type", out sourceTypeProperty);
                CurrentService.TryGetDataItem(sourceTypeProperty.Value, out var typeItemData);
                CurrentService.TryGetDataItem(propertyData.OwnerId, out var sourceOwnerData);
                // In the redefined property's owner model, each declaration whose name is the type
                // name and whose value is the property name gets "replaceable " prefixed, so
                // "Motor m" becomes "replaceable Motor m".
                foreach (var element in _dicModelElements[sourceOwnerData.Id].Elements.FindAll(c =>
                         {
                             if (c.GetType() == typeof(MElement))
                             {
                                 return (c as MElement)?.Name == typeItemData.Value && (c as MElement)?.Value == propertyData.Value;
                             }
                             return false;
                         }))
                {
                    var mElement = element as MElement;
                    if (mElement != null) mElement.Name = mElement.Name.Insert(0, "replaceable ");
                }

                // 设置 重定义挂接
                if (bindTypes)
                {
                    bindTypes = false;
                    // The owner's extends elements that name the redefined property's owner get
                    // "(redeclare <type> <name>)" appended; "Base" becomes "Base(redeclare
                    // FastMotor m)".
                    foreach (var element in parentElement.Elements.FindAll(c =>
                             {
                                 if (c.GetType() == typeof(MElement))
                                 {
                                     return (c as MElement)?.Name == "extends" && ((MElement)c).Value == sourceOwnerData.Value;
                                 }
                                 return false;
                             }))
                    {
                        var mElement = element as MElement;
                        if (mElement != null)
                            mElement.Value +=
                                $"(redeclare {typeData.Value} {dataItem.Value})";
                    }

                    // The method returns at the end of the first id, so a redefining property
                    // never gets a plain declaration.
                    return;
                }
            }
        }

        // 判断数据类型
        string modelicaString = null;
        var isProperty = false;
        DataProperty property = default;
        // Properties without a type produce nothing.
        if (!CurrentService.TryGetDataProperty(dataItem, "type", out property))
        {
            return;
        }

        if (CurrentService.TryGetDataItem(property.Value, out var item))
        {
            // 判断是否是属性参数
            if (CurrentService.IsApplyStereotypes(dataItem, new[] { "PhSConstant".ToStereotypeId() }))
            {
                // PhSConstant properties are always declared as parameters, such as "parameter
                // Real k", whatever exportEnum says.
                isProperty = true;
                modelicaString = "parameter " + item.Value + " " + dataItem.Value;
                PropertyExtent(dataItem, pElement, ref modelicaString);
            }
            else if(CurrentService.IsApplyStereotypes(dataItem, new[] { "PhSVariable".ToStereotypeId() }))
            {
                isProperty = true;
                DataProperty continuousIdProperty = default;
                DataProperty isConservedProperty = default;
                // A PhSVariable without both flags adds no declaration, and its type is not
                // exported.
                if (!CurrentService.TryGetDataProperty(dataItem, "isContinuous", out continuousIdProperty)) return;

                if (!CurrentService.TryGetDataProperty(dataItem, "isConserved", out isConservedProperty)) return;
            
                // Flag text that does not parse counts as false.
                bool.TryParse(continuousIdProperty.Value, out var isContinuous);
                bool.TryParse(isConservedProperty.Value, out var isConserved);
                // 设置变量类型
                if (!isContinuous && !isConserved)
                {
                    // The two flags choose the prefix. Neither gives "discrete ", continuous only
                    // gives no prefix, conserved only gives "flow discrete ", and both give "flow
                    // ".
                    modelicaString = "discrete ";
                }
                else if (isContinuous && !isConserved)
                {
                    modelicaString = "";
                }
                else if (!isContinuous & isConserved)
                {
                    modelicaString = "flow discrete ";
                }
                else
                {
                    modelicaString = "flow ";
                }
                modelicaString = modelicaString + item.Value + " " +
                                 dataItem.Value;
                PropertyExtent(dataItem, pElement, ref modelicaString);
            }

            if (!isProperty)
            {
                // Unstereotyped properties follow exportEnum. DoNotExport skips the declaration,
                // VariableParameterExport declares a plain variable, and any other value declares
                // a parameter.
                if (exportEnum != PropertyExportEnum.DoNotExport)
                {
                    // modelicaString is still null here, and concatenating null yields just
                    // "<type> <name>".
                    if (exportEnum == PropertyExportEnum.VariableParameterExport)
                    {
                        modelicaString = modelicaString + item.Value + " " +
                                         dataItem.Value;
                        PropertyExtent(dataItem, pElement, ref modelicaString);
                    }
                    else
                    {
                        modelicaString = "parameter " + item.Value + " " + dataItem.Value;
                        PropertyExtent(dataItem, pElement, ref modelicaString);
                    }
                }
            }

            // 若是Value类型，则将值记录，后续统一导出
            if (item.SchemaId.IsGeneralizationFrom("ValueType".ToSchemaId()))
            {
                // Each value type is collected once for CreateUnit and is not exported as a model.
                // This also happens when the declaration itself was skipped.
                if (!_valueTypeList.Contains(item))
                    _valueTypeList.Add(item);
                return;
            }

            // Any other type becomes its own model; CreateModel does nothing for a type already
            // exported.
            CreateModel(item);
        }
    }

    /// <summary>
    /// Adds the default value and the diagram placement to a declaration string, then appends the
    /// string to the element. An empty string is not added.
    /// </summary>
    private void PropertyExtent(DataItem dataItem, MElement pElement, ref string propertyString)
    {
        // The default value holds the id of a value specification item; a blank id adds no start
        // value.
        dataItem.TryGetDataProperty("defaultValue", out var valueProperty);
        if (!string.IsNullOrWhiteSpace(valueProperty.Value))
        {
            // 属性的默认值
            if (CurrentService.TryGetDataItem(valueProperty.Value,
                    out var defaultValueData))
            {
                if (defaultValueData.SchemaId.IsGeneralizationFrom("ValueSpecification".ToSchemaId()))
                {
                    //说明默认值为实例
                    if (defaultValueData.TryGetDataProperty("instance", out var instanceIdProperty))
                    {
                        CurrentService.TryGetDataItem(instanceIdProperty.Value, out var instanceData);
                        var dataAccessSdk = DataAccessService.GetProxy();
                        dataAccessSdk.GetService(out IDataItemAccess iDataItem);
                        // An instance default lists each slot as
                        // "<feature>.start=<v>,<feature>.fixed=true". Slots a=1 and b=2 give
                        // "(a.start=1,a.fixed=true,b.start=2,b.fixed=true)" once the trailing
                        // comma is trimmed.
                        var slotDataItems = iDataItem.GetChildDataItemsByGeneralSchemaId(instanceData.Id,
                            "Slot".ToSchemaId());
                        var valueString = string.Empty;
                        foreach (var slotData in slotDataItems)
                        {
                            slotData.TryGetDataProperty("definingFeature", out var defindingProperty);
                            CurrentService.TryGetDataItem(defindingProperty.Value, out var defindItem);
                            var valueLiberalData = iDataItem
                                .GetChildDataItemsByGeneralSchemaId(slotData.Id, "ValueSpecification".ToSchemaId())
                                .FirstOrDefault();
                            var value = valueLiberalData.GetValueOfDefaultValue();
                            valueString += $"{defindItem.Value}.start={value},{defindItem.Value}.fixed=true,";
                        }

                        propertyString = propertyString + "(" + valueString.TrimEndString(",") + ")";
                    }
                    else
                    {
                        // A literal default appends " (start=<v>,fixed=true)"; a value of 5 yields
                        // "parameter Real k (start=5,fixed=true)".
                        var value = defaultValueData.GetValueOfDefaultValue();
                        if (!string.IsNullOrWhiteSpace(value))
                            propertyString = propertyString + " (start=" + value + ",fixed=true)";
                    }
                }
            }
        }

        // Only block-typed properties, the parts, get a placement annotation from their diagram
        // shape.
        if (dataItem.TryGetDataProperty("type", out var type) 
            && CurrentService.TryGetDataItem(type.Value, out var typeData)
            && typeData.SchemaId.IsGeneralizationFrom("Block".ToSchemaId()))
        {
            ExportElementPointInfo(dataItem, ref propertyString);
        }

        // 将属性添加进集合
        if (!string.IsNullOrWhiteSpace(propertyString))
            pElement.Add(propertyString);
    }

    #endregion

    #region FlowProperty

    /// <summary>
    /// 添加端口属性
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="modelElement"></param>
    private void FlowProperties(DataItem dataItem, MElement modelElement)
    {
        // Expands a port whose type owns flow properties into one interface declaration per flow
        // property, each named after the port.
        if (!dataItem.TryGetDataProperty("type", out var portType))
        {
            return;
        }

        if (!CurrentService.TryGetDataItem(portType.Value, out var child))
        {
            return;
        }

        if (!CurrentService.TryGetChildDataItemsByOwner(child.Id, out var children))
        {
            return;
        }

        // Only the flow properties of the port type are exported. A type with no resolvable owned
        // items returns early.
        var flowPropertyItems = children.FindAll(c =>
            c.SchemaId.IsGeneralizationFrom("FlowProperty".ToSchemaId()));

        // Holds the value type found by GetValueType for each flow property. It is not reset
        // between iterations, so a flow property whose type resolves to nothing keeps the previous
        // value.
        var modelicaInterfacesType = string.Empty;
        foreach (var flowProperty in flowPropertyItems)
        {
            flowProperty.TryGetDataProperty("direction", out var directionProperty);

            // 获取真正的值的类型
            GetValueType(flowProperty, ref modelicaInterfacesType);
            var elementAnnotation = string.Empty;

            switch (directionProperty.Value)
            {
                case "in":
                    // The interface class name is built from the value type; "Real" gives
                    // "Modelica.Blocks.Interfaces.RealInput".
                    var mElement = new MElement("Modelica.Blocks.Interfaces." + modelicaInterfacesType + "Input",
                        dataItem.Value);
                    // Counts inputs per model name, so the first input is slot 1, the second slot
                    // 2, and so on. Outputs below keep their own count.
                    if (inPortDic.TryGetValue(modelElement.Value, out var inCount))
                    {
                        inPortDic[modelElement.Value] = ++inCount;
                    }
                    else
                    {
                        inCount = 1;
                        inPortDic[modelElement.Value] = inCount;
                    }

                    // The slot picks the vertical offset of the placement when the port is drawn
                    // on another diagram; see ExportElementPointInfo.
                    ExportElementPointInfo(dataItem, ref elementAnnotation, inCount, "in");
                    mElement.Annotation =
                        elementAnnotation;

                    modelElement.Add(mElement);
                    _parametersElements.Add(mElement);
                    break;

                case "out":
                    var mElement1 = new MElement("Modelica.Blocks.Interfaces." + modelicaInterfacesType + "Output",
                        dataItem.Value);

                    if (outPortDic.TryGetValue(modelElement.Value, out var outCount))
                    {
                        outPortDic[modelElement.Value] = ++outCount;
                    }
                    else
                    {
                        outCount = 1;
                        outPortDic[modelElement.Value] = outCount;
                    }

                    ExportElementPointInfo(dataItem, ref elementAnnotation, outCount, "out");
                    mElement1.Annotation =
                        elementAnnotation;

                    modelElement.Add(mElement1);
                    _parametersElements.Add(mElement1);

                    break;

                // An inout flow property adds no interface declaration. Instead, a block-typed
                // port type becomes a connector element, and the port itself is declared through
                // CreateProperty.
                case "inout":
                    if (child.SchemaId.IsGeneralizationFrom("Block".ToSchemaId()))
                    {
                        MElement mElement2;
                        // The connector is registered under the type id, so it is written once and
                        // shared by every port of that type.
                        if (!_dicModelElements.Keys.Contains(child.Id))
                        {
                            mElement2 = new MElement("connector", child.Value);
                            _dicModelElements.Add(child.Id, mElement2);
                        }
                        else
                        {
                            mElement2 = _dicModelElements[child.Id];
                        }

                        CreateConnector(child, mElement2);
                    }

                    CreateProperty(dataItem, modelElement);

                    break;
                // Unknown or absent directions are skipped.
                default:
                    continue;
            }
        }
    }

    /// <summary>
    /// 创建端口
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="modelElement"></param>
    private void CreatePort(DataItem dataItem, MElement modelElement)
    {
        // Ports whose type cannot be resolved produce nothing.
        if (!dataItem.TryGetDataProperty("type", out var property)) return;

        if (!CurrentService.TryGetDataItem(property.Value, out var item)) return;

        //判断端口是否是基本类型的连接
        if (dataItem.SchemaId.IsGeneralizationFrom("FlowPort".ToSchemaId()))
        {
            // A FlowPort's own type name is used directly. "in" and "out" become Blocks interface
            // declarations, "inout" becomes a declaration of the type itself, and any other
            // direction adds nothing.
            dataItem.TryGetDataProperty("direction", out var directionProperty);
            MElement mElement;
            switch (directionProperty.Value)
            {
                case "in":

                    mElement = new MElement("Modelica.Blocks.Interfaces." + item.Value + "Input",
                        dataItem.Value);
                    modelElement.Add(mElement);
                    _parametersElements.Add(mElement);
                    return;

                case "out":

                    mElement = new MElement("Modelica.Blocks.Interfaces." + item.Value + "Output",
                        dataItem.Value);
                    modelElement.Add(mElement);
                    _parametersElements.Add(mElement);
                    return;

                case "inout":

                    var inoutElement = new MElement(item.Value, dataItem.Value);
                    modelElement.Add(inoutElement);
                    _parametersElements.Add(inoutElement);
                    return;
            }
        }
        else
        {
            // Other port kinds take their declarations from the flow properties of their type.
            FlowProperties(dataItem, modelElement);
        }
    }

    #endregion

    #region CreateModel

    /// <summary>
    /// 创建一个Model
    /// </summary>
    /// <param name="dataItem"></param>
    private MElement CreateModel(DataItem dataItem)
    {
        // 判断文件Item是否已经创建
        if (_dicModelElements.ContainsKey(dataItem.Id)) return null;

        // 创建一个新的Model
        MElement modelElement = new MElement("model", dataItem.Value);
        // An item already exported returns null above, so callers that need its element look it up
        // in _dicModelElements first. Registering before ParsingBlock runs lets any reference back
        // to this type stop the recursion.
        _dicModelElements.Add(dataItem.Id, modelElement);

        // 添加子组件内容
        if (!CurrentService.TryGetChildDataItemsByOwner(dataItem.Id, out var childDataItems)) return modelElement;

        // An item without owned children produces an empty model.
        ParsingBlock(dataItem, childDataItems);
        return modelElement;
    }

    #endregion

    #region CreateConnector

    /// <summary>
    /// 创建Connector
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="connector"></param>
    private void CreateConnector(DataItem dataItem, MElement connector)
    {
        // Flattens the value-typed items of a type, and of any nested non-value types, into one
        // connector.
        CurrentService.TryGetChildDataItemsByOwner(dataItem.Id, out var portChildDataItems);
        // 处理子对象的信息
        foreach (var portChild in portChildDataItems)
        {
            // 获取对应的子对象
            if (!portChild.TryGetDataProperty("type", out var dataPropertyChild)) continue;

            if (!CurrentService.TryGetDataItem(dataPropertyChild.Value, out var child)) continue;

            // Value-typed items are declared once per item id. Items typed by anything else are
            // expanded recursively into the same connector.
            if (child.SchemaId.IsGeneralizationFrom("ValueType".ToSchemaId()))
            {
                // 避免重复元素的添加
                if (!_dicConnectors.ContainsKey(portChild.Id))
                {
                    // The declaration goes through CreateProperty, so stereotypes and exportEnum
                    // apply inside the connector too.
                    CreateProperty(portChild, connector);
                    var element = new MElement(child.Value, portChild.Value);
                    _dicConnectors.Add(portChild.Id, element);
                }
            }
            else
            {
                CreateConnector(child, connector);
            }
        }
    }

    #endregion

    #region GetModelicaTypeString

    /// <summary>
    /// 递归获取真实的type类型值
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="typeName"></param>
    private void GetValueType(DataItem dataItem, ref string typeName)
    {
        // Finds the value type behind a flow property. With no owned items, the item's own type is
        // resolved; otherwise each owned item's type is resolved, and the last one found wins.
        CurrentService.TryGetChildDataItemsByOwner(dataItem.Id, out var propertyItems);
        if (propertyItems.Count <= 0)
        {
            GetItemValueType(dataItem, ref typeName);
        }

        foreach (var property1 in propertyItems)
        {
            GetItemValueType(property1, ref typeName);
        }
    }

    /// <summary>
    /// A value type ends the search with its name. Any other type is searched through its own
    /// items.
    /// </summary>
    private void GetItemValueType(DataItem dataItem, ref string typeName)
    {
        if (!dataItem.TryGetDataProperty("type", out var typeProperty)
            || !CurrentService.TryGetDataItem(typeProperty.Value, out var valueTypeItem))
        {
            return;
        }

        if (valueTypeItem.SchemaId.IsGeneralizationFrom("ValueType".ToSchemaId()))
            typeName = valueTypeItem.Value;
        else
            GetValueType(valueTypeItem, ref typeName);
    }

    #endregion

    #region Save

    /// <summary>
    /// 保存文本文件
    /// </summary>
    /// <param name="fullName"></param>
    /// <param name="str"></param>
    private void Save(string fullName, string str)
    {
        // UTF-8 is written without a byte order mark, and an existing file is replaced.
        var utf8NoBom = new UTF8Encoding(false);
        File.WriteAllText(fullName, str, utf8NoBom);
    }

    #endregion

    #region 单位类型

    /// <summary>
    /// Turns each collected value type into a unit type definition registered in _dicModelElements,
    /// so it is written alongside the models.
    /// </summary>
    private void CreateUnit()
    {
        foreach (var dataItem in _valueTypeList)
        {
            // 获取所有的单位
            if (CurrentService.TryGetChildDataItemsByOwner(dataItem.Id,out var children))
            {
                MElement unit = null;
                // More than one owned item gives a "type X" element with one extends child per
                // related unit. A single item gives a one-line alias.
                if (children.Count > 1)
                {
                    // 创始一个元素
                    unit = new MElement("type", dataItem.Value);
                    _dicModelElements.Add(dataItem.Id, unit);
                }

                // Each owned item is read as a relationship whose target is the unit's base type.
                foreach (var child in children)
                {
                    // 获取单位名称
                    CurrentService.TryGetDataItem(child.TargetId, out var unitDataItem);

                    // 添加符号
                    dataItem.TryGetDataProperty("unit", out var symbolProperty);
                    // The symbol comes from the slots owned by the item that the value type's unit
                    // property references. Only a slot whose defining feature is named "symbol" is
                    // used; the others are skipped.
                    if (DataAccessService.GetProxy().GetService(out IDataItemAccess iDataItem))
                    {
                        var slotItems = iDataItem.GetChildDataItemsByGeneralSchemaId(symbolProperty.Value,
                            "Slot".ToSchemaId());
                        foreach (var slot in slotItems)
                        {
                            slot.TryGetDataProperty("definingFeature", out var definingFeature);
                            CurrentService.TryGetDataItem(definingFeature.Value, out var flowPropertyItem);
                            if (flowPropertyItem.Value != "symbol")
                            {
                                continue;
                            }

                            // The symbol text is the default value of the slot's first value
                            // specification.
                            var value = iDataItem
                                .GetChildDataItemsByGeneralSchemaId(slot.Id,
                                    "ValueSpecification".ToSchemaId()).FirstOrDefault().GetValueOfDefaultValue();
                            // Length with one relationship to Real and symbol m gives the name
                            // "type Length=" and the value Real(unit="m").
                            if (children.Count <= 1)
                            {
                                unit = new MElement("type " + dataItem.Value + "=",
                                    unitDataItem.Value + "(unit=\"" + value + "\")");
                                _dicModelElements.Add(dataItem.Id, unit);
                            }
                            else
                            {
                                // With several relationships, each one adds "extends <base>=" with
                                // "(unit=\"<symbol>\")" under the shared type element.
                                var extendElement = new MElement(
                                    "extends " + unitDataItem.Value + "=",
                                    "(unit=\"" + value + "\")");
                                unit?.Elements.Add(extendElement);
                            }
                        }
                    }
                }
            }
        }
        
    }

    #endregion

    #region 状态机导出

    /// <summary>
    /// 状态机导出
    /// </summary>
    private void StateMachinesDiagram(DataItem ownerItem, DataItem dataItem, MElement stmElement)
    {
        // Builds the nested state-graph block from the first region of the state machine. States
        // and transitions come first, then the owner's properties, then connect equations, then
        // entry, exit and do-activity statements.
        CurrentService.TryGetChildDataItemsByOwner(dataItem.Id, out var childDataItems);

        var region = childDataItems.Find(c =>
            c.SchemaId.IsGeneralizationFrom("Region".ToSchemaId()));

        CurrentService.TryGetChildDataItemsByOwner(region.Id, out var regionChildDataItems);

        // 创建Element
        foreach (var child in regionChildDataItems)
            // 状态机的初始化
            if (child.EqualType("Initial"))
            {
                // Initial pseudostates become InitialStep elements. Their nIn and nOut are the
                // counts of relationships ending and starting at them, for example "nIn=0,nOut=1".
                var valueProperty = new ValueProperty
                {
                    Id = child.Id,
                    Type = "Initial",
                    Content = $"nIn={GetInOutCount(child)},nOut={GetInOutCount(child, false)}"
                };
                stmElement.Add(
                    new MElement("Modelica.StateGraph.InitialStep", child.Value, valueProperty));
            }
            else if (child.EqualType("SimpleState"))
            {
                var valueProperty = new ValueProperty
                {
                    Id = child.Id,
                    Type = "SimpleState",
                    Content = $"nIn={GetInOutCount(child)},nOut={GetInOutCount(child, false)}"
                };
                // Simple states become Step elements with the same counts.
                stmElement.Add(new MElement("Modelica.StateGraph.Step",
                    child.Value, valueProperty));
            }
            else if (child.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId()))
            {
                GetTransition(child, stmElement);
            }

        // Runs after the steps and transitions are added and before the equation and algorithm
        // sections, so its declarations come before them.
        GetAllPropertiesByBlock(ownerItem, stmElement);

        // 状态机的初始化方程语句
        var allStates =
            regionChildDataItems.FirstOrDefault(c =>
                c.EqualType("Initial"));
        // Only the first Initial pseudostate starts the connect walk; states that cannot be
        // reached from it get no connect statements.
        StmEquation(stmElement, allStates);

        var stateItems = regionChildDataItems.FindAll(c =>
            c.EqualType("SimpleState"));

        //状态机的算法的方程语句
        StmAlgorithm(stateItems, stmElement);
    }

    /// <summary>
    /// 状态机的初始化方程语句
    /// </summary>
    /// <param name="stmElement"></param>
    /// <param name="initial"></param>
    private void StmEquation(MElement stmElement, DataItem initial)
    {
        // Without an initial state, no equation section is added.
        if (initial == null) return;

        // 设置方程的语句
        var equation = new MElement("equation", "");
        // The visited lists are cleared, so port numbering starts at 1 for this state graph.
        _sourceList.Clear();
        _targetList.Clear();
        stmElement.Add(equation);

        // The section is registered under the block's value only the first time.
        if (!_equationElements.ContainsKey(stmElement.Value))
            _equationElements.Add(stmElement.Value, equation);

        GetConnection(initial, equation);
    }

    /// <summary>
    /// 状态机算法
    /// </summary>
    /// <param name="stateItems"></param>
    /// <param name="stmElement"></param>
    private void StmAlgorithm(List<DataItem> stateItems, MElement stmElement)
    {
        // A null or empty state list adds no algorithm section.
        if (stateItems is not { Count: > 0 }) return;

        var algorithm = new MElement("algorithm", "");
        stmElement.Add(algorithm);

        foreach (var data in stateItems)
        {
            var dataItemList = new List<DataItem>();
            var valueProperty =
                ValueProperties.Find(c => c.Id == data.Id);

            // Entry, exit and do-activity behaviors are read in this order, so their statements
            // appear in that order for each state.
            var entryProperty = DataPropertyAccess.GetDataPropertyBy(data, "entry");
            CurrentService.TryGetDataItem(entryProperty.Value, out var entryItem);

            var exitProperty = DataPropertyAccess.GetDataPropertyBy(data, "exit");
            CurrentService.TryGetDataItem(exitProperty.Value, out var exitItem);

            var doActivityProperty = DataPropertyAccess.GetDataPropertyBy(data, "doActivity");
            CurrentService.TryGetDataItem(doActivityProperty.Value, out var doActivityItem);
            dataItemList.Add(entryItem);
            dataItemList.Add(exitItem);
            dataItemList.Add(doActivityItem);
            foreach (var dataItem in dataItemList)
            {
                dataItem.TryGetDataProperty("body", out var entryBody);
                if (!string.IsNullOrWhiteSpace(entryBody?.Value))
                {
                    // Each "=" becomes ":=", CR LF pairs are removed, and a final ";" is ensured.
                    // Body "x=1" yields "if <name>.active then x:=1; end if", where <name> comes
                    // from the state's entry in ValueProperties.
                    var value = entryBody.Value.Replace("=", ":=").Replace("\r\n", "");
                    if (!value.EndsWith(";"))
                    {
                        value += ";";
                    }

                    algorithm.Add($"if {valueProperty.Name}.active then {value} end if");
                }
            }
        }
    }

    /// <summary>
    /// 获取状态机输入输出数量
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isIn"></param>
    /// <returns></returns>
    private int GetInOutCount(DataItem dataItem, bool isIn = true)
    {
        // The incoming count is the number of relationships that target the item; the outgoing
        // count is the number that start at it.
        int count;
        if (isIn)
        {
            CurrentService.TryGetDataItemByTarget(dataItem.Id, out var parentLine);
            count = parentLine.Count;
        }
        else
        {
            CurrentService.TryGetDataItemBySource(dataItem.Id, out var childLine);
            count = childLine.Count;
        }

        return count;
    }

    /// <summary>
    /// 获取状态机的连接关系
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="stmElement"></param>
    private void GetTransition(DataItem dataItem, MElement stmElement)
    {
        // The transition's owned items are searched for triggers.
        CurrentService.TryGetChildDataItemsByOwner(dataItem.Id, out var transitionItems);
        // A transition without a trigger fires on its guard, or at once when it has no guard.
        if (!transitionItems.Any(item => item.SchemaId.IsGeneralizationFrom("Trigger".ToSchemaId())))
        {
            // A guard text becomes the condition, so guard "x>5" gives "condition=x>5"; without a
            // guard the condition is "condition=true".
            string guard = null;
            if (dataItem.TryGetDataProperty("guard", out var guardProperty) &&
                CurrentService.TryGetDataItem(guardProperty.Value, out var guardItem))
            {
                guardItem.TryGetDisplayValueOfValueSpecification("specification", out guard, out _);
            }

            var valueProperty = new ValueProperty
            {
                Id = dataItem.Id,
                Type = "Transition",
                Content = string.IsNullOrWhiteSpace(guard) ? "condition=true" : $"condition={guard}"
            };
            stmElement.Add(new MElement("Modelica.StateGraph.Transition",
                dataItem.Value, valueProperty));
        }
        else
        {
            // Each trigger with a resolvable event adds its own Transition element, with the
            // transition's name and id. Triggers without an event are skipped.
            foreach (var item in transitionItems.Where(item =>
                         item.SchemaId.IsGeneralizationFrom("Trigger".ToSchemaId())))
            {
                if (!item.TryGetDataProperty("event", out var eventProperty) ||
                    !CurrentService.TryGetDataItem(eventProperty.Value, out var triggerEvent))
                {
                    continue;
                }

                // An event that is neither a time event nor a change event gives an empty content
                // string.
                var content = GetEventByTrigger(triggerEvent);
                var valueProperty = new ValueProperty
                {
                    Id = dataItem.Id,
                    Type = "Transition",
                    Content = content
                };
                stmElement.Add(new MElement("Modelica.StateGraph.Transition",
                    dataItem.Value, valueProperty));
            }
        }
    }


    /// <summary>
    /// 获取状态机的时间或者状态转换
    /// </summary>
    /// <param name="triggerEvent"></param>
    /// <returns></returns>
    private string GetEventByTrigger(DataItem triggerEvent)
    {
        var content = string.Empty;

        // 状态转换为时间事件，也就是切换时间
        if (triggerEvent.SchemaId.IsGeneralizationFrom("TimeEvent".ToSchemaId()))
        {
            // A time event with a "when" value gives a timer transition whose waitTime is that
            // text as parsed by ParameterParser.GetFloat.
            var property = DataPropertyAccess.GetDataPropertyBy(triggerEvent, "when");
            if (property != null)
            {
                // A blank when value gives an empty string.
                if (string.IsNullOrWhiteSpace(property.Value)) return content;

                var floatValue = ParameterParser.GetFloat(property.Value);
                return $"condition=true,enableTimer=true,waitTime={floatValue}";
            }
        }
        else if (triggerEvent.SchemaId.IsGeneralizationFrom("ChangeEvent".ToSchemaId()))
        {
            string value = default;
            ValueCategory category = default;
            triggerEvent.TryGetDisplayValueOfValueSpecification("changeExpression", out value, out category);
            if (value != null)
            {
                if (string.IsNullOrWhiteSpace(value)) return content;

                // One trailing ";" is dropped, so "x>5;" gives "condition=x>5".
                content = value.EndsWith(";") ? value.Trim().Substring(0, value.Length - 1) : value.Trim();
                return $"condition={content}";
            }
        }

        // Reached for other event kinds, or when the looked-up value is null.
        return string.Empty;
    }

    /// <summary>
    /// 获取状态机的连接关系
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="equationElement"></param>
    private void GetConnection(DataItem dataItem, MElement equationElement)
    {
        // A source that was already walked returns at once, which stops cycles in the state graph.
        if (_sourceList.Contains(dataItem.Id)) return;

        // 获取对象对应的所有数据集合
        var targetDatas = GetAllTargetDataBySource(dataItem);
        if (targetDatas == null) return;

        // This is the source step's entry. Inside the loop, properties2 is the transition's entry
        // and properties1 is the target's entry.
        var properties = ValueProperties.Find(c => c.Id == dataItem.Id);
        foreach (var rel in targetDatas)
        {
            // With an initial state that has two transitions, the first connect uses outPort[1]
            // and the second outPort[2]. A target reached by two transitions gets inPort[1] and
            // inPort[2].
            _sourceList.Add(dataItem.Id);
            _targetList.Add(rel.Item1.Id);
            var count = _sourceList.Count(c => c == dataItem.Id);
            var count1 = _targetList.Count(c => c == rel.Item1.Id);
            var properties1 =
                ValueProperties.Find(c => c.Id == rel.Item1.Id);
            var properties2 =
                ValueProperties.Find(c => c.Id == rel.Item2.Id);
            // 输出对应的连接关系
            equationElement.Add(
                $"connect({properties.Name}.outPort[{count}],{properties2.Name}.inPort)");
            // A target that is not a step (a final state or another pseudostate) has no inPort, so
            // the transition only leaves its source.
            if (properties1 == null) continue;
            equationElement.Add(
                $"connect({properties2.Name}.outPort,{properties1.Name}.inPort[{count1}])");

            // The walk continues depth-first from the target.
            GetConnection(rel.Item1, equationElement);
        }
    }

    /// <summary>
    /// 根据源数据获取目标对象的数据
    /// </summary>
    /// <param name="sourceDataItem"></param>
    /// <returns></returns>
    private List<Tuple<DataItem, DataItem>> GetAllTargetDataBySource(DataItem sourceDataItem)
    {
        // Returns null when the source has no outgoing relationships, which GetConnection treats
        // as a leaf.
        if (!CurrentService.TryGetDataItemBySource(sourceDataItem.Id, out var childLines))
        {
            return null;
        }

        var datas = new List<Tuple<DataItem, DataItem>>();
        foreach (var line in childLines)
        {
            // 获取所有的路线
            if (!line.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId()))
                continue;
            // Collects (target, transition) pairs for transition relationships only; targets that
            // cannot be resolved are dropped.
            if (!CurrentService.TryGetDataItem(line.TargetId, out var child))
                continue;

            datas.Add(new Tuple<DataItem, DataItem>(child, line));
        }

        return datas;
    }

    #endregion


    /// <summary>
    /// Fetches the data property service from the proxy on every access.
    /// </summary>
    private static IDataPropertyAccess DataPropertyAccess
    {
        get
        {
            DataAccessService.GetProxy().GetService(out IDataPropertyAccess iDataProperty);
            return iDataProperty;
        }
    }

    /// <summary>
    /// 获取当前图的尺寸注解信息
    /// </summary>
    /// <param name="mapSetModel"></param>
    /// <returns></returns>
    private string GetDiagramInfo(MapSetModel mapSetModel)
    {
        // 获取image信息
        var sizeInfo = "  annotation (Diagram(coordinateSystem(extent={{-100,-100},{100,100}})))";

        // With no map set, the default extent is -100 to 100 on both axes.
        if (mapSetModel != null)
        {
            var xmlData = $"{mapSetModel.MapSetInfo}";
            var mainDoc = XDocument.Parse(xmlData);
            if (mainDoc.Root != null)
            {
                // 获取屏幕的大小
                var width = mainDoc.Root.Attribute("displayWidth")?.Value;
                var height = mainDoc.Root.Attribute("displayHeight")?.Value;

                // Absent or non-numeric size attributes fall back to 200. Width 800 and height 600
                // give extent={{-400,-300},{400,300}}.
                var screeWidth = int.TryParse(width, out var w) ? w : 200;
                var screeHeight = int.TryParse(height, out var h) ? h : 200;
                // The quadruple braces in the interpolated string produce literal double braces
                // around the corner points.
                sizeInfo = $"  annotation(Diagram(coordinateSystem(extent={{{{-{screeWidth / 2},-{screeHeight / 2}}},{{{screeWidth / 2},{screeHeight / 2}}}}})))";
            }
        }

        return sizeInfo;
    }

    // 获取image的尺寸信息
    private string GetDiagramSize(MapSetModel mapSetModel)
    {
        // Returns the diagram id of the map set. As a side effect it sets _width and _height,
        // which the coordinate conversion uses.
        var value = string.Empty;
        if (mapSetModel != null)
        {
            var xmlData = $"{mapSetModel.MapSetInfo}";
            var mainDoc = XDocument.Parse(xmlData);
            if (mainDoc.Root != null)
            {
                // 获取屏幕的大小
                value = mainDoc.Root.Attribute("diagramID")?.Value;
                var width = mainDoc.Root.Attribute("displayWidth")?.Value;
                var height = mainDoc.Root.Attribute("displayHeight")?.Value;

                // Absent or non-numeric attributes give 200.
                _width = int.TryParse(width, out var w) ? w : 200;
                _height = int.TryParse(height, out var h) ? h : 200;
            }
        }
        else
        {
            // With no map set, the size is reset to 200 by 200.
            _width = 200;
            _height = 200;
        }

        return value;
    }

    /// <summary>
    /// 导出元素的点信息
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="value"></param>
    private void ExportElementPointInfo(DataItem dataItem, ref string value, int portCount = 1, string direction = "")
    {
        // 使用diagramID获取当前image的尺寸
        ElementItem mainElement = null;
        // size holds the diagram id of the owner's map set, used to pick the element drawn on that
        // diagram.
        var size = string.Empty;
        MapSetModel _mapSetModel = null;
        // If the owner has no items, _width and _height keep the values from the previous call.
        if (CurrentService.TryGetChildDataItemsByOwner(dataItem.OwnerId, out var children))
        {
            _mapSetModel = (MapSetModel)children.FirstOrDefault(c => c is MapSetModel);
            size = GetDiagramSize(_mapSetModel);
        }


        if (dataItem.TryGetMainElementItems(out var mainElements))
        {
            foreach (var element in mainElements)
            {
                var doc = XDocument.Parse(element.ElementInfo);
                var eleId = doc.Root.Attribute("diagramID")?.Value;
                // The element on the owner's diagram is preferred; otherwise the item's first
                // element is used.
                if (eleId == size) // 判断图元元素的diagraminfo是否和当前的image一致、
                {
                    mainElement = element;
                    break;
                }
            }

            if (mainElement == null)
            {
                mainElement = mainElements.FirstOrDefault();
            }
        }

        if (mainElement?.ElementInfo != null)
        {
            var doc = XDocument.Parse(mainElement?.ElementInfo);
            if (doc.Root != null)
            {
                // mapType "1" is treated as a shape placed on a diagram, and any other value as a
                // line.
                if (doc.Root.Attribute("mapType")?.Value == "1")
                {
                    // 通过服务获取图元信息
                    var rectStr = doc.Root.Attribute("rect")?.Value;
                    if (!string.IsNullOrWhiteSpace(rectStr))
                    {
                        // A shape on a diagram other than the exported one is placed as a port
                        // stacked on the diagram boundary.
                        if (_mapSetModel != _currentMapSetModel)
                        {
                            // Slot 1 sits at y 0, slot 2 at -16 and slot 3 at -32. Inputs use x
                            // -116 to -100 and anything else 100 to 116, so an input in slot 3
                            // gives extent={{-116,-32},{-100,-48}}.
                            int y = -(portCount - 1) * 16;
                            if (direction == "in")
                            {
                                value = value +
                                        $"\r\n\t\tannotation(Placement(transformation(extent={{{{-116,{y}}},{{-100,{y - 16}}}}})))";
                                return;
                            }

                            value = value +
                                    $"\r\n\t\tannotation(Placement(transformation(extent={{{{100,{y}}},{{116,{y - 16}}}}})))";
                            return;
                        }

                        // Shapes on the exported diagram are placed at their converted corner with
                        // a fixed 120 by 90 extent.
                        var rect = StringConvertToRectangle(rectStr);
                        value = value +
                                $"\r\n\t\tannotation(Placement(transformation(extent={{{{{rect.X},{rect.Y}}},{{{rect.X + 120},{rect.Y + 90}}}}})))";
                    }
                }
                else
                {
                    var pointString = new StringBuilder();

                    #region 获取连接线

                    // 获取线的信息
                    // 首先获取端点是哪个点
                    var startId = doc?.Root?.Element("sEndPoint")?.Attribute("attachID")?.Value;
                    // 沿着开始对象的外轮廓进行计算
                    var point = GetLinePoint(startId, doc);
                    // The start point lies on the border of the attached shape. It is followed by
                    // the intermediate points from the "points" attribute, split on ";", and then
                    // the end point.
                    pointString.Append($"{{{point}}},");

                    var points = doc?.Root?.Attribute("points")?.Value;
                    if (!string.IsNullOrWhiteSpace(points))
                    {
                        foreach (var point1 in points?.Split(';'))
                        {
                            pointString.Append($"{{{point1}}},");
                        }
                    }


                    var endId = doc?.Root?.Element("eEndPoint")?.Attribute("attachID")?.Value;
                    var endPoint = GetLinePoint(endId, doc);
                    pointString.Append($" {{{endPoint}}},");

                    // An absent or unparsable line colour falls back to black. The annotation
                    // lists only red, green and blue.
                    var penColorStr = doc.Root.Element("linePattern")
                        ?.Attribute("lineColor")?.Value;
                    var penColor = ColorConverter(penColorStr, Colors.Black);

                    var existString = $"{penColor.R},{penColor.G},{penColor.B}";

                    #endregion

                    // Removes the trailing comma left after the last point.
                    var content = pointString.ToString().Substring(0, pointString.Length - 1);
                    value = value +
                            $"\r\n\t\tannotation(Line(points={{{content}}},color={{{existString}}}))";
                }
            }
        }
    }

    /// <summary>
    /// Parses a decimal colour value. It tries int first, so a negative signed value is
    /// reinterpreted as unsigned; "-1" gives 0xFFFFFFFF.
    /// </summary>
    public Color ColorConverter(string value, Color defaultColor)
    {
        // 解析颜色值，并转换成 Color 类型
        if (int.TryParse(value, out var argb))
        {
            // 若是第一位为1，则直接转换，不处理第一位
            if (argb < 0)
            {
                return Color.FromUInt32((uint)(argb & 0xffffffffL));
            }

            // A non-negative value that fits an int is also valid uint text.
            if (uint.TryParse(value, out var colorValue))
            {
                return Color.FromUInt32(colorValue);
            }
        }
        else
        {
            // Values above int.MaxValue fail the int parse and are read directly as uint.
            if (uint.TryParse(value, out var colorValue))
            {
                return Color.FromUInt32(colorValue);
            }
        }


        // Empty, non-numeric or out-of-range text returns the given default.
        return defaultColor;
    }

    /// <summary>
    /// Computes a point on the border of the shape that the line end attaches to, using the border
    /// number and distance taken from the document's sEndPoint element.
    /// </summary>
    private string GetLinePoint(string elementId, XDocument document)
    {
        CurrentService.TryGetElementItem(elementId, out var element);
        var rect = XDocument.Parse(element.ElementInfo).Root.Attribute("rect")?.Value;
        if (!string.IsNullOrWhiteSpace(rect))
        {
            var rect1 = StringConvertToRectangle(rect);
            var borderNo = document.Root.Element("sEndPoint")?.Attribute("borderNo")?.Value;
            var str = document.Root.Element("sEndPoint")?.Attribute("distance")?.Value;
            var distance = int.TryParse(str, out var d) ? d : 0;
            var x = 0;
            var y = 0;
            // Border 0 or 2 gives (X+distance, Y), border 1 gives (X+Width, Y+distance), and
            // border 3 gives (X, Y+distance); any other value leaves 0,0. For X=-50, Y=70,
            // Width=40 with border 1 and distance 10, the result is "-10,80".
            if (borderNo == "0" || borderNo == "2")
            {
                x = rect1.X + distance;
                y = rect1.Y;
            }
            else if (borderNo == "1")
            {
                x = rect1.X + rect1.Width;
                y = rect1.Y + distance;
            }
            else if (borderNo == "3")
            {
                x = rect1.X;
                y = rect1.Y + distance;
            }

            return $"{x},{y}";
        }

        // A shape without a rect gives "0,0".
        return $"{0d},{0d}";
    }

    private Rectangle StringConvertToRectangle(string strRect)
    {
        // Expects "x,y,width,height". Non-numeric parts become 0, and fewer than four parts makes
        // the indexing throw.
        var s = strRect.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        var x = int.TryParse(s[0], out var x1) ? x1 : 0;
        var y = int.TryParse(s[1], out var y1) ? y1 : 0;
        var width = int.TryParse(s[2], out var w) ? w : 0;
        var height = int.TryParse(s[3], out var h) ? h : 0;
        return ConvertRectangleToCenterCoordinates(x, y, width, height);
    }

    /// <summary>
    /// 坐标转变换
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    private (int, int) ConvertToCenterCoordinates(int x, int y)
    {
        // Moves the origin to the diagram centre and flips y so it grows upward. On a 200 by 200
        // diagram, (50,30) becomes (-50,70).
        var centeredX = x - _width / 2;
        var centeredY = _height / 2 - y;

        return (centeredX, centeredY);
    }

    /// <summary>
    /// 矩形坐标变换
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <returns></returns>
    public Rectangle ConvertRectangleToCenterCoordinates(int x, int y, int width, int height)
    {
        // Both corners are converted. With x=50, y=30, w=40, h=20 on a 200 by 200 diagram, the
        // corners are (-50,70) and (-10,50), so the result is Rectangle(-50,70,40,-20), with a
        // negative height because y is flipped.
        var (x1, y1) = ConvertToCenterCoordinates(x, y);
        var (x2, y2) = ConvertToCenterCoordinates(x + width, y + height);
        return new Rectangle(
            x1,
            y1,
            x2 - x1,
            y2 - y1
        );
    }
}
