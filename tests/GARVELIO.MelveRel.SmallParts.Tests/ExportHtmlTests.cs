/*
 * Checks the HTML export. SaveHtml writes an index page holding the element tree. In a properties
 * folder it writes one page per element, listing that element's visible properties. The test
 * builds a project whose root package holds block h1 and its child h2, and makes that project
 * current. It loads the icon table before writing into a fresh temporary folder.
 */
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.ExportHtml;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Xunit;
using static GARVELIO.MelveRel.Extend.Tests.ModelFixture;

namespace GARVELIO.MelveRel.SmallParts.Tests;

public class ExportHtmlTests
{
    /// <summary>
    /// Builds a string property. Visibility 1 puts it on property pages and 0 leaves it out, as the
    /// hidden property below shows.
    /// </summary>
    private static SchemaPropertyItem Property(string id, string nameAs, int visibility) =>
        new SchemaPropertyItem { Id = id, Name = id, NameAs = nameAs, Control = new SchemaControl { ControlType = "StringEdit", Visblity = visibility, DataSourceType = "" } };

    [AvaloniaFact]
    public void Export_WritesTheTreePageAndAPropertyPagePerElement()
    {
        Schemas(("html-Block", "Block", []), ("html-Pkg", "Package", []));
        var block = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == "html-Block")!;
        block.Properties.Add(Property("html-mass", "质量", 1));
        block.Properties.Add(Property("html-part", "组成", 1));
        block.Properties.Add(Property("html-hidden", "内部", 0));
        // 工程的根包即工程键所指的包
        var root = new BusinessModel { Id = "project", SchemaId = Customization("html-Pkg"), Value = "工程" };
        // h1 refers to h2 through its html-part value, and h2 is owned by h1, so 电源 appears both
        // in the tree and on h1's page.
        foreach (var item in new[] { Item("h1", "html-Block", "整星", "project", ("html-mass", "12kg"), ("html-part", "h2"), ("html-hidden", "x")), Item("h2", "html-Block", "电源", "h1") })
        {
            root.DataModels[item.Id] = item;
        }
        var project = new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "project" } };
        project.ProjectBusiness[root.Id] = root;
        SingleApp.Instance().CurrentWork.ChangeProject(project);
        // 程序载入时建立的图标表
        ImageProvider.Instance().InitData();
        string folder = Directory.CreateTempSubdirectory().FullName;

        bool ok = new ExportHtmlService().SaveHtml(folder, "index.html");

        Assert.True(ok);
        string index = File.ReadAllText(Path.Combine(folder, "index.html"));
        Assert.Contains("data-node-id=\"h1\"", index);
        Assert.Contains("电源", index);
        string page = File.ReadAllText(Path.Combine(folder, "properties", "h1.properties.html"));
        Assert.Contains("质量", page);
        Assert.Contains("12kg", page);
        // 引用的元素以其名称列出；不可见的属性不列出
        Assert.Contains("电源", page);
        Assert.DoesNotContain("内部", page);
        // h2 sets no properties but still gets a page of its own.
        Assert.True(File.Exists(Path.Combine(folder, "properties", "h2.properties.html")));
    }
}
