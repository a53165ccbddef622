/*
 * Saves projects and raw stores to .ast files in temp folders and opens them again through
 * StoreFactory. It covers a full project round trip and a store holding a record with no data. It
 * also covers the refusal of a file in another format, and a backup that must not change the
 * project's state or paths.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace MelveRel.AppFrame.Core.Tests;

public class StoreTests
{
    [Fact]
    public void A_saved_project_opens_with_its_business_models_and_images()
    {
        var path = Path.Combine(TestSupport.NewDir(), "plan.ast");
        var project = new ProjectInstance { Key = "k1" };
        project.ProjectService = new ProjectServiceNode { Key = "k1", ProjectName = "plan", Status = ProjectStatus.Edited };
        var bm = new BusinessModel { Id = "b1", Value = "Model", Version = "1" };
        var item = new DataItem { Id = "d1", OwnerId = "b1", SchemaId = "s", Value = "Block" };
        item.DataProperties.Add(new DataProperty { Id = "p1", OwnerId = "d1", SchemaId = "ps", Value = "42" });
        bm.SetDataItem(item);
        bm.SetDataRelation(new DataRelation { Id = "r1", SourceId = "d1", TargetId = "b1", RelationType = "createRef" });
        project.ProjectBusiness[bm.Id] = bm;
        project.ProjectImages["img"] = new byte[] { 1, 2, 3 };

        // isWaitFor true makes the save finish before the file is opened below.
        project.StoreBin(path, isWaitFor: true);
        // The factory is created with an empty path and used only to open the saved file.
        var opened = StoreFactory.OpenOrCreateBin("").OpenBin(path);

        Assert.NotNull(opened);
        // The project was Edited when saved; opening reports it as Saved, with WorkDir taken from
        // the file's folder.
        Assert.Equal(ProjectStatus.Saved, opened.ProjectService.Status);
        Assert.Equal(Path.GetDirectoryName(path), opened.ProjectService.WorkDir);
        var back = opened.ProjectBusiness["b1"];
        Assert.Equal("Model", back.Value);
        Assert.Equal("42", back.DataModels["d1"].DataProperties[0].Value);
        Assert.Equal("createRef", back.Relations["r1"].RelationType);
        Assert.Equal(new byte[] { 1, 2, 3 }, opened.ProjectImages["img"]);
    }

    [Fact]
    public void A_store_holding_an_empty_record_is_saved_again_after_reopening()
    {
        var path = Path.Combine(TestSupport.NewDir(), "data.ast");
        var store = StoreFactory.OpenOrCreateBin(path);
        store.Set("kept", "value");
        store.Set("empty", double.NaN); // not serializable as JSON, so stored with no data
        Assert.True(store.Store());

        // Reopening and storing again must succeed even though one record has no data.
        Assert.True(StoreFactory.OpenOrCreateBin(path).Store());

        Assert.True(StoreFactory.OpenOrCreateBin(path).Get<string>("kept", out var kept));
        Assert.Equal("value", kept);
    }

    [Fact]
    public void A_file_of_another_format_is_not_opened()
    {
        var path = Path.Combine(TestSupport.NewDir(), "other.ast");
        // These bytes are not accepted as the store's own format, so opening throws rather than
        // creating a new store.
        File.WriteAllBytes(path, new byte[] { 3, 65, 66, 67, 3, 88, 89, 90, 0, 0, 0, 0, 0, 0, 0, 0, 1 });
        Assert.Throws<StoreFileFormatMismatchException>(() => StoreFactory.OpenOrCreateBin(path));
    }

    [Fact]
    public void Backing_up_an_edited_project_leaves_it_edited_and_at_its_own_path()
    {
        var dir = TestSupport.NewDir();
        var path = Path.Combine(dir, "plan.ast");
        var project = new ProjectInstance { Key = "k1" };
        project.ProjectService = new ProjectServiceNode { Key = "k1", ProjectName = "plan", Status = ProjectStatus.Edited, WorkDir = dir, FullName = path };
        project.ProjectBusiness["b1"] = new BusinessModel { Id = "b1", Value = "Model", Version = "1" };
        var backup = Path.Combine(TestSupport.NewDir(), "plan--backup.wrpbak");
        var done = new ManualResetEventSlim();

        // Backup reports completion through the callback, which is awaited below for up to 30
        // seconds.
        project.Backup(backup, done.Set);

        Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
        Assert.True(File.Exists(backup));
        // The backup file is written to another folder, but the project keeps its Edited status,
        // its folder and its file name.
        Assert.Equal((ProjectStatus.Edited, dir, path), (project.ProjectService.Status, project.ProjectService.WorkDir, project.ProjectService.FullName));
    }
}
