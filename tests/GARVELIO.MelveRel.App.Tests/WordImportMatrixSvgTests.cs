/*
 * Headless UI tests that each start from T.Start and check three features against the shared
 * current work held by SingleApp and GlobalInterfaceController. The first two tests build a .docx
 * (or a non-zip file posing as one), import it as requirements, and for the valid file follow the
 * result through a save, close and reopen. The third builds a dependency matrix in its own window
 * and checks its direction and show lists, then right-clicks a cell and runs its creation menu.
 * The last draws two blocks joined by a line on a block diagram, exports SVG, and parses it back
 * as XML to find each shape by its id.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Controls.Matrix.Common;
using MelveRel.DiagramMap.Core.Common;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>导入 > Word, the dependency matrix's 方向/显示元素 lists and cell menu, 导出为图片 as SVG.</summary>
public class WordImportMatrixSvgTests
{
    /// <summary>
    /// Gives null (hidden by null!) when the property is missing, so a lost property shows up as a
    /// mismatched tuple member instead of an exception.
    /// </summary>
    private static string Property(DataItem data, string name) => data.TryGetDataProperty(name, out var p) ? p.Value : null!;

    /// <summary>A .docx with headings 1 / 1.1 / 2 (Word's Heading styles) and a body paragraph under each.</summary>
    private static string WordFile()
    {
        // The "N" format gives 32 hex digits with no hyphens, so every call writes a fresh temp
        // file and runs never reuse one.
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");
        // The using declaration disposes the package when the method returns, which writes it to
        // disk; the path is handed out only after that.
        using var doc = WordprocessingDocument.Create(file, WordprocessingDocumentType.Document);
        var main = doc.AddMainDocumentPart();
        // The body paragraphs name only a style id, so their heading level is defined solely here:
        // Heading1 carries outline level 0 and Heading2 outline level 1.
        var styles = main.AddNewPart<StyleDefinitionsPart>();
        styles.Styles = new Styles(
            new Style(new StyleName { Val = "heading 1" }, new StyleParagraphProperties(new OutlineLevel { Val = 0 })) { Type = StyleValues.Paragraph, StyleId = "Heading1" },
            new Style(new StyleName { Val = "heading 2" }, new StyleParagraphProperties(new OutlineLevel { Val = 1 })) { Type = StyleValues.Paragraph, StyleId = "Heading2" });
        // With no style the paragraph is a bare run of text; with one, a ParagraphStyleId pointing
        // at a StyleId above is put before the run.
        static Paragraph P(string text, string? style = null) =>
            style == null ? new Paragraph(new Run(new Text(text))) : new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = style }), new Run(new Text(text)));
        // Order carries the nesting: 整星 at level 0, then 轨道 at level 1 under it, then 载荷 back at
        // level 0, each followed by one body paragraph; the test expects numbers 1, 1.1 and 2 from
        // this sequence.
        main.Document = new Document(new Body(
            P("整星", "Heading1"), P("整星质量不大于500kg。"),
            P("轨道", "Heading2"), P("运行于太阳同步轨道。"),
            P("载荷", "Heading1"), P("载荷功耗不大于100W。")));
        return file;
    }

    [AvaloniaFact]
    public async Task Word_headings_become_nested_requirements_with_their_numbers_and_texts_kept_after_save_and_open()
    {
        var root = await T.Start();
        var main = (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;
        var package = T.Create(root, "包");

        // The requirements are imported under the new package, whose id is then expected as owner
        // of both top-level headings.
        Assert.True(main.ImportWordFile(WordFile(), package.Id));

        var work = SingleApp.Instance().CurrentWork;
        // Every Requirement in the work is fetched; ToDictionary on Value would throw on a
        // repeated name, so the three heading texts must stay distinct.
        Assert.True(work.TryGetDataItemsBySchemas(new[] { "Requirement".ToSchemaId() }, out var imported));
        var byName = imported.ToDictionary(r => r.Value);
        // Three, not six: the body paragraphs must have become the "text" of their heading, not
        // requirements of their own.
        Assert.Equal(3, byName.Count);
        // Each tuple checks owner, the "id" property holding the outline number, and the "text"
        // property from the paragraph after the heading.
        Assert.Equal((package.Id, "1", "整星质量不大于500kg。"), (byName["整星"].OwnerId, Property(byName["整星"], "id"), Property(byName["整星"], "text")));
        // 轨道 sits one level deeper than the heading before it, so its owner is 整星 and not the
        // package.
        Assert.Equal((byName["整星"].Id, "1.1", "运行于太阳同步轨道。"), (byName["轨道"].OwnerId, Property(byName["轨道"], "id"), Property(byName["轨道"], "text")));
        Assert.Equal((package.Id, "2", "载荷功耗不大于100W。"), (byName["载荷"].OwnerId, Property(byName["载荷"], "id"), Property(byName["载荷"], "text")));
        Assert.All(imported, r => Assert.True(ProductTreeServiceProxyer.Instance().IsExistTreeNode(r.Id, "Central")));
        // Checked before the save, so it is the import itself that leaves the project marked
        // Changed.
        Assert.Equal(ProjectStatus.Changed, DataStorageService.Instance().ProjectInstance.ProjectService.Status);

        // 保存, then the project closed and opened again by its file.
        ((MenuViewModel)T.window.GetVisualDescendants().OfType<MenuView>().Single().DataContext!).SaveCommand.Execute().Subscribe();
        // The file path is taken while the project is still open, so the same file can be opened
        // again after closing.
        var path = DataStorageService.Instance().ProjectInstance.ProjectService.FilePath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        Assert.True(DataStorageService.Instance().OpenProject(path));
        // Looking the item up by its pre-save Id proves the id, owner and properties all survive
        // the file round trip.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(byName["轨道"].Id, out var orbit));
        Assert.Equal((byName["整星"].Id, "1.1", "运行于太阳同步轨道。"), (orbit.OwnerId, Property(orbit, "id"), Property(orbit, "text")));
        // Closed again at the end, leaving no project open after this test.
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }

    [AvaloniaFact]
    public async Task A_file_that_is_no_word_document_imports_nothing()
    {
        var root = await T.Start();
        // The name ends in .docx but the content is plain text, so it is no valid OpenXml package.
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");
        File.WriteAllText(file, "no zip");

        // ImportWordFile reports false for such a file, and the next line checks that no
        // Requirement was created at all.
        Assert.False(((MainViewModel)GlobalInterfaceController.Instance().MainViewOperate).ImportWordFile(file, root.Id));
        Assert.False(SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new[] { "Requirement".ToSchemaId() }, out _));
    }

    [AvaloniaFact]
    public async Task The_matrix_offers_its_directions_and_show_choices_and_a_cell_s_menu_creates_the_relation()
    {
        var root = await T.Start();
        var block = T.Create(root, "模块");
        var requirement = T.Create(root, "需求");
        var matrix = T.NewView(root, TableMatrixTests.DependencyMatrix);
        var vm = new MatrixViewModel();
        // The view model is initialised on the matrix view's data before any view is bound to it.
        vm.InitData(matrix, false);
        var view = new MatrixView { DataContext = vm };
        var window = new Window { Content = view, Width = 900, Height = 600 };
        // The window is shown before InitUI, and RunJobs flushes the dispatcher so the combo boxes
        // are filled before they are read.
        window.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();

        var direction = view.FindControl<ComboBox>("Combox_Direction")!;
        var show = view.FindControl<ComboBox>("Combox_ShowType")!;
        Assert.Equal(new[] { "Row to column", "Column to row", "Both" }, direction.Items.Cast<string>());
        Assert.Equal(new[] { "All", "With relations", "Winthout relations", "Columns without relations", "Row without relations" }, show.Items.Cast<string>());
        // Defaults: direction "Both" at index 2 and show "All" at index 0, with the view model
        // indexes matching the combo selections.
        Assert.Equal(("Both", 2, "All", 0), ((string)direction.SelectedItem!, vm.SelectDirectionIndex, (string)show.SelectedItem!, vm.SelectShowTypeIndex));
        Assert.Equal(DirectioinType.Both, vm.MelveRelMatrix.MatrixRegion.DirectionType);
        // Selecting index 1 must both write "Column to row" into the matrix's "direction" property
        // and switch the region to ColtoRow; index 2 then puts it back to Both before the right
        // click.
        direction.SelectedIndex = 1;
        Assert.Equal(("Column to row", DirectioinType.ColtoRow), (Property(matrix, "direction"), vm.MelveRelMatrix.MatrixRegion.DirectionType));
        direction.SelectedIndex = 2;

        // A right click on the block's row and the requirement's column: 创建关系(从行到列) > 创建满足.
        window.UpdateLayout();
        // Rows come from GetVerNodes and columns from GetHorNodes; the block must be exactly one
        // row and the requirement exactly one column.
        var row = Assert.Single(vm.MelveRelMatrix.GetVerNodes(), n => n.ID == block.Id);
        var col = Assert.Single(vm.MelveRelMatrix.GetHorNodes(), n => n.ID == requirement.Id);
        var region = vm.MelveRelMatrix.MatrixRegion;
        // The cell centre is taken in region coordinates and translated into window coordinates
        // for the mouse events; e.g. a column at X 200 width 80 and a row at Y 40 height 20 give
        // (240, 50) before translation.
        var point = region.TranslatePoint(new Point(col.Rect.X + col.Rect.Width / 2, row.Rect.Y + row.Rect.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Right);
        window.MouseUp(point, MouseButton.Right);
        Dispatcher.UIThread.RunJobs();
        // The menu is read from the non-public instance field "contextMenu" by reflection;
        // renaming that field breaks this lookup.
        var menu = (ContextMenu)typeof(MatrixViewModel).GetField("contextMenu", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(vm)!;
        var headers = menu.Items.OfType<MenuItem>().Select(m => (string)m.Header!).ToList();
        Assert.Contains("创建关系(从行到列)", headers);
        // Only top-level items are searched for "创建满足", and its command runs with a null parameter
        // as a menu click would.
        menu.Items.OfType<MenuItem>().First(m => (string)m.Header! == "创建满足").Command!.Execute(null);
        menu.Close();
        Dispatcher.UIThread.RunJobs();

        // Across all businesses there must be exactly one Satisfy element, so the command created
        // one relation and no more.
        var satisfy = Assert.Single(SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values.SelectMany(b => b.DataModels.Values), o => o.SchemaId == "Satisfy".ToSchemaId());
        // Source is the row's block and target the column's requirement, the row-to-column
        // direction of the chosen menu.
        Assert.Equal((block.Id, requirement.Id), (satisfy.SourceId, satisfy.TargetId));
        // The matrix must also list the new relation among its own relations, not just the model.
        Assert.Contains(vm.MelveRelMatrix.GetAllDataRelation(), r => r.ID == satisfy.Id);
        window.Close();
    }

    [AvaloniaFact]
    public async Task An_svg_export_of_two_blocks_and_an_association_holds_both_shapes_their_names_and_the_line()
    {
        var root = await T.Start();
        var diagram = T.NewView(root, DiagramKindsTests.Bdd);
        var vm = new ModelingDesignViewModel();
        vm.InitData(diagram, false);
        var view = new ModelingDesignView { DataContext = vm };
        var window = new Window { Content = view, Width = 1000, Height = 700 };
        window.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        // The two blocks are placed at x 150 and x 500 on the same y, far enough apart that their
        // shapes do not overlap.
        var a = DiagramKindsTests.Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(150, 150))));
        var b = DiagramKindsTests.Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(500, 150))));
        // Each drawn shape's first element yields the block it shows, whose name is looked for in
        // the SVG text.
        Assert.True(a[0].TryGetDataItem(out DataItem first));
        Assert.True(b[0].TryGetDataItem(out DataItem second));
        var line = DiagramKindsTests.Connect(vm, "关联", a[0], b[0]);

        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".svg");
        ((IDiagramOperate)vm).SavaSVG(file);

        var svg = File.ReadAllText(file);
        var doc = new System.Xml.XmlDocument();
        doc.LoadXml(svg);
        // Kind scans every element for the one whose id attribute equals the given shape id and
        // returns its tag name; Single throws if the id is missing or appears twice.
        string Kind(string id) => doc.SelectNodes("//*")!.Cast<System.Xml.XmlElement>().Single(e => e.GetAttribute("id") == id).LocalName;
        // Both blocks must be written as rect and the association as polyline.
        Assert.Equal(("rect", "rect", "polyline"), (Kind(a[0].ID), Kind(b[0].ID), Kind(line.ID)));
        // Wrapping the name in > and < requires it as the whole text content of an element, not
        // just a substring of an attribute.
        Assert.Contains(">" + first.Value + "<", svg);
        Assert.Contains(">" + second.Value + "<", svg);
        window.Close();
    }
}
