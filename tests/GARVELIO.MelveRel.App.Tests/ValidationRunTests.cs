using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.UniDock;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.ViewModels;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class ValidationRunTests
{
    internal class StatusBar : IBottomMenuOperate
    {
        public string Errors = "";
        public void ResetBtnEnable(ButtonType type, bool enable, bool isCanPresentation) { }
        public void ResetScaling(double value) { }
        public void RefreshError(string num) => Errors = num;
    }

    /// <summary>
    /// The studio's loading steps behind the licence check (as the loading view model runs them), on the data
    /// files shipped beside the tests, then a new SysML project.
    /// </summary>
    internal static async Task<BusinessModel> LoadStudioWithNewProject(string name)
    {
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents", "GARVELIO MelveRel"));
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
        SingleApp.Instance().InitalizeService();
        var loading = new AppLoadingViewModel();
        await loading.InitConfig();
        await loading.InitResources();
        await loading.InitCache();
        Assert.True(DataStorageService.Instance().CreateNewProject(name, home, ProjectPerspective.SysML));
        // As MainFuncOperateImpl.CreateProject goes on: the trees load the new project.
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(), "");
        var project = SingleApp.Instance().CurrentWork.ProjectMode;
        return project.ProjectBusiness[project.ProjectService.Key];
    }

    /// <summary>As the tree's 新建元素 menu creates an element of a kind under a node.</summary>
    internal static DataItem Create(string kind, string ownerId)
    {
        var item = DataCreationService.GetService<INonRelationalDataCreation>(kind.ToSchemaId()).CreateNew(ownerId, "", LogicalMark.All);
        Assert.NotNull(item);
        return item;
    }

    /// <summary>As the property grid writes a property of an element.</summary>
    internal static void SetProperty(DataItem item, string propertyName, string value)
    {
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(item, propertyName, out var property));
        Assert.True(SingleApp.Instance().CurrentWork.TrySetDataProperty(item, property.SchemaId, value));
    }

    /// <summary>As the main window opens its 校验结果 panel, with the status bar that counts the errors.</summary>
    static ModelValidationViewModel ShowResults(StatusBar statusBar)
    {
        var main = new MainViewModel
        {
            TabContainer = new AvaDockContainerView().DataContext as IDockContainer,
            BottomTabContainer = new AvaDockContainerView().DataContext as IDockContainer,
        };
        main.Init();
        GlobalInterfaceController.Instance().BottomMenuOperate = statusBar;
        main.ShowOperateArea(OperateAreaType.AppResult);
        return (ModelValidationViewModel)main.BottomTabContainer.FindAllBaseChildForm(typeof(ModelValidationViewModel))[0];
    }

    [AvaloniaFact]
    public async Task A_part_typed_by_a_value_type_is_reported_in_the_validation_results_until_it_is_typed_by_a_block()
    {
        var root = await LoadStudioWithNewProject("Validation");
        var statusBar = new StatusBar();
        var results = ShowResults(statusBar);

        var engine = Create("Block", root.Id);
        var mass = Create("ValueType", root.Id);
        var part = Create("PartProperty", engine.Id);

        SetProperty(part, "type", mass.Id);
        Dispatcher.UIThread.RunJobs();

        var group = Assert.Single(results.ValidationSource.Items);
        Assert.Equal("SysML 检查规则", group.Element);
        var failure = Assert.Single(group.Children);
        Assert.Equal((part.Id, "SCOR_PartPropertyType", "错误"), (failure.DataId, failure.Abbreviation, failure.Severity));
        Assert.Equal("组成部分属性上的类型无效：类型必须是模块。", failure.Message);
        Assert.Equal("1 E", statusBar.Errors);

        SetProperty(part, "type", engine.Id);
        Dispatcher.UIThread.RunJobs();

        Assert.Empty(results.ValidationSource.Items);
        Assert.Equal("", statusBar.Errors);
    }

    [AvaloniaFact]
    public async Task Results_that_all_passed_before_the_panel_closed_stay_empty_when_the_project_is_read_again()
    {
        var root = await LoadStudioWithNewProject("ValidationSaved");
        var results = ShowResults(new StatusBar());
        var engine = Create("Block", root.Id);
        var part = Create("PartProperty", engine.Id);
        SetProperty(part, "type", Create("ValueType", root.Id).Id);
        Dispatcher.UIThread.RunJobs();
        // Saving the project writes the failure to the project's validation file.
        ((IValidationResultOperate)results).SaveValidationResult();

        SetProperty(part, "type", engine.Id);
        Dispatcher.UIThread.RunJobs();
        results.OnClosing();
        // As closing and opening the project again: the cached results are dropped and read back from the file.
        ((IValidationResultOperate)results).ClearValidationResult();
        ((IValidationResultOperate)results).InitDataSource();
        Dispatcher.UIThread.RunJobs();

        Assert.Empty(results.ValidationSource.Items);
    }
}
