/*
 * Covers the file-backed resource services. Customization files are written and merged back into
 * one mode, images are looked up by file name, and svg paths are found by base name. The resource
 * manager is checked to start the services assigned to it. Each test works in its own new temp
 * folder, and a service reads that folder only when InitalizeService is called.
 */
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using System.Text;
using Xunit;

namespace MelveRel.AppFrame.Core.Tests;

public class ResourceServiceTests
{
    [Fact]
    public void Customization_files_are_written_read_and_merged_into_one_mode()
    {
        var dir = TestSupport.NewDir();
        var service = new CustomizationResourceService(dir);
        var first = new CustomizationMode();
        first.Customizations.Add(new CustomizationItem
        {
            Id = "c1",
            CustomizationTarget = new[] { "t1" },
            HideMetatype = true,
            PropertyGroups = new List<PropertyGroup> { new PropertyGroup { Id = "g", Columns = new[] { "a", "b" } } }
        });
        first.Relations.Add(new SchemaRelationItem { Id = "r", SourceId = "c1", TargetId = "c2", RelationType = "generalization" });
        var second = new CustomizationMode();
        second.Customizations.Add(new CustomizationItem { Id = "c2", CustomizationTarget = new[] { "t2" } });

        // A relative name is taken from the resource directory; the folder is created.
        service.WriteTo(first, Path.Combine("a", "first.cust"));
        // An absolute path is used as given, so both files end up inside dir.
        service.WriteTo(second, Path.Combine(dir, "second.cust"));
        // A file without the customization extension is skipped when the folder is read.
        File.WriteAllText(Path.Combine(dir, "ignored.txt"), "x");
        // Loading happens here, after the writes; first.cust is found inside the a subfolder.
        service.InitalizeService();

        var mode = service.GetFullCustomizationItems();
        // Customizations from both files are merged; they are sorted here because load order is
        // not asserted.
        Assert.Equal(new[] { "c1", "c2" }, mode.Customizations.Select(o => o.Id).OrderBy(o => o));
        var c1 = mode.Customizations.Single(o => o.Id == "c1");
        Assert.True(c1.HideMetatype);
        Assert.Equal(new[] { "a", "b" }, c1.PropertyGroups[0].Columns);
        Assert.Equal("generalization", Assert.Single(mode.Relations).RelationType);

        // Release empties the loaded mode, so the next call returns no customizations.
        service.ReleaseService();
        Assert.Empty(service.GetFullCustomizationItems().Customizations);
    }

    [Fact]
    public void Images_are_found_by_file_name_and_svgs_by_path()
    {
        var dir = TestSupport.NewDir();
        Directory.CreateDirectory(Path.Combine(dir, "Images", "Custom"));
        File.WriteAllBytes(Path.Combine(dir, "Images", "Relation.png"), new byte[] { 1, 2 });
        File.WriteAllText(Path.Combine(dir, "Images", "Custom", "Class.svg"), "<svg/>");
        var service = new ImageFileResourceService(dir);
        service.InitalizeService();

        Assert.Equal(new byte[] { 1, 2 }, service["Relation.png"]);
        // Lookup uses only the file name and ignores case, so any folder and an upper-case
        // extension still find Relation.png.
        Assert.Equal(new byte[] { 1, 2 }, service["C:\\any\\where\\relation.PNG"]);
        Assert.Null(service["Missing.png"]);
        Assert.Equal(Path.Combine(dir, "Images", "Custom", "Class.svg"), service.GetSvgPathBy("Class.svg"));
        // Svg paths are matched on the name without its extension, so a png name finds Class.svg.
        Assert.Equal(Path.Combine(dir, "Images", "Custom", "Class.svg"), service.GetSvgPathBy("Class.png"));
        // A missing svg gives an empty string, whereas the image indexer gives null.
        Assert.Equal(string.Empty, service.GetSvgPathBy("Missing.svg"));

        // An added file replaces the image of the same name.
        var other = TestSupport.NewDir();
        File.WriteAllBytes(Path.Combine(other, "Relation.png"), new byte[] { 9 });
        Assert.True(service.TryAddImage(Path.Combine(other, "Relation.png")));
        // A file that does not exist is refused.
        Assert.False(service.TryAddImage(Path.Combine(other, "none.png")));
        Assert.Equal(new byte[] { 9 }, service["Relation.png"]);
    }

    [Fact]
    public void Resource_manager_starts_the_services_it_holds()
    {
        var dir = TestSupport.NewDir();
        File.WriteAllBytes(Path.Combine(dir, "a.png"), new byte[] { 7 });
        var manager = new ResourceManagerService();
        var images = new ImageFileResourceService(dir);
        ((_IResourceManagerService)manager).ImageService = images;
        ((_IResourceManagerService)manager).NodeOrderFileResourceService = new NodeOrderFileResourceService(dir);

        ((IService)manager).InitalizeService();

        // The manager's InitalizeService loaded the image service, which was never initialized on
        // its own; a.png sits directly in dir.
        Assert.Equal(new byte[] { 7 }, ((IResourceManagerService)manager).ImageService["a.png"]);
    }
}
