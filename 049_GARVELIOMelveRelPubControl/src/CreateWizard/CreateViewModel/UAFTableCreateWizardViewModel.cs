/*
 * Drives a three-step wizard that gathers the settings for creating one table-style diagram. The
 * two-argument constructor takes a table schema id and a parent id. It builds three step views,
 * each bound to its own view model, and fills them with a default name, an owner filter and
 * selectable schema lists chosen by that schema id. Three check-box properties act as exclusive
 * step selectors: checking one clears the others, updates the back and next buttons and the corner
 * title, and raises UAFTableCreateWizardStepChanged so the host can swap the shown view.
 * ButtonFinishClick then reads the step view models and the stored diagram definition into the
 * public result properties.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel
{
    /// <summary>
    /// UAF表格式创建向导视图模型
    /// </summary>
    public class UAFTableCreateWizardViewModel : ViewModelBase
    {
        /// <summary>
        /// Invoked with the newly selected step each time a step check box is set to true, even
        /// when it was already true, because the setters call their handlers on every assignment.
        /// </summary>
        public Action<UAFTableWizardStep>? UAFTableCreateWizardStepChanged;

        #region 私有变量
        /// <summary>
        /// Owner preselected in the name-and-owner step; only the two-argument constructor sets it.
        /// </summary>
        private string parentId;
        /// <summary>
        /// Schema id of the table being created; it picks the defaults in InitUi and the diagram
        /// definition read in ButtonFinishClick.
        /// </summary>
        private string CurrentTableSchema;

        /// <summary>
        /// 创建图表向导所需的变量
        /// </summary>
        private NameOwnerPackageViewModel NameAndOwnerViewModel;
        /// <summary>
        /// Each step pairs a private view model with a public view whose DataContext is that view
        /// model; both are created in InitUserControl, so the views are only usable after the
        /// two-argument constructor has run.
        /// </summary>
        public NameOwnerPackageView NameAndOwnerView = null!;
        /// <summary>
        /// 选择资源
        /// </summary>
        private MultiSelectionViewModel SelectResourceViewModel;
        public MultiSelectionView SelectResourceView = null!;
        /// <summary>
        /// 选择相应要素
        /// </summary>
        private MultiSelectionViewModel ActualStrategicPhaseViewModel;
        public MultiSelectionView ActualStrategicPhaseView = null!;
        /// <summary>
        /// 向导窗体的标题
        /// </summary>
        private string _FormTitle = null!;
        /// <summary>
        /// 3个向导所需要的checkBox
        /// </summary>
        private bool _NameAndOwnerIsChecked;
        /// <summary>
        /// Backing fields of the three step selectors; all start false, and setting any one to true
        /// clears the other two, so at most one is true at a time.
        /// </summary>
        private bool _SelectResourceIsChecked;
        private bool _ActualStrategicPhaseIsChecked;
        /// <summary>
        /// 上一步 下一步按钮的绑定
        /// </summary>
        private bool _BtnBackIsEnabled;
        /// <summary>
        /// Step one disables back, step three disables next, and step two enables both.
        /// </summary>
        private bool _BtnNextIsEnabled;

        /// <summary>
        /// Holds "1", "2" or "3" for the checked step, and stays empty until a step is first
        /// checked.
        /// </summary>
        public string currentStep = string.Empty;

        /// <summary>
        /// 窗体右下角展示区域的标题的描述
        /// </summary>
        private TitleViewModel titleViewModel = new TitleViewModel();

        /// <summary>
        /// 右下角标题区域的 标题和描述
        /// </summary>
        private Dictionary<string, List<string>> TitleDescriptionDic = new Dictionary<string, List<string>>
        {
            {"NameOwning",new List<string>{"指定名称和拥有的包","键入图表名称，然后选择现有或创建新包以拥有该图表。" } },
            {"SelectPhases",new List<string>{ "选择资源","选择现有或创建资源。" } },
            {"SetProperty",new List<string>{ "设置图表属性","选择实际战略阶段。" } },
        };
        /// <summary>
        /// 资源选择框的可选资源
        /// </summary>
        private Dictionary<string, List<string>> SelectResourcesDic = new Dictionary<string, List<string>>()
        {
            {"PersonForecast",new List<string>{
                CustomizationExtend.ToSchemaId("Technology", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Project", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Post", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Person", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Organization", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Competence", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Responsibility", SchemaOrigin.UAF) } },
            {"ResourceForecast",new List<string>{
                CustomizationExtend.ToSchemaId("Standard", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Protocol", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("ProtocolStack", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("SecurityEnclave", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("ResourceMitigation", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("CapabilityConfiguration", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("ResourceService", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Technology", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("NaturalResource", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("System", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Software", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("ResourceArtifact", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("ResourceArchitecture", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Project", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Person", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Competence", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Organization", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Responsibility", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Post", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("KnownResource", SchemaOrigin.UAF) } },
            {"StandarsRoadmap",new List<string>{
                CustomizationExtend.ToSchemaId("Protocol", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("ProtocolStack", SchemaOrigin.UAF),
                CustomizationExtend.ToSchemaId("Standard", SchemaOrigin.UAF) } }
        };
        /// <summary>
        /// 实际战略阶段选择选择框 的可选实际战略阶段要素
        /// </summary>
        private List<string> ActualStrategicPhasesSchemas = new List<string>()
        {
            CustomizationExtend.ToSchemaId("ActualEnduringTask", SchemaOrigin.UAF),
            CustomizationExtend.ToSchemaId("ActualEnterprisePhase", SchemaOrigin.UAF),
            CustomizationExtend.ToSchemaId("WholeLifeEnterprise", SchemaOrigin.UAF),
            CustomizationExtend.ToSchemaId("ValueStream", SchemaOrigin.UAF),
            CustomizationExtend.ToSchemaId("EnterpriseMission", SchemaOrigin.UAF)
        };
        #endregion

        /// <summary>
        /// Leaves every step view and view model unset; only the other constructor builds and
        /// initializes them.
        /// </summary>
        public UAFTableCreateWizardViewModel() { }
        public UAFTableCreateWizardViewModel(string schemaid,string pid)
        {
            parentId=pid;
            CurrentTableSchema= schemaid;
            // InitUserControl must run first because InitUi writes into the view models it
            // creates.
            InitUserControl();
            InitUi();
        }

        /// <summary>
        /// Result properties filled by ButtonFinishClick; they stay null until it is called.
        /// </summary>
        public string? OwnerId { get; private set; }
        public string? Caption { get; private set; }

        /// <summary>
        /// The results from here down are set only when a table diagram definition is found for
        /// CurrentTableSchema, and the multi-value ones are joined with semicolons.
        /// </summary>
        public string? RowElementType { get; private set; }
        public string? ColumnIds { get; private set; }
        public string? ShowScope { get; private set; }
        public string? ShowElementType { get; private set; }
        public string? ShowFilter { get; private set; }
        public string? HideColumn { get; private set; }
        public string? SelectedRowData { get; private set; }

        #region 获取属性  可绑定属性
        /// <summary>
        /// 向导标题获取和赋值
        /// </summary>
        public string FormTitle
        {
            get { return _FormTitle; }
            // RaiseAndSetIfChanged stores the value and notifies bindings only when it differs
            // from the current one.
            set { this.RaiseAndSetIfChanged(ref _FormTitle, value); }
        }
        /// <summary>
        /// 右下角的标题获取和赋值
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get { return titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        }

        /// <summary>
        /// 第一个选项的 选中状态
        /// </summary>
        public bool NameAndOwnerIsChecked
        {
            get { return _NameAndOwnerIsChecked; }
            set
            {
                // The handler runs even when the value did not change, so checking the current
                // step again re-applies its settings and raises the step event again.
                this.RaiseAndSetIfChanged(ref _NameAndOwnerIsChecked, value);
                // The handler ignores false, so unchecking a box never switches steps by itself.
                NameAndOwnerCheckedChanged(value);
            }
        }
        /// <summary>
        /// 第二个选项的 选中状态
        /// </summary>
        public bool SelectResourceIsChecked
        {
            get { return _SelectResourceIsChecked; }
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectResourceIsChecked, value);
                SelectResourceCheckedChanged(value);
            }
        }
        /// <summary>
        /// 第三个选项的 选中状态
        /// </summary>
        public bool ActualStrategicPhaseIsChecked
        {
            get { return _ActualStrategicPhaseIsChecked; }
            set
            {
                this.RaiseAndSetIfChanged(ref _ActualStrategicPhaseIsChecked, value);
                ActualStrategicPhaseCheckedChanged(value);
            }
        }
        /// <summary>
        /// 上一步的 按钮状态
        /// </summary>
        public bool BtnBackIsEnabled
        {
            get { return _BtnBackIsEnabled; }
            set { this.RaiseAndSetIfChanged(ref _BtnBackIsEnabled, value); }
        }
        /// <summary>
        /// 下一步的 按钮状态
        /// </summary>
        public bool BtnNextIsEnabled
        {
            get { return _BtnNextIsEnabled; }
            set { this.RaiseAndSetIfChanged(ref _BtnNextIsEnabled, value); }
        }

        #endregion

        #region 初始化
        /// <summary>
        /// 初始化用户控制件
        /// </summary>
        private void InitUserControl()
        {
            // Each step gets its own view model instance, so the two multi-selection steps keep
            // separate filters and selections.
            NameAndOwnerViewModel = new NameOwnerPackageViewModel();
            NameAndOwnerView = new NameOwnerPackageView()
            {
                DataContext = NameAndOwnerViewModel
            };

            SelectResourceViewModel = new MultiSelectionViewModel();
            SelectResourceView = new MultiSelectionView()
            {
                DataContext = SelectResourceViewModel
            };

            ActualStrategicPhaseViewModel = new MultiSelectionViewModel();
            ActualStrategicPhaseView = new MultiSelectionView()
            {
                DataContext = ActualStrategicPhaseViewModel
            };
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        private void InitUi()
        {

            // Preselects the parent as owner, and the owner list is narrowed to package schema ids
            // only.
            NameAndOwnerViewModel.SelectedData = parentId;

            NameAndOwnerViewModel.FilterSchemaIds = new List<string>
            {
                CustomizationExtend.ToSchemaId("Package", SchemaOrigin.UAF)
            };

            // Each recognized schema id sets the default chart name, the window title and which
            // resource list step two offers; an id matching no case leaves all three unassigned
            // here.
            switch (CurrentTableSchema)
            {
                #region StandarsRoadmap
                case "617ca899-59e3-4c6c-bc4e-380e6284f641":
                    NameAndOwnerViewModel.ChartName = $"标准路线表1";
                    // Four ids share the StandarsRoadmap list of three schema ids.
                    SelectResourceViewModel.FilterSchemaIds = SelectResourcesDic["StandarsRoadmap"];
                    FormTitle = $"标准路线表创建向导";
                    break;
                case "b777a2b8-2393-b2d9-bd56-5ea861d3c170":
                    NameAndOwnerViewModel.ChartName = $"StdV-2表";
                    SelectResourceViewModel.FilterSchemaIds = SelectResourcesDic["StandarsRoadmap"];
                    FormTitle = $"StdV-2标准预测表创建向导";
                    break;
                case "c5966b6b-4185-43a8-a219-15b76ae063ed":
                    NameAndOwnerViewModel.ChartName = $"TV-2表";
                    SelectResourceViewModel.FilterSchemaIds = SelectResourcesDic["StandarsRoadmap"];
                    FormTitle = $"TV-2标准预测表创建向导";
                    break;
                case "c5db6282-aab4-4ad8-90f0-6f2a8c06037b":
                    NameAndOwnerViewModel.ChartName = $"NTV-2表";
                    SelectResourceViewModel.FilterSchemaIds = SelectResourcesDic["StandarsRoadmap"];
                    FormTitle = $"NTV-2技术标准预测表创建向导";
                    break;
                #endregion
                #region ResourceForecast
                case "980d9166-6b24-4f19-a513-a5914b80583f":
                    NameAndOwnerViewModel.ChartName = $"人员预测表1";
                    // Only this id uses the PersonForecast list; every other id in this region
                    // uses the longer ResourceForecast list.
                    SelectResourceViewModel.FilterSchemaIds = SelectResourcesDic["PersonForecast"];
                    FormTitle = $"人员预测表创建向导";
                    break;
                case "418cd9e4-053c-4a06-a547-669c91e78e63":
                    NameAndOwnerViewModel.ChartName = $"资源预测表1";
                    SelectResourceViewModel.FilterSchemaIds = SelectResourcesDic["ResourceForecast"];
                    FormTitle = $"资源预测表创建向导";
                    break;
                case "228ffd20-cd50-0666-126d-c79be65c21b6":
                    NameAndOwnerViewModel.ChartName = $"SV-9表";
                    SelectResourceViewModel.FilterSchemaIds = SelectResourcesDic["ResourceForecast"];
                    FormTitle = $"SV-9系统技术和技能预测表创建向导";
                    break;
                case "d3964c03-f819-406a-ada3-1bff2661f530":
                    NameAndOwnerViewModel.ChartName = $"SV-9表";
                    SelectResourceViewModel.FilterSchemaIds = SelectResourcesDic["ResourceForecast"];
                    FormTitle = $"SV-9技术和技能预测表创建向导";
                    break;
                case "f68c8a1e-4449-48dc-b6f6-8b16779412f0":
                    NameAndOwnerViewModel.ChartName = $"NSV-9表";
                    SelectResourceViewModel.FilterSchemaIds = SelectResourcesDic["ResourceForecast"];
                    FormTitle = $"NSV-9技术预测表创建向导";
                    break;
                case "79ca4514-0e0c-6c2e-9722-5cfe6712e081":
                    NameAndOwnerViewModel.ChartName = $"SvcV-9表";
                    SelectResourceViewModel.FilterSchemaIds = SelectResourcesDic["ResourceForecast"];
                    FormTitle = $"SvcV-9服务技术和技能预测创建向导";
                    break;
                    #endregion
            }

            // Step three always offers the same five schema ids, whatever the table type.
            ActualStrategicPhaseViewModel.FilterSchemaIds = ActualStrategicPhasesSchemas;

            SelectResourceViewModel.LoadData();
            ActualStrategicPhaseViewModel.LoadData();
        }

        #endregion

        /// <summary>
        /// 向导步骤的 选中状态更改处理
        /// </summary>
        /// <param name="isChecked"></param>
        private void NameAndOwnerCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                // Clearing the other two selectors keeps a single step checked, and because their
                // handlers ignore false, the nested setter calls stop there.
                currentStep = "1";
                SelectResourceIsChecked = false;
                ActualStrategicPhaseIsChecked = false;

                BtnBackIsEnabled = false;
                BtnNextIsEnabled = true;

                // Index 0 of each TitleDescriptionDic entry is the title and index 1 the
                // description.
                TitleViewModel.Title = TitleDescriptionDic["NameOwning"][0];
                TitleViewModel.Description = TitleDescriptionDic["NameOwning"][1];

                // Raised last, after buttons and title already reflect the new step.
                ChangRightContentControl(UAFTableWizardStep.NameAndOwner);
            }
        }
        private void SelectResourceCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                currentStep = "2";
                NameAndOwnerIsChecked = false;
                ActualStrategicPhaseIsChecked = false;

                // Middle step, so both back and next are enabled.
                BtnBackIsEnabled = true;
                BtnNextIsEnabled = true;

                TitleViewModel.Title = TitleDescriptionDic["SelectPhases"][0];
                TitleViewModel.Description = TitleDescriptionDic["SelectPhases"][1];

                ChangRightContentControl(UAFTableWizardStep.SelectResource);
            }
        }
        private void ActualStrategicPhaseCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                currentStep = "3";
                NameAndOwnerIsChecked = false;
                SelectResourceIsChecked = false;

                BtnBackIsEnabled = true;
                // Last step, so next is disabled while back stays available.
                BtnNextIsEnabled = false;

                TitleViewModel.Title = TitleDescriptionDic["SetProperty"][0];
                TitleViewModel.Description = TitleDescriptionDic["SetProperty"][1];

                ChangRightContentControl(UAFTableWizardStep.ActualStrategicPhase);
            }
        }




        /// <summary>
        /// 向导切换功能完成向导
        /// </summary>
        /// <param name="wizardStep"></param>
        private void ChangRightContentControl(UAFTableWizardStep wizardStep)
        {
            // Does nothing when no handler is attached.
            UAFTableCreateWizardStepChanged?.Invoke(wizardStep);
        }


        /// <summary>
        /// 完成按钮的响应事件
        /// 主要逻辑是收集创建图表所需的参数
        /// </summary>
        public bool ButtonFinishClick()
        {
            // Owner and caption come from step one whatever the table schema, and are set even if
            // the diagram lookup below fails.
            OwnerId = NameAndOwnerViewModel.SelectedData;
            Caption = NameAndOwnerViewModel.ChartName;
            // Selected ids from steps two and three; they are used only if the lookup below
            // succeeds.
            var resources = SelectResourceViewModel.SelectedDataIds;
            var phases = ActualStrategicPhaseViewModel.SelectedDataIds;

            // Looks up the custom diagram definition for the schema in the current work; the
            // results below are set only when it exists and is a DiagramTable.
            if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork!, CurrentTableSchema, out MetaDiagram diagram) && diagram is DiagramTable cDiagram)
            {
                if (cDiagram.RowElementType != null)
                {
                    // Row element types are joined with semicolons, so types A and B give "A;B";
                    // the property keeps its previous value when the definition has none.
                    RowElementType = string.Join(";", cDiagram.RowElementType);
                }

                ShowScope = cDiagram.ShowScope.ToString();
                ShowElementType = cDiagram.ShowElementType.ToString();
                ShowFilter = cDiagram.ShowFilter.ToString();
                // The chosen strategic phases become the column ids, so selected ids x and y give
                // "x;y" and an empty selection gives an empty string.
                ColumnIds = string.Join(";", phases);
                HideColumn = string.Join(";", cDiagram.HideColumns);
                // The chosen resources become the preselected rows, joined the same way.
                SelectedRowData = string.Join(";", resources);
            }
            // Returns true in every case, including when no table definition was found.
            return true;
        }
    }
}
