using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using Xunit;
using static GARVELIO.MelveRel.App.Tests.MergeViewerTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A diagram added by 工程合并, or brought back by 撤销 after 删除, is kept as a map set and opens.</summary>
public class AddedOrRestoredDiagramTests
{
    private static IMainViewOperate Main => GlobalInterfaceController.Instance().MainViewOperate;

    /// <summary>A new 模块定义图 opened in the main window with two blocks drawn from its toolbox; their shape ids.</summary>
    private static (MapSetModel Diagram, string[] Shapes) DiagramWithTwoBlocks(DataItem root)
    {
        Assert.True(SingleApp.Instance().CurrentWork.TryGetMapSet(DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLBDDDiagram).CreateNew(root.Id, "").Id, out MapSetModel diagram));
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        var vm = (ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id);
        foreach (var x in new[] { 150, 450 }) DiagramKindsTests.Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, 150))));
        var shapes = vm.CurrentCanvas.GetAllElement().Select(e => e.ID).ToArray();
        Main.CloseAllView();
        return (diagram, shapes);
    }

    /// <summary>The diagram opened in the main window, as a double click in the tree opens it: the ids of the shapes it shows.</summary>
    private static List<string> Opened(string id)
    {
        Assert.True(SingleApp.Instance().CurrentWork.TryGetMapSet(id, out MapSetModel diagram));
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        return ((ModelingDesignViewModel)Main.FindCanvasFormBy(id)).CurrentCanvas.GetAllElement().Select(e => e.ID).ToList();
    }

    /// <summary>
    /// A two-way merge of a saved copy holding a 模块定义图 with two blocks that the open project has deleted: after 确定
    /// the diagram opens with both shapes, the project is marked changed, and 撤销/恢复 take the merge back and redo it.
    /// </summary>
    [AvaloniaFact]
    public async Task A_diagram_added_by_a_merge_opens_with_its_shapes_and_the_merge_undoes_and_redoes()
    {
        var (root, _, main) = await Studio("MergeAddedDiagram");
        using var _main = main;
        var (diagram, shapes) = DiagramWithTwoBlocks(root);
        var source = SaveCopy("Source");
        Delete(diagram);
        var work = SingleApp.Instance().CurrentWork;
        DataStorageService.Instance().ProjectInstance.ProjectService.Status = ProjectStatus.None;

        var (_, window) = await OpenViewer(source, null);
        await Ok(window);

        Assert.Equal(shapes.Order(), Opened(diagram.Id).Order());
        Assert.Equal(ProjectStatus.Changed, DataStorageService.Instance().ProjectInstance.ProjectService.Status);
        WholeCommandService.Instance().Undo();
        Assert.False(work.TryGetMapSet(diagram.Id, out _));
        WholeCommandService.Instance().Redo();
        Assert.Equal(shapes.Order(), Opened(diagram.Id).Order());
    }

    /// <summary>A 模块定义图 with two blocks deleted from the model tree and brought back by 撤销 opens with both shapes; 恢复 deletes it again.</summary>
    [AvaloniaFact]
    public async Task A_diagram_deleted_from_the_tree_and_brought_back_by_undo_opens_with_its_shapes()
    {
        var (root, _, main) = await Studio("UndoDeletedDiagram");
        using var _main = main;
        var (diagram, shapes) = DiagramWithTwoBlocks(root);
        // As the tree's 删除 deletes it: one step.
        WholeCommandService.Instance().BeginTransactionCommandSet("删除数据：" + diagram.Value);
        Delete(diagram);
        WholeCommandService.Instance().EndTransactionCommandSet();
        Assert.False(SingleApp.Instance().CurrentWork.TryGetMapSet(diagram.Id, out _));

        WholeCommandService.Instance().Undo();
        Assert.Equal(shapes.Order(), Opened(diagram.Id).Order());
        WholeCommandService.Instance().Redo();
        Assert.False(SingleApp.Instance().CurrentWork.TryGetMapSet(diagram.Id, out _));
    }
}
