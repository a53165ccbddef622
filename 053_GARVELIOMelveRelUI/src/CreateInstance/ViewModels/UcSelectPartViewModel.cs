/*
 * Drives a part-selection tree for instance creation. InitPartsData walks a class data item, its
 * inherited and owned properties and, recursively, the Class or DataType each property is typed
 * with. This produces a flat node list, which is then linked into a checkable tree. Multiplicity
 * properties get numbered child nodes whose DataId embeds the property id. Selecting a node fills
 * a list of property schemas used to check nodes by type, plus a grid of editor rows. Edits are
 * stored in configuration items, with per-node entries telling apart nodes that share an item, and
 * names propagate down as dotted paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Collections;
using ReactiveUI;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property;
using GARVELIO.MelveRel.UI.CustomDiagram.Models;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.CreateInstance.ViewModels
{
    public class UcSelectPartViewModel : ViewModelBase
    {
        #region 实例字段
        /// <summary>
        /// Invoked by SetCheckedNodeByPropertyType after a property-type selection, with the
        /// DataIds of all checked nodes; multiplicity children report their composite "guid_id"
        /// DataId rather than a plain data id.
        /// </summary>
        public Action<List<string>> SelectTreeNodeChanged; //选择节点改变事件

        /// <summary>
        /// Node last selected in the property tree; row values, editor choice and type-based
        /// checking all work relative to it. Only replaced on a non-null selection, so a null
        /// selection leaves the previous node in force.
        /// </summary>
        MTreeNodeEntity CurrentFocusedNodeEntity; //当前选中的节点实体 

        #endregion

        #region 实例化
        public UcSelectPartViewModel()
        {
            // Start with empty collections so the view can bind before InitPartsData fills them.
            _ConfigInstanceItems = new List<CreateInstanceConfigItem>();

            PropertyDataSource = new ObservableCollection<MTreeNodeEntity>();
            PropertyTypeDataSource = new ObservableCollection<MTreeNodeEntity>();

        }
        #endregion


        ///<summary>
        ///当前选中节点对应的实例配置项
        ///</summary>
        CreateInstanceConfigItem CurrentInstanceConfigItem;


        List<string> _SelectedPropertyIds;
        ///<summary>
        ///部件实体属性（已选中）
        ///</summary>
        public List<string> SelectedPropertyIds
        {
            get
            {
                // Each read rebuilds both checked lists from ModelDataSource, so the result is a
                // fresh list reflecting current check states; reading this also replaces the
                // backing list of SelectNodeEntitys.
                _SelectedPropertyIds = new List<string>();
                _SelectNodeEntitys = new List<MTreeNodeEntity>();
                GetCheckedDatas();
                return _SelectedPropertyIds;
            }
        }


        List<MTreeNodeEntity> _SelectNodeEntitys;
        ///<summary>
        ///部件树实体属性（已选中）
        ///</summary>
        public List<MTreeNodeEntity> SelectNodeEntitys
        {
            get
            {
                // Same rebuild as SelectedPropertyIds, but returns the checked node objects
                // themselves in flat-list order, multiplicity parents and their numbered children
                // alike.
                _SelectedPropertyIds = new List<string>();
                _SelectNodeEntitys = new List<MTreeNodeEntity>();
                GetCheckedDatas();
                return _SelectNodeEntitys;
            }
        }


        List<CreateInstanceConfigItem> _ConfigInstanceItems;
        ///<summary>
        ///当前节点本次变化的属性都添加到此变量
        ///</summary>
        public List<CreateInstanceConfigItem> ConfigInstanceItems
        {
            get
            {
                // The constructor already creates the list; this guard only matters if the field
                // has been set to null.
                if (_ConfigInstanceItems == null)
                {
                    _ConfigInstanceItems = new List<CreateInstanceConfigItem>();
                }
                return _ConfigInstanceItems;
            }
        }


        ///<summary>
        ///部件树源数据
        ///</summary>
        public List<MTreeNodeEntity> TreeNodeEntitys
        {
            get
            {
                // Returns the live flat node list, not the linked root list; nodes carry Pid links
                // and, after InitPartsData, filled SubNodes as well.
                return ModelDataSource;
            }
        }


        ObservableCollection<MTreeNodeEntity> _PropertyDataSource;
        ///<summary>
        ///实例属性树源
        ///</summary>
        public ObservableCollection<MTreeNodeEntity> PropertyDataSource
        {
            get => _PropertyDataSource;
            set => this.RaiseAndSetIfChanged(ref _PropertyDataSource, value);
        }

        MTreeNodeEntity _selectedPropertyEntity;
        ///<summary>
        ///属性树选中数据源
        ///</summary>
        public MTreeNodeEntity SelectedPropertyEntity
        {
            get => _selectedPropertyEntity;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedPropertyEntity, value);
                // The handler runs on every assignment, even when the value is unchanged and no
                // notification was raised, so reassigning the same node refreshes the type list
                // and grid; a null value is ignored by the handler.
                SeletedPropertyEntityOn(value);
            }
        }

        ObservableCollection<MTreeNodeEntity> _PropertyTypeDataSource;
        ///<summary>
        ///实例属性类型树源
        ///</summary>
        public ObservableCollection<MTreeNodeEntity> PropertyTypeDataSource
        {
            get => _PropertyTypeDataSource;
            set => this.RaiseAndSetIfChanged(ref _PropertyTypeDataSource, value);
        }

        MTreeNodeEntity _SelectedPropertyTypeEntity;
        ///<summary>
        ///属性类型树选中数据源
        ///</summary>
        public MTreeNodeEntity SelectedPropertyTypeEntity
        {
            get => _SelectedPropertyTypeEntity;
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedPropertyTypeEntity, value);
                // Every assignment re-applies the type-based checking, which only ever checks
                // nodes and never unchecks them.
                SelectedPropertyTypeOn(value);
            }
        }

        PropertyDataEntity _SelectedPropertyDataEntity;
        ///<summary>
        ///属性数据表选中数据源
        ///</summary>
        public PropertyDataEntity SelectedPropertyDataEntity
        {
            get
            {
                return _SelectedPropertyDataEntity;
            }
            set
            {
                // Stored without a change notification, unlike the other bound properties.
                _SelectedPropertyDataEntity = value;


            }
        }

        DataGridCollectionView _DataGridPropertyDataSource;
        ///<summary>
        ///属性数据表数据源
        ///</summary>
        public DataGridCollectionView DataGridPropertyDataSource
        {
            get => _DataGridPropertyDataSource;
            set => this.RaiseAndSetIfChanged(ref _DataGridPropertyDataSource, value);
        }

        /// <summary>
        /// Points at the entry of AllDataItemCustomPropertyDic for the data item being shown;
        /// GetCurrentDataItemPropertyDic swaps it, and grid rows are built from its contents.
        /// </summary>
        Dictionary<string, CustomProperty> CurrentDataCustomPropertyDic = new Dictionary<string, CustomProperty>(); //当前数据属性值字典
        /// <summary>
        /// One set of editor rows per data item, built on first selection from
        /// CustomClassConst.CreateInstanceWizardDic; PropertyValue and ControlType of the cached
        /// rows are changed in place on every display.
        /// </summary>
        Dictionary<DataItem, Dictionary<string, CustomProperty>> AllDataItemCustomPropertyDic = new Dictionary<DataItem, Dictionary<string, CustomProperty>>(); //所有数据属性值字典

        /// <summary>
        /// Flat list of every node CreateNodesByClass created; nodes are linked by Pid, and parent,
        /// child and config lookups search it linearly by Id.
        /// </summary>
        List<MTreeNodeEntity> ModelDataSource = new List<MTreeNodeEntity>(); //模型源数据
        /// <summary>
        /// Root list of the tree linked in InitPartsData; it holds the same node objects as
        /// ModelDataSource, so check states seen through either are identical.
        /// </summary>
        List<MTreeNodeEntity> BuildedTreeDataSource = new List<MTreeNodeEntity>(); //建立的树源数据
        /// <summary>
        /// Ids of types on the current expansion path. CreateNodesByClass adds on entry and removes
        /// on exit, so a type reaching itself, directly or through other types, is not expanded
        /// inside itself, while the same type can still be expanded on separate branches.
        /// </summary>
        HashSet<string> ExpandingTypeIds = new HashSet<string>(); //正在展开的类型

        #region 数据处理
        /// <summary>
        /// 根据实体模型或者实体数据实例化各个部件列表
        /// </summary>
        /// <param name="ClassDataItem"></param>
        public void InitPartsData(DataItem ClassDataItem)
        {
            // Per-data-item editor rows and the expansion guard are reset before a new build.
            AllDataItemCustomPropertyDic?.Clear();
            ExpandingTypeIds.Clear();

            try
            {
                // An empty parent id makes CreateNodesByClass create the root node for the class
                // itself.
                CreateNodesByClass(ClassDataItem, "");
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; nodes added before the failure stay, and
                // the steps below continue with that partial list.
                Console.WriteLine($"InitPartsData方法异常:{ex.Message}");
            }

            // Runs before the tree is linked: constraint property nodes become unchecked, other
            // resolvable nodes checked.
            SetCheckTreeListNodes();
            // The root is the first node CreateNodesByClass adds; First throws
            // InvalidOperationException if the list is empty.
            var Entity = ModelDataSource.First();
            Entity.IsExpanded = true;

            // Links the flat nodes into SubNodes; naming below must come after this because
            // SetPartDefaultInstanceNameByNode walks SubNodes.
            List<MTreeNodeEntity> treeNodes = BuildTreeNodeEntitys(ModelDataSource);
            BuildedTreeDataSource = treeNodes;
            PropertyDataSource = new ObservableCollection<MTreeNodeEntity>(treeNodes);
            // The class data's Value seeds the root name, from which Class-typed descendants get
            // dotted names, e.g. root "Car" and property "wheel" give "Car.wheel".
            SetPartDefaultInstanceNameByNode(ModelDataSource.First(), ClassDataItem.Value);
            // Selecting the root through the setter fills the type list and property grid for it.
            SelectedPropertyEntity = Entity;
        }

        /// <summary>
        /// 根据实体模型或者实体数据创建树结构数据
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="parentId"></param>
        void CreateNodesByClass(DataItem dataItem, string parentId)
        {
            // Add returns false when the type is already on the expansion path, which stops
            // recursion for types such as a class holding a property of its own class.
            if (!ExpandingTypeIds.Add(dataItem.Id))
            {
                return;
            }

            // Only the top-level call creates a node for the type itself; recursive calls hang the
            // type's properties directly under the property or numbered node that referenced it.
            if (string.IsNullOrEmpty(parentId))
            {
                var entity = CreateMTreeNodeEntity(dataItem, parentId, out var _);
                ModelDataSourceAddData(entity);

                parentId = entity.Id;
            }

            IDataItemAccess dataItemAccess;

            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out dataItemAccess))
            {
                // First pass: properties inherited through generalization, shown with a "^" name
                // prefix.
                var childNodes = dataItemAccess.GetInheritedDataItemsByGeneralization(dataItem.Id);
                if (childNodes?.Count > 0)
                {
                    foreach (DataItem child in childNodes)
                    {
                        if (child.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(), false))
                        {
                            var entity = CreateMTreeNodeEntity(child, parentId, out var MultEntitys, true);
                            ModelDataSourceAddData(entity);

                            // Expansion targets are the numbered children of a multiplicity
                            // property, otherwise the property node itself; in that case the next
                            // add is skipped because the id is already present.
                            List<MTreeNodeEntity> lists = GetNodeEntitys(entity, MultEntitys);
                            foreach (var item in lists)
                            {
                                ModelDataSourceAddData(item);

                                // When the property's type resolves to a Class or DataType, the
                                // node keeps the type id in Tag, later copied into ClassId of
                                // config items, and the type is expanded beneath it. A property
                                // with multiplicity "3" gets its type expanded three times, once
                                // under each numbered child.
                                if (child.TryGetDataProperty("type", out var attachType) && SingleApp.Instance().CurrentWork.TryGetDataItem(attachType.Value, out var typeDataItem))
                                {
                                    if (typeDataItem.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(), false)
                                         || typeDataItem.SchemaId.IsGeneralizationFrom("DataType".ToSchemaId(), false)
                                        )
                                    {
                                        item.Tag = typeDataItem.Id;
                                        CreateNodesByClass(typeDataItem, item.Id);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Second pass: properties owned by the data item, added without a prefix and expanded
            // by the same rules as the inherited ones.
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childDateItems))
            {
                foreach (DataItem child in childDateItems)
                {
                    if (child.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(), false))
                    {
                        var entity = CreateMTreeNodeEntity(child, parentId, out var MultEntitys);
                        ModelDataSourceAddData(entity);

                        var lists = GetNodeEntitys(entity, MultEntitys);
                        foreach (var item in lists)
                        {
                            ModelDataSourceAddData(item);

                            if (child.TryGetDataProperty("type", out var attachType) && SingleApp.Instance().CurrentWork.TryGetDataItem(attachType.Value, out var typeDataItem))
                            {
                                if (typeDataItem.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(), false)
                                     || typeDataItem.SchemaId.IsGeneralizationFrom("DataType".ToSchemaId(), false)
                                    )
                                {
                                    item.Tag = typeDataItem.Id;
                                    CreateNodesByClass(typeDataItem, item.Id);
                                }
                            }
                        }
                    }
                }
            }

            // Taking the id off the path lets sibling branches expand this type again.
            ExpandingTypeIds.Remove(dataItem.Id);
        }

        List<MTreeNodeEntity> GetNodeEntitys(MTreeNodeEntity mainNodeEntity, List<MTreeNodeEntity> childNodeEntitys)
        {

            // Returns the multiplicity children when there are any, otherwise a one-element list
            // holding the main node, so callers handle both cases with one loop.
            List<MTreeNodeEntity> entities = new List<MTreeNodeEntity>();
            if (childNodeEntitys?.Count > 0)
            {
                entities.AddRange(childNodeEntitys);
            }
            else
            {
                entities.Add(mainNodeEntity);
            }

            return entities;

        }

        ///<summary>
        ///添加数据到数据源
        ///</summary>
        void ModelDataSourceAddData(MTreeNodeEntity entity)
        {
            // Deduplicates by Id; since ids are fresh Guids this only filters re-adds of the same
            // node object, as in the single-value case of CreateNodesByClass.
            if (!ModelDataSource.Exists(o => o.Id == entity.Id))
            {
                ModelDataSource.Add(entity);
            }
        }

        ///<summary>
        ///属性树节点选择事件,属性类型
        ///</summary>
        void SeletedPropertyEntityOn(MTreeNodeEntity nodeEntity)
        {
            if (nodeEntity != null)
            {
                CurrentFocusedNodeEntity = nodeEntity;
                // Numbered children resolve to their property's data id. If the data cannot be
                // resolved the views stay as they were, although the focused node has already
                // moved.
                string currentDataId = GetDataIdByTreeNodeEntity(nodeEntity);
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(currentDataId, out DataItem nodeData))
                {
                    SetDisplayPropertyTypeDatas(nodeEntity);

                    // Config items are looked up per data item and parent node; the first
                    // selection of a node creates one. ClassId receives the type id stored in Tag,
                    // or null for nodes without a Class or DataType type.
                    CreateInstanceConfigItem configItem = GetConfigItemByNodeEntity(nodeEntity);
                    if (configItem == null)
                    {
                        configItem = new CreateInstanceConfigItem
                        {
                            ModelData = nodeData,
                            ClassId = nodeEntity.Tag,
                            Tag = nodeEntity.DataId
                        };

                        // Numbered children share one item found by data id alone, so only other
                        // nodes are scoped by their parent node's Id.
                        if (!IsMultiplicityNode(nodeEntity))
                        {
                            //非多重性子节点,设置其父节点Id,对应设置自定义属性中的PId
                            string parentNodeEntityId = GetParentNodeDataId(nodeEntity);
                            configItem.PEntityId = parentNodeEntityId;
                        }

                        _ConfigInstanceItems.Add(configItem);
                        //添加：如果Property类型属性是为boolean类型的，初始给value赋值false，否则在modelsource中dataItem的属性值为空
                        if (nodeData.TryGetDataProperty("type", out var attribute))
                        {
                            if (SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, attribute.Value) == MetaDataType.BOOLEAN)
                                configItem.PropertyValueDic["Value"] = "false";
                        }
                    }

                    // Remembers the item of the node last selected.
                    CurrentInstanceConfigItem = configItem;

                    // Rows are created once per data item. Each CustomProperty is a new object
                    // copying only alias and control type, so later value and editor changes leave
                    // the shared wizard template untouched.
                    if (!AllDataItemCustomPropertyDic.ContainsKey(nodeData))
                    {
                        var dic = new Dictionary<string, CustomProperty>();
                        foreach (var item in CustomClassConst.CreateInstanceWizardDic)
                        {
                            CustomProperty cusProperty = new CustomProperty
                            {
                                PropertyNameAs = item.Value.PropertyNameAs,
                                ControlType = item.Value.ControlType
                            };
                            dic.Add(item.Key, cusProperty);
                        }
                        AllDataItemCustomPropertyDic[nodeData] = dic;
                    }

                    ShowDataPropertyData(nodeData);
                }
            }
        }

        ///<summary>
        ///显示对应实体属性数据
        ///</summary>
        void ShowDataPropertyData(DataItem nodeData)
        {
            var datas = GetDataItemSchemaProperty(nodeData);
            // The grid view is rebuilt from scratch, so every refresh reflects the latest stored
            // values.
            DataGridPropertyDataSource = new DataGridCollectionView(datas);
        }

        List<PropertyDataEntity> GetDataItemSchemaProperty(DataItem NodeData)
        {
            List<PropertyDataEntity> tempList = new List<PropertyDataEntity>();
            // Switches CurrentDataCustomPropertyDic only when this data item has rows; otherwise
            // the previously shown rows are reused.
            GetCurrentDataItemPropertyDic(NodeData);
            foreach (var item in CurrentDataCustomPropertyDic)
            {
                // The value is recomputed each time from the focused node's config item; the
                // editor is chosen next so the row built below picks up the adjusted ControlType.
                item.Value.PropertyValue = GetPropertyValueByIdataItemKey(NodeData, item.Key);
                SetPropertyEditorByDataItem(NodeData, item.Key, item.Value);

                var NewItem = new PropertyDataEntity
                {
                    PropertyId = item.Key,
                    PropertyName = item.Value.PropertyNameAs,
                    EditControlType = item.Value.ControlType
                };
                var data = item.Value.PropertyValue;
                // A value that is the id of an existing data item, such as the Type row's type id,
                // is shown as that item's caption and path with its schema id as icon; other
                // values appear as stored.
                if (!string.IsNullOrEmpty(data?.ToString()))
                {
                    NewItem.PropertyValue = data.ToString();
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.ToString(), out var typeDateItem))
                    {
                        NewItem.PropertyValue = CommonMethod.GetNodeCaptionAndPath(typeDateItem.Id);
                        NewItem.Icon = typeDateItem.SchemaId;
                    }
                }
                tempList.Add(NewItem);
            }

            return tempList;
        }

        void SetPropertyEditorByDataItem(DataItem nodeData, string rowKey, CustomProperty cusProperty)
        {
            //Property直接修改其值。Class修改为只读属性。
            if (nodeData != null && rowKey == "Value")
            {
                // Only the "Value" row reaches this point. For property data, the editor follows
                // the focused node and the property's kind; both calling paths set the focused
                // node before building the grid.
                if (nodeData.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(), false))
                {
                    //多重性属性的父节点修改值时是只读属性
                    if (IsMultiplicityMainNode(CurrentFocusedNodeEntity))
                    {
                        // The parent of numbered children holds no value of its own here; values
                        // can only be edited on each child.
                        cusProperty.ControlType = "ReadOnlyTextEdit";
                        return;
                    }

                    // Kind 1 is a property not typed by a Class, kind 2 one typed by a Class.
                    var type = GetPropertyKind(nodeData, out DataItem typeClass);
                    //基础属性
                    if (type == 1)
                    {
                        if (nodeData.TryGetDataProperty("type", out var attribute))
                        {
                            // Editor by metadata type. A property without a "type" keeps its
                            // template control type. BOOLEAN and ENUMERATION use a combo box,
                            // whose selected index ConvertPropertyValue later turns into a stored
                            // value.
                            switch (SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, attribute.Value))
                            {
                                case MetaDataType.BOOLEAN:
                                case MetaDataType.ENUMERATION:
                                    cusProperty.ControlType = "ComboBoxEdit";
                                    break;
                                case MetaDataType.INTERGER:
                                    cusProperty.ControlType = "IntegerEdit";
                                    break;
                                case MetaDataType.REAL:
                                    cusProperty.ControlType = "RealEdit";
                                    break;
                                default:
                                    cusProperty.ControlType = "TextDisplay";
                                    break;
                            }
                        }
                    }
                    //类属性
                    else if (type == 2)
                    {
                        // A Class-typed property's value is chosen from a tree of items.
                        cusProperty.ControlType = "TreestyleSingleSelectEdit";
                    }
                }
                else if (nodeData.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(), false))
                {
                    // Class nodes show their value read-only.
                    cusProperty.ControlType = "ReadOnlyTextEdit";
                }
            }
        }

        bool IsMultiplicityMainNode(MTreeNodeEntity nodeEntity)
        {
            // True for a property node whose multiplicity produced numbered children; those
            // children carry IsChildNode instead and return false here.
            bool IsMult = false;
            if (nodeEntity != null && nodeEntity.Tag2 != null)
            {
                if (nodeEntity.Tag2 is FlagEntity flag)
                {
                    IsMult = flag.IsMult;
                }
            }

            return IsMult;
        }

        void GetCurrentDataItemPropertyDic(DataItem NodeData)
        {
            // Does nothing when the data item has no rows yet, leaving the current dictionary in
            // place.
            if (AllDataItemCustomPropertyDic.ContainsKey(NodeData))
            {
                CurrentDataCustomPropertyDic = AllDataItemCustomPropertyDic[NodeData];
            }
        }

        string GetPropertyValueByIdataItemKey(DataItem data, string keyName)
        {
            // Resolves the text of one grid row. Returns empty for data that is neither a Class
            // nor a Property, and for keys without a branch below.
            string result = string.Empty;

            if (data.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(), false))
            {
                // A class's Type row shows the class itself, rendered later as its caption and
                // path.
                if (keyName == "Type")
                {
                    result = data.Id;
                }
                else if (keyName == "Name")
                {
                    // Class Name finds the config item by data id only, then reads the focused
                    // node's per-node Name entry; the dictionary value read first is replaced by
                    // that entry.
                    var configItem = _ConfigInstanceItems.Find(o => o.ModelData.Id == data.Id);
                    if (configItem != null)
                    {
                        configItem.PropertyValueDic.TryGetValue(keyName, out result); //类的name属性填充部件树选择的名称
                        result = GetPropertyCustomValueByKeyName(configItem, CurrentFocusedNodeEntity, keyName);
                    }
                }

            }
            else if (data.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(), false))
            {
                if (keyName == "Type")
                {
                    // A property's Type row shows the type id from its "type" data property.
                    if (data.TryGetDataProperty("type", out DataProperty type))
                    {
                        result = type.Value;
                    }
                }
                else
                {
                    // Other property rows come from the focused node's per-node entry, matched by
                    // DataId, so [1] and [2] of one property show different values from one shared
                    // config item.
                    var configItem = GetConfigItemByNodeEntity(CurrentFocusedNodeEntity);
                    if (configItem != null)
                    {
                        configItem.PropertyValueDic.TryGetValue(keyName, out result);
                        result = GetPropertyCustomValueByKeyName(configItem, CurrentFocusedNodeEntity, keyName);
                    }
                }
            }
            return result;
        }

        ///<summary>
        ///属性树勾选或者不勾选全部的节点
        ///</summary>
        public void CheckedAllPropertyEntityNode(bool isChecked)
        {
            // Sets every flat node, including numbered children and constraint properties, without
            // raising SelectTreeNodeChanged.
            foreach (MTreeNodeEntity item in ModelDataSource)
            {
                item.IsChecked = isChecked;
            }
        }

        ///<summary>
        ///属性编辑器数据修改时
        ///</summary>
        public void Editor_EditorValueChanged(string name, object propertyValue)
        {
            Console.WriteLine($"属性：{name},属性值：{propertyValue}");

            if (SelectedPropertyEntity != null)
            {
                var selectedEntity = SelectedPropertyEntity;
                // The data id comes from SelectedPropertyEntity while the config item comes from
                // CurrentFocusedNodeEntity; the selection setter keeps both on the same node for
                // non-null selections.
                var datastring = GetDataIdByTreeNodeEntity(selectedEntity);

                var configItem = GetConfigItemByNodeEntity(CurrentFocusedNodeEntity);
                // A null value is not stored, but the grid is still refreshed below.
                if (configItem != null && propertyValue != null)
                {
                    //转换布尔或枚举类型的属性值
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(datastring, out DataItem data) && data.TryGetDataProperty("type", out DataProperty type))
                    {
                        MetaDataType typedataType = SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, type.Value);
                        // Only the "Value" row of boolean or enumeration properties is converted,
                        // from the combo box index to "true"/"false" or to an enumeration literal
                        // id.
                        if ((typedataType == MetaDataType.BOOLEAN || typedataType == MetaDataType.ENUMERATION) && name == "Value")
                        {
                            propertyValue = ConvertPropertyValue(typedataType, type.Value, propertyValue?.ToString());
                        }
                    }

                    // Stored twice: in the item-wide dictionary, where the last node written wins,
                    // and in this node's per-node entry, which is what the grid reads back.
                    configItem.PropertyValueDic[name] = propertyValue?.ToString();
                    FindPropertyEntityAndSetCustomValue(configItem, selectedEntity, name, propertyValue?.ToString());

                    if (name == "Name") //名称
                    {
                        if (!string.IsNullOrEmpty(propertyValue?.ToString()))
                        {
                            // The new name is marked as set by hand and passed down through
                            // RecurseSetPartInstanceName, which renames descendants whose config
                            // item is not marked IsModifyName.
                            SetPartDefaultInstanceNameByNode(selectedEntity, propertyValue?.ToString(), true);
                        }
                    }
                }

                // Rebuilds the grid even when nothing was stored, showing the stored and converted
                // values.
                var Id = GetDataIdByTreeNodeEntity(selectedEntity);
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(Id, out DataItem nodeData))
                {
                    ShowDataPropertyData(nodeData);
                }
            }
        }

        string ConvertPropertyValue(MetaDataType dataType, string typeDataId, string currentValue)
        {
            // The value is returned unchanged for other types, for non-numeric enumeration input
            // and when no literals are found.
            string ret = currentValue;
            try
            {
                switch (dataType)
                {
                    case MetaDataType.BOOLEAN:
                        // Any value other than "1" becomes "false"; "1" becomes "true".
                        ret = (currentValue == "1" ? "true" : "false");
                        break;
                    case MetaDataType.ENUMERATION:
                        IDataItemAccess dataItemAccess;
                        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out dataItemAccess))
                        {
                            var childNodes = dataItemAccess.GetChildDataItemsByGeneralSchemaId(typeDataId, "EnumerationLiteral".ToSchemaId());
                            if (childNodes?.Count > 0)
                            {
                                // The index picks a literal in the order the data access returns
                                // them: "2" with literals A, B, C gives C's id. An index outside
                                // the list throws, the catch logs it, and the original value is
                                // returned.
                                if (int.TryParse(currentValue, out int index))
                                {
                                    ret = childNodes[index].Id;
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ConvertPropertyValue异常:" + ex.Message);
            }

            return ret;
        }

        ///<summary>
        ///属性类型根据部件树属性设置数据
        ///</summary>
        void SetDisplayPropertyTypeDatas(MTreeNodeEntity nodeEntity)
        {
            try
            {
                Dictionary<string, string> schemaIdCaptions = new Dictionary<string, string>();
                List<DataItem> dataItems = new List<DataItem>();

                // Works only for nodes in the flat list. The node's own data item and those of its
                // direct children, found by Pid, are collected once per id.
                MTreeNodeEntity nodeData = ModelDataSource.Find(o => o.Id == nodeEntity.Id);
                if (nodeData != null)
                {
                    string parentDataId = GetDataIdByTreeNodeEntity(nodeEntity);
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(parentDataId, out var currentData))
                    {
                        if (!dataItems.Exists(o => o.Id == parentDataId))
                        {
                            dataItems.Add(currentData);
                        }
                    }

                    // Numbered children resolve to their property's data id, so they add nothing
                    // beyond the property already collected.
                    List<MTreeNodeEntity> childrenNodes = ModelDataSource.FindAll(o => o.Pid == nodeEntity.Id);
                    if (childrenNodes?.Count > 0)
                    {
                        foreach (MTreeNodeEntity item in childrenNodes)
                        {
                            string childDataId = GetDataIdByTreeNodeEntity(item);
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(childDataId, out var childData))
                            {
                                if (!dataItems.Exists(o => o.Id == childDataId))
                                {
                                    dataItems.Add(childData);
                                }
                            }
                        }
                    }

                    if (dataItems.Count > 0)
                    {
                        foreach (DataItem item in dataItems)
                        {
                            // Only Property data counts. Each schema's caption comes from the
                            // workspace customizations, and schemas without one are left out.
                            if (item.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(), false))
                            {
                                var schemaItem = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(o => o.Id == item.SchemaId);
                                if (schemaItem != null)
                                {
                                    schemaIdCaptions[item.SchemaId] = schemaItem.Caption;
                                }
                            }
                        }
                    }
                }

                // When no schema is found, the previously bound type list stays.
                if (schemaIdCaptions.Count > 0)
                {
                    List<MTreeNodeEntity> entities = new List<MTreeNodeEntity>();
                    // An "All" entry is offered only when two or more schemas appear: one schema
                    // yields a single entry, two yield "All" plus two.
                    if (schemaIdCaptions.Count > 1)
                    {
                        MTreeNodeEntity allEntity = new MTreeNodeEntity
                        {
                            Id = "All",
                            DataId = "All",
                            Name = "全部属性"
                        };
                        entities.Add(allEntity);
                    }
                    foreach (var schemaId in schemaIdCaptions)
                    {
                        // DataId and KindID carry the schema id that SetCheckedNodeByPropertyType
                        // matches against.
                        MTreeNodeEntity entity = new MTreeNodeEntity
                        {
                            Id = Guid.NewGuid().ToString(),
                            DataId = schemaId.Key,
                            Name = schemaId.Value,
                            KindID = schemaId.Key
                        };

                        entities.Add(entity);
                    }
                    PropertyTypeDataSource = new ObservableCollection<MTreeNodeEntity>(entities);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        ///<summary>
        ///属性类型树选择事件
        ///</summary>
        void SelectedPropertyTypeOn(MTreeNodeEntity nodeEntity)
        {
            try
            {
                if (nodeEntity != null)
                {
                    // The entry's DataId is either "All" or a schema id.
                    string schemaId = nodeEntity.DataId;
                    SetCheckedNodeByPropertyType(schemaId, CurrentFocusedNodeEntity);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        ///<summary>
        ///根据类型选中树中对应的属性节点（全部竖向选中）
        ///</summary>
        void SetCheckedNodeByPropertyType(string schemaId, MTreeNodeEntity nodeEntity)
        {
            try
            {

                // "All" checks the focused node, its ancestors and its direct children, one level
                // deep only.
                if (schemaId == "All")
                {
                    nodeEntity.IsChecked = true;
                    CheckedParents(nodeEntity);
                    if (nodeEntity.SubNodes.Count > 0)
                    {
                        foreach (MTreeNodeEntity item in nodeEntity.SubNodes)
                        {
                            item.IsChecked = true;
                        }
                    }
                }
                else
                {
                    if (nodeEntity != null)
                    {
                        // Otherwise the focused node, if it matches, and its matching direct
                        // children are checked; ancestors are added only for the focused node.
                        // Nothing is unchecked.
                        if (nodeEntity.KindID.IsGeneralizationFrom(schemaId, false))
                        {
                            nodeEntity.IsChecked = true;
                            CheckedParents(nodeEntity);
                        }

                        foreach (MTreeNodeEntity item in nodeEntity.SubNodes)
                        {
                            if (item.KindID.IsGeneralizationFrom(schemaId, false))
                            {
                                item.IsChecked = true;
                            }
                        }
                    }
                }

                // Listeners receive all checked DataIds, freshly computed by the
                // SelectedPropertyIds getter.
                SelectTreeNodeChanged?.Invoke(SelectedPropertyIds);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        ///<summary>
        ///递归勾选父节点
        ///</summary>
        void CheckedParents(MTreeNodeEntity nodeEntity)
        {
            // Walks up through Pid links in the flat list; the root's empty Pid matches no node
            // and ends the recursion.
            MTreeNodeEntity parentNode = ModelDataSource.Find(o => o.Id == nodeEntity.Pid);
            if (parentNode != null)
            {
                parentNode.IsChecked = true;
                CheckedParents(parentNode);
            }
        }

        ///<summary>
        ///获取选中的数据
        ///</summary>
        void GetCheckedDatas()
        {
            // With an empty flat list, the fresh empty lists set by the getters are kept.
            if (ModelDataSource.Count > 0)
            {
                _SelectNodeEntitys = ModelDataSource.FindAll(x => x.IsChecked);
                _SelectedPropertyIds = _SelectNodeEntitys.Select(o => o.DataId).ToList();
            }
        }

        ///<summary>
        ///创建树节点
        ///</summary>
        MTreeNodeEntity CreateMTreeNodeEntity(DataItem Data, string ParentId, out List<MTreeNodeEntity> MultChildNodeEntitys, bool isInherit = false)
        {
            bool IsMult = false;
            bool IsReadOnly = false;
            int ChildDataNum = 0;
            // The caller adds the returned node and the numbered children to ModelDataSource.
            MultChildNodeEntitys = new List<MTreeNodeEntity>();

            //属性附加信息判断：是否为只读，和判断是否为多重性属性，如果是就添加子属性
            if (Data.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(), false) && Data.TryGetDataProperty("multiplicity", out DataProperty multip))
            {
                string multipValue = multip.Value;
                // "unspecified", "1" and "0..1" mean a single value, and "0" marks the node
                // read-only. Anything else is a multiplicity: a plain number gives that many
                // children, e.g. "3" gives [1], [2], [3], and text such as "*" or "1..*" gives
                // one.
                if (multipValue.ToLower() != "unspecified" && multipValue.ToLower() != "1" && multipValue != "0..1")
                {
                    if (multipValue.ToLower() == "0")
                    {
                        IsReadOnly = true;
                    }
                    else
                    {
                        IsMult = true;
                        if (int.TryParse(multipValue, out int num))
                        {
                            ChildDataNum = num;
                        }
                        else
                        {
                            ChildDataNum = 1; //"*"
                        }
                    }
                }
            }

            FlagEntity flagEntity = new FlagEntity
            {
                IsMult = IsMult,
                IsReadOnly = IsReadOnly,
                ChildDataNum = ChildDataNum,
            };
            // Every node starts checked until SetCheckTreeListNodes adjusts it. Tag2 carries the
            // flags read by IsMultiplicityMainNode and IsMultiplicityNode.
            MTreeNodeEntity entity = new MTreeNodeEntity
            {
                Id = Guid.NewGuid().ToString(),
                DataId = Data.Id,
                Pid = ParentId,
                Name = Data.GetCaptionOfNode(), //对应部件模型名称
                KindID = Data.SchemaId,
                VirtualNode = false,
                IsChecked = true,
                Tag2 = flagEntity
            };

            if (isInherit)
            {
                // The "^" prefix marks inherited properties.
                entity.Name = "^" + entity.Name;
            }

            if (IsMult && ChildDataNum > 0)
            {
                for (int index = 1; index <= ChildDataNum; index++)
                {
                    var childId = Guid.NewGuid().ToString();
                    // A child's DataId is "<child guid>_<property data id>".
                    // GetDataIdByTreeNodeEntity takes the text after the last underscore to
                    // recover the property, and the guid keeps each child's per-node entry
                    // distinct.
                    MTreeNodeEntity childEntity = new MTreeNodeEntity
                    {
                        Id = childId,
                        DataId = childId + "_" + Data.Id, //多重性子节点的对应ID的纯数值
                        Pid = entity.Id,
                        KindID = Data.SchemaId,
                        Name = $"[{index}]",
                        VirtualNode = false,
                        IsChecked = true,
                        Tag2 = new FlagEntity
                        {
                            IsChildNode = true,
                        }
                    };
                    MultChildNodeEntitys.Add(childEntity);
                }
            }

            return entity;
        }

        List<MTreeNodeEntity> BuildTreeNodeEntitys(List<MTreeNodeEntity> flatNodes)
        {
            // 创建查找字典
            var nodeDictionary = flatNodes.ToDictionary(node => node.Id);
            var treeNodes = new List<MTreeNodeEntity>();

            foreach (var node in flatNodes)
            {
                // An empty Pid marks a root; a node whose Pid is not in the list ends up in
                // neither the roots nor any SubNodes.
                if (string.IsNullOrEmpty(node.Pid))
                {
                    // 根节点
                    treeNodes.Add(node);
                }
                else if (nodeDictionary.TryGetValue(node.Pid, out var parentNode))
                {
                    // Children are appended to whatever SubNodes already holds, then the parent's
                    // list is re-sorted by Index and replaced. OrderBy is stable, so children with
                    // equal Index keep creation order.
                    parentNode.SubNodes.Add(node);

                    //针对子节点进行排序
                    var sortedNodes = parentNode.SubNodes.OrderBy(n => n.Index).ToList();
                    parentNode.SubNodes = new ObservableCollection<MTreeNodeEntity>(sortedNodes); ;
                }
            }

            //根据分组排序
            return treeNodes.OrderBy(n => n.Index).ToList();
        }

        void FilterConfigInstanceItemsByEntityNodes()
        {
            // Drops configuration for unchecked nodes. A node found in the linked tree is the same
            // object as the flat one, so its IsChecked is current; nodes not reachable from a root
            // are skipped.
            if (_ConfigInstanceItems?.Count > 0)
            {
                foreach (var nodeEntity in ModelDataSource) //部件树上数据源
                {
                    var result = FindNodeByDataId(BuildedTreeDataSource, nodeEntity.Id);

                    if (result != null && !result.IsChecked) //未选中
                    {
                        var configItem = GetConfigItemByNodeEntity(nodeEntity);
                        if (configItem != null)
                        {
                            // An item with per-node entries loses only this node's entry and
                            // remains even if that list empties; an item without entries is
                            // removed entirely.
                            if (configItem.PropertyValueDicList?.Count > 0)
                            {
                                var nodeEntityValue = configItem.PropertyValueDicList.Find(o => o.EntityDataId == nodeEntity.DataId);
                                if (nodeEntityValue != null)
                                {
                                    configItem.PropertyValueDicList.Remove(nodeEntityValue);
                                }
                            }
                            else
                            {
                                _ConfigInstanceItems.Remove(configItem);
                            }
                        }
                    }
                }
            }
        }

        MTreeNodeEntity FindNodeByDataId(List<MTreeNodeEntity> bindingNodes, string nodeId)
        {
            // Depth-first search that matches on Id, not DataId; returns the first hit, or null
            // for a null list or empty id.
            if (bindingNodes == null || string.IsNullOrEmpty(nodeId))
            {
                return null;
            }

            foreach (var child in bindingNodes)
            {
                if (child.Id == nodeId)
                {
                    return child;
                }

                var childNode = FindNodeByDataId(child.SubNodes?.ToList(), nodeId);
                if (childNode != null)
                {
                    return childNode;
                }
            }
            return null;
        }

        /// <summary>
        /// 设置树节点是否被选择
        /// </summary>
        void SetCheckTreeListNodes()
        {
            if (ModelDataSource?.Count > 0)
            {
                try
                {
                    foreach (MTreeNodeEntity Entity in ModelDataSource)
                    {
                        // Nodes whose DataId resolves are checked unless their schema is a
                        // ConstraintProperty; unresolved nodes keep their current state.
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(Entity.DataId, out var constraintData))
                        {
                            Entity.IsChecked = !(constraintData.SchemaId.IsGeneralizationFrom("ConstraintProperty".ToSchemaId(), false));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }

        void SetPartDefaultInstanceNameByNode(MTreeNodeEntity nodeEntity, string nodeName, bool IsHandModify = false)
        {
            try
            {
                string Id = GetDataIdByTreeNodeEntity(nodeEntity);

                // Same get-or-create rule as node selection, without the boolean default value.
                var configItem = GetConfigItemByNodeEntity(nodeEntity);
                if (configItem == null)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(Id, out var innerData))
                    {
                        configItem = new CreateInstanceConfigItem
                        {
                            ModelData = innerData,
                            ClassId = nodeEntity.Tag,
                            Tag = nodeEntity.DataId
                        };

                        if (!IsMultiplicityNode(nodeEntity))
                        {
                            //非多重性子节点,设置其父节点Id,对应设置自定义属性中的PId
                            string parentNodeEntityId = GetParentNodeDataId(nodeEntity);
                            configItem.PEntityId = parentNodeEntityId;
                        }

                        _ConfigInstanceItems.Add(configItem);
                    }
                }

                // True marks the name as set by hand, so RecurseSetPartInstanceName will not
                // overwrite it; the call from InitPartsData passes false.
                configItem.IsModifyName = IsHandModify;
                configItem.PropertyValueDic["Name"] = nodeName;

                //属性类型赋值 用于创建复杂对象
                FindPropertyEntityAndSetCustomValue(configItem, nodeEntity, "Name", nodeName);

                // Children are named from nodeName directly, not from a stored value.
                foreach (MTreeNodeEntity subNode in nodeEntity.SubNodes)
                {
                    RecurseSetPartInstanceName(subNode, nodeName);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        void RecurseSetPartInstanceName(MTreeNodeEntity nodeEntity, string parentName)
        {
            if (nodeEntity != null)
            {
                string nodeDataId = GetDataIdByTreeNodeEntity(nodeEntity);

                // Looked up by data id only and the first match is taken; for numbered children
                // this is the item shared with their multiplicity parent.
                var innerNode = _ConfigInstanceItems.Find(o => o.ModelData.Id == nodeDataId);

                if (SingleApp.Instance().CurrentWork.TryGetDataItem(nodeDataId, out var nodeData))
                {
                    string parentNodeEntityId = GetParentNodeDataId(nodeEntity);

                    //类属性
                    var type = GetPropertyKind(nodeData, out DataItem typeClass);
                    // Only Class-typed properties receive derived names; other nodes are passed
                    // through to their children.
                    if (type == 2)
                    {
                        //多重性属性仅ModelData不同ClassData相同
                        if (innerNode == null)
                        {
                            innerNode = new CreateInstanceConfigItem
                            {
                                ModelData = nodeData,
                                ClassId = nodeEntity.Tag,
                                Tag = nodeEntity.DataId
                            };
                            innerNode.PEntityId = parentNodeEntityId;
                            _ConfigInstanceItems.Add(innerNode);
                        }
                        else
                        {
                            // A node other than a numbered child, whose found item belongs to a
                            // different parent node, gets its own item. A class reached under [1]
                            // and under [2] therefore keeps a separate name per path.
                            if (!IsMultiplicityNode(nodeEntity) && innerNode.PEntityId != parentNodeEntityId)
                            {
                                innerNode = new CreateInstanceConfigItem
                                {
                                    ModelData = nodeData,
                                    ClassId = nodeEntity.Tag,
                                    Tag = nodeEntity.DataId
                                };
                                innerNode.PEntityId = parentNodeEntityId;
                                _ConfigInstanceItems.Add(innerNode);
                            }
                        }

                        // Names set by hand are kept.
                        if (!innerNode.IsModifyName)
                        {
                            // Parent "Car" and property "wheel" give "Car.wheel", and that node's
                            // [1] child gives "Car.wheel[1]".
                            string nodeName = OrganizationNodeNameByParentName(nodeEntity, parentName);
                            // The item-wide Name holds the last name written for this item; the
                            // name for each node lives in its per-node entry.
                            innerNode.PropertyValueDic["Name"] = nodeName;
                            FindPropertyEntityAndSetCustomValue(innerNode, nodeEntity, "Name", nodeName);
                        }
                    }
                }

                if (nodeEntity.SubNodes.Count > 0)
                {
                    // Children are named from this node's per-node Name, or from an empty string
                    // when no item or entry exists, e.g. for a DataType-typed property.
                    string currentNodeName = GetPropertyCustomValueByKeyName(innerNode, nodeEntity, "Name"); //获取上一组name值

                    foreach (MTreeNodeEntity subNode in nodeEntity.SubNodes)
                    {

                        RecurseSetPartInstanceName(subNode, currentNodeName); //赋值传递
                    }
                }
            }
        }

        int GetPropertyKind(DataItem data, out DataItem typeClass)
        {
            // Returns 2 for a property typed by a Class, returning that class in typeClass; 1 for
            // any other property, including DataType-typed or unresolvable types; and 0 for
            // non-properties.
            typeClass = null;
            if (data.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(), false))
            {
                if (data.TryGetDataProperty("type", out DataProperty type)
                    && SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out DataItem typeData)
                    && typeData.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(), false))
                {
                    typeClass = typeData;
                    return 2;
                }
                return 1;
            }

            return 0;
        }

        string OrganizationNodeNameByParentName(MTreeNodeEntity nodeEntity, string parentName)
        {
            string fullPath = string.Empty;
            if (nodeEntity != null && nodeEntity.Tag2 != null)
            {
                if (nodeEntity.Tag2 is FlagEntity flag)
                {
                    // Numbered children keep their "[i]" node name because their DataId contains
                    // '_'; other nodes use the data item's Value. Children are appended directly,
                    // other nodes after a dot. The result is empty when Tag2 is not a FlagEntity.
                    string nodeName = nodeEntity.Name;
                    if (!nodeEntity.DataId.Contains('_') && SingleApp.Instance().CurrentWork.TryGetDataItem(nodeEntity.DataId, out var nodeData))
                    {
                        nodeName = nodeData.Value;
                    }

                    fullPath = flag.IsChildNode ? parentName + nodeName : parentName + "." + nodeName;
                }
            }

            return fullPath;
        }

        string GetPropertyCustomValueByKeyName(CreateInstanceConfigItem configItem, MTreeNodeEntity nodeEntity, string keyName)
        {
            string value = string.Empty;

            if (configItem != null)
            {
                // Reads the entry matching the node's DataId. Only "Name", "Type" and "Value" are
                // kept there, and a missing item, entry or key gives an empty string.
                if (configItem.PropertyValueDicList?.Count > 0 && nodeEntity != null)
                {
                    var entity = configItem.PropertyValueDicList.Find(o => o.EntityDataId == nodeEntity.DataId);
                    if (entity != null)
                    {
                        switch (keyName)
                        {
                            case "Name":
                                value = entity.NameVal;
                                break;
                            case "Type":
                                value = entity.TypeVal;
                                break;
                            case "Value":
                                value = entity.ValueVal;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            return value;
        }

        string GetDataIdByTreeNodeEntity(MTreeNodeEntity nodeEntity)
        {
            string ids = nodeEntity.DataId;
            // "<guid>_abc" gives "abc"; ids without an underscore pass through unchanged.
            if (nodeEntity.DataId.Contains('_'))
            {
                ids = nodeEntity.DataId.Split('_').Last();
            }

            return ids;
        }

        CreateInstanceConfigItem GetConfigItemByNodeEntity(MTreeNodeEntity nodeEntity)
        {
            CreateInstanceConfigItem node = null;
            if (nodeEntity != null)
            {
                string Id = GetDataIdByTreeNodeEntity(nodeEntity);

                // Nodes other than numbered children must also match their parent node, so one
                // property shown under two parents has two items; numbered children take the first
                // item with the property's data id.
                if (!IsMultiplicityNode(nodeEntity))
                {
                    //非多重性子节点,按其父节点Id查找
                    string parentNodeEntityId = GetParentNodeDataId(nodeEntity);
                    node = _ConfigInstanceItems.Find(o => o.ModelData.Id == Id && o.PEntityId == parentNodeEntityId);
                }
                else
                {
                    node = _ConfigInstanceItems.Find(o => o.ModelData.Id == Id);
                }
            }

            return node;
        }

        bool IsMultiplicityNode(MTreeNodeEntity nodeEntity)
        {
            // True only for numbered children; the multiplicity parent itself returns false.
            bool IsChildNode = false;
            if (nodeEntity != null && nodeEntity.Tag2 != null)
            {
                if (nodeEntity.Tag2 is FlagEntity flag)
                {
                    IsChildNode = flag.IsChildNode;
                }
            }

            return IsChildNode;
        }

        string GetParentNodeDataId(MTreeNodeEntity nodeEntity)
        {
            // Returns the parent node's tree Id, a Guid, which is what PEntityId stores; empty for
            // roots or when the parent is not in the flat list.
            string ids = string.Empty;
            if (nodeEntity != null)
            {
                var parentEntity = ModelDataSource.Find(o => o.Id == nodeEntity.Pid);
                if (parentEntity != null)
                {
                    ids = parentEntity.Id;
                }
            }
            return ids;
        }

        void FindPropertyEntityAndSetCustomValue(CreateInstanceConfigItem configItem, MTreeNodeEntity nodeEntity, string keyName, string customValue)
        {
            // Gets or creates the node's entry, so every write leaves an entry for that node.
            var entity = GetPropertyCustomValueEntityByTagId(configItem, nodeEntity);
            if (entity != null)
            {
                SetPropertyEntityCustomValue(entity, keyName, customValue);
            }
        }

        PropertyCustomValueEntity GetPropertyCustomValueEntityByTagId(CreateInstanceConfigItem configItem, MTreeNodeEntity nodeEntity)
        {
            PropertyCustomValueEntity PropertyEntity = null;

            if (configItem.PropertyValueDicList?.Count > 0)
            {
                var entity = configItem.PropertyValueDicList.Find(o => o.EntityDataId == nodeEntity.DataId);
                if (entity != null)
                {
                    PropertyEntity = entity;
                }
            }

            // New entries are keyed by the node's DataId and appended to the item's list.
            if (PropertyEntity == null)
            {
                PropertyEntity = new PropertyCustomValueEntity
                {
                    EntityDataId = nodeEntity.DataId
                };
                configItem.PropertyValueDicList.Add(PropertyEntity);
            }

            return PropertyEntity;
        }

        void SetPropertyEntityCustomValue(PropertyCustomValueEntity entity, string keyName, string customValue)
        {
            if (entity != null)
            {
                // Other keys are ignored here; callers keep them only in PropertyValueDic.
                switch (keyName)
                {
                    case "Name":
                        entity.NameVal = customValue;
                        break;
                    case "Type":
                        entity.TypeVal = customValue;
                        break;
                    case "Value":
                        entity.ValueVal = customValue;
                        break;
                }
            }
        }
        #endregion
    }
}
