/*
 * Creates a block Tank with a value property inflow whose default value is a real literal of 17,
 * exports the project to HTML into a new temporary folder and reads inflow's properties page. The
 * value cell next to the 默认值 name cell must read 17 once any markup inside it is stripped.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.ExportHtml.ViewModels;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>导出Html's property pages show a value property's 默认值 as the property grid does.</summary>
public class HtmlExportDefaultValueTests
{
    [AvaloniaFact]
    public async Task A_value_propertys_page_shows_its_default_value()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("HtmlDefaultValue");
        var tank = ValidationRunTests.Create("Block", root.Id);
        tank.Value = "Tank";
        var inflow = ValidationRunTests.Create("ValueProperty", tank.Id);
        inflow.Value = "inflow";
        var literal = ValidationRunTests.Create("LiteralReal", inflow.Id);
        ValidationRunTests.SetProperty(literal, "value", "17");
        ValidationRunTests.SetProperty(inflow, "defaultValue", literal.Id);
        var dir = Directory.CreateTempSubdirectory("html-").FullName;

        Assert.True(new ExportToHtmlViewModel { FolderPath = dir }.Export());

        var page = File.ReadAllText(Path.Combine(dir, "properties", inflow.Id + ".properties.html"));
        // \s* allows spaces or line breaks between the two cells and the lazy (.*?) stops at the
        // first closing td; with no match the group is empty and the assertion fails.
        var cell = Regex.Match(page, "<td class=\"property-name\">默认值</td>\\s*<td class=\"property-value\">(.*?)</td>").Groups[1].Value;
        // Removing every tag lets the test pass whether 17 is written as plain text or wrapped in
        // an element.
        Assert.Equal("17", Regex.Replace(cell, "<[^>]*>", ""));
    }
}
