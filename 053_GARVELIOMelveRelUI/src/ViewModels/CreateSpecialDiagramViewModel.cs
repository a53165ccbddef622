/*
 * A dialog lets the user pick an owner node in a single-selection tree, type a name and create a
 * new diagram of a given schema under that owner. InitData must run first: it stores the diagram
 * schema, fills the title, filters the tree and loads it. Confirming, by button or double-click,
 * runs Sure. Sure resolves the final owner, which may mean creating an intermediate element of the
 * schema's fixed-belong type. If that element is a behavior, the pins of MainData become its
 * parameters. Sure then creates the diagram, exposes it through NewElement and closes with OK.
 * Tree selection changes toggle IsAllowSure and prefill ChartName.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Controls.Matrix.ViewModels;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using Avalonia.Media.Imaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reflection;
using System.Runtime.CompilerServices;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.Extend;
using Serilog;
using DocumentFormat.OpenXml.Presentation;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// 创建图工具弹窗
    /// </summary>
    public class CreateSpecialDiagramViewModel: SysWindow
    {
        /// <summary>
        /// Set by InitData; Sure reads its BaseType, so Sure must not run before InitData.
        /// </summary>
        private MetaDiagram MetaDiagram;
        private TitleViewModel titleViewModel;
        private SingleSelectionViewModel _SingleViewModel;
        /// <summary>
        /// Only a cache for the SelectedData getter; the real selection lives in SingleViewModel.
        /// </summary>
        private string _SelectedData;
        private string _ChartName;
        private bool isSure;

        /// <summary>
        /// 当前所选数据值(创建关联关系的对象)
        /// </summary>
        public DataItem MainData { get; set; }

        /// <summary>
        /// 创建新元素过程中的相关新元素
        /// </summary>
        public DataItem NewElement { get; set; }
        /// <summary>
        /// 标题区域视图模型
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get { return titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        }

        /// <summary>
        /// 对话框单选规则视图模型
        /// </summary>
        public SingleSelectionViewModel SingleViewModel
        {
            get { return _SingleViewModel; }
            set { this.RaiseAndSetIfChanged(ref _SingleViewModel, value); }
        }
        /// <summary>
        /// The getter reads through to SingleViewModel.SelectedDataId on every access. The setter
        /// writes there without raising its own change notification.
        /// </summary>
        public string SelectedData
        {
            get
            {
                _SelectedData = SingleViewModel?.SelectedDataId;
                return _SelectedData;
            }
            set
            {
                SingleViewModel.SelectedDataId = value;
            }
        }
        /// <summary>
        /// 名称
        /// </summary>
        public string ChartName
        {
            get { return _ChartName; }
            set { this.RaiseAndSetIfChanged(ref _ChartName, value); }
        }
        /// <summary>
        /// 是否允许确认
        /// </summary>
        public bool IsAllowSure
        {
            get { return isSure; }
            set
            {
                this.RaiseAndSetIfChanged(ref isSure, value);
            }
        }
        /// <summary>
        /// 指定确定按钮枚举类型
        /// </summary>
        public ReactiveCommand<Unit, Unit> SureCommand { get; }
        /// <summary>
        /// 指定取消按钮枚举类型
        /// </summary>
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        /// <summary>
        /// Copy of the diagram schema id; it is the tree filter value, the key for the creation
        /// services and the key for the fixed-belong type lookup.
        /// </summary>
        private string SchemaId = string.Empty;

        /// <summary>
        /// CtorToShowDiagramCreationToolViewModel
        /// </summary>
        public CreateSpecialDiagramViewModel()
        {
            titleViewModel = new TitleViewModel();
            _SingleViewModel = new SingleSelectionViewModel();
            // Unspecified and SysML profile entries are excluded from the owner tree; the two
            // event hooks let tree selection and double-click drive the dialog.
            _SingleViewModel.IncludeUnspecified = false;
            _SingleViewModel.IncludeSysMLProfile = false;
            _SingleViewModel.VerifiedSelectionChanged += ViewModel_VerifiedSelectionChanged;
            _SingleViewModel.OnItemDoubleClicked += ViewModel_OnItemDoubleClicked;
            // Created without a canExecute observable, so the command does not consult
            // IsAllowSure; Sure itself returns early when nothing is selected.
            SureCommand = ReactiveCommand.Create(() =>
            {
                Sure();
            });
            CancelCommand = ReactiveCommand.Create(() =>
            {
                // Cancel closes without touching NewElement, so callers should read NewElement
                // only after an OK result.
                this.CloseWindow(Ursa.Controls.DialogResult.Cancel);
            });
        }



        /// <summary>
        /// 指定当前绘图方案类型
        /// </summary>
        public void InitData(MetaDiagram metaDiagram)
        {
            this.MetaDiagram = metaDiagram;
            this.SchemaId = metaDiagram.Id;
            InitTitleViewModel(metaDiagram);
            // A single rule keyed "Owner" with the schema id is assigned before LoadData, so the
            // load applies it.
            SingleViewModel.FilterRules = new List<FilterRuleEntity>
            {
                new FilterRuleEntity("Owner", new[]{ SchemaId })
            };
            SingleViewModel.LoadData();
        }

        /// <summary>
        /// 初始化标题对象
        /// </summary>
        /// <param name="metaDiagram"></param>
        private void InitTitleViewModel(MetaDiagram metaDiagram)
        {
            // 标题
            titleViewModel.Title = "创建" + metaDiagram.Caption;
            // The title built above is "创建" followed by the diagram caption, for example a caption
            // C gives the title "创建C".
            titleViewModel.Description = "输入图的名称，选择挂载位置并创建新图";
            try
            {
                // The manifest resource is opened inside try/catch so a lookup failure is written
                // to the console instead of stopping the dialog. The using declaration disposes
                // the stream when the try block ends.
                var assembly = Assembly.GetExecutingAssembly();
                string path = "Assets.文档生成94.png";
                using Stream stream = assembly.GetManifestResourceStream(path);
            }
            catch (Exception ex)
            {
                Console.WriteLine(value: $"加载弹窗图标异常:{ex.Message}");
            }
        }

        /// <summary>
        /// 确定
        /// </summary>
        private void Sure()
        {
            // The owner comes from the tree view model, not from ChartName; a null or empty id
            // leaves the dialog open.
            var ownerId = this.SingleViewModel?.SelectedDataId;
            if (string.IsNullOrEmpty(ownerId))
            {
                return;
            }
            // May return a different id than ownerId when an intermediate element of the
            // fixed-belong type has to be created first.
            string fixedBelong = GetFixedBelongOfDiagram(ownerId);
            DataItem newDataItem = null;
            // A plain Diagram base type is created through the generic data service keyed by
            // schema id. Every other base type goes through the diagram creation service resolved
            // for the same schema id.
            if (MetaDiagram.BaseType == UMLDiagramType.Diagram)
            {
                // 现在这种方案存在的问题是没有校验绘图方案的类型是否符合要求
                newDataItem = DataService.CreateDataService.Instance().CreateData(this.SchemaId, fixedBelong, this.ChartName);
            }
            else
            {
                newDataItem = DataCreationService.GetService<IDiagramingDataCreation>(this.SchemaId).CreateNew(fixedBelong, this.ChartName);
            }

            // When creation returns null, NewElement keeps whatever it held before, yet the dialog
            // still closes with OK.
            if (newDataItem != null)
            {
                this.NewElement = newDataItem;
            }
            this.CloseWindow(Ursa.Controls.DialogResult.OK);

        }

        /// <summary>
        /// 选择变化
        /// </summary>
        /// <param name="obj"></param>
        private void ViewModel_VerifiedSelectionChanged(MTreeNodeEntity? obj)
        {
            // Confirmation is allowed exactly when a verified node is selected.
            IsAllowSure = obj != null;
            if (obj != null)
            {
                // Prefills the name with the selected item's Value. For example, selecting an
                // element whose Value is "Engine" sets ChartName to "Engine". An unresolvable id
                // or a cleared selection empties the name.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(obj.DataId, out DataItem dataItem))
                {
                    ChartName = ((DataProperty)dataItem).Value;
                }
                else
                {
                    ChartName = "";
                }
            }
            else
            {
                ChartName = "";
            }

        }

        /// <summary>
        /// 双击
        /// </summary>
        /// <param name="obj"></param>
        private void ViewModel_OnItemDoubleClicked(MTreeNodeEntity? obj)
        {
            // The clicked node argument is ignored; Sure reads SelectedDataId, so the same
            // empty-selection early return applies.
            this.Sure();
        }

        /// <summary>
        /// 获取最终挂载位置
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        private string GetFixedBelongOfDiagram(string owner)
        {
            // Without MainData there is no originating element to adapt, so the picked node is the
            // owner as-is and nothing is created.
            if (MainData == null)
            {
                return owner;
            }
            string finalOwner = owner;
            // An empty type means the schema places no constraint on its owner, and owner is
            // returned unchanged.
            string fixedBelongType = GetfixedBelongType(owner);
            DataItem refData;
            if (!string.IsNullOrEmpty(fixedBelongType) && SingleApp.Instance().CurrentWork.TryGetDataItem(finalOwner, out refData))
            {
                // An owner whose schema already generalizes from the required type is used
                // directly. Otherwise an element of that type is created under the owner, and the
                // diagram is later placed beneath it.
                if (!((DataProperty)refData).SchemaId.IsGeneralizationFrom(fixedBelongType))
                {
                    string name = ((DataProperty)refData).Value;
                    // Behavior elements take the diagram name the user typed; other intermediate
                    // elements copy the owner's name. For example, if a Package "P" is picked and
                    // the required type is Interaction, the new Interaction is named after
                    // ChartName, because Interaction generalizes from Behavior.
                    if (fixedBelongType.IsGeneralizationFrom("Behavior".ToSchemaId()))
                    {
                        name = ChartName;
                    }
                    DataItem newFixedBelongData = DataCreationService.GetService<INonRelationalDataCreation>(fixedBelongType).CreateNew(owner, name)
                        ;
                    // Pin conversion happens only for behaviors; a non-behavior owner that was
                    // just created still becomes the owner of the diagram.
                    if (newFixedBelongData != null && ((DataProperty)newFixedBelongData).SchemaId.IsGeneralizationFrom("Behavior".ToSchemaId()))
                    {
                        // Collects MainData's Pin children so they can become Parameters on the
                        // newly created behavior.
                        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemService))
                        {
                            List<DataItem> childrenPins = dataItemService.GetChildDataItemsByGeneralSchemaId(((DataProperty)MainData).Id, "Pin".ToSchemaId());
                            PinConvertToParameter(MainData, newFixedBelongData, childrenPins);
                        }
                        // A CallBehaviorAction MainData is repointed at the new behavior. Its tree
                        // node is then updated and its map element refreshed; the refresh flag is
                        // "1" only when the new behavior has a non-empty id.
                        if (((DataProperty)MainData).SchemaId.IsGeneralizationFrom("CallBehaviorAction".ToSchemaId()))
                        {
                            ExtendMethodService.TrySetDataPropertyValue(MainData, "behavior", ((DataProperty)newFixedBelongData).Id);
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(MainData);
                            ExtendMethodService.RefreshMapElement(MainData, MapRefreshFirstType.TypeMain, MapRefreshSecondType.None,
                                new PropertyItem("", "", string.IsNullOrEmpty(((DataProperty)newFixedBelongData).Id) ? "" : "1"));
                        }
                        // The diagram is placed under the new behavior rather than under the
                        // picked node.
                        finalOwner = ((DataProperty)newFixedBelongData).Id;
                    }
                    else if (newFixedBelongData != null)
                    {
                        finalOwner = ((DataProperty)newFixedBelongData).Id;
                    }
                }
                else
                {
                    // The owner already has the required type, so nothing is created. A
                    // CallBehaviorAction that has a behavior property only gets its map element
                    // refreshed with flag "1".
                    if (((DataProperty)MainData).SchemaId.IsGeneralizationFrom("CallBehaviorAction".ToSchemaId()) && ExtendMethodService.TryGetDataProperty(MainData, "behavior", out var behaviorProperty))
                    {
                        ExtendMethodService.RefreshMapElement(MainData, MapRefreshFirstType.TypeMain, MapRefreshSecondType.None,
                            new PropertyItem("", "", "1"));
                    }
                }
            }

            // Falls back to the picked owner when the item lookup fails or creation returns null.
            return finalOwner;
        }

        /// <summary>
        /// 获取指定绘图方案上固定的CM类型的实例
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        private string GetFixedBelong(string owner)
        {
            // Same owner adaptation as GetFixedBelongOfDiagram, but without the sequence-diagram
            // rule, behavior naming, pin conversion or MainData handling. The type comes straight
            // from the customization service.
            string resultValue = owner;
            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var customizationService))
            {
                var fixedBelongType = customizationService.GetFixedBelongTypeOfDiagram(SchemaId);
                if (!string.IsNullOrEmpty(fixedBelongType) && SingleApp.Instance().CurrentWork.TryGetDataItem(resultValue, out var refElement))
                {
                    if (!((DataProperty)refElement).SchemaId.IsGeneralizationFrom(fixedBelongType))
                    {
                        DataItem newFixedBelongData = DataCreationService.GetService<INonRelationalDataCreation>(fixedBelongType).CreateNew(owner, ((DataProperty)refElement).Value);
                        if (newFixedBelongData != null)
                        {
                            resultValue = ((DataProperty)newFixedBelongData).Id;
                        }
                    }
                }
            }
            return resultValue;
        }

        /// <summary>
        /// 获取挂载位置需要的类型
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        private string GetfixedBelongType(string owner)
        {
            // 设置挂接位置信息(如果创建的是图,且选中了具体的数据值，以选中的数据值作为图的挂载位置)
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(SchemaId, out MetaDiagram metaDiagram) && metaDiagram is DiagramObject && metaDiagram.BaseType == UMLDiagramType.SequenceDiagram)
            {
                // For a custom sequence diagram the required owner type is Interaction in every
                // branch: package owner, other owner, or unresolved id.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(owner, out DataItem dataItem))
                {
                    if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Package".ToSchemaId()))
                    {
                        // 如果选择了包
                        return "Interaction".ToSchemaId();
                    }
                    else
                    {
                        return "Interaction".ToSchemaId();
                    }
                }
                else
                {
                    return "Interaction".ToSchemaId();
                }
            }
            else
            {
                string fixedBelongType = "";
                // When the customization service is unavailable the type stays empty, which
                // callers treat as no constraint.
                if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var customizationService))
                {
                    fixedBelongType = customizationService.GetFixedBelongTypeOfDiagram(SchemaId);
                }
                return fixedBelongType;
            }
        }


        /// <summary>
        /// 将操作的Pin转换为参数
        /// </summary>
        /// <param name="actionItem"></param>
        /// <param name="relevanceData"></param>
        /// <param name="children"></param>
        private void PinConvertToParameter(DataItem actionItem, DataItem relevanceData, List<DataItem> children)
        {
            // Either item missing means there is no target to receive parameters, so nothing is
            // converted.
            if (relevanceData == null || actionItem == null)
            {
                return;
            }

            // parameterType stays empty unless the action is a CallBehaviorAction.
            // oriParameterItems then holds the parameters of the behavior the action currently
            // calls, so their old pin links can be removed below.
            string parameterType = string.Empty;
            List<DataItem> oriParameterItems = new List<DataItem>();
            if (((DataProperty)actionItem).SchemaId.IsGeneralizationFrom("CallBehaviorAction".ToSchemaId()))
            {
                parameterType = "Parameter".ToSchemaId();
                if (actionItem.TryGetDataProperty("behavior", out var behaviorIdProperty) && DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
                {
                    oriParameterItems = dataItemAccess.GetChildDataItemsByGeneralSchemaId(behaviorIdProperty.Value, "Parameter".ToSchemaId());
                }
            }

            List<DataRelation> removedRelations = null;
            // Each pin is converted only if the behavior's owner resolves to a package; that
            // package receives the new equalRef relations. The lookup uses the same OwnerId on
            // every pass.
            foreach (DataItem item in children)
            {
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(((DataProperty)relevanceData).OwnerId, out var package))
                {
                    // Only OutputPin subtypes become "out"; input pins and any other pin kind
                    // become "in".
                    string direction = "in";
                    if (((DataProperty)item).SchemaId.IsGeneralizationFrom("OutputPin".ToSchemaId()))
                    {
                        direction = "out";
                    }

                    // The parameter is created under the behavior and takes the pin's name.
                    // Defaults are filled first, so the direction and type set next override any
                    // defaults for those properties.
                    DataItem newParameter = SingleApp.Instance().CurrentWork.CreateInstance(parameterType, ((DataProperty)relevanceData).Id, null);
                    ((DataProperty)newParameter).Value = ((DataProperty)item).Value;
                    FillDefaultPropertyBy(newParameter);
                    newParameter.TrySetDataPropertyValue("direction", direction);
                    if (item.TryGetDataProperty("type", out var typeProperty))
                    {
                        newParameter.TrySetDataPropertyValue("type", typeProperty.Value);
                    }

                    // The parameter is registered in the model under the behavior's package before
                    // its tree node is added.
                    AddNewData(newParameter, ((DataProperty)relevanceData).Id);
                    ProductTreeServiceProxyer.Instance().AddTreeNode(newParameter, TreeOperate.Add);
                    // 如果修改的是行为类Profile的对象，需要同步属性
                    if (parameterType == "Parameter".ToSchemaId())
                    {
                        // Activities also need an ActivityParameterNode named after the pin. It is
                        // bound to the new parameter and gets the pin's type when the type lookup
                        // produced a property.
                        if (((DataProperty)relevanceData).SchemaId.IsGeneralizationFrom("Activity".ToSchemaId()))
                        {
                            DataItem newActionParameterNode = DataCreationService.GetService<INonRelationalDataCreation>("ActivityParameterNode".ToSchemaId()).CreateNew(((DataProperty)relevanceData).Id, ((DataProperty)item).Value);
                            if (newActionParameterNode != null)
                            {
                                newActionParameterNode.TrySetDataPropertyValue("parameter", ((DataProperty)newParameter).Id);
                                if (typeProperty != null)
                                {
                                    newActionParameterNode.TrySetDataPropertyValue("type", typeProperty.Value);
                                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(newActionParameterNode);
                                }
                            }

                        }
                        // The pin's tree node is updated once its parameter exists.
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(item);
                    }

                    // 删除既有关联
                    if (oriParameterItems?.Count > 0)
                    {
                        // Removes equalRef relations whose target is this pin and whose source is
                        // a parameter of the previously called behavior. The pin then links only
                        // to the parameter created here.
                        if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(((DataProperty)item).Id, out var relations))
                        {
                            foreach (DataRelation dataRelation in relations)
                            {
                                if (dataRelation.RelationType == "equalRef" && oriParameterItems.Exists(o => ((DataProperty)o).Id == dataRelation.SourceId))
                                {
                                    SingleApp.Instance().CurrentWork.TryRemoveDataRelationById(((DataProperty)dataRelation).Id, out removedRelations);
                                }
                            }
                        }
                    }
                    // The link runs from the new parameter (source) to the pin (target) and is
                    // stored under the behavior's package.
                    DataRelation newRelation = new DataRelation
                    {
                        SourceId = ((DataProperty)newParameter).Id,
                        TargetId = ((DataProperty)item).Id,
                        RelationType = "equalRef"
                    };
                    SingleApp.Instance().CurrentWork.AddNew(((DataProperty)package).Id, newRelation);
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(relevanceData);
                }
            }
        }

        /// <summary>
        /// 对当前对象进行参数的默认设置
        /// </summary>
        /// <param name="data"></param>
        /// <param name="toolBarButton"></param>
        private void FillDefaultPropertyBy(DataItem data, ToolBarButton? toolBarButton = null)
        {
            // Defaults come from one of three places. With no button, which is how this file calls
            // it, the key is the item's inherent metaclass id, overridden by its first stereotype.
            if (toolBarButton == null)
            {
                if (SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(((DataProperty)data).SchemaId, out var metaClass, out var stereotypes))
                {
                    string key = metaClass?.Id;
                    if (stereotypes != null && stereotypes.Length > 0)
                    {
                        // For example, a schema with metaclass M and stereotypes [S1, S2] uses key
                        // S1 and ignores S2.
                        key = stereotypes[0].Id;

                    }

                    // A missing entry in the project's default property table means no defaults
                    // are applied.
                    var modelProperties = ProjectOptionsCacheService.Instance().ProjectOptions.DefaultModelPropertiesItems.Find(o => o.Id == key);
                    if (modelProperties != null)
                    {
                        foreach (var defaultValue in modelProperties.ToolBarDefaultValue)
                        {
                            ExtendMethodService.TrySetDataPropertyValueBy(data, defaultValue.PropertyId, defaultValue.DefaultValue);
                        }
                    }
                }
            }
            else if (toolBarButton.UseDefaultPropertyValue)
            {
                // A toolbar button that asks for project defaults uses its first stereotype as the
                // key. If no entry exists for that stereotype, it falls back to the entry for its
                // metaclass.
                string key = toolBarButton.MetaClass;
                if (toolBarButton.Stereotypes?.Length > 0)
                {
                    key = toolBarButton.Stereotypes[0];
                }

                var modelProperties = ProjectOptionsCacheService.Instance().ProjectOptions.DefaultModelPropertiesItems.Find(o => o.Id == key);
                if (modelProperties == null)
                {
                    modelProperties = ProjectOptionsCacheService.Instance().ProjectOptions.DefaultModelPropertiesItems.Find(o => o.Id == toolBarButton.MetaClass);
                }

                if (modelProperties != null)
                {
                    foreach (var defaultValue in modelProperties.ToolBarDefaultValue)
                    {
                        ExtendMethodService.TrySetDataPropertyValueBy(data, defaultValue.PropertyId, defaultValue.DefaultValue);
                    }
                }
            }
            else
            {
                // Otherwise the button's own default values are applied as given.
                foreach (var modelElementProperty in toolBarButton.ToolBarDefaultValues)
                {
                    ExtendMethodService.TrySetDataPropertyValueBy(data, modelElementProperty.PropertyId, modelElementProperty.DefaultValue);
                }
            }

            // Runs after every branch, so measurable elements always end up composite, whatever
            // the defaults said.
            if (((DataProperty)data).SchemaId.IsGeneralizationFrom("MeasurableElement".ToSchemaId()))
            {
                ExtendMethodService.TrySetDataPropertyValue(data, "isComposite", "true");
                ExtendMethodService.TrySetDataPropertyValue(data, "aggregation", "composite");
            }
        }

        /// <summary>
        /// 将生成的子元素添加到CM中
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="ownerId"></param>
        private void AddNewData(DataItem dataItem, string ownerId)
        {
            // Nothing is added when the owner's package cannot be resolved.
            if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(ownerId, out var owner))
            {
                // Element items are converted to a business model and added without an owner id.
                // MapSet items are converted and added under the package, and every other kind is
                // added unchanged under the package.
                if (ExtendMethodService.GetDataType(dataItem) == EnumDataType.Element)
                {
                    SingleApp.Instance().CurrentWork.AddNew(ProjectExtends.TransformBusinessModel(dataItem));
                }
                else if (ExtendMethodService.GetDataType(dataItem) == EnumDataType.MapSet)
                {
                    var mapSet = ProjectExtends.Transform(dataItem);
                    SingleApp.Instance().CurrentWork.AddNew(((DataProperty)owner).Id, mapSet);

                }
                else
                {
                    SingleApp.Instance().CurrentWork.AddNew(((DataProperty)owner).Id, dataItem);
                }
            }
        }
    }
}
