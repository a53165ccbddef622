/*
 * Drives a five-step wizard that edits a DiagramObject. It builds one view and view model per step
 * up front, InitData copies the diagram's settings into them, and BtnFinishSaveData copies the
 * edited values back and writes the definition to a .cdf file. Each step flag's setter runs a
 * handler that clears the other four flags, sets the header text and the Back and Next buttons,
 * and raises DiagramWizardStepChanged so the host can show that step's view. Steps two to five
 * first check that a name was entered and can send the user back to step one. Toolbar data passes
 * between the toolbar and toolbar-button steps whenever one of them is entered, and button changes
 * reload the smart manipulator step. InitData is expected to run before any step is shown or
 * saved, because the handlers and the save read the stored diagram object.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.UI.Views;
using Avalonia.Media.Imaging;
using ReactiveUI;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.UI.CustomDiagram.Views;
using ViewModelBase = MelveRel.AppFrame.UI.ViewModels.ViewModelBase;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

public class CustomDiagramWizardViewModel : ViewModelBase
{
    /// <summary>
    /// Raised with the step being shown each time a step handler finishes switching; while it is
    /// null, a step change only updates this view model's own state.
    /// </summary>
    public Action<DiagramWizardStep> DiagramWizardStepChanged;

    /// <summary>
    /// Holds "1" to "5" for the step last entered, set by the step handlers; as a plain public
    /// field, changing it raises no notification.
    /// </summary>
    public string currentStep = string.Empty;

    /// <summary>
    /// Diagram being edited, stored by InitData; the toolbar step adds groups to it directly, and
    /// BtnFinishSaveData writes every edited value into it before saving.
    /// </summary>
    private DiagramObject CustomDiagramObject;

    /// <summary>
    /// Caption the diagram had when InitData ran; the save skips the duplicate-name search while
    /// the name still equals it, and uses it to find the old file to delete after a rename.
    /// </summary>
    private string DefaultDiagramName = string.Empty;

    private bool _IsModifyOperator;

    private TitleViewModel titleViewModel = new TitleViewModel();

    private UcNameIconViewModel UcNameIconVm;

    public UcNameIconView UcNameIconView;

    private UcUsedProjectsViewModel UcUsedProjectsVm;

    public UcUsedProjectsView UcUsedProjectsView;

    private UcToolBarsManagerViewModel UcToolBarsVm;

    public UcToolBarsManagerView UcToolBarsView;

    private UcToolBarButtonsManagerViewModel UcToolBarButtonsVm;

    public UcToolBarButtonsManagerView UcToolBarButtonsView;

    private UcSmartManipulatorsViewModel UcSmartVm;

    public UcSmartManipulatorsView UcSmartView;

    /// <summary>
    /// Maps each step key to a two-element array: index 0 is the step title and index 1 its
    /// description, both copied into TitleViewModel by the matching handler.
    /// </summary>
    private readonly Dictionary<string, string[]> TitleDescriptionDic = new Dictionary<string, string[]>
    {
        { "NameIcon", new string[2] { "指定图类型及图标识", "创建或编辑视图类型，定义名称、基本图类型、缩写、视图所属类别以及自定义的视图类型图标。" } },
        { "Projects", new string[2] { "指定图需要的资源文件", "添加或者删除自定义图所需的资源配置文件。应用图构造型按钮可选择应用的配置文件的构造型。" } },
        { "Toolbars", new string[2] { "指定图的工具栏分类", "使用添加工具栏中新建工具栏按钮创建新的图工具栏，或可使用添加工具栏中添加预置工具栏按钮将预定义的图工具栏添加到图中。此外，使用编辑或移除按钮可以更改工具栏或删除工具栏。" } },
        { "BarButtons", new string[2] { "指定图的控件工具件组成", "添加、编辑或移除图中工具栏工具按钮。可通过上移或下移调整图工具栏工具按钮位置。" } },
        { "Symbols", new string[2] { "指定符号属性", "指定元素图形表示（符号）的默认属性。" } },
        { "Smart", new string[2] { "指定智能操作", "为图表元素指定智能操作边栏。添加或删除智能操作边栏并为其选择目标元素。" } }
    };

    /// <summary>
    /// Names looked up in the project toolbar cache to fill the preset common group; list order
    /// becomes button order, and names not found in the cache are skipped.
    /// </summary>
    private readonly List<string> CommonButtonName = new List<string>
    {
        "注释",
        "说明",
        "问题",
        "原理",
        "文本",
        "注释线",
        "约束",
        "包括",
        "依赖",
        "图片",
        "图概述",
        "横向分割线",
        "纵向分割线",
        "矩形分割线"
    };

    /// <summary>
    /// Button names for the preset dictionary group, resolved the same way as CommonButtonName.
    /// </summary>
    private readonly List<string> DictionaryButtonName = new List<string>
    {
        "定义",
        "别名",
        "信息",
        "与…一样"
    };

    public CustomDiagramWizardViewModel()
    {
        // Builds every step view and view model at once, so the Uc* fields are set before InitData
        // or any setter uses them.
        InitUIData();
    }

    public bool IsModifyOperator
    {
        set
        {
            _IsModifyOperator = value;
            // Guards on the view but assigns through its view model; InitUserControl creates both
            // together. IsChangeDiagramPic always gets the opposite of the edit-mode value.
            if (UcNameIconView != null)
            {
                UcNameIconVm.IsChangeDiagramPic = !value;
            }
        }
    }

    /// <summary>
    /// Exposes the same object InitData stored, so callers see the edits once BtnFinishSaveData has
    /// copied them in.
    /// </summary>
    public DiagramObject DiagramObject => CustomDiagramObject;

    public TitleViewModel TitleViewModel
    {
        get => titleViewModel;
        set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
    }

    private bool _NameIconIsChecked;
    public bool NameIconIsChecked
    {
        get => _NameIconIsChecked;
        set
        {
            // The handler runs after RaiseAndSetIfChanged on every set, even when the value is
            // unchanged, so setting true again re-enters the step. Setting false calls a handler
            // that does nothing, which lets the handlers clear the other flags without recursing.
            // The other four step flags work the same way.
            this.RaiseAndSetIfChanged(ref _NameIconIsChecked, value);
            NameIconCheckedChanged(value);
        }
    }

    private bool _ProjectIsChecked;
    public bool ProjectIsChecked
    {
        get => _ProjectIsChecked;
        set
        {
            this.RaiseAndSetIfChanged(ref _ProjectIsChecked, value);
            ProjectIconCheckedChanged(value);
        }
    }

    private bool _ToolBarsIsChecked;
    public bool ToolBarsIsChecked
    {
        get => _ToolBarsIsChecked;
        set
        {
            this.RaiseAndSetIfChanged(ref _ToolBarsIsChecked, value);
            ToolBarsCheckedChanged(value);
        }
    }

    private bool _BarButtonIsChecked;
    public bool BarButtonIsChecked
    {
        get => _BarButtonIsChecked;
        set
        {
            this.RaiseAndSetIfChanged(ref _BarButtonIsChecked, value);
            BarButtonCheckedChanged(value);
        }
    }

    private bool _SmartIsChecked;
    public bool SmartIsChecked
    {
        get => _SmartIsChecked;
        set
        {
            this.RaiseAndSetIfChanged(ref _SmartIsChecked, value);
            SmartIconCheckedChanged(value);
        }
    }

    /// <summary>
    /// Bound to Back; only the first step disables it.
    /// </summary>
    private bool _BtnBackIsEnabled;
    public bool BtnBackIsEnabled
    {
        get => _BtnBackIsEnabled;
        set => this.RaiseAndSetIfChanged(ref _BtnBackIsEnabled, value);
    }

    /// <summary>
    /// Bound to Next; only the last step, smart operations, disables it.
    /// </summary>
    private bool _BtnNextIsEnabled;
    public bool BtnNextIsEnabled
    {
        get => _BtnNextIsEnabled;
        set => this.RaiseAndSetIfChanged(ref _BtnNextIsEnabled, value);
    }

    #region 初始化

    private void InitUIData()
    {
        // Exceptions from building the controls or loading the header image are written to the
        // console and swallowed, so the constructor still returns; a failure part way through can
        // leave later Uc* fields null.
        try
        {
            InitUserControl();
            TitleViewModel.Image = new Bitmap("Images/Assets/L_自定义图向导.png");
        }
        catch (Exception exception)
        {
            Console.WriteLine("自定义图InitUIData()异常：" + exception.Message);
        }
    }

    /// <summary>
    /// Each step gets a new view whose DataContext is its own view model; the views are public
    /// fields so the host can place them.
    /// </summary>
    private void InitUserControl()
    {
        UcNameIconVm = new UcNameIconViewModel();
        UcNameIconView = new UcNameIconView();
        UcNameIconView.DataContext = UcNameIconVm;

        UcUsedProjectsVm = new UcUsedProjectsViewModel();
        UcUsedProjectsView = new UcUsedProjectsView();
        UcUsedProjectsView.DataContext = UcUsedProjectsVm;

        UcToolBarsVm = new UcToolBarsManagerViewModel();
        UcToolBarsView = new UcToolBarsManagerView();
        UcToolBarsView.DataContext = UcToolBarsVm;

        UcToolBarButtonsVm = new UcToolBarButtonsManagerViewModel();
        UcToolBarButtonsView = new UcToolBarButtonsManagerView();
        // Lets the button view model push a new data source straight into the view's combo box.
        UcToolBarButtonsVm.ToolbarDataSourceChanged += UcToolBarButtonsView.SetComboBoxDataSource;
        UcToolBarButtonsView.DataContext = UcToolBarButtonsVm;

        UcSmartVm = new UcSmartManipulatorsViewModel();
        UcSmartView = new UcSmartManipulatorsView();
        UcSmartView.DataContext = UcSmartVm;

        // Any change to toolbar buttons reloads the smart manipulator step from the stored
        // diagram.
        UcToolBarButtonsVm.ToolbarButtonsChanged += RefreshSmartManipulators;
    }

    /// <summary>
    /// Ignores the diagram passed by the event and rebuilds from CustomDiagramObject instead.
    /// </summary>
    private void RefreshSmartManipulators(DiagramObject diagram)
    {
        if (UcSmartVm != null)
        {
            UcSmartVm.InitData(CustomDiagramObject);
        }
    }

    /// <summary>
    /// Stores the object first, because helpers such as AddCustomNameToolBar and
    /// RefreshSmartManipulators read the field rather than an argument. It then fills each step's
    /// view model in turn.
    /// </summary>
    public void InitData(DiagramObject diagramObject)
    {
        CustomDiagramObject = diagramObject;
        InitNameIconData(diagramObject);
        InitUsedProject(diagramObject);
        InitToolBarData(diagramObject);
        InitSmartManipulatorData(diagramObject);
    }

    #region 图像名称
    private void InitNameIconData(DiagramObject diagramObject)
    {
        // Remembering the original caption here lets the save tell a rename from an unchanged
        // name.
        DefaultDiagramName = diagramObject.Caption;
        UcNameIconVm.CustomName = diagramObject.Caption;
        UcNameIconVm.Abbreviation = diagramObject.Abbreviation;
        UcNameIconVm.Category = diagramObject.Category;
        UcNameIconVm.LowerPicURL = diagramObject.Icon;
        UcNameIconVm.HighPicURL = diagramObject.SVGIcon;
        // BaseType is handed over as its enum name; the save converts it back with Enum.Parse.
        UcNameIconVm.BaseDiagramType = diagramObject.BaseType.ToString();
    }
    #endregion

    #region  用到的项目
    private void InitUsedProject(DiagramObject diagramObject)
    {
        UcUsedProjectsVm.Seletions = diagramObject.Stereotypes;
        UcUsedProjectsVm.SelectProjects = diagramObject.RequiredResources;
    }
    #endregion

    #region 工具栏
    private void InitToolBarData(DiagramObject diagramObject)
    {
        List<ToolBarGroup> toolBarGroups = diagramObject.ToolBarConfiguration.ToolBarGroups;
        // A diagram with no toolbar groups gets the preset common and dictionary groups added to
        // its own list. Each preset is added only when at least one of its buttons was found in
        // the cache; a null group compares as false here and is skipped.
        if (toolBarGroups.Count == 0)
        {
            ToolBarGroup newToolBarGroup = AddCommonToolBar();
            if (newToolBarGroup?.ToolBarButtons.Count > 0)
            {
                diagramObject.ToolBarConfiguration.ToolBarGroups.Add(newToolBarGroup);
            }
            ToolBarGroup dictionaryToolBar = AddDictionaryToolBar();
            if (dictionaryToolBar?.ToolBarButtons.Count > 0)
            {
                diagramObject.ToolBarConfiguration.ToolBarGroups.Add(dictionaryToolBar);
            }
            // Re-reads the list after the additions so the toolbar step shows the groups just
            // added.
            toolBarGroups = diagramObject.ToolBarConfiguration.ToolBarGroups;
        }

        // Both toolbar steps get the same map template list from the diagram.
        UcToolBarsVm.CustomMapTemplates = diagramObject.MapTemplateConfiguration.MapTemplates;
        UcToolBarsVm.ListToolbarGroupResult = toolBarGroups;
        UcToolBarButtonsVm.CustomMapTemplates = diagramObject.MapTemplateConfiguration.MapTemplates;
    }
    #endregion

    #region 智能操作
    private void InitSmartManipulatorData(DiagramObject diagramObject)
    {
        // SidebarConfiguration may be null, and then the smart step gets null templates before
        // InitData loads the rest from the diagram.
        UcSmartVm.SidebarTemplates = diagramObject.SidebarConfiguration?.SidebarTemplates;
        UcSmartVm.InitData(diagramObject);
    }
    #endregion

    //添加通用工具栏
    private ToolBarGroup AddCommonToolBar()
    {
        // Builds the preset common group with a fixed Id, collapsed, from buttons in the project
        // toolbar cache; if the cache has no button list, the group comes back empty and
        // InitToolBarData leaves it out.
        ToolBarGroup commonToolBar = new ToolBarGroup
        {
            Id = "69c4486b-01bf-4296-9115-e806428fe1b9",
            Name = "通用",
            IsExpanded = false,
            Icon = "Common.png",
            SVGIcon = "Common.svg"
        };
        List<ToolBarButton> toolBarButtonAll = ProjectToolbarCacheService.Instance().ProjectToolbarView.ToolBarButtons;
        if (toolBarButtonAll != null)
        {
            foreach (string item in CommonButtonName)
            {
                // The "包括" name can match several cached buttons, and every match is added; every
                // other name adds only its first match.
                if (item == "包括")
                {
                    List<ToolBarButton> includeList = toolBarButtonAll.FindAll((ToolBarButton o) => o.Name == item);
                    foreach (ToolBarButton includeItem in includeList)
                    {
                        commonToolBar.ToolBarButtons.Add(includeItem);
                    }
                }
                else
                {
                    ToolBarButton toolBarButton = toolBarButtonAll.Find((ToolBarButton o) => o.Name == item);
                    if (toolBarButton != null)
                    {
                        commonToolBar.ToolBarButtons.Add(toolBarButton);
                    }
                }
            }
        }
        return commonToolBar;
    }

    //添加辞典工具栏
    private ToolBarGroup AddDictionaryToolBar()
    {
        // Same pattern as the common group, with its own fixed Id and the dictionary name list;
        // each name adds only its first match.
        ToolBarGroup commonToolBar = new ToolBarGroup
        {
            Id = "1106145f-43e3-4620-9dcf-93678aa2085b",
            Name = "字典",
            IsExpanded = false,
            Icon = "Dictionary.png",
            SVGIcon = "Dictionary.svg"
        };
        List<ToolBarButton> toolBarButtonAll = ProjectToolbarCacheService.Instance().ProjectToolbarView.ToolBarButtons;
        if (toolBarButtonAll != null)
        {
            foreach (string item in DictionaryButtonName)
            {
                ToolBarButton toolBarButton = toolBarButtonAll.Find((ToolBarButton o) => o.Name == item);
                if (toolBarButton != null)
                {
                    commonToolBar.ToolBarButtons.Add(toolBarButton);
                }
            }
        }
        return commonToolBar;
    }

    /// <summary>
    /// Creates an expanded group named after the diagram, with a fresh GUID as Id and the diagram's
    /// current icons; the icons stay null when no diagram has been stored.
    /// </summary>
    private ToolBarGroup AddCustomNameToolBar(string customName)
    {
        return new ToolBarGroup
        {
            Id = Guid.NewGuid().ToString(),
            Name = customName,
            IsExpanded = true,
            Icon = CustomDiagramObject?.Icon,
            SVGIcon = CustomDiagramObject?.SVGIcon
        };
    }

    #endregion

    /// <summary>
    /// First step: Back is off and Next is on. It has no name check, so the other steps can fall
    /// back to it.
    /// </summary>
    private void NameIconCheckedChanged(bool isChecked)
    {
        if (isChecked)  //图像名称
        {
            currentStep = "1";
            // Clearing the other four flags keeps one step selected; their handlers do nothing for
            // false.
            ProjectIsChecked = !isChecked;
            ToolBarsIsChecked = !isChecked;
            BarButtonIsChecked = !isChecked;
            SmartIsChecked = !isChecked;
            BtnBackIsEnabled = false;
            BtnNextIsEnabled = isChecked;
            TitleViewModel.Title = TitleDescriptionDic["NameIcon"][0];
            TitleViewModel.Description = TitleDescriptionDic["NameIcon"][1];
            ChangRightContentControl(DiagramWizardStep.NameIcon);
        }
    }

    /// <summary>
    /// async void so the warning dialog can be awaited from a property setter; the setter does not
    /// wait for it, and the flag is already true while the dialog is open.
    /// </summary>
    private async void ProjectIconCheckedChanged(bool isChecked)
    {
        if (isChecked)  //项目信息
        {
            if (string.IsNullOrEmpty(UcNameIconVm.CustomName))
            {
                SysDialogResult dialogResult = await SysMessageBox.Show("图表名称未输入！", "警告");
                // Only an OK answer sends the user back to step one; any other result falls
                // through and the step opens with an empty name. Setting NameIconIsChecked runs
                // that step's handler, which clears this flag.
                if (dialogResult == SysDialogResult.OK)
                {
                    NameIconIsChecked = true;
                    return;
                }
            }
            currentStep = "2";
            NameIconIsChecked = !isChecked;
            ToolBarsIsChecked = !isChecked;
            BarButtonIsChecked = !isChecked;
            SmartIsChecked = !isChecked;
            BtnBackIsEnabled = isChecked;
            BtnNextIsEnabled = isChecked;
            TitleViewModel.Title = TitleDescriptionDic["Projects"][0];
            TitleViewModel.Description = TitleDescriptionDic["Projects"][1];
            ChangRightContentControl(DiagramWizardStep.ProjectInfo);
        }
    }

    /// <summary>
    /// Besides switching, entering this step can add a toolbar group named after the diagram and
    /// reloads groups edited in step four.
    /// </summary>
    private async void ToolBarsCheckedChanged(bool isChecked)
    {
        if (isChecked) //工具栏
        {
            if (string.IsNullOrEmpty(UcNameIconVm.CustomName))
            {
                SysDialogResult dialogResult = await SysMessageBox.Show("图表名称未输入！", "警告");
                if (dialogResult == SysDialogResult.OK)
                {
                    NameIconIsChecked = true;
                    return;
                }
            }
            currentStep = "3";
            NameIconIsChecked = !isChecked;
            ProjectIsChecked = !isChecked;
            BarButtonIsChecked = !isChecked;
            SmartIsChecked = !isChecked;
            BtnBackIsEnabled = isChecked;
            BtnNextIsEnabled = isChecked;
            TitleViewModel.Title = TitleDescriptionDic["Toolbars"][0];
            TitleViewModel.Description = TitleDescriptionDic["Toolbars"][1];

            ChangRightContentControl(DiagramWizardStep.ToolBars);
            // The check above can fall through on a non-OK answer, so the name is tested again
            // before it becomes a group name.
            if (!string.IsNullOrEmpty(UcNameIconVm.CustomName))
            {
                List<ToolBarGroup> toolBarGroups = CustomDiagramObject.ToolBarConfiguration.ToolBarGroups;
                ToolBarGroup commonGroup = toolBarGroups.Find((ToolBarGroup o) => o.Name == "通用");
                ToolBarGroup dictionaryGroup = toolBarGroups.Find((ToolBarGroup o) => o.Name == "字典");
                // Adds the named group only when the list is empty, holds just the common preset,
                // or holds exactly the common and dictionary presets. Example: a new diagram with
                // both presets has 2 groups, gets the named group and then has 3, so entering this
                // step again adds nothing. A lone dictionary group matches none of these cases.
                if ((commonGroup != null && toolBarGroups.Count == 1) ||
                    (commonGroup != null && dictionaryGroup != null && toolBarGroups.Count == 2) ||
                    toolBarGroups.Count == 0)
                {
                    ToolBarGroup newCommonToolBar = AddCustomNameToolBar(UcNameIconVm.CustomName);
                    CustomDiagramObject.ToolBarConfiguration.ToolBarGroups.Add(newCommonToolBar);
                    // Reassigns the list so the toolbar view model picks up the new group.
                    UcToolBarsVm.ListToolbarGroupResult = CustomDiagramObject.ToolBarConfiguration.ToolBarGroups;
                }
            }
            // When the button step already holds group data, it is passed back here, so button
            // edits from step four reach step three.
            if (UcToolBarButtonsVm.ListToolbarGroupData?.Count > 0)
            {
                UcToolBarsVm.InitData(UcToolBarButtonsVm.ListToolbarGroupData, UcToolBarButtonsVm.CustomMapTemplates);
            }
        }
    }

    private async void BarButtonCheckedChanged(bool isChecked)
    {
        if (isChecked) //工具栏按钮
        {
            if (string.IsNullOrEmpty(UcNameIconVm.CustomName))
            {
                SysDialogResult dialogResult = await SysMessageBox.Show("图表名称未输入！", "警告");
                if (dialogResult == SysDialogResult.OK)
                {
                    NameIconIsChecked = true;
                    return;
                }
            }
            currentStep = "4";
            NameIconIsChecked = !isChecked;
            ProjectIsChecked = !isChecked;
            ToolBarsIsChecked = !isChecked;
            SmartIsChecked = !isChecked;
            BtnBackIsEnabled = isChecked;
            BtnNextIsEnabled = isChecked;
            TitleViewModel.Title = TitleDescriptionDic["BarButtons"][0];
            TitleViewModel.Description = TitleDescriptionDic["BarButtons"][1];
            ChangRightContentControl(DiagramWizardStep.BarButton);
            // In the other direction, the groups from step three fill the button step's combo box
            // each time it opens.
            UcToolBarButtonsVm.InitComboBoxData(UcToolBarsVm.ListToolbarGroupData);
        }
    }

    private async void SmartIconCheckedChanged(bool isChecked)
    {
        if (isChecked) //智能操作
        {
            if (string.IsNullOrEmpty(UcNameIconVm.CustomName))
            {
                SysDialogResult dialogResult = await SysMessageBox.Show("图表名称未输入！", "警告");
                if (dialogResult == SysDialogResult.OK)
                {
                    NameIconIsChecked = true;
                    return;
                }
            }
            currentStep = "5";
            NameIconIsChecked = !isChecked;
            ProjectIsChecked = !isChecked;
            ToolBarsIsChecked = !isChecked;
            BarButtonIsChecked = !isChecked;
            BtnBackIsEnabled = isChecked;
            // Last step: Next is off while Back stays on.
            BtnNextIsEnabled = !isChecked;
            TitleViewModel.Title = TitleDescriptionDic["Smart"][0];
            TitleViewModel.Description = TitleDescriptionDic["Smart"][1];
            ChangRightContentControl(DiagramWizardStep.SmartInfo);
        }
    }

    /// <summary>
    /// Notifies the host of the step change; with no subscriber nothing happens.
    /// </summary>
    private void ChangRightContentControl(DiagramWizardStep wizardStep)
    {
        if (DiagramWizardStepChanged is not null)
        {
            DiagramWizardStepChanged(wizardStep);
        }
    }

    /// <summary>
    /// Validates the name, copies every step's values into the stored diagram and writes it to
    /// disk. Returns true only after the write, and false when a check fails or anything throws.
    /// Each failed check shows a message without awaiting it and selects step one.
    /// </summary>
    public bool BtnFinishSaveData()
    {
        try
        {
            if (string.IsNullOrEmpty(UcNameIconVm.CustomName))
            {
                SysMessageBox.Show("名称为空！", "提示");
                NameIconIsChecked = true;
                return false;
            }
           
            // Slashes are refused because the caption becomes the .cdf file name below.
            if (UcNameIconVm.CustomName.Contains("/") || UcNameIconVm.CustomName.Contains("\\") )
            {
                string backslash = "\\";
                SysMessageBox.Show("名称中不能包含\"/\"、\"" + backslash+ "\"字符，请修改！", "提示");
                NameIconIsChecked = true;
                return false;
            }

            // An unchanged name skips the duplicate search, so re-saving without renaming cannot
            // collide with itself.
            if (!UcNameIconVm.CustomName.Equals(DefaultDiagramName))
            {
                // Searches the open work's diagrams; with no diagram list the name is accepted.
                List<MetaDiagram> allDiagram = SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems;
                if (allDiagram != null)
                {
                    bool nameIsExist = false;
                    foreach (MetaDiagram item in allDiagram)
                    {
                        // Only the other DiagramObject entries are compared, against both Caption
                        // and Name, so a renamed diagram whose Name was kept from creation is still
                        // matched by that original Name.
                        if (item is DiagramObject && item != CustomDiagramObject && (item.Caption == UcNameIconVm.CustomName || item.Name == UcNameIconVm.CustomName))
                        {
                            nameIsExist = true;
                            break;
                        }
                    }
                    if (nameIsExist)
                    {
                        SysMessageBox.Show("自定义名称已存在，请修改！", "提示");
                        NameIconIsChecked = true;
                        return false;
                    }
                }
            }

            DiagramObject diagramObject = CustomDiagramObject;
            // Name is filled only while still empty, so a later rename changes Caption alone.
            if (string.IsNullOrEmpty(diagramObject.Name))  //创建图表时，Name未设置
            {
                diagramObject.Name = UcNameIconVm.CustomName;
            }
            diagramObject.Caption = UcNameIconVm.CustomName;
            diagramObject.Abbreviation = UcNameIconVm.Abbreviation;
            diagramObject.Category = UcNameIconVm.Category;
            diagramObject.Icon = UcNameIconVm.LowerPicURL;
            diagramObject.SVGIcon = UcNameIconVm.HighPicURL;
            // Enum.Parse throws for a name that is not a UMLDiagramType member; the catch below
            // turns that into false before anything is written.
            diagramObject.BaseType = (UMLDiagramType)Enum.Parse(typeof(UMLDiagramType), UcNameIconVm.BaseDiagramType);
            diagramObject.Stereotypes = UcUsedProjectsVm.Seletions;
            diagramObject.RequiredResources = UcUsedProjectsVm.SelectProjects;
            // Toolbar groups come from step three and map templates from step four; the sidebar
            // templates are wrapped in a new configuration on every save.
            diagramObject.ToolBarConfiguration.ToolBarGroups = UcToolBarsVm.ListToolbarGroupResult;
            diagramObject.MapTemplateConfiguration.MapTemplates = UcToolBarButtonsVm.CustomMapTemplates;
            diagramObject.SidebarConfiguration = new SidebarConfiguration
            {
                SidebarTemplates = UcSmartVm.SidebarTemplates
            };

            //先写入文件
            string savePath = System.IO.Path.Combine(SydevikEnvironment.BaseDirectory, SydevikEnvironment.DiagramDirectory, diagramObject.Caption + ".cdf");
            // The file is named after the caption, so a caption "Flow" is saved as Flow.cdf in the
            // diagram directory.
            MetaDiagramResourceService resourceService = SingleApp.Instance().ResourceManager.MetaDiagramService as MetaDiagramResourceService;
            resourceService.WriteTo(diagramObject, savePath);

            // Deleting the old file only after the new one is written means a failed write leaves
            // the previous definition on disk. When the caption is unchanged the two paths are the
            // same (also when only the letter case changed, except on Linux's case-sensitive file
            // systems), so this check is what stops the file just written from being deleted.
            if (!string.Equals(diagramObject.Caption, DefaultDiagramName,
                OperatingSystem.IsLinux() ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
            {
                string deletePath = System.IO.Path.Combine(SydevikEnvironment.BaseDirectory, SydevikEnvironment.DiagramDirectory, DefaultDiagramName + ".cdf");
                if (File.Exists(deletePath))
                {
                    File.Delete(deletePath);
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            // Errors are only logged to the console; the caller sees false.
            Console.WriteLine("BtnFinishSaveData()异常:" + ex.Message);
            return false;
        }
    }
}
