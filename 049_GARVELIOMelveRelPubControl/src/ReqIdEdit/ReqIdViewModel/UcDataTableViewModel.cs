/*
 * Shows a set of sibling elements in a grid next to their numbering ID property. The user can
 * view, edit, clear, create, raise and lower those IDs, and the IDs are rewritten when the
 * numbering rule changes. InitData or InitDataByOwner collects an owner's children whose schema
 * generalizes from the filter schema into DataSource and records their IDs in RuleDataItems.
 * InitDataRow then turns DataSource into sorted grid rows. The button handlers act on
 * SelectDataId, which the grid selection fills; they write ID values onto the elements and rebuild
 * the rows. NumberingRuleChanged cuts the IDs down to their trailing part, rebuilds them under the
 * new rule, renumbers descendants and stores the rule JSON on the element named by
 * SaveStereotypeDataId. Every path reads SchemaProperty.Name, which only InitData assigns, so
 * InitData must run before any row or ID work.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using DynamicData;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Resources;
using System.Windows.Input;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdView;

namespace GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdViewModel
{
    /// <summary>
    /// 模型列表，表格数据视图
    /// </summary>
    public class UcDataTableViewModel 
        : ViewModelBase
    {        
        /// <summary>
        /// Both lists start empty and are never replaced afterwards. The public getters return
        /// these same instances, so callers also see entries added later by AddDefaultPropertyValue
        /// and SetDataItemStereotypeAndRule.
        /// </summary>
        public UcDataTableViewModel()
        {
            _RuleDataItems = new List<RuleDataItem>();
            _ChangedRuleDataItems = new List<RuleDataItem>();
        }

        /// <summary>
        /// Holds the element ID given to InitData, or the owner ID given to InitDataByOwner.
        /// SelectElementTypeChanged passes it back into InitData as the element ID.
        /// </summary>
        private string MainDataId = string.Empty;
        /// <summary>
        /// Assigned only through the DefaultRuleJson setter. Whenever NewRuleData is still null,
        /// every handler falls back to this rule.
        /// </summary>
        NumberingRule DefaultRuleData;      //property默认规则
        SchemaPropertyItem SchemaProperty;  //ID的property
        /// <summary>
        /// Set only by InitData. An element is listed only when its schema generalizes from this
        /// value.
        /// </summary>
        string filterSchemaId = string.Empty;
        /// <summary>
        /// InitData sets this to false and InitDataByOwner sets it to true. GetDataItemNumberRule
        /// uses it to choose between reading customNumberingData from SaveStereotypeDataId directly
        /// or searching up the owner chain.
        /// </summary>
        bool IsDisplayFormSelected = false; //是否弹窗调用
        /// <summary>
        /// InitDataRow reorders this list to match the grid and drops any item not among the rows
        /// it was given. As a result, the list always mirrors the most recent rows.
        /// </summary>
        List<DataItem> DataSource; //所有数据
        /// <summary>
        /// Copied from filterSchemaId on each load. It filters the descendants that
        /// GetTableDataDefaultValue, RecursivelyRemoveId and SetTableDataPropertyValue walk.
        /// </summary>
        string CurrentElementType = string.Empty; //当前选择的元素类型

        /// <summary>
        /// Holds the last rule applied through the full path of NumberingRuleChanged. The
        /// separator-only Increase change does not store it.
        /// </summary>
        NumberingRule NewRuleData;  //新的结构、新规则
        /// <summary>
        /// Holds the rule the current IDs were built with. SetTableDataPropertyValue uses it to
        /// strip the old prefix and separator from owner numbers, and it can also overwrite it with
        /// a NumberOwner ancestor's rule.
        /// </summary>
        NumberingRule OldRuleData;  //旧的结构、新规则
        /// <summary>
        /// Result slot of TryGetOwnerDataContainNumberOwner. That method writes it only on a match,
        /// so callers set it to null first when they need a fresh result.
        /// </summary>
        DataItem ApplyNumberStereotypeData; //构造型图元

        /// <summary>
        /// Holds one entry per element ID and the first recorded value wins (see
        /// AddDefaultPropertyValue), so it keeps the IDs as they were first loaded.
        /// </summary>
        List<RuleDataItem> _RuleDataItems;  //当前默认数据属性
        /// <summary>
        /// Holds one entry per element whose rule JSON was rewritten. Tag keeps that element's
        /// customNumberingData value from before the first rewrite.
        /// </summary>
        List<RuleDataItem> _ChangedRuleDataItems; //已变更的数据图元 DataItem

        /// <summary>
        /// Holds at most one ID, which SelectedRowEntityChanged replaces on each selection. Every
        /// handler acts on the first entry.
        /// </summary>
        List<string> SelectDataId = new List<string>();// 编号编辑按钮
        public List<RuleDataItem> RuleDataItems
        {
            get { return _RuleDataItems; }
        }
        public List<RuleDataItem> ChangedRuleDataItems
        {
            get { return _ChangedRuleDataItems; }
        }

        /// <summary>
        /// Names the element that receives the rule JSON and the NumberOwner stereotype.
        /// GetDataItemNumberRule also starts its rule lookup from this element.
        /// </summary>
        public string SaveStereotypeDataId = string.Empty;

        string _DefaultRuleJson;

        /// <summary>
        /// 默认规则Json，设置时解析为规则对象
        /// </summary>
        public string DefaultRuleJson
        {
            // The property is write-only. Setting it immediately rebuilds DefaultRuleData, so it
            // must be assigned before any handler needs a fallback rule.
            set
            {
                _DefaultRuleJson = value;
                ConvertJson2RuleData(value);
            }
        }

        Avalonia.Collections.DataGridCollectionView _TableRowDataSource;

        /// <summary>
        /// DataGrid数据源
        /// </summary>
        public Avalonia.Collections.DataGridCollectionView TableRowDataSource
        {
            get { return _TableRowDataSource; }
            // Each InitDataRow call assigns a new view, so the grid is rebuilt and the change
            // notification fires every time.
            set { this.RaiseAndSetIfChanged(ref _TableRowDataSource, value); }
        }

        TableRowEntity _SelectedRowEntity;
        /// <summary>
        /// DataGrid 选中项
        /// </summary>
        public TableRowEntity SelectedRowEntity
        {
            get { return _SelectedRowEntity; }
            set 
            { 
                // The notification fires before the button states are recomputed. A null selection
                // leaves SelectDataId and the buttons as they were.
                this.RaiseAndSetIfChanged(ref _SelectedRowEntity, value);
                if (value is not null)
                {
                    SelectedRowEntityChanged();
                }
            }
        }

        /// <summary>
        /// This text doubles as a mode flag. When it is "创建", GetBtnDeleteMenuAndOperate creates an
        /// ID instead of opening the remove menu.
        /// </summary>
        string _RemoveBtnContent = "移除";
        /// <summary>
        /// 移除按钮显示内容
        /// </summary>
        public string RemoveBtnContent
        {
            get { return _RemoveBtnContent; }
            set { this.RaiseAndSetIfChanged(ref _RemoveBtnContent, value); }
        }

        bool _BtnEditEnable = true;
        /// <summary>
        /// 编号编辑按钮状态
        /// </summary>
        public bool BtnEditEnable
        {
            get { return _BtnEditEnable; }
            set { this.RaiseAndSetIfChanged(ref _BtnEditEnable, value); }
        }
        bool _BtnRemoveEnable = true;
        /// <summary>
        /// 编号移除按钮状态
        /// </summary>
        public bool BtnRemoveEnable
        {
            get { return _BtnRemoveEnable; }
            set { this.RaiseAndSetIfChanged(ref _BtnRemoveEnable, value); }
        }
        bool _BtnUpEnable = true;
        /// <summary>
        /// 编号增加按钮状态
        /// </summary>
        public bool BtnUpEnable
        {
            get { return _BtnUpEnable; }
            set { this.RaiseAndSetIfChanged(ref _BtnUpEnable, value); }
        }
        bool _BtnDownEnable = true;
        /// <summary>
        /// 编号减少按钮状态
        /// </summary>
        public bool BtnDownEnable
        {
            get { return _BtnDownEnable; }
            set { this.RaiseAndSetIfChanged(ref _BtnDownEnable, value); }
        }


        #region 初始化
        /// <summary>
        /// 初始化表格数据
        /// </summary>
        /// <param name="datas"></param>
        private void InitDataRow(List<DataItem> datas)
        {
            // Builds one row per element, sorts the rows by ID text and then reorders DataSource
            // into row order, so both line up. Any exception is only written to the console.
            try
            {
                List<TableRowEntity> lstrows = new List<TableRowEntity>();
                foreach (DataItem d in datas)
                {
                    
                    TableRowEntity vm = new TableRowEntity()
                    {
                        DataId = d.Id,
                        DataSchemaId= d.SchemaId,
                        ModelName = d.Value,
                    };
                    //模型ID
                    DataProperty property;
                    // An element without the ID property keeps ModelNum null. The sort treats it
                    // as "", so such rows come first.
                    if (d.TryGetDataProperty(SchemaProperty.Name, out property))
                    {
                        vm.ModelNum = property.Value;
                    }
                    lstrows.Add(vm);
                }
                //排序
                lstrows = lstrows.OrderBy(x => x.ModelNum ?? "").ToList();

                // Captured before the grid is rebuilt so that the same element can be selected
                // again afterwards.
                string currentSelectDataId = SelectDataId?.Count > 0 ? SelectDataId.First() : string.Empty;
                TableRowDataSource = new DataGridCollectionView(lstrows);
                //表格数据排序
                IEnumerable<string> idOrder = lstrows.Select(o => o.DataId);
                // Keeps only the DataSource items whose ID appears in the rows and orders them by
                // row position. If the rows came from an empty list, as in ClearData, DataSource
                // becomes empty too.
                List<DataItem> changedData = DataSource.Where(item => { return idOrder.Contains(item.Id); })
                        .OrderBy(item => idOrder.IndexOf(item.Id)).ToList();
                DataSource = changedData;
                //重新赋值当前选择
                if (!string.IsNullOrEmpty(currentSelectDataId))
                {
                    TableRowEntity findresult = lstrows.Find(o => o.DataId == currentSelectDataId);
                    if (findresult is not null)
                    {
                        // Selecting the new row object runs SelectedRowEntityChanged, which
                        // recomputes the button states for the row's current ID. If the element is
                        // gone, the old selection and SelectDataId stay.
                        SelectedRowEntity = findresult;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"InitDataRow(List<DataItem> datas)异常:{ex.Message}");
            }
        }

        /// <summary>
        /// 属性设置 弹窗使用
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="elementType"></param>
        /// <param name="property"></param>
        public void InitData(string dataId, string elementType, SchemaPropertyItem property)
        {
            // Lists the siblings of dataId, meaning the children of its owner whose schema
            // generalizes from elementType, each ID only once. If the element or its owner's
            // children cannot be found, the grid is built from an empty list.
            this.MainDataId = dataId;
            this.filterSchemaId = elementType;
            this.SchemaProperty = property;
            // False makes later rule lookups climb the owner chain looking for a NumberOwner
            // element.
            this.IsDisplayFormSelected = false;

            List<DataItem> DataItems = new List<DataItem>();
            DataItem data;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out data))
            {
                List<DataItem> owndatas;
                if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(data.OwnerId, out owndatas))
                {
                    CurrentElementType = this.filterSchemaId;
                    foreach (DataItem d in owndatas)
                    {
                        if (d.SchemaId.IsGeneralizationFrom(filterSchemaId) && !DataItems.Exists(o => o.Id == d.Id))
                        {
                            DataItems.Add(d);
                        }
                    }
                    DataSource = DataItems;
                    // Records the loaded IDs of these elements and their matching descendants
                    // before any change is made to them.
                    GetTableDataDefaultValue(DataItems);
                }
            }

            InitDataRow(DataItems);
        }

        public void ClearData()
        {
            // Empties the grid. Because InitDataRow filters DataSource by the rows, DataSource is
            // emptied as well.
            InitDataRow(new List<DataItem>());
        }

        /// <summary>
        /// 直接调用
        /// </summary>
        public void InitDataByOwner(string ownerId)
        {
            // Lists ownerId's own children rather than a given element's siblings. filterSchemaId
            // and SchemaProperty are not set here, so the values from the previous InitData are
            // used.
            this.MainDataId = ownerId;
            this.IsDisplayFormSelected = true;

            List<DataItem> DataItems = new List<DataItem>();

            List<DataItem> owndatas;
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(ownerId, out owndatas))
            {
                CurrentElementType = this.filterSchemaId;
                foreach (DataItem d in owndatas)
                {
                    if (d.SchemaId.IsGeneralizationFrom(filterSchemaId) && !DataItems.Exists(o => o.Id == d.Id))
                    {
                        DataItems.Add(d);
                    }
                }
                DataSource = DataItems;
                GetTableDataDefaultValue(DataItems);
            }

            InitDataRow(DataItems);
        }

        public void SelectElementTypeChanged(string elementType)
        {
            // Reloads with the new type for the same element and property. Because this goes
            // through InitData, the mode also switches back to the owner-search rule lookup.
            InitData(MainDataId, elementType, SchemaProperty);
        }

        /// <summary>
        /// 规则属性改变后，表格数据修改
        /// </summary>
        /// <param name="ChangedName"></param>
        /// <param name="RuleData"></param>
        public void NumberingRuleChanged(string ChangedName, NumberingRule RuleData)
        {
            // When only the separator of an Increase rule changes, just the stored rule JSON is
            // rewritten; the IDs and NewRuleData stay as they are.
            if (RuleData.NumberingScheme == NumberingScheme.Increase && ChangedName == nameof(NumberingRule.Separator))
            {
                //仅修改分割符时，不修改下级显示
                SetDataItemStereotypeAndRule(RuleData);
            }
            else
            {
                //最外层，表格修改刚开始是默认属性为空；所以先赋值默认属性，再进行修改操作
                SetDataDefaultPropertyValue();
                //表格数据是修改规则前的值
                this.OldRuleData = DefaultRuleData;
                if (NewRuleData is not null)
                {
                    string sep = NewRuleData.Separator;
                    string prefix = NewRuleData.Prefix;
                    NumberingScheme scheme = NewRuleData.NumberingScheme;
                    // Takes a copy of the three fields, so OldRuleData keeps the previous values
                    // even if the same rule object is changed in place and passed in again.
                    this.OldRuleData = new NumberingRule(sep, prefix, scheme);
                }
                //保存当前修改值
                NewRuleData = RuleData;
                //表格数据显示
                SetTableDataPropertyValue(RuleData.Prefix, RuleData);
                //数据图元stereotype属性
                SetDataItemStereotypeAndRule(RuleData);
            }
        }

        /// <summary>
        /// 编辑按钮菜单
        /// </summary>
        /// <returns></returns>
        public ContextMenu GetBtnEditMenu()
        {
            // Both items run EditSelectDataID. Parameter "0" opens the dialog with its flag false
            // and "1" with it true. Every call builds a new menu and new commands.
            ContextMenu ctx = new ContextMenu();
            MenuItem editparent = new MenuItem { Header = "编辑编号", Command = ReactiveCommand.Create((string str) => { EditSelectDataID(str); }), CommandParameter = "0" };
            ctx.Items.Add(editparent);
            MenuItem editFork = new MenuItem { Header = "自定义编号", Command = ReactiveCommand.Create((string str) => { EditSelectDataID(str); }), CommandParameter = "1" };
            ctx.Items.Add(editFork);
            return ctx;
        }

        /// <summary>
        /// 删除按钮菜单
        /// </summary>
        /// <returns></returns>
        public ContextMenu GetBtnDeleteMenuAndOperate()
        {
            ContextMenu ctx = null;

            try
            {
                // In create mode the IDs are created at once and null is returned instead of a
                // menu, so the caller has to handle a null result.
                if (_RemoveBtnContent == "创建")
                {
                    RemoveSelectDataID("9");
                    return ctx;
                }
                ctx = new ContextMenu();
                // Parameter "0" clears only the selected element's ID, while "1" also clears the
                // IDs of matching descendants.
                MenuItem recursion = new MenuItem { Header = "移除编号", Command = ReactiveCommand.Create((string str) => { RemoveSelectDataID(str); }), CommandParameter = "0" };
                ctx.Items.Add(recursion);
                MenuItem segregation = new MenuItem { Header = "递归移除", Command = ReactiveCommand.Create((string str) => { RemoveSelectDataID(str); }), CommandParameter = "1" };
                ctx.Items.Add(segregation);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"GetBtnDeleteMenuAndOperate()异常:{ex.Message}");
            }
            return ctx;
        }

        /// <summary>
        /// 编号增加，数据校验
        /// </summary>
        public void BtnIncreaseClick()
        {
            // Shows a prompt when nothing is selected. CreasePropertyIDValue repeats this check.
            if (SelectDataId?.Count == 0)
            {
                SysMessageBox.Show("请选择操作数据！", "提示");
                return;
            }

            // Raises the selected element's trailing number by one; a sibling already holding the
            // new number is moved (see RecorderAllIdsSimplified).
            CreasePropertyIDValue("Increase");
        }

        /// <summary>
        /// 编号降低，数据校验
        /// </summary>
        public void BtnDecreaseClick()
        {
            if (SelectDataId?.Count == 0)
            {
                SysMessageBox.Show("请选择操作数据！", "提示");
                return;
            }

            // Lowers the selected element's trailing number by one, down to a minimum of 1; a
            // sibling already holding the new number is moved (see UpdateAllIdsSimplified).
            CreasePropertyIDValue("Decrease");
        }

        /// <summary>
        /// 转换为规则对象
        /// </summary>
        /// <param name="json"></param>
        private void ConvertJson2RuleData(string json)
        {
            // Null or empty JSON gives an OwnerPath rule with empty prefix and separator, which
            // the numbering code treats as a "." separator. Errors from deserializing non-empty
            // JSON are not caught here and reach whoever set DefaultRuleJson.
            if (string.IsNullOrEmpty(json))
            {   //为空；默认设置-模型-父视图1
                DefaultRuleData = new NumberingRule("", "", NumberingScheme.OwnerPath);
                return;
            }
            DefaultRuleData = JsonConvert.DeserializeObject<NumberingRule>(json);
        }

        /// <summary>
        /// For each element and each descendant returned by GetAllDataItemsByGeneralSchemaId for
        /// the current type, records its ID value. An element without the property is recorded with
        /// an empty ID.
        /// </summary>
        private void GetTableDataDefaultValue(List<DataItem> dataItems)
        {
            if (_RuleDataItems == null)
            {
                _RuleDataItems = new List<RuleDataItem>();
            }
            foreach (DataItem d in dataItems)
            {
                RuleDataItem rule = new RuleDataItem()
                {
                    DataId = d.Id,
                    DataName = d.Value,
                    DataSchemaId = d.SchemaId,
                };
                //数据图元属性的值。
                string strValue = string.Empty;
                //数据图元属性的值。
                DataProperty property;
                if (d.TryGetDataProperty(this.SchemaProperty.Name, out property))
                {
                    strValue = property.Value;
                }
                rule.PropertyId = strValue;
                AddDefaultPropertyValue(rule);

                IDataItemAccess dataaccess;
                // If the data access service is not available, only the top-level elements are
                // recorded.
                if (DataAccessService.GetProxy().GetService(out dataaccess))
                {   //表格表头数据图元的继承图元
                    List<DataItem> subNums = dataaccess.GetAllDataItemsByGeneralSchemaId(d.Id, CurrentElementType);
                    foreach (DataItem sub in subNums)
                    {
                        RuleDataItem subrule = new RuleDataItem()
                        {
                            DataId = sub.Id,
                            DataName = sub.Value,
                            DataSchemaId = sub.SchemaId,
                        };
                        if (sub.TryGetDataProperty(this.SchemaProperty.Name, out property))
                        {
                            strValue = property.Value;
                        }
                        subrule.PropertyId = strValue;
                        AddDefaultPropertyValue(subrule);
                    }
                }
            }
        }

        private void AddDefaultPropertyValue(RuleDataItem dataItem)
        {
            // The first record for an ID wins and later loads of the same element are ignored, so
            // the values captured on the first load survive reloads.
            if (_RuleDataItems.Find(o => o.DataId == dataItem.DataId) is null)
            {   //默认属性值
                _RuleDataItems.Add(dataItem);
            }
        }
        #endregion

        #region 表格操作
        /// <summary>
        /// A row's buttons are enabled only if its element has a non-empty ID. Without one,
        /// remove turns into create.
        /// </summary>
        private void SelectedRowEntityChanged()
        {
            // Enables or disables the buttons for the newly selected row, reading its ID from
            // DataSource.
            if (_SelectedRowEntity is null)
            {
                return;
            }
            else
            {
                SelectDataId = new List<string>() { _SelectedRowEntity.DataId };
            }
            if (_SelectedRowEntity is not null)
            {
                // The element is looked up in DataSource. If it is not there, the button states
                // stay as they were.
                DataItem data = DataSource.Find(o => o.Id == _SelectedRowEntity.DataId);
                if (data is not null)
                {
                    bool hasId = false;
                    // An empty ID counts as no ID. In that case raise, lower and edit are
                    // disabled, the remove button switches to create, and BtnRemoveEnable is never
                    // changed here.
                    if (data.TryGetDataProperty(SchemaProperty.Name, out var idProperty) && !string.IsNullOrEmpty(idProperty.Value))
                    {
                        hasId = true;
                    }
                    BtnUpEnable = hasId;
                    BtnDownEnable = hasId;
                    BtnEditEnable = hasId;
                    RemoveBtnContent = hasId ? "移除" : "创建";
                }
            }
        }
        /// <summary>
        /// 编辑编号
        /// </summary>
        private async void EditSelectDataID(string editType)
        {
            if (SelectDataId?.Count == 0)
            {
                SysMessageBox.Show("请选择操作数据！", "提示");
                return;
            }
            bool isDisable = false;
            if (SelectDataId.Count > 0)
            {
                // Any value other than "0" or "1" leaves the flag false, just as "0" does.
                switch (editType)
                {
                    case "0":
                        isDisable = false;
                        break;
                    case "1":
                        isDisable = true;
                        break;
                    default:
                        break;
                }
                // The ID and number are read before the dialog is awaited, so the result is
                // applied to the row that was selected when the dialog opened, even if the
                // selection changes meanwhile.
                string strId = SelectDataId[0];
                if (_SelectedRowEntity != null)
                {
                    string modelNum = _SelectedRowEntity.ModelNum;
                    FormEditNumberViewModel vm = new FormEditNumberViewModel();
                    // The dialog receives the latest rule, the full sibling list and the property
                    // name, and it returns the chosen ID through ElementID.
                    NumberingRule rule = NewRuleData is null ? DefaultRuleData : NewRuleData;
                    vm.InitData(modelNum, DataSource, rule, SchemaProperty.Name, isDisable);
                    FormEditNumberView dialog = new FormEditNumberView(vm);
                    // The main window is the dialog owner only under the classic desktop lifetime;
                    // otherwise null is passed.
                    Window window = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                    var result = await dialog.ShowDialog<DialogResult>(window);
                    // Any result other than OK leaves the ID unchanged.
                    if (result == DialogResult.OK)
                    {
                        string id = vm.ElementID;
                        //数据图元
                        DataItem data = DataSource.Find(o => o.Id == strId);
                        if (data is not null)
                        {
                            // The new ID is written to the element in DataSource. Rebuilding the
                            // rows then re-sorts them, so the row can move.
                            data.TrySetDataPropertyValue(SchemaProperty.Name, id);
                            //表格数据更新显示
                            InitDataRow(DataSource);
                        }
                    }
                }
            }
            else
            {
                SysMessageBox.Show("请选择操作数据！", "提示");
            }
        }

        /// <summary>
        /// 移除编号id
        /// </summary>
        private void RemoveSelectDataID(string removeType)
        {
            if (SelectDataId?.Count == 0)
            {
                SysMessageBox.Show("请选择操作数据！", "提示");
                return;
            }
            // A null or empty type does nothing, after the selection check has already run.
            if (string.IsNullOrEmpty(removeType))
            {
                return;
            }
            switch (removeType)
            {
                case "0":   //移除
                    foreach (string strId in SelectDataId)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(strId, out var item))
                        {
                            item.TrySetDataPropertyValue(SchemaProperty.Name, "");
                        }
                    }
                    // The ID property is set to "", not removed; an empty ID counts as none, so
                    // the row shows "创建".
                    InitDataRow(DataSource);
                    // These states match what the reselection inside InitDataRow computes for an
                    // empty ID, and setting them here also covers the case where no row was
                    // reselected.
                    RemoveBtnContent = "创建";
                    BtnEditEnable = false;
                    BtnUpEnable = false;
                    BtnDownEnable = false;
                    break;
                case "1":  //递归移除
                    foreach (string strId in SelectDataId)
                    {
                        // Clears the selected element and then, depth first, its matching
                        // descendants.
                        RecursivelyRemoveId(strId);
                    }
                    InitDataRow(DataSource);
                    RemoveBtnContent = "创建";
                    BtnEditEnable = false;
                    BtnUpEnable = false;
                    BtnDownEnable = false;
                    break;
                case "9":
                    // The scheme, prefix and separator come from the latest rule.
                    NumberingRule rule = NewRuleData is null ? DefaultRuleData : NewRuleData;
                    foreach (string strId in SelectDataId)
                    {
                        DataItem data;
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(strId, out data))
                        {   // 获取父图元
                            DataItem ownerData;
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.OwnerId, out ownerData))
                            {   //跟定义一致的父图元
                                // Only an owner whose schema matches the filter type contributes
                                // its own ID under OwnerPath. Any other owner gives prefix plus
                                // child number whatever the scheme is, for example "P" + "4" =
                                // "P4".
                                if (ownerData.SchemaId.IsGeneralizationFrom(filterSchemaId) == true)
                                {
                                    DataProperty proOwner;
                                    // If the matching owner has no ID property, the element gets
                                    // no ID at all.
                                    if (ownerData.TryGetDataProperty(SchemaProperty.Name, out proOwner))
                                    {
                                        string num = string.Empty;
                                        // Schemes other than these two leave num empty, so the
                                        // element's ID is set to "".
                                        switch (rule.NumberingScheme)
                                        {
                                            case NumberingScheme.Increase:
                                                string childnum = ElementNumberingService.Instance().GetChildNumber(ownerData, rule);
                                                num = (NewRuleData is null ? DefaultRuleData : NewRuleData).Prefix + childnum;
                                                break;
                                            case NumberingScheme.OwnerPath:
                                                NumberingRule rulesep = NewRuleData is null ? DefaultRuleData : NewRuleData;
                                                string sepChildnum = ElementNumberingService.Instance().GetChildNumber(ownerData, rulesep);
                                                // An empty separator becomes ".". For example, owner
                                                // "A1" with child number "2" gives "A1.2".
                                                string sep = string.IsNullOrEmpty(rulesep.Separator) ? "." : rulesep.Separator;
                                                num = proOwner.Value + sep + sepChildnum; 
                                                break;
                                        }
                                        data.TrySetDataPropertyValue(SchemaProperty.Name, num);

                                    }
                                }
                                else
                                {
                                    string childnum = ElementNumberingService.Instance().GetChildNumber(ownerData, rule);
                                    string num = (NewRuleData is null ? DefaultRuleData : NewRuleData).Prefix + childnum;
                                    data.TrySetDataPropertyValue(SchemaProperty.Name, num);

                                }
                            }
                        }
                    }
                    //移除重新加载表格显示数据
                    InitDataRow(DataSource);
                    // Creating an ID switches the buttons back to their normal state for every
                    // selected element.
                    RemoveBtnContent = "移除";
                    BtnEditEnable = true;
                    BtnUpEnable = true;
                    BtnDownEnable = true;
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Clears the element's ID and recurses only into children whose schema generalizes from
        /// the current type, so a child that does not match stops the walk on its branch. Children
        /// are still visited when the element itself is not found.
        /// </summary>
        private void RecursivelyRemoveId(string selectId)
        {
            DataItem data;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(selectId, out data))
            {
                data.TrySetDataPropertyValue(SchemaProperty.Name, "");
            }
            //子图元处理
            List<DataItem> children;
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(selectId, out children))
            {
                foreach (DataItem d in children)
                {
                    if (d.SchemaId.IsGeneralizationFrom(CurrentElementType))
                    {
                        RecursivelyRemoveId(d.Id);
                    }
                }
            }
        }

        /// <summary>
        /// 编号加减计算
        /// </summary>
        /// <param name="flag">增加（"Increase"）、减少（"Decrease"）</param>
        private void CreasePropertyIDValue(string flag)
        {
            // First it finds the fixed leading part of the ID, strSplitValue. Then it parses the
            // rest as an integer, changes it by one and writes it back, and then moves any sibling
            // that now holds the same number. For example, OwnerPath with an empty separator and
            // "1.2.3" gives split "1.2." and number 3, so raising gives "1.2.4".
            if (SelectDataId.Count == 0)
            {
                SysMessageBox.Show("请选择行数据！", "提示");
                return;
            }

            string strSplitValue = string.Empty;
            NumberingRule rule = NewRuleData is null ? DefaultRuleData : NewRuleData;
            string strPropertyId = string.Empty;
            DataItem data;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(SelectDataId[0], out data))
            {   //数据图元的属性
                
                DataProperty property;
                if (data.TryGetDataProperty(SchemaProperty.Name, out property))
                {
                    strPropertyId = property.Value;
                }
                switch (rule.NumberingScheme)
                {
                    case NumberingScheme.Increase:  //零件-0递增
                        // An Increase rule with an empty prefix, or an ID that does not start with
                        // the prefix, leaves the split empty, so the whole ID must parse as a
                        // number.
                        if (!string.IsNullOrEmpty(rule.Prefix) && strPropertyId.StartsWith(rule.Prefix))
                        {   //表格数据ID的前缀
                            strSplitValue = rule.Prefix;
                        }
                        break;
                    case NumberingScheme.OwnerPath:  //模型-父视图1
                        string separator = rule.Separator;
                        if (string.IsNullOrEmpty(separator))
                        {   //分割符为空
                            separator = ".";
                        }
                        if (!string.IsNullOrEmpty(separator))
                        {   //分割符不为空
                            //分割符的第一次出现位置：IndexOf ，、、、最后一次出现的位置：LastIndexOf
                            if (strPropertyId.LastIndexOf(separator) > -1)
                            {   //含有分隔符
                                // Keeps everything up to and including the last separator. For
                                // example, "A-7-3" with "-" gives "A-7-" and the remaining number
                                // 3.
                                strSplitValue = strPropertyId.Substring(0, strPropertyId.LastIndexOf(separator) + 1);
                            }
                            else if (strPropertyId.StartsWith(rule.Prefix))
                            {   //数据图元的编号值，字符串开始处等于某一个字符串
                                strSplitValue = rule.Prefix;
                            }
                        }
                        else if (!string.IsNullOrEmpty(rule.Prefix) && strPropertyId.StartsWith(rule.Prefix))
                        {   //分割符为空，表格数据ID的前缀
                            strSplitValue = rule.Prefix;
                        }
                        break;
                }
                //当前id去除前缀 为 新的序号
                string strId = strPropertyId.StartsWith(strSplitValue) ? strPropertyId.Substring(strSplitValue.Length) : strPropertyId;
                //同级图元集合
                List<int> IdListValue = GetDataSourceIds(strSplitValue);
                //同级图元ID集合,key为dataitem,value为当前ID
                Dictionary<DataItem, string> nowDic = new Dictionary<DataItem, string>();
                switch (flag)
                {
                    case "Increase":
                        //转换成数字
                        int DataIDInt;
                        if (!int.TryParse(strId, out DataIDInt))
                        {   //不是数字
                            break;
                        }
                        int NewIDInt = DataIDInt + 1;
                        data.TrySetDataPropertyValue(SchemaProperty.Name, strSplitValue + NewIDInt.ToString());
                        // The sibling map is built after the new value is written, so a collision
                        // with another sibling shows up in it.
                        nowDic = GetDataSourceIdDic();
                        RecorderAllIdsSimplified(strSplitValue, DataIDInt, nowDic);
                        break;
                    case "Decrease":
                        //转换成数字
                        int ID;
                        if (int.TryParse(strId, out ID))
                        {
                            //大于1
                            if (ID > 1)
                            {
                                int newID = ID - 1;
                                data.TrySetDataPropertyValue(SchemaProperty.Name, strSplitValue + newID.ToString());
                                nowDic = GetDataSourceIdDic();
                                UpdateAllIdsSimplified(strSplitValue, ID, nowDic);
                            }
                            else
                            {
                                SysMessageBox.Show("【"+data.Value+"】编号不能降低！", "提示");
                                return;
                            }
                        }
                        break;
                }
            }
            InitDataRow(DataSource);
        }

        /// <summary>
        /// 当前id被占用，更改其他占用id
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="modifyNum"></param>
        /// <param name="dic"></param>
        private void RecorderAllIdsSimplified(string prefix, int modifyNum, Dictionary<DataItem, string> dic)
        {   //不存在序号1的值（id）
            // Runs after the current element moved from modifyNum to modifyNum + 1. If no sibling
            // holds prefix + "1", the second entry in value order receives prefix + "1". For
            // example, with A "P2" raised to "P3" and B "P3", both read "P3", ties keep DataSource
            // order (A, B), and so B becomes "P1".
            if (!dic.ToList().Exists(o => o.Value == (prefix + "1")))
            {   //图元个数大于1
                if (dic.Count > 1)
                {   // 同级图元第二个图元改为序号1
                    KeyValuePair<DataItem, string> lastId = dic.ToList()[1];
                    int iNum;
                    if (int.TryParse(lastId.Value.Substring(prefix.Length), out iNum))
                    {
                        lastId.Key.TrySetDataPropertyValue(SchemaProperty.Name, prefix + "1");
                    }
                }
            }
            else
            {   //同级图元，唯一ID
                // Otherwise the element sharing the current element's new value gets the old
                // number, which swaps the two. For example, with A "1.2.3" raised to "1.2.4" and B
                // "1.2.4", B becomes "1.2.3".
                int lastIndex = -1; // position of the other element holding the current element's ID
                foreach (KeyValuePair<DataItem, string> dicitem in dic)
                {
                    if (dicitem.Key.Id == SelectDataId[0])
                    {   //当前数据图元 
                        lastIndex = dic.ToList().FindIndex(o => o.Key.Id != dicitem.Key.Id && o.Value == dicitem.Value);
                        break;
                    }
                }
                // lastIndex -1 means "no change".
                if (lastIndex >= 0)
                {
                    dic.ToList()[lastIndex].Key.TrySetDataPropertyValue(SchemaProperty.Name, $"{prefix}{modifyNum}");
                }
            }
        }

        /// <summary>
        /// 当前id被占用，更改其他占用id
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="modifyNum"></param>
        /// <param name="dic"></param>
        private void UpdateAllIdsSimplified(string prefix, int modifyNum, Dictionary<DataItem, string> dic)
        {   //第一个数据图元
            // Runs after the current element moved from modifyNum to modifyNum - 1. If two or more
            // siblings hold prefix + "1", the first entry in value order gets the old number. For
            // example, with x "P1" and the current element lowered from "P2" to "P1", x becomes
            // "P2".
            List<KeyValuePair<DataItem, string>> adddatas = dic.ToList().FindAll(o => o.Value == (prefix + "1"));
            //图元个数大于1
            if (adddatas?.Count > 1)
            {
                if (dic.Count > 1)
                {   // 同级图元第一个图元（序号1）
                    KeyValuePair<DataItem, string> lastId = dic.ToList().ToList().First();
                    int iNum;
                    if (int.TryParse(lastId.Value.Substring(prefix.Length), out iNum))
                    {
                        lastId.Key.TrySetDataPropertyValue(SchemaProperty.Name, $"{prefix}{modifyNum}");
                    }
                }
            }
            else
            {   //同级图元
                // Otherwise the entry just before the current element in value order gets the old
                // number. For example, with x "P1", y "P2" and the current element lowered from
                // "P3" to "P2", the order is x, y, current, so y becomes "P3".
                int firstIndex = 0; //当前数据图元ID在其他图元之前，firstIndex 设置为当前数据图元在数据图元集合中的前一位置（原位置-1）
                foreach (KeyValuePair<DataItem, string> dicitem in dic)
                {
                    if (dicitem.Key.Id == SelectDataId[0])
                    {   //当前数据图元 
                        int currentIndex = dic.ToList().IndexOf(dicitem);
                        // A current element at index 0 or 1 causes no change, because index 0
                        // doubles as the "no change" marker.
                        if (currentIndex - 1 <= 0)
                        {   //原位置在第一个，不加修改
                            break;
                        }
                        else
                        {
                            firstIndex = currentIndex - 1;
                            break;
                        }
                    }
                }
                if (firstIndex != 0)
                {
                    dic.ToList()[firstIndex].Key.TrySetDataPropertyValue(SchemaProperty.Name, $"{prefix}{modifyNum}");
                }
            }
        }

        /// <summary>
        /// Strips the prefix from each element's ID and keeps only the parts that parse as
        /// integers, sorted in ascending order. For example, prefix "1.2." with "1.2.3", "1.2.1"
        /// and "X" gives [1, 3].
        /// </summary>
        private List<int> GetDataSourceIds(string strPrefix)
        {
            List<int> Ids = new List<int>();
            foreach (DataItem d in DataSource)
            {
                DataProperty property;
                if(d.TryGetDataProperty(SchemaProperty.Name, out property))
                {
                    string strId = property.Value.StartsWith(strPrefix) ? property.Value.Substring(strPrefix.Length) : property.Value;//去除前缀
                    int IdNum;
                    if(!string.IsNullOrEmpty(strId) && int.TryParse(strId, out IdNum))
                    {
                        Ids.Add(IdNum);
                    }
                }
            }
            Ids.Sort();
            return Ids;
        }

        /// <summary>
        /// Maps each element that has the ID property to its ID, ordered by string value. OrderBy
        /// is stable, so equal values keep their DataSource order, which the swap logic above
        /// depends on.
        /// </summary>
        private Dictionary<DataItem, string> GetDataSourceIdDic()
        {
            Dictionary<DataItem, string> Ids = new Dictionary<DataItem, string>();
            foreach (DataItem d in DataSource)
            {
                DataProperty property;
                if (d.TryGetDataProperty(SchemaProperty.Name, out property))
                {
                    Ids[d] = property.Value;
                }
            }
            return Ids.OrderBy(k => k.Value).ToDictionary(k => k.Key, v => v.Value);
        }

        /// <summary>
        /// 获取ID数字最小未使用的
        /// </summary>
        /// <param name="ListNum">已使用数字</param>
        /// <param name="currentNum">当前数字</param>
        /// <returns></returns>
        private int GetAddNum(List<int> ListNum, int currentNum)
        {
            // Returns the smallest number at or above currentNum that is not in the list. For
            // example, [1, 2, 4] with 2 gives 3.
            while (ListNum.Contains(currentNum))
            {
                currentNum += 1;
            }
            return currentNum;
        }
        /// <summary>
        /// 获取ID数字最小未使用的
        /// </summary>
        /// <param name="ListNum">已使用数字</param>
        /// <param name="currentNum">当前数字</param>
        /// <returns></returns>
        private int GetReduceNum(List<int> ListNum, int currentNum)
        {
            // Steps down until it reaches a number not in the list, stopping at 0. For example,
            // [1, 2, 4] with 2 gives 0, because both 2 and 1 are taken.
            while (currentNum > 0 && ListNum.Contains(currentNum))
            {
                currentNum -= 1;
            }
            return currentNum;
        }
        #endregion

        #region 存储数据
        /// <summary>
        /// 在数据图元上存储规则(stereotype属性:"customNumberingData"键值对 及 构造型)
        /// </summary>
        private void SetDataItemStereotypeAndRule(NumberingRule RuleData)
        {
             //获取数据图元
             DataItem dataItem;
            // If SaveStereotypeDataId does not name an existing element, no rule is stored and no
            // change is recorded.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(SaveStereotypeDataId, out dataItem))
            {
                string strCusnumData = string.Empty;
                //数据图元属性
                DataProperty cusnumData;
                if (dataItem.TryGetDataProperty("customNumberingData", out cusnumData))
                {   //编号规则数据
                    strCusnumData = cusnumData.Value;
                }
                bool isMatch = false;
                //构造型 NumberOwner
                string stereotype = "NumberOwner".ToStereotypeId();
                //数据图元应用构造型属性
                DataProperty proAppliedStereotype;
                if (dataItem.TryGetDataProperty("Applied Stereotype", out proAppliedStereotype))
                {   //不包含构造型
                    // This is a plain substring test on the applied stereotype value; the
                    // stereotype is attached only when it is not found.
                    isMatch = !proAppliedStereotype.Value.Contains(stereotype);
                }
                else
                {
                    isMatch = true;
                }
                if (isMatch)
                {   //附加应用构造型 NumberOwner，代表编号附加到此图元上
                    SingleApp.Instance().CurrentWork.TryAttachExtraStereotypes(dataItem, new string[] { stereotype });
                }
                // Recorded only the first time for each element, so Tag keeps the rule JSON from
                // before any change made through this view model.
                if (_ChangedRuleDataItems.Find(o => o.DataId == dataItem.Id) is null)
                {   //更变数据记录
                    _ChangedRuleDataItems.Add(new RuleDataItem() { DataId = dataItem.Id, Tag = strCusnumData });
                }
                string strRule = ElementNumberingService.Instance().SerializeToJson(RuleData);
                dataItem.TrySetDataPropertyValue("customNumberingData", strRule);
            }
        }

        /// <summary>
        /// 为修改规则做准备：属性修改后，表格显示值与默认属性不一致时，表格显示值设置默认属性值（表格数据默认属性值与表格显示值以默认属性为基础）
        /// </summary>
        private void SetDataDefaultPropertyValue()
        {
            // Cuts every ID in DataSource down to its trailing part under the rule now stored on
            // the elements. For example, Increase with prefix "P" turns "P5" into "5", and
            // OwnerPath with separator "-" turns "A-3" into "3". If no rule is found, nothing
            // changes.
            NumberingRule rule = GetDataItemNumberRule(this.SaveStereotypeDataId, IsDisplayFormSelected);
            if (rule is not null)
            {
                foreach (DataItem d in DataSource)
                {
                    string newid = string.Empty;
                    DataProperty property;
                    if (d.TryGetDataProperty(SchemaProperty.Name, out property))
                    {
                        switch (rule.NumberingScheme)
                        {
                            case NumberingScheme.Increase:
                                if (!string.IsNullOrEmpty(rule.Prefix) && property.Value.StartsWith(rule.Prefix))
                                {   //有前缀、表格数据ID中含有默认前缀
                                    newid = property.Value[rule.Prefix.Length..];
                                }
                                break;
                            case NumberingScheme.OwnerPath:
                                // Under OwnerPath an empty separator does not fall back to "."
                                // here, so such IDs can only be cut by their prefix.
                                if (!string.IsNullOrEmpty(rule.Separator) && property.Value.LastIndexOf(rule.Separator) > -1)
                                {   //分割符不为空、表格数据ID中含有默认分割符
                                    newid = property.Value[(property.Value.LastIndexOf(rule.Separator) + 1)..];
                                }
                                if (string.IsNullOrEmpty(newid) && !string.IsNullOrEmpty(rule.Prefix) && property.Value.StartsWith(rule.Prefix))
                                {   //有前缀、表格数据ID中含有默认前缀
                                    newid = property.Value[rule.Prefix.Length..];
                                }
                                break;
                        }
                        // An ID that yields nothing to keep, such as one that matches neither the
                        // prefix nor the separator, stays as it is.
                        if(!string.IsNullOrEmpty(newid))
                        {
                            d.TrySetDataPropertyValue(SchemaProperty.Name, newid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In display-form mode it reads the element's own customNumberingData. Otherwise it takes
        /// the rule of the nearest element in the owner chain, itself included, that carries
        /// NumberOwner, or DefaultRuleData when there is none. An unknown element gives null.
        /// </summary>
        private NumberingRule GetDataItemNumberRule(string dataId, bool isdisplaySelect)
        {
            NumberingRule rule = null;
            DataItem dataItem;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out dataItem))
            {   //数据图元

                if (isdisplaySelect == true)
                {   //弹窗调用属性编号
                    //数据图元属性
                    DataProperty numdata;
                    if (dataItem.TryGetDataProperty("customNumberingData", out numdata))
                    {   //编号规则数据
                        rule = ElementNumberingService.Instance().DeserializeToRuleData(numdata.Value);
                    }
                }
                else
                {
                    TryGetOwnerDataContainNumberOwner(dataId);  //查找应用NumberOwner构造型的图元
                    // A NumberOwner element without customNumberingData yields a null rule, so
                    // SetDataDefaultPropertyValue then changes nothing.
                    if (ApplyNumberStereotypeData is not null)
                    {                            
                        //当前图元有构造型 如果有，获取 构造型编号规则对象
                        DataProperty custom;
                        if (ApplyNumberStereotypeData.TryGetDataProperty("customNumberingData", out custom))
                        {
                            rule = ElementNumberingService.Instance().DeserializeToRuleData(custom.Value);
                        }
                    }
                    else
                    {
                        rule = this.DefaultRuleData;                                            
                    }
                }
            }
            return rule;
        }

        /// <summary>
        /// 存在NumberOwner构造型图元 尝试获取（关键属性），当然若寻找一直到顶图元都没有发现则返回 Null。
        /// 此时使用的规则为当前图元文件默认规则
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="isOnlyCurrentData"></param>
        private void TryGetOwnerDataContainNumberOwner(string dataId, bool isOnlyCurrentData = false)
        {
            // Walks up through OwnerId until an element's applied stereotype value contains the
            // NumberOwner ID, and stops at the first match. With isOnlyCurrentData only the given
            // element is checked. If nothing is found, ApplyNumberStereotypeData keeps its
            // previous value.
            DataItem dataItem;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out dataItem))
            {
                bool goParent = true;

                DataProperty proAppliedStereotype;
                if (dataItem.TryGetDataProperty("Applied Stereotype", out proAppliedStereotype))
                {   //包含构造型
                    string stereotypeId = "NumberOwner".ToStereotypeId();
                    if (proAppliedStereotype.Value.Contains(stereotypeId))
                    {
                        ApplyNumberStereotypeData = dataItem;
                        goParent = false;
                    }
                }
                if (isOnlyCurrentData)
                {
                    return;
                }
                if (goParent && !string.IsNullOrEmpty(dataItem.OwnerId))
                {   //向上递归
                    TryGetOwnerDataContainNumberOwner(dataItem.OwnerId);
                }
            }
        }

        /// <summary>
        /// 修改规则后，左侧表格数据发生变更
        /// 1.Increase：第一个数据图元，如果前缀改变，id也需要改变，没有改变不需改变
        /// 2.OwnerPath：其他图元 ，会使用构造型编号规则或默认编号，与第一个图元保持一样，如果前缀改变，id需要重新赋值
        /// </summary>
        /// <param name="newPrefix">新规则下的前缀</param>
        /// <param name="RuleData">新规则</param>
        private void SetTableDataPropertyValue(string newPrefix, NumberingRule RuleData)
        {
            // Builds each new ID in two steps. First it takes the trailing part: the current
            // value, with the owner's ID and the old separator removed under OwnerPath. Then it
            // prepends the new prefix, plus, under OwnerPath, the adjusted owner ID and a
            // separator. Each element's matching descendants are renumbered straight after it.
            foreach (DataItem item in DataSource)
            {
                string newid = string.Empty;
                DataProperty property;
                if (item.TryGetDataProperty(SchemaProperty.Name, out property))
                {   //取得数据图元的编号的值属性值
                    switch (RuleData.NumberingScheme)
                    {
                        case NumberingScheme.Increase:
                            newid = property.Value;
                            break;
                        case NumberingScheme.OwnerPath:
                            newid = property.Value;
                            //这个数据图元是否是这个图元文件视图的定义
                            DataItem ownerdata;
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(item.OwnerId, out ownerdata))
                            {
                                if (ownerdata.SchemaId.IsGeneralizationFrom(filterSchemaId) == true)
                                {
                                    DataProperty propertyOwner;
                                    if (ownerdata.TryGetDataProperty(SchemaProperty.Name, out propertyOwner))
                                    {
                                        string prefix = propertyOwner.Value;
                                        //编号替换绑定的父类编号
                                        if (newid.StartsWith(propertyOwner.Value))
                                        {
                                            if (OldRuleData is not null)
                                            {
                                                prefix += OldRuleData.Separator;
                                                //原分隔符为空时，编号含默认分割符则一并去除
                                                if (string.IsNullOrEmpty(OldRuleData.Separator) && newid.Contains("."))
                                                {
                                                    prefix += ".";
                                                }
                                            }
                                            // Replace removes every occurrence of the owner ID
                                            // plus the separator, not only the leading one. For
                                            // example, owner "1" with an empty old separator turns
                                            // "1.2" into "2".
                                            newid = newid.Replace(prefix, "");
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
                switch (RuleData.NumberingScheme)
                {
                    case NumberingScheme.Increase:
                        //如果前缀改变
                        newid = newPrefix + newid;
                        break;
                    case NumberingScheme.OwnerPath:
                        string ownerValue = string.Empty;
                        //获取数据图元
                        DataItem ownerData;
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(item.OwnerId, out ownerData))
                        {   //这个数据图元是否是这个图元文件视图的定义
                            if (ownerData.SchemaId.IsGeneralizationFrom(filterSchemaId) == true)
                            {   //数据图元的属性
                                DataProperty ownerProp;
                                if (ownerData.TryGetDataProperty(SchemaProperty.Name, out ownerProp))
                                {   //父类编号的值
                                    ownerValue = ownerProp.Value;
                                    //为方法GetDataItemNumberRule使用
                                    ApplyNumberStereotypeData = null;
                                    //检查父图元的上级构造型
                                    TryGetOwnerDataContainNumberOwner(ownerData.OwnerId);
                                    DataProperty custom;
                                    if (ApplyNumberStereotypeData is not null && ApplyNumberStereotypeData.TryGetDataProperty("customNumberingData", out custom))
                                    {   //构造型的数据图元作为编号父亲
                                        NumberingRule strRuleValue = ElementNumberingService.Instance().DeserializeToRuleData(custom.Value);
                                        // OldRuleData keeps this ancestor's rule for the remaining
                                        // elements in the loop and for later calls.
                                        OldRuleData = strRuleValue;
                                    }
                                    //使用最近的定义过的分割符
                                    if(OldRuleData is not null)
                                    {
                                        if(!string.IsNullOrEmpty(OldRuleData.Prefix) && ownerValue.Contains(OldRuleData.Prefix))
                                        {   //修改规则后的前缀
                                            // Keeps the text after the last occurrence of the old
                                            // prefix; an owner number without it is kept whole.
                                            ownerValue = ownerValue.Substring(ownerValue.LastIndexOf(OldRuleData.Prefix) + OldRuleData.Prefix.Length);/*从前缀末端开始截取*/
                                        }
                                        if(OldRuleData.Separator != RuleData.Separator)
                                        {   //分割符的值不相同
                                            string oldsplit = OldRuleData.Separator;
                                            if (string.IsNullOrEmpty(OldRuleData.Separator))
                                            {   //为空、默认分割符为"."
                                                oldsplit = ".";
                                            }
                                            // For example, owner "1.2" with an empty old separator
                                            // (read as ".") and a new separator "-" becomes "1-2".
                                            ownerValue = ownerValue.Replace(oldsplit, RuleData.Separator);//修改规则后的替换
                                        }
                                    }
                                }
                            }
                        }
                        //编号为数字且分割符为空时，使用默认分割符
                        string splitValue = RuleData.Separator;
                        int ownid;
                        // A numeric trailing part with an empty separator gets "." between it and
                        // the owner's number. A non-numeric one is joined directly, so owner "A"
                        // and "b" give "Ab".
                        if (int.TryParse(newid, out ownid))
                        {
                            if (string.IsNullOrEmpty(splitValue))
                            {
                                splitValue = ".";
                            }
                        }
                        // For example, new prefix "M", owner "1" and trailing "2" with separator
                        // "-" give "M1-2". Without an owner number the result is just prefix plus
                        // trailing part.
                        newid = string.IsNullOrEmpty(ownerValue) ? (newPrefix + ownerValue + newid) : (newPrefix + ownerValue + splitValue + newid);
                        break;
                }
                item.TrySetDataPropertyValue(SchemaProperty.Name, newid);
                SetChildDataPropertyValue(item, CurrentElementType, RuleData);
            }
            //表格
            InitDataRow(DataSource);
        }

        /// <summary>
        /// 改变表格在修改规则后数据图元的构造型图元编号
        /// </summary>
        /// <param name="data">数据图元</param>
        /// <param name="dataSchema">条件类型ID</param>
        /// <param name="newRuleData">修改后的规则</param>
        private void SetChildDataPropertyValue(DataItem data, string dataSchema, NumberingRule newRuleData)
        {
            // Walks all descendants. A matching child that carries NumberOwner itself is skipped
            // together with its whole subtree, because continue also skips the recursion below.
            List<DataItem> children;
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(data.Id, out children))
            {
                foreach (DataItem datachild in children)
                {
                    if (datachild.SchemaId.IsGeneralizationFrom(dataSchema) == true)
                    {   //检查构造型元素
                        ApplyNumberStereotypeData = null;
                        TryGetOwnerDataContainNumberOwner(datachild.Id, true);
                        if (ApplyNumberStereotypeData is not null)
                        {   //自身应用构造型的图元，编号不变更
                            continue;
                        }
                        DataItem ownerData;
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(datachild.OwnerId, out ownerData))
                        {
                            // The child number comes from the child's owner under the new rule.
                            // Under OwnerPath, if the owner has no ID property, the child is left
                            // unchanged.
                            string childnum = ElementNumberingService.Instance().GetChildNumber(ownerData, newRuleData);
                            string num = string.Empty;
                            switch (newRuleData.NumberingScheme)
                            {
                                case NumberingScheme.Increase:
                                    num = newRuleData.Prefix + childnum;
                                    datachild.TrySetDataPropertyValue(SchemaProperty.Name, num);
                                    break;
                                case NumberingScheme.OwnerPath:
                                    DataProperty ownData;
                                    if (ownerData.TryGetDataProperty(SchemaProperty.Name, out ownData))
                                    {
                                        //父图元的编号作为前缀
                                        string split = newRuleData.Separator;
                                        // As in SetTableDataPropertyValue, an empty separator
                                        // becomes "." only when the child number is numeric. For
                                        // example, "1.2" + "." + "3" gives "1.2.3".
                                        if (int.TryParse(childnum, out var size) && string.IsNullOrEmpty(split))
                                        {
                                            split = ".";
                                        }
                                        num = ownData.Value + split + childnum;
                                        datachild.TrySetDataPropertyValue(SchemaProperty.Name, num);
                                    }
                                    break;
                            }
                        }
                    }
                    // Children whose schema does not match keep their IDs, but their descendants
                    // are still visited.
                    SetChildDataPropertyValue(datachild, dataSchema, newRuleData);
                }
            }
        }

        #endregion
    }
}
