using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A 依赖矩阵 taken out by 撤销 of its creation, or by 恢复 of its delete, leaves the project.</summary>
public class MatrixUndoRedoTests
{
    private static ICurrentService Work => SingleApp.Instance().CurrentWork;

    /// <summary>新建视图 > 依赖矩阵, 撤销 (gone), 恢复 (opens); 删除 from the tree, 撤销 (opens), 恢复 (gone).</summary>
    [AvaloniaFact]
    public async Task A_dependency_matrix_undone_or_deleted_again_by_redo_leaves_the_project()
    {
        var root = await T.Start();
        // The 新建视图 dialog's pick: one step.
        new CreateDiagramViewModel { MainData = root }.SelectItemId = TableMatrixTests.DependencyMatrix;
        Assert.True(Work.TryGetChildDataItemsByOwner(root.Id, out List<DataItem>? made));
        var id = Assert.Single(made!, d => d.SchemaId == TableMatrixTests.DependencyMatrix).Id;
        DataItem? matrix = null;
        bool Held() => Work.TryGetDataItem(id, out matrix);

        WholeCommandService.Instance().Undo();
        Assert.False(Held());
        WholeCommandService.Instance().Redo();
        Assert.True(Held());
        DependencyMatrixTests.Opened(matrix!);

        // As the tree's 删除 deletes it: one step.
        WholeCommandService.Instance().BeginTransactionCommandSet("删除数据：" + matrix!.Value);
        MergeViewerTests.Delete(matrix);
        WholeCommandService.Instance().EndTransactionCommandSet();
        WholeCommandService.Instance().Undo();
        Assert.True(Held());
        DependencyMatrixTests.Opened(matrix!);
        WholeCommandService.Instance().Redo();
        Assert.False(Held());
    }
}
