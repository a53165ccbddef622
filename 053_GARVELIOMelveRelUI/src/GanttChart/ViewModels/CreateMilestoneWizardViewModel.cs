/*
 * Drives a two-step wizard that creates an actual project milestone. Step 1 is a name, kind and
 * date form; step 2 is a multi-selection of existing milestone types. The two step flags act like
 * radio buttons: checking one clears the other, updates the title, description and Back/Next
 * buttons, and raises WizardStepChanged so the view can swap panels. BtnFinishSaveData then builds
 * the item under parentId from both steps' inputs.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using ReactiveUI;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.UI.GanttChart.ViewModels;

public class CreateMilestoneWizardViewModel : ViewModelBase
{
    /// <summary>
    /// Invoked with the step that has just become active; the view uses it to switch content.
    /// </summary>
    public Action<MilestoneWizardStep>? WizardStepChanged;
    /// <summary>
    /// Holds "1" or "2" after a step is activated, and stays empty until then.
    /// </summary>
    public string currentStep = string.Empty;
    private string parentId;
    public DataItem? rtnDataItem;

    private TitleViewModel titleViewModel = new();

    /// <summary>
    /// Title and description per step, with the title at index 0 and the description at index 1.
    /// </summary>
    private readonly Dictionary<string, List<string>> TitleDescriptionDic = new()
    {
        {
            "NameOwning", new List<string>
            {
                "指定名称、种类、日期",
                "键入所选类型的实际项目里程碑的名称。在所属项目时间范围内指定里程碑的确切日期。"
            }
        },
        {
            "SelectPhases", new List<string> { "指定实际项目里程碑类型", "选择现有项目里程碑类型或创建新的项目里程碑类型。。" }
        }
    };

    private UcMilestoneNameViewModel UcStep1Vm;
    public UcMilestoneNameView UcStep1View;

    private MultiSelectionViewModel UcStep2Vm;
    public MultiSelectionView UcStep2View;

    public CreateMilestoneWizardViewModel()
    {
        InitUIControl();
    }

    /// <summary>
    /// Prefills both the name and the kind with kindName. It also limits step 2 to the
    /// "ProjectMilestone" schema and loads its list at once; the parameterless constructor does
    /// neither and leaves parentId null.
    /// </summary>
    public CreateMilestoneWizardViewModel(string pid, string kindName)
    {
        InitUIControl();
        parentId = pid;
        if (UcStep1Vm != null)
        {
            UcStep1Vm.ChartName = kindName;
            UcStep1Vm.Kind = kindName;
        }
        if (UcStep2Vm != null)
        {
            UcStep2Vm.FilterSchemaIds = new List<string> { CustomizationExtend.ToSchemaId("ProjectMilestone")};
            UcStep2Vm.LoadData();
        }
    }

    public TitleViewModel TitleViewModel
    {
        get => titleViewModel;
        set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
    }

    private bool _MilestoneNameIsChecked;

    /// <summary>
    /// Setting true activates step 1. Setting false only stores the value, because the handler acts
    /// only on true, which stops the two setters from toggling each other in a loop.
    /// </summary>
    public bool MilestoneNameIsChecked
    {
        get => _MilestoneNameIsChecked;
        set
        {
            this.RaiseAndSetIfChanged(ref _MilestoneNameIsChecked, value);
            MilestoneNameCheckedChanged(value);
        }
    }

    private bool _SelectPhasesIsChecked;

    public bool SelectPhasesIsChecked
    {
        get => _SelectPhasesIsChecked;
        set
        {
            this.RaiseAndSetIfChanged(ref _SelectPhasesIsChecked, value);
            SelectPhasesCheckedChanged(value);
        }
    }
    private bool _BtnBackIsEnabled;
    public bool BtnBackIsEnabled
    {
        get => _BtnBackIsEnabled;
        set
        {
            this.RaiseAndSetIfChanged(ref _BtnBackIsEnabled, value);
        }
    }
    private bool _BtnNextIsEnabled;
    public bool BtnNextIsEnabled
    {
        get => _BtnNextIsEnabled;
        set
        {
            this.RaiseAndSetIfChanged(ref _BtnNextIsEnabled, value);
        }
    }

    /// <summary>
    /// Each step view gets its own view model as DataContext, and the views are public so the
    /// window can host them.
    /// </summary>
    private void InitUIControl()
    {
        UcStep1Vm = new UcMilestoneNameViewModel();
        UcStep1View = new UcMilestoneNameView();
        UcStep1View.DataContext = UcStep1Vm;

        UcStep2Vm = new MultiSelectionViewModel();
        UcStep2View = new MultiSelectionView();
        UcStep2View.DataContext = UcStep2Vm;
    }

    private void MilestoneNameCheckedChanged(bool isChecked)
    {
        if (isChecked)
        {
            currentStep = "1";
            SelectPhasesIsChecked = false;
            // On step 1 only Next is enabled; on step 2 only Back is enabled, so the wizard ends
            // from step 2 through Finish.
            BtnBackIsEnabled = false;
            BtnNextIsEnabled = true;
            TitleViewModel.Title = TitleDescriptionDic["NameOwning"][0];
            TitleViewModel.Description = TitleDescriptionDic["NameOwning"][1];
            WizardStepChanged?.Invoke(MilestoneWizardStep.MilestoneName);
        }
    }

    private void SelectPhasesCheckedChanged(bool isChecked)
    {
        if (isChecked)
        {
            currentStep = "2";
            MilestoneNameIsChecked = false;
            BtnBackIsEnabled = true;
            BtnNextIsEnabled = false;
            TitleViewModel.Title = TitleDescriptionDic["SelectPhases"][0];
            TitleViewModel.Description = TitleDescriptionDic["SelectPhases"][1];
            WizardStepChanged?.Invoke(MilestoneWizardStep.SelectPhases);
        }
    }

    /// <summary>
    /// Creates the milestone under parentId and copies the name, kind and date from step 1 and the
    /// selected type ids from step 2.
    /// </summary>
    public bool BtnFinishSaveData()
    {
        var di = DataCreationService
            .GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("ActualProjectMilestone")).
            CreateNew(parentId, "",
                LogicalMark.Project);

        if (di != null)
        {
            di.Value = UcStep1Vm.ChartName;
            di.TrySetDataPropertyValue("kind", UcStep1Vm.Kind);
            // The date is stored as text from the default ToString of the step 1 date.
            di.TrySetDataPropertyValue("startDate", UcStep1Vm.Date.ToString());
            // Several selected types are stored as one string joined by ';'.
            di.TrySetDataPropertyValue("classifier", string.Join(";", UcStep2Vm.SelectedDataIds));

            // Updates the item's name in the product tree and then repositions its node.
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { di });
            ProductTreeServiceProxyer.Instance().FixPositionTreeNode(di.Id, "Central");
            rtnDataItem = di;
        }

        // Returns true in every case; if creation returned null, rtnDataItem keeps its previous
        // value, which is null unless set earlier.
        return true;
    }
}
