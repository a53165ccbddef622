/*
 * Builds the grid of property editors shown for one data item's property group, grouped by caption
 * in an Avalonia DataGridCollectionView. Show stores the group (taken from Additional), the item
 * and the read-only flag, then builds the view; each SearchText set runs the same build again.
 * GetDataItemSchemaProperty chooses which data items and which schema property ids feed the
 * editors. It uses either the item itself with the group's Properties, or the items reached
 * through the value of the group's first property with the group's Columns. GetGridEditors and
 * GetAdditionalGridEditors then create an editor for each matching schema property that has a
 * control type, adding a default-valued DataProperty to the item where it has none.
 */
using System;
using System.Linq;
using Avalonia.Collections;
using DocumentFormat.OpenXml.Wordprocessing;
using DynamicData;
using ReactiveUI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Command;
using Avalonia.Controls;
using GARVELIO.MelveRel.DataCreation;
using MelveRel.AppFrame.UI;
using System.Linq.Expressions;
using GARVELIO.MelveRel.ConfigurationCache;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    public class UcPartialPropertyViewModel : BasePropertyItemViewModel
    {
        /// <summary>
        /// Item passed to Show; while it is null the build returns no editors.
        /// </summary>
        private DataItem MainData;
        /// <summary>
        /// When true, editors are sorted by schema property name and GetGridEditors groups them all
        /// under the main item's caption.
        /// </summary>
        private bool _isSortAZ;
        private ICustomizationAccess customizationAccess;
        /// <summary>
        /// Group configuration captured from Additional in Show; it keeps its earlier value when
        /// Additional is not a PropertyGroup.
        /// </summary>
        private PropertyGroup _propertyGroup;
        public UcPartialPropertyViewModel()
        {
        }
        public override string Key
        {
            get { return "UcPartialProperty"; }
        }

        private DataGridCollectionView datasource;
        /// <summary>
        /// Replaced with a new view on every build rather than updated in place, so bindings see a
        /// property change.
        /// </summary>
        public DataGridCollectionView DataSource
        {
            get
            {
                return datasource;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref datasource, value);
            }
        }
        private string searchText;
        /// <summary>
        /// Every set, even to the same text, rebuilds DataSource from scratch.
        /// </summary>
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref searchText, value);
                OnFilterDataSource();
            }
        }

        private bool isVisible;

        /// <summary>
        /// True only after Show receives a non-null item.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref isVisible, value);
            }
        }

        /// <summary>
        /// Order matters: _propertyGroup, IsReadOnly and MainData must be set before
        /// GetDataItemSchemaProperty runs, because the build and the editors read all three. A null
        /// item only hides the view and leaves the earlier DataSource in place.
        /// </summary>
        public override void Show(DataItem dataItem, bool readOnly)
        {
            if (Additional is PropertyGroup propertyGroup)
            {
                _propertyGroup = propertyGroup;
            }
            IsReadOnly = readOnly;
            MainData = dataItem;
            if (dataItem != null)
            {
                Caption = dataItem.Value;
                Image = ProductImageService.Instance().GetImageBySchemaId(dataItem.SchemaId, 16);
                IsVisible = true;

                DataSource = new DataGridCollectionView(GetDataItemSchemaProperty());
                // Editors are grouped by their Group property, which the two editor builders set
                // to a caption.
                DataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
            }
            else { IsVisible = false; }
        }
        /// <summary>
        /// Repeats the build from Show with the current MainData and group; the group description
        /// has to be added again because each view is new.
        /// </summary>
        private void OnFilterDataSource()
        {
            DataSource = new DataGridCollectionView(GetDataItemSchemaProperty());
            DataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
        }

        /// <summary>
        /// Returns an empty collection when MainData or the group is missing, or when no property
        /// ids are configured. With Columns, the column ids are the properties to show and the
        /// group's first Properties entry names a property on MainData whose value points to other
        /// items. Without Columns, the group's Properties are shown for MainData itself.
        /// </summary>
        private ObservableCollection<GridEditor> GetDataItemSchemaProperty()
        {

            bool isAdditional = false;
            List<DataItem> listSubData = new List<DataItem>();
            List<string> listAdditionalId = new List<string>();
            Dictionary<string, string> dicAdditionalGroup = new Dictionary<string, string>();
            ObservableCollection<GridEditor> gridEditors = new ObservableCollection<GridEditor>();
            if (MainData == null)
            {
                return gridEditors;
            }
            //分组列的集合
            if (_propertyGroup == null)
            {
                return gridEditors;
            }
            //配置文件中设置分组列(只有附加件才设置 当前分组属性才是附加器件)
            if (_propertyGroup.Columns != null && _propertyGroup.Columns.Length > 0)
            {
                listAdditionalId = _propertyGroup.Columns.ToList();
                if (_propertyGroup.Properties == null || _propertyGroup.Properties.Length == 0)
                {
                    return gridEditors;
                }
                //当前进来的都是一个属性的列集
                SchemaPropertyItem schema = null;
                // Only the first configured property is examined; its schema entry must be among
                // MainData's actual schema properties, otherwise nothing is shown.
                if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, MainData.Id, out var schemaProperties))
                {
                    schema = schemaProperties.Find(o => o.Id == _propertyGroup.Properties[0]);
                }
                if (schema == null)
                {
                    return gridEditors;
                }
                // For an additional property, editors come from referenced items collected in
                // dicAdditionalGroup, keyed by a group caption.
                if (schema.IsAdditional)
                {
                    isAdditional = true;
                    //找到真实值
                    //再额外获取这些编写到dictionary中
                    DataProperty dataProperty = MainData.DataProperties.Find(o => o.SchemaId == schema.Id);
                    // A stored value is taken as one item id; it is kept under the schema's NameAs
                    // only if that item exists in the current work.
                    if (!string.IsNullOrEmpty(dataProperty?.Value))
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem dataItem))
                        {
                            dicAdditionalGroup[schema.NameAs] = dataProperty.Value; //分组下拉列表
                        }
                    }
                    else
                    {
                        //找到以当前数据项的 数据属性 报错真实值
                        if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess dataPropertyAccess))
                        {
                            // Without a stored value, the real value comes from the data property
                            // access service and ToListBySplit breaks it on ';' into item ids.
                            string additionalValue = dataPropertyAccess.GetRealValueOfProperty(MainData, schema);
                            if (!string.IsNullOrEmpty(additionalValue))
                            {
                                string[] arryValue = additionalValue?.ToListBySplit(';');
                                // Counts only role-bearing items, so the first gets the first
                                // fixed connector caption and all later ones share the second,
                                // each overwriting the entry before it. Example: ids a;b;c, all
                                // with a role property, leave two entries: a under the first
                                // caption and c under the second.
                                int index = 0;
                                foreach (string item in arryValue)
                                {
                                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem dataItem))
                                    {
                                        // Items with a type property are keyed by the type item's
                                        // name plus the item's own value in parentheses. If the
                                        // type value resolves to no item, the item is skipped and
                                        // the role check is not tried.
                                        if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out DataProperty typeDataProperty))
                                        {
                                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeDataProperty.Value, out DataItem typeDataItem))
                                            {
                                                string itemName = typeDataItem.Value + "关联端 (" + dataItem.Value + ")";
                                                // Keys are captions, so two items that produce the
                                                // same caption keep only the last id.
                                                dicAdditionalGroup[itemName] = dataItem.Id; //分组下拉列表
                                            }
                                        }
                                        else if (ExtendMethodService.TryGetDataProperty(dataItem, "role", out DataProperty roleDataProperty))
                                        {
                                            string itemName = "连接器端A";
                                            if (index > 0)
                                            {
                                                itemName = "连接器端B";
                                            }
                                            dicAdditionalGroup[itemName] = dataItem.Id;
                                            index++;
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                else
                {
                    // For a plain property, its real value is split into ids, and each id that
                    // resolves to an item becomes a source item whose Columns properties are
                    // shown.
                    if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess dataPropertyAccess))
                    {
                        string propertyValue = dataPropertyAccess.GetRealValueOfProperty(MainData, schema);
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            string[] propertyIds = propertyValue?.ToListBySplit(';');
                            foreach (string propId in propertyIds)
                            {
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, propId, out DataItem datItem))
                                {
                                    listSubData.Add(datItem);
                                }
                            }
                        }
                    }
                }

            }
            else
            {
                // Without Columns, the group's own Properties are shown for MainData alone; a null
                // Properties array ends the build at the check below.
                listAdditionalId = _propertyGroup.Properties?.ToList();
                listSubData.Add(MainData);
            }
            if (listAdditionalId == null || listAdditionalId.Count == 0)
            {
                return gridEditors;
            }
            if (isAdditional)
            {
                //当前属性是附加 则通过连接器的方式为其添加分组
                gridEditors.AddRange(GetAdditionalGridEditors(dicAdditionalGroup, listAdditionalId));
            }
            else
            {
                //通过连接器获取子项
                foreach (DataItem sub in listSubData)
                {
                    // Editors from all source items go into one flat collection; the view
                    // separates them by Group.
                    gridEditors.AddRange(GetGridEditors(sub, listAdditionalId));
                }
            }

            return gridEditors;
        }

        /// <summary>
        /// Creates editors for the schema properties of dataItem whose ids are in additionals, in
        /// schema order unless _isSortAZ is set. Returns an empty list if the item's actual schema
        /// properties cannot be resolved.
        /// </summary>
        private List<GridEditor> GetGridEditors(DataItem dataItem, List<string> additionals)
        {
            List<GridEditor> listGridEditor = new List<GridEditor>();
            if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, dataItem.Id, out var schemaProperties))
            {
                List<SchemaPropertyItem> subList = new List<SchemaPropertyItem>();
                subList = schemaProperties.Where(o => additionals.Contains(o.Id)).ToList();
                if (_isSortAZ)
                {
                    subList.OrderBy(o => o.Name);
                    // Sort reorders subList in place by Name with string.Compare.
                    subList.Sort((x, y) => string.Compare(x.Name, y.Name));
                }
                foreach (var schemaProperty in subList)
                {
                    // A property the item lacks gets a new DataProperty with a fresh id, Unaltered
                    // state and the schema default value. It is added to the item's
                    // DataProperties, so building editors changes the item.
                    DataProperty dataProperty = dataItem.DataProperties.Find(o => o.SchemaId == schemaProperty.Id);
                    if (dataProperty == null)
                    {
                        dataProperty = new DataProperty()
                        {
                            Id = Guid.NewGuid().ToString(),
                            SchemaId = schemaProperty.Id,
                            OwnerId = dataItem.Id,
                            State = (int)DataItemState.Unaltered,
                            Value = schemaProperty.DefaultValue
                        };
                        dataItem.DataProperties.Add(dataProperty);
                    }
                    // Schema properties with no control type get no editor.
                    if (schemaProperty != null && !string.IsNullOrEmpty(schemaProperty.Control.ControlType))
                    {
                        //lCLottom和LCUpper对应原理图中大图标位置
                        //LCBottom LCUpper
                        //LCLeft   LCRight
                        //ValueWithSection
                        string caption = MainData.GetModelCaption(true);
                        string sortAZCaption = caption;
                        string captionName = "";
                        if (!string.IsNullOrEmpty(schemaProperty.AdditionalTarget))
                        {
                            SchemaPropertyItem schemaSource = schemaProperties.Find(o => o.Id == schemaProperty.AdditionalTarget);
                            if (schemaSource != null)
                            {
                                caption = schemaSource.NameAs;
                                captionName = schemaSource.NameAs;
                            }
                        }
                        //先判断是否属性字段 eg 位置
                        //新建GridItem
                        string value = dataProperty?.Value;
                        // The manager supplies the editor by schema id and control type; a null
                        // result skips the property.
                        GridEditor gridEditor = GridEditorManager.Instance().GetEditorInstance(schemaProperty.Id, schemaProperty.Control.ControlType, captionName);
                        if (gridEditor != null)
                        {
                            // Init gets the item, its property and the schema first;
                            // InitDefaultValue runs last, after Group and the read-only flag from
                            // the last Show call are set.
                            gridEditor.Init(dataItem, dataProperty, schemaProperty, null);
                            if (_isSortAZ)
                            {
                                gridEditor.Group = sortAZCaption;
                            }
                            else
                            {
                                gridEditor.Group = caption;
                            }
                            gridEditor.ReadOnly = IsReadOnly;
                            gridEditor.InitDefaultValue();
                            listGridEditor.Add(gridEditor);
                        }
                    }
                }

            }
            return listGridEditor;
        }

        /// <summary>
        /// Same build as GetGridEditors, but driven by the caption/id pairs in additionalDic. Each
        /// id is resolved to an item, and each of its properties listed in additionals becomes an
        /// editor. Pairs whose id does not resolve, or whose item has no actual schema properties,
        /// add nothing.
        /// </summary>
        private List<GridEditor> GetAdditionalGridEditors(Dictionary<string, string> additionalDic, List<string> additionals)
        {
            List<GridEditor> listGridEditor = new List<GridEditor>();
            foreach (var item in additionalDic)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.Value, out DataItem dataItem)
                    && SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, dataItem.Id, out var schemaProperties))
                {
                    List<SchemaPropertyItem> subList = schemaProperties.FindAll(o => additionals.Contains(o.Id)).ToList();
                    if (_isSortAZ)
                    {
                        subList.OrderBy(o => o.Name);
                        subList.Sort((x, y) => string.Compare(x.Name, y.Name));
                    }
                    foreach (var schemaProperty in subList)
                    {
                        // Missing properties are created with the schema default and added to the
                        // item, as in GetGridEditors.
                        DataProperty dataProperty = dataItem.DataProperties.Find(o => o.SchemaId == schemaProperty.Id);
                        if (dataProperty == null)
                        {
                            dataProperty = new DataProperty()
                            {
                                Id = Guid.NewGuid().ToString(),
                                SchemaId = schemaProperty.Id,
                                OwnerId = dataItem.Id,
                                State = (int)DataItemState.Unaltered,
                                Value = schemaProperty.DefaultValue
                            };
                            dataItem.DataProperties.Add(dataProperty);
                        }
                        if (schemaProperty != null && !string.IsNullOrEmpty(schemaProperty.Control.ControlType))
                        {
                            //lCLottom和LCUpper对应原理图中大图标位置
                            //LCBottom LCUpper
                            //LCLeft   LCRight
                            //ValueWithSection
                            string value = dataProperty?.Value;                     
                            // The dictionary key serves as both the editor's caption name and its
                            // group, so each referenced item forms its own group in the grid.
                            GridEditor gridEditor = GridEditorManager.Instance().GetEditorInstance(schemaProperty.Id, schemaProperty.Control.ControlType, item.Key);
                            if (gridEditor != null)
                            {
                                gridEditor.Init(dataItem, dataProperty, schemaProperty, null);
                                gridEditor.Group = item.Key;
                                gridEditor.ReadOnly = IsReadOnly;
                                gridEditor.InitDefaultValue();
                                listGridEditor.Add(gridEditor);
                            }
                        }
                    }
                }
            }
            return listGridEditor;
        }

    }
}
