/*
 * Backs a property panel that lists the attribute items of one model element in a grid with two
 * groups: 所属 for the element's own children and 继承 for items reached through generalization. It
 * also lets the user add, delete or redefine those items. Show stores the element in MainData;
 * ShowAttributes and AddPropertyData then turn each item into a GroupAttributeEntity with resolved
 * type, default value and owner captions. Create, delete and redefine each run inside a
 * WholeCommandService transaction, and create and redefine rebuild the grid afterwards. Row
 * selection in the grid or in BaseTable enables redefinition only for items owned by another
 * element, and every command reads MainData, so Show must run first.
 */
using Avalonia.Collections;
using Avalonia.Media;
using Avalonia.Threading;
using ReactiveUI;
using GARVELIO.MelveRel.Property.Models;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using GARVELIO.MelveRel.Property.ViewModels;
using Avalonia.Controls;
using System.Windows.Input;

using Serilog;
using GARVELIO.MelveRel.Interface;

using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using System;
using DynamicData;
using Avalonia.Controls.ApplicationLifetimes;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using MelveRel.DiagramMap.Core.Common;

using GARVELIO.MelveRel.Interface.DataCreation;
using System.Linq;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Command.WholeCommand;

using System.Text.RegularExpressions;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    /// <summary>
    /// UC属性
    /// </summary>
    public class UcAttributesViewModel : BasePropertyItemViewModel
    {
        /// <summary>
        /// Element whose attributes are shown; set by Show and read by every command and selection
        /// handler.
        /// </summary>
        DataItem MainData;
        PropertyGroup propertyGroup;
        SchemaPropertyItem schemaProperty;
        string redefineElement; //重定义元素

        /// <summary>
        /// 创建新行命令
        /// </summary>
        public ReactiveCommand<Button, Unit> CreateRowCommand { get; set; }

        /// <summary>
        /// 删除行命令
        /// </summary>
        public ReactiveCommand<Unit, Unit> DeleteRowCommand { get; set; }

        /// <summary>
        /// 重定义行命令
        /// </summary>
        public ReactiveCommand<Unit, Unit> RefineCommand { get; set; }

        /// <summary>
        /// Rows behind the grid; ShowAttributes replaces it with a new list on every reload rather
        /// than clearing it.
        /// </summary>
        private List<GroupAttributeEntity> groupAttributes = new List<GroupAttributeEntity>();
        private DataGridCollectionView _dataGridDataSource;
        /// <summary>
        /// A new view is assigned on every reload, so a change notification is always raised and
        /// the grid gets the fresh rows.
        /// </summary>
        public DataGridCollectionView DataGridDataSource
        {
            get => _dataGridDataSource;
            set => this.RaiseAndSetIfChanged(ref _dataGridDataSource, value);
        }



       


        private GroupAttributeEntity _selectedDataModel;
        /// <summary>
        /// The setter recomputes IsEnabledRefine after the change notification, even when the same
        /// value is set again.
        /// </summary>
        public GroupAttributeEntity SelectedDataModel
        {
            get => _selectedDataModel;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedDataModel, value);
                OnSelectedDataModel();
            }
        }

        private bool _isVisibleRefine;
        public bool IsVisibleRefine
        {
            get => _isVisibleRefine;
            set => this.RaiseAndSetIfChanged(ref _isVisibleRefine, value);
        }



        private bool _isEnabledRefine;
        /// <summary>
        /// True only when the selected row's item has an owner other than MainData, that is, an
        /// attribute taken from another element. It is reset by Show, by read-only mode and after a
        /// redefinition.
        /// </summary>
        public bool IsEnabledRefine
        {
            get => _isEnabledRefine;
            set => this.RaiseAndSetIfChanged(ref _isEnabledRefine, value);
        }

        /// <summary>
        /// Table view model whose row selection also drives IsEnabledRefine; AddNewItem adds new
        /// rows to it.
        /// </summary>
        public UcCommonTableViewModel BaseTable { get; set; }

        public UcAttributesViewModel()
        {
            // Create and delete are disabled while IsReadOnly is true; the refine command has no
            // such condition, and its availability is tracked in IsEnabledRefine instead.
            CreateRowCommand = ReactiveCommand.Create<Button>(CreateontextMenu, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
            DeleteRowCommand = ReactiveCommand.Create(DeleteData, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
            RefineCommand = ReactiveCommand.Create(RefineData);

            BaseTable = new UcCommonTableViewModel();
            // Removing before adding keeps at most one subscription of this handler; on the
            // freshly made table the removal does nothing.
            BaseTable.TableSelectedChanged -= TableRowSelectedChanged;
            BaseTable.TableSelectedChanged += TableRowSelectedChanged;

        }

        /// <summary>
        /// Identifies this property group as UcAttributes.
        /// </summary>
        public override string Key { get => "UcAttributes"; }

        /// <summary>
        /// Refine starts disabled because no row of the newly shown element is selected yet.
        /// </summary>
        public override void Show(DataItem dataItem, bool readOnly)
        {
            MainData = dataItem;
            IsEnabledRefine = false;
            ShowAttributes(dataItem,readOnly);
        }

        /// <summary>
        /// Rebuilds the rows from scratch: own children first, then inherited items, each tagged
        /// with its group. The rows are then wrapped in a new view grouped by the Group path. If
        /// the data item access service is unavailable, the grid is shown empty.
        /// </summary>
        void ShowAttributes(DataItem dataItem, bool readOnly)
        {

            groupAttributes = new List<GroupAttributeEntity>();
            IsReadOnly = readOnly;
            BaseTable.IsReadOnly = IsReadOnly;
            List<string> schemaIds = new List<string>() { "Property".ToSchemaId() };

            List<string> listShowPropertySchemaId = new List<string>();
            listShowPropertySchemaId.Add(GetSchemaProperty(schemaIds, "name")?.Id);
            listShowPropertySchemaId.Add(GetSchemaProperty(schemaIds, "type")?.Id);
            listShowPropertySchemaId.Add(GetSchemaProperty(schemaIds, "defaultValue")?.Id);
            listShowPropertySchemaId.Add(GetSchemaProperty(schemaIds, "owner")?.Id);



            List<DataItem> modelAttributes = new List<DataItem>();
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess service))
            {
                // Direct children of the element whose schema is Property or derives from it
                // become the 所属 rows.
                List<DataItem> lstData = service.GetChildDataItemsByGeneralSchemaId(dataItem.Id, "Property".ToSchemaId());

                modelAttributes.AddRange(lstData);
                AddPropertyData(lstData, "所属");


                // Items inherited through generalization become the 继承 rows; a null or empty
                // result adds nothing. The whole inherited list goes to AddPropertyData, while the
                // Property filter below applies only to modelAttributes.
                List<DataItem> lstGeneral = service.GetInheritedDataItemsByGeneralization(dataItem.Id);
                if (lstGeneral?.Count > 0)
                {
                    AddPropertyData(lstGeneral, "继承");

                    
                    modelAttributes.AddRange(lstGeneral.FindAll((DataItem o) => o.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(), false, true)));
                }

              
            }

            DataGridDataSource = new DataGridCollectionView(groupAttributes);
            // Grouping on the entity's Group string gives one group per distinct value; for
            // example, two own and three inherited attributes give a group of two rows and a group
            // of three.
            DataGridDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));

           
        }

        /// <summary>
        /// Adds one row per item to groupAttributes under the given group label. Nothing is added
        /// when the list is null or empty, or when the property access service is unavailable.
        /// Type, default and owner fields stay unset when the item they refer to cannot be found in
        /// the current work.
        /// </summary>
        void AddPropertyData(List<DataItem> lstData,string group)
        {
            
            if (lstData?.Count > 0 && DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess serviceProp))
            {
                foreach (var item in lstData)
                {
                    GroupAttributeEntity entity = new GroupAttributeEntity();
                    entity.DataId = item.Id;
                    entity.DataSchemaId = item.SchemaId;
                    entity.AttributeDataName = item.Value;
                    entity.Group = group;

                   

                    // The type property holds the id of the type element; when it resolves, the
                    // row gets that element's schema id and its name with path.
                    string typeData = serviceProp.GetRealValueOfProperty(item, "type");
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(typeData, out DataItem findDataItem))
                    {
                        entity.TypeDataSchemaId = findDataItem.SchemaId;
                        entity.TypeDataCaption = CommonMethod.GetNameAndPath(typeData);
                    }

                    // The default value property holds the id of a value item, which
                    // GetDefaultDataValue turns into display text; an empty id leaves DefaultValue
                    // unset.
                    string realDefaultVal = serviceProp.GetRealValueOfProperty(item, "defaultValue");
                    if (!string.IsNullOrEmpty(realDefaultVal))
                    {
                        entity.DefaultValue = GetDefaultDataValue(realDefaultVal);
                    }

                    // The owner is shown by name and path, which tells own and inherited
                    // attributes apart.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(item.OwnerId, out DataItem ownerDataItem))
                    {
                        entity.OwnerDataSchemaId = ownerDataItem.SchemaId;
                        entity.OwnerDataCaption = CommonMethod.GetNameAndPath(item.OwnerId);
                    }

                    groupAttributes.Add(entity);
                }

            }
        }

        /// <summary>
        /// Turns the id of a default value item into display text according to the item's kind:
        /// instance value, element value, or any other kind through GetValueOfDefaultValue. Returns
        /// an empty string when the id does not resolve, or when the referenced instance or element
        /// cannot be found.
        /// </summary>
        string GetDefaultDataValue(string defaultVal)
        {
            string showDefaultValue = string.Empty;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(defaultVal, out DataItem defaultDataItem))
            {
                //设置赋值
                if (((DataProperty)defaultDataItem).SchemaId.IsGeneralizationFrom("InstanceValue".ToSchemaId()))
                {
                    if (defaultDataItem.TryGetDataProperty("instance", out DataProperty instanceProp)
                        && SingleApp.Instance().CurrentWork.TryGetDataItem(instanceProp.Value, out DataItem instanceDataItem))
                    {
                        // Checks the type property of MainData. When it names an element derived
                        // from Enumeration, the instance's own Value is shown; otherwise its
                        // caption and path are shown.
                        bool isEnumerate = false;
                        if (MainData.TryGetDataProperty("type", out DataProperty typeProp)
                            && SingleApp.Instance().CurrentWork.TryGetDataItem(typeProp.Value, out DataItem typeDataItem)
                            && typeDataItem.SchemaId.IsGeneralizationFrom("Enumeration".ToSchemaId()))
                        {
                            isEnumerate = true;
                        }

                        if (isEnumerate)
                        {
                            showDefaultValue = instanceDataItem.Value;
                        }
                        else
                        {
                            showDefaultValue = CommonMethod.GetNodeCaptionAndPath(instanceDataItem.Id);
                        }
                    }
                }
                //元素赋值
                else if (((DataProperty)defaultDataItem).SchemaId.IsGeneralizationFrom("ElementValue".ToSchemaId()))
                {
                    // An element value shows the referenced element's caption and path.
                    if (defaultDataItem.TryGetDataProperty("element", out DataProperty elementProp)
                        && SingleApp.Instance().CurrentWork.TryGetDataItem(elementProp.Value, out DataItem findDataItem))
                    {
                        showDefaultValue = CommonMethod.GetNodeCaptionAndPath(findDataItem.Id);
                    }
                }
                //公式赋值
                else
                {

                    // Any other kind, such as a formula value per the comment above, gets its text
                    // from the item itself.
                    showDefaultValue = defaultDataItem.GetValueOfDefaultValue();
                }
            }

            return showDefaultValue;
        }


        /// <summary>
        /// 创建右键菜单
        /// </summary>
        private void CreateData()
        {
            ContextMenu cm = new ContextMenu();
            ///属性可创建的对象
            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out ICustomizationAccess serviceCust))
            {
                foreach (CustomizationItem item in serviceCust.GetCreateElementsByGeneralized(MainData.SchemaId, "Property".ToSchemaId()))
                {
                    string showSchemaId = item.Id;
                    if (showSchemaId.IsGeneralizationFrom("Property".ToSchemaId(),false,true))
                    {
                        cm.Items.Add(new MenuItem()
                        {
                            Header = item.Caption,
                            Icon = ImageProvider.Instance().GetImageBy(item.Id),
                            Command = ReactiveCommand.Create(() =>
                            {
                                AddNewItem(item.Id);
                            }),
                        });
                    }
                }
            }
        }

        /// <summary>
        /// 创建右键菜单
        /// </summary>
        public void CreateontextMenu(Button btn)
        {
            // Builds a fresh context menu on every click and opens it at the button. The menu
            // lists each schema the customization service allows under MainData's schema that is
            // Property or derives from it. Choosing an entry calls AddNewItem with that schema id;
            // if the service is unavailable, the menu opens empty.
            ContextMenu cm = new ContextMenu();
            ///属性可创建的对象
            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out ICustomizationAccess serviceCust))
            {
                

                foreach (CustomizationItem item in serviceCust.GetCreateElementsByGeneralized(MainData.SchemaId, "Property".ToSchemaId()))
                {
                    string showSchemaId = item.Id;

                    if (showSchemaId.IsGeneralizationFrom("Property".ToSchemaId(), false, true))
                    {
                        cm.Items.Add(new MenuItem()
                        {
                            Header = item.Caption,
                            Icon = ImageProvider.Instance().GetImageBy(item.Id),
                            Command = ReactiveCommand.Create(() =>
                            {
                                // item is the foreach variable, so each entry's lambda captures
                                // its own schema id rather than the last one.
                                AddNewItem(item.Id);
                            }),
                        });
                    }
                }
            }

            cm.PlacementTarget = btn;
            cm.Open(btn);
        }

        /// <summary>
        /// 删除一行数据
        /// </summary>
        private void DeleteData()
        {
            // Works on the selected own attribute; with nothing or an inherited row selected
            // nothing happens.
            GroupAttributeEntity deleteEntity = SelectedDataModel;
            if (deleteEntity != null && deleteEntity.Group == "所属")
            {
                // The row leaves the view before the model is touched; if the id no longer
                // resolves, only the row disappears.
                DataGridDataSource.Remove(deleteEntity);
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(deleteEntity.DataId, out DataItem deleteDataItem))
                {
                    // Begin and End wrap the tree-node deletion in one transaction command set
                    // labelled with the attribute's name.
                    WholeCommandService.Instance().BeginTransactionCommandSet($"删除模型：{((DataProperty)deleteDataItem).Value}");
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(deleteDataItem);
                    WholeCommandService.Instance().EndTransactionCommandSet();
                }
              
            }
        }

        /// <summary>
        /// 重定义属性
        /// </summary>
        private void RefineData()
        {
            // Redefines the selected attribute on MainData. A new item of the same schema is
            // created under MainData, linked back through redefinedProperty, and given the
            // original's name, type and a copy of its default value. The diagram, tree and grid
            // are then refreshed. Everything runs in one transaction, which is closed even when
            // the id lookup or the creation yields nothing.
            GroupAttributeEntity refineEntity = SelectedDataModel;
            if (refineEntity != null)
            {

                WholeCommandService.Instance().BeginTransactionCommandSet("重定义数据");

                if (SingleApp.Instance().CurrentWork.TryGetDataItem(refineEntity.DataId, out DataItem refineDataItem))
                {
                    // The creation service is chosen by the original's schema, so the new item is
                    // of the same kind as the attribute it redefines.
                    if (DataCreationService.GetService<INonRelationalDataCreation>(((DataProperty)refineDataItem).SchemaId).CreateNew(MainData.Id, string.Empty) is DataItem addDataItem)
                    {
                        addDataItem.TrySetDataPropertyValue("redefinedProperty", refineDataItem.Id);
                        ((DataProperty)addDataItem).Value = ((DataProperty)refineDataItem).Value;
                        
                        
                        
                        if (refineDataItem.TryGetDataProperty("type", out DataProperty typeProp))
                        {
                            addDataItem.TrySetDataPropertyValue("type", typeProp.Value);
                        }

                        // The default value item is not shared. A new value item of the same
                        // schema is created under the new attribute, and only its value property
                        // is copied. This is skipped unless the original default resolves and has
                        // a value property.
                        if (refineDataItem.TryGetDataProperty("defaultValue", out DataProperty defaultValueProp)
                            && SingleApp.Instance().CurrentWork.TryGetDataItem(defaultValueProp.Value, out DataItem defaultValueItem)
                            && defaultValueItem.TryGetDataProperty("value", out DataProperty defaultValueSetValueProp))
                        {
                            if (DataCreationService.GetService<INonRelationalDataCreation>(defaultValueItem.SchemaId).CreateNew(addDataItem.Id, string.Empty) is DataItem addDefaultValueDataItem)
                            {
                                addDefaultValueDataItem.TrySetDataPropertyValue("value", defaultValueSetValueProp.Value);
                                addDataItem.TrySetDataPropertyValue("defaultValue", addDefaultValueDataItem.Id);

                               
                            }
                        }

                        ///刷新图元
                        MainData.RefreshCompartmentElement(addDataItem.SchemaId.ToMapRefreshSecondType(),OperType.Modify, addDataItem);

                        

                        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess serviceProp))
                        {
                            // Only the first element associated with MainData through createRef is
                            // modified; with none, this step does nothing.
                            List<DataItem> lstCreateRef = serviceProp.GetAssociatedDataItemByTarget(MainData.Id, "createRef");
                            if (lstCreateRef.Count > 0)
                            {
                                lstCreateRef[0].ModifyElementItem();
                            }
                        }

                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(addDataItem);

                        // Reloads the grid in editable mode, which also sets IsReadOnly and
                        // BaseTable.IsReadOnly to false.
                        ShowAttributes(MainData,false);


                    }
                }

                WholeCommandService.Instance().EndTransactionCommandSet();

                // Refine is disabled after any attempt with a selected row, whether or not a new
                // item was created.
                IsEnabledRefine = false;
            }
        }

        /// <summary>
        /// 添加新模型
        /// </summary>
        /// <param name="schemaId"></param>
        private void AddNewItem(string schemaId)
        {
            // Creates an item of the chosen schema under MainData inside one transaction. On
            // success, the row goes to BaseTable, the grid is reloaded with the current read-only
            // state, and NewDataItem records the item. A null result leaves the panel unchanged
            // and only opens and closes the transaction.
            WholeCommandService.Instance().BeginTransactionCommandSet("创建数据");


            DataItem newDataItem = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(MainData.Id, string.Empty);
            if (newDataItem!=null)
            {
                // The new item goes into BaseTable, not into groupAttributes, so the grouped grid
                // is filled again, as the 重定义 path does, to show its row at once.
                this.BaseTable.AddRow(newDataItem);
                ShowAttributes(MainData, IsReadOnly);

                NewDataItem = newDataItem;
            }
            WholeCommandService.Instance().EndTransactionCommandSet();
        }

        /// <summary>
        /// Handles BaseTable row selection with the same rule as OnSelectedDataModel. For example,
        /// a row whose item has owner id X while MainData has id Y enables refine, while a row
        /// owned by Y disables it. A null row, or an id that no longer resolves, leaves
        /// IsEnabledRefine as it was.
        /// </summary>
        private void TableRowSelectedChanged(SysRow sysRow)
        {
            
            if (sysRow != null)
            {
                if (IsReadOnly)
                {
                    IsEnabledRefine = false;

                }
                else if (SingleApp.Instance().CurrentWork.TryGetDataItem(sysRow.DataId, out DataItem findData))
                {
                    IsEnabledRefine = ((DataProperty)findData).OwnerId != MainData.Id;
                }
            }
        }

        /// <summary>
        /// Unlike the table handler, clearing the selection here disables refine; an unresolved id
        /// still leaves the flag unchanged.
        /// </summary>
        private void OnSelectedDataModel()
        {
           
            if (IsReadOnly)
            {
                IsEnabledRefine = false;

            }
            else if (SelectedDataModel == null)
            {
                IsEnabledRefine = false;
            }
            else if (SingleApp.Instance().CurrentWork.TryGetDataItem(SelectedDataModel.DataId, out DataItem findData))
            {
                IsEnabledRefine = ((DataProperty)findData).OwnerId != MainData.Id;

            }


           
        }
    }

    /// <summary>
    /// 属性数据模型
    /// </summary>
    public class GroupAttributeEntity : ViewModelBase
    {
        /// <summary>
        /// 参数数据模型
        /// </summary>
        public string DataId { set; get; }

        private string _DataSchemaId;
        /// <summary>
        /// 参数图元模型
        /// </summary>
        public string DataSchemaId
        {
            get { return _DataSchemaId; }
            set
            {
                this.RaiseAndSetIfChanged(ref _DataSchemaId, value);
            }
        }

        private string _AttributeDataName;
        /// <summary>
        /// 属性数据名称
        /// </summary>
        public string AttributeDataName
        {
            get { return _AttributeDataName; }
            set
            {
                this.RaiseAndSetIfChanged(ref _AttributeDataName, value);
            }
        }

        private string _TypeDataSchemaId;
        /// <summary>
        /// 属性类型图元模型
        /// </summary>
        public string TypeDataSchemaId
        {
            get { return _TypeDataSchemaId; }
            set
            {
                this.RaiseAndSetIfChanged(ref _TypeDataSchemaId, value);
            }
        }

        

        private string _TypeDataCaption;
        /// <summary>
        /// 类型数据名称
        /// </summary>
        public string TypeDataCaption
        {
            get { return _TypeDataCaption; }
            set
            {
                this.RaiseAndSetIfChanged(ref _TypeDataCaption, value);
            }
        }


        /// <summary>
        /// Holds display text produced by GetDefaultDataValue, not the id of the value item.
        /// </summary>
        private string _DefaultValue;
        /// <summary>
        /// 默认属性值
        /// </summary>
        public string DefaultValue
        {
            get { return _DefaultValue; }
            set
            {
                this.RaiseAndSetIfChanged(ref _DefaultValue, value);
            }
        }


        private string _OwnerDataSchemaId;
        /// <summary>
        /// 所有者模型图元模型
        /// </summary>
        public string OwnerDataSchemaId
        {
            get { return _OwnerDataSchemaId; }
            set
            {
                this.RaiseAndSetIfChanged(ref _OwnerDataSchemaId, value);
            }
        }

        private string _OwnerDataCaption;
        /// <summary>
        /// 所有者数据名称
        /// </summary>
        public string OwnerDataCaption
        {
            get { return _OwnerDataCaption; }
            set
            {
                this.RaiseAndSetIfChanged(ref _OwnerDataCaption, value);
            }
        }

        /// <summary>
        /// Group label, 所属 or 继承 as set by AddPropertyData; the grid groups on it, and DeleteData
        /// only acts on 所属. Like DataId, it raises no change notification when set.
        /// </summary>
        public string Group { set; get; }
    }

    /// <summary>
    /// Uc公共table
    /// </summary>
    public class UcCommonTableViewModel : BaseTableViewModel
    {
        /// <summary>
        /// 只读属性
        /// </summary>
        private bool isReadonly;

        /// <summary>
        /// 是否只读
        /// </summary>
        public bool IsReadOnly
        {
            get { return isReadonly; }
            set
            {
                this.RaiseAndSetIfChanged(ref isReadonly, value);
            }
        }
        /// <summary>
        /// 行选中事件
        /// </summary>
        public Action<SysRow> TableSelectedChanged;

        /// <summary>
        /// Runs the base selection behaviour first and then notifies the subscriber; with no
        /// subscriber, only the base runs.
        /// </summary>
        public override void TableRowSelected(SysRow sysRow)
        {
            base.TableRowSelected(sysRow);
            TableSelectedChanged?.Invoke(sysRow);
        }


    }
}
