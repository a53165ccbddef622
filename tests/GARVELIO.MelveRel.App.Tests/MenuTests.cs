/*
 * Checks that MenuView gets a MenuViewModel with its commands set, and that the HTML export
 * refuses without a folder and otherwise writes index.html and a properties page per element. The
 * export test builds a project with one package and one block by hand and swaps it into
 * CurrentWork. In finally it swaps in null, so the shared work holds no project afterwards.
 */
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.ExportHtml.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Xunit;
using static GARVELIO.MelveRel.Extend.Tests.ModelFixture;

namespace GARVELIO.MelveRel.App.Tests;

public class MenuTests
{
    [AvaloniaFact]
    public void The_menu_view_binds_the_menu_view_model_whose_commands_its_items_run()
    {
        var view = new MenuView();

        var vm = Assert.IsType<MenuViewModel>(view.DataContext);
        Assert.NotNull(vm.CreateNewCommand);
        Assert.NotNull(vm.ExportHtmlCommand);
    }

    [AvaloniaFact]
    public void Export_html_writes_the_page_into_the_chosen_folder_and_refuses_without_one()
    {
        // Schemas are registered before Customization turns the package name into the root's
        // SchemaId.
        Schemas(("menu-html-Block", "Block", []), ("menu-html-Pkg", "Package", []));
        var root = new BusinessModel { Id = "menu-project", SchemaId = Customization("menu-html-Pkg"), Value = "工程" };
        var block = Item("menu-h1", "menu-html-Block", "整星", "menu-project");
        // The block is placed under the root's DataModels so the project reaches it through the
        // root.
        root.DataModels[block.Id] = block;
        var project = new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "menu-project" } };
        project.ProjectBusiness[root.Id] = root;
        SingleApp.Instance().CurrentWork.ChangeProject(project);
        ImageProvider.Instance().InitData();
        var vm = new ExportToHtmlViewModel();
        try
        {
            // FolderPath is still unset here, so Export returns false.
            Assert.False(vm.Export());

            vm.FolderPath = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
            Assert.True(vm.Export());
            Assert.Contains("整星", File.ReadAllText(Path.Combine(vm.FolderPath, "index.html")));
            // Each element's page is named by its Id, as in properties/menu-h1.properties.html.
            Assert.True(File.Exists(Path.Combine(vm.FolderPath, "properties", "menu-h1.properties.html")));
        }
        finally
        {
            SingleApp.Instance().CurrentWork.ChangeProject(null);
        }
    }
}
