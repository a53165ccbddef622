using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// A diagram kind made with 设置 > 自定义图, offered by 新建视图 under an element whose kind is a package kind
/// the project defines itself (a 配置文件 with a 构造型 and its 定制), as the studio does after the project is opened.
/// </summary>
public class CustomDiagramTests
{
    private const string Stereotype = "bc203a52-f47b-915c-8fbe-fd54b8c59a71";
    private const string Customization = "901fa0de-ef9b-bdde-a9c4-e4f6ec28d91a";

    /// <summary>The loading steps after the licence check (AppLoadingViewModel), then a new SysML project.</summary>
    private static async Task<DataItem> NewProject()
    {
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        SingleApp.Instance().InitalizeService();
        var loading = new AppLoadingViewModel();
        await loading.InitConfig();
        await loading.InitCache();
        var folder = Path.Combine(home, "p");
        Directory.CreateDirectory(folder);
        Assert.True(DataStorageService.Instance().CreateNewProject("卫星", folder, ProjectPerspective.SysML));
        return Root();
    }

    private static DataItem Root()
    {
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(), "");
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out var root));
        return root!;
    }

    private static DataItem NewElement(DataItem owner, string kind) =>
        DataCreationService.GetService<INonRelationalDataCreation>(kind).CreateNew(owner.Id);

    [AvaloniaFact]
    public async Task A_custom_diagram_kind_is_offered_by_new_view_under_an_element_of_a_package_kind_the_project_defines()
    {
        var root = await NewProject();
        var work = SingleApp.Instance().CurrentWork;

        // 设置 > 自定义图 > 新建: the wizard's name step, finished with OK, then added as CustomDiagramingViewModel.AddCustomDiagram does.
        var wizard = new CustomDiagramWizardViewModel { IsModifyOperator = false };
        wizard.InitData(new DiagramObject());
        var nameIcon = Assert.IsType<UcNameIconViewModel>(wizard.UcNameIconView.DataContext);
        nameIcon.CustomName = "接口视图" + Guid.NewGuid().ToString("N")[..6];
        Assert.True(wizard.BtnFinishSaveData());
        var saved = Path.Combine(SydevikEnvironment.BaseDirectory, SydevikEnvironment.DiagramDirectory, nameIcon.CustomName + ".cdf");
        try
        {
            Assert.True(File.Exists(saved));
            work.DiagramMode.DiagramItems.Add(wizard.DiagramObject);

            // 新建元素 in the model tree: a 配置文件, in it a 构造型 (made to extend Element) and a 定制 whose targets, typed in
            // its properties, are the 构造型 by its name and the Package metaclass, with its caption and the owners it may be made in.
            var profile = NewElement(root, "c.Profile");
            var stereotype = NewElement(profile, Stereotype);
            stereotype.Value = "子系统包";
            var customization = NewElement(profile, Customization);
            Assert.True(work.TrySetDataProperty(customization, Customization + ".CustomizationTarget", "子系统包;uml.Package"));
            Assert.True(work.TrySetDataProperty(customization, Customization + ".Caption", "子系统"));
            Assert.True(work.TrySetDataProperty(customization, Customization + ".PossibleOwners", "uml.Package"));
            Assert.True(work.TrySetDataProperty(customization, Customization + ".HideMetatype", "true"));

            // 保存 (with the main view's 校验结果 panel and status bar it writes to), then 打开 again: the project's own
            // kinds are read as it is opened.
            _ = new ModelValidationViewModel();
            GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
            var archive = DataStorageService.Instance().ModzipPath;
            Assert.True(DataStorageService.Instance().SaveProjectData(true));
            Assert.True(DataStorageService.Instance().OpenProject(archive));
            root = Root();
            Assert.True(work.TryGetSchemaDataBy(stereotype.Id, out var schema));
            Assert.Equal((int)SchemaOrigin.User, schema.Origin);

            // 新建元素 under the model offers the kind; 新建视图 on an element of it offers the custom kind and makes it there.
            Assert.True(DataAccessService.GetProxy().GetService(out ICustomizationAccess access));
            var kind = Assert.Single(access.GetAllCreateElements(root.SchemaId).Values.SelectMany(v => v), c => c.Caption == "子系统");
            var subsystem = NewElement(root, kind.Id);
            Assert.Equal(customization.Id, subsystem.SchemaId);
            var vm = new CreateDiagramViewModel { MainData = subsystem };
            var offered = vm.FilterGroups.SelectMany(g => g.ToolBarButtons ?? new List<ToolBarButton>()).ToList();
            var button = Assert.Single(offered, b => b.Name == nameIcon.CustomName);
            Assert.Contains(offered, b => b.Name == "模块定义图");

            var diagram = DataCreationService.GetService<IDiagramingDataCreation>(button.Id).CreateNew(subsystem.Id, "");
            Assert.Equal(wizard.DiagramObject.Id, diagram.SchemaId);
            Assert.Equal(subsystem.Id, diagram.OwnerId);

            // 关闭 (DataStorageService.CloseProject) takes the project's own kinds away with it.
            work.ClearExtraElments();
            Assert.False(work.TryGetCustomizationItem(customization.Id, out _));
            Assert.False(work.TryGetSchemaDataBy(stereotype.Id, out _));
        }
        finally
        {
            File.Delete(saved);
        }
    }
}
