/*
 * Covers two entry points. The first collects a team project into the current project's
 * references, accepting it only when it holds model items and only once per key. The second
 * unpacks an .mdzip archive and refuses one that has no model file. The first test sets a current
 * project on the singleton work and clears it in finally so later tests see no open project. The
 * second builds both archives in a random temp folder.
 */
using System.IO;
using System.IO.Compression;
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.DataService.Tests;

[Collection("Singletons")]
public class UseTeamProjectTests
{
    /// <summary>
    /// The key serves as project key, service key and name; content decides whether the business
    /// model holds one data item.
    /// </summary>
    private static ProjectInstance Team(string key, bool content)
    {
        var project = new ProjectInstance { Key = key, ProjectService = new ProjectServiceNode { Key = key, ProjectName = key } };
        project.ProjectBusiness["b-" + key] = new BusinessModel { Id = "b-" + key, OwnerId = key };
        if (content) project.ProjectBusiness["b-" + key].DataModels["d-" + key] = new DataItem { Id = "d-" + key, OwnerId = "b-" + key };
        return project;
    }

    [Fact]
    public async Task A_team_project_is_used_once_and_only_when_it_holds_model_content()
    {
        var current = new ProjectInstance { Key = "cur", ProjectService = new ProjectServiceNode { Key = "cur" } };
        SingleApp.Instance().CurrentWork.ChangeProject(current);
        var cache = TreeListDataCacheService.Instance();
        try
        {
            // A project whose business model has no data items is not used.
            Assert.False((await cache.CollectUsedProjects(Team("t-private", false))).Item1);

            var shared = Team("t-shared", true);
            var used = await cache.CollectUsedProjects(shared);
            Assert.True(used.Item1);
            // Item2 holds exactly the accepted instance, and the same instance is added to the
            // current project's references.
            Assert.Same(shared, Assert.Single(used.Item2));
            Assert.Contains(shared, current.ReferencedProject);

            // Another version of the same project (same key) is refused.
            Assert.False((await cache.CollectUsedProjects(Team("t-shared", true))).Item1);
        }
        finally
        {
            // Runs even when an assertion fails, so later tests in the collection don't find this
            // project open.
            SingleApp.Instance().CurrentWork.ChangeProject(null);
        }
    }

    [Fact]
    public void A_magicdraw_archive_unpacks_with_its_model_file_and_one_without_a_model_is_refused()
    {
        var root = Path.Combine(Path.GetTempPath(), "md-" + Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(root, "with"));
        Directory.CreateDirectory(Path.Combine(root, "without"));
        File.WriteAllText(Path.Combine(root, "with", "com.nomagic.magicdraw.uml_model.model"), "<xmi/>");
        File.WriteAllText(Path.Combine(root, "without", "readme.txt"), "-");
        // CreateFromDirectory stores the folder's contents without the folder itself, so the model
        // file sits at the archive root.
        ZipFile.CreateFromDirectory(Path.Combine(root, "with"), Path.Combine(root, "sat.mdzip"));
        ZipFile.CreateFromDirectory(Path.Combine(root, "without"), Path.Combine(root, "empty.mdzip"));
        var files = FileOperationService.Instance();

        Assert.True(files.TryDecompressMdzip(Path.Combine(root, "sat.mdzip"), out var unzipPath, out var model, true));
        Assert.Equal("com.nomagic.magicdraw.uml_model.model", model);
        // The model name comes back relative to the unzip folder, so joining the two finds the
        // extracted file.
        Assert.True(File.Exists(Path.Combine(unzipPath, model)));
        Assert.False(files.TryDecompressMdzip(Path.Combine(root, "empty.mdzip"), out _, out _, true));
        FileOperationService.DeleteDirectory(unzipPath);
    }
}
