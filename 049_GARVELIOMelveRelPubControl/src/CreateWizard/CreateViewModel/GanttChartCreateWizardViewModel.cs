/*
 * Drives a three-step wizard that creates a Gantt diagram: name and owning package, then the entry
 * elements, then the bar style. The (gantt, pid) constructor builds the title table from the
 * element type's customization caption and stores the diagram and parent id. It then creates the
 * three step views and fills their defaults, while InitUIData loads their data as a separate call.
 * The three IsChecked properties form a radio group that updates the shared title and raises
 * GanttWizardStepChanged. BtnFinishSaveData gathers each step's result into the string properties
 * the caller reads.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel
{
    public class GanttChartCreateWizardViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised with the newly entered step whenever a step box is set to true, so the host can
        /// swap the displayed view.
        /// </summary>
        public Action<WizardStep> GanttWizardStepChanged;
        private DiagramGantt currentDiagramGantt;
        private string titleName;
        public GanttChartCreateWizardViewModel()
        {
            InitViewAndModel();
            InitUI();
        }

        public GanttChartCreateWizardViewModel(DiagramGantt gantt,string pid)
        {
            // If no customization item matches, titleName stays null and the concatenations below
            // add nothing, so the step-two checkbox text reduces to "选择".
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(gantt.EntryElementType, out var item))
            {
                titleName = item.Caption;
            }
            TitleDescriptionDic = new Dictionary<string, List<string>>()
            {          
                {
                    "NameOwning",
                    new List<string> {"指定名称和拥有的包", "键入图表名称，然后选择现有或创建新包以拥有该图表。" }
                },
                {
                    "SelectPhases",
                    new List<string> {"选择"+titleName + "", "选择现有或创建"+titleName+"。" }
                },
                {
                    "SetProperty",
                    new List<string> {"设置图表属性", "指定图表的显示样式。" }
                },
            };
            Step2CheckBoxContent = "选择" + titleName;
            // currentDiagramGantt must be set before InitUI runs, because InitUI reads its
            // Caption, EntryElementType and Id.
            currentDiagramGantt = gantt;
            ParentId = pid;
            InitViewAndModel();
            InitUI();
        }

        /// <summary>
        /// 传参所属ID
        /// </summary>
        public string ParentId { get; private set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// 数据源
        /// </summary>
        public string EntryData { get; private set; }
        /// <summary>
        /// 来源元数据
        /// </summary>
        public string EntryElementType { get; private set; }
        /// <summary>
        /// 条形颜色
        /// </summary>
        public string ProvisionBarColor { get; private set; }
        /// <summary>
        /// 显示横网格线
        /// </summary>
        public string ShowHorizontalGridLines { get; private set; }
        /// <summary>
        /// 条形标签
        /// </summary>
        public string ProvisionBarLabeling { get; private set; }
        /// <summary>
        /// 显示图标
        /// </summary>
        public string ShowElementIcons { get; private set; }
        /// <summary>
        /// 列ID
        /// </summary>
        public string ColumnIds {  get; private set; }

        #region 界面控件

        private string _FrmText;
        private string _Step2CheckBoxContent="选择实际战略阶段";
        private bool _NameOwnerIsChecked;
        private bool _PhaseIsChecked;
        private bool _StyleIsChecked;
        private bool _BtnBackIsEnabled;
        private bool _BtnNextIsEnabled;
        public string FrmText
        {
            get { return _FrmText; }
            set { this.RaiseAndSetIfChanged(ref _FrmText, value); }
        }

        public string Step2CheckBoxContent
        {
            get { return _Step2CheckBoxContent; }
            set { this.RaiseAndSetIfChanged(ref _Step2CheckBoxContent, value); }
        }

        /// <summary>
        /// Each step keeps its view model private and exposes only the view for the host to place.
        /// </summary>
        NameOwnerPackageViewModel UcNameOwnerVm;
        public NameOwnerPackageView UcNameOwnerView;

        MultiSelectionViewModel UcSelectPhasesVm;
        public MultiSelectionView UcSelectPhasesView;

        UcGanttStyleViewModel UcGanttStyleVm;
        public UcGanttStyleView UcGanttStyleView;

        private TitleViewModel titleViewModel = new TitleViewModel();
        public TitleViewModel TitleViewModel
        {
            get { return titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        }

        public bool NameOwnerIsChecked
        {
            get { return _NameOwnerIsChecked; }
            set
            {
                this.RaiseAndSetIfChanged(ref _NameOwnerIsChecked, value);
                // The handler runs on every assignment, including a repeated true, which raises
                // the step callback again.
                NameOwnerCheckedChanged(value);
            }
        }

        public bool PhaseIsChecked
        {
            get { return _PhaseIsChecked; }
            set
            {
                this.RaiseAndSetIfChanged(ref _PhaseIsChecked, value);
                PhaseCheckedChanged(value);
            }
        }

        public bool StyleIsChecked
        {
            get { return _StyleIsChecked; }
            set
            {
                this.RaiseAndSetIfChanged(ref _StyleIsChecked, value);
                StyleCheckedChanged(value);
            }
        }

        public bool BtnBackIsEnabled
        {
            get { return _BtnBackIsEnabled; }
            set { this.RaiseAndSetIfChanged(ref _BtnBackIsEnabled, value); }
        }

        public bool BtnNextIsEnabled
        {
            get { return _BtnNextIsEnabled; }
            set { this.RaiseAndSetIfChanged(ref _BtnNextIsEnabled, value); }
        }
        #endregion

        #region 私有属性
        /// <summary>
        /// Assigned only by the (gantt, pid) constructor; each entry is a two-item list with the
        /// title at index 0 and the description at index 1, and the step handlers read it.
        /// </summary>
        private Dictionary<string, List<string>> TitleDescriptionDic;

        /// <summary>
        /// Holds "1", "2" or "3" for the open step, or the empty string before any step has been
        /// entered.
        /// </summary>
        public string currentStep = string.Empty;
        #endregion

        /// <summary>
        /// Pairs each step's view model with a new view as its DataContext; InitUI and InitUIData
        /// must come after this, since they use the view models created here.
        /// </summary>
        private void InitViewAndModel()
        {
            UcNameOwnerVm = new NameOwnerPackageViewModel();
            UcNameOwnerView = new NameOwnerPackageView
            {
                DataContext = UcNameOwnerVm
            };

            UcSelectPhasesVm = new MultiSelectionViewModel();
            UcSelectPhasesView = new MultiSelectionView
            {
                DataContext = UcSelectPhasesVm
            };

            UcGanttStyleVm = new UcGanttStyleViewModel();
            UcGanttStyleView = new UcGanttStyleView
            {
                DataContext = UcGanttStyleVm
            };
        }
        private void InitUI()
        {
            // The window caption is the diagram's caption followed by a fixed suffix.
            FrmText = currentDiagramGantt.Caption + "创建向导";

            // Step one may only pick packages as the owner, and step two only elements of the
            // diagram's entry type.
            UcNameOwnerVm.FilterSchemaIds = new List<string>()
            {
                "Package".ToSchemaId()
            };
            UcNameOwnerVm.ChartName = "未命名1";

            UcSelectPhasesVm.FilterSchemaIds = new List<string>() { currentDiagramGantt.EntryElementType };

            // Defaults are set before BindData receives the diagram Id: orange bars at RGB 255,
            // 153, 0, no horizontal grid lines, and icons shown.
            UcGanttStyleVm.BarColor = Avalonia.Media.Color.FromRgb(255, 153, 0);
            UcGanttStyleVm.ShowHGridLine = false;
            UcGanttStyleVm.ShowIcons = true;
            UcGanttStyleVm.BarsLabeling = "在条内带图标";
            UcGanttStyleVm.BindData(currentDiagramGantt.Id);
        }
        #region 向导页切换

        /// <summary>
        /// Only a true value acts; the false assignments made here reach the other handlers and
        /// fall through, so the mutual clearing does not recurse.
        /// </summary>
        private void NameOwnerCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                currentStep = "1";
                PhaseIsChecked = false;
                StyleIsChecked = false;
                BtnBackIsEnabled = false;
                BtnNextIsEnabled = true;
                // The null-forgiving operator only silences nullable warnings; a missing key still
                // throws KeyNotFoundException.
                TitleViewModel.Title = TitleDescriptionDic["NameOwning"]![0];
                TitleViewModel.Description = TitleDescriptionDic["NameOwning"]![1];
                GanttWizardStepChanged?.Invoke(WizardStep.NameOwning);
            }
        }

        private void PhaseCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                currentStep = "2";
                NameOwnerIsChecked = false;
                StyleIsChecked = false;
                BtnBackIsEnabled = true;
                BtnNextIsEnabled = true;
                TitleViewModel.Title = TitleDescriptionDic["SelectPhases"]![0];
                TitleViewModel.Description = TitleDescriptionDic["SelectPhases"]![1];
                GanttWizardStepChanged?.Invoke(WizardStep.SelectPhases);
            }
        }

        private void StyleCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                currentStep = "3";
                NameOwnerIsChecked = false;
                PhaseIsChecked = false;
                BtnBackIsEnabled = true;
                // Last step, so Next is disabled and only Back remains.
                BtnNextIsEnabled = false;
                TitleViewModel.Title = TitleDescriptionDic["SetProperty"]![0];
                TitleViewModel.Description = TitleDescriptionDic["SetProperty"]![1];
                GanttWizardStepChanged?.Invoke(WizardStep.SetStyle);
            }
        }

        #endregion

        #region 初始化数据
        /// <summary>
        /// Called separately from construction; it loads the package tree with ParentId preselected
        /// and loads the step-two candidate list.
        /// </summary>
        public void InitUIData()
        {
            UcNameOwnerVm.InitData(ParentId);
            UcSelectPhasesVm.LoadData();
        }
        #endregion

        public bool BtnFinishSaveData()
        {
            // ParentId keeps the constructor's pid unless a package is selected, in which case the
            // selection replaces it.
            if (!string.IsNullOrEmpty(UcNameOwnerVm.SelectedData))
            {
                ParentId = UcNameOwnerVm.SelectedData;
            }
            Name = UcNameOwnerVm.ChartName;
            // Ids are joined with semicolons, so ids a and b give "a;b" and an empty selection
            // gives an empty string.
            EntryData = string.Join(";", UcSelectPhasesVm.SelectedDataIds);
            EntryElementType = currentDiagramGantt.EntryElementType;
            // The style values are read only after GetData runs; the booleans become "True" or
            // "False" through ToString.
            UcGanttStyleVm.GetData();
            ProvisionBarColor = UcGanttStyleVm.BarColor.ToString();
            ShowHorizontalGridLines = UcGanttStyleVm.ShowHGridLine.ToString();
            ProvisionBarLabeling = UcGanttStyleVm.BarsLabeling;
            ShowElementIcons = UcGanttStyleVm.ShowIcons.ToString();
            // Two specific diagram Ids get three semicolon-separated column names; every other
            // diagram gets only the name column, written with a trailing semicolon.
            if(currentDiagramGantt.Id == "1c05dedd-21ab-4ce6-af6a-d25edfb18e2a" || currentDiagramGantt.Id == "C108E8E0-81C3-425D-AD32-94DA89C3A4E4")
            {
                ColumnIds = "名称;开始日期;结束日期";
            }
            else
            {
                ColumnIds = "名称;";
            }

            // Returns true in every case.
            return true;
        }
    }
}
