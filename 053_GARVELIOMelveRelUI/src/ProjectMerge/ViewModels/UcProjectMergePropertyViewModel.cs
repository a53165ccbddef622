/*
 * Builds the grouped property grid for one data item during a project merge and supplies accept
 * and reject actions for each row. ShowProperty stores the item and its merge properties.
 * GetDataItemSchemaProperty keeps the item's schema properties that appear in that merge list,
 * filters them by the Visibility level, optionally sorts and text-filters them, and wraps each one
 * in a MergeGridEditor. GetContextMenu offers accept or reject depending on each side's selection
 * state. Accept copies the source or target value into the editor as the merge result, and Reject
 * restores the ancestor values.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.MarkupExtensions;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.ProjectMerge;
using GARVELIO.MelveRel.UI.ProjectMerge.Editor;
using DifferentType = GARVELIO.MelveRel.CommonClass.DifferentType;

namespace GARVELIO.MelveRel.UI.ProjectMerge.ViewModels
{
    public class UcProjectMergePropertyViewModel : ViewModelBase, IMergeProperty
    {
        /// <summary>
        /// _mainDataItem and _properties are set by ShowProperty and read by every later step, so
        /// the grid, the menus and Accept all refer to the item shown last.
        /// </summary>
        private DataItem _mainDataItem;
        private List<MergeProperty> _properties;
        /// <summary>
        /// When true, the visible properties are ordered by NameAs before editors are built.
        /// </summary>
        private bool _isSortAZ;

        /// <summary>
        /// Fetched from the data access proxy on the first GetSchemaPropertiesByConfig call and
        /// reused after that.
        /// </summary>
        private ICustomizationAccess customizationAccess = null;

        public ICurrentService SourceService { get; set; }
        public ICurrentService TargetService { get; set; }
        public ICurrentService AncestorService { get; set; }

        /// <summary>
        /// Visibility level: "标准" selects config 1, "专家" config 2 and "所有" config 3 in
        /// GetSchemaPropertiesByConfig. Any other value leaves the property list empty.
        /// </summary>
        private string _controlVisibiltyFlag = "标准";
        public string Visibility
        {
            get => _controlVisibiltyFlag;
            // The setter raises no change notification and does not rebuild the grid, so a new
            // level takes effect only the next time ShowProperty runs.
            set
            {
                if (_controlVisibiltyFlag != value)
                {
                    _controlVisibiltyFlag = value;
                }
            }
        }
        private DataGridCollectionView _dataGridDataSource;
        public DataGridCollectionView DataGridDataSource
        {
            get => _dataGridDataSource;
            set
            {
                this.RaiseAndSetIfChanged(ref _dataGridDataSource, value);
            }
        }


        /// <summary>
        /// Choices offered for Visibility, in the same order as config levels 1, 2 and 3.
        /// </summary>
        public List<String> VisivilityItems { get; } = ["标准", "专家", "所有"];

        private MergeGridEditor _selectedDataModel;

        public MergeGridEditor SelectedDataModel
        {
            get { return _selectedDataModel; }
            set
            {
                _selectedDataModel = value;
            }
        }
        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Setting the text only notifies bindings. GetDataItemSchemaProperty applies it as
                // a case-sensitive Contains filter when the grid is next built.
                this.RaiseAndSetIfChanged(ref searchText, value);
            }
        }


        /// <summary>
        /// AncestorService must be set before this is called with a non-null item and a non-empty
        /// property list, because building the rows reads schema properties from it.
        /// </summary>
        public void ShowProperty(DataItem dataItem, List<MergeProperty> properties, bool readOnly)
        {
            _mainDataItem = dataItem;
            _properties = properties;
            // A null item keeps the previous DataGridDataSource rather than clearing it.
            if (dataItem != null)
            {
                DataGridDataSource = new DataGridCollectionView(GetDataItemSchemaProperty());
                // Rows are grouped by each editor's Group value, which GetDataItemSchemaProperty
                // sets from the item's model caption.
                DataGridDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
            }
        }

        private ObservableCollection<MergeGridEditor> GetDataItemSchemaProperty()
        {
            Dictionary<string, string> groupDictionary = new();
            ObservableCollection<MergeGridEditor> lstEditors = new();
            if (_mainDataItem == null)
                return lstEditors;
            Dictionary<string, int> groupNames = new();
            int index = 0;
            List<SchemaPropertyItem> schemaProperties = null;
            if (_properties == null || _properties.Count == 0)
                return lstEditors;
            // Schema properties are read from AncestorService and kept only when their Id matches
            // a SchemaId in _properties. If the lookup fails, the grid is empty.
            if (AncestorService.TryGetActualSchemaProperty(_mainDataItem.Id, out List<SchemaPropertyItem> items))
            {
                schemaProperties = items.Where(o => _properties
                    .Select(p => p.SchemaId).Contains(o.Id)).ToList();
            }
            if (schemaProperties == null)
            {
                return lstEditors;
            }
            List<SchemaPropertyItem> lstSchemaProperties = new();
            switch (_controlVisibiltyFlag)
            {
                case "标准":
                    lstSchemaProperties = GetSchemaPropertiesByConfig(_mainDataItem, schemaProperties, 1);
                    break;
                case "专家":
                    {
                        lstSchemaProperties = GetSchemaPropertiesByConfig(_mainDataItem, schemaProperties, 2);
                        break;
                    }
                case "所有":
                    lstSchemaProperties = GetSchemaPropertiesByConfig(_mainDataItem, schemaProperties, 3);
                    break;

            }
            // Runs after the level filter, so per-schema configuration entries can add properties
            // to lstSchemaProperties or remove them from it in place.
            SetPropertyVisibleByConfig(schemaProperties, lstSchemaProperties);
            if (_isSortAZ)
            {
                lstSchemaProperties.Sort((x, y) => string.Compare(x.NameAs, y.NameAs));
            }
            foreach (SchemaPropertyItem schemaProperty in lstSchemaProperties)
            {
                // Empty search text shows every property; otherwise NameAs must contain the text.
                if (string.IsNullOrEmpty(searchText) || schemaProperty.NameAs.Contains(searchText))
                {
                    // Every property here comes from schemaProperties, which was filtered by
                    // SchemaId, so Find returns the first merge property with that id.
                    MergeProperty? mergeProperty = _properties.Find(o => o.SchemaId == schemaProperty.Id);//判读该属性是否是需要合并的属性
                    // Properties without a ControlType get no editor, so they never appear in the
                    // grid.
                    if (schemaProperty != null && !string.IsNullOrEmpty(schemaProperty.Control.ControlType))
                    {
                        string group = ExtendMethodService.GetModelCaption(_mainDataItem, true);
                        string sortpropertyGroup = group;
                        // 第三个参数 
                        string sname = "";
                        // groupNames gives each distinct caption an index in order of first
                        // appearance, so the first caption gets 0. GetModelCaption receives the
                        // same arguments for every property in this loop.
                        if (!groupNames.ContainsKey(group))
                        {
                            groupNames[group] = index;
                            index++;
                        }
                        // The editor is chosen by property id and control type; a null result
                        // drops the row without notice.
                        MergeGridEditor editor = MergeGirdEditorManager.Instance().GetEditorInstance(schemaProperty.Id, schemaProperty.Control.ControlType, sname);
                        if (editor != null)
                        {
                            editor.Init(_mainDataItem, schemaProperty, mergeProperty);
                            // Both branches assign the caption computed above, so sorting A to Z
                            // does not change the grouping.
                            if (_isSortAZ)
                            {
                                editor.Group = sortpropertyGroup;
                            }
                            else
                            {
                                editor.Group = group;
                            }
                            if (groupNames.TryGetValue(editor.Group, out int group_index))
                            {
                                editor.GroupIndex = group_index;
                            }
                            editor.InitDefaultValue();
                            lstEditors.Add(editor);
                        }
                    }
                }
            }
            return lstEditors;
        }
        /// <summary>
        /// 存在界面配置文件时按标准、专家对属性进行显示处理
        /// </summary>
        private void SetPropertyVisibleByConfig(List<SchemaPropertyItem> properties, List<SchemaPropertyItem> sortproperties)
        {
            // At "所有" every property has already passed the level filter, so no configuration
            // override is applied.
            if (_controlVisibiltyFlag == "所有")
                return;
            Dictionary<string, int> visbleItems = new();
            try
            {
                //读取界面配置xml
                var tmpItem = PropertyVisibilityConfigerView.Instance().VisibilityConfigerItems.Find(o => o.Key == _mainDataItem.SchemaId);
                if (tmpItem != null)
                {
                    foreach (VisibilityEntity item in tmpItem.VisibilityEntities)
                    {
                        SchemaPropertyItem? p = properties.Find(m => m.Id == item.Id);
                        if (p != null)
                        {
                            // Only configured ids that exist among the item's schema properties
                            // are considered.
                            visbleItems.Add(p.Id, item.Visibility);
                        }
                    }
                    if (visbleItems.Count > 0)
                    {
                        bool hasContain = false;
                        SchemaPropertyItem? tmpProp = null;
                        foreach (KeyValuePair<string, int> kvp in visbleItems)
                        {
                            // Each configured property is forced in or out. At "标准" only value 1
                            // keeps it, and at "专家" values 1 and 2 do. For example, value 2
                            // removes the property at "标准" but adds it at "专家". Added properties
                            // go to the end of the list, after the display-order sort.
                            hasContain = sortproperties.Exists(o => o.Id == kvp.Key);
                            tmpProp = properties.Find(o => o.Id == kvp.Key);
                            switch (_controlVisibiltyFlag)
                            {
                                case "标准":
                                    if (kvp.Value == 1) //对象的属性显示不显示都需两次遍历，目前对象的属性要么是显示的要么是不显示的，没有类似findform的
                                    {
                                        if (!hasContain)
                                            sortproperties.Add(tmpProp);
                                    }
                                    else
                                    {
                                        if (hasContain)
                                            sortproperties.Remove(tmpProp);
                                    }
                                    break;
                                case "专家":
                                    if (kvp.Value == 1 || kvp.Value == 2)
                                    {
                                        if (!hasContain)
                                            sortproperties.Add(tmpProp);
                                    }
                                    else
                                    {
                                        if (hasContain)
                                            sortproperties.Remove(tmpProp);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while applying the configuration is written to the console, and
                // the list keeps the changes made up to that point.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns the properties visible at level config (1, 2 or 3), ordered by their position in
        /// the standard and expert configuration.
        /// </summary>
        private List<SchemaPropertyItem> GetSchemaPropertiesByConfig(DataItem data, List<SchemaPropertyItem> properties,int config)
        {
            List<SchemaPropertyItem> list = new();
            if (customizationAccess == null)
                DataAccessService.GetProxy().GetService(out customizationAccess);
            // dataDic maps a property id to its visibility level for the item's schema. When it is
            // empty, the configuration of the inherited meta class is tried instead.
            var dataDic = customizationAccess.GetStandardAndExpertConfig(data.SchemaId);
            if (dataDic.Count == 0)//从其继承的元类型节点中去找配置的相应的属性
            {
                if (SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(data.SchemaId,out SchemaDataItem metaClassAndStereotype,out SchemaDataItem[] schemaAssociation) && metaClassAndStereotype != null)
                {
                    dataDic = customizationAccess.GetStandardAndExpertConfig(metaClassAndStereotype.Id);
                }
            }
            //其余属性给其默认配置
            List<SchemaPropertyItem> baseschemaProperties = null;
            // When the counts differ, properties of the item that are missing from the
            // configuration get their control's own Visblity as a default. These actual properties
            // are read from the current work, not from AncestorService.
            if (SingleApp.Instance().CurrentWork.TryGetActualSchemaProperty(data.Id, out baseschemaProperties))
            {
                if (baseschemaProperties.Count!=dataDic.Count)
                {
                    foreach (var item in baseschemaProperties.FindAll(o => !dataDic.ContainsKey(o.Id)))
                    {
                        dataDic[item.Id] = item.Control.Visblity;
                    }
                }
            }
            if (dataDic.Count > 0)
            {
                // For levels 1 and 2, a property is kept when its level lies between 1 and config.
                // With config 2, levels 1 and 2 pass, while 0, 3 and ids missing from dataDic are
                // dropped. Level 3 ignores dataDic and keeps every property whose control Visblity
                // is non-zero.
                if (config == 1 || config == 2)
                {
                    foreach (var item in properties)
                    {
                        if (dataDic.TryGetValue(item.Id, out int visiblity) && visiblity > 0 && visiblity <= config)
                        {
                            list.Add(item);
                        }
                    }
                }
                else
                    list = properties.FindAll(o => o.Control.Visblity != 0).ToList();
            }
            else
            {
                // With no configuration at all, the control's own Visblity decides: 1 for config
                // 1, 1 or 2 for config 2, and any non-zero value otherwise.
                switch (config)
                {
                    case 1:
                        list = properties.FindAll(o => o.Control.Visblity == 1).ToList();
                        break;
                    case 2:
                        list = properties.FindAll(o => o.Control.Visblity == 1 || o.Control.Visblity == 2).ToList();
                        break;
                    default:
                        list = properties.FindAll(o => o.Control.Visblity != 0).ToList();
                        break;
                }
            }
            //按显示顺序对属性排序
            return list.OrderBy(a =>
            {
                int index = 0;
                // Properties sort by the position of their id among dataDic's keys. Ids not found
                // return int.MaxValue and go last, in their original relative order because
                // OrderBy is stable.
                index = Array.IndexOf(dataDic.Keys.ToArray(), a.Id);
                if (index == -1)
                    return int.MaxValue;
                else return index;
            }).ToList();
        }

        public ContextMenu GetContextMenu(MergeGridEditor editor, bool isSource)
        {
            // 创建 ContextMenu
            ContextMenu contextMenu = new ContextMenu();
            // 创建 MenuItem
            MenuItem acceptMenuItem = new MenuItem
            {
                Header = "接受",
                Command = ReactiveCommand.Create(() =>
                {
                    Accept(editor, isSource);
                })
            };

            MenuItem rejectMenuItem = new MenuItem
            {
                Header = "拒绝",
                Command = ReactiveCommand.Create(() =>
                {
                    Reject(editor, isSource);
                })
            };
            // The menu's items depend on the side's state. Selected enables only reject,
            // NotSelected enables only accept, and any other state returns an empty menu.
            var selectedState = isSource ? editor.SourceState : editor.TargetState;
            if (selectedState == ChangeSelectionState.Selected)
            {
                acceptMenuItem.IsEnabled = false;
                rejectMenuItem.IsEnabled = true;
                contextMenu.Items.Add(acceptMenuItem);
                contextMenu.Items.Add(rejectMenuItem);
            }
            else if (selectedState == ChangeSelectionState.NotSelected)
            {
                acceptMenuItem.IsEnabled = true;
                rejectMenuItem.IsEnabled = false;
                contextMenu.Items.Add(acceptMenuItem);
                contextMenu.Items.Add(rejectMenuItem);
            }
            return contextMenu;
        }


        private void Accept(MergeGridEditor? editor, bool isSource)
        {
            // The tree node is looked up first so that, once the editor has changed, its
            // difference type and rejection flag decide whether the tree is refreshed.
            var node = CompareController.Instance().CompareTreeOperate?.FindNodeEntity(_mainDataItem.Id);
            if (isSource)
            {
                if (editor != null)
                {
                    var sourceValue = editor.sourceValue;
                    // A List<ViewItem> value is rebuilt as a new list of each item's Clone()
                    // result, so the merge value is a different list object from the side's own
                    // value.
                    if (sourceValue is List<ViewItem> oldValue)
                    {
                        var newValue = new List<ViewItem>();
                        foreach (var item in oldValue)
                        {
                            var tmp = item.Clone();
                            newValue.Add(tmp);
                        }
                        sourceValue = newValue;
                    }

                    editor.ReceiveMergeValue(sourceValue, editor.SourceRealValue);
                    // The chosen side becomes Selected and the opposite side is set to NotSelected
                    // if it was Selected, so accepting one side undoes an earlier accept of the
                    // other.
                    editor.ReceiveSourceState(ChangeSelectionState.Selected);
                    if (editor.TargetState == ChangeSelectionState.Selected)
                    {
                        editor.ReceiveTargetState(ChangeSelectionState.NotSelected);
                    }
                    editor.ReceiveIsUpdate(true);
                }
            }
            else
            {
                if (editor != null)
                {
                    // The target side's value is cloned the same way and paired with
                    // TargetRealValue.
                    var sourceValue = editor.targetValue;
                    if (sourceValue is List<ViewItem> oldValue)
                    {
                        var newValue = new List<ViewItem>();
                        foreach (var item in oldValue)
                        {
                            var tmp = item.Clone();
                            newValue.Add(tmp);
                        }
                        sourceValue = newValue;
                    }

                    editor.ReceiveMergeValue(sourceValue, editor.TargetRealValue);
                    editor.ReceiveTargetState(ChangeSelectionState.Selected);
                    if (editor.SourceState == ChangeSelectionState.Selected)
                    {
                        editor.ReceiveSourceState(ChangeSelectionState.NotSelected);
                    }
                    editor.ReceiveIsUpdate(false);
                }
            }
            RefreshProperty(editor);
            // The tree state is refreshed only for a node whose difference is a property value and
            // that has not been rejected.
            if (node != null && node.DifferentType == DifferentType.PropertyValue && !node.IsReject)
            {
                CompareController.Instance().CompareTreeOperate?.RefreshTreeState(_mainDataItem.Id);
            }
        }

        private void Reject(MergeGridEditor? editor, bool isSource)
        {
            // Rejecting either side sets that side to NotSelected and puts the ancestor values
            // back as the merge value. The state of the other side is left as it was.
            if (isSource)
            {
                if (editor != null)
                {
                    editor.ReceiveSourceState(ChangeSelectionState.NotSelected);
                    editor.ReceiveMergeValue(editor.AncestorRealValue, editor.ancestorValue);
                    editor.ReceiveIsUpdate(true);
                }
            }
            else
            {
                if (editor != null)
                {
                    editor.ReceiveTargetState(ChangeSelectionState.NotSelected);
                    editor.ReceiveMergeValue(editor.AncestorRealValue, editor.ancestorValue);
                    editor.ReceiveIsUpdate(true);
                }
            }
            // The type argument is 0 for the source side and 1 for the target side, while Accept
            // passes the default of 2.
            RefreshProperty(editor, isSource ? 0 : 1);
        }

        private void RefreshProperty(MergeGridEditor? editor, int type = 2)
        {
        }
    }
}
