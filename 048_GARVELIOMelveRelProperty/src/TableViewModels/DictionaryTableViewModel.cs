/*
 * Builds the dictionary table for the property view. Each row is a model element, and each column
 * shows one facet of it: its definition, aliases, SameAs targets, metaclass and stereotype types,
 * or the diagrams that use it. InitData sets up the visible and hidden column lists, and
 * CreateSysCellBy builds one editor per cell from the row's child items, relations and schema.
 * Editor events write changes back. Definition and alias edits create or update child items under
 * the row element. SameAs edits go through a selection dialog and become created or deleted SameAs
 * relations by comparing the ids before and after the dialog. CurrentWork and the data access and
 * creation services are shared by every step.
 */
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.Property.TableViewModels
{
    /// <summary>
    /// 字典表格
    /// </summary>
    public class DictionaryTableViewModel : BaseTableViewModel
    {
        /// <summary>
        /// Captions of the six columns that InitData binds to a schema property id: identifier,
        /// name, documentation, URI, general classifier and specific classifier. The other captions
        /// are columns built by this class's own cell code instead.
        /// </summary>
        private List<string> ListDataItemSelfProperty = new List<string>() { "标识符","名称","文档","URI", "通用类型", "指定类型" };
        /// <summary>
        /// Schema ids, each made by ToSchemaId from a type name, serve two roles. InitData looks up
        /// column property ids among them, and the SameAs selection dialog only offers elements of
        /// these schemas.
        /// </summary>
        private List<string> SameAsSchemaIds = new List<string>()
        {
            "Concern".ToSchemaId(),
            "View".ToSchemaId(),
            "Viewpoint".ToSchemaId(),
            "EnterpriseGoal".ToSchemaId(),
            "Challenge".ToSchemaId(),
            "Capability".ToSchemaId(),
            "EnterpriseObjective".ToSchemaId(),
            "Driver".ToSchemaId(),
            "EnterpriseVision".ToSchemaId(),
            "StrategicPhase".ToSchemaId(),
            "Opportunity".ToSchemaId(),
            "StrategicInformation".ToSchemaId(),
            "Effect".ToSchemaId(),
            "ValueItem".ToSchemaId(),
            "StrategicConstraint".ToSchemaId(),
            "ActualEnterprisePhase".ToSchemaId(),
            "ActualOutcome".ToSchemaId(),
            "ActualEffect".ToSchemaId(),
            "ValueStream".ToSchemaId(),
            "WholeLifeEnterprise".ToSchemaId(),
            "ActualEnduringTask".ToSchemaId(),
            "EnterpriseMission".ToSchemaId(),
            "VisionStatement".ToSchemaId(),
            "Protocol".ToSchemaId(),
            "ProtocolStack".ToSchemaId(),
            "Standard".ToSchemaId(),
            "Service".ToSchemaId(),
            "ServiceInterface".ToSchemaId(),
            "ServiceArchitecture".ToSchemaId(),
            "ServiceSignal".ToSchemaId(),
            "ServicePolicy".ToSchemaId(),
            "ServiceContract".ToSchemaId(),
            "ServiceFunction".ToSchemaId(),
            "SecurityEnclave".ToSchemaId(),
            "SecurityRisk".ToSchemaId(),
            "Risk".ToSchemaId(),
            "SecurityControlFamily".ToSchemaId(),
            "SecurityControl".ToSchemaId(),
            "ResourceMitigation".ToSchemaId(),
            "SecurityConstraint".ToSchemaId(),
            "ActualRisk".ToSchemaId(),
            "SecurityProcess".ToSchemaId(),
            "CapabilityConfiguration".ToSchemaId(),
            "Technology".ToSchemaId(),
            "ResourceInformation".ToSchemaId(),
            "ResourceServiceInterface".ToSchemaId(),
            "WholeLifeConfiguration".ToSchemaId(),
            "ResourceInterface".ToSchemaId(),
            "System".ToSchemaId(),
            "ResourceService".ToSchemaId(),
            "Software".ToSchemaId(),
            "NaturalResource".ToSchemaId(),
            "ResourceSignal".ToSchemaId(),
            "ResourceArchitecture".ToSchemaId(),
            "ResourceConstraint".ToSchemaId(),
            "Function".ToSchemaId(),
            "ProjectMilestone".ToSchemaId(),
            "StatusIndicators".ToSchemaId(),
            "ActualProject".ToSchemaId(),
            "ActualProjectMilestone".ToSchemaId(),
            "ProjectActivity".ToSchemaId(),
            "Person".ToSchemaId(),
            "Post".ToSchemaId(),
            "Competence".ToSchemaId(),
            "Organization".ToSchemaId(),
            "Responsibility".ToSchemaId(),
            "Condition".ToSchemaId(),
            "Location".ToSchemaId(),
            "Environment".ToSchemaId(),
            "GeoPoliticalExtentType".ToSchemaId(),
            "MeasurementSet".ToSchemaId(),
            "ActualCondition".ToSchemaId(),
            "ActualLocation".ToSchemaId(),
            "ActualMeasurementSet".ToSchemaId(),
            "ActualPropertySet".ToSchemaId(),
            "ActualEnvironment".ToSchemaId(),
            "OperationalPerformer".ToSchemaId(),
            "OperationalInterface".ToSchemaId(),
            "OperationalInformation".ToSchemaId(),
            "OperationalArchitecture".ToSchemaId(),
            "HighLevelOperationalConcept".ToSchemaId(),
            "KnownResource".ToSchemaId(),
            "OperationalSignal".ToSchemaId(),
            "OperationalConstraint".ToSchemaId(),
            "OperationalActivity".ToSchemaId(),
            "StandardOperationalActivity".ToSchemaId(),
            "InformationModel".ToSchemaId(),
            "Information".ToSchemaId(),
            "ArchitectureMetadata".ToSchemaId(),
            "Metadata".ToSchemaId(),
            "FieldedCapability".ToSchemaId(),
            "ActualOrganization".ToSchemaId(),
            "RequiredServiceLevel".ToSchemaId(),
            "ActualPerson".ToSchemaId(),
            "ActualResource".ToSchemaId(),
            "ActualPost".ToSchemaId(),
            "ActualResponsibility".ToSchemaId(),
            "ProvidedServiceLevel".ToSchemaId(),
            "ActualService".ToSchemaId(),
            "ISO8601DateTime".ToSchemaId(),
        };
        /// <summary>
        /// Has no setup of its own; the column lists are built in InitData.
        /// </summary>
        public DictionaryTableViewModel()
        {
            
        }
        /// <summary>
        /// A column given a property id from GetSchemaProperty is tied to that schema property. A
        /// column with only a caption is filled by the special cases in GetSpecialSysColumn and
        /// CreateSysCellBy.
        /// </summary>
        protected override void InitData()
        {
            // This only renames the SameAs list, so property lookups search the same schema ids
            // that the SameAs dialog filters on.
            var concernItems = SameAsSchemaIds;
            // The ??= keeps a fixed column list that already exists, so a later InitData call
            // leaves it untouched. When GetSchemaProperty finds nothing for a name, ?.Id passes
            // null and the column keeps only its caption. Property names are passed exactly as
            // written here.
            fixedCols ??= new()
            {
                 new("标识符",GetSchemaProperty(concernItems,"Identifier")?.Id),
                 new("名称",GetSchemaProperty(concernItems,"name")?.Id),
                 new("定义"),
                 new("等同于"),
                 new("别名"),
                 new("文档",GetSchemaProperty(concernItems,"Documention")?.Id),
                 new("UAF类型"),
                 new("UML元类型"),
                 new("SysML类型"),
                 new("URI",GetSchemaProperty(concernItems,"URI")?.Id),
                 new("使用图表"),
                 new("所属视图"),
                 new("通用类型",GetSchemaProperty(concernItems,"BaseClassifier")?.Id),
                 new("指定类型",GetSchemaProperty(concernItems,"SpecificClassifier")?.Id),
                 new("实例"),
            };
            // Unlike fixedCols, the hidden list is rebuilt on every call. It also holds an element
            // id column bound to the id property, which has no entry in fixedCols.
            CustomHideColumns = new()
            {
                 new("标识符",GetSchemaProperty(concernItems,"Identifier")?.Id),
                 new("别名"),
                 new("文档",GetSchemaProperty(concernItems,"Documention")?.Id),
                 new("UML元类型"),
                 new("SysML类型"),
                 new("使用图表"),
                 new("所属视图"),
                 new("通用类型",GetSchemaProperty(concernItems,"BaseClassifier")?.Id),
                 new("指定类型",GetSchemaProperty(concernItems,"SpecificClassifier")?.Id),
                 new("实例"),
                 new("元素ID",GetSchemaProperty(concernItems,"id")?.Id),
            };
        }

        /// <summary>
        /// Every branch, and the default too, yields a column whose Key and Caption are both the
        /// caption text, so any caption maps to a column of the same shape. The listed captions are
        /// the ones InitData creates without a property id.
        /// </summary>
        public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
        {
            var sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
            switch (tableColumn.Caption)
            {
                case "定义":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "等同于":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "别名":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "UAF类型":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "UML元类型":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "SysML类型":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "使用图表":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "所属视图":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "实例":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                default:
                    break;
            }
            return sysColumn;
        }
        /// <summary>
        /// Adds rows named by the main item's options property, a semicolon-separated list of data
        /// item ids. Ids that do not resolve in CurrentWork, or whose item is already in ListData,
        /// are skipped. Example: options "a;b" with b already listed gives just the item for a. A
        /// null main item, or one with no options property, gives an empty list.
        /// </summary>
        public override List<DataItem> GetConfigRowData(List<DataItem> ListData, DataItem mainData)
        {
            List<DataItem> ListRowData = new List<DataItem>();
            if(mainData!=null&&mainData.TryGetDataProperty("options",out var designattionValue))
            {
                // A null property value leaves values null, and the loop below then walks an empty
                // list instead.
                var values = designattionValue.Value?.ToListBySplit(';').ToList();
                foreach (var value in values ?? new List<string>())
                {
                    if (CurrentWork.TryGetDataItem(value, out var rowData) && !ListData.Exists(o => o.Id == rowData.Id))
                        ListRowData.Add(rowData);
                }
            }
            return ListRowData;
        }
        /// <summary>
        /// Each cell records the row item's id and the column key and caption;
        /// TableCellValueChanged later reads the caption and row id to know what changed. Captions
        /// handled here get an editor built from the row item, and every other caption goes to the
        /// base class.
        /// </summary>
        public override SysCell CreateSysCellBy(DataItem data, SysColumn column)
        {
            var cell = new SysCell();
            cell.RowId = data.Id;
            cell.ColumnId = column.Key;
            cell.ColumnCaption = column.Caption;
            switch (column.Caption)
            {
                case "定义":
                    // 文本框，根据子元素”定义“的装载值显示文本
                    TableStringEditor stringEditor = new TableStringEditor();
                    stringEditor.InstantiatedEditor();
                    stringEditor.SetEditorEnable(true);
                    // GetChildDataItemDefinition returns true in every case, so SetDefaultValue
                    // runs even when the row has no Definition child and bodyText is null.
                    if (GetChildDataItemDefinition(data, out string bodyText))
                        stringEditor.SetDefaultValue(bodyText);
                    // Edits in this editor reach TableCellValueChanged, which updates the
                    // Definition child or creates one if the row has none yet.
                    stringEditor.TableEditorValueChanged += TableCellValueChanged;
                    cell.Editor = stringEditor;
                    break;
                case "等同于":
                    // 编辑器多元素输入（不显示删除按钮），值类型为DisplayModel集合，元素之间通过图/文语义类型关系联系
                    List<DisplayModel> sameAsDataInfos = new List<DisplayModel>();
                    TableMultiElementReadonlyEditor multiElementSameAs = new TableMultiElementReadonlyEditor(false);
                    multiElementSameAs.InstantiatedEditor();

                    // Targets come from SameAs relations whose source is the row item. Each
                    // becomes a DisplayModel whose DataId MultiElementButtonClick later reads back
                    // as the selection before the dialog.
                    if (GetSameAsRelationDataBySource(data,out var findSameAsDatas))
                    {
                        foreach (var sameAsData in findSameAsDatas)
                        {
                            sameAsDataInfos.Add(new DisplayModel() { Icon=sameAsData.SchemaId,Text=sameAsData.Value,DataId=sameAsData.Id });
                        }
                    }
                    // MainData must be set here: the button handler uses its id as the source of
                    // every SameAs relation it creates or deletes.
                    multiElementSameAs.MainData = data;
                    multiElementSameAs.InitDefaultValue(sameAsDataInfos);
                    multiElementSameAs.SelectedButtonClickAction += MultiElementButtonClick;
                    cell.Editor = multiElementSameAs;
                    break;
                case "别名":
                    // 编辑器多元素输入（显示删除按钮，根据新增操作自定义架构元素ID生成数据），值类型为DisplayModel集合，元素之间通过图/文语义类型关系联系
                    List<string> aliasDatas = new List<string>();
                    TableMultiElementAddDeleteEditor multiElementAlias = new TableMultiElementAddDeleteEditor();
                    multiElementAlias.InstantiatedEditor();
                    // Unlike the SameAs editor, aliases are passed as one string of child item ids
                    // joined by ';'. For example, two aliases with ids x and y give "x;y", and no
                    // aliases give an empty string.
                    if (GetChildDataItemOfAlias(data, out var aliasdatas))
                    {
                        foreach (var item in aliasdatas)
                        {
                            aliasDatas.Add(item.Id);
                        }
                    }
                    multiElementAlias.MainData = data;
                    multiElementAlias.SetDefaultValue(string.Join(";", aliasDatas));
                    // Adding an entry runs multiElement_AddItemCustom, which needs the MainData
                    // set above to know which element the new alias belongs to.
                    multiElementAlias.CreateNewElementDataAction += multiElement_AddItemCustom;
                    cell.Editor = multiElementAlias;
                    break;
                case "UAF类型":
                    //以inherent方式求得得元素类型ID，输出Graphical的类型，可以跳转
                    List<DisplayModel> uafTypes = new List<DisplayModel>();
                    TableMultiElementReadonlyEditor multiElementUafTypes = new TableMultiElementReadonlyEditor(true);
                    multiElementUafTypes.InstantiatedEditor();
                    // Only the stereotype list is used here; the discard drops the inherent
                    // metaclass. A stereotype is shown only if its Origin equals
                    // SchemaOrigin.Graphical, and null entries are skipped.
                    if(CustomizationExtend.TryGetInherentMetaClassAndStereotype(CurrentWork,data.SchemaId,out var _, out var stereotypeIds))
                    {
                        foreach (var stereotypeId in stereotypeIds)
                        {
                            if (stereotypeId != null)
                            {
                                var schemaItem = stereotypeId;
                                if (schemaItem.Origin == (int)SchemaOrigin.Graphical)
                                {
                                    // The icon key is the schema id built from the stereotype's
                                    // Name, while the shown text is its NameAs and the DataId is
                                    // its own Id.
                                    var schemaId = schemaItem.Name.ToSchemaId();
                                    uafTypes.Add(new DisplayModel() { Icon = schemaId, Text = schemaItem.NameAs, DataId = schemaItem.Id });
                                }
                            }
                        }
                    }
                    multiElementUafTypes.InitDefaultValue(uafTypes);
                    cell.Editor = multiElementUafTypes;
                    break;
                case "UML元类型":
                    //以inherent方式求得得元素类型ID，输出UML1的类型
                    List<DisplayModel> umls = new List<DisplayModel>();
                    TableMultiElementReadonlyEditor multiElementUmls = new TableMultiElementReadonlyEditor(true);
                    multiElementUmls.InstantiatedEditor();
                    // This column shows only the inherent metaclass, so it has at most one entry,
                    // and the stereotype list returned with it is ignored.
                    if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(CurrentWork, data.SchemaId, out var inherentId, out var stereotypeIdsUML))
                    {
                        if(inherentId != null)
                        {
                            var schemaItem = inherentId as SchemaItem;
                            var schemaId = schemaItem.Name.ToSchemaId();
                            umls.Add(new DisplayModel() { Icon = schemaId, Text = schemaItem.NameAs, DataId = schemaItem.Id });
                        }
                    }
                    multiElementUmls.InitDefaultValue(umls);
                    cell.Editor = multiElementUmls;
                    break;
                case "SysML类型":
                    //以inherent方式求得得元素类型ID，输出SysML的类型，可以跳转
                    List<DisplayModel> sysml1s = new List<DisplayModel>();
                    TableMultiElementReadonlyEditor multiElementSysml1s = new TableMultiElementReadonlyEditor(true);
                    multiElementSysml1s.InstantiatedEditor();
                    // This is the same walk as the UAF column, but it keeps stereotypes whose
                    // Origin is SchemaOrigin.Standard1.
                    if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(CurrentWork, data.SchemaId, out var inherentSysMLId, out var stereotypeIdsSysML))
                    {
                        foreach (var stereotypeId in stereotypeIdsSysML)
                        {
                            if (stereotypeId != null)
                            {
                                var schemaItem = stereotypeId;
                                if (schemaItem.Origin == (int)SchemaOrigin.Standard1)
                                {
                                    var schemaId = schemaItem.Name.ToSchemaId();
                                    sysml1s.Add(new DisplayModel() { Icon = schemaId, Text = schemaItem.NameAs, DataId = schemaItem.Id });
                                }
                            }
                        }
                    }
                    multiElementSysml1s.InitDefaultValue(sysml1s);
                    cell.Editor = multiElementSysml1s;
                    break;
                case "使用图表":
                    //图表图形名称，可以跳转
                    List<DisplayModel> graphicals = new List<DisplayModel>();
                    TableMultiElementReadonlyEditor multiElementGraphicals = new TableMultiElementReadonlyEditor(true);
                    multiElementGraphicals.InstantiatedEditor();
                    // Each diagram from GetBelongtoDiagram is shown with its schema id as the
                    // icon, its Value as the text and its Id as the DataId.
                    if (GetBelongtoDiagram(data, out var datas))
                    {
                        foreach (var item in datas)
                        {
                            graphicals.Add(new DisplayModel() { Icon = item.SchemaId, Text = item.Value, DataId = item.Id });
                        }
                    }
                    multiElementGraphicals.InitDefaultValue(graphicals);
                    cell.Editor = multiElementGraphicals;
                    break;
                // This caption and the next one get a cell with the row and column ids set but no
                // editor.
                case "实例":
                    //图表图形的实例 预留接口
                    break;
                case "所属视图":
                    //预留接口
                    break;
                default:
                    // 默认调用基类方法
                    cell = base.CreateSysCellBy(data, column);
                    break;
            }
            return cell;
        }

        /// <summary>
        /// 字典表格定义属性值改变时更新
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="newValue"></param>
        private void TableCellValueChanged(SysCell cell, object newValue)
        {
            // Only the definition column is handled, and other captions are ignored. The cell's
            // RowId is the element that owns the Definition child.
            if (cell.ColumnCaption == "定义")
            {
                // If no data item access service is available, the edit is dropped without writing
                // anything.
                if (!DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataService))
                    return;
                var schemaId = "Definition".ToSchemaId();
                // When several Definition children exist, only the first one returned is updated.
                var defintion = dataService.GetChildDataItemsByGeneralSchemaId(cell.RowId, schemaId).FirstOrDefault();
                if (defintion != null)
                {
                    // A null new value is written as null through ?.ToString().
                    defintion.TrySetDataPropertyValue("body", newValue?.ToString());
                    if (defintion.TryGetDataProperty("body", out var bodyProperty))
                    {
                        // The refresh notice passes an empty string as the previous value, not the
                        // old body text.
                        PropertyRefreshService.Instance().PropertyValueChanged(defintion, bodyProperty, newValue?.ToString(), "");
                    }
                    // Tree node names are refreshed so the Definition node's text follows the new
                    // body.
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { defintion });
                }
                else
                {
                    // With no Definition child yet, a new one is created under the row element and
                    // given the typed text. If creation returns null, nothing is stored.
                    var dataItem = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(cell.RowId);
                    if (dataItem != null)
                    {
                        dataItem.TrySetDataPropertyValue("body", newValue?.ToString());
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { dataItem });
                    }
                }
            }
        }

        /// <summary>
        /// 等同于按钮功能
        /// </summary>
        /// <param name="editor"></param>
        async void MultiElementButtonClick(TableMultiElementReadonlyEditor editor)
        {
            // Opens a multi-selection dialog over the project tree. The dialog is prefilled with
            // the editor's current SameAs targets and limited to SameAsSchemaIds. Afterwards the
            // handler shows the chosen items and syncs the SameAs relations. It is async void, so
            // whoever raises the button event does not wait for the dialog to close.
            MultiSelectionViewModel multiSelectionVM = new MultiSelectionViewModel();
            multiSelectionVM.FilterSchemaIds = SameAsSchemaIds;
            // ListDataIds holds the ids from before the dialog and is the old side of the relation
            // comparison in RefreshSameAsData.
            List<string> ListDataIds = new List<string>();
            if (editor != null)
            {

                if (editor.Value != null)
                {
                    var itemValue = editor.Value as List<DisplayModel>;
                    if (itemValue != null)
                    {
                        foreach (var item in itemValue)
                        {
                            ListDataIds.Add(item.DataId);
                        }
                    }
                }
                multiSelectionVM.SelectedDataIds = ListDataIds;
            }
            var inst = new ProjectTreeMultiSelectionView(multiSelectionVM);
            inst.Title = "选择数据";
            // Under a classic desktop lifetime the main window becomes the dialog owner; otherwise
            // null is passed as the owner.
            var root = Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
                    ? desktop.MainWindow
                    : null;
            // Execution resumes here once the dialog closes, with the list of chosen data ids as
            // the result.
            var result = await inst.ShowDialog<List<string>>(root);
            if (result != null)
            {
                List<DisplayModel> disPlays = new List<DisplayModel>();
                foreach (var item in result)
                {
                    // Ids that do not resolve in CurrentWork are left out of the display, but they
                    // are still passed on to RefreshSameAsData.
                    if (CurrentWork.TryGetDataItem(item, out var include))
                    {
                        disPlays.Add(new DisplayModel() { Icon = include.SchemaId, Text = include.Value, DataId = include.Id });
                    }
                }
                editor.InitDefaultValue(disPlays);
            }
            // This runs even when the result is null. In that case RefreshSameAsData gets no new
            // list and changes no relation.
            if(editor.MainData != null)
            {
                RefreshSameAsData(ListDataIds, result, editor.MainData.Id);
            }
        }
        /// <summary>
        /// 编辑器添加元素按钮功能
        /// AddItem:默认功能添加DisplayModel保存为一个DataItem
        /// AddItemCustom:实例化元素后初始化值
        /// </summary>
        /// <param name="editor"></param>
        void multiElement_AddItemCustom(TableMultiElementAddDeleteEditor editor)
        {
            // Creates a new Alias child under the editor's main item and copies its Value into
            // body. The alias is then shown in the editor and the tree at once, so it exists in
            // the model before the user types anything.
            var dataService = DataCreationService.GetService<INonRelationalDataCreation>("Alias".ToSchemaId());
            var aliasData = dataService.CreateNew(editor.MainData.Id);
            aliasData.TrySetDataPropertyValue("body", aliasData.Value);
            editor.AddEditorValue(aliasData);
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { aliasData });
        }
        /// <summary>
        /// 获取节点信息——定义属性body
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="bodyText"></param>
        bool GetChildDataItemDefinition(DataItem dataItem, out string bodyText)
        {
            // bodyText stays null when the service is missing, no Definition child exists, or the
            // child has no body property. The method returns true regardless, so callers can tell
            // whether text was found only from bodyText.
            bodyText = null;
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataService))
            {
                var schemaId = "Definition".ToSchemaId();
                var findData = dataService.GetChildDataItemsByGeneralSchemaId(dataItem.Id, schemaId).FirstOrDefault();
                if (findData != null && findData.TryGetDataProperty("body", out var bodyProperty))
                {
                    bodyText = bodyProperty.Value;
                }
            }
            return true;
        }
        /// <summary>
        ///  获取节点信息——别名
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="datas"></param>
        bool GetChildDataItemOfAlias(DataItem dataItem, out List<DataItem> datas)
        {
            // Starting with an empty list means a missing service gives false rather than a null
            // list. Otherwise the service's list replaces it, and the result tells whether any
            // alias children were found.
            datas = new List<DataItem>();
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataService))
            {
                var schemaId = "Alias".ToSchemaId();
                var finds = dataService.GetChildDataItemsByGeneralSchemaId(dataItem.Id, schemaId);
                datas = finds;
            }
            return datas.Count > 0;
        }
        /// <summary>
        /// 获取节点信息——通过等同关系获取
        /// </summary>
        /// <param name="sourceData"></param>
        /// <param name="TargetDatas"></param>
        bool GetSameAsRelationDataBySource(DataItem sourceData,out List<DataItem> TargetDatas)
        {
            // Walks the items whose source is the given element and keeps those whose schema
            // generalizes from SameAs. Each one's TargetId is then resolved, and relations whose
            // target no longer resolves are skipped. The result tells whether any target was
            // found.
            TargetDatas = new List<DataItem>();
            if (CurrentWork.TryGetDataItemBySource(sourceData.Id, out var findResult))
            {
                foreach (var item in findResult)
                {
                    if(item.SchemaId.IsGeneralizationFrom("SameAs".ToSchemaId()) )
                    {
                        if (CurrentWork.TryGetDataItem(item.TargetId, out var find))
                        {
                            TargetDatas.Add(find);
                        }
                    }
                }
            }
            return TargetDatas.Count > 0;
        }
        /// <summary>
        /// 获取数据——所属图表
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="mapSetModels"></param>
        bool GetBelongtoDiagram(DataItem dataItem,out List<MapSetModel> mapSetModels)
        {
            // Diagrams come from the map set access service; a missing service gives an empty list
            // and false.
            mapSetModels = new List<MapSetModel>();
            if (DataAccessService.GetProxy().GetService<IMapSetAccess>(out var setAccess))
            {
                mapSetModels = setAccess.GetBelongDiagram(dataItem.Id);
            }
            return mapSetModels.Count > 0;
        }
        #region 等同于等逻辑处理
        /// <summary>
        /// Turns the SameAs id lists from before and after the dialog into relation changes, with
        /// mianDataId as the source. The three branches cover an empty old list, an empty new list,
        /// and both lists filled. A null list makes every comparison on it false, so a null new
        /// list changes nothing, and two empty lists also change nothing.
        /// </summary>
        private void RefreshSameAsData(List<string> oldDataIds,List<string> newDataIds,string mianDataId)
        {
            //旧数据为空，新数据有数据，新增所有关系
            if(oldDataIds?.Count == 0 && newDataIds?.Count > 0)
            {
                foreach (var item in newDataIds)
                {
                    var dataService = DataCreationService.GetService<IRelationalDataCreation>("SameAs".ToSchemaId());
                    // Each new target gets its own SameAs relation, created in the project mode
                    // given by CurrentWork.ProjectMode.Key.
                    var aliasData = dataService.CreateNew(CurrentWork.ProjectMode.Key, mianDataId, item);       
                }
            }
            //旧数据有数据，新数据为空，根据主数据编号判定，相同则删除关系
            if (newDataIds?.Count == 0 && oldDataIds?.Count > 0)
            {
                foreach (var item in oldDataIds)
                {
                    // For each dropped target, the items pointing at it are scanned. Only SameAs
                    // relations whose source is the main element are deleted, so SameAs links from
                    // other elements to the same target stay.
                    if(CurrentWork.TryGetDataItemByTarget(item,out var mapSetinfo))
                    {
                        foreach (var data in mapSetinfo)
                        {
                            var idSameAs = data.SchemaId.IsGeneralizationFrom("SameAs".ToSchemaId());
                            if (idSameAs &&data.SourceId == mianDataId)
                            {
                                ProductTreeServiceProxyer.Instance().DeleteTreeNode(data);
                            }
                        }
                    }
                }
            }
            //旧数据有数据，新数据有数据：找出两个集合中不同的数据
            //旧数据中有，新数据中没有的数据：判断主数据编号，相同则删除关系
            //新数据中有，旧数据中没有的数据：不存在主数据的等同关系则新增关系
            if (oldDataIds?.Count > 0 && newDataIds?.Count > 0)
            {
                // Only the ids that changed are visited, so ids in both lists keep their
                // relations. Example: old [A,B] and new [B,C] give [A,C]. A still has a SameAs
                // from the main element, so that relation is deleted. C has none, so a relation to
                // it is created.
                var mayChangedDatas = GetDifferenDatas(oldDataIds, newDataIds);
                foreach (var item in mayChangedDatas)
                {
                    if (CurrentWork.TryGetDataItemByTarget(item, out var mapSetinfo))
                    {
                        bool removed = false;
                        foreach (var data in mapSetinfo)
                        {
                            var idSameAs = data.SchemaId.IsGeneralizationFrom("SameAs".ToSchemaId());
                            if(idSameAs&&data.SourceId == mianDataId)
                            {
                                ProductTreeServiceProxyer.Instance().DeleteTreeNode(data);
                                removed = true;
                            }
                        }
                        // No matching relation was deleted, so the id counts as newly selected and
                        // a relation is created for it.
                        if (!removed)
                        {
                            var relationService = DataCreationService.GetService<IRelationalDataCreation>("SameAs".ToSchemaId());
                            relationService.CreateNew(CurrentWork.ProjectMode.Key, mianDataId, item);
                        }
                        continue;
                    }
                    // This is reached when nothing targets the id at all, which also means it is
                    // newly selected.
                    var dataService = DataCreationService.GetService<IRelationalDataCreation>("SameAs".ToSchemaId());
                    var aliasData = dataService.CreateNew(CurrentWork.ProjectMode.Key, mianDataId, item);
                }
            }
        }
        /// <summary>
        /// Returns the symmetric difference of the two lists: ids only in the old list first, then
        /// ids only in the new list. Except yields distinct values, so an id repeated in one list
        /// appears once in its part.
        /// </summary>
        private List<string> GetDifferenDatas(List<string> oldDatas, List<string> newDatas)
        {
            var res = new List<string>();
            // 在 list1 中存在但在 list2 中不存在的元素
            var onlyInList1 = oldDatas.Except(newDatas).ToList();

            // 在 list2 中存在但在 list1 中不存在的元素
            var onlyInList2 = newDatas.Except(oldDatas).ToList();

            // 合并结果
            res.AddRange(onlyInList1);
            res.AddRange(onlyInList2);
            return res;
        }
        #endregion
    }
}
