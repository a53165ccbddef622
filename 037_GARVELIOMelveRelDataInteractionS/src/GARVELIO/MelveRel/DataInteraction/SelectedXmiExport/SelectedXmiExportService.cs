/*
 * Builds a UML model in memory from the current work's data items and writes it as an XMI file,
 * either for one tree item whose path is then sent to SimConductor over HTTP, or for a chosen set
 * of items with optional related data. Each export first builds the project Model, stored in
 * _model, then walks owned data items through the Create methods. These register packaged elements
 * on that Model and collect diagram and table items in shared lists. The collected diagrams are
 * converted on the UI thread before ParseService writes the file. The singleton keeps this state
 * between calls, so each entry point clears what it uses, and GenerateProjectModel must run before
 * any Create method writes into _model.
 */
using System.ComponentModel.DataAnnotations;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Threading;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataInteraction.SyntaxCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.UMLParser;
using GARVELIO.MelveRel.UMLParser.MDElement;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Packages;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.Values;
using UMLAssociation = GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers.Association;
using UMLClass = GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers.Class_;
using UMLComment = GARVELIO.MelveRel.UMLSyntax.CommonStructure.Comment;
using UMLDataType = GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers.DataType;
using UMLProperty = GARVELIO.MelveRel.UMLSyntax.Classification.Property;
using UMLSignal = GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers.Signal;

namespace GARVELIO.MelveRel.DataInteraction.SelectedXmiExport;

/// <summary>
/// 树级别xmi导出信息
/// </summary>
public class SelectedXmiExportService
{
    #region 单例

    // 创建一个 Lazy<MyClass> 实例，在需要时创建实例
    private static readonly Lazy<SelectedXmiExportService> LazyInstance = new Lazy<SelectedXmiExportService>(
        () => new SelectedXmiExportService());

    /// <summary>
    /// Every caller shares one lazily built instance, so _model, _fileName and the collected lists
    /// carry over from one export to the next, and exports run at the same time would share them.
    /// </summary>
    public static SelectedXmiExportService Instance => LazyInstance.Value;

    /// <summary>
    /// The constructor is public, so code can also build separate instances with their own state
    /// apart from Instance.
    /// </summary>
    public SelectedXmiExportService()
    {
    }

    #endregion

    /// <summary>
    /// Target path of the XMI file; each entry point sets it before the build, and it is read when
    /// ParseService writes the file.
    /// </summary>
    private string _fileName;
    /// <summary>
    /// Root Model of the export in progress, replaced by CreateModel; AddPackageElement,
    /// CreateOperation and CreateActivityElement all write into it, so it must be set before any of
    /// them runs.
    /// </summary>
    private Model _model;

    #region 通过模型上下文菜单导出

    /// <summary>
    /// 增加导出，并验证SimConductor
    /// </summary>
    public async Task ExportSelectedToXmiAsync(DataItem dataItem, string fileName = "")
    {
        // Failures in path handling, the SimConductor calls or the build are caught below and only
        // logged, so the returned task does not fault from these steps and the caller gets no
        // result.
        try
        {
            // _mapSets is cleared here because GenerateProjectModel(DataItem) only adds to it;
            // without this, diagrams from the previous export would be written again.
            _mapSets.Clear();
            _fileName = fileName;
            string sfDir = Path.Combine(Global.LocalConfigPath,
                "TempData", "SimConductor"); //xmi文件输出的目标路径，用来向SimConductor发送文件路径
            // With no file name given, the path becomes
            // LocalConfigPath/TempData/SimConductor/<item name>.xmi; for an item named Pump that
            // is .../SimConductor/Pump.xmi.
            if (string.IsNullOrWhiteSpace(_fileName))
            {
                _fileName = Path.Combine(sfDir, dataItem.Value + ".xmi");
            }
            // An existing folder loses its top-level files (subfolders stay) even when the caller
            // passed its own file name, so with the default path only the new export is left
            // there.
            if (!Directory.Exists(sfDir))
            {
                Directory.CreateDirectory(sfDir);
            }
            else
            {
                string[] oldFilePaths = Directory.GetFiles(sfDir); // 源文件路径
                foreach (string filePath in oldFilePaths)
                {
                    // 删除原有导出文件
                    File.Delete(filePath);
                }
            }

            // SimConductor is checked, and started if needed, before the export; this call only
            // logs when starting fails and does not stop the export.
            await IsSimConductorRunningAsync();
           
            // The boolean result is not checked, so the path is sent below whether or not
            // GenerateProjectModel wrote a file.
            _ = await ProgressService.Instance().RunWithLoadingAsync("正在导出数据，请稍后...", async () =>
            {
                return await GenerateProjectModel(dataItem);
            });
            // The path is sent only after the loading task has finished, so SimConductor receives
            // it after GenerateXmiFile has returned.
            await SendXmiFilePathToSimConductor(_fileName);
        }
        catch (Exception e)
        {
            Log.Error("导出SimConductor失败:{EMessage}", e.Message);
        }
    }

    /// <summary>
    /// 选中的数据到xmi
    /// </summary>
    /// <returns></returns>
    public async Task<bool> ExportSelectedDataAndRelationModelToXmlAsync(List<string> dataIds,
        bool isContainRelationModel, string filePath)
    {
        List<DataItem> datas = new();
        // Ids that do not resolve in the current work are dropped without notice; three ids of
        // which one no longer exists give a two-item export.
        foreach (string id in dataIds)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem dataItem))
            {
                datas.Add(dataItem);
            }
        }

        // _fileName is set before the build because GenerateSelectedModel reads it when writing
        // the file.
        _fileName = filePath;
        // Returns false only when no project Model could be built; per-item and diagram failures
        // are caught inside GenerateSelectedModel, which then still returns true.
        return await ProgressService.Instance().RunWithLoadingAsync("正在导出数据，请稍后...", async () =>
        {
            return await GenerateSelectedModel(datas, isContainRelationModel);
        });
    }

    #endregion

    #region 私有方法

    /// <summary>
    /// 根据DataItem模型生成工程模型
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private Task<bool> GenerateProjectModel(DataItem dataItem)
    {
        // Called first because SetBaseAttribute adds to SyntaxCreationService's collections
        // through SetStereotypeNodes, and StereotypeNodes is read when the view is built below.
        SyntaxCreationService.Instance().ClearExportXmiArray();
        // Builds _model; it is null when the project item is missing or has another owner, and
        // then no file is written and false is returned.
        var project = GenerateProjectModel();
        if (project != null)
        {
            // Activity is tested before Class, so an item matching both is exported only as an
            // activity; an item matching neither gives a file with just the Model.
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
            {
                // 活动
                CreateActivityElement(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class")))
            {
                // 类
                Class_ cls = new Class_();
                // The class is registered on the Model before CreateClass walks its children; a
                // child activity then finds this class in packagedElement through
                // CreateActivityElement instead of building it again, which stops the two methods
                // from calling each other without end.
                SetBaseAttribute(cls, dataItem);
                AddPackageElement(cls);
                CreateClass(cls, dataItem);
            }

            // AdditionalStereotypeNodes takes what SetBaseAttribute has collected during the build
            // above.
            XmiDataView xmiView = new()
            {
                ModelView = project, AdditionalStereotypeNodes = SyntaxCreationService.Instance().StereotypeNodes
            };
            // The diagrams are converted with Invoke, which waits for them to run before
            // GenerateXmiFile below writes the file.
            foreach (var mapset in _mapSets)
            {
                // 生成树节点上建模的图
                Dispatcher.UIThread.Invoke(() =>
                {
                    // Each map set gets its own blocking Invoke, so ConvertToDiagram runs on the
                    // UI thread and every diagram is in OwnedDiagrams before the loop ends.
                    var diagram = SyntaxCreationService.Instance().ConvertToDiagram(mapset);
                    xmiView.OwnedDiagrams.Add(diagram);
                });
            }

            ParseService parseService = new ParseService();
            // Written with XMICategory.Selected and the version string 4.0; the partial export
            // uses XMICategory.PartialModel instead.
            parseService.GenerateXmiFile(xmiView, _fileName, XMICategory.Selected, "4.0");
            // All work here is synchronous; the Task wrapper only lets the method be awaited
            // inside RunWithLoadingAsync.
            return Task.FromResult(true);
        }

        return Task.FromResult(false);
    }

    /// <summary>
    /// Captured once when the singleton is built; the multiplicity setters, GetClassItem and the
    /// part-property branch use it, while other methods read SingleApp.Instance().CurrentWork on
    /// each call.
    /// </summary>
    private readonly ICurrentService _currentService = SingleApp.Instance().CurrentWork;
    /// <summary>
    /// Map sets met while walking the data; they are turned into diagrams only after the model is
    /// built.
    /// </summary>
    private List<MapSetModel> _mapSets = new();
    /// <summary>
    /// Table, data-table and matrix items from the selected subtrees, kept unique by Id, each
    /// turned into its own diagram.
    /// </summary>
    private List<DataItem> _matrixRelationData = new();
    /// <summary>
    /// Owner ids of the selected items; the related-data pass skips these so a selected item's
    /// parent is not pulled in as related data.
    /// </summary>
    private List<string> _selectedDataOwnerIds = new();

    /// <summary>
    /// 根据所选数据，生成部分模型
    /// </summary>
    /// <param name="dataItems"></param>
    /// <param name="isContainRelationModel"></param>
    /// <returns></returns>
    private Task<bool> GenerateSelectedModel(List<DataItem> dataItems, bool isContainRelationModel)
    {
        // All three shared lists and the creation service's export data are reset, since the
        // singleton keeps them from the previous export.
        _mapSets.Clear();
        _matrixRelationData.Clear();
        _selectedDataOwnerIds.Clear();
        SyntaxCreationService.Instance().ClearExportXmiArray();
        // A fresh list is assigned here; two items both owned by package P give [P, P], which does
        // no harm because the list is only searched.
        _selectedDataOwnerIds = dataItems.Select(o => o.OwnerId).ToList();
        var project = GenerateProjectModel();
        if (project != null)
        {
            foreach (var dataItem in dataItems)
            {
                // Each item is wrapped so a failing one is written to the console and skipped
                // while the rest are still exported.
                try
                {
                    // A selected diagram is exported as a diagram too, once.
                    if (dataItem is MapSetModel selectedMap && !_mapSets.Contains(selectedMap))
                    {
                        _mapSets.Add(selectedMap);
                    }
                    // Every item returned for the selected owner is scanned: map sets are added
                    // once by reference, and tables, data tables and matrices once by Id, for the
                    // diagram passes that run after the model is built.
                    if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork,
                            dataItem.Id, out var childDatas))
                    {
                        foreach (var childData in childDatas)
                        {
                            var dataType = childData.GetDataType();
                            if (childData is MapSetModel modelSet)
                            {
                                if (!_mapSets.Contains(modelSet))
                                {
                                    _mapSets.Add(modelSet);
                                }
                            }
                            else
                            {
                                if (dataType == EnumDataType.CustomTable || dataType == EnumDataType.DataTable ||
                                    dataType == EnumDataType.Matrix)
                                {
                                    //生成表格对应的图
                                    if (_matrixRelationData.Exists(o => o.Id == childData.Id) == false)
                                    {
                                        _matrixRelationData.Add(childData);
                                    }
                                }
                            }
                        }
                    }

                    // The element comes from a SyntaxCreationService method chosen by the item's
                    // metaclass; packageable results go into packagedElement with duplicate ids
                    // ignored, other elements become owned elements of the Model, and null adds
                    // nothing.
                    object? partialModel = GeneratePartialModel(dataItem);
                    if (partialModel != null)
                    {
                        if (partialModel is PackageableElement package)
                        {
                            AddPackageElement(package);
                        }
                        else if (partialModel is Element element)
                        {
                            project.addOwnedElement(element);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            // The related-data pass first gathers every id already exported: the Model's own id,
            // each selected item and every item found under it.
            if (isContainRelationModel)
            {
                //获取全部数据Id
                List<string> containModelDataIds = [project.getXmiId()];
                foreach (var dataItem in dataItems)
                {
                    containModelDataIds.Add(dataItem.Id);
                    if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                            out var items))
                    {
                        items.ForEach((x =>
                        {
                            if (!containModelDataIds.Contains(x.Id))
                            {
                                containModelDataIds.Add(x.Id);
                            }
                        }));
                    }
                }

                //添加别的地方用到的简单数据-只对一层对象进行处理，写死的
                var simpleIds = SyntaxCreationService.Instance().XmiExportSimpleDataIds;
                // The creation calls above recorded ids of items they referred to; each one not
                // yet exported, not an owner of a selected item and found in the current work is
                // considered here.
                if (simpleIds?.Count > 0)
                {
                    foreach (var id in simpleIds)
                    {
                        if (!containModelDataIds.Contains(id) && !_selectedDataOwnerIds.Contains(id) &&
                            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out var dataItem))
                        {
                            // Relationship items are left out even when they are referenced.
                            if (!SchemaExtends.IsRelationShip(SingleApp.Instance().CurrentWork, dataItem.SchemaId))
                            {
                                // isSimpleCreate true is passed on to the chosen creation method
                                // as its second argument.
                                var partialModel = GeneratePartialModel(dataItem, true);
                                if (partialModel != null)
                                {
                                    if (partialModel is PackageableElement package)
                                    {
                                        AddPackageElement(package);
                                    }
                                    else if (partialModel is Element element)
                                    {
                                        project.addOwnedElement(element);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The view is built after both creation passes so that its stereotype nodes come from
            // everything created above.
            var xmiView = new XmiDataView
            {
                ModelView = project, AdditionalStereotypeNodes = SyntaxCreationService.Instance().StereotypeNodes
            };


            // All map sets are converted in one blocking Invoke on the UI thread; if a conversion
            // throws, the catch below writes it to the console and the file is still written with
            // the diagrams added before the failure.
            try
            {
                // 生成所选树节点上建模的图
                if (_mapSets.Count > 0)
                {
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        foreach (var mapset in _mapSets)
                        {
                            var diagram = SyntaxCreationService.Instance().ConvertToDiagram(mapset);
                            xmiView.OwnedDiagrams.Add(diagram);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            // Each table or matrix item becomes a diagram through CreateDiagramModeByDataItem, and
            // its table-matrix stereotype mapping is updated right after, inside the same
            // UI-thread call; a failure here likewise leaves the earlier diagrams in place.
            try
            {
                //生成所选矩阵建模的关系年视图
                if (_matrixRelationData.Count > 0)
                {
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        foreach (var matrixData in _matrixRelationData)
                        {
                            var diagram = SyntaxCreationService.Instance().CreateDiagramModeByDataItem(matrixData);
                            xmiView.OwnedDiagrams.Add(diagram);
                            // 更新表矩阵的映射
                            SyntaxCreationService.Instance().SetTableMatrixMapStereotypeNodes(matrixData);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            // Written as XMICategory.PartialModel; an exception from writing is not caught in this
            // method and reaches the caller.
            ParseService parseService = new ParseService();
            parseService.GenerateXmiFile(xmiView, _fileName, XMICategory.PartialModel, "4.0");
            return Task.FromResult(true);
        }

        return Task.FromResult(false);
    }

    private object? GeneratePartialModel(DataItem exportData, bool isSimpleCreate = false)
    {
        // Returns null when the metaclass cannot be resolved, when no SyntaxCreationService method
        // matches, or when the matched method itself returns null.
        object? element = null;
        if (CustomizationExtend.TryGetActualMetaClassAndStereotype(SingleApp.Instance().CurrentWork, exportData.Id,
                out _, out string metaClass, out _))
        {
            if (!string.IsNullOrEmpty(metaClass))
            {
                // Without a schema entry for the metaclass, schemaName stays empty and the lookup
                // below searches for a method named only Create.
                string schemaName = string.Empty;
                var item =
                    SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == metaClass);

                if (item != null)
                {
                    schemaName = item.Name;
                }

                // The method is chosen by name: a metaclass schema named Class gives CreateClass,
                // and the lookup is case-sensitive, so the schema name must match a method name on
                // SyntaxCreationService exactly.
                string t = "Create" + schemaName;

                // 使用反射获取名为createMethodName的方法信息
                var method = typeof(SyntaxCreationService).GetMethod(t, System.Reflection.BindingFlags.NonPublic
                                                                        | System.Reflection.BindingFlags.Instance);
                // Only non-public instance methods are searched; the found method is invoked on
                // the singleton with exactly two arguments, the data item and isSimpleCreate, so
                // it must take a DataItem and a bool in that order. An exception thrown inside it
                // arrives wrapped in TargetInvocationException.
                if (method != null)
                {
                    // 执行创建方法
                    element = method.Invoke(SyntaxCreationService.Instance(), [exportData, isSimpleCreate]);
                }
            }
        }

        return element;
    }

    private Task<bool> GenerateDiagramDataAsync(XmiDataView xmiView)
    {
        Dispatcher.UIThread.Post(() =>
        {
            foreach (var mapset in _mapSets)
            {
                var diagram = SyntaxCreationService.Instance().ConvertToDiagram(mapset);
                xmiView.OwnedDiagrams.Add(diagram);
            }
        });
        return Task.FromResult(true);
    }

    private void CreateClass(Class_ cls, DataItem dataItem)
    {
        // Only direct children are considered; a class without children, or whose lookup fails,
        // keeps just what SetBaseAttribute set.
        if (!DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var datas))
        {
            return;
        }

        // Branches are tried in order and the first match wins; a map set is collected for diagram
        // export and then still tested against the schema branches.
        foreach (var data in datas)
        {
            if (data is MapSetModel mapSet)
            {
                _mapSets.Add(mapSet);
            }
            //属性
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
            {
                var property = CreateProperty(data);
                if (property != null)
                {
                    cls.addOwnedAttribute(property);
                }
            }
            //操作
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Operation")))
            {
                var operation = CreateOperation(data);
                cls.addOwnedOperation(operation);
            }
            //活动
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
            {
                // The activity becomes this class's classifier behavior; CreateActivityElement
                // also adds it to the ownedBehavior of the owning class it finds through
                // GetClassItem.
                var activity = CreateActivityElement(data);
                cls.setClassifierBehavior(activity);
            }
            //类
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class")) &&
                     !data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity"), false, false))
            {
                // Activity is tested first and this branch also excludes activities, so an
                // activity child is never treated as a nested class. A nested class becomes its
                // own packaged element on the Model rather than a member of cls, and it is
                // registered before its children are walked for the same reason as in
                // GenerateProjectModel.
                var childCls = new Class_();
                SetBaseAttribute(childCls, data);
                AddPackageElement(childCls);
                CreateClass(childCls, data);
            }
            //OpaqueBehavior
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueBehavior")))
            {
                // An opaque behavior is set both as classifier behavior and as an owned behavior,
                // and CreateOpaqueBehavior has already registered it on the Model.
                var opaqueBehavior = CreateOpaqueBehavior(data);
                cls.setClassifierBehavior(opaqueBehavior);
                cls.addOwnedBehavior(opaqueBehavior);
            }
            //端口
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
            {
                // Ports are stored among the owned attributes, next to properties.
                var port = CreatePort(data);
                cls.addOwnedAttribute(port);
            }
        }
    }

    private void CreateActivity(Activity activity, DataItem dataItem)
    {
        //获取子节点
        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                out var datas))
        {
            // First pass over direct children: comments, operations, parameters, structured nodes,
            // attributes and plain nodes are built; map sets are collected for diagrams and then
            // still go through these tests. ActivityPartition children produce nothing here.
            foreach (DataItem data in datas)
            {
                if (data is MapSetModel mapSet)
                {
                    _mapSets.Add(mapSet);
                }

                //C_注释
                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Comment")))
                {
                    var comment = CreateComment(data);
                    activity.ownedComment.Add(comment);
                }
                //C_内部操作
                else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Operation")))
                {
                    var op = CreateOperation(data);
                    // Operations are compared by xmi id, so an operation owned by the activity and
                    // also called from a CallOperationAction is listed once.
                    if (activity.ownedOperation.FirstOrDefault(c => c.getXmiId() == op.getXmiId()) ==
                        null)
                    {
                        activity.addOwnedOperation(op);
                    }
                }
                //活动参数节点
                else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Parameter")))
                {
                    var parameter = CreateParameter(data);
                    activity.addOwnedParameter(parameter);
                }
                // 不包含属性，属性单独处理
                else if (!data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityPartition")))
                {
                    //子活动
                    if (data.SchemaId.IsGeneralizationFrom(
                            CustomizationExtend.ToSchemaId("InterruptibleActivityRegion"))
                        || data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StructuredActivityNode"))
                        || data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SequenceNode"))
                       )
                    {
                        // Interruptible regions, structured nodes and sequence nodes all become a
                        // StructuredActivityNode.
                        var structuredActivityNode = CreateStructuredActivityNode(data);
                        activity.addStructuredNode(structuredActivityNode);
                    }
                    else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
                    {
                        var property = CreateProperty(data);
                        activity.addOwnedAttribute(property);
                    }
                    else
                    {
                        // CreateActivityNode returns null for kinds it does not handle, and those
                        // children are skipped.
                        ActivityNode? activityNode = CreateActivityNode(data);
                        if (activityNode != null)
                        {
                            //对活动中的操作调用进行特殊场景的处理
                            if (activityNode is CallOperationAction &&
                                ExtendMethodService.TryGetDataProperty(data, "operation", out var operation))
                            {
                                // For a CallOperationAction the called operation is also added to
                                // the activity's owned operations, unless one with the same xmi id
                                // is already there.
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                                        operation.Value, out var operationData))
                                {
                                    var op = CreateOperation(operationData);
                                    if (activity.ownedOperation.FirstOrDefault(
                                            c => c.getXmiId() == op.getXmiId()) == null)
                                    {
                                        activity.addOwnedOperation(op);
                                    }
                                }
                            }

                            // Nodes are all in place before the second pass, because flows can
                            // only attach to nodes that already exist.
                            activity.node.Add(activityNode);
                        }
                    }
                }
            }
        }

        // Second pass, after every node exists: flows are searched among all descendants, not only
        // direct children, so flows stored inside structured nodes are also considered here.
        var nodes = GetAllActivityNode(activity);
        //获取所有子级节点
        if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                out var allData))
        {
            foreach (DataItem data in allData)
            {
                //ControlFlow
                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ControlFlow")))
                {
                    var controlFlow = CreateControlFlow(data, nodes);
                    // A flow is kept only when both ends resolved; one whose end is a pin on an
                    // action inside a structured node is dropped here, since GetAllActivityNode
                    // does not list those pins.
                    if (controlFlow.target != null && controlFlow.source != null)
                    {
                        activity.edge.Add(controlFlow);
                    }
                }
                //ObjectFlow
                else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ObjectFlow")))
                {
                    var objectFlow = CreateObjectFlow(data, nodes);
                    if (objectFlow.target != null && objectFlow.source != null)
                    {
                        activity.edge.Add(objectFlow);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 创建ControlFlow
    /// </summary>
    /// <returns></returns>
    private ControlFlow CreateControlFlow(DataItem dataItem, ActivityNodeList allNodes)
    {
        // Source and target are found by comparing each node's xmi id with SourceId and TargetId;
        // either stays null when no node matches, and the callers then drop the flow.
        ControlFlow cf = new ControlFlow();
        SetBaseAttribute(cf, dataItem);
        cf.source = allNodes.Find(o => o.getXmiId() == dataItem.SourceId);
        cf.target = allNodes.Find(o => o.getXmiId() == dataItem.TargetId);
        //guard的设置 Expression
        if (ExtendMethodService.TryGetDisplayValueOfValueSpecification(dataItem, "guard", out string body,
                out ValueCategory valueCategory))
        {
            // A guard is set only when the guard value specification has display text; it becomes
            // an OpaqueExpression with a fresh GUID id.
            cf.guard = CreateOpaqueExpression(body);
        }

        return cf;
    }

    /// <summary>
    /// 创建ObjectFlow
    /// </summary>
    /// <returns></returns>
    private ObjectFlow CreateObjectFlow(DataItem dataItem, ActivityNodeList allNodes)
    {
        // Same matching and guard rules as CreateControlFlow, producing an ObjectFlow instead.
        ObjectFlow of = new ObjectFlow();
        SetBaseAttribute(of, dataItem);
        of.source = allNodes.Find(o => o.getXmiId() == dataItem.SourceId);
        of.target = allNodes.Find(o => o.getXmiId() == dataItem.TargetId);
        //guard的设置 Expression
        if (ExtendMethodService.TryGetDisplayValueOfValueSpecification(dataItem, "guard", out string body,
                out ValueCategory valueCategory))
        {
            of.guard = CreateOpaqueExpression(body);
        }

        return of;
    }

    private UMLComment CreateComment(DataItem dataItem)
    {
        // Only the xmi id is set; unlike other elements the comment skips SetBaseAttribute, so no
        // name, visibility or stereotype node is recorded for it.
        UMLComment comment = new UMLComment();
        comment.setXmiId(dataItem.Id);
        //body中的值
        if (ExtendMethodService.TryGetDataProperty(dataItem, "body", out var body))
        {
            // A missing body property gives a comment with no body.
            comment.addBody(body.Value);
        }

        return comment;
    }

    /// <summary>
    /// 创建扩展区节点
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private StructuredActivityNode CreateStructuredActivityNode(DataItem dataItem)
    {
        StructuredActivityNode structuredActivityNode = new StructuredActivityNode();
        SetBaseAttribute(structuredActivityNode, dataItem);
        // tempAllNodes holds this node's own children plus the pins of its CallBehaviorAction
        // children, and it is the only list this node's flows are matched against.
        ActivityNodeList tempAllNodes = new ActivityNodeList();
        //获取子节点
        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                out var datas))
        {
            foreach (DataItem data in datas)
            {
                //输入插脚
                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                {
                    // Pins of the structured node itself go to its inputs or outputs only, not to
                    // tempAllNodes, so a flow ending on one of them finds no end and is dropped.
                    var inputPin = new InputPin();
                    SetBaseAttribute(inputPin, data);
                    SetPinMultiplicity(data, inputPin);
                    structuredActivityNode.addStructuredNodeInput(inputPin);
                }
                //输出插脚
                else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                {
                    var outputPin = new OutputPin();
                    SetBaseAttribute(outputPin, data);
                    SetPinMultiplicity(data, outputPin);
                    structuredActivityNode.addStructuredNodeOutput(outputPin);
                }
                else
                {
                    ActivityNode? activityNode = CreateActivityNode(data);
                    if (activityNode != null)
                    {
                        structuredActivityNode.node.Add(activityNode);
                        tempAllNodes.addValue(activityNode);
                        // Pins of CallBehaviorAction children are added so flows to them resolve;
                        // pins of other action kinds are not added.
                        if (activityNode is CallBehaviorAction callBehaviorAction)
                        {
                            // 查找callBehaviorAction的output、input添加到tempAllNodes
                            if (callBehaviorAction.output?.Count > 0)
                            {
                                tempAllNodes.AddRange(callBehaviorAction.output);
                            }

                            if (callBehaviorAction.input?.Count > 0)
                            {
                                tempAllNodes.AddRange(callBehaviorAction.input);
                            }
                        }
                    }
                }
            }
        }

        //获取所有子级节点
        if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                out var allData))
        {
            foreach (DataItem data in allData)
            {
                // Items owned directly by this node are skipped, so only flows stored deeper below
                // it are checked.
                if (data.OwnerId == dataItem.Id)
                {
                    continue;
                }

                //对象流
                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ObjectFlow")))
                {
                    var objectFlow = CreateObjectFlow(data, tempAllNodes);
                    // A flow is kept only when both ends are found in tempAllNodes.
                    if (objectFlow.target != null && objectFlow.source != null)
                    {
                        structuredActivityNode.edge.Add(objectFlow);
                    }
                }
                //控制流
                else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ControlFlow")))
                {
                    var controlFlow = CreateControlFlow(data, tempAllNodes);
                    if (controlFlow.target != null && controlFlow.source != null)
                    {
                        structuredActivityNode.edge.Add(controlFlow);
                    }
                }
            }
        }

        return structuredActivityNode;
    }

    /// <summary>
    /// 获取所有活动节点  
    /// </summary>
    /// <param name="activity"></param>
    /// <returns></returns>
    private ActivityNodeList GetAllActivityNode(Activity activity)
    {
        // Collects the activity's direct nodes, the input and output pins of every Action_ among
        // them, and the direct nodes of each StructuredActivityNode; deeper nodes and the pins of
        // actions inside structured nodes are not included.
        var nodes = new ActivityNodeList();
        nodes.AddRange(activity.node);
        foreach (var activityNode in activity.node)
        {
            if (activityNode is Action_ action)
            {
                nodes.AddRange(action.input);
                nodes.AddRange(action.output);
            }
        }

        foreach (var structured in activity.structuredNode)
        {
            if (structured is StructuredActivityNode structuredNode)
            {
                nodes.AddRange(structuredNode.node);
            }
        }

        return nodes;
    }


    /// <summary>
    /// 创建模型Model
    /// </summary>
    /// <returns></returns>
    private Model GenerateProjectModel()
    {
        // Looks up the data item keyed by the project service key; a Model is built only when that
        // item's owner id equals the fixed id below, otherwise null is returned and the callers
        // write no file.
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out var dataItem))
        {
            if (dataItem.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
            {
                // CreateModel also stores the Model in _model, which the Create methods then write
                // into.
                return CreateModel(dataItem);
            }
        }

        return null;
    }

    //保存模型
    private Model CreateModel(DataItem dataItem)
    {
        // Each call replaces _model, dropping all packaged and owned elements from an earlier
        // export.
        _model = new Model();
        SetBaseAttribute(_model, dataItem);
        return _model;
    }

    public List<Diagram> GenerateDiagramModel()
    {
        // Converts every map model of every business in the current project, independent of any
        // selection, and writes each name and id to the console.
        List<Diagram> diagrams = [];
        foreach (var businessModel in SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values)
        {
            foreach (var mapset in businessModel.MapModels.Values)
            {
                Console.WriteLine("导出图：" + mapset.Value + "," + mapset.Id);
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, mapset.Id, out var dataItem);
                diagrams.Add(SyntaxCreationService.Instance().ConvertToDiagram(mapset));
            }
        }

        return diagrams;
    }

    /// <summary>
    /// 活动创建活动节点
    /// </summary>
    /// <returns></returns>
    private ActivityNode? CreateActivityNode(DataItem dataItem)
    {
        // Schema tests run in this order and the first match wins, so specific actions are tested
        // before the generic Action branch, and any other Action-derived item becomes a
        // CallBehaviorAction. An item matching no branch gives null, which callers skip.
        ActivityNode? activityNode = null;
        //初始节点
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InitialNode")))
        {
            activityNode = new InitialNode();
            SetBaseAttribute(activityNode, dataItem);
        }
        // 调用操作节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallOperationAction")))
        {
            activityNode = CreateCallOperationAction(dataItem);
        }
        // 发送信号节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SendSignalAction")))
        {
            activityNode = CreateSendSignalAction(dataItem);
        }
        // 接受事件节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AcceptEventAction")))
        {
            activityNode = CreateAcceptEventAction(dataItem);
        }
        //  不透明动作节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueAction")))
        {
            activityNode = CreateOpaqueAction(dataItem);
        }
        //  值规范节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ValueSpecificationAction")))
        {
            activityNode = CreateValueSpecificationAction(dataItem);
        }
        //  读取自身属性节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ReadSelfAction")))
        {
            activityNode = CreateReadSelfAction(dataItem);
        }
        //  读取结构特征节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ReadStructuralFeatureAction")))
        {
            activityNode = CreateReadStructuralFeatureAction(dataItem);
        }
        //  创建对象活动节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CreateObjectAction")))
        {
            activityNode = CreateCreateObjectAction(dataItem);
        }
        //  启动对象节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(
                     CustomizationExtend.ToSchemaId("StartObjectBehaviorAction")))
        {
            activityNode = CreateStartObjectBehaviorAction(dataItem);
        }
        //  添加 对象结构特征值Action节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(
                     "AddStructuralFeatureValueAction")))
        {
            activityNode = CreateAddStructuralFeatureValueAction(dataItem);
        }
        //调用行为动作
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Action")) || dataItem.SchemaId.IsGeneralizationFrom(
                     CustomizationExtend.ToSchemaId("CallBehaviorAction")))
        {
            // This branch covers every Action-derived kind not matched above, which is why the
            // specific action tests must stay in front of it.
            activityNode = CreateCallBehaviorAction(dataItem);
        }
        // 中央缓存节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DataStoreNode")))
        {
            // DataStoreNode is tested before the ObjectNode fallback at the end, so a data store
            // keeps its own kind.
            activityNode = new DataStoreNode();
            SetBaseAttribute(activityNode, dataItem);
        }
        //判定节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(
                     CustomizationExtend.ToSchemaId("DecisionNode")))
        {
            activityNode = new DecisionNode();
            SetBaseAttribute(activityNode, dataItem);
        }
        //合并节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(
                     CustomizationExtend.ToSchemaId("MergeNode")))
        {
            activityNode = new MergeNode();
            SetBaseAttribute(activityNode, dataItem);
        }
        //分叉节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ForkNode")))
        {
            activityNode = new ForkNode();
            SetBaseAttribute(activityNode, dataItem);
        }
        //汇合节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("JoinNode")))
        {
            activityNode = new JoinNode();
            SetBaseAttribute(activityNode, dataItem);
        }
        //活动结束节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityFinalNode")))
        {
            activityNode = new ActivityFinalNode();
            SetBaseAttribute(activityNode, dataItem);
        }
        //流终止节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("FlowFinalNode")))
        {
            activityNode = new FlowFinalNode();
            SetBaseAttribute(activityNode, dataItem);
        }
        //活动参数节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityParameterNode")))
        {
            activityNode = CreateActivityParameterNode(dataItem);
        }
        //中央缓存节点
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CentralBufferNode")) ||
                 dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ObjectNode")))
        {
            // Any remaining central buffer or object node becomes a CentralBufferNode.
            activityNode = new CentralBufferNode();
            SetBaseAttribute(activityNode, dataItem);
        }

        return activityNode;
    }

    private CallOperationAction CreateCallOperationAction(DataItem dataItem)
    {
        CallOperationAction action = new CallOperationAction();
        SetBaseAttribute(action, dataItem);
        // CreateOperation builds the referenced operation and also adds it to the Model's owned
        // elements, at most once per id.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "operation", out var operation) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, operation.Value, out var operationData))
        {
            Operation op = CreateOperation(operationData);
            action.setOperation(op);
        }

        (List<InputPin> inputs, List<OutputPin> outputs) = CreatePins(dataItem);
        // Input pins become arguments and output pins become results.
        action.argument.AddRange(inputs);
        foreach (var output in outputs)
        {
            action.addResult(output);
        }

        return action;
    }

    private Operation CreateOperation(DataItem dataItem)
    {
        Operation operation = new Operation();
        SetBaseAttribute(operation, dataItem);
        //获取子节点下的参数
        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var datas))
        {
            // Only direct children with a Parameter schema become parameters, in the order the
            // lookup returns them.
            foreach (DataItem data in datas.Where(item =>
                         item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Parameter"))))
            {
                operation.ownedParameter.Add(CreateParameter(data));
            }
        }

        //method   关联的活动或不透明行为
        if (ExtendMethodService.TryGetDataProperty(dataItem, "method", out var method))
        {
            // The method property holds ids separated by semicolons, so a;b gives two lookups; ids
            // that do not resolve, or that are neither activities nor opaque behaviors, are
            // skipped, and a null value gives no methods.
            var methodArr = method.Value?.ToListBySplit(";");
            foreach (var methodId in methodArr ?? [])
            {
                DataItem methodData;
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, methodId, out methodData))
                {
                    if (methodData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
                    {
                        var behaviorActivity = CreateActivityElement(methodData);
                        operation.addMethod(behaviorActivity);
                    }
                    else if (methodData.SchemaId.IsGeneralizationFrom(
                                 CustomizationExtend.ToSchemaId("OpaqueBehavior")))
                    {
                        var opaqueBehavior = CreateOpaqueBehavior(methodData);
                        operation.addMethod(opaqueBehavior);
                    }
                }
            }
        }

        // Each call returns a new Operation object, but the Model owns only the first one added
        // for a given id.
        if (!_model.ownedElement.Exists(o => o.getXmiId() == dataItem.Id))
        {
            _model.ownedElement.Add(operation);
        }

        return operation;
    }

    /// <summary>
    /// 活动操作节点
    ///  发送信号节点
    /// </summary>
    private SendSignalAction CreateSendSignalAction(DataItem dataItem)
    {
        SendSignalAction sendSignalAction = new SendSignalAction();
        SetBaseAttribute(sendSignalAction, dataItem);
        //signal  
        if (ExtendMethodService.TryGetDataProperty(dataItem, "signal", out var signal) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, signal.Value, out var signalData))
        {
            // The referenced signal is built with its properties and registered as a packaged
            // element on the Model.
            sendSignalAction.setSignal(CreateSignal(signalData));
        }

        //onPort  
        if (ExtendMethodService.TryGetDataProperty(dataItem, "onPort", out _))
        {
            // The port is built from this action's own data item when it has an onPort property;
            // CreatePort then takes id, name and visibility from the item that onPort points to,
            // if it resolves.
            sendSignalAction.setOnPort(CreatePort(dataItem));
        }
        //输入、输出参数
        (List<InputPin> input, List<OutputPin> _) = CreatePins(dataItem);
        // Only input pins are set as arguments; the output pins are discarded.
        sendSignalAction.setArgument(input);
        return sendSignalAction;
    }

    private Port CreatePort(DataItem dataItem)
    {
        Port port = new Port(); //onPort
        SetBaseAttribute(port, dataItem);
        if (ExtendMethodService.TryGetDataProperty(dataItem, "onPort", out var onPortProperty))
        {
            DataItem? onPort;
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, onPortProperty.Value, out onPort))
            {
                // A resolved onPort item overwrites the id and name set from dataItem just above,
                // and its visibility too when it has a known value.
                SetBaseAttribute(port, onPort);
            }
            //aggregation  共享聚集
            if (ExtendMethodService.TryGetDataProperty(dataItem, "aggregation", out var aggregationProperty))
            {
                // Aggregation is read only when an onPort property exists: composite and shared
                // map to their kinds, any other value, empty included, to none.
                switch (aggregationProperty.Value)
                {
                    case "composite":
                        port.setAggregation(AggregationKind.composite);
                        break;
                    case "shared":
                        port.setAggregation(AggregationKind.shared);
                        break;
                    default:
                        port.setAggregation(AggregationKind.none);
                        break;
                }
            }
        }

        return port;
    }

    private AcceptEventAction CreateAcceptEventAction(DataItem dataItem)
    {
        AcceptEventAction acceptEventAction = new AcceptEventAction();
        SetBaseAttribute(acceptEventAction, dataItem);
        (List<InputPin> input, List<OutputPin> output) = CreatePins(dataItem);
        acceptEventAction.input.AddRange(input);
        acceptEventAction.output.AddRange(output);

        //触发器
        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                out var datas))
        {
            // Only the first child with a Trigger schema is used; further triggers are ignored.
            var triggerData = datas.ToList()
                .Find(o => o.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trigger")));
            if (triggerData != null)
            {
                acceptEventAction.addTrigger(CreateTrigger(triggerData));
            }
        }

        return acceptEventAction;
    }

    /// <summary>
    ///  不透明动作节点
    /// </summary>
    private OpaqueAction CreateOpaqueAction(DataItem dataItem)
    {
        OpaqueAction opaqueAction = new OpaqueAction();
        SetBaseAttribute(opaqueAction, dataItem);
        //language  
        if (ExtendMethodService.TryGetDataProperty(dataItem, "language", out var language))
        {
            opaqueAction.addLanguage(language.Value);
        }

        //body   
        if (ExtendMethodService.TryGetDataProperty(dataItem, "body", out var body))
        {
            // Language is added before the body because the body text is built from
            // opaqueAction.language, giving the form {language:...}{body}.
            opaqueAction.addBody("{language:" + opaqueAction.language + "}{" + body.Value + "}");
        }

        //Pins
        (List<InputPin> input, List<OutputPin> output) = CreatePins(dataItem);
        opaqueAction.input.AddRange(input);
        opaqueAction.output.AddRange(output);
        return opaqueAction;
    }

    private ValueSpecificationAction CreateValueSpecificationAction(DataItem dataItem)
    {
        ValueSpecificationAction valueSpecificationAction = new ValueSpecificationAction();
        SetBaseAttribute(valueSpecificationAction, dataItem);
        //value
        if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out var value) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, value.Value, out var valueData))
        {
            // The literal kind comes from the value item's default value type and its text from
            // the value item's own value property; type Integer with text 12 gives LiteralInteger
            // 12.
            string type = valueData.GetDefaultValueType();
            if (ExtendMethodService.TryGetDataProperty(valueData, "value", out var dataValue))
            {
                var valueSpecification = CreateLiteralType(type, dataValue.Value);
                if (valueSpecification != null)
                {
                    // SetBaseAttribute replaces the literal's fresh GUID with the value item's id;
                    // a type that CreateLiteralType does not know leaves the action without a
                    // value.
                    SetBaseAttribute(valueSpecification, valueData);
                    valueSpecificationAction.setValue(valueSpecification);
                }
            }
        }

        //判断是否有参数  
        (List<InputPin> inputs, List<OutputPin> outputs) = CreatePins(dataItem);
        valueSpecificationAction.input.AddRange(inputs);
        valueSpecificationAction.output.AddRange(outputs);
        return valueSpecificationAction;
    }

    /// <summary>
    /// 调用行为动作
    /// </summary>
    private CallBehaviorAction CreateCallBehaviorAction(DataItem dataItem)
    {
        CallBehaviorAction callBehaviorAction = new CallBehaviorAction();
        SetBaseAttribute(callBehaviorAction, dataItem);
        //activity、OpaqueBehavior   要执行的调用行为
        if (ExtendMethodService.TryGetDataProperty(dataItem, "behavior", out var behaviorProperty) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, behaviorProperty.Value,
                out var behaviorData))
        {
            // An Activity target goes through CreateActivityElement, which registers it with its
            // class or the Model; an opaque behavior is registered on the Model; any other kind
            // leaves behavior unset.
            if (behaviorData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
            {
                var activity = CreateActivityElement(behaviorData);
                callBehaviorAction.behavior = activity;
            }
            else if (behaviorData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueBehavior")))
            {
                var opaqueBehavior = CreateOpaqueBehavior(behaviorData);
                callBehaviorAction.behavior = opaqueBehavior;
            }
        }

        (List<InputPin> inputs, List<OutputPin> outputs) = CreatePins(dataItem);
        foreach (var inputPin in inputs)
        {
            callBehaviorAction.addArgument(inputPin);
        }

        // Inputs are added one at a time as arguments, while outputs are passed as one list.
        callBehaviorAction.setResult(outputs);
        return callBehaviorAction;
    }

    /// <summary>
    /// 读取自身属性节点
    /// </summary>
    private ReadSelfAction CreateReadSelfAction(DataItem dataItem)
    {
        // Carries only the base attributes and the item's own pins.
        ReadSelfAction readSelfAction = new ReadSelfAction();
        SetBaseAttribute(readSelfAction, dataItem);
        (List<InputPin> inputs, List<OutputPin> outputs) = CreatePins(dataItem);
        readSelfAction.input.AddRange(inputs);
        readSelfAction.output.AddRange(outputs);
        return readSelfAction;
    }

    /// <summary>
    /// 读取结构特征节点
    /// </summary>
    private ReadStructuralFeatureAction CreateReadStructuralFeatureAction(DataItem dataItem)
    {
        ReadStructuralFeatureAction readStructuralFeatureAction = new ReadStructuralFeatureAction();
        SetBaseAttribute(readStructuralFeatureAction, dataItem);
        //structuralFeature
        if (ExtendMethodService.TryGetDataProperty(dataItem, "structuralFeature", out var sProperty))
        {
            // structuralFeature may list several ids separated by semicolons; setStructuralFeature
            // is called once for each id that resolves, in list order.
            var sArr = sProperty.Value.ToListBySplit(';');
            foreach (var s in sArr)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, s, out var sData))
                {
                    var structuralFeature = CreateProperty(sData);
                    readStructuralFeatureAction.setStructuralFeature(structuralFeature);
                }
            }
        }

        (List<InputPin> inputs, List<OutputPin> outputs) = CreatePins(dataItem);
        readStructuralFeatureAction.input.AddRange(inputs);
        readStructuralFeatureAction.output.AddRange(outputs);
        return readStructuralFeatureAction;
    }

    private void SetBaseAttribute(GARVELIO.MelveRel.UMLSyntax.CommonStructure.NamedElement element, DataItem dataItem)
    {
        // Every element built through here registers its data item's stereotype nodes with
        // SyntaxCreationService, which is why the view reads StereotypeNodes only after the build.
        SyntaxCreationService.Instance().SetStereotypeNodes(dataItem); //将构件保存用于生成扩展节点
        element.setXmiId(dataItem.Id);
        element.setName(dataItem.Value);
        //可见性visibility
        ExtendMethodService.TryGetDataProperty(dataItem, "visibility", out var visibility);
        var visibilityValue = visibility.Value;
        // Visibility text maps to VisibilityKind, so protected gives protected_; any other value
        // leaves the element's visibility as it was.
        switch (visibilityValue)
        {
            case "public":
                element.setVisibility(VisibilityKind.public_);
                break;
            case "protected":
                element.setVisibility(VisibilityKind.protected_);
                break;
            case "package":
                element.setVisibility(VisibilityKind.package_);
                break;
            case "private":
                element.setVisibility(VisibilityKind.private_);
                break;
            default: return;
        }
    }

    private void SetBaseAttribute(Operation operation, DataItem dataItem)
    {
        // Calls with an Operation argument resolve to this overload, so operations take id, name
        // and stereotype registration from here.
        SyntaxCreationService.Instance().SetStereotypeNodes(dataItem); //将构件保存用于生成扩展节点
        operation.setXmiId(dataItem.Id);
        operation.setName(dataItem.Value);
        //可见性visibility
        ExtendMethodService.TryGetDataProperty(dataItem, "visibility", out var visibility);
    }

    private CreateObjectAction CreateCreateObjectAction(DataItem dataItem)
    {
        CreateObjectAction createObjectAction = new CreateObjectAction();
        SetBaseAttribute(createObjectAction, dataItem);
        //classifier  
        if (ExtendMethodService.TryGetDataProperty(dataItem, "classifier", out var classifier) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, classifier.Value, out var classifierData))
        {
            // Activity is tested before Class; a class classifier is built and registered with its
            // children as in GenerateProjectModel, and any other kind leaves no classifier.
            if (classifierData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
            {
                var activity = CreateActivityElement(classifierData);
                createObjectAction.setClassifier(activity);
            }
            else if (classifierData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class")))
            {
                var cls = new Class_();
                SetBaseAttribute(cls, classifierData);
                AddPackageElement(cls);
                CreateClass(cls, classifierData);
                createObjectAction.setClassifier(cls);
            }
        }

        //输入、输出参数
        (List<InputPin> inputs, List<OutputPin> outputs) = CreatePins(dataItem);
        createObjectAction.input.AddRange(inputs);
        createObjectAction.output.AddRange(outputs);
        return createObjectAction;
    }


    /// <summary>
    ///  启动对象节点
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private StartObjectBehaviorAction CreateStartObjectBehaviorAction(DataItem dataItem)
    {
        StartObjectBehaviorAction startObjectBehaviorAction = new StartObjectBehaviorAction();
        // Carries only the base attributes and the item's own pins.
        SetBaseAttribute(startObjectBehaviorAction, dataItem);
        (List<InputPin> inputs, List<OutputPin> outputs) = CreatePins(dataItem);
        startObjectBehaviorAction.input.AddRange(inputs);
        startObjectBehaviorAction.output.AddRange(outputs);
        return startObjectBehaviorAction;
    }


    /// <summary>
    /// 添加 增加对象结构特征值Action节点
    /// </summary>
    /// <param name="dataItem"></param>
    private AddStructuralFeatureValueAction CreateAddStructuralFeatureValueAction(DataItem dataItem)
    {
        AddStructuralFeatureValueAction addStructuralFeatureValueAction = new AddStructuralFeatureValueAction();
        SetBaseAttribute(addStructuralFeatureValueAction, dataItem);
        //isReplaceAll
        if (ExtendMethodService.TryGetDataProperty(dataItem, "isReplaceAll", out var isReplaceAll) &&
            bool.TryParse(isReplaceAll.Value, out bool result))
        {
            // bool.TryParse accepts true or false in any letter case; text such as yes leaves the
            // action's default.
            addStructuralFeatureValueAction.setIsReplaceAll(result);
        }

        //structuralFeature
        if (ExtendMethodService.TryGetDataProperty(dataItem, "structuralFeature", out var sProperty))
        {
            // Same semicolon-separated list as in CreateReadStructuralFeatureAction; each
            // resolvable id calls setStructuralFeature.
            var sArr = sProperty.Value.ToListBySplit(';');
            foreach (var s in sArr)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, s, out var sData))
                {
                    addStructuralFeatureValueAction.setStructuralFeature(CreateProperty(sData));
                }
            }
        }

        //object
        if (ExtendMethodService.TryGetDataProperty(dataItem, "object", out var obj) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, obj.Value, out var objData))
        {
            (List<InputPin> objInputs, List<OutputPin> ouputObs) = CreatePins(objData);
            // From the item that object points to, only its input pins are used, added as this
            // action's inputs.
            addStructuralFeatureValueAction.input.AddRange(objInputs);
        }

        //value
        if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out var value) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, value.Value, out var valueData))
        {
            (List<InputPin> valueInputs, List<OutputPin> valueOutputs) = CreatePins(valueData);
            // From the item that value points to, only its output pins are used, added as this
            // action's outputs.
            addStructuralFeatureValueAction.output.AddRange(valueOutputs);
        }

        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                out var datas))
        {
            // The first OutputPin child of the action itself becomes the result, built without
            // multiplicity.
            var outData = datas.FirstOrDefault(c =>
                c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")));
            if (outData != null)
            {
                var outputPin = new OutputPin();
                SetBaseAttribute(outputPin, outData);
                addStructuralFeatureValueAction.setResult(outputPin);
            }
        }

        return addStructuralFeatureValueAction;
    }

    private ActivityParameterNode CreateActivityParameterNode(DataItem dataItem)
    {
        ActivityParameterNode activityParameterNode = new ActivityParameterNode();
        SetBaseAttribute(activityParameterNode, dataItem);
        //parameter的关联-ref
        if (GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy().GetService<IDataItemAccess>(out var da))
        {
            //获取别的数据对当前数据的关联信息
            var relationItems = da.GetAssociatedDataItemBySource(dataItem.Id, "ref");
            // Among items associated with this node under the ref key, the first with a Parameter
            // schema becomes the parameter and the loop stops; without the data access service no
            // parameter is set.
            foreach (var mData in relationItems)
            {
                if (mData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Parameter")))
                {
                    activityParameterNode.setParameter(CreateParameter(mData));
                    break;
                }
            }
        }

        return activityParameterNode;
    }

    /// <summary>
    /// 获取对象节点下的输入输出插脚，返回输入列表和输出列表
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private (List<InputPin> inputs, List<OutputPin> outputs) CreatePins(DataItem dataItem)
    {
        List<InputPin> inputs = new List<InputPin>();
        List<OutputPin> outputs = new List<OutputPin>();
        // Only direct children with an InputPin or OutputPin schema count, each with its
        // multiplicity; other children are ignored and an item without children gives two empty
        // lists.
        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                out var datas))
        {
            foreach (var data in datas)
            {
                //InputPin
                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                {
                    var inputPin = new InputPin();
                    SetBaseAttribute(inputPin, data);
                    SetPinMultiplicity(data, inputPin);
                    inputs.Add(inputPin);

                    // When other items point at this pin through an equalRef association, the
                    // first one's id becomes the xmi id of an Extension stored in the pin's
                    // SyncElement.
                    GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy().GetService<IDataItemAccess>(out var source);
                    List<DataItem>? relData = source.GetAssociatedDataItemByTarget(data.Id, "equalRef");
                    if (relData.Count > 0)
                    {
                        Extension extension = new Extension();
                        extension.setXmiId(relData.FirstOrDefault()?.Id);
                        inputPin.SyncElement = extension;
                    }
                }
                //OutputPin
                else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                {
                    var outputPin = new OutputPin();
                    SetBaseAttribute(outputPin, data);
                    SetPinMultiplicity(data, outputPin);
                    outputs.Add(outputPin);

                    // Same equalRef handling as for input pins, applied to the output pin.
                    GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy().GetService<IDataItemAccess>(out var source);
                    List<DataItem>? relData = source.GetAssociatedDataItemByTarget(data.Id, "equalRef");
                    if (relData.Count > 0)
                    {
                        Extension extension = new Extension();
                        extension.setXmiId(relData.FirstOrDefault()?.Id);
                        outputPin.SyncElement = extension;
                    }
                }
            }
        }

        return (inputs, outputs);
    }

    private void SetPinMultiplicity<T>(DataItem dataItem, T property) where T : Pin
    {
        //lower  
        if (ExtendMethodService.TryGetDataProperty(dataItem, "lowerValue", out var lowerValue))
        {
            // lowerValue and upperValue hold ids of value items whose default value text is parsed
            // as an int; unparsable lower text gives 0, and a missing property leaves that bound
            // unset.
            DataExtends.TryGetDataItem(_currentService, lowerValue.Value, out var lower);
            if (!int.TryParse(lower.GetValueOfDefaultValue(), out int l))
            {
                property.setLowerValue(new LiteralInteger { value = 0 });
            }
            else
            {
                property.setLowerValue(new LiteralInteger { value = l });
            }
        }

        //upper 
        if (ExtendMethodService.TryGetDataProperty(dataItem, "upperValue", out var upperValue))
        {
            DataExtends.TryGetDataItem(_currentService, upperValue.Value, out var upper);
            // Unparsable upper text, such as *, gives int.MaxValue as the unlimited natural, so
            // bounds 1 and * export as 1 and 2147483647.
            if (!int.TryParse(upper.GetValueOfDefaultValue(), out int l))
            {
                property.setUpperValue(new LiteralUnlimitedNatural
                    { value = new UnlimitedNatural(int.MaxValue.ToString()) });
            }
            else
            {
                property.setUpperValue(new LiteralUnlimitedNatural { value = new UnlimitedNatural(l.ToString()) });
            }
        }
    }

    private Parameter CreateParameter(DataItem dataItem)
    {
        Parameter parameter = new Parameter();
        SetBaseAttribute(parameter, dataItem);
        if (ExtendMethodService.TryGetDataProperty(dataItem, "direction", out var direction))
        {
            // in, out and inout map to their kinds; any other text, empty included, becomes
            // return_, while a missing direction property leaves the default.
            if (direction.Value == "in")
            {
                parameter.direction = ParameterDirectionKind.in_;
            }
            else if (direction.Value == "out")
            {
                parameter.direction = ParameterDirectionKind.out_;
            }
            else if (direction.Value == "inout")
            {
                parameter.direction = ParameterDirectionKind.inout;
            }
            else
            {
                parameter.direction = ParameterDirectionKind.return_;
            }
        }

        if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out var type) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type.Value, out var typeData))
        {
            //type 类型  
            parameter.type = new UMLDataType { name = typeData.Value };
        }

        SetParameterMultiplicity(dataItem, parameter);
        return parameter;
    }

    private void SetParameterMultiplicity<T>(DataItem dataItem, T property) where T : Parameter
    {
        //lower  
        if (ExtendMethodService.TryGetDataProperty(dataItem, "lowerValue", out var lowerValue))
        {
            // Same parsing as SetPinMultiplicity applied to a parameter; lower text 0 and upper
            // text 5 give bounds 0 and 5.
            DataExtends.TryGetDataItem(_currentService, lowerValue.Value, out var lower);
            if (!int.TryParse(lower.GetValueOfDefaultValue(), out int l))
            {
                property.setLowerValue(new LiteralInteger { value = 0 });
            }
            else
            {
                property.setLowerValue(new LiteralInteger { value = l });
            }
        }

        //upper 
        if (ExtendMethodService.TryGetDataProperty(dataItem, "upperValue", out var upperValue))
        {
            DataExtends.TryGetDataItem(_currentService, upperValue.Value, out var upper);
            if (!int.TryParse(upper.GetValueOfDefaultValue(), out int l))
            {
                property.setUpperValue(new LiteralUnlimitedNatural
                    { value = new UnlimitedNatural(int.MaxValue.ToString()) });
            }
            else
            {
                property.setUpperValue(new LiteralUnlimitedNatural { value = new UnlimitedNatural(l.ToString()) });
            }
        }
    }

    /// <summary>
    /// 对应活动
    /// </summary>
    /// <returns></returns>
    private Activity CreateActivityElement(DataItem activityItem)
    {
        Activity activity = new Activity();
        SetBaseAttribute(activity, activityItem);
        //获取父级的类
        var parentItem = GetClassItem(activityItem);

        // GetClassItem walks up the owners to the nearest class; with one, the activity joins that
        // class's owned behaviors, otherwise it is registered directly on the Model.
        if (parentItem != null)
        {
            UMLClass? parentClass = null;
            // The class is reused when already registered by id; otherwise it is built, registered
            // and then filled, and because registration comes before CreateClass, meeting this
            // activity again inside CreateClass finds the registered class and goes no deeper.
            var cls = _model.packagedElement.Find(c => c.getXmiId() == parentItem.Id);
            if (cls == null)
            {
                parentClass = new UMLClass();
                SetBaseAttribute(parentClass, parentItem);
                AddPackageElement(parentClass);
                CreateClass(parentClass, parentItem);
            }
            else
            {
                parentClass = cls as UMLClass;
            }

            // Each call makes a new Activity object; the id check keeps only one per id in
            // ownedBehavior.
            if (parentClass.ownedBehavior.FirstOrDefault(c => c.getXmiId() == activity.getXmiId()) == null)
            {
                parentClass.addOwnedBehavior(activity);
            }
        }
        else
        {
            //自身是类
            AddPackageElement(activity);
        }

        // Nodes and flows are filled in after registration, once for each call.
        CreateActivity(activity, activityItem);
        return activity;
    }


    /// <summary>
    /// 获取数据的父级类，如果非类，进行循环查找，直到最后一级
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private DataItem? GetClassItem(DataItem dataItem)
    {
        // Starts at the item's owner, not the item itself, and stops at the first owner whose
        // schema derives from Class; activity, then package, then class returns the class. When an
        // owner id no longer resolves, null is returned.
        while (DataExtends.TryGetDataItem(_currentService, dataItem.OwnerId, out var parentItem))
        {
            //类：UML2.DataTypes、UML2.Core、UML2.SoftwareDevelopment、UML2.StandardProfile
            if (parentItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class")))
            {
                //数据项是UML类
                return parentItem;
            }

            dataItem = parentItem;
        }

        return null;
    }


    /// <summary>
    /// 创建不透明行为节点
    /// </summary>
    private OpaqueBehavior CreateOpaqueBehavior(DataItem dataItem)
    {
        OpaqueBehavior opaqueBehavior = new OpaqueBehavior();
        SetBaseAttribute(opaqueBehavior, dataItem);
        // Registered on the Model at once, so an opaque behavior referenced from several places
        // appears once in packagedElement.
        AddPackageElement(opaqueBehavior);
        //body 
        if (ExtendMethodService.TryGetDataProperty(dataItem, "body", out var body))
        {
            opaqueBehavior.addBody(body.Value);
        }

        //language   
        if (ExtendMethodService.TryGetDataProperty(dataItem, "language", out var language))
        {
            opaqueBehavior.addLanguage(language.Value);
        }

        return opaqueBehavior;
    }

    /// <summary>
    /// 父级-Package下创建子级节点
    /// </summary>
    /// <param name="packageableElement"></param>
    private void AddPackageElement(PackageableElement packageableElement)
    {
        // The list is created on first use when the Model has none yet.
        if (_model.packagedElement == null)
        {
            _model.packagedElement = new List<GARVELIO.MelveRel.UMLSyntax.CommonStructure.PackageableElement>();
        }

        // Elements are unique by xmi id: the first one registered stays, and a later object with
        // the same id is not added although the caller keeps using it.
        if (_model.packagedElement.Find(c => c.getXmiId() == packageableElement.getXmiId()) == null)
        {
            _model.addPackagedElement(packageableElement);
        }
    }

    private void AddOwnerElement(Element element, Element ownerElement)
    {
        if (ownerElement.ownedElement.Find(c => c.getXmiId() == element.getXmiId()) == null)
        {
            ownerElement.addOwnedElement(element);
        }
    }

    /// <summary>
    /// 创建Signal对象
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private UMLSignal CreateSignal(DataItem dataItem)
    {
        var signal = new UMLSignal();
        SetBaseAttribute(signal, dataItem);

        //ownedAttribute的关联
        if (GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy().GetService<IDataItemAccess>(out var da))
        {
            //获取别的数据对当前数据的子级属性信息
            var relationItems = da.GetChildDataItemsByGeneralSchemaId(dataItem.Id,
                CustomizationExtend.ToSchemaId("Property"));
            // Child items whose schema derives from Property become the signal's attributes; a
            // null result adds none.
            if (relationItems != null)
            {
                foreach (var mData in relationItems)
                {
                    signal.addOwnedAttribute(CreateProperty(mData));
                }
            }
        }

        // The signal is registered on the Model after its attributes are added.
        AddPackageElement(signal);
        return signal;
    }

    /// <summary>
    /// 创建属性
    /// </summary>
    /// <returns></returns>
    private UMLProperty CreateProperty(DataItem dataItem)
    {
        UMLProperty property = new UMLProperty();
        SetBaseAttribute(property, dataItem);

        // The default value's display text is kept for the literal built from the type below; no
        // display text gives an empty string.
        string defaultValue = string.Empty;
        if (ExtendMethodService.TryGetDisplayValueOfValueSpecification(dataItem, "defaultValue", out string valueBody,
                out ValueCategory valueCategory))
        {
            defaultValue = valueBody;
        }



        //type
        if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out var type))
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type.Value, out var typeData))
            {
                // The literal kind is picked by the type item's name: type Real with default 2.5
                // gives LiteralReal 2.5, and types CreateLiteralType does not list give no default
                // value.
                property.defaultValue = CreateLiteralType(typeData.Value, defaultValue);
            }

            // The property's type is a new Class carrying only the referenced id; it is not added
            // to the Model here.
            Class_ typeClass = new Class_();
            typeClass.setXmiId(type.Value);
            property.setType(typeClass);
        }

        //聚合度--关联结尾类型   
        if (ExtendMethodService.TryGetDataProperty(dataItem, "aggregation", out var aggregation))
        {
            // composite and shared map to their kinds; any other value, empty included, gives
            // none.
            switch (aggregation.Value)
            {
                case "composite":
                    property.setAggregation(AggregationKind.composite);
                    break;
                case "shared":
                    property.setAggregation(AggregationKind.shared);
                    break;
                default:
                    property.setAggregation(AggregationKind.none);
                    break;
            }
        }

        //发送信号、属性，上下限赋值
        SetPropertyMultiplicity(dataItem, property);
        // For part properties the type item is also built as a full class and registered, with its
        // children, on the Model.
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("PartProperty")))
        {
            if (DataExtends.TryGetDataItem(_currentService, type.Value, out var typeData))
            {
                var cls = new Class_();
                SetBaseAttribute(cls, typeData);
                AddPackageElement(cls);
                CreateClass(cls, typeData);
            }
        }

        return property;
    }

    /// <summary>
    /// 设置PropertyMultiplicity
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="property"></param>
    private void SetPropertyMultiplicity<T>(DataItem dataItem, T property) where T : UMLProperty
    {
        //lower  
        if (ExtendMethodService.TryGetDataProperty(dataItem, "lowerValue", out var lowerValue))
        {
            // Same parsing rules as for pins: unparsable lower text becomes 0 and unparsable upper
            // text int.MaxValue.
            DataExtends.TryGetDataItem(_currentService, lowerValue.Value, out var lower);
            if (!int.TryParse(lower.GetValueOfDefaultValue(), out int l))
            {
                property.setLowerValue(new LiteralInteger { value = 0 });
            }
            else
            {
                property.setLowerValue(new LiteralInteger { value = l });
            }
        }

        //upper 
        if (ExtendMethodService.TryGetDataProperty(dataItem, "upperValue", out var upperValue))
        {
            DataExtends.TryGetDataItem(_currentService, upperValue.Value, out var upper);
            if (!int.TryParse(upper.GetValueOfDefaultValue(), out int l))
            {
                property.setUpperValue(new LiteralUnlimitedNatural
                    { value = new UnlimitedNatural(int.MaxValue.ToString()) });
            }
            else
            {
                property.setUpperValue(new LiteralUnlimitedNatural { value = new UnlimitedNatural(l.ToString()) });
            }
        }
    }

    /// <summary>
    /// 获取字面量
    /// </summary>
    /// <param name="type"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    private ValueSpecification CreateLiteralType(string type, string value)
    {
        ValueSpecification literal = null;

        // Only the first letter is raised, so integer matches Integer but INT or bool match
        // nothing and null is returned; EnumerationLiteral and unknown names also return null.
        switch (ToUpperInitial(type))
        {
            case "Integer":
            case "Int":
            case "LiteralInteger":
                // Unparsable text falls back to 0, false or 0.0; float.TryParse here uses the
                // current culture.
                if (int.TryParse(value, out int intValue))
                {
                    literal = new LiteralInteger { value = intValue };
                }
                else
                {
                    literal = new LiteralInteger { value = 0 };
                }

                break;

            case "Boolean":
            case "LiteralBoolean":
                if (bool.TryParse(value, out bool boolValue))
                {
                    literal = new LiteralBoolean { value = boolValue };
                }
                else
                {
                    literal = new LiteralBoolean { value = false };
                }

                break;

            case "Real":
            case "LiteralReal":
                if (float.TryParse(value, out float floatValue))
                {
                    literal = new LiteralReal { value = floatValue };
                }
                else
                {
                    literal = new LiteralReal { value = 0.0f };
                }

                break;

            case "String":
            case "LiteralString":
                literal = new LiteralString { value = value };
                break;

            case "Void":
            case "LiteralNull":
                literal = new LiteralNull();
                break;
            case "EnumerationLiteral":
                break;
        }

        if (literal != null)
        {
            // Each literal gets a fresh GUID id, so ids differ from one export to the next unless
            // the caller overwrites them.
            literal.setXmiId(Guid.NewGuid().ToString());
        }

        return literal;
    }

    /// <summary>
    /// 首字母变大写
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public string ToUpperInitial(string s)
    {
        // Null or empty input is returned unchanged; otherwise the first character is upper-cased
        // with the current culture and the rest kept, so literalInteger gives LiteralInteger.
        if (string.IsNullOrEmpty(s))
        {
            return s;
        }

        return s.Substring(0, 1).ToUpper() + s.Substring(1);
    }

    //创建触发器

    private Trigger CreateTrigger(DataItem dataItem)
    {
        Trigger trigger = new Trigger();
        SetBaseAttribute(trigger, dataItem);
        //触发器的触发端口
        if (ExtendMethodService.TryGetDataProperty(dataItem, "onPort", out _))
        {
            // The port is built from the trigger's own item, as in CreateSendSignalAction.
            trigger.addPort(CreatePort(dataItem));
        }
        //发生事件
        if (!GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy().GetService<IDataItemAccess>(out var da))
        {
            // Without the data access service the trigger is returned without an event.
            return trigger;
        }

        //获取别的数据对当前数据的关联信息-触发器上的事件
        var relationItems = da.GetAssociatedDataItemBySource(dataItem.Id, "ref");
        // The first ref-associated item that is one of the four event kinds becomes the event;
        // items of other kinds give null and the loop goes on.
        foreach (var data in relationItems)
        {
            trigger.eventModel = CreateEvent(data);
            if (trigger.eventModel != null)
            {
                break;
            }
        }

        return trigger;
    }

    /// <summary>
    /// 创建事件
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private GARVELIO.MelveRel.UMLSyntax.CommonBehavior.Event CreateEvent(DataItem dataItem)
    {
        // CallEvent, SignalEvent, TimeEvent and ChangeEvent are checked in turn and the first
        // match builds the event; call events are not registered on the Model, the other three
        // kinds are.
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallEvent")))
        {
            return CreateCallEvent(dataItem);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SignalEvent")))
        {
            return CreateSignalEvent(dataItem);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeEvent")))
        {
            return CreateTimeEvent(dataItem);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ChangeEvent")))
        {
            return CreateChangeEvent(dataItem);
        }

        return null;
    }

    /// <summary>
    /// CallEvent
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private CallEvent CreateCallEvent(DataItem dataItem)
    {
        CallEvent callEvent = new CallEvent();
        SetBaseAttribute(callEvent, dataItem);
        //operation
        if (ExtendMethodService.TryGetDataProperty(dataItem, "operation", out var operation) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, operation.Value, out var operationData))
        {
            // The operation is built through CreateOperation and so also joins the Model's owned
            // elements.
            callEvent.operation = CreateOperation(operationData);
        }

        return callEvent;
    }

    /// <summary>
    /// SignalEvent
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private SignalEvent CreateSignalEvent(DataItem dataItem)
    {
        SignalEvent signalEvent = new SignalEvent();
        SetBaseAttribute(signalEvent, dataItem);
        //signal
        if (ExtendMethodService.TryGetDataProperty(dataItem, "signal", out var signal) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, signal.Value, out var signalData))
        {
            signalEvent.setSignal(CreateSignal(signalData));
        }

        // Registered after its signal, which CreateSignal has already placed on the Model.
        AddPackageElement(signalEvent);
        return signalEvent;
    }

    /// <summary>
    /// TimeEvent
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private TimeEvent CreateTimeEvent(DataItem dataItem)
    {
        TimeEvent timeEvent = new TimeEvent();
        SetBaseAttribute(timeEvent, dataItem);
        //isRelative
        if (ExtendMethodService.TryGetDataProperty(dataItem, "isRelative", out var isRelative))
        {
            // Compared case-insensitively, so True or TRUE set true; any other text sets false,
            // and a missing property leaves the default.
            if (isRelative.Value.ToUpper() == @"true".ToUpper())
            {
                timeEvent.isRelative = true;
            }
            else
            {
                timeEvent.isRelative = false;
            }
        }

        //when
        timeEvent.when = CreateTimeExpression(dataItem);
        AddPackageElement(timeEvent);
        return timeEvent;
    }

    /// <summary>
    /// ChangeEvent
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private ChangeEvent CreateChangeEvent(DataItem dataItem)
    {
        ChangeEvent changeEvent = new ChangeEvent();
        SetBaseAttribute(changeEvent, dataItem);
        //changeExpression 改变表达式
        if (ExtendMethodService.TryGetDisplayValueOfValueSpecification(dataItem, "changeExpression", out string body,
                out ValueCategory valueCategory))
        {
            changeEvent.changeExpression = CreateOpaqueExpression(body);
        }

        AddPackageElement(changeEvent);
        return changeEvent;
    }

    /// <summary>
    /// when TimeExpression
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private TimeExpression CreateTimeExpression(DataItem dataItem)
    {
        TimeExpression timeExpression = new TimeExpression();
        timeExpression.setXmiId(Guid.NewGuid().ToString());
        // The value-specification display text is preferred; otherwise the raw when text is used
        // unless it parses as a GUID; with neither, the expression holds an empty string.
        string value = string.Empty;
        if (ExtendMethodService.TryGetDisplayValueOfValueSpecification(dataItem, "when", out string body,
                out ValueCategory valueCategory))
        {
            value = body;
        }
        else
        {
            if (ExtendMethodService.TryGetDataProperty(dataItem, "when", out var when))
            {
                if (!when.Value.IsGuid())
                {
                    value = when.Value;
                }
            }
        }

        timeExpression.expr = new LiteralString() { value = value };
        // The expression and its literal each get a fresh GUID id.
        timeExpression.expr.setXmiId(Guid.NewGuid().ToString());
        return timeExpression;
    }

    /// <summary>
    /// 转换为 ValueSpecification
    /// </summary>
    /// <param name="body"></param>
    /// <returns></returns>
    private ValueSpecification CreateOpaqueExpression(string body)
    {
        OpaqueExpression opaqueExpression = new OpaqueExpression();
        // Each call makes a new GUID id, so the same guard text gets a different id in every
        // export.
        opaqueExpression.setXmiId(Guid.NewGuid().ToString());
        opaqueExpression.addBody(body);
        return opaqueExpression;
    }

    #region 交互方法

    public async Task IsSimConductorRunningAsync()
    {
        // A running instance is only logged. Otherwise a start is requested and the status is
        // polled up to five times, two seconds apart, so about ten seconds plus request time pass
        // before failure is logged.
        if (!await CheckSimConductorStatusAsync())
        {
            var started = await StartSimConductor();
            if (started == SimConductorStatus.NotInstalled)
            {
                return; //简化操作，如用户拒绝安装
            }

            //SimConductor项目启动需要加载相关模块，需要等待
            const int maxAttempts = 5;
            const int delayMilliseconds = 2000;

            // A failed start request still goes through this polling loop; each status request may
            // take up to the client's 30 second timeout.
            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                await Task.Delay(delayMilliseconds);
                if (await CheckSimConductorStatusAsync())
                {
                    Log.Information("SimConductor启动成功");
                    return;
                }
            }

            Log.Information("SimConductor启动失败");
        }
        else
        {
            Log.Information("SimConductor启动成功");
        }
    }

    /// <summary>
    /// Values returned by StartSimConductor to IsSimConductorRunningAsync.
    /// </summary>
    public enum SimConductorStatus
    {
        NotInstalled,
        StartFailed,
        StartedSuccessfully
    }

    public async Task<bool> SendXmiFilePathToSimConductor(string filePath)
    {
        Log.Information("开始调用发送接口");
        string? url = Configuration.AppSettings["SimConductorURL"];
        if (url == null)
        {
            Log.Error("SimConductor地址不正确");
            return false;
        }
        url = url.TrimEnd('/') + "/sim/melverel/conversion";

        try
        {
            var options = new JsonSerializerOptions
            {
                // 允许中文和路径分隔符直接输出
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            
            // The body is a JSON object whose only property is filePath; with relaxed escaping,
            // non-ASCII characters in the path are written as they are instead of as escape
            // sequences.
            var requestData = new { filePath };
            var jsonContent = new StringContent(JsonSerializer.Serialize(requestData, options),
                System.Text.Encoding.UTF8,
                "application/json");

            var response = await _httpClient.PostAsync(url, jsonContent);
            // An error status throws and is caught below, giving false; true only means the server
            // answered with success, since its body is not inspected.
            response.EnsureSuccessStatusCode();
            // 处理响应
            var responseString = await response.Content.ReadAsStringAsync();
            return true;
        }
        catch (Exception e)
        {
            Log.Error("发送SimConductor Xmi文件路径失败：" + e.Message);
        }

        return false;
    }

    private async Task<SimConductorStatus> StartSimConductor()
    {
        // Uses the PlatformURL setting with /api/Tool/OpenTool added; the request carries fixed
        // Sender and OpenTool values and empty Arguments.
        string? url = Configuration.AppSettings["PlatformURL"];

        if (url == null)
        {
            Log.Error("SimConductor地址不正确");
            return SimConductorStatus.StartFailed;
        }

        url = url?.TrimEnd('/') + "/api/Tool/OpenTool";
        var data = new OpenToolRequest
        {
            Sender = "MelveRel",
            OpenTool = "SimConductor",
            Arguments = ""
        };
        // Serialized with default System.Text.Json options, so property names stay Sender,
        // OpenTool and Arguments.
        var json = JsonSerializer.Serialize(data);
        var request = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
        try
        {
            var openToolResponse = await _httpClient.PostAsync(url, request);
            // Any success status counts as started; it says nothing about whether SimConductor is
            // ready, which is why the caller polls afterwards.
            openToolResponse.EnsureSuccessStatusCode();
            return SimConductorStatus.StartedSuccessfully;
        }
        catch (Exception ex)
        {
            Console.WriteLine("调用 OpenTool 接口失败: " + ex.Message);
            return SimConductorStatus.StartFailed;
        }
    }

    private async Task<bool> CheckSimConductorStatusAsync()
    {
        string? url = Configuration.AppSettings["SimConductorURL"];
        // An unset address is a SimConductor that does not answer.
        url = url?.TrimEnd('/') + "/sim/ide/project/now";
        try
        {
            // Running means a success status and a JSON body whose code field is 0; an error
            // status or a body that is not JSON throws and is caught as not running.
            var response = await _httpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();
            var respString = await response.Content.ReadAsStringAsync();
            var responseObject = JObject.Parse(respString);
            // A missing code counts as -1, so a body with code 0 gives true while code 1 or no
            // code gives false.
            if ((responseObject["code"] ?? -1).Value<int>() == 0)
            {
                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }

        return false;
    }

    #endregion

    //获取上层文件目录
    private string GetParentDirectory(string path, int levelsUp)
    {
        var directoryInfo = new DirectoryInfo(path);

        for (int i = 0; i < levelsUp; i++)
        {
            directoryInfo = directoryInfo.Parent;
            if (directoryInfo == null)
            {
                break;
            }
        }

        return directoryInfo?.FullName ?? string.Empty;
    }

    #endregion

    /// <summary>
    /// One static client is shared by every instance and request in this class, so connections are
    /// reused across the status, start and send calls.
    /// </summary>
    private static readonly HttpClient _httpClient = new HttpClient
    {
        Timeout = TimeSpan.FromSeconds(30) // 设置超时时间为30秒
    };

    /// <summary>
    /// Body of the OpenTool request; the Required attributes are not checked by
    /// JsonSerializer.Serialize, only by code that runs DataAnnotations validation.
    /// </summary>
    public class OpenToolRequest
    {
        [Required(ErrorMessage = "Sender 是必填项")]
        public string Sender { get; set; }

        [Required(ErrorMessage = "OpenTool 是必填项")]
        public string OpenTool { get; set; }

        public string Arguments { get; set; }
    }
}
