/*
 * Tests DataStorageService, a shared singleton, through a project's life: it is created in a temp
 * folder, opened, saved with a new item, reopened, and its data deleted. CreateNewProject first
 * starts the app services and fills the metamodel cache, and only then creates the project
 * archive. ValidationView stands in for the global validation view, which the save calls, and
 * counts how often it is asked to save. The archive is unlocked after each test.
 */
using System.IO;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.DataService.Tests;

/// <summary>
/// Tests in the "Singletons" collection run one after another, because they share the storage and
/// app singletons.
/// </summary>
[Collection("Singletons")]
public class DataStorageTests
{
    /// <summary>
    /// Save calls back into the validation view; this one only counts the calls.
    /// </summary>
    private class ValidationView : IValidationResultOperate
    {
        /// <summary>
        /// Counts the calls to SaveValidationResult.
        /// </summary>
        public int Saved;
        public void InitDataSource() { }
        public void UpdateValidationResults(List<ValidationResult> failedResults, List<ValidationResult> successedResults) { }
        public void Refresh(string dataId, DataOperate oper) { }
        public bool IsExistValidationResult(string dataId, out SeverityKind severity) { severity = default; return false; }
        public void IgnoreValidationResult(DataItem data) { }
        public void SaveValidationResult() => Saved++;
        public void ClearValidationResult() { }
    }

    /// <summary>
    /// Loads the shipped metamodel, as the loading steps do before any project (AppLoadingViewModel.InitCache),
    /// and creates a new project in a fresh folder; returns the project file's path.
    /// </summary>
    private static string CreateNewProject(DataStorageService storage)
    {
        var dir = Path.Combine(Path.GetTempPath(), "ds-" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        var name = "plan" + Path.GetRandomFileName().Replace(".", "");
        // Starts the app services and then calls the non-public InitCache through reflection. Both
        // run before CreateNewProject, which needs the metamodel in place.
        global::MelveRel.AppFrame.Core.SingleApp.Instance().InitalizeService();
        typeof(global::MelveRel.AppFrame.Core.ResourceService.CurrentService).GetMethod("InitCache", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
            .Invoke(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, null);
        // The return value is the path the project file is expected at, the folder plus the name
        // with ".garvelio".
        Assert.True(storage.CreateNewProject(name, dir, ProjectPerspective.SysML));
        return Path.Combine(dir, name + ".garvelio");
    }

    [Fact]
    public void A_new_project_saved_with_a_model_item_opens_again_with_that_item()
    {
        var validation = new ValidationView();
        // Installed globally so that SaveProjectData finds this counter.
        GlobalInterfaceController.Instance().ValidationResultOperate = validation;
        var storage = DataStorageService.Instance();
        var archive = CreateNewProject(storage);
        Assert.True(File.Exists(archive));
        var key = storage.ProjectInstance.ProjectService.Key;

        // The project is opened before it is changed, so the save writes into the opened project.
        Assert.True(storage.OpenProject(archive));
        var business = new BusinessModel { Id = "b1", OwnerId = key };
        business.DataModels["e1"] = new DataItem { Id = "e1", OwnerId = "b1", SchemaId = "s1", Value = "Engine" };
        storage.ProjectInstance.ProjectBusiness[business.Id] = business;
        Assert.True(storage.SaveProjectData(true));
        // One save makes exactly one call to SaveValidationResult.
        Assert.Equal(1, validation.Saved);

        // Opening the archive again reloads it. The key and the new item's value must survive the
        // round trip.
        Assert.True(storage.OpenProject(archive));
        var opened = storage.ProjectInstance;
        Assert.Equal(key, opened.ProjectService.Key);
        Assert.Equal("Engine", opened.ProjectBusiness["b1"].DataModels["e1"].Value);
        FileOperationService.Instance().UnLockFile(archive);
    }

    [Fact]
    public void Deleting_the_data_of_an_open_project_removes_its_working_file()
    {
        GlobalInterfaceController.Instance().ValidationResultOperate = new ValidationView();
        var storage = DataStorageService.Instance();
        var archive = CreateNewProject(storage);
        Assert.True(storage.OpenProject(archive));
        var service = storage.ProjectInstance.ProjectService;
        // An open project's working file is named after its key and sits in WorkDir.
        var bin = Path.Combine(service.WorkDir, service.Key + ".bin");
        Assert.True(File.Exists(bin));

        Assert.True(storage.DeleteProjectData());

        Assert.False(File.Exists(bin));
        // After deletion the service holds no project instance.
        Assert.Null(storage.ProjectInstance);
        FileOperationService.Instance().UnLockFile(archive);
    }
}
