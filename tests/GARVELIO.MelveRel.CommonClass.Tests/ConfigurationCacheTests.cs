/*
 * Exercises the settings caches against the shipped XML files under Configer in
 * SydevikEnvironment.BaseDirectory, and the per-user local config under the scratch home.
 * InitCacheData fills the style, tool-integration, project-option and toolbar caches together, and
 * each shipped file must deserialize into its view class. LocalConfiger and ToolIntegrationService
 * are checked by writing, re-reading and comparing. The resource cache is checked by reading a
 * template descriptor written just for the test.
 */
using System.IO;
using System.Linq;
using GARVELIO.MelveRel.ConfigurationCache;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.CommonClass.Tests;

public class ConfigurationCacheTests
{
    /// <summary>
    /// Redirects the home before each test, so LocalConfiger writes into the scratch folder and
    /// never into the real user settings.
    /// </summary>
    public ConfigurationCacheTests() => TestHome.Use();

    [Fact]
    public void InitCacheData_ReadsTheShippedSettings()
    {
        ConfigurationCacheService.InitCacheData();

        // The view's indexer gives one list per element kind; the Diagram list must hold the
        // ShowGrid option with its shipped mark.
        var diagram = ElementStyleConfigCacheService.Instance().StyleConfigView["Diagram"];
        Assert.Contains(diagram, o => o.Name == "ShowGrid" && o.MarkId == "图");
        Assert.Contains(ElementStyleConfigCacheService.Instance().StyleConfigView["Relation"], o => o.MarkId == "基础（线）");
        Assert.Contains(ToolIntegrationService.Instance().IntegrationView.IntegrationEntities, o => o.ToolName == "Matlab");
        Assert.NotNull(ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems);
        Assert.NotNull(ProjectToolbarCacheService.Instance().ProjectToolbarView.ToolBarButtons);
        Assert.True(File.Exists(Path.Combine(SydevikEnvironment.BaseDirectory, "Configer", "DiagramBase.xml")));
    }

    [Theory]
    [InlineData("ProjectOptions.xml", typeof(ProjectOptionsView))]
    [InlineData("ProjectToolbar.xml", typeof(ProjectToolbarView))]
    [InlineData("ElementStyleConfig.xml", typeof(StyleConfigView))]
    [InlineData("ProcessGuiderTemplate.xml", typeof(ProcessGuiderTemPlateView))]
    [InlineData("ToolIntegration.xml", typeof(ToolIntegrationView))]
    public void ShippedSettingsFile_MatchesTheClassItIsReadInto(string fileName, System.Type type)
    {
        using var stream = File.OpenRead(Path.Combine(SydevikEnvironment.BaseDirectory, "Configer", fileName));

        // Only non-null is asserted; XmlSerializer throws when the document's root does not match
        // the type, and that failure is what this case catches.
        Assert.NotNull(new System.Xml.Serialization.XmlSerializer(type).Deserialize(stream));
    }

    [Fact]
    public void StyleConfig_KindGivesFreshListOfSharedDefinitions_UnknownKindGivesNull()
    {
        ElementStyleConfigCacheService.Instance().ReadConfig();
        var view = ElementStyleConfigCacheService.Instance().StyleConfigView;

        var first = view["Shape"];
        first.Clear();
        // Clearing the first list leaves this one non-empty, so each lookup builds a new list.
        // Getting the same first element from two lookups shows that the definition objects inside
        // are shared.
        var second = view["Shape"];

        Assert.NotEmpty(second);
        Assert.Same(second[0], view["Shape"][0]);
        // An unknown kind gives null, not an empty list, so callers must check for it.
        Assert.Null(view["NoSuchKind"]);
    }

    [Fact]
    public void LocalConfiger_WrittenSettingsAreReadBack()
    {
        LocalConfiger.Instance().ReadConfig();
        var config = LocalConfiger.Instance();
        config.IsChinese = false;
        config.AutoSaveConfig.AutoSaveCycle = 17;
        config.AddRecord(new ProjectRecord { Name = "P", FullPath = "/p/P.garvelio" });
        config.WriteConfig();

        // ReadConfig replaces the singleton (NotSame below), so the values checked afterwards come
        // from what WriteConfig saved, not from the old object.
        LocalConfiger.Instance().ReadConfig();

        Assert.NotSame(config, LocalConfiger.Instance());
        Assert.False(LocalConfiger.Instance().IsChinese);
        Assert.Equal(17, LocalConfiger.Instance().AutoSaveConfig.AutoSaveCycle);
        Assert.Single(LocalConfiger.Instance().ProjectRecords, o => o.FullPath == "/p/P.garvelio");
        Assert.StartsWith(TestHome.Home, LocalConfiger.LocalConfigPath);
    }

    [Fact]
    public void LocalConfiger_AddRecord_KeepsOneEntryPerProjectNewestLast_WithItsOpenDiagrams()
    {
        LocalConfiger.Instance().ReadConfig();
        var config = LocalConfiger.Instance();
        config.ProjectRecords.Clear();
        var old = new ProjectRecord { Name = "A", FullPath = "/a" };
        old.OpenDiagrams.Add("d1");
        config.AddRecord(old);
        config.AddRecord(new ProjectRecord { Name = "B", FullPath = "/b" });

        // Adding A again with the same path moves A after B instead of adding a second entry. It
        // keeps d1 from the earlier record, because the new record lists no open diagrams.
        config.AddRecord(new ProjectRecord { Name = "A", FullPath = "/a" });

        Assert.Equal(new[] { "B", "A" }, config.ProjectRecords.Select(o => o.Name));
        Assert.Equal(new[] { "d1" }, config.ProjectRecords[1].OpenDiagrams);
    }

    [Fact]
    public void ToolIntegration_SavedToolWithPathCountsAsConfigured()
    {
        ToolIntegrationService.Instance().InitIntegrationData();
        var matlab = ToolIntegrationService.Instance().IntegrationView.IntegrationEntities.Find(o => o.ToolName == "Matlab");
        matlab.Path = "/opt/matlab";
        matlab.IsIntegration = "已集成";

        // The edited path and state do not count yet; the check turns true only after
        // SaveIntergrationData and InitIntegrationData, so in-memory edits alone are not enough.
        Assert.False(ToolIntegrationService.Instance().IsExistConfiguration("Matlab"));
        ToolIntegrationService.Instance().SaveIntergrationData();
        ToolIntegrationService.Instance().InitIntegrationData();

        Assert.True(ToolIntegrationService.Instance().IsExistConfiguration("Matlab"));
        // A tool entry that was never configured stays false.
        Assert.False(ToolIntegrationService.Instance().IsExistConfiguration("DOORS"));
        Assert.Equal("/opt/matlab", ToolIntegrationService.Instance().IntegrationView.IntegrationEntities.Find(o => o.ToolName == "Matlab").Path);
    }

    [Fact]
    public void ResourceView_ReadsTemplateDescriptors_WithPathsMadeAbsolute()
    {
        var folder = Path.Combine(ResourceViewCacheService.TemplatesDirectory, "Test Project");
        Directory.CreateDirectory(folder);
        // The descriptor gives icon and file as bare names; the cache is expected to combine them
        // with the descriptor's own folder.
        File.WriteAllText(Path.Combine(folder, "descriptor.xml"),
            "<templateDescriptor><category>Demo</category><categoryIndex>3</categoryIndex><name>Test</name><icon>t.png</icon><file>t.garvelio</file></templateDescriptor>");
        try
        {
            ResourceViewCacheService.Instance().InitData();

            var template = ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors.Single(o => o.Name == "Test");
            Assert.Equal(3, template.CategoryIndex);
            Assert.Equal(Path.Combine(folder, "t.png"), template.Icon);
            Assert.Equal(Path.Combine(folder, "t.garvelio"), template.FilePath);
        }
        finally
        {
            // The folder sits in the shared TemplatesDirectory, so it is deleted even when an
            // assertion fails.
            Directory.Delete(folder, true);
        }
    }
}
