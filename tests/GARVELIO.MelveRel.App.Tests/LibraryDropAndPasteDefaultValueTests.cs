/*
 * Two headless tests check that a block copied into another place keeps the 默认值 of its value
 * property. Capacity gives a block a ValueProperty whose defaultValue points at a LiteralReal
 * child holding 3.5. The first test puts that block into the model library and stores the library
 * file. It then drops the library entity onto a 模块定义图 in a new project and checks the copy after
 * 撤销 and 恢复. The second test copies and pastes through the tree's context menu and checks the
 * label at once and after one 撤销. Label and Child read the tree label and a single child by kind.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Modelib.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Modelib.Common;
using System.Xml.Serialization;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;
using V = GARVELIO.MelveRel.App.Tests.ValidationRunTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A block dropped from the model library keeps its 默认值 and active hyperlink; a pasted copy's tree label shows its 默认值.</summary>
public class LibraryDropAndPasteDefaultValueTests
{
    /// <summary>
    /// Shorthand for the current work, read anew on each use, so it follows the project switch made
    /// by NewProject.
    /// </summary>
    private static ICurrentService Work => SingleApp.Instance().CurrentWork;
    /// <summary>
    /// Single throws if the id is missing from the Central tree list or listed twice.
    /// </summary>
    private static string Label(string id) => ProductTreeServiceProxyer.Instance().GetTreeListAllDataSource("Central").Single(o => o.DataId == id).Name;
    /// <summary>
    /// Matches by the schema id made from the kind name or by the raw schema id, so both "Block"
    /// and ibd.SchemaId work; returns null when the owner has no children.
    /// </summary>
    private static DataItem Child(DataItem owner, string kind) => Work.TryGetChildDataItemsByOwner(owner.Id, out List<DataItem>? items) ? items!.Single(i => i.SchemaId == kind.ToSchemaId() || i.SchemaId == kind) : null!;

    /// <summary>capacity : Real = 3.5 given to Ladle (as the property panel makes it).</summary>
    private static DataItem Capacity(DataItem ladle)
    {
        // The default value is a LiteralReal child of the property holding "3.5", and defaultValue
        // stores that literal's Id.
        var capacity = V.Create("ValueProperty", ladle.Id);
        V.SetProperty(capacity, "type", "5eca90b6-09a5-0d98-49fe-b11656942fe2");
        var literal = V.Create("LiteralReal", capacity.Id);
        V.SetProperty(literal, "value", "3.5");
        V.SetProperty(capacity, "defaultValue", literal.Id);
        // Returns the block, not the property, so the call can be nested where the block is
        // needed.
        return ladle;
    }

    /// <summary>
    /// Ladle (capacity = 3.5, an 内部模块图 as active hyperlink) put into the model library and dropped onto a 模块定义图 of
    /// another project: the copy's capacity shows = 3.5 and the copy's diagram is its active hyperlink, also after 撤销 › 恢复.
    /// </summary>
    [AvaloniaFact]
    public async Task A_block_dropped_from_the_model_library_keeps_its_default_value_and_active_hyperlink()
    {
        var ladle = V.Create("Block", (await T.Start()).Id);
        // The 内部模块图 is owned by Ladle, and its Id becomes Ladle's Active Hyperlink on the next
        // line.
        var ibd = DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLIBDDiagram).CreateNew(ladle.Id, "");
        V.SetProperty(Capacity(ladle), "Active Hyperlink", ibd.Id);
        var import = new ModelibImportViewModel();
        import.InitData();
        import.ParentEntity = new ModelibEntity { Id = Guid.NewGuid().ToString() };
        await T.Until(() => import.MultiSelection.SingleSelectionVM.TreeDataSource.Count > 0);
        import.MultiSelection.SingleSelectionVM.SelectedEntity = TreeListDataCacheService.Instance().TreeListAllDataSource.Single(n => n.DataId == ladle.Id);
        import.MultiSelection.AddCommand.Execute().Subscribe();
        import.OkCommand.Execute().Subscribe();
        // The OK step must produce exactly one library entry; its file is serialised to
        // Modelibs/<entity Id>.zip under the local config path.
        var (entity, file) = import.ModelibDic.Single();
        Directory.CreateDirectory(Path.Combine(Global.LocalConfigPath, "Modelibs"));
        using (var stream = File.Create(Path.Combine(Global.LocalConfigPath, "Modelibs", entity.Id + ".zip"))) new XmlSerializer(typeof(SerializableModelibView)).Serialize(stream, file);

        // NewProject returns the new project's root Id; a failed lookup fails here.
        Assert.True(Work.TryGetDataItem(ProjectChangedTests.NewProject("目标"), out var target));
        var diagram = T.NewView(target, SysMLDiagramingConst.SysMLBDDDiagram);
        GlobalInterfaceController.Instance().MainViewOperate.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        var canvas = ((ModelingDesignViewModel)GlobalInterfaceController.Instance().MainViewOperate.FindCanvasFormBy(diagram.Id)).CurrentCanvas;
        var drag = new DataObject();
        // The drag data carries the library entity itself under the Text format.
        drag.Set(DataFormats.Text, entity);
        // DragOver runs before Drop at the same point, in the order of a real drag.
        canvas.OnDragOver(canvas, new DragEventArgs(DragDrop.DragOverEvent, drag, canvas, new Point(200, 200), KeyModifiers.None));
        canvas.OnDrop(canvas, new DragEventArgs(DragDrop.DropEvent, drag, canvas, new Point(200, 200), KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();
        // The copy is found before the undo so its Id can be checked once it is gone and once it
        // is back.
        var copy = Child(target!, "Block");
        WholeCommandService.Instance().Undo();
        Assert.False(Work.TryGetDataItem(copy.Id, out _));
        // After Redo the same Id must exist again, which the next lookup asserts.
        WholeCommandService.Instance().Redo();

        Assert.True(Work.TryGetDataItem(copy.Id, out copy));
        // The label must end with the multiplicity and the value, "[1] = 3.5", read from the
        // Central tree.
        Assert.EndsWith("[1] = 3.5", Label(Child(copy!, "ValueProperty").Id));
        Assert.True(Work.TryGetDataProperty(copy, "Active Hyperlink", out var hyperlink));
        // The hyperlink must point at the copy's own diagram, not at the original ibd.
        Assert.Equal(Child(copy, ibd.SchemaId).Id, hyperlink!.Value);
    }

    /// <summary>Ladle (capacity = 3.5) › 复制, a package › 粘贴: the copy's capacity shows = 3.5 at once; one 撤销 removes the copy.</summary>
    [AvaloniaFact]
    public async Task A_pasted_blocks_property_shows_its_default_value_at_once()
    {
        var root = await T.Start();
        var ladle = Capacity(V.Create("Block", root.Id));
        var package = T.Create(root, "包");
        var view = T.window.GetVisualDescendants().OfType<CentralTreeView>().Single();
        // Each pass right-clicks a tree node and runs one menu item: 复制 on Ladle, then 粘贴 on the
        // package.
        foreach (var (id, header) in new[] { (ladle.Id, "复制"), (package.Id, "粘贴") })
        {
            T.Click(id, MouseButton.Right);
            // The context menu is read from CentralTreeView's private field contextMenu and closed
            // before its command runs.
            var menu = (Avalonia.Controls.ContextMenu)typeof(CentralTreeView).GetField("contextMenu", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(view)!;
            menu.Close();
            menu.Items.OfType<Avalonia.Controls.MenuItem>().Single(m => (string?)m.Header == header).Command!.Execute(null);
            Dispatcher.UIThread.RunJobs();
        }
        // Waits until the package holds exactly one child, the pasted copy.
        await T.Until(() => Work.TryGetChildDataItemsByOwner(package.Id, out List<DataItem>? pasted) && pasted!.Count == 1);

        var copy = Child(package, "Block");
        Assert.EndsWith("[1] = 3.5", Label(Child(copy, "ValueProperty").Id));
        // One undo must remove the whole pasted copy.
        new MenuViewModel().UndoCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        Assert.False(Work.TryGetDataItem(copy.Id, out _));
    }
}
