/*
 * Tests three areas of the application framework: start-up through the shared SingleApp,
 * perspective schema ranges in ProjectStructure, and plugin discovery by PluginManager.
 * InitalizeService is reached through the IService interface. It is expected to raise Initalizing
 * exactly once and to fill the image service, the four modes of the current work and the licence
 * service. The plugin test writes a plugin.xml into a fresh folder under the base directory's
 * Plugins folder and removes it afterwards.
 */
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace MelveRel.AppFrame.Core.Tests;

public class ApplicationTests
{
    [Fact]
    public void Starting_the_application_runs_its_own_start_and_fills_the_current_work()
    {
        var app = SingleApp.Instance();
        var raised = new List<string>();
        ((IService)app).Initalizing += (_, _) => raised.Add("initalizing");

        ((IService)app).InitalizeService();

        Assert.Equal(new[] { "initalizing" }, raised);
        Assert.IsType<ImageFileResourceService>(app.ResourceManager.ImageService);
        Assert.NotNull(app.CurrentWork.SchemaMode);
        Assert.NotNull(app.CurrentWork.CustomizationMode);
        Assert.NotNull(app.CurrentWork.DiagramMode);
        Assert.NotNull(app.CurrentWork.ValidationMode);
        Assert.IsType<LisenceService>(app.CurrentLisence);
    }

    [Fact]
    public void Each_perspective_may_use_its_own_profiles_besides_the_common_schemas()
    {
        // Each range is a set of integers, compared against SchemaOrigin values cast to int.
        var uml = ProjectStructure.Instance().GetSchemaRange(ProjectPerspective.UML);
        var sysml = ProjectStructure.Instance().GetSchemaRange(ProjectPerspective.SysML);
        var uaf = ProjectStructure.Instance().GetSchemaRange(ProjectPerspective.UAF);

        Assert.Contains((int)SchemaOrigin.UML, uml);
        Assert.Contains(7, uml); // schemas of extension projects
        Assert.DoesNotContain((int)SchemaOrigin.SysML, uml);
        Assert.Contains((int)SchemaOrigin.SysML, sysml);
        Assert.Contains((int)SchemaOrigin.UAF, uaf);
        Assert.DoesNotContain((int)SchemaOrigin.UPDM, uaf);
    }

    [Fact]
    public void Plugin_folders_with_a_description_are_catalogued()
    {
        var plugins = Path.Combine(SydevikEnvironment.BaseDirectory, "Plugins");
        // A random suffix keeps the folder apart from real plugins and from earlier runs.
        var folder = Path.Combine(plugins, "sample-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            File.WriteAllText(Path.Combine(folder, "plugin.xml"),
                "<plugin key=\"sample\" name=\"Sample\"><entry key=\"run\" name=\"Run\" menuPath=\"Tools\" impl=\"A.B\"/></plugin>");
            // The description is catalogued even though the impl type A.B is not loaded; Plugins
            // is expected to stay empty.
            var manager = new PluginManager();
            manager.InitPlugins();

            var description = Assert.Single(manager.PluginDescriptions, o => o.Key == "sample");
            Assert.Equal("Tools", Assert.Single(description.Entries).MenuPath);
            Assert.Empty(manager.Plugins);
        }
        finally
        {
            // The recursive delete removes plugin.xml along with the folder, even when an
            // assertion fails.
            Directory.Delete(folder, true);
        }
    }
}
