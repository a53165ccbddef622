/*
 * Runs the new-project dialog's OK command against a temporary folder and checks the archive
 * written, the project made current and whether the dialog closes. Dialog loads the shipped
 * metamodel into the shared current work before building the view model. Tests that create an
 * archive unlock it at the end.
 */
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.UI.Models;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class CreateNewProjectTests
{
    private static CreateNewProjectViewModel Dialog(string name, string path, string template)
    {
        ProjectFiles.TitleImage("L_新建工程.png");
        // The shipped metamodel, loaded as the loading steps do before any project (AppLoadingViewModel.InitCache).
        SingleApp.Instance().InitalizeService();
        // If InitCache is renamed or removed, GetMethod returns null and the null-forgiving call
        // throws, failing every test here.
        typeof(global::MelveRel.AppFrame.Core.ResourceService.CurrentService).GetMethod("InitCache", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
            .Invoke(SingleApp.Instance().CurrentWork, null);
        return new CreateNewProjectViewModel
        {
            PrjName = name,
            PrjPath = path,
            SelectProjectItem = new ProjectModelItem { Perspective = ProjectPerspective.SysML, BindingFile = template }
        };
    }

    [AvaloniaFact]
    public async Task OK_creates_the_project_file_and_makes_it_the_current_project()
    {
        var dir = ProjectFiles.NewDirectory();
        var vm = Dialog("Demo", dir, null);
        object closed = null;
        vm.RequestClose += o => closed = o;

        await vm.OKCommand.Execute();

        // The archive is named after the project with the application's suffix and sits directly
        // in the chosen folder.
        var archive = Path.Combine(dir, "Demo" + Global.Suffix);
        Assert.True(File.Exists(archive));
        Assert.Equal("Demo", SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName);
        // On success the dialog closes through RequestClose with the value true.
        Assert.Equal(true, closed);
        FileOperationService.Instance().UnLockFile(archive);
    }

    [AvaloniaFact]
    public async Task A_template_is_imported_into_the_new_project_with_new_ids()
    {
        var dir = ProjectFiles.NewDirectory();
        // Engine's type property holds b, which is Motor's template id; after import it must hold
        // Motor's new id instead.
        var template = ProjectFiles.Project("tpl",
            ProjectFiles.Item("a", "Engine", "tpl.pkg", ("type", "b")),
            ProjectFiles.Item("b", "Motor", "tpl.pkg"));
        var templateFile = ProjectFiles.Archive(template, dir, "template");
        var vm = Dialog("FromTemplate", dir, templateFile);

        await vm.OKCommand.Execute();

        var project = SingleApp.Instance().CurrentWork.ProjectMode;
        var key = project.ProjectService.Key;
        var package = Assert.Single(project.ProjectBusiness.Values, o => o.Value == "Package");
        // The imported package gets a new id and is reowned by the new project's key, and its
        // items are reowned by that package.
        Assert.NotEqual("tpl.pkg", package.Id);
        Assert.Equal(key, package.OwnerId);
        var engine = Assert.Single(package.DataModels.Values, o => o.Value == "Engine");
        var motor = Assert.Single(package.DataModels.Values, o => o.Value == "Motor");
        Assert.NotEqual("a", engine.Id);
        Assert.Equal(package.Id, engine.OwnerId);
        // A property that names another item of the template now names that item's new id.
        Assert.Equal(motor.Id, engine.DataProperties.Single(o => o.SchemaId == "type").Value);
        FileOperationService.Instance().UnLockFile(Path.Combine(dir, "FromTemplate" + Global.Suffix));
    }

    [AvaloniaFact]
    public async Task A_name_with_a_dot_creates_nothing()
    {
        var dir = ProjectFiles.NewDirectory();
        // A name containing a dot is refused: no file is written in the folder and RequestClose is
        // never raised.
        var vm = Dialog("a.b", dir, null);
        object closed = null;
        vm.RequestClose += o => closed = o;

        await vm.OKCommand.Execute();

        Assert.Empty(Directory.GetFiles(dir));
        Assert.Null(closed);
    }
}
