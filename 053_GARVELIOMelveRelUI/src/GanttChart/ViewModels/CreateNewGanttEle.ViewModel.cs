/*
 * Drives a three-step wizard that either creates a Gantt element of a given schema or picks an
 * existing item, and then records its start and end dates. The constructor builds the step titles,
 * creates a single-selection list and two date pickers with their views, sets the list's schema
 * filter, loads it, and checks whether a valid item is already selected. The three checkbox
 * properties act as mutually exclusive step selectors: checking one clears the other two, moves
 * currentStep, sets the Back and Next buttons and the title, and raises GanttWizardStepChanged.
 * BtnFinishSaveData checks the selection again and writes the values, leaving the item in
 * rtnDataItem.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.ViewModels;
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.UI.GanttChart.ViewModels;

public class CreateNewGanttEleViewModel : ViewModelBase
{
    private string parentId = null;
    private string _schemaId;
    /// <summary>
    /// Set only by BtnFinishSaveData, to the newly created item or the selected existing one; it
    /// stays null if validation fails or no item is produced.
    /// </summary>
    public DataItem rtnDataItem = null;   // 返回创建的元素
    /// <summary>
    /// Chooses the mode for InitUI and BtnFinishSaveData: true builds a new item whose classifier
    /// is the selection, false edits the selected item itself.
    /// </summary>
    private bool _isCreateNew;   // 新建还是引用

    private string titleName;


    /// <summary>
    /// Raised by each checkbox handler with the step just entered; during construction nothing has
    /// assigned it yet, so the ?. call skips it.
    /// </summary>
    public Action<GanttWizardStep> GanttWizardStepChanged;

    private SingleSelectionViewModel UcActualStrategicPhaseVm;
    public SingleSelectionView UcActualStrategicPhaseView;

    private SelectDateTimeViewModel UcStartDateVm;
    public SelectDateTimeView UcStartDateView;

    private SelectDateTimeViewModel UcEndDateVm;
    public SelectDateTimeView UcEndDateView;



    /// <summary>
    /// 开始时间
    /// </summary>
    public string StartDate { get; set; }

    /// <summary>
    /// 结束时间
    /// </summary>
    public string EndDate { get; set; }

    /// <summary>
    /// Holds "1", "2" or "3" once a step is entered; it stays empty if the initial CheckSelectData
    /// finds a valid selection, since no step is then activated.
    /// </summary>
    public string currentStep = string.Empty;
    private string _FormTitle = "甘特图创建向导";


    private string _Step1CheckBoxContent = "选择实际战略阶段";

    TitleViewModel titleViewModel = new TitleViewModel();


    /// <summary>
    /// 页面标题
    /// </summary>
    public string FormTitle
    {
        get => _FormTitle;
        set => this.RaiseAndSetIfChanged(ref _FormTitle, value);
    }

    /// <summary>
    /// 第一步复选框的内容
    /// </summary>
    public string Step1CheckBoxContent
    {
        get => _Step1CheckBoxContent;
        set => this.RaiseAndSetIfChanged(ref _Step1CheckBoxContent, value);
    }

    /// <summary>
    /// 标题
    /// </summary>
    public TitleViewModel TitleViewModel
    {
        get => titleViewModel;
        set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
    }

    /// <summary>
    /// Each key maps to a pair, index 0 being the step title and index 1 its description;
    /// "NameOwning" serves step 1, "SelectPhases" step 2 and "SetProperty" step 3.
    /// </summary>
    private Dictionary<string, List<string>> TitleDescriptionDic;

    private bool _ActualStrategicPhaseIsChecked;
    /// <summary>
    /// 是否选中复选框
    /// </summary>
    public bool ActualStrategicPhaseIsChecked
    {
        get => _ActualStrategicPhaseIsChecked;
        set
        {
            this.RaiseAndSetIfChanged(ref _ActualStrategicPhaseIsChecked, value);
            // Runs on every assignment, even when the value is unchanged, because it sits after
            // RaiseAndSetIfChanged rather than depending on its result.
            ActualStrategicPhaseCheckedChanged(value);
        }
    }

    private bool _StartDateIsChecked;
    /// <summary>
    /// 是否选中复选框
    /// </summary>
    public bool StartDateIsChecked
    {
        get => _StartDateIsChecked;
        set
        {
            this.RaiseAndSetIfChanged(ref _StartDateIsChecked, value);
            StartDateCheckedChanged(value);
        }
    }


    private bool _EndDateIsChecked;
    /// <summary>
    /// 是否选中复选框
    /// </summary>
    public bool EndDateIsChecked
    {
        get => _EndDateIsChecked;
        set
        {
            this.RaiseAndSetIfChanged(ref _EndDateIsChecked, value);
            EndDateCheckedChanged(value);
        }
    }

    private bool _BtnBackIsEnabled;
    /// <summary>
    /// 返回按钮是否可用
    /// </summary>
    public bool BtnBackIsEnabled
    {
        get =>_BtnBackIsEnabled;
        set => this.RaiseAndSetIfChanged(ref _BtnBackIsEnabled, value);
    }

    private bool _BtnNextIsEnabled;
    /// <summary>
    /// 下一步按钮是否可用
    /// </summary>
    public bool BtnNextIsEnabled
    {
        get => _BtnNextIsEnabled;
        set => this.RaiseAndSetIfChanged(ref _BtnNextIsEnabled, value);
    }


    /// <summary>
    /// Leaves the child view models, views and TitleDescriptionDic null; only the parameterized
    /// constructors prepare the wizard.
    /// </summary>
    public CreateNewGanttEleViewModel()
    {
    }

    /// <summary>
    /// 从已有元素中选一个（不新建、不排除），标题为 caption
    /// </summary>
    public CreateNewGanttEleViewModel(string schemaId, string caption)
        : this(schemaId, null, new List<string>(), false, caption)
    {
    }

    public CreateNewGanttEleViewModel(string schemaId, string pid, List<string> excepts,bool createNew, string titleType)
    {
        titleName = titleType;


        // For the Resource schema the fixed label replaces titleType in the step texts, but
        // FormTitle still prefers a non-empty titleType.
        if(schemaId == "Resource".ToSchemaId())
        {
            titleName = "资源";
        }

        TitleDescriptionDic = new Dictionary<string, List<string>>
            {
                {"NameOwning",new List<string>{"选择"+titleName, "选择"+titleName+"。"}},
                {"SelectPhases",new List<string>{"设置开始日期", "设置"+ titleName+"的开始日期。"}},
                {"SetProperty",new List<string>{"设置结束日期", "设置"+titleName+"的结束日期。"}}
            };

        parentId = pid;
        _schemaId = schemaId;
        _isCreateNew = createNew;

        InitUIData();

        if(!createNew)
            UcActualStrategicPhaseVm.ExceptDatas = excepts;

        InitUI();
        // Subscribed after InitUI, so the initial Next state comes from CheckSelectData and later
        // selection changes come through this handler.
        UcActualStrategicPhaseVm.VerifiedSelectionChanged += UcActualStrategicPhaseVm_VerifiedSelectionChanged;

        Step1CheckBoxContent = "选择" + titleName;
        FormTitle = (string.IsNullOrEmpty(titleType) ? titleName : titleType) + "创建向导";
    }

    /// <summary>
    /// 初始化数据
    /// </summary>
    private void InitUIData()
    {
        try
        {
            InitUserControl();

            // Loaded after the controls are created, so a missing image file is only logged and
            // the wizard keeps its controls.
            TitleViewModel.Image = new Bitmap("Images/Assets/L_自定义依赖关系矩阵向导.png");
        }
        catch (Exception ex)
        {
            Console.WriteLine("自定义图InitUIData()异常：" + ex.Message);
        }
    }

    /// <summary>
    /// 填充图谱向导UserControl中的控件
    /// </summary>
    private void InitUserControl()
    {
        UcActualStrategicPhaseVm = new SingleSelectionViewModel();
        UcActualStrategicPhaseView = new SingleSelectionView();
        UcActualStrategicPhaseView.DataContext = UcActualStrategicPhaseVm;

        UcStartDateVm = new SelectDateTimeViewModel();
        UcStartDateView = new SelectDateTimeView();
        UcStartDateView.DataContext = UcStartDateVm;

        UcEndDateVm = new SelectDateTimeViewModel();
        UcEndDateView = new SelectDateTimeView();
        UcEndDateView.DataContext = UcEndDateVm;
    }

    private void InitUI()
    {
        string schemaId = string.Empty;
        if (_isCreateNew)
        {
            if (SingleApp.Instance().CurrentWork.TryGetInherentSchemaProperty(_schemaId, out var proInfos))
            {
                // In create mode the list offers items of the schema named by the "classifier"
                // property's data source, and BtnFinishSaveData stores the chosen item's id in
                // that property.
                schemaId = proInfos.Find(o => o.Name == "classifier")?.Control.DataSourceType;
            }
            // Without a classifier data source the list falls back to items of _schemaId.
            if (string.IsNullOrEmpty(schemaId))
                schemaId = _schemaId;
            UcActualStrategicPhaseVm.FilterSchemaIds = new List<string> { schemaId };
        }
        else
        {
            UcActualStrategicPhaseVm.FilterSchemaIds = new List<string> { _schemaId };
        }
            
        UcActualStrategicPhaseVm.LoadData();
        UcStartDateVm.InitControlData(null, "");
        UcEndDateVm.InitControlData(null, "");

        // When nothing valid is selected, CheckSelectData has already switched to step 1 and set
        // Next to false, and this assignment writes the same false again.
        BtnNextIsEnabled = CheckSelectData();
    }

    /// <summary>
    /// 检查是否已经选中图元数据以获得接下来操作的可行性
    /// </summary>
    private bool CheckSelectData()
    {
        var selectId = UcActualStrategicPhaseVm.SelectedDataId;
        DataItem data = null;
        // Passes only when the selected id resolves to an item whose schema generalizes from the
        // first filter id. FilterSchemaIds[0] is read without a count check, so InitUI must have
        // assigned a list first; in create mode that list falls back to _schemaId when the
        // classifier lookup gives nothing.
        bool isGeneral = SingleApp.Instance().CurrentWork.TryGetDataItem(selectId, out data) && data.SchemaId.IsGeneralizationFrom(UcActualStrategicPhaseVm.FilterSchemaIds[0]);

        if (isGeneral)
            return true;

        // Setting this true runs the step-1 handler, which enables Next; the next line must follow
        // it to disable Next again.
        ActualStrategicPhaseIsChecked = true;
        BtnNextIsEnabled = false;
        return false;
    }

    /// <summary>
    /// 当真实战略阶段复选框的值改变时
    /// </summary>
    private void ActualStrategicPhaseCheckedChanged(bool isChecked)
    {
        // A false value, which arrives when another step clears this box, changes nothing.
        if (isChecked == true)
        {
            currentStep = "1";
            StartDateIsChecked = false;
            EndDateIsChecked = false;
            BtnBackIsEnabled = false;
            // Step 1 enables Next unconditionally, so CheckSelectData and the selection handler
            // are what keep it disabled for an invalid choice.
            BtnNextIsEnabled = true;

            TitleViewModel.Title = TitleDescriptionDic["NameOwning"][0];
            TitleViewModel.Description = TitleDescriptionDic["NameOwning"][1];

            GanttWizardStepChanged?.Invoke(GanttWizardStep.ActualStrategicPhasing);
        }
    }

    /// <summary>
    /// 当起始时间复选框的值改变时
    /// </summary>
    private void StartDateCheckedChanged(bool isChecked)
    {
        if (isChecked == true)
        {
            currentStep = "2";
            ActualStrategicPhaseIsChecked = false;
            EndDateIsChecked = false;
            BtnBackIsEnabled = true;
            BtnNextIsEnabled = true;

            TitleViewModel.Title = TitleDescriptionDic["SelectPhases"][0];
            TitleViewModel.Description = TitleDescriptionDic["SelectPhases"][1];

            GanttWizardStepChanged?.Invoke(GanttWizardStep.StartDate);
        }
    }

    /// <summary>
    /// 当结束时间复选框的值改变时
    /// </summary>
    private void EndDateCheckedChanged(bool isChecked)
    {
        if (isChecked == true)
        {
            currentStep = "3";
            ActualStrategicPhaseIsChecked = false;
            StartDateIsChecked = false;
            BtnBackIsEnabled = true;
            // Step 3 is last, so Next is disabled and finishing is left to BtnFinishSaveData.
            BtnNextIsEnabled = false;

            TitleViewModel.Title = TitleDescriptionDic["SetProperty"][0];
            TitleViewModel.Description = TitleDescriptionDic["SetProperty"][1];

            GanttWizardStepChanged?.Invoke(GanttWizardStep.EndDate);
        }
    }

    private void UcActualStrategicPhaseVm_VerifiedSelectionChanged(MTreeNodeEntity data)
    {
        // A null node or an id that does not resolve leaves the Next state as it was; a resolved
        // item enables Next only if its schema generalizes from the first filter id.
        if (data != null && SingleApp.Instance().CurrentWork.TryGetDataItem(data.DataId, out var dataItem))
            BtnNextIsEnabled = dataItem.SchemaId.IsGeneralizationFrom(UcActualStrategicPhaseVm.FilterSchemaIds[0]);
    }

    /// <summary>
    /// The result is true on every path, so whether anything was saved shows only in rtnDataItem.
    /// </summary>
    public bool BtnFinishSaveData()
    {
        if (CheckSelectData())
        {
            if (_isCreateNew)
            {
                // This local shadows the field, which is why the field is assigned through this at
                // the end.
                var rtnDataItem = DataCreationService.GetService<INonRelationalDataCreation>(_schemaId).CreateNew(parentId, "", LogicalMark.Null);
                if (rtnDataItem != null)
                {
                    // 设置从内置图元取值的属性值;
                    rtnDataItem.TrySetDataPropertyValue("classifier", UcActualStrategicPhaseVm.SelectedDataId);
                    rtnDataItem.TrySetDataPropertyValue("startDate", UcStartDateVm.DateTimeDataId?.ToString());
                    rtnDataItem.TrySetDataPropertyValue("endDate", UcEndDateVm.DateTimeDataId?.ToString());
                    // Called after classifier and dates are set, so the tree node name is
                    // refreshed with those values present.
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(rtnDataItem);

                    ProductTreeServiceProxyer.Instance().FixPositionTreeNode(rtnDataItem.Id, "Central");
                    this.rtnDataItem = rtnDataItem;
                }
            }
            else
            {
                // In reference mode only the dates change; classifier is not written, and
                // StartDate and EndDate are filled only on this path.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(UcActualStrategicPhaseVm.SelectedDataId, out var rtnDataItem))
                {
                    rtnDataItem.TrySetDataPropertyValue("startDate", UcStartDateVm.DateTimeDataId?.ToString());
                    rtnDataItem.TrySetDataPropertyValue("endDate", UcEndDateVm.DateTimeDataId?.ToString());

                    StartDate = UcStartDateVm.DateTimeDataId;
                    EndDate = UcEndDateVm.DateTimeDataId;
                    this.rtnDataItem = rtnDataItem;
                }
            }
        }
        return true;
    }
}
