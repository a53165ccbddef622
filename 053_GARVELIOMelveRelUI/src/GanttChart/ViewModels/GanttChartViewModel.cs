/*
 * Shows one data item as a Gantt chart tab. The item's schema id picks a chart-specific
 * BaseGanttChartViewModel, which builds the rows and columns. The display settings are marking
 * range, labeling, icons, grid lines, bar color and period tiers; they are read from the item's
 * data properties into bound properties, and each property setter pushes its value into the
 * GanttPliot control and writes it back to the item. The expected order is: the constructor builds
 * the commands, InitData stores the item and chart model, MelveRelGanttPliot receives the control,
 * and Load hooks events, reads the settings and builds the rows. Grid and bar selection set
 * selectId, which drives button enablement, the property panel and the delete, remove and locate
 * commands, while the ITableMatrixOperate members let the main window refresh the chart or export
 * it as a picture.
 */
using MelveRel.Controls.GanttChart;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Controls.GanttChart.Common;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using Avalonia.Media;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.Command.WholeCommand;
using BusinessCommandService = GARVELIO.MelveRel.Command.BusinessDataCommand.BusinessCommandService;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using Avalonia.Media.Imaging;
using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.Interface;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Controls;
using GARVELIO.MelveRel.Language;

namespace GARVELIO.MelveRel.UI.GanttChart.ViewModels
{

    /// <summary>
    /// Implements ITableMatrixOperate, and OnActivated registers this instance as the global table
    /// operator, so main-window refresh, picture export and back/forward calls reach this chart
    /// while its tab is active. Several interface members have empty bodies or return null or false
    /// here.
    /// </summary>
    public class GanttChartViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        /// <summary>
        /// Setting the control also hands it to BaseGanttChart, but only if BaseGanttChart already
        /// exists. If the control is assigned before InitData, the chart model never receives it
        /// through this setter.
        /// </summary>
        private GanttPliot _melveRelGanttPliot;
        public GanttPliot MelveRelGanttPliot
        {
            get => _melveRelGanttPliot;
            set
            {
                _melveRelGanttPliot = value;
                if (BaseGanttChart != null)
                    BaseGanttChart.GanttPliotControl = value;
            }
        }

        #region 属性定义

        /// <summary>
        /// 数据项
        /// </summary>
        private DataItem mainData;

        /// <summary>
        /// Set in InitData only when the item's schema id resolves to a DiagramGantt; it is used
        /// only to pick the tab icon.
        /// </summary>
        private DiagramGantt CurrentGanttDiagram;

        /// <summary>
        /// Caption of the custom diagram for the item's schema, refreshed in FillConditionData and
        /// passed to the style dialog as the chart type name.
        /// </summary>
        private string chartTypeName;
        /// <summary>
        /// All toolbar commands are created in the constructor through InitGanttCommand, so they
        /// are non-null before any binding reads them.
        /// </summary>
        public ReactiveCommand<Unit, Unit> BackwardCommand { get; set; }

        public ReactiveCommand<Unit, Unit> ForwardCommand { get; set; }

        public ReactiveCommand<Unit, Unit> FixDataCommand { get; set; }
        public ReactiveCommand<Unit, Unit> DeleteDataCommand { get; set; }
        public ReactiveCommand<Unit, Unit> RemoveFromViewCommand { get; set; }
        public ReactiveCommand<Unit, Unit> RefreshCommand { get; set; }
        public ReactiveCommand<Unit, Unit> HideSetCommand { get; set; }
        public ReactiveCommand<Unit, Unit> DisplaySetCommand { get; set; }
        public ReactiveCommand<Unit, Unit> ShowGanttPropertyCommand { get; set; }
        public ReactiveCommand<Unit, Unit> ShowCharPropertyCommand { get; set; }

        private bool _IsVisibleToolBar = true;
        public bool IsVisibleToolBar
        {
            get { return _IsVisibleToolBar; }
            set => this.RaiseAndSetIfChanged(ref _IsVisibleToolBar, value);
        }

        /// <summary>
        /// IsVisibleHead and IsShowSet are always set as opposites by SetHeadVisible and
        /// FillConditionData: one shows the options area, the other shows the button that reveals
        /// it.
        /// </summary>
        private bool _IsVisibleHead;
        public bool IsVisibleHead
        {
            get { return _IsVisibleHead; }
            set => this.RaiseAndSetIfChanged(ref _IsVisibleHead, value);
        }

        private bool _IsShowSet = true;
        public bool IsShowSet
        {
            get { return _IsShowSet; }
            set => this.RaiseAndSetIfChanged(ref _IsShowSet, value);
        }

        private bool _IsNewNodeEnable = true;
        public bool IsNewNodeEnable
        {
            get => _IsNewNodeEnable;
            set => this.RaiseAndSetIfChanged(ref _IsNewNodeEnable, value);
        }

        /// <summary>
        /// The add, new, delete and remove enable flags are first derived from the selection in
        /// SetState and may then be overridden per schema in SetButtonStateByMainData.
        /// </summary>
        private bool _IsAddNodeEnable;
        public bool IsAddNodeEnable
        {
            get => _IsAddNodeEnable;
            set => this.RaiseAndSetIfChanged(ref _IsAddNodeEnable, value);
        }

        private bool _IsVisibleAddExistBtn;
        public bool IsVisibleAddExistBtn
        {
            get => _IsVisibleAddExistBtn;
            set => this.RaiseAndSetIfChanged(ref _IsVisibleAddExistBtn, value);
        }

        private bool _IsVisibleRemoveBtn = true;
        public bool IsVisibleRemoveBtn
        {
            get => _IsVisibleRemoveBtn;
            set => this.RaiseAndSetIfChanged(ref _IsVisibleRemoveBtn, value);
        }

        private bool _IsDeleteNodeEnable;
        public bool IsDeleteNodeEnable
        {
            get => _IsDeleteNodeEnable;
            set => this.RaiseAndSetIfChanged(ref _IsDeleteNodeEnable, value);
        }

        private bool _IsRemoveNodeEnable;
        public bool IsRemoveNodeEnable
        {
            get => _IsRemoveNodeEnable;
            set => this.RaiseAndSetIfChanged(ref _IsRemoveNodeEnable, value);
        }

        private bool _IsDisplaySetColumn;
        public bool IsDisplaySetColumn
        {
            get => _IsDisplaySetColumn;
            set => this.RaiseAndSetIfChanged(ref _IsDisplaySetColumn, value);
        }

        // The choices of the 标记 and 标签显示 boxes, read by position (see their Changed methods).
        private List<string> _MarkingDataSource = new() { "无", "日期范围" };
        public List<string> MarkingDataSource
        {
            get => _MarkingDataSource;
            set => this.RaiseAndSetIfChanged(ref _MarkingDataSource, value);
        }

        /// <summary>
        /// RaiseAndSetIfChanged only suppresses the notification, so OnSelectedMarkingChanged runs
        /// on every assignment. Each assignment therefore also stores the value through
        /// RefreshProperty, including the values FillConditionData has just read.
        /// </summary>
        private string _SelectedMarking;
        public string SelectedMarking
        {
            get => _SelectedMarking;
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedMarking, value);
                OnSelectedMarkingChanged();
            }
        }

        /// <summary>
        /// Position 0 means none, 1 means inside the bar with an icon and 2 means inside the bar
        /// without one. OnSelectedLabelingChanged acts on the index, so reordering this list
        /// changes behavior.
        /// </summary>
        private List<string> _LabelingDataSource = new() { "无", "在条内带图标", "在条内不带图标" };
        public List<string> LabelingDataSource
        {
            get => _LabelingDataSource;
            set => this.RaiseAndSetIfChanged(ref _LabelingDataSource, value);
        }

        private string _SelectedLabeling;
        public string SelectedLabeling
        {
            get => _SelectedLabeling;
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedLabeling, value);
                OnSelectedLabelingChanged();
            }
        }

        /// <summary>
        /// Each assignment moves the control's mark start and stores the date as yyyy-MM-dd. The
        /// time of day is dropped, so a reload parses it back as midnight.
        /// </summary>
        private DateTime _StartDateTime;
        public DateTime StartDateTime
        {
            get => _StartDateTime;
            set
            {
                this.RaiseAndSetIfChanged(ref _StartDateTime, value);
                OnStartDateTimeChanged();
            }
        }

        private bool _IsEnableStartDate;
        public bool IsEnableStartDate
        {
            get => _IsEnableStartDate;
            set => this.RaiseAndSetIfChanged(ref _IsEnableStartDate, value);
        }

        private DateTime _EndDateTime;
        public DateTime EndDateTime
        {
            get => _EndDateTime;
            set
            {
                this.RaiseAndSetIfChanged(ref _EndDateTime, value);
                OnEndDateTimeChanged();
            }
        }

        private bool _IsEnableEndDate;
        public bool IsEnableEndDate
        {
            get => _IsEnableEndDate;
            set => this.RaiseAndSetIfChanged(ref _IsEnableEndDate, value);
        }

        /// <summary>
        /// Like the other setters with a handler, every assignment both updates the control and
        /// writes the stored property.
        /// </summary>
        private bool _IsMarkToday;
        public bool IsMarkToday
        {
            get => _IsMarkToday;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsMarkToday, value);
                OnMarkTodayChanged();
            }
        }

        private bool _IsDisplayElementIcon;
        public bool IsDisplayElementIcon
        {
            get => _IsDisplayElementIcon;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsDisplayElementIcon, value);
                OnDisplayElementIconChanged();
            }
        }

        private bool _IsDisplayHorizontalLine;
        public bool IsDisplayHorizontalLine
        {
            get => _IsDisplayHorizontalLine;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsDisplayHorizontalLine, value);
                OnDisplayHorizontalLineChanged();
            }
        }

        /// <summary>
        /// Loaded from the "exhibitElementType" property but has no change handler, so changing it
        /// updates neither the control nor the stored property.
        /// </summary>
        private bool _IsCheckedType;
        public bool IsCheckedType
        {
            get => _IsCheckedType;
            set => this.RaiseAndSetIfChanged(ref _IsCheckedType, value);
        }

        /// <summary>
        /// InitUI sets this to false for every schema id, and its change handler has an empty body.
        /// </summary>
        private bool _IsDisplayType;
        public bool IsDisplayType
        {
            get => _IsDisplayType;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsDisplayType, value);
                OnDisplayTypeChanged();
            }
        }

        /// <summary>
        /// Each assignment runs OnNumOfPeriodTiersChanged, which rescales the time axis for the
        /// values 1 to 3 and reloads the rows for any value.
        /// </summary>
        private int _NumOfPeriodTiers;
        public int NumOfPeriodTiers
        {
            get => _NumOfPeriodTiers;
            set
            {
                this.RaiseAndSetIfChanged(ref _NumOfPeriodTiers, value);
                OnNumOfPeriodTiersChanged();
            }
        }

        /// <summary>
        /// Created per schema in InitData. Most methods here dereference it without a null check,
        /// so InitData must run before Load, the commands or selection events.
        /// </summary>
        private BaseGanttChartViewModel _BaseGanttChart;
        public BaseGanttChartViewModel BaseGanttChart
        {
            get => _BaseGanttChart;
            set => this.RaiseAndSetIfChanged(ref _BaseGanttChart, value);
        }

        /// <summary>
        /// Mirrors the tab history for mainData.Id and is refreshed by InitBackForwardEnable on
        /// activation and on ResetBackForwardEnable.
        /// </summary>
        private bool backEnable;

        public bool BackEnable
        {
            get { return this.backEnable; }
            set { this.RaiseAndSetIfChanged(ref this.backEnable, value); }
        }

        private bool forwardEnable;

        public bool ForwardEnable
        {
            get { return this.forwardEnable; }
            set { this.RaiseAndSetIfChanged(ref this.forwardEnable, value); }
        }

        public bool IsPresentationVisibleHead;

        /// <summary>
        /// An empty or null id means nothing is selected. The setter copies the id into
        /// BaseGanttChart.SelectedId, so clearing it after a delete or remove also clears the chart
        /// model's selection.
        /// </summary>
        public string selectId
        {
            get => _selectId;
            set
            {
                this._selectId = value;
                BaseGanttChart.SelectedId = value;
            }
        }

        /// <summary>
        /// Text form of the child bar color, read from "provisionBarColor" and replaced after the
        /// style dialog returns OK; orange is used wherever it is empty.
        /// </summary>
        private string _provisionBarColor;
        private string _selectId;

        #endregion

        #region 生命周期及回调

        /// <summary>
        /// The toolbar's commands exist before the view binds them.
        /// </summary>
        public GanttChartViewModel()
        {
            // Builds only the commands; no data or control is touched until InitData and Load.
            InitGanttCommand();
        }

        /// <summary>
        /// The order matters. InitGanttEvent and FillConditionData use MelveRelGanttPliot, so the
        /// control must be assigned before Load is called. InitData must also have run first,
        /// because mainData and BaseGanttChart are read everywhere here.
        /// </summary>
        public void Load()
        {
            InitUI();
            InitGanttEvent();
            FillConditionData();
            // Rows are built last, so they use the ColumnIds and EntryData that FillConditionData
            // has just loaded.
            LoadDataSource();
        }

        /// <summary>
        /// 初始化前进后退的按钮可用性
        /// </summary>
        private void InitBackForwardEnable()
        {
            // Returns without changing anything when called before InitData has set mainData.
            if (mainData == null)
            {
                return;
            }
            // Back and forward history is kept per tab by the item id, so both flags come from the
            // shared service entry for mainData.Id.
            BackEnable = TabBackForwardService.Instance().CanGoBack(mainData.Id);
            ForwardEnable = TabBackForwardService.Instance().CanGoForward(mainData.Id);
        }

        /// <summary>
        /// 初始化Command
        /// </summary>
        private void InitGanttCommand()
        {
            BackwardCommand = ReactiveCommand.Create(DoBackWard);
            ForwardCommand = ReactiveCommand.Create(DoForward);
            FixDataCommand = ReactiveCommand.Create(OnFixTreePosition);
            DeleteDataCommand = ReactiveCommand.Create(OnDeleteTreeNode);
            RemoveFromViewCommand = ReactiveCommand.Create(OnRemoveTreeNode);
            RefreshCommand = ReactiveCommand.Create(RefreshData);
            HideSetCommand = ReactiveCommand.Create(HideSet);
            DisplaySetCommand = ReactiveCommand.Create(DisplaySet);
            ShowGanttPropertyCommand = ReactiveCommand.Create(OpenPropertyForm);
            ShowCharPropertyCommand = ReactiveCommand.Create(OnShowChartProperty);
        }

        /// <summary>
        /// 后退
        /// </summary>
        private void DoBackWard()
        {
            // The main view performs the navigation for this tab's history; this view model only
            // passes its item id.
            GlobalInterfaceController.Instance().MainViewOperate.DoBackward(mainData.Id);
        }

        /// <summary>
        /// 前进
        /// </summary>
        private void DoForward()
        {
            GlobalInterfaceController.Instance().MainViewOperate.DoForward(mainData.Id);
        }

        /// <summary>
        /// 定位图元
        /// </summary>
        private void OnFixTreePosition()
        {
            // Locates the selected row's item in the product tree, or the chart's own item when
            // nothing is selected.
            if (!string.IsNullOrEmpty(selectId))
            {
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(selectId, "Central");
            }
            else
            {
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(mainData.Id, "Central");
            }
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        private void OnDeleteTreeNode()
        {
            // Runs only when a row is selected and its id resolves to a data item in the current
            // work; otherwise the command does nothing.
            if (!string.IsNullOrEmpty(selectId) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(selectId, out DataItem item))
            {
                // All steps up to EndTransactionCommandSet are grouped under one transaction named
                // after the deleted item's value.
                WholeCommandService.Instance().BeginTransactionCommandSet("删除模型：" + item.Value);
                // The row leaves the control and the id leaves EntryData before the list is
                // stored. For example, with EntryData a, b, c, deleting b stores "a;c".
                MelveRelGanttPliot.DeletedRow(selectId);//删除行
                BaseGanttChart.EntryData.Remove(selectId);
                GetPropertyInfo("entryData", string.Join(";", BaseGanttChart.EntryData));
                // Deletes the item from the product tree with TreeOperate.EChildren, after the
                // chart's own list has been updated.
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(item, TreeOperate.EChildren);
                selectId = string.Empty;
                // Rebuilds the rows after the selection is cleared, then runs the matrix refresh
                // command for the chart item inside the same transaction.
                LoadDataSource();
                BusinessCommandService.Instance()
                    .ExecuteCommand(new Command.BusinessDataCommand.MatrixRefreshDataCommand(mainData));
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

        private void OnRemoveTreeNode()
        {
            // The transaction opens even when nothing is selected; the reload and
            // EndTransactionCommandSet at the end run in both branches.
            WholeCommandService.Instance().BeginTransactionCommandSet("移除数据");
            // A row with no parent id is a top-level entry. Removing it drops the id from
            // "entryData" and the chart stops listing it. A child row is not dropped; its
            // "parentId/childId" pair goes into HiddenEntryData and is written to
            // "removedElements".
            if (string.IsNullOrEmpty(MelveRelGanttPliot.TableGrid.GetSElectedRow().PID))//顶层 即XY轴
            {
                // With no selection this branch changes nothing and only the reload below runs.
                if (!string.IsNullOrEmpty(selectId))
                {
                    MelveRelGanttPliot.DeletedRow(selectId);
                    BaseGanttChart.EntryData.Remove(selectId);
                    GetPropertyInfo("entryData", string.Join(";", BaseGanttChart.EntryData));
                    BusinessCommandService.Instance()
                        .ExecuteCommand(new MatrixRemoveFormViewCommand(mainData, selectId, true));
                    selectId = string.Empty;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(selectId))
                {
                    string pid = MelveRelGanttPliot.TableGrid.GetSElectedRow().PID;
                    // Stored as parent id, slash, child id; for example parent P1 and row C7 give
                    // "P1/C7", and the list is joined with ";" into "removedElements".
                    BaseGanttChart.HiddenEntryData.Add(pid + "/" + selectId);
                    MelveRelGanttPliot.DeletedRow(selectId);
                    GetPropertyInfo("removedElements", string.Join(";", BaseGanttChart.HiddenEntryData));
                    // For a child row, the remove command receives the parent id, while the
                    // top-level branch passes the removed row's own id.
                    BusinessCommandService.Instance()
                        .ExecuteCommand(new MatrixRemoveFormViewCommand(mainData, pid, true));
                    selectId = string.Empty;
                }
            }

            LoadDataSource();
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        /// <summary>
        /// Re-reads every stored setting and rebuilds the rows. InitData also subscribes it to
        /// BaseGanttChart.ModifyedDataHandler, so chart-model changes trigger the same full
        /// refresh.
        /// </summary>
        private void RefreshData()
        {
            FillConditionData();
            LoadDataSource();
        }

        private void HideSet()
        {
            SetHeadVisible(false);
        }

        private void DisplaySet()
        {
            SetHeadVisible(true);
        }

        private void SetHeadVisible(bool isVisible)
        {
            // The two flags are kept opposite; passing true shows the options area and hides the
            // show-set button.
            IsVisibleHead = isVisible;
            IsShowSet = !isVisible;
            // The stored flag is the head visibility, as FillConditionData reads it back.
            RefreshProperty("showOptionsArea", isVisible.ToString());
        }

        private void OpenPropertyForm()
        {
            // Opens the property form for the chart's own item, then locates that item in the
            // product tree.
            GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(mainData);
            ProductTreeServiceProxyer.Instance().FixPositionTreeNode(mainData.Id, "Central");
        }

        /// <summary>
        /// The async void handler shows the style dialog modally. Its owner is the desktop main
        /// window, or none when the application does not use a classic desktop lifetime.
        /// </summary>
        private async void OnShowChartProperty()
        {
            GanttStyleViewModel vm = new GanttStyleViewModel();
            // Orange is the starting color when no bar color is stored.
            Color provisionColor = Colors.Orange;
            if (!string.IsNullOrEmpty(_provisionBarColor))
            {
                Color.TryParse(_provisionBarColor, out provisionColor);
            }

            vm.InitData(provisionColor, IsDisplayHorizontalLine, SelectedLabeling, this._IsDisplayElementIcon, chartTypeName);
            GanttStyleView g = new GanttStyleView(vm);
            var result = await g.ShowDialog<Ursa.Controls.DialogResult>(
                (Avalonia.Application.Current?.ApplicationLifetime as
                    Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            // Only OK applies the changes. Setting IsDisplayHorizontalLine, SelectedLabeling and
            // IsDisplayElementIcon runs their handlers, which update the control and store each
            // property.
            if (result == Ursa.Controls.DialogResult.OK)
            {
                _provisionBarColor = vm.UcStyleViewModel.BarColor.ToString();
                IsDisplayHorizontalLine = vm.UcStyleViewModel.ShowHGridLine;
                SelectedLabeling = vm.UcStyleViewModel.BarsLabeling;
                IsDisplayElementIcon = vm.UcStyleViewModel.ShowIcons;
                // The bar color is stored directly with TrySetDataPropertyValue rather than
                // through RefreshProperty.
                mainData.TrySetDataPropertyValue("provisionBarColor", _provisionBarColor);
                // Both child bar colors get the same value, as they do in FillConditionData.
                MelveRelGanttPliot.MapBar.Param.ChildBarParam.BarColor1 = vm.UcStyleViewModel.BarColor;
                MelveRelGanttPliot.MapBar.Param.ChildBarParam.BarColor2 = vm.UcStyleViewModel.BarColor;
            }
        }

        public override void OnActivated()
        {
            base.OnActivated();

            // Only an instance that is not in presentation mode takes over the global operators.
            // It clears DiagramOperate and registers itself, so the shared menus act on this chart
            // and picture export is enabled.
            if (!((ITableMatrixOperate)this).IsPresentation)
            {
                GlobalInterfaceController.Instance().DiagramOperate = null;
                GlobalInterfaceController.Instance().TableMatrixOperate = this;
                GlobalInterfaceController.Instance().BottomMenuOperate.ResetBtnEnable(ButtonType.Print, false, true);
                GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("BtnExportPic", true);
            }

            // Runs for presentation instances too, so the back and forward buttons always match
            // this item's history after activation.
            InitBackForwardEnable();
        }

        public override void OnClosed()
        {
            // Restores the print button from the main view's current size and presentation state
            // and disables picture export, which undoes what OnActivated set.
            if (!((ITableMatrixOperate)this).IsPresentation)
            {
                GlobalInterfaceController.Instance().TableMatrixOperate = null;

                var canChangeSize = GlobalInterfaceController.Instance().MainViewOperate.GetBottomIsCanChangeSize();
                var canPresentation =
                    GlobalInterfaceController.Instance().MainViewOperate.GetBottomIsCanPresentation();
                GlobalInterfaceController.Instance().BottomMenuOperate.ResetBtnEnable(ButtonType.Print,
                    canChangeSize, canPresentation);
                GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("BtnExportPic", false);
            }

            // Drops this item's history entry and asks the remaining registered operators to
            // refresh their back and forward buttons. For a non-presentation instance,
            // TableMatrixOperate was nulled above, so only DiagramOperate is notified.
            TabBackForwardService.Instance().RemoveDiagramId(mainData.Id);
            GlobalInterfaceController.Instance().DiagramOperate?.ResetBackForwardEnable();
            GlobalInterfaceController.Instance().TableMatrixOperate?.ResetBackForwardEnable();
        }

        /// <summary>
        /// Must run before Load and before the control is assigned, because the control setter
        /// forwards to BaseGanttChart and Load reads mainData throughout.
        /// </summary>
        public override void InitData(DataItem dataItem, bool readOnly)
        {
            this.mainData = dataItem;
            // The schema id alone chooses the chart model subclass; see GetGanttChartInstance.
            this.BaseGanttChart = GetGanttChartInstance(dataItem.SchemaId);
            this.BaseGanttChart.ModifyedDataHandler += this.RefreshData;
            this.IsReadOnly = readOnly;
            this.BaseGanttChart.MainData = dataItem;
            this.Caption = dataItem.Value;
            ID = dataItem.Id;
            // The tab icon is set only when the schema resolves to a DiagramGantt; otherwise Image
            // keeps its previous value.
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(dataItem.SchemaId, out var metaDiagram))
            {
                CurrentGanttDiagram = metaDiagram as DiagramGantt;
            }

            if (CurrentGanttDiagram != null)
            {
                this.Image = ProductImageService.Instance().GetImageByUrl(CurrentGanttDiagram.Icon);
            }
        }

        #endregion

        public override void SwitchReadonlyStatus(bool readOnly)
        {
        }

        #region IMatrixOperate接口实现

        /// <summary>
        /// Always returns a menu. It stays empty when there is no chart model; otherwise the chart
        /// model fills it with its new-item entries.
        /// </summary>
        public ContextMenu GetCreateContextMenu()
        {
            ContextMenu cm = new ContextMenu();
            //新建
            if (BaseGanttChart != null)
                BaseGanttChart.AddNew(cm);
            return cm;
        }

        /// <summary>
        /// Same pattern as GetCreateContextMenu, with the chart model adding its add-existing
        /// entries.
        /// </summary>
        public ContextMenu GetAddContextMenu()
        {
            ContextMenu cm = new ContextMenu();
            //添加已有
            if (BaseGanttChart != null)
                BaseGanttChart.AddExistDataItemWithMenu(cm);
            return cm;
        }

        public void AddExistDataItem()
        {
            if (BaseGanttChart != null)
                BaseGanttChart.AddExistDataItem();
        }

        /// <summary>
        /// Column-setting entries come from the chart model, with an empty menu when it is missing.
        /// </summary>
        public ContextMenu GetColContextMenu()
        {
            ContextMenu cm = new ContextMenu();
            if (BaseGanttChart != null)
                BaseGanttChart.LoadColSetData(cm);
            return cm;
        }

        /// <summary>
        /// The property name is ignored; every stored setting is re-read.
        /// </summary>
        void ITableMatrixOperate.RefreshCondition(string propertyName)
        {
            FillConditionData();
        }

        /// <summary>
        /// SetEntryData is the only place that reads "removedElements", so this path refreshes both
        /// the visible and the hidden entry lists before rebuilding.
        /// </summary>
        void ITableMatrixOperate.RefreshDatas()
        {
            SetEntryData();
            LoadDataSource();
        }

        void ITableMatrixOperate.RefreshDataByDisplayModel(TableDisplayMode mode)
        {
        }

        /// <summary>
        /// The arguments are ignored; the lists are re-read from the stored properties and the rows
        /// rebuilt.
        /// </summary>
        void ITableMatrixOperate.RemoveFormView(List<DataItem> dataItems, bool isRow)
        {
            SetEntryData();
            LoadDataSource();
        }

        /// <summary>
        /// As with RemoveFormView, the added items come from the stored entry lists, not from the
        /// arguments.
        /// </summary>
        void ITableMatrixOperate.AddExisting(List<DataItem> dataItems, bool isRow)
        {
            SetEntryData();
            LoadDataSource();
        }

        void ITableMatrixOperate.MoveData(string id, bool isUp, bool isRow)
        {
        }

        void ITableMatrixOperate.ChangeAxes()
        {
        }

        void ITableMatrixOperate.NodeCollegeOrExpand(string id, bool isExpand, bool isRow)
        {
        }

        void ITableMatrixOperate.SetColumns()
        {
        }

        /// <summary>
        /// This overload also ignores its arguments and reloads from the stored lists.
        /// </summary>
        void ITableMatrixOperate.RemoveFormView(List<string> ids, bool isRemove)
        {
            SetEntryData();
            LoadDataSource();
        }

        DataItem ITableMatrixOperate.getCurrentDataItem()
        {
            return mainData;
        }

        Diagram ITableMatrixOperate.GetCurrentDiagram()
        {
            return null;
        }

        /// <summary>
        /// Explicit interface property; OnActivated and OnClosed read it through a cast to decide
        /// whether to touch the global operators.
        /// </summary>
        bool ITableMatrixOperate.IsPresentation { get; set; }

        void ITableMatrixOperate.OnGrid()
        {
        }

        void ITableMatrixOperate.OnExpand()
        {
        }

        void ITableMatrixOperate.OnScale(double value)
        {
        }

        bool ITableMatrixOperate.IsShowProgress { get; set; }

        object ITableMatrixOperate.GetAllData()
        {
            return null;
        }

        /// <summary>
        /// Captures the chart as an image and returns it. The image is written to a file only when
        /// a name is given and the image is a RenderTargetBitmap; null is returned when no control
        /// is assigned.
        /// </summary>
        IImage ITableMatrixOperate.SavePicture(string imgName)
        {
            //甘特图截屏
            if (MelveRelGanttPliot != null)
            {
                var bitmap = MelveRelGanttPliot.GetImage(true);
                if (!string.IsNullOrEmpty(imgName))
                {
                    if (bitmap is RenderTargetBitmap b)
                        b.Save(imgName);
                }
                return bitmap;
            }
            else
            {
                return null;
            }
        }

        void ITableMatrixOperate.HistoryOperUndo(ICommand command)
        {
        }

        void ITableMatrixOperate.HistoryOperRedo(ICommand command)
        {
        }

        /// <summary>
        /// Lets the main view or OnClosed of another tab refresh this tab's back and forward
        /// buttons.
        /// </summary>
        void ITableMatrixOperate.ResetBackForwardEnable()
        {
            InitBackForwardEnable();
        }

        /// <summary>
        /// Excel export is not offered for this chart and always reports false.
        /// </summary>
        bool ITableMatrixOperate.ExportExcel(string path)
        {
            return false;
        }

        #endregion

        #region 实例方法

        #region 初始化

        /// <summary>
        /// Maps the schema id to a chart model subclass, and any other id gets the base model. The
        /// comparison is ordinal and case-sensitive, so an id that differs only in letter case
        /// falls to the default. InitUI and SetButtonStateByMainData switch on the same id lists,
        /// so the three switches should change together.
        /// </summary>
        private BaseGanttChartViewModel GetGanttChartInstance(string schemaId)
        {
            switch (schemaId)
            {
                case "52617D14-AB94-445B-B7AD-85012CA52BE4":
                case "9a402ca7-a1b5-4219-8557-74bc805c76a9":
                case "2e162a53-3560-4a43-9e0f-c42f0814dbad":
                case "3e7df40d-67b6-3136-6cda-ef04c8ba16e8":
                    return new StrategicPhasingViewModel();
                case "70BE8FA6-9F9E-4508-9BF4-3FAAAAC8B757":
                    return new PersonnelAvailabilityGanttChartViewModel();
                case "43b741a7-9be0-4bcb-9c05-7cbf391ee458":
                case "25bb0ee1-c5b0-e4c2-ef84-c4862192ea7b":
                    return new ServicesRoadmapViewModel();
                case "A837502A-D4B8-4FFC-AB82-687EF053B975":
                case "D6288B47-FE51-4E34-8CC2-C4112AC46F1C":
                case "c04eb9cd-bb25-4955-86c4-38593e9e95d9":
                case "b39a22e5-133b-1992-3b3e-982c905ebefc":
                case "9c7e1ce0-eaac-4927-9cb6-341caee82199":
                    return new PersonnelEvolutionViewModel();
                case "C108E8E0-81C3-425D-AD32-94DA89C3A4E4":
                case "f91780ce-7c05-d9f9-c170-4be6bcd0cae3":
                case "0aa4b202-4ff1-46d8-a405-42849f7568d9":
                case "3a3a1592-2462-440e-8e83-9a64565fb61f":
                    return new ProjectRoadmapViewModel();
                default:
                    return new BaseGanttChartViewModel();
            }
        }

        /// <summary>
        /// Reads each stored setting into the bound properties. The setters run their handlers, so
        /// the control is updated and the values are written back through RefreshProperty in the
        /// same pass.
        /// </summary>
        private void FillConditionData()
        {
            BaseGanttChart.EntryElementType = GetProperty("entryElementType");
            // Only a parsable flag is applied: "True" shows the options area and hides the
            // show-set button, while an empty or other value keeps the current state.
            if (bool.TryParse(GetProperty("showOptionsArea"), out bool showOptionArea))
            {
                IsVisibleHead = showOptionArea;
                IsShowSet = !showOptionArea;
            }

            // The marking mode is applied before the dates, so a "日期范围" mode first marks the old
            // dates and the two date setters then move the marks to the stored ones.
            SetMarkingMode();
            SetMarkingStartDate();
            SetMarkingEndDate();
            SetIsMarkToday();
            SetShowElementIcons();
            SetShowHorizontalGridLines();
            SetExhibitElementType();
            Color provisionColor = Colors.Orange;
            // A stored color that is empty or cannot be parsed leaves the bar color orange.
            _provisionBarColor = GetProperty("provisionBarColor");
            if (!string.IsNullOrEmpty(_provisionBarColor) &&
                Color.TryParse(_provisionBarColor, out Color aboveColor))
            {
                provisionColor = aboveColor;
            }

            // An empty or unknown labeling gives index -1 in OnSelectedLabelingChanged, which
            // turns icons off and puts labels on the left.
            SelectedLabeling = GetProperty("provisionBarLabeling");
            MelveRelGanttPliot.MapBar.Param.ChildBarParam.BarColor1 = provisionColor;
            MelveRelGanttPliot.MapBar.Param.ChildBarParam.BarColor2 = provisionColor;
            // Lists are stored as ";"-joined ids; for example "a;b" becomes a list of a and b.
            BaseGanttChart.ColumnIds = GetProperty("columnIds")?.Split(';').ToList();
            BaseGanttChart.EntryData = GetProperty("entryData")?.Split(';').ToList();
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(mainData.SchemaId, out var metaDiagram))
            {
                chartTypeName = metaDiagram.Caption;
            }
            // Runs after the marking mode is set, so read-only status overrides the date boxes
            // that SetMarkingMode enabled.
            SetConditionEnabled();
            SetBarItemEnabled();
        }

        /// <summary>
        /// 初始化甘特图事件
        /// </summary>
        private void InitGanttEvent()
        {
            // Starts at 30, the same day length that three period tiers use. Each call adds the
            // four handlers again, so Load should run once per control.
            MelveRelGanttPliot.MapBar.DayLength = 30f;
            MelveRelGanttPliot.TableGrid.SelectedRow += TableGrid_SelectedRow;
            MelveRelGanttPliot.MapBar.SelectedBar += MapBar_SelectedBar;
            MelveRelGanttPliot.TableGrid.CellValueChanged += TableGrid_CellValueChanged;
            MelveRelGanttPliot.MapBar.ZoomLevelChanged += MapBar_ZoomLevelChanged;
        }

        private void MapBar_ZoomLevelChanged(GanttMap arg1, double arg2)
        {
        }

        /// <summary>
        /// 单元格内容发生了修改（行（名字）/列头修改）
        /// </summary>
        /// <param name="obj"></param>
        private void TableGrid_CellValueChanged(GanttCell obj)
        {
            // Only the name column renames an item; for the two listed schema ids the "配置版本"
            // column is used instead. Edits in other columns do nothing here.
            var targetName = "名称";
            if (mainData.SchemaId == "A837502A-D4B8-4FFC-AB82-687EF053B975" ||
                mainData.SchemaId == "43b741a7-9be0-4bcb-9c05-7cbf391ee458")
            {
                targetName = "配置版本";
            }

            if (obj.Column.Name == targetName && SingleApp.Instance().CurrentWork
                    .TryGetDataItem(obj.Row.ID, out DataItem currentData))
            {
                // Renames the item from the cell text and updates its tree node; this happens only
                // when the row id resolves to a data item.
                currentData.Value = obj.Value.ToString();
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(currentData);
            }
        }

        /// <summary>
        /// Barl被选中
        /// </summary>
        /// <param name="obj"></param>
        private void MapBar_SelectedBar(GanttBarItem obj)
        {
            // A null bar gives a null id, which SetState treats as no selection.
            SetState(obj?.BusinessID);
        }

        /// <summary>
        /// Rowl被选中
        /// </summary>
        /// <param name="obj"></param>
        private void TableGrid_SelectedRow(GanttRow obj)
        {
            // After SetState, delete stays enabled only when the tree reports the item as
            // Attached. This overrides the selection-based value, so a selected but unattached
            // item can be removed but not deleted.
            SetBarItemEnabled(true);
            SetState(obj?.BusinessID);
            if (!string.IsNullOrEmpty(selectId))
            {
                var stste = ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(selectId);
                IsDeleteNodeEnable = stste == DataItemState.Attached;
            }
        }

        /// <summary>
        /// 加载行列数据
        /// </summary>
        private void LoadDataSource()
        {
            // Columns are built before rows, and nothing happens without a chart model.
            if (BaseGanttChart != null)
            {
                BaseGanttChart.AddColumn();
                BaseGanttChart.AddRow();
            }
        }

        /// <summary>
        /// 数据标识（标识栏开始和结束日期的标识方式）修改方法
        /// </summary>
        private void OnSelectedMarkingChanged()
        {
            // Acts on the position in the list, not on the text. An unknown value returns before
            // anything is stored; index 1 shows the range with the current dates, and index 0 or
            // any later index hides it and disables the date boxes.
            var index = _MarkingDataSource.IndexOf(SelectedMarking);
            if (index < 0) return;
            if (index == 0)
            {
                MelveRelGanttPliot.MapBar.VisibleMarkRange = false;
                IsEnableStartDate = false;
                IsEnableEndDate = false;
            }
            else if (index == 1)
            {
                MelveRelGanttPliot.MapBar.VisibleMarkRange = true;
                IsEnableStartDate = true;
                IsEnableEndDate = true;
                MelveRelGanttPliot.MapBar.MarkStartTime = StartDateTime;
                MelveRelGanttPliot.MapBar.MarkEndTime = EndDateTime;
            }
            else
            {
                MelveRelGanttPliot.MapBar.VisibleMarkRange = false;
                IsEnableStartDate = false;
                IsEnableEndDate = false;
            }

            // The text of the choice is stored, not its index, and SetMarkingMode later compares
            // that text with "无".
            this.RefreshProperty("markingMode", SelectedMarking);
        }

        /// <summary>
        /// 标注（考核进度条文字标注的显示）的修改方法
        /// </summary>
        private void OnSelectedLabelingChanged()
        {
            // With no match the index is -1. Icons are drawn only at index 1, and labels are
            // centered only at index 0, so -1 and 2 both put labels on the left without icons.
            int selectLabeling = _LabelingDataSource.IndexOf(SelectedLabeling);
            try
            {
                MelveRelGanttPliot.MapBar.Param.MainBarParam.IsDrawImage = selectLabeling == 1;
                MelveRelGanttPliot.MapBar.Param.ChildBarParam.IsDrawImage = selectLabeling == 1;
                // The try covers only the bar settings.
                if (selectLabeling != 0)
                {
                    MelveRelGanttPliot.MapBar.Param.MainBarParam.PositionType = LabelPositionType.Left;
                    MelveRelGanttPliot.MapBar.Param.ChildBarParam.PositionType = LabelPositionType.Left;
                }
                else
                {
                    MelveRelGanttPliot.MapBar.Param.MainBarParam.PositionType = LabelPositionType.Middle;
                    MelveRelGanttPliot.MapBar.Param.ChildBarParam.PositionType = LabelPositionType.Middle;
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }

            this.RefreshProperty("provisionBarLabeling", SelectedLabeling);
        }

        /// <summary>
        /// 开始日期修改方法
        /// </summary>
        private void OnStartDateTimeChanged()
        {
            // Moves the visible mark even when the range is hidden; the stored date keeps only the
            // day.
            MelveRelGanttPliot.MapBar.MarkStartTime = StartDateTime;
            RefreshProperty("markingStartDate", StartDateTime.ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// 结束日期修改方法
        /// </summary>
        private void OnEndDateTimeChanged()
        {
            MelveRelGanttPliot.MapBar.MarkEndTime = EndDateTime;
            RefreshProperty("markingEndDate", EndDateTime.ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// 标识今天
        /// </summary>
        private void OnMarkTodayChanged()
        {
            // Applies the today marker to the control and stores the flag as "True" or "False".
            MelveRelGanttPliot.MapBar.MarkToday = IsMarkToday;
            RefreshProperty("isMarkToday", IsMarkToday.ToString());
        }

        /// <summary>
        /// 显示数据图元图标
        /// </summary>
        private void OnDisplayElementIconChanged()
        {
            // Icon display affects the table grid, not the bars, which use the labeling setting
            // instead.
            MelveRelGanttPliot.TableGrid.Param.IsDrawImage = IsDisplayElementIcon;
            RefreshProperty("showElementIcons", IsDisplayElementIcon.ToString());
        }

        /// <summary>
        /// 显示水平网络线
        /// </summary>
        private void OnDisplayHorizontalLineChanged()
        {
            // The horizontal grid lines belong to the bar map and are stored as "True" or "False".
            MelveRelGanttPliot.MapBar.VisibleHorGrid = IsDisplayHorizontalLine;
            RefreshProperty("showHorizontalGridLines", IsDisplayHorizontalLine.ToString());
        }

        private void OnDisplayTypeChanged()
        {
        }

        private void OnNumOfPeriodTiersChanged()
        {
            // One tier shows years only at 0.5 per day, two add months at 4, and three add days at
            // 30. For example, a value of 2 shows months without days. Any other value keeps the
            // current scale, but the rows are reloaded regardless.
            switch (NumOfPeriodTiers)
            {
                case 1:
                    MelveRelGanttPliot.MapBar.DisplayMonth = false;
                    MelveRelGanttPliot.MapBar.DisplayDay = false;
                    MelveRelGanttPliot.MapBar.DayLength = 0.5f;
                    break;
                case 2:
                    MelveRelGanttPliot.MapBar.DisplayMonth = true;
                    MelveRelGanttPliot.MapBar.DisplayDay = false;
                    MelveRelGanttPliot.MapBar.DayLength = 4f;
                    break;
                case 3:
                    MelveRelGanttPliot.MapBar.DisplayMonth = true;
                    MelveRelGanttPliot.MapBar.DisplayDay = true;
                    MelveRelGanttPliot.MapBar.DayLength = 30;
                    break;
            }

            LoadDataSource();
        }

        #endregion

        #region 设置属性

        /// <summary>
        /// 更改属性方法
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="newValue"></param>
        private void RefreshProperty(string propertyName, string newValue)
        {
            // Nothing is written in read-only mode or when the item lacks the named property.
            // Otherwise the value is written inside a transaction even if it is unchanged, and the
            // property panel and matrix condition are refreshed.
            if (IsReadOnly) return;
            var property = mainData.TryGetDataProperty(propertyName, out var dataProperty);
            if (dataProperty != null)
            {
                var oldValue = dataProperty.Value;
                WholeCommandService.Instance().BeginTransactionCommandSet("属性修改");
                //属性命令处理
                mainData.TrySetDataPropertyValueBy(dataProperty.SchemaId, newValue);
                //属性位置刷新
                GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(dataProperty.SchemaId);
                GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(mainData);
                BusinessCommandService.Instance().ExecuteCommand(
                    new Command.BusinessDataCommand.MatrixRefreshConditionCommand(mainData, dataProperty.SchemaId));
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

        /// <summary>
        /// 得到所选列的列属性
        /// </summary>
        /// <param name="propertyId"></param>
        /// <returns></returns>
        private string GetProperty(string propertyId)
        {
            // A missing property yields an empty string, which the parsing setters treat as "keep
            // the current value".
            if (mainData.TryGetDataProperty(propertyId, out DataProperty p))
            {
                return p.Value;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null and writes nothing when read-only, when the property is missing or when the
        /// value is unchanged. For example, storing "a;b" over "a;b" returns null. It opens no
        /// transaction, so callers wrap it in theirs.
        /// </summary>
        private PropertyInfo GetPropertyInfo(string propertyName, string newValue)
        {
            if (IsReadOnly) return null;
            string oldValue = null;
            var property = mainData.TryGetDataProperty(propertyName, out var dataProperty);
            if (dataProperty != null)
                oldValue = dataProperty.Value;
            if (dataProperty == null || oldValue == newValue)
                return null;
            //属性命令处理
            mainData.TrySetDataPropertyValueBy(dataProperty.SchemaId, newValue);
            //属性位置刷新
            GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(dataProperty.SchemaId);
            // The returned old and new values are not used by the callers shown here; the write
            // itself is the effect they need.
            return new PropertyInfo(dataProperty, oldValue, newValue);
        }

        #endregion

        #region 条件数据设置

        /// <summary>
        /// 标识模式（标识栏开始和结束日期的标识方式）
        /// </summary>
        private void SetMarkingMode()
        {
            // An empty stored mode leaves the current selection and runs no handler. Any mode
            // other than "无" enables the date boxes, which SetConditionEnabled may disable again.
            var markingMode = GetProperty("markingMode");
            if (!string.IsNullOrEmpty(markingMode))
            {
                SelectedMarking = markingMode;
                if (markingMode != "无")
                {
                    IsEnableStartDate = true;
                    IsEnableEndDate = true;
                }
            }
        }

        /// <summary>
        /// 标识开始日期
        /// </summary>
        private void SetMarkingStartDate()
        {
            // A missing or unparsable date falls back to the current time, and the setter then
            // stores that date.
            StartDateTime =
                DateTime.TryParse(GetProperty("markingStartDate"), out DateTime result) ? result : DateTime.Now;
        }

        /// <summary>
        /// 标识结束日期
        /// </summary>
        private void SetMarkingEndDate()
        {
            EndDateTime = DateTime.TryParse(GetProperty("markingEndDate"), out DateTime result)
                ? result
                : DateTime.Now;
        }

        /// <summary>
        /// 标识今天
        /// </summary>
        private void SetIsMarkToday()
        {
            // Only "True" or "False" (any case) is applied; anything else leaves the flag and the
            // control unchanged and writes nothing.
            if (bool.TryParse(GetProperty("isMarkToday"), out bool clearResult))
            {
                IsMarkToday = clearResult;
            }
        }

        /// <summary>
        /// 显示元素图标
        /// </summary>
        private void SetShowElementIcons()
        {
            if (bool.TryParse(GetProperty("showElementIcons"), out bool clearResult))
            {
                IsDisplayElementIcon = clearResult;
            }
        }

        /// <summary>
        /// 显示水平网格线
        /// </summary>
        private void SetShowHorizontalGridLines()
        {
            if (bool.TryParse(GetProperty("showHorizontalGridLines"), out bool clearResult))
            {
                IsDisplayHorizontalLine = clearResult;
            }
        }

        /// <summary>
        /// 展示元素类型
        /// </summary>
        private void SetExhibitElementType()
        {
            // Reads "exhibitElementType", the same flag that IsCheckedType shows.
            if (bool.TryParse(GetProperty("exhibitElementType"), out bool clearResult))
            {
                IsCheckedType = clearResult;
            }
        }

        private void SetConditionEnabled()
        {
            // Read-only disables both date boxes. When editable, they are disabled only for the
            // "无" mode; for example, "日期范围" while editable enables both.
            var notReadOnly = !IsReadOnly;
            if (SelectedMarking == "无" && notReadOnly)
            {
                IsEnableStartDate = false;
                IsEnableEndDate = false;
            }
            else
            {
                IsEnableStartDate = notReadOnly;
                IsEnableEndDate = notReadOnly;
            }
        }

        /// <summary>
        /// 设置EntryData
        /// </summary>
        private void SetEntryData()
        {
            // Reloads both entry lists, which ITableMatrixOperate callers change through stored
            // properties.
            BaseGanttChart.EntryData = GetProperty("entryData")?.Split(';').ToList();
            BaseGanttChart.HiddenEntryData = GetProperty("removedElements")?.Split(';').ToList();
        }

        #endregion

        /// <summary>
        /// 初始化
        /// </summary>
        private void InitUI()
        {
            // Every branch hides the element type option, and only the four ids in the second
            // group allow column setting.
            switch (mainData.SchemaId)
            {
                case "52617D14-AB94-445B-B7AD-85012CA52BE4":
                case "9a402ca7-a1b5-4219-8557-74bc805c76a9":
                case "2e162a53-3560-4a43-9e0f-c42f0814dbad":
                case "3e7df40d-67b6-3136-6cda-ef04c8ba16e8":
                case "70BE8FA6-9F9E-4508-9BF4-3FAAAAC8B757":
                case "43b741a7-9be0-4bcb-9c05-7cbf391ee458":
                case "25bb0ee1-c5b0-e4c2-ef84-c4862192ea7b":
                case "A837502A-D4B8-4FFC-AB82-687EF053B975":
                case "D6288B47-FE51-4E34-8CC2-C4112AC46F1C":
                case "c04eb9cd-bb25-4955-86c4-38593e9e95d9":
                case "b39a22e5-133b-1992-3b3e-982c905ebefc":
                case "9c7e1ce0-eaac-4927-9cb6-341caee82199":
                    ShowChkType(false);
                    CanSetColumns(false);
                    break;
                case "C108E8E0-81C3-425D-AD32-94DA89C3A4E4":
                case "f91780ce-7c05-d9f9-c170-4be6bcd0cae3":
                case "0aa4b202-4ff1-46d8-a405-42849f7568d9":
                case "3a3a1592-2462-440e-8e83-9a64565fb61f":
                    ShowChkType(false);
                    CanSetColumns(true);
                    break;
                default:
                    ShowChkType(false);
                    CanSetColumns(false);
                    break;
            }
        }

        /// <summary>
        /// 是否展示元素类参数项
        /// </summary>
        /// <param name="flag"></param>
        private void ShowChkType(bool flag)
        {
            IsDisplayType = flag;
        }

        /// <summary>
        /// 设置列
        /// </summary>
        private void CanSetColumns(bool flag)
        {
            IsDisplaySetColumn = flag;
        }

        /// <summary>
        /// 设置状态
        /// </summary>

        private void SetState(string obj)
        {
            // The flag named selectHaveValue is true when nothing is selected. For example, an
            // empty id while editable enables add and new and disables delete and remove;
            // read-only disables all four.
            selectId = obj;
            var canEdit = !IsReadOnly;
            var selectHaveValue = string.IsNullOrEmpty(selectId);
            IsAddNodeEnable = selectHaveValue && canEdit;
            IsNewNodeEnable = selectHaveValue && canEdit;
            IsDeleteNodeEnable = !selectHaveValue && canEdit;
            IsRemoveNodeEnable = !selectHaveValue && canEdit;
            // The property panel shows the selected item, or the chart item when the id does not
            // resolve.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(obj, out DataItem currentObj))
            {
                GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(currentObj);
            }
            else
            {
                GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(mainData);
            }

            // Schema-specific rules run last and can override the enable flags set above.
            SetButtonStateByMainData();
        }

        /// <summary>
        /// 设置属性
        /// </summary>        
        private void SetBarItemEnabled(bool isEditState = true)
        {
        }

        /// <summary>
        /// 按钮状态根据数据项类型设置
        /// </summary>
        private void SetButtonStateByMainData()
        {
            // Ids not listed keep the flags from SetState. The listed groups may re-enable add and
            // new regardless of selection, and the two hidden-button flags are not set back to
            // visible here.
            var isEditState = !IsReadOnly;
            switch (mainData.SchemaId)
            {
                case "52617D14-AB94-445B-B7AD-85012CA52BE4":
                case "9a402ca7-a1b5-4219-8557-74bc805c76a9":
                case "2e162a53-3560-4a43-9e0f-c42f0814dbad":
                case "3e7df40d-67b6-3136-6cda-ef04c8ba16e8":
                case "70BE8FA6-9F9E-4508-9BF4-3FAAAAC8B757": //战略期	节奏表 人力可用性
                    IsAddNodeEnable = isEditState;
                    IsNewNodeEnable = isEditState;
                    break;
                case "43b741a7-9be0-4bcb-9c05-7cbf391ee458":
                case "25bb0ee1-c5b0-e4c2-ef84-c4862192ea7b":
                    IsNewNodeEnable = isEditState;
                    IsVisibleAddExistBtn = false;
                    break;
                case "A837502A-D4B8-4FFC-AB82-687EF053B975":
                case "D6288B47-FE51-4E34-8CC2-C4112AC46F1C":
                case "c04eb9cd-bb25-4955-86c4-38593e9e95d9": //人员演变视图
                case "b39a22e5-133b-1992-3b3e-982c905ebefc": //人员梳理甘特图
                case "9c7e1ce0-eaac-4927-9cb6-341caee82199": //人员梳理视图
                    IsVisibleAddExistBtn = false;
                    IsNewNodeEnable = isEditState;
                    IsVisibleRemoveBtn = false;
                    break;
                case "C108E8E0-81C3-425D-AD32-94DA89C3A4E4":
                case "f91780ce-7c05-d9f9-c170-4be6bcd0cae3":
                case "0aa4b202-4ff1-46d8-a405-42849f7568d9":
                case "3a3a1592-2462-440e-8e83-9a64565fb61f":
                    IsAddNodeEnable = isEditState;
                    IsNewNodeEnable = isEditState;
                    break;
            }
        }

        #endregion
    }
}
