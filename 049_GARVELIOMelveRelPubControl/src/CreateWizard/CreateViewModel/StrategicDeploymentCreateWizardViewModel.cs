/*
 * Runs a six-step wizard that gathers a chart name and owning package, a strategic phase, its
 * start and end dates, capabilities and responsible resources, and turns them into the string
 * result properties of a table diagram. The constructor builds one child view model and view per
 * step, applies per-schema titles and filters, and preloads the date lists from the parent item.
 * Turning one step toggle on switches the others off, sets the back and next buttons and the
 * title, and raises DeployWizardStepChanged so a host can swap the shown view. BtnFinishSaveData
 * reads all child view models, writes the chosen dates onto the phase item in the current work,
 * and fills the result properties.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel
{
    /// <summary>
    /// 战略部署表创建向导的ViewModel
    /// </summary>
    public class StrategicDeploymentCreateWizardViewModel : GARVELIO.MelveRel.Interface.ViewModelBase
    {
        /// <summary>
        /// 触发部署表创建向导步骤变更事件
        /// </summary>
        public Action<StrategicDeployWizardStep> DeployWizardStepChanged;

        #region 旧变量
        // 表父节点父ID
        private string parentId;
        // 当前表的Schema
        private string CurrentTableSchema;
        // 名称和所有者ViewModel
        private NameOwnerPackageViewModel NameOwnerViewModel;
        // 名称和所有者View
        public NameOwnerPackageView NameOwnerView;
        // 实际战略阶段ViewModel
        private SingleSelectionViewModel ActualStrategicPhaseViewModel;
        // 实际战略阶段View
        public SingleSelectionView ActualStrategicPhaseView;
        // 开始日期ViewModel
        private SelectDateTimeViewModel StartDateViewModel;
        // 开始日期View
        public SelectDateTimeView StartDateView;
        // 结束日期ViewModel
        private SelectDateTimeViewModel EndDateViewModel;
        // 结束日期View
        public SelectDateTimeView EndDateView;
        // 选择能力ViewModel
        private MultiSelectionViewModel SelectCapabilityViewModel;
        // 选择能力View
        public MultiSelectionView SelectCapabilityView;
        // 选择职责履行资源ViewModel
        private MultiSelectionViewModel ActualResponseResourceViewModel;
        // 选择职责履行资源View
        public MultiSelectionView ActualResponseResourceView;
        #endregion

        #region 结果属性
        /// <summary>
        /// 所有者Id
        /// </summary>
        public string OwnerId { get; private set; }
        /// <summary>
        /// 图表名字
        /// </summary>
        public string Caption { get; private set; }
        /// <summary>
        /// 行元素类型
        /// </summary>
        public string RowElementType { get; private set; }
        /// <summary>
        /// 列标识符
        /// </summary>
        public string ColumnIds { get; private set; }
        /// <summary>
        /// 显示范围
        /// </summary>
        public string ShowScope { get; private set; }
        /// <summary>
        /// 显示元素类型
        /// </summary>
        public string ShowElementType { get; private set; }
        /// <summary>
        /// 显示过滤
        /// </summary>
        public string ShowFilter { get; private set; }
        /// <summary>
        /// 隐藏列
        /// </summary>
        public string HideColumn { get; private set; }
        /// <summary>
        /// 选择的行数据
        /// </summary>
        public string SelectedRowData { get; private set; }
        #endregion

        #region 新属性
        /// <summary>
        /// Starts as the generic title; InitUI overwrites it from the table schema, and its default
        /// branch sets this same text.
        /// </summary>
        private string _FormTitle = "战略部署表创建向导";
        public string FormTitle
        {
            get => _FormTitle;
            set => this.RaiseAndSetIfChanged(ref _FormTitle, value);
        }
        /// <summary>
        /// One shared title holder: each step handler writes its Title and Description in place and
        /// never assigns a new instance.
        /// </summary>
        private TitleViewModel titleViewModel = new();
        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }
        /// <summary>
        /// Keys match the step handlers; index 0 of each list is the title and index 1 the
        /// description, so each list needs two entries, and a missing key would throw
        /// KeyNotFoundException when that step is chosen.
        /// </summary>
        private Dictionary<string, List<string>> TitleDescriptionDic = new Dictionary<string, List<string>>
        {
            { "NameOwning", new List<string> {"指定名称和拥有的包", "键入图表名称，然后选择现有或创建新包以拥有该图表。" } },
            { "SelectPhases", new List<string> {"选择实际战略阶段", "选择现有或创建实际战略阶段。" } },
            { "StartDate", new List<string> {"指定开始日期", "指定一个开始日期给选择的实际战略阶段。" } },
            { "EndDate", new List<string> {"指定结束日期", "指定一个结束日期给选择的实际战略阶段。" } },
            { "SelectCapability", new List<string> {"选择能力", "选择已存在或者创建一个能力。" } },
            { "SelectResponsible", new List<string> {"选择实际负责资源", "选择已存在或新建实际负责资源。" } }
        };
        #endregion

        #region 初始化方法
        /// <summary>
        /// With this constructor no child view models are created. The start date, end date and
        /// capability step handlers dereference them and would throw, and BtnFinishSaveData would
        /// catch the exception and return false.
        /// </summary>
        public StrategicDeploymentCreateWizardViewModel() { }
        /// <summary>
        /// 战略部署表创建向导的ViewModel
        /// </summary>
        /// <param name="schemaId">表的Schema</param>
        /// <param name="pid">表父节点父ID</param>
        public StrategicDeploymentCreateWizardViewModel(string schemaId,string pid)
        {
            // The schema selects the title, the default chart name and the diagram template read
            // at finish. The parent id is the preselected owner and the item whose data fills the
            // date lists.
            CurrentTableSchema = schemaId;
            parentId = pid;
            // Order matters: InitUserControl must create the child view models before InitUI sets
            // their filters and names, and InitUcSelectDateTime needs the date view models.
            // ActualStrategicPhasesSchemas and ActualResponsibleSchemas are field initializers, so
            // they already hold values when InitUI reads them.
            InitUserControl();
            InitUI();
            InitUcSelectDateTime();
        }
        /// <summary>
        /// 初始化UserControl
        /// </summary>
        private void InitUserControl()
        {
            // 名称和所有者
            NameOwnerViewModel = new NameOwnerPackageViewModel();
            // 初始化控件数据
            NameOwnerViewModel.InitData(parentId);
            // 初始化名称和所有者视图
            NameOwnerView = new NameOwnerPackageView()
            {
                DataContext = NameOwnerViewModel
            };
            // 实际战略阶段
            ActualStrategicPhaseViewModel = new SingleSelectionViewModel();
            ActualStrategicPhaseViewModel.LoadData();
            // 初始化实际战略阶段视图
            ActualStrategicPhaseView = new SingleSelectionView()
            {
                DataContext = ActualStrategicPhaseViewModel
            };
            // 开始日期
            StartDateViewModel = new SelectDateTimeViewModel();
            // The date view models get no data here; InitUcSelectDateTime and the date step
            // handlers fill them later.
            StartDateView = new SelectDateTimeView()
            {
                DataContext = StartDateViewModel
            };
            // 结束日期
            EndDateViewModel = new SelectDateTimeViewModel();
            EndDateView = new SelectDateTimeView()
            {
                DataContext = EndDateViewModel,
            };
            // 选择能力
            SelectCapabilityViewModel = new MultiSelectionViewModel();
            // The same MultiSelectionViewModel type serves capabilities and responsible resources;
            // only the FilterSchemaIds set in InitUI tell the two apart.
            SelectCapabilityViewModel.LoadData();
            // 初始化选择能力视图
            SelectCapabilityView = new MultiSelectionView()
            {
                DataContext = SelectCapabilityViewModel
            };
            // 选择职责履行资源
            ActualResponseResourceViewModel = new MultiSelectionViewModel();
            ActualResponseResourceViewModel.LoadData();
            // 初始化选择职责履行资源视图
            ActualResponseResourceView = new MultiSelectionView()
            {
                DataContext = ActualResponseResourceViewModel
            };
        }
        /// <summary>
        /// 初始化UI
        /// </summary>
        private void InitUI()
        {
            // 初始化名称所有者过滤的Schema
            NameOwnerViewModel.FilterSchemaIds = new List<string> {"Package".ToSchemaId()};
            // Each listed table schema id gets its own window title and default chart name; any
            // other id falls through to the generic pair.
            switch (CurrentTableSchema)
            {
                // 战略实际部署表
                case "445bb3cd-9363-4c71-b01c-fe7467baebb5":
                    FormTitle = "战略实际部署表创建向导";
                    NameOwnerViewModel.ChartName = "战略实际部署表1";
                    break;
                // 战略典型部署表
                case "c39bd91e-e5af-48bf-808a-56ed528ede6e":
                    FormTitle = "战略典型部署表创建向导";
                    NameOwnerViewModel.ChartName = "战略典型部署表1";
                    break;
                // NCV-5 能力到组织部署映射
                case "9f368eb0-bd96-48a5-921f-5cf1f2f21360":
                    FormTitle = "NCV-5 能力到组织部署映射创建向导";
                    NameOwnerViewModel.ChartName = "NCV-5 图";
                    break;
                // NCV-5 能力到组织部署映射（典型）
                case "96f0d07f-a97a-4921-8c72-2ab22415434a":
                    FormTitle = "NCV-5 能力到组织部署映射（典型）创建向导";
                    NameOwnerViewModel.ChartName = "NCV-5 图(典型)";
                    break;
                // CV-5
                case "7d0ed194-9f47-7aa3-b4e4-c656696de8be":
                    FormTitle = "CV-5 能力到组织部署映射创建向导";
                    NameOwnerViewModel.ChartName = "CV-5 图";
                    break;
                // StV-5
                case "dc196501-a0ed-453f-9774-dba31ec05106":
                    FormTitle = "StV-5 能力到组织部署映射创建向导";
                    NameOwnerViewModel.ChartName = "StV-5 图";
                    break;
                // CV-5 Typical
                case "c1f47d5d-dcc1-df38-e610-a93b9fecdb9e":
                    FormTitle = "CV-5 能力到组织部署映射（典型）创建向导";
                    NameOwnerViewModel.ChartName = "CV-5 图(典型)";
                    break;
                // StV-5 Typical
                case "8e55eedd-2221-4236-874c-1f156b41e448":
                    FormTitle = "StV-5 能力到组织部署映射（典型）创建向导";
                    NameOwnerViewModel.ChartName = "StV-5 图(典型)";
                    break;
                // Covers an empty or unlisted schema. The chart name set here is also what Caption
                // returns at finish unless it is changed through NameOwnerViewModel.
                default:
                    FormTitle = "战略部署表创建向导";
                    NameOwnerViewModel.ChartName = "部署表";
                    break;
            }
            // Preselects the parent as the owning package. At finish OwnerId is read back from
            // this same SelectedData, so without a change the chart is owned by the parent.
            NameOwnerViewModel.SelectedData = parentId;
            // 初始化实际战略阶段过滤的Schema
            ActualStrategicPhaseViewModel.FilterSchemaIds = ActualStrategicPhasesSchemas;
            // 初始化选择能力过滤的Schema
            SelectCapabilityViewModel.FilterSchemaIds = new List<string> { "Capability".ToSchemaId() };
            // 初始化选择职责履行资源的Schema
            ActualResponseResourceViewModel.FilterSchemaIds = ActualResponsibleSchemas;
        }
        #endregion

        #region 操作属性
        /// <summary>
        /// Each IsChecked setter calls its handler after RaiseAndSetIfChanged even when the value
        /// did not change, so setting a toggle to true again reruns that step's setup. Setting
        /// false reaches a handler that does nothing, which is why switching the other toggles off
        /// from inside a handler does not recurse further.
        /// </summary>
        private bool _NameAndOwnerIsChecked;
        /// <summary>
        /// 名称和所有者是否有选中操作
        /// </summary>
        public bool NameAndOwnerIsChecked
        {
            get => _NameAndOwnerIsChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _NameAndOwnerIsChecked, value);
                NameAndOwnerCheckedChanged(value);
            }
        }
        private bool _ActualStrategicPhaseIsChecked;
        /// <summary>
        /// 实际战略阶段是否有选中操作
        /// </summary>
        public bool ActualStrategicPhaseIsChecked
        {
            get => _ActualStrategicPhaseIsChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _ActualStrategicPhaseIsChecked, value);
                ActualStrategicPhaseCheckedChanged(value);
            }

        }
        private bool _StartDateIsChecked;
        /// <summary>
        /// 起始时间是否有选中操作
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
        /// 结束时间是否有选中操作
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
        private bool _SelectCapabilityIsChecked;
        /// <summary>
        /// 选择能力是否有选中操作
        /// </summary>
        public bool SelectCapabilityIsChecked
        {
            get => _SelectCapabilityIsChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectCapabilityIsChecked, value);
                SelectCapabilityCheckedChanged(value);
            }
        }
        private bool _ActualResponseResourceIsChecked;
        /// <summary>
        /// 选择职责履行资源是否有选中操作
        /// </summary>
        public bool ActualResponseResourceIsChecked
        {
            get => _ActualResponseResourceIsChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _ActualResponseResourceIsChecked, value);
                ActualResponseResourceCheckedChanged(value);
            }
        }

        /// <summary>
        /// 当前步骤
        /// </summary>
        public string currentStep = string.Empty;
        /// <summary>
        /// Back is disabled only on the first step and Next only on the last (responsible
        /// resources); the other four steps enable both.
        /// </summary>
        private bool _BtnBackIsEnabled;
        /// <summary>
        /// 返回键是否可以点击
        /// </summary>
        public bool BtnBackIsEnabled
        {
            get => _BtnBackIsEnabled;
            set => this.RaiseAndSetIfChanged(ref _BtnBackIsEnabled, value);
        }

        private bool _BtnNextIsEnabled;
        /// <summary>
        /// 向导的下一步按钮是否可以点击
        /// </summary>
        public bool BtnNextIsEnabled
        {
            get => _BtnNextIsEnabled;
            set => this.RaiseAndSetIfChanged(ref _BtnNextIsEnabled, value);
        }
        #endregion

        #region 操作方法

        /// <summary>
        /// 名称和所有者向导开关变更事件
        /// </summary>
        /// <param name="isChecked"></param>
        private void NameAndOwnerCheckedChanged(bool isChecked)
        {
            // 当被选中时
            if (isChecked)
            {
                // currentStep takes "1" to "6" in wizard order and stays empty until a toggle is
                // first turned on. It is a plain public field, so changing it raises no
                // notification.
                currentStep = "1";
                // 关闭其他开关
                ActualStrategicPhaseIsChecked = false;
                StartDateIsChecked = false;
                EndDateIsChecked = false;
                SelectCapabilityIsChecked = false;
                ActualResponseResourceIsChecked = false;
                // 设置返回键和向导下一步按钮的可用性
                BtnBackIsEnabled = false;
                BtnNextIsEnabled = true;
                // 设置标题和描述
                TitleViewModel.Title= TitleDescriptionDic["NameOwning"][0];
                TitleViewModel.Description = TitleDescriptionDic["NameOwning"][1];
                // 触发向导步骤变更事件
                ChangRightContentControl(StrategicDeployWizardStep.NameAndOwner);
            }
        }
        /// <summary>
        /// 实际战略阶段向导开关变更事件
        /// </summary>
        /// <param name="isChecked"></param>
        private void ActualStrategicPhaseCheckedChanged(bool isChecked)
        {
            // 当被选中时
            if (isChecked)
            {
                currentStep = "2";
                // 关闭其他开关
                NameAndOwnerIsChecked = false;
                StartDateIsChecked = false;
                EndDateIsChecked = false;
                SelectCapabilityIsChecked = false;
                ActualResponseResourceIsChecked = false;
                // 设置返回键和向导下一步按钮的可用性
                BtnBackIsEnabled = true;
                BtnNextIsEnabled = true;
                // 设置标题和描述
                TitleViewModel.Title = TitleDescriptionDic["SelectPhases"][0];
                TitleViewModel.Description = TitleDescriptionDic["SelectPhases"][1];
                // 触发向导步骤变更事件
                ChangRightContentControl(StrategicDeployWizardStep.ActualStrategicPhase);
            }
        }

        /// <summary>
        /// 开始日期向导开关变更事件
        /// </summary>
        /// <param name="isChecked"></param>
        private void StartDateCheckedChanged(bool isChecked)
        {
            // 当被选中时
            if (isChecked)
            {
                currentStep = "3";
                // 关闭其他开关
                NameAndOwnerIsChecked = false;
                ActualStrategicPhaseIsChecked = false;
                EndDateIsChecked = false;
                SelectCapabilityIsChecked = false;
                ActualResponseResourceIsChecked = false;
                // 设置返回键和向导下一步按钮的可用性
                BtnBackIsEnabled = true;
                BtnNextIsEnabled = true;
                // 设置标题和描述
                TitleViewModel.Title = TitleDescriptionDic["StartDate"][0];
                TitleViewModel.Description = TitleDescriptionDic["StartDate"][1];
                // 初始化UcSelectDateTime
                if (TryGetISO8061DateTime(out string sDate, out string _))
                {
                    // TryGetISO8061DateTime succeeds when either date is stored. With only an end
                    // date, sDate is empty and the start list is left as it was; with neither
                    // date, the list is reset through InitComBox_TimeLine instead. The parent
                    // item, not the phase, is passed as the data source, matching what the
                    // constructor preloaded.
                    if (!string.IsNullOrEmpty(sDate) && SingleApp.Instance().CurrentWork.TryGetDataItem(parentId, out DataItem currentData))
                    {
                        // sDate is the id of a date item, because TryGetISO8061DateTime keeps only
                        // GUID values, and it becomes the preselected entry.
                        StartDateViewModel.InitControlData(currentData, sDate);
                    }
                }
                else
                {
                    StartDateViewModel.InitComBox_TimeLine();
                }
                // 触发向导步骤变更事件
                ChangRightContentControl(StrategicDeployWizardStep.StartDate);
            }
        } 
        
        /// <summary>
        /// 结束日期向导开关变更事件
        /// </summary>
        /// <param name="isChecked"></param>
        private void EndDateCheckedChanged(bool isChecked)
        {
            // 当被选中时
            if (isChecked)
            {
                currentStep = "4";
                // 关闭其他开关
                NameAndOwnerIsChecked = false;
                ActualStrategicPhaseIsChecked = false;
                StartDateIsChecked = false;
                SelectCapabilityIsChecked = false;
                ActualResponseResourceIsChecked = false;
                // 设置返回键和向导下一步按钮的可用性
                BtnBackIsEnabled = true;
                BtnNextIsEnabled = true;
                // 设置标题和描述
                TitleViewModel.Title = TitleDescriptionDic["EndDate"][0];
                TitleViewModel.Description = TitleDescriptionDic["EndDate"][1];
                // 初始化UcSelectDateTime
                if (TryGetISO8061DateTime(out string _,out string eDate))
                {
                    // Mirrors the start date step: a stored start date alone leaves the end list
                    // unchanged, and no stored dates reset it.
                    if (!string.IsNullOrEmpty(eDate) && SingleApp.Instance().CurrentWork.TryGetDataItem(parentId, out DataItem currentData))
                    {
                        EndDateViewModel.InitControlData(currentData, eDate);
                    }
                }
                else
                {
                    EndDateViewModel.InitComBox_TimeLine();
                }
                // 触发向导步骤变更事件
                ChangRightContentControl(StrategicDeployWizardStep.EndDate);
            }
        }

        /// <summary>
        /// 选择能力向导开关变更事件
        /// </summary>
        /// <param name="isChecked"></param>
        private void SelectCapabilityCheckedChanged(bool isChecked)
        {
            // 当被选中时
            if (isChecked)
            {
                currentStep = "5";
                // 关闭其他开关
                NameAndOwnerIsChecked = false;
                ActualStrategicPhaseIsChecked = false;
                StartDateIsChecked = false;
                EndDateIsChecked = false;
                ActualResponseResourceIsChecked = false;
                // 设置返回键和向导下一步按钮的可用性
                BtnBackIsEnabled = true;
                BtnNextIsEnabled = true;
                // 设置标题和描述
                TitleViewModel.Title = TitleDescriptionDic["SelectCapability"][0];
                TitleViewModel.Description = TitleDescriptionDic["SelectCapability"][1];
                // 初始化选择能力的前项数据
                if (GetTargetDataBySourceIdOfPhases(ActualStrategicPhaseViewModel.SelectedDataId, out List<string> ids))
                {
                    // The phase's related capabilities replace any earlier capability selection
                    // before the list reloads; if the phase has none, the previous selection is
                    // kept. Example: a phase linked to capabilities C1 and C2 through Phases
                    // relations preselects exactly C1 and C2.
                    SelectCapabilityViewModel.SelectedDataIds = new List<string>();
                    SelectCapabilityViewModel.SelectedDataIds = ids;
                    SelectCapabilityViewModel.LoadData();
                }
                // 触发向导步骤变更事件
                ChangRightContentControl(StrategicDeployWizardStep.SelectCapability);
            }
        }

        /// <summary>
        /// 选择职责履行资源向导开关变更事件
        /// </summary>
        /// <param name="isChecked"></param>
        private void ActualResponseResourceCheckedChanged(bool isChecked)
        {
            // 当被选中时
            if (isChecked)
            {
                currentStep = "6";
                // 关闭其他开关
                NameAndOwnerIsChecked = false;
                ActualStrategicPhaseIsChecked = false;
                StartDateIsChecked = false;
                EndDateIsChecked = false;
                SelectCapabilityIsChecked = false;
                // 设置返回键和向导下一步按钮的可用性
                BtnBackIsEnabled = true;
                // The responsible resource step is the last one, so Next has nowhere to go.
                BtnNextIsEnabled = false;
                // 设置标题和描述
                TitleViewModel.Title = TitleDescriptionDic["SelectResponsible"][0];
                TitleViewModel.Description = TitleDescriptionDic["SelectResponsible"][1];
                // 触发向导步骤变更事件
                ChangRightContentControl(StrategicDeployWizardStep.ActualResponseResource);
            }
        }


        /// <summary>
        /// 完成时保存相关数据到CurrentWork中
        /// </summary>
        /// <returns></returns>
        public bool BtnFinishSaveData()
        {
            // Exceptions are written to the console and the method then returns false, so
            // callers can tell when the result properties may not have been filled.
            try
            {
                // 获取表的数据
                OwnerId = NameOwnerViewModel.SelectedData;  // 所有者Id
                // Reads every step's result whether or not the user visited that step; unvisited
                // view models hold whatever they were initialized or preselected with.
                Caption = NameOwnerViewModel.ChartName;     // 图表名字
                var sPhasesId = ActualStrategicPhaseViewModel.SelectedDataId;       // 战略阶段
                var sDateId = StartDateViewModel.DateTimeDataId;            // 开始日期
                var eDateId = EndDateViewModel.DateTimeDataId;              // 结束日期
                var capabilityIds = SelectCapabilityViewModel.SelectedDataIds;  // 选择能力
                var responseResourceIds = ActualResponseResourceViewModel.SelectedDataIds;  // 选择职责履行资源
                // If the current work has no custom diagram for this schema, or it is not a
                // DiagramTable, only OwnerId and Caption are filled and the method still returns
                // true.
                if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(CurrentTableSchema, out var dia))
                {
                    if (dia is DiagramTable diaTab)
                    {
                        // RowElementType and Columns are joined only when non-null; otherwise
                        // those result properties keep their earlier values.
                        if (diaTab.RowElementType!=null)
                        {
                            RowElementType = string.Join(";", diaTab.RowElementType);
                        }
                        if (diaTab.Columns!=null)
                        {
                            // This value is overwritten further down by the phase id followed by
                            // the capability ids. For phase P with capabilities C1 and C2 the
                            // final value is "P;C1;C2"; with an empty capability list it is "P;".
                            // A null capability list makes string.Join throw, so the method
                            // returns false.
                            ColumnIds = string.Join(";", diaTab.Columns);
                        }
                        ShowScope = diaTab.ShowScope.ToString();
                        ShowElementType = diaTab.ShowElementType.ToString();
                        ShowFilter = diaTab.ShowFilter.ToString();
                        // HideColumns is joined without a null check, so a null there also ends in
                        // the catch and a false result.
                        HideColumn = string.Join(";", diaTab.HideColumns);
                        // 保存战略阶段的起始结束日期
                        // 获取当前工作空间中实际战略阶段
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(sPhasesId, out DataItem sPhasesItem))
                        {
                            // The chosen dates are stored as date item ids in the phase's
                            // startDate and endDate properties, the same ones
                            // TryGetISO8061DateTime reads when a date step is reopened. If the
                            // phase item is not found, this is skipped silently, and the bool
                            // returned by TrySetDataPropertyValue is ignored.
                            sPhasesItem.TrySetDataPropertyValue("startDate", sDateId);
                            sPhasesItem.TrySetDataPropertyValue("endDate", eDateId);
                        }
                        // 设置列标识符
                        ColumnIds = sPhasesId + ";" + string.Join(";", capabilityIds);
                        // 选择的行数据
                        SelectedRowData = string.Join(";", responseResourceIds);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure lands here after some result properties and phase dates may already
                // have been set; nothing is rolled back.
                Console.WriteLine(e);
                return false;
            }
            // True does not mean every result property was filled; the diagram lookup above can
            // skip most of them.
            return true;
        }
        #endregion

        #region 工具方法
        /// <summary>
        /// 触发部署表创建向导步骤变更事件
        /// </summary>
        /// <param name="wizardStep"></param>
        private void ChangRightContentControl(StrategicDeployWizardStep wizardStep)
        {
            // With no subscriber, a step change only updates this view model's own state, so a
            // host has to subscribe before the first toggle to see every change.
            DeployWizardStepChanged?.Invoke(wizardStep);
        }
        /// <summary>
        /// 初始化开始日期和结束日期的列表项
        /// </summary>
        /// <param name="dateTimeId"></param>
        private void InitUcSelectDateTime(string dateTimeId = "")
        {
            // Both date lists start from the parent item with an empty preselection by default. If
            // the parent id is not in the current work, they stay uninitialized until a date step
            // sets them up.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(parentId, out DataItem dataItem))
            {
                StartDateViewModel.InitControlData(dataItem, dateTimeId);
                EndDateViewModel.InitControlData(dataItem, dateTimeId);
            }
        }

        /// <summary>
        /// 尝试获取ISO8601类型的时间
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        private bool TryGetISO8061DateTime(out string startDate, out string endDate)
        {
            // Both outputs start empty so callers can test them with IsNullOrEmpty. Only
            // GUID-shaped property values are kept, because the phase stores ids of date items;
            // any other stored text counts as absent.
            startDate = string.Empty;
            endDate = string.Empty;
            var currentPhasesId = ActualStrategicPhaseViewModel.SelectedDataId;
            // 获取当前工作空间中实际战略阶段
            if (!string.IsNullOrEmpty(currentPhasesId) && SingleApp.Instance().CurrentWork.TryGetDataItem(currentPhasesId, out DataItem phaseItme))
            {
                // 获取实际战略阶段的开始日期属性
                if (phaseItme.TryGetDataProperty("startDate", out var sProp) && sProp.Value.IsGuid())
                {
                    startDate = sProp.Value;
                }
                // 获取实际战略阶段的结束日期属性
                if (phaseItme.TryGetDataProperty("endDate", out var eProp) && eProp.Value.IsGuid())
                {

                    endDate = eProp.Value;
                }
            }
            // True when at least one date id was found. For example, a phase with only a valid
            // startDate returns true with endDate empty, and no selected phase returns false.
            return !string.IsNullOrEmpty(startDate) || !string.IsNullOrEmpty(endDate);
        }
        /// <summary>
        /// 尝试获取ISO8601类型的时间
        /// </summary>
        /// <param name="DataId"></param>
        /// <param name="dateValue"></param>
        /// <returns></returns>
        private bool GetISO8601DateTimeValue(string DataId, out string dateValue)
        {
            // Unlike TryGetISO8061DateTime, this reads the "value" property of a date item itself,
            // so it can turn an id found there into the stored date text. An unknown id or a
            // missing property gives false with an empty string.
            dateValue = string.Empty;
            // 获取当前工作空间中的日期数据
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(DataId, out DataItem dateItem)&& dateItem.TryGetDataProperty("value", out var prop))
            {
               dateValue = prop.Value;
            }
            return !string.IsNullOrEmpty(dateValue);
        }
        
        /// <summary>
        /// 根据实际战略阶段Id获取其关联的能力数据
        /// </summary>
        /// <param name="sourceId">实际战略阶段Id</param>
        /// <param name="TargetDataIds">能力Id</param>
        /// <returns></returns>
        private bool GetTargetDataBySourceIdOfPhases(string sourceId, out List<string> TargetDataIds)
        {
            // The list is always created, so callers get an empty, non-null list when the result
            // is false.
            TargetDataIds = new List<string>();
            var currentData = SingleApp.Instance().CurrentWork;
            // The source lookup yields relation items leaving the phase. Only those whose schema
            // derives from Phases count, and their targets must exist and derive from Capability.
            if (currentData.TryGetDataItemBySource(sourceId, out var prop))
            {
                foreach (var item in prop)
                {
                    if (item.SchemaId.IsGeneralizationFrom("Phases".ToSchemaId()))
                    {
                        // The Exists check keeps each capability once, so two Phases relations to
                        // the same capability add it a single time.
                        if (currentData.TryGetDataItem(item.TargetId, out var target) && target.SchemaId.IsGeneralizationFrom("Capability".ToSchemaId())&&!TargetDataIds.Exists(o=>o==target.Id))
                        {
                            TargetDataIds.Add(target.Id);
                        }
                    }
                }
            }
            // False means no capability qualified; the capability step then keeps its current
            // selection.
            return TargetDataIds.Count > 0;
        }
        #endregion

        #region 实际战略阶段可选的表
        /// <summary>
        /// Allowed schemas for the phase selector, assigned in InitUI; ActualResponsibleSchemas
        /// below does the same for the responsible resource selector. Names are converted with
        /// ToSchemaId when each instance is built.
        /// </summary>
        private List<string> ActualStrategicPhasesSchemas = new List<string>
        {
            "ActualEnduringTask".ToSchemaId(),
            "ActualEnterprisePhase".ToSchemaId(),
            "WholeLifeEnterprise".ToSchemaId(),
            "ValueStream".ToSchemaId(),
            "EnterpriseMission".ToSchemaId(),
            "StrategicPhase".ToSchemaId()
        };
        #endregion

        #region 实际负责资源可选的表
        /// <summary>
        /// 实际负责资源筛选的schema名称
        /// </summary>
        private List<string> ActualResponsibleSchemas = new List<string>
        {
            "Post".ToSchemaId(),
            "Person".ToSchemaId(),
            "Organization".ToSchemaId(),
            "ActualPerson".ToSchemaId(),
            "ActualPost".ToSchemaId(),
            "ActualOrganization".ToSchemaId()
        };
        #endregion
    }
}
