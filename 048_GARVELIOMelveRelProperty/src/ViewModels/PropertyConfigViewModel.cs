/*
 * Lets the user change the visibility value of each property in the selected element's schema, and
 * reports how the values differ from the schema's own values when the user confirms. InitData runs
 * in a fixed order: it loads the element, fills DefaultSchemaDic from the schema and builds
 * ListProperties, applies the stored customization config and then the
 * PropertyVisibilityConfigerView cache on top, and finally copies the list into the grid source.
 * Checkbox edits change ListProperties and record values in ChangedSchemaDic. OK reconciles that
 * dictionary against the defaults and raises SchameConfigChanged with it, Cancel clears it, and
 * Reset clears it and reloads. The search text only filters what the grid shows and leaves
 * ListProperties as it is.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Media.Imaging;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.Property.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace GARVELIO.MelveRel.Property.ViewModels
{
    /// <summary>
    /// 任务设置控件viewModel
    /// </summary>
    /// <summary>
    /// 属性配置确定后，携带改动的语义属性字典
    /// </summary>
    public delegate void SchameConfigChangedHandle(object dicValue);

    /// <summary>
    /// Keeps two dictionaries keyed by property id: DefaultSchemaDic holds the schema's own
    /// visibility for each listed-visible property, and ChangedSchemaDic holds edited values, which
    /// are reconciled against the defaults on OK. isClickReset stays true after Reset until an edit
    /// or a reconciliation finds a change, and on OK it decides whether the cached per-schema
    /// configuration is dropped. InitData sets currentDataId and currentSchemaID, and Reset, the
    /// cache lookups and OK reuse them.
    /// </summary>
    public class PropertyConfigViewModel : ViewModelBase
    {
        #region Fileds
        /// <summary>
        /// 修改后字典
        /// </summary>
        Dictionary<string, int> ChangedSchemaDic;
        /// <summary>
        /// 原设置字典
        /// </summary>
        Dictionary<string, int> DefaultSchemaDic;
        /// <summary>
        /// 属性列表
        /// </summary>
        List<PropertyVisibleItem> ListProperties;
        /// <summary>
        /// 是否点击重置
        /// </summary>
        bool isClickReset;
        #endregion
        #region Properties
        /// <summary>
        /// 当前schemaId
        /// </summary>
        string currentSchemaID = string.Empty;
        /// <summary>
        /// 元素本身Id
        /// </summary>
        private string currentDataId = string.Empty;
        /// <summary>
        /// 标题栏
        /// </summary>
        private TitleViewModel titleViewModel = new TitleViewModel();
        /// <summary>
        /// 标题栏
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }

        private ObservableCollection<PropertyVisibleItem> _DataGridPropertyDataSource;
        /// <summary>
        /// 属性列表界面数据源
        /// </summary>
        public ObservableCollection<PropertyVisibleItem> DataGridPropertyDataSource
        {
            get => _DataGridPropertyDataSource;
            set => this.RaiseAndSetIfChanged(ref _DataGridPropertyDataSource, value);
        }
        private PropertyVisibleItem _SelectPropertyData;
        /// <summary>
        /// 属性列表界面数据源当前行选中项
        /// </summary>
        public PropertyVisibleItem SelectPropertyData
        {
            get => _SelectPropertyData;
            set => this.RaiseAndSetIfChanged(ref _SelectPropertyData, value);
        }
        private string _SearchText;
        /// <summary>
        /// 属性搜索输入框
        /// </summary>
        public string SearchText
        {
            get => _SearchText;
            set
            {
                this.RaiseAndSetIfChanged(ref _SearchText, value);
                // Filtering runs on every assignment, after the change notification, even when the
                // text is unchanged, because this call sits outside RaiseAndSetIfChanged.
                SerarchTxtChanged();
            }
        }
        /// <summary>
        /// 重置命令
        /// </summary>
        public ReactiveCommand<Unit, Unit> ResetCommand { get; set; }
        /// <summary>
        /// BtnOkClick raises this with the ChangedSchemaDic instance itself, so a handler that
        /// keeps the reference will see later Clear calls from Cancel or Reset.
        /// </summary>
        public event SchameConfigChangedHandle SchameConfigChanged;
        #endregion

        #region Constructor
        /// <summary>
        /// 构造函数
        /// </summary>
        public PropertyConfigViewModel()
        {
            // The title and command are set up first; the dictionaries and grid source stay empty,
            // and ListProperties stays null, until InitData runs.
            InitTitle();
            InitCommand();
            ChangedSchemaDic = new Dictionary<string, int>();
            DefaultSchemaDic = new Dictionary<string, int>();
            _DataGridPropertyDataSource = new ObservableCollection<PropertyVisibleItem>();
        }
        #endregion

        #region Init
        private void InitTitle()
        {
            try
            {
                // Title and description are assigned before the bitmap is loaded, so if the image
                // file cannot be read they are kept and only the image stays unset; the exception
                // is logged, not rethrown.
                TitleViewModel.Title = "自定义属性";
                TitleViewModel.Description = "自定义属性描述";
                TitleViewModel.Image = new Bitmap("Images/Assets/L_属性.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine("InitTitle()异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 初始化命令
        /// </summary>
        private void InitCommand()
        {
            // ResetBtnClick reloads the list for the same element through currentDataId.
            ResetCommand = ReactiveCommand.Create(ResetBtnClick);
        }
        #endregion

        #region public method
        /// <summary>
        /// 根据当前所选元素id初始化属性配置
        /// </summary>
        /// <param name="dataId"></param>
        public void InitData(string dataId)
        {
            try
            {
                //获取元素
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out var dataItem))
                {
                    // If the id is not found, nothing changes and the grid keeps the previous
                    // element's rows.
                    currentDataId = dataItem.Id;
                    // The schema id must be stored before the steps below, because both
                    // InitListData and SetDataVisiblityByConfig look up configuration by it. If
                    // the schema properties are not found, these two fields are updated but the
                    // list and grid are not.
                    currentSchemaID = dataItem.SchemaId;
                    //获取元素所属schema的原始数据
                    if (SingleApp.Instance().CurrentWork.TryGetActualSchemaProperty(dataId, out var propertyList))
                    {
                        //初始化默认的数据
                        InitDefaultDataDic(propertyList);
                        //初始化列表界面的数据源
                        InitListData(propertyList);
                        //根据配置文件显示列表界面的数据
                        SetDataVisiblityByConfig(ListProperties);
                        //刷新界面数据
                        RefreshDataGridDataSource();
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure in the chain is only logged, and state that was already rebuilt,
                // such as a new DefaultSchemaDic, stays as it is.
                Console.WriteLine("InitData(string dataId)异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 初始化默认的属性的可见性
        /// </summary>
        /// <param name="propertyItems"></param>
        private void InitDefaultDataDic(List<SchemaPropertyItem> propertyItems)
        {
            //过滤掉不可见的
            DefaultSchemaDic = new Dictionary<string, int>();
            // Only properties whose Control.Visblity lies in 1..8 get a default. Other properties
            // never appear in DefaultSchemaDic, so RefreshChangedSchemaDic skips them.
            var ListVisibleData = propertyItems.FindAll(o => o.Control.Visblity > 0 && o.Control.Visblity <= 8);
            foreach (var item in ListVisibleData)
            {
                // Empty ids are skipped, and when an id repeats, the first property's value wins.
                if (!string.IsNullOrEmpty(item.Id) && !DefaultSchemaDic.Keys.Contains(item.Id))
                {
                    DefaultSchemaDic.Add(item.Id, item.Control.Visblity);
                }
            }
        }
        /// <summary>
        /// 初始化任务设置列表界面的数据源
        /// </summary>
        /// <param name="propertyItems">schema属性</param>
        ///
        private void InitListData(List<SchemaPropertyItem> propertyItems)
        {
            try
            {
                // A fresh list is built on each call, so earlier edits to VisibleNum are
                // discarded. Every schema property is listed, including those with no default
                // entry.
                ListProperties = new List<PropertyVisibleItem>();
                if (propertyItems?.Count > 0)
                {
                    foreach (var item in propertyItems)
                    {
                        ListProperties.Add(new PropertyVisibleItem()
                        {
                            ItemID = item.Id,
                            VisibleNum = (int)item.Control?.Visblity,
                            NameAs = item.NameAs
                        });
                    }
                }
                // If the customization service cannot be obtained, the method stops here and the
                // list keeps the schema's own values and order.
                var result = DataAccessService.GetProxy().GetService(out ICustomizationAccess customizationAccess);
                if (result == false) return;
                //读取自动添加的配置
                var dicConfig = customizationAccess.GetStandardAndExpertConfig(currentSchemaID);
                if (dicConfig.Count > 0)
                {
                    var ListconfigIds = new List<string>();
                    foreach (var configItem in dicConfig)
                    {
                        ListconfigIds.Add(configItem.Key);
                        var property = ListProperties.Find(o => o.ItemID == configItem.Key);
                        if (property != null)
                        {
                            property.VisibleNum = configItem.Value;
                        }
                    }

                    //设置列表排序
                    ListProperties = ListProperties.OrderBy(a =>
                    {
                        // Properties named in the config come first, in the config's enumeration
                        // order, and the rest follow with key int.MaxValue; because OrderBy is
                        // stable, the rest keep their schema order. E.g. config keys [c, a] and
                        // list [a, b, c] give keys a=1, b=MaxValue, c=0, so the result is c, a, b.
                        var index = 0;
                        index = Array.IndexOf(ListconfigIds.ToArray(), a.ItemID);
                        if (index == -1) { return int.MaxValue; }
                        return index;
                    }).ToList();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("InitListData(List<SchemaPropertyItem> propertyItems)异常:" + e.Message);
            }

        }
        /// <summary>
        /// 设置属性显示的可见性
        /// </summary>
        private void SetDataVisiblityByConfig(List<PropertyVisibleItem> ListData)
        {
            try
            {
                //读取界面根的配置
                var visibilityConfigerItems = PropertyVisibilityConfigerView.Instance().VisibilityConfigerItems;
                // The cache entry is matched on currentSchemaID. Its values are applied after the
                // stored config and so take precedence over it.
                var visibilityConfigerItem = PropertyVisibilityConfigerView.Instance().VisibilityConfigerItems.Find(o => o.Key == currentSchemaID);
                if (visibilityConfigerItem != null)
                {
                    foreach (var item in visibilityConfigerItem.VisibilityEntities)
                    {
                        // Cache entries whose id is not in the list are ignored.
                        var propertry = ListData.Find(m => m.ItemID == item.Id);
                        if (propertry != null)
                            propertry.VisibleNum = item.Visibility;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SetDataVisiblityByConfig(List<PropertyVisibleItem> ListData)异常:" + e.Message);
            }
        }
        /// <summary>
        /// 刷新界面数据
        /// </summary>
        private void RefreshDataGridDataSource()
        {
            // The grid gets a new collection copied from ListProperties, so the rows share the
            // same PropertyVisibleItem objects. Any active search text is not reapplied here.
            if (ListProperties?.Count > 0)
            {
                DataGridPropertyDataSource = new ObservableCollection<PropertyVisibleItem>(ListProperties);
            }
            else
            { DataGridPropertyDataSource = new ObservableCollection<PropertyVisibleItem>(); }
        }
        /// <summary>
        /// 搜索框触发检索方法
        /// </summary>
        private void SerarchTxtChanged()
        {
            // Empty text restores the full list. Otherwise string.Contains is used, which is
            // ordinal and case-sensitive, e.g. 'Name' does not match 'name'.
            if (string.IsNullOrEmpty(_SearchText))
            {
                DataGridPropertyDataSource = new ObservableCollection<PropertyVisibleItem>(ListProperties);
            }
            else
            {
                var searchList = ListProperties?.FindAll(o => o.NameAs.Contains(_SearchText));
                DataGridPropertyDataSource = new ObservableCollection<PropertyVisibleItem>(searchList);
            }
        }
        /// <summary>
        /// 重置
        /// </summary>
        private void ResetBtnClick()
        {
            // Pending changes are cleared and isClickReset is set before reloading. InitData then
            // rebuilds ListProperties from the schema, the stored config and the cache entry,
            // which is still present because it is only removed on OK.
            try
            {
                //清除上次修改的数据
                ChangedSchemaDic.Clear();
                //设置为点击了重置按钮
                isClickReset = true;
                //属性列表又重新初始化
                InitData(currentDataId);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ResetBtnClick()异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 刷新更改数据后的显示字典
        /// </summary>
        private void RefreshChangedSchemaDic()
        {
            try
            {
                // Turns ChangedSchemaDic into the set of properties whose current value differs
                // from the default: each differing item is added or updated, each matching item
                // already present is removed, and items with no default are left as they are. Any
                // addition or removal clears isClickReset.
                if (ListProperties?.Count > 0)
                {
                    foreach (var item in ListProperties)
                    {
                        //修改后的值与默认的字典进行对比
                        var defaultValueStr = DefaultSchemaDic.Keys.Contains(item.ItemID) ? DefaultSchemaDic[item.ItemID].ToString() : null;
                        if (defaultValueStr != null && int.TryParse(defaultValueStr, out var defaultvalue))
                        {
                            if (item.VisibleNum != defaultvalue)
                            {
                                isClickReset = false;
                                //如果修改过，则列入记录
                                ChangedSchemaDic[item.ItemID] = item.VisibleNum;
                            }
                            else
                            {
                                //如果是修改成默认的值，则删除列表中的该项
                                if (ChangedSchemaDic.Keys.Contains(item.ItemID))
                                {
                                    isClickReset = false;
                                    ChangedSchemaDic.Remove(item.ItemID);
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("RefreshChangedSchemaDic()异常:" + ex.Message);
            }
        }
        #endregion
        #region command method
        /// <summary>
        /// 界面可见性的checkbox状态改变
        /// </summary>
        public void VisibleCheckedChanged(int newValue)
        {
            try
            {
                // Applies to the grid's selected row, matched by ItemID in ListProperties. With no
                // selection or no list, nothing happens.
                if (_SelectPropertyData != null)
                {
                    if (ListProperties == null) { return; }
                    // isClickReset is cleared before the no-op check, so even setting the same
                    // value again cancels a pending reset.
                    isClickReset = false;
                    var propertyItem = ListProperties.Find(o => o.ItemID == _SelectPropertyData.ItemID);
                    if (propertyItem != null)
                    {
                        if (propertyItem.VisibleNum == newValue) { return; }
                        propertyItem.VisibleNum = newValue;
                        if (!string.IsNullOrEmpty(propertyItem.ItemID))
                        {
                            // An id already tracked is updated, or dropped when the new value
                            // equals its default, and kept when it has no default. An untracked id
                            // is added without comparing it to the default; for ids with a
                            // default, RefreshChangedSchemaDic reconciles this on OK. E.g. with
                            // default 2, changing 2 to 5 adds the entry as 5, then changing 5 back
                            // to 2 removes it.
                            if (ChangedSchemaDic.Keys.Contains(propertyItem.ItemID))
                            {
                                if (!DefaultSchemaDic.TryGetValue(propertyItem.ItemID, out var defaultValue) || defaultValue != newValue)
                                {
                                    ChangedSchemaDic[propertyItem.ItemID] = newValue;
                                }
                                else
                                {
                                    ChangedSchemaDic.Remove(propertyItem.ItemID);
                                }
                            }
                            else
                            {
                                ChangedSchemaDic.Add(propertyItem.ItemID, newValue);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("VisibleCheckedChanged(int newValue)异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 界面点击确认按钮，触发的事件
        /// </summary>
        public void BtnOkClick()
        {
            // The reset check runs before RefreshChangedSchemaDic, which may clear isClickReset.
            // So the cached entry for the schema is dropped only when Reset was clicked and no
            // edit or reconciled difference followed it.
            if (isClickReset)
            {
                //如果点击了重置按钮,清除缓存里面该schema下映射
                var visibilityConfigerItem = PropertyVisibilityConfigerView.Instance().VisibilityConfigerItems?.Find(m => m.Key == currentSchemaID);
                if (visibilityConfigerItem != null)
                    PropertyVisibilityConfigerView.Instance().VisibilityConfigerItems.Remove(visibilityConfigerItem);
            }
            //刷新字典
            RefreshChangedSchemaDic();
            // Handlers receive the live ChangedSchemaDic. After reconciliation it holds every id
            // with a default whose value differs from that default, including differences that
            // come from the stored config or the cache rather than from edits.
            SchameConfigChanged?.Invoke(ChangedSchemaDic);
        }
        /// <summary>
        /// 界面点击取消按钮，触发的事件
        /// </summary>
        public void BtnCancelClick()
        {
            // Only the pending change set is cleared; VisibleNum values edited in ListProperties
            // stay until the next InitData.
            ChangedSchemaDic.Clear();
        }
        #endregion
    }
    /// <summary>
    ///  设置列表表格的数据结构
    /// </summary>
    public class PropertyVisibleItem : ReactiveObject
    {
        /// <summary>
        /// This is the text the search box matches against.
        /// </summary>
        private string _NameAs;
        /// <summary>
        /// 属性名称
        /// </summary>
        public string NameAs
        {
            get => _NameAs;
            set => this.RaiseAndSetIfChanged(ref _NameAs, value);
        }
        /// <summary>
        /// First set from the schema's Control.Visblity, then overridden by the stored config, the
        /// cache and checkbox edits; it is compared against DefaultSchemaDic on OK.
        /// </summary>
        private int _VisibleNum;
        /// <summary>
        /// 属性可见性
        /// </summary>
        public int VisibleNum
        {
            get => _VisibleNum;
            set => this.RaiseAndSetIfChanged(ref _VisibleNum, value);
        }
        /// <summary>
        /// This key matches rows against the config, the cache, DefaultSchemaDic and
        /// ChangedSchemaDic.
        /// </summary>
        private string _ItemID;
        /// <summary>
        /// 属性ID
        /// </summary>
        public string ItemID
        {
            get => _ItemID;
            set => this.RaiseAndSetIfChanged(ref _ItemID, value);
        }
    }
}
