/*
 * Drives a property panel that lists one selected DataItem's properties, plus those of items
 * linked to it, as editable GridEditor rows in an Avalonia DataGrid. Show stores the item and
 * read-only flag, and GetDataItemSchemaProperty builds the rows from the visibility level, the
 * saved per-schema visibility overrides and the search text. The rows are wrapped in a
 * DataGridCollectionView, grouped by each editor's Group unless A–Z sorting is on. When an editor
 * reports a change, RefreshCurrentProperty records the property and the last visible row, and the
 * next Show reselects that property and scrolls back near it. The view must pass in its grid
 * through DataGridControl before selection and scroll restore can work.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using static GARVELIO.MelveRel.Extend.ExtendMethodService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Modelib;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Property.Views;
using Ursa.Controls;
using GARVELIO.MelveRel.PubControl;

namespace GARVELIO.MelveRel.Property.ViewModels
{
    public class PropertyViewModel : BasePropertyItemViewModel
    {
        /// <summary>
        /// Item whose properties are shown. Show replaces it, and it is null after Show(null);
        /// GetDataItemSchemaProperty returns an empty list in that case.
        /// </summary>
        private DataItem MainData;
        /// <summary>
        /// Fetched once from DataAccessService on first use in GetSchemaPropertiesByConfig and then
        /// reused.
        /// </summary>
        private ICustomizationAccess customizationAccess;
        /// <summary>
        /// Editor list behind the current view. Show, Sort and an empty search rebuild it; a
        /// non-empty search filters it without replacing it.
        /// </summary>
        private List<GridEditor> tempDataSource;
        /// <summary>
        /// Item that last raised an editor change. ResetChangedPropertyData compares it with
        /// MainData to decide whether the remembered property still applies.
        /// </summary>
        private DataItem ChangedPropertyData; //刷新界面的属性Data
        /// <summary>
        /// Current visibility level. It must equal one of the VisivilityItems entries, because the
        /// builder's switch leaves the list empty for any other value.
        /// </summary>
        private string _controlVisibiltyFlag = "标准";
        private double _previousScrollPosition;
        /// <summary>
        /// Schema property id to reselect after the next rebuild. It stays empty when the change
        /// came from an item other than MainData.
        /// </summary>
        private string ChangedPropetyId = string.Empty;
        
        /// <summary>
        /// Schema property id of the row that was last visible when a change happened.
        /// RestoreScrollPositionAsync scrolls to that row when its estimated offset misses.
        /// </summary>
        private string FixedPropertyId = string.Empty;//刷新后的锚点属性Id

        /// <summary>
        /// Set only through DataGridControl. Selection restore, scroll restore and row lookup all
        /// need it, and most of them return early or do nothing while it is null.
        /// </summary>
        private DataGrid _dataGrid;

        /// <summary>
        /// Write-only so the view can hand over its grid. Nothing else in the class creates or
        /// finds the grid.
        /// </summary>
        public DataGrid DataGridControl
        {
            set
            {
                _dataGrid = value;
            }
        }

        /// <summary>
        /// Fixed key that identifies this panel.
        /// </summary>
        public override string Key
        {
            get
            {
                return "Property";
            }
        }

        /// <summary>
        /// Rebuilt as a new view on every refresh instead of being edited in place, so each rebuild
        /// starts with an empty GroupDescriptions list.
        /// </summary>
        private DataGridCollectionView datasource;
        public DataGridCollectionView DataSource
        {
            get { return datasource; }
            set { this.RaiseAndSetIfChanged(ref datasource, value); }
        }

        private GridEditor _SelectedPropertyData;
        public GridEditor SelectedPropertyData
        {
            get { return this._SelectedPropertyData; }
            set { this.RaiseAndSetIfChanged(ref this._SelectedPropertyData, value); }
        }

        private string searchText = null;
        /// <summary>
        /// Null and empty both mean no filter, both here and in GetDataItemSchemaProperty.
        /// </summary>
        public string SearchText
        {
            get { return this.searchText; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.searchText, value);
                // The filter runs on every set, even when the value has not changed.
                this.OnFilterDataSource();
            }
        }

        private bool isVisible = false;
        public bool IsVisible
        {
            get { return this.isVisible; }
            set { this.RaiseAndSetIfChanged(ref isVisible, value); }
        }
        /// <summary>
        /// Positions 0, 1 and 2 map to config levels 1, 2 and 3 in GetSchemaPropertiesByConfig; the
        /// third level also skips the saved overrides.
        /// </summary>
        public List<string> VisivilityItems { get; } = new List<string> { "标准", "专家", "所有" };
        public string Visibility
        {
            get => _controlVisibiltyFlag;
            set
            {
                // The whole panel is rebuilt only when the level really changes. The current
                // read-only flag is kept for the rebuild.
                if (_controlVisibiltyFlag != value)
                {
                    _controlVisibiltyFlag = value;
                    Show(MainData, this.IsReadOnly);
                }
            }
        }

        private bool isSortAZ = false;
        /// <summary>
        /// Shares the isSortAZ field with the builder, so a set value also controls grouping and
        /// ordering in Show, search and rebuilds, not only in Sort.
        /// </summary>
        public bool SortSelected
        {
            get { return this.isSortAZ; }

            set { this.RaiseAndSetIfChanged(ref isSortAZ, value); }
        }

        /// <summary>
        /// 属性设置命令
        /// </summary>
        public ReactiveCommand<Unit, Unit> PropertySetCommand { get; set; }

        /// <summary>
        /// 排序命令
        /// </summary>
        public ReactiveCommand<Unit, Unit> SortCommand { get; set; }

        /// <summary>
        /// Commands are created here; the panel stays hidden until Show receives a non-null item.
        /// </summary>
        public PropertyViewModel()
        {
            InitCommand();
        }

        private void InitCommand()
        {
            // Both commands run their handlers synchronously on the caller's thread.
            PropertySetCommand = ReactiveCommand.Create(PropertySetClickAsync);
            SortCommand = ReactiveCommand.Create(Sort);
        }

        #region 显示相关
        /// <summary>
        /// 绑定数据
        /// </summary>
        /// <param name="dataItem"></param>
        public override void Show(DataItem dataItem, bool readOnly)
        {
            // Both values are stored before the null check, so Show(null) also clears MainData.
            this.IsReadOnly = readOnly;
            MainData = dataItem;
            if (dataItem != null)
            {
                this.Caption = dataItem.Value;
                // The icon is requested at size 16 for the item's schema.
                this.Image = ProductImageService.Instance().GetImageBySchemaId(dataItem.SchemaId, 16);
                this.IsVisible = true;
                tempDataSource = GetDataItemSchemaProperty();
                DataSource = new DataGridCollectionView(tempDataSource);
                // With A–Z sorting on, the rows are left ungrouped so the name order applies
                // across the whole list.
                if (!isSortAZ)
                {
                    DataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
                }
                // Must run after MainData is replaced, so a remembered property from a different
                // item is dropped before SetCurrentProperty looks for it.
                ResetChangedPropertyData();
                SetCurrentProperty();
            }
            else
            {
                // Hiding only clears the flag; the previous DataSource stays assigned.
                this.IsVisible = false;
            }
        }

        /// <summary>
        /// 比对刷新的内部是否是当前元素的内部
        /// </summary>
        private void ResetChangedPropertyData()
        {
            // A change remembered for another item is discarded. For example, after editing item A
            // and then showing item B, B opens with no row preselected.
            if (ChangedPropertyData == null || ChangedPropertyData.Id != MainData.Id)
            {
                ChangedPropetyId = string.Empty;
            }
        }

        /// <summary>
        /// 设置当前属性
        /// </summary>
        private async void SetCurrentProperty()
        {
            // Nothing happens unless a change on the current item was recorded since the last
            // Show.
            if (this.tempDataSource?.Count > 0 && !string.IsNullOrEmpty(ChangedPropetyId))
            {
                GridEditor gridEditor = this.tempDataSource.Find(o => o.SchemaProperty.Id == ChangedPropetyId);
                if (gridEditor != null)
                {
                    SelectedPropertyData = gridEditor;
                    // Layout must finish first, so the selected row and the scroll viewer exist
                    // before the scroll offset is computed.
                    await Dispatcher.UIThread.InvokeAsync(() => _dataGrid.UpdateLayout(), DispatcherPriority.Background);
                    // Posted rather than awaited, so this method returns while the scroll restore
                    // is still queued at background priority.
                    Dispatcher.UIThread.Post(async () =>
                    {
                        await RestoreScrollPositionAsync();
                    }, DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// 回到刷新前的行位置
        /// </summary>
        private async Task RestoreScrollPositionAsync()
        {
            try
            {
                // Relies on the grid having picked up SelectedPropertyData as its selected item
                // through binding.
                if (_dataGrid?.SelectedItem == null) return;

                // The index comes from the full editor list, and it is used as a row count when
                // the offset is estimated.
                int selectedIndex = tempDataSource.IndexOf(_dataGrid.SelectedItem);
                if (selectedIndex < 0) return;

                // 在UI线程上执行
                await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    // The first ScrollViewer in the grid's visual tree is taken as the one that
                    // scrolls the rows.
                    var scrollViewer = _dataGrid.GetVisualDescendants()
                                                  .OfType<ScrollViewer>()
                                                  .FirstOrDefault();
                    if (scrollViewer != null)
                    {
                        double estimatedRowHeight = GetEstimatedRowHeight();
                        // For example, a selected index of 3 gives 3 × 70 = 210. A visible header
                        // of height 30 below raises the target to 240.
                        double targetOffset = selectedIndex * estimatedRowHeight;

                        var headerPresenter = _dataGrid.GetVisualDescendants()
                                                         .OfType<DataGridColumnHeadersPresenter>()
                                                         .FirstOrDefault();
                        // The offset is shifted by the header height only while the header is
                        // shown.
                        if (headerPresenter != null && headerPresenter.IsVisible)
                        {
                            targetOffset += headerPresenter.Bounds.Height;
                        }

                        scrollViewer.Offset = new Vector(0, targetOffset);

                        // The short delay lets the new offset apply before it is checked.
                        await Task.Delay(50);

                        // If the real offset is more than one estimated row height from the
                        // target, for example 240 asked and 100 reached, the code falls back to
                        // the stored anchor row.
                        if (Math.Abs(scrollViewer.Offset.Y - targetOffset) > estimatedRowHeight)
                        {
                            // Scrolls the row that was last visible at edit time into view, then
                            // sets the target offset again after a further short wait.
                            _dataGrid.ScrollIntoView(FindRowById(FixedPropertyId), null);
                            await Task.Delay(30);
                            scrollViewer.Offset = new Vector(0, targetOffset);
                        }
                    }
                }, DispatcherPriority.Render);
            }
            catch (Exception ex)
            {
                // Scroll failures are only written to the console, so a failed restore leaves the
                // current scroll position and selection as they are.
                Console.WriteLine($"RestoreScrollPosition error: {ex.Message}");
            }
        }

        /// <summary>
        /// 获取预估行高度
        /// </summary>
        /// <returns></returns>
        private double GetEstimatedRowHeight()
        {
            // Fixed estimate used by RestoreScrollPositionAsync for both the target offset and the
            // allowed miss.
            return 70; // 默认估计值
        }

        /// <summary>
        /// 控件查找
        /// </summary>
        /// <param name="dataId"></param>
        /// <returns></returns>
        public object FindRowById(string dataId)
        {
            // Searches whatever the grid is bound to, including a filtered view, and returns null
            // when there is no grid, no source or no id.
            if (_dataGrid?.ItemsSource == null || string.IsNullOrEmpty(dataId)) return null;

            foreach (var item in _dataGrid.ItemsSource)
            {
                if (item is GridEditor gridEditor && gridEditor.SchemaProperty.Id == dataId)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// 搜索
        /// </summary>
        private void OnFilterDataSource()
        {
            // An empty search rebuilds the full list from the schema, so rows removed by an
            // earlier filter come back.
            if (string.IsNullOrEmpty(searchText))
            {
                tempDataSource = GetDataItemSchemaProperty();
                DataSource = new DataGridCollectionView(tempDataSource);
            }
            else
            {
                // Filters the last list that was built, using a case-sensitive substring match on
                // the editor name; tempDataSource itself is left unchanged.
                List<GridEditor> gridEditors = tempDataSource?.FindAll(o =>
                {
                    return o.Name.Contains(searchText);
                });
                DataSource = new DataGridCollectionView(gridEditors);
            }
            // The new view starts with no groups, so only the A–Z flag decides whether the single
            // Group description is added.
            if (!isSortAZ)
            {
                DataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
            }
            else
            {
                DataSource.GroupDescriptions.Clear();
            }
        }

        /// <summary>
        /// 填充属性数据列表
        /// </summary>
        /// <returns></returns>
        private List<GridEditor> GetDataItemSchemaProperty()
        {
            // Maps a group caption to the id of a linked item. The last loop builds extra rows
            // from each entry, and a repeated caption replaces the earlier item.
            Dictionary<string, string> propertyCollection = new Dictionary<string, string>();
            List<GridEditor> source = new List<GridEditor>();
            if (MainData == null)
            {
                return source;
            }
            // Gives each group caption an ordinal in the order it is first met, which becomes
            // GridEditor.GroupIndex. For example, the model caption gets 0, the first additional
            // target 1 and the first linked item 2.
            Dictionary<string, int> propertyIndex = new Dictionary<string, int>();
            int index = 0;
            List<SchemaPropertyItem> schemaProperties;
            // The builder returns an empty list when the item's schema properties cannot be
            // resolved.
            if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, MainData.Id, out schemaProperties))
            {
                List<SchemaPropertyItem> sortproperties = new List<SchemaPropertyItem>();
                // The visibility level picks config 1, 2 or 3; the order of the returned list
                // becomes the row order unless A–Z sorting is on.
                switch (_controlVisibiltyFlag)
                {
                    case "标准":
                        sortproperties = GetSchemaPropertiesByConfig(MainData, schemaProperties, 1);
                        break;
                    case "专家":
                        sortproperties = GetSchemaPropertiesByConfig(MainData, schemaProperties, 2);
                        break;
                    case "所有":
                        sortproperties = GetSchemaPropertiesByConfig(MainData, schemaProperties, 3);
                        break;
                }
                // Saved per-schema overrides can then add or remove properties from the chosen
                // list; for the third level nothing changes.
                SetPropertyVisibleByConfig(schemaProperties, sortproperties);
                // Ordinal comparison on display names; the grouped order from the configuration is
                // dropped.
                if (isSortAZ)
                {
                    sortproperties.Sort((x, y) => string.Compare(x.NameAs, y.NameAs));
                }
                foreach (SchemaPropertyItem schemaProperty in sortproperties)
                {
                    // The search filter is applied here as well as in OnFilterDataSource, so a
                    // rebuild during a search yields only matching rows.
                    if (string.IsNullOrEmpty(searchText) || schemaProperty.NameAs.Contains(searchText))
                    {
                        DataProperty dataProperty = MainData.DataProperties.Find(o => o.SchemaId == schemaProperty.Id);
                        // A missing value is created from the schema default and added to
                        // MainData, so building the list fills in the model's property collection.
                        if (dataProperty == null)
                        {
                            dataProperty = new DataProperty
                            {
                                Id = Guid.NewGuid().ToString(),
                                SchemaId = schemaProperty.Id,
                                OwnerId = MainData.Id,
                                State = schemaProperty.State,
                                Value = schemaProperty.DefaultValue
                            };
                            MainData.DataProperties.Add(dataProperty);
                        }
                        // Properties without a control type get no row, even though a value may
                        // have been added for them just above.
                        if (schemaProperty != null && !string.IsNullOrEmpty(schemaProperty.Control.ControlType))
                        {
                            string groupCaption = MainData.GetModelCaption();
                            string defounlGroup = groupCaption;//用于属性编辑器的默认分组
                            string additionalTargetCaption = "";
                            // Every row of the main item registers the model caption, so that
                            // group takes the first ordinal.
                            if (!propertyIndex.ContainsKey(groupCaption))
                            {
                                propertyIndex[groupCaption] = index;
                                index++;
                            }
                            // A property with an additional target that resolves is grouped under
                            // the target's display name and passes that name to the editor
                            // factory.
                            if (!string.IsNullOrEmpty(schemaProperty.AdditionalTarget))
                            {
                                SchemaPropertyItem AdditionalTargetItem = schemaProperties.Find(o => o.Id == schemaProperty.AdditionalTarget);
                                if (AdditionalTargetItem != null)
                                {
                                    groupCaption = AdditionalTargetItem.NameAs;
                                    additionalTargetCaption = AdditionalTargetItem.NameAs;
                                    if (!propertyIndex.ContainsKey(groupCaption))
                                    {
                                        propertyIndex[groupCaption] = index;
                                        index++;
                                    }
                                }
                            }
                            string propertyValue = dataProperty?.Value;
                            GridEditor gridEditor = GridEditorManager.Instance().GetEditorInstance(schemaProperty.Id, schemaProperty.Control.ControlType, additionalTargetCaption);
                            if (gridEditor != null)
                            {
                                // Removing before adding keeps the handler attached at most once
                                // if the factory returns an editor object that already had it.
                                gridEditor.PropertyChanged -= RefreshCurrentProperty;
                                gridEditor.PropertyChanged += RefreshCurrentProperty;
                                gridEditor.Init(MainData, dataProperty, schemaProperty, null);
                                // In A–Z mode every main-item row shares the model caption, so
                                // additional-target groups are not used.
                                gridEditor.Group = isSortAZ ? defounlGroup : groupCaption;
                                int _pIndex;
                                if (propertyIndex.TryGetValue(gridEditor.Group, out _pIndex))
                                {
                                    gridEditor.GroupIndex = _pIndex;
                                }
                                //属性编辑器 未做修改信息执行类时，保持UI类设置
                                if (this.IsReadOnly)
                                {
                                    gridEditor.ReadOnly = true;
                                }
                                else
                                {
                                    // An editable panel follows each property's own read-only
                                    // setting, while a read-only panel forces every row to
                                    // read-only.
                                    gridEditor.ReadOnly = schemaProperty.Control.IsReadOnly;
                                }
                                //设置默认值
                                gridEditor.InitDefaultValue();    
                                source.Add(gridEditor);
                            }
                        }
                    }
                }

                //获取对象属性中定义的关联属性。
                foreach (SchemaPropertyItem item2 in schemaProperties.FindAll(o => o.Control.Visblity != 0 && o.IsAdditional).ToList())
                {
                    // Runs once for each additional property whose control visibility is not 0,
                    // whatever the visibility level is.
                    var dataProperty = MainData.DataProperties.Find(o => o.SchemaId == item2.Id);
                    // A stored value is treated as the id of one linked item. The property's
                    // display name becomes the group caption when that id resolves.
                    if (!string.IsNullOrEmpty(dataProperty?.Value))
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var mainData))
                        {
                            propertyCollection[item2.NameAs] = dataProperty.Value;

                            if (!propertyIndex.ContainsKey(item2.NameAs))
                            {
                                propertyIndex[item2.NameAs] = index;
                                index++;
                            }
                        }
                    }
                    else
                    {
                        // With no stored value, the real value is requested from the data-property
                        // service and read as a ';'-separated list of item ids.
                        if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess dataPropertyAccess))
                        {
                            string propertyValue = dataPropertyAccess.GetRealValueOfProperty(MainData, item2);
                            if (!string.IsNullOrEmpty(propertyValue))
                            {
                                string[] referenceData = propertyValue.ToListBySplit(';');
                                // Counts positions in the id list, including ids that do not
                                // resolve, so it can tell the first connector end from the later
                                // ones.
                                int _index = 0;
                                foreach (string propertyId in referenceData)
                                {
                                    DataItem dataItem;
                                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, propertyId, out dataItem))
                                    {
                                        DataProperty propertyTypeProperty;
                                        if (dataItem.TryGetDataProperty("type", out propertyTypeProperty))
                                        {
                                            DataItem propertyType;
                                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, propertyTypeProperty.Value, out propertyType))
                                            {
                                                // An item with a resolvable "type" property is
                                                // captioned with the type's value and its own value,
                                                // so two items with the same type and value share
                                                // one caption.
                                                string caption = $"{propertyType.Value}关联端 ({dataItem.Value})";
                                                propertyCollection[caption] = dataItem.Id;

                                                if (!propertyIndex.ContainsKey(caption))
                                                {
                                                    propertyIndex[caption] = index;
                                                    index++;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            DataProperty roleTypeProperty;
                                            if (dataItem.TryGetDataProperty("role", out roleTypeProperty))
                                            {
                                                string caption = "连接器端A";
                                                // For example, with value "x;y" the end x is
                                                // captioned A and y is captioned B; a third end also
                                                // gets the B caption and replaces y in the
                                                // dictionary.
                                                if (_index > 0)
                                                {
                                                    caption = "连接器端B";
                                                }
                                                propertyCollection[caption] = dataItem.Id;

                                                if (!propertyIndex.ContainsKey(caption))
                                                {
                                                    propertyIndex[caption] = index;
                                                    index++;
                                                }
                                            }
                                        }
                                    }
                                    // Advances for every id, whether or not it resolved, so the
                                    // A/B choice follows list position.
                                    _index++;
                                }
                            }
                        }
                    }
                }
                // Each linked item contributes its own schema properties under the caption
                // collected above.
                foreach (KeyValuePair<string, string> keyValuePair in propertyCollection)
                {
                    DataItem dataitem;
                    List<SchemaPropertyItem> dataSchemaProperties;
                    // Linked items whose schema properties cannot be resolved are skipped.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, keyValuePair.Value, out dataitem) && SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, dataitem.Id, out dataSchemaProperties))
                    {
                        List<SchemaPropertyItem> results = new List<SchemaPropertyItem>();
                        switch (_controlVisibiltyFlag)
                        {
                            case "标准":
                                results = GetSchemaPropertiesByConfig(dataitem, dataSchemaProperties, 1);
                                break;
                            case "专家":
                                results = GetSchemaPropertiesByConfig(dataitem, dataSchemaProperties, 2);
                                break;
                            case "所有":
                                results = GetSchemaPropertiesByConfig(dataitem, dataSchemaProperties, 3);
                                break;
                        }
                        // The saved overrides are still looked up by MainData's schema id, not by
                        // the linked item's schema.
                        SetPropertyVisibleByConfig(dataSchemaProperties, results);
                        if (isSortAZ)
                        {
                            results.Sort((x, y) => string.Compare(x.NameAs, y.NameAs));
                        }
                        foreach (SchemaPropertyItem schemaProperty in results)
                        {
                            DataProperty datapropertyItem = dataitem.DataProperties.Find(o => o.SchemaId == schemaProperty.Id);
                            // As for the main item, a missing value is created and added to the
                            // linked item, here with state 0.
                            if (datapropertyItem == null)
                            {
                                datapropertyItem = new DataProperty
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    SchemaId = schemaProperty.Id,
                                    OwnerId = dataitem.Id,
                                    State = 0,
                                    Value = schemaProperty.DefaultValue,
                                };
                                dataitem.DataProperties.Add(datapropertyItem);
                            }
                            if (schemaProperty != null && !string.IsNullOrEmpty(schemaProperty.Control.ControlType))
                            {
                                string propertyValue = datapropertyItem?.Value;
                                GridEditor gridEditor = GridEditorManager.Instance().GetEditorInstance(schemaProperty.Id, schemaProperty.Control.ControlType, keyValuePair.Key);
                                if (gridEditor != null)
                                {
                                    gridEditor.Init(dataitem, datapropertyItem, schemaProperty, null);
                                    // Linked-item rows are grouped by their caption in both sorted
                                    // and unsorted mode.
                                    gridEditor.Group = keyValuePair.Key;
                                    int _pIndex;
                                    if (propertyIndex.TryGetValue(gridEditor.Group, out _pIndex))
                                    {
                                        gridEditor.GroupIndex = _pIndex;
                                    }
                                    // These rows take the panel's read-only flag directly, without
                                    // the property's own read-only setting.
                                    gridEditor.ReadOnly = this.IsReadOnly;
                                    //设置默认值
                                    gridEditor.InitDefaultValue();    
                                    source.Add(gridEditor);
                                }
                            }
                        }
                    }
                }
            }
            return source;
        }

        /// <summary>
        /// 更新当前属性
        /// </summary>
        /// <param name="data"></param>
        /// <param name="propertyItem"></param>
        private void RefreshCurrentProperty(DataItem data, SchemaPropertyItem propertyItem)
        {
            // Called when an editor of the main item reports a change; the next Show uses what is
            // recorded here.
            this.ChangedPropertyData = data;
            // The property id is kept only for changes on the shown item; otherwise it is cleared,
            // so no row is reselected.
            this.ChangedPropetyId = data.Id == MainData?.Id ? propertyItem.Id : string.Empty;

            //锚点状态获取及存储
            DataGridRow realLastRow = GetLastVisibleRow();
            // The anchor is captured at change time, before any rebuild moves the rows.
            if (realLastRow != null)
            {
                // The row's data context is read as a GridEditor to get its schema property id.
                FixedPropertyId = (realLastRow.DataContext as GridEditor).SchemaProperty.Id;
            }
        }

        /// <summary>
        /// 获取真实可见的最后一行
        /// </summary>
        /// <returns></returns>
        public DataGridRow GetLastVisibleRow()
        {
            // Returns null without a grid, or when no realized row overlaps the area below the
            // header.
            if (_dataGrid == null) return null;

            DataGridRow lastVisibleRow = null;
            double maxVisibleBottom = double.MinValue;

            // Only rows that exist in the visual tree are checked, so rows the grid has not
            // created are never returned.
            foreach (var row in _dataGrid.GetVisualDescendants().OfType<DataGridRow>())
            {
                if (!row.IsVisible) continue;

                // 转换到DataGrid坐标系
                var transform = row.TransformToVisual(_dataGrid);
                // Rows that cannot be mapped into the grid's coordinates are skipped.
                if (!transform.HasValue) continue;

                Point rowPositionInDataGrid = transform.Value.Transform(new Point(0, 0));
                // For example, a row at y = 280 with height 40 spans 280–320. With a 30-high
                // header in a 300-high grid, the visible area is 30–300, so the row overlaps and
                // its bottom of 320 is a candidate.
                var rowRect = new Rect(rowPositionInDataGrid, row.Bounds.Size);

                // 获取DataGrid的可见区域（减去列头）
                var visibleBounds = GetDataGridVisibleBounds();

                // 检查行是否与可见区域相交
                if (visibleBounds.Intersects(rowRect))
                {
                    // 计算行底部位置
                    double rowBottom = rowPositionInDataGrid.Y + row.Bounds.Height;

                    // 更新最后一行
                    if (rowBottom > maxVisibleBottom)
                    {
                        maxVisibleBottom = rowBottom;
                        lastVisibleRow = row;
                    }
                }
            }

            return lastVisibleRow;
        }

        /// <summary>
        /// 获取DataGrid的可见区域（减去列头高度）
        /// </summary>
        /// <returns></returns>
        private Rect GetDataGridVisibleBounds()
        {
            // 获取列头高度
            double headerHeight = 0;
            // The header height is measured again for each call, so changes to header visibility
            // are picked up.
            var headerPresenter = _dataGrid.GetVisualDescendants()
                                          .OfType<DataGridColumnHeadersPresenter>()
                                          .FirstOrDefault();

            if (headerPresenter != null && headerPresenter.IsVisible)
            {
                headerHeight = headerPresenter.Bounds.Height;
            }

            // 可见区域高度 = DataGrid高度 - 列头高度
            return new Rect(0, headerHeight, _dataGrid.Bounds.Width, _dataGrid.Bounds.Height - headerHeight);
        }
        #endregion

        #region 排序
        /// <summary>
        /// 根据可见性配置调整属性
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="sortproperties"></param>
        private void SetPropertyVisibleByConfig(List<SchemaPropertyItem> properties, List<SchemaPropertyItem> sortproperties)
        {
            // The third level shows everything the configuration allows, so saved overrides are
            // not applied.
            if (_controlVisibiltyFlag == "所有")
            {
                return;
            }
            // Holds saved levels only for overrides whose property id is in the given schema list.
            // A duplicate id throws on Add before the list is changed, and the catch leaves the
            // list as it was.
            Dictionary<string, int> dataDic = new Dictionary<string, int>();
            try
            {
                VisibilityConfigerItem visibilityConfigerItem = null;
                // Overrides are stored per schema id, in the list held by the configuration view's
                // shared instance.
                visibilityConfigerItem = PropertyVisibilityConfigerView.Instance().VisibilityConfigerItems.Find(o => o.Key == this.MainData.SchemaId);
                if (visibilityConfigerItem != null)
                {
                    foreach (VisibilityEntity item in visibilityConfigerItem.VisibilityEntities)
                    {
                        SchemaPropertyItem schmaItem = properties.Find(m => m.Id == item.Id);
                        if (schmaItem != null)
                        {
                            dataDic.Add(schmaItem.Id, item.Visibility);
                        }
                    }
                    if (dataDic.Count > 0)
                    {
                        bool isExist = false;
                        SchemaPropertyItem a = null;
                        foreach (KeyValuePair<string, int> kvp in dataDic)
                        {
                            // Checks whether the property is in the chosen list. The property
                            // object is then fetched from the full list, so Add and Remove work on
                            // the same instance.
                            isExist = sortproperties.Exists(o => o.Id == kvp.Key);
                            a = properties.Find(o => o.Id == kvp.Key);

                            switch (_controlVisibiltyFlag)
                            {
                                case "标准":
                                    // For the first level only a saved value of 1 keeps the
                                    // property; added properties go at the end of the list. For
                                    // example, saved {p1:1, p2:2} adds p1 if missing and removes
                                    // p2 if present.
                                    if (kvp.Value == 1)
                                    {
                                        if (isExist)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            sortproperties.Add(a);
                                        }
                                    }
                                    else
                                    {
                                        if (isExist)
                                        {
                                            sortproperties.Remove(a);
                                        }
                                    }
                                    break;
                                case "专家":
                                    // For the second level saved values 1 and 2 keep the property,
                                    // and any other value removes it.
                                    if (kvp.Value == 1 || kvp.Value == 2)
                                    {
                                        if (isExist)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            sortproperties.Add(a);
                                        }
                                    }
                                    else
                                    {
                                        if (isExist)
                                        {
                                            sortproperties.Remove(a);
                                        }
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
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Returns the properties allowed at the given config level (1, 2 or 3), in the order set
        /// by the customization dictionary. Each dictionary value is the highest level at which
        /// that property id appears.
        /// </summary>
        private List<SchemaPropertyItem> GetSchemaPropertiesByConfig(DataItem data, List<SchemaPropertyItem> properties, int config)
        {
            List<SchemaPropertyItem> standardProperties = new List<SchemaPropertyItem>();

            // The service is fetched lazily, and the call that follows assumes the lookup filled
            // it.
            if (customizationAccess == null)
            {
                DataAccessService.GetProxy().GetService(out customizationAccess);//获取自定义属性定义
            }
            Dictionary<string, int> dicApplyPropertyDataDic = customizationAccess.GetStandardAndExpertConfig(data.SchemaId);//数据 属性字典

            // When the schema has no configuration of its own, the configuration of its inherent
            // parent meta class is used instead.
            if (dicApplyPropertyDataDic.Count == 0)
            {
                //获取当前状态对象的父类、同构/异构的标准属性定义
                SchemaDataItem parentSchema;
                SchemaDataItem[] schemas;
                if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, data.SchemaId, out parentSchema, out schemas) && parentSchema != null)
                {
                    dicApplyPropertyDataDic = customizationAccess.GetStandardAndExpertConfig(parentSchema.Id);
                }
            }

            //不一致，取多出来的(暂时兼容读取)
            List<SchemaPropertyItem> schemaProperty;
            // When the item has more or fewer actual properties than configured entries, each
            // unconfigured property is added with its control visibility as its level.
            if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, data.Id, out schemaProperty) && schemaProperty.Count != dicApplyPropertyDataDic.Count)
            {
                foreach (SchemaPropertyItem item in schemaProperty.FindAll(o => !dicApplyPropertyDataDic.ContainsKey(o.Id)))
                {
                    dicApplyPropertyDataDic[item.Id] = item.Control.Visblity;
                }
            }
            if (dicApplyPropertyDataDic.Count > 0)
            {
                // For levels 1 and 2, a property is kept when its level is between 1 and the
                // config value. For example, at config 2 with {p1:1, p2:3, p3:2}, p1 and p3 are
                // kept and p2 is dropped.
                if (config == 1 || config == 2)
                {
                    foreach (var item in properties)
                    {
                        int value;
                        // Properties missing from the dictionary, and those with level 0, are
                        // never kept for levels 1 and 2.
                        if (dicApplyPropertyDataDic.TryGetValue(item.Id, out value) && value > 0 && value <= config)
                        {
                            standardProperties.Add(item);
                        }
                    }
                }
                else
                {
                    // The third level ignores the dictionary values and keeps every property whose
                    // control visibility is not 0.
                    standardProperties = properties.FindAll(o => o.Control.Visblity != 0).ToList();
                }
            }
            else
            {
                // Without any configuration, the control visibility value alone decides: 1 for the
                // first level, 1 or 2 for the second, and any non-zero value for the third.
                switch (config)
                {
                    case 1:
                        standardProperties = properties.FindAll(o => o.Control.Visblity == 1).ToList();
                        break;
                    case 2:
                        standardProperties = properties.FindAll(o => o.Control.Visblity == 1 || o.Control.Visblity == 2).ToList();
                        break;
                    default:
                        standardProperties = properties.FindAll(o => o.Control.Visblity != 0).ToList();
                        break;
                }
            }
            // Orders the result by each id's position in the dictionary's key sequence. Ids not
            // found sort last, and OrderBy is stable, so they keep their input order.
            return standardProperties.OrderBy(a =>
            {
                int valueToReturn = 0;
                // Copies the keys into an array for each property, so the sort costs grow with
                // both list sizes.
                valueToReturn = Array.IndexOf(dicApplyPropertyDataDic.Keys.ToArray(), a.Id);
                if (valueToReturn == -1)
                {
                    return int.MaxValue;
                }
                return valueToReturn;
            }).ToList();
        }
        #endregion

        #region 属性显示
        /// <summary>
        /// 排序
        /// </summary>
        private void Sort()
        {
            // Sorting reorders the existing list by editor name, so any filtered or earlier row
            // set is kept and only ungrouped.
            if (SortSelected)
            {
                // Culture-sensitive comparison on Name, which can order rows differently from the
                // ordinal NameAs sort used during a rebuild.
                this.tempDataSource.Sort((a, b) => a.Name.CompareTo(b.Name));
                DataSource = new DataGridCollectionView(tempDataSource);
                DataSource.GroupDescriptions.Clear();
            }
            else
            {
                // Turning sorting off rebuilds from the schema, restoring the configured order and
                // grouping.
                this.tempDataSource = GetDataItemSchemaProperty();
                DataSource = new DataGridCollectionView(tempDataSource);
                DataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
            }
        }

        /// <summary>
        /// 打开属性配置view
        /// </summary>
        private void PropertySetClickAsync()
        {
            try
            {
                // Throws when MainData is null; the catch below logs the error to the console and
                // no dialog opens.
                PropertyConfigViewModel viewModel = new PropertyConfigViewModel();
                viewModel.InitData(MainData.Id);

                // Saving happens only through this event, when the dialog reports a changed
                // configuration.
                viewModel.SchameConfigChanged += SaveSchameConfigDataToXml;

                PropertyConfigView propertyConfigView = new PropertyConfigView(viewModel);

                // The dialog's task is not awaited, so the method returns while the dialog is
                // open. The owner is the main window on a classic desktop lifetime, and null
                // otherwise.
                propertyConfigView.ShowDialog<Ursa.Controls.DialogResult>(Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null);
            }
            catch (Exception ex)
            {
                Console.WriteLine("PropertySetClick()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 字典写入配置文件
        /// </summary>
        /// <param name="DicValue"></param>
        private void SaveSchameConfigDataToXml(object DicValue)
        {
            try
            {
                // Expects a map from property id to visibility level. Null, any other type, or an
                // empty map returns at once without a refresh.
                Dictionary<string, int> dataDic = DicValue as Dictionary<string, int>;
                if (dataDic == null || dataDic?.Count == 0)
                {
                    return;
                }
                VisibilityConfigerItem visibilityConfigerItem = null;
                // A schema that already has saved overrides is updated in place; otherwise a new
                // entry for the schema is added.
                visibilityConfigerItem = PropertyVisibilityConfigerView.Instance().VisibilityConfigerItems?.Find(o => o.Key == this.MainData.SchemaId);
                if (visibilityConfigerItem != null)
                {
                    List<string> ids = new List<string>();
                    foreach (VisibilityEntity item in visibilityConfigerItem.VisibilityEntities)
                    {
                        ids.Add(item.Id);
                    }

                    // Saved ids that are missing from the new map are removed, so the stored entry
                    // ends up holding exactly the new map's ids.
                    IEnumerable<string> except = ids.Except(dataDic.Keys.ToList());
                    if (except != null && except.Count() > 0)
                    {
                        // ToList runs the deferred Except before the loop starts. Without it,
                        // removing from ids inside the loop would change the sequence while it is
                        // being read.
                        foreach (string exceptDataId in except.ToList())
                        {
                            VisibilityEntity dataItem = visibilityConfigerItem.VisibilityEntities.Find(o => o.Id == exceptDataId);
                            if (dataItem != null)
                            {
                                visibilityConfigerItem.VisibilityEntities.Remove(dataItem);
                                ids.Remove(dataItem.Id);
                            }
                        }
                    }
                    // Existing ids get their level overwritten and new ids are appended. For
                    // example, saved {a:1, b:2} and new {b:1, c:2} give {b:1, c:2}.
                    foreach (var item in dataDic)
                    {
                        if (ids.Contains(item.Key))
                        {
                            visibilityConfigerItem.VisibilityEntities.Find(m => m.Id == item.Key).Visibility = item.Value;
                        }
                        else
                        {
                            visibilityConfigerItem.VisibilityEntities.Add(new VisibilityEntity() { Id = item.Key, Visibility = item.Value });
                        }
                    }
                }
                else
                {
                    // The new entry is added to the shared list directly, without the null check
                    // used in the lookup above.
                    List<VisibilityEntity> schameConfigInfoEntities = new List<VisibilityEntity>();
                    foreach (KeyValuePair<string, int> item in dataDic)
                    {
                        schameConfigInfoEntities.Add(new VisibilityEntity() { Id = item.Key, Visibility = item.Value });
                    }
                    VisibilityConfigerItem newConfiger = new VisibilityConfigerItem
                    {
                        Key = this.MainData.SchemaId,
                        VisibilityEntities = schameConfigInfoEntities
                    };
                    PropertyVisibilityConfigerView.Instance().VisibilityConfigerItems.Add(newConfiger);
                }

                // The panel is rebuilt after saving, keeping the read-only state it had before.
                this.Show(MainData, this.IsReadOnly);
            }
            catch (Exception ex)
            {
                Console.WriteLine("SaveSchameConfigDataToXml(object DicValue)异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 获取当前滚动条位置
        /// </summary>
        private double GetCurrentScrollPosition()
        {
            // Reads the grid's vertical scroll bar value, or 0 when no scroll bar is found.
            var scrollBar = GetScrollBar();
            return scrollBar?.Value ?? 0;
        }

        /// <summary>
        /// 获取垂直滚动条
        /// </summary>
        /// <returns></returns>
        private ScrollBar GetScrollBar()
        {
            ScrollBar horizontalScrollBar = null;
            // Needs a non-null grid; the scroll bars are collected from the grid's visual tree.
            var scrollBars = _dataGrid.GetVisualDescendants()
                                             .OfType<ScrollBar>()
                                             .Where(sb => sb.Orientation == Orientation.Vertical).ToList();
            if (scrollBars?.Count > 0)
            {
                // When more than one vertical scroll bar exists, the last one in visual-tree order
                // is used.
                horizontalScrollBar = scrollBars.LastOrDefault();
            }
            return horizontalScrollBar;
        }

        #endregion
    }
}
