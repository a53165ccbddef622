using Avalonia;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.ExportHtml.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>导出Html with 图表导出为 SVG writes each view as an SVG that the page's tree points at.</summary>
public class HtmlSvgExportTests
{
    [AvaloniaFact]
    public async Task The_svg_html_export_writes_the_views_shapes_and_points_its_node_at_them()
    {
        var vm = await DiagramKindsTests.OpenNewDiagram(DiagramKindsTests.Bdd);
        await new AppLoadingViewModel().InitResources(); // the loading step whose images the property pages look up
        DiagramKindsTests.Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(150, 150))));
        var dir = Directory.CreateTempSubdirectory("html-").FullName;

        Assert.True(new ExportToHtmlViewModel { FolderPath = dir, IsSvg = true }.Export());

        var svg = $"images/{vm.CurrentMapsetModel.Id}.svg";
        Assert.Contains($"data-svg-path=\"{svg}\"", File.ReadAllText(Path.Combine(dir, "index.html")));
        Assert.Contains(">模块</text>", File.ReadAllText(Path.Combine(dir, svg)));
    }
}
