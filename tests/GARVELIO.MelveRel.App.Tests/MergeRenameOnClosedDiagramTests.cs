using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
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
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using static GARVELIO.MelveRel.App.Tests.MergeViewerTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A block renamed by 工程合并 shows its new name on a diagram that was closed at 确定.</summary>
public class MergeRenameOnClosedDiagramTests
{
    private static IMainViewOperate Main => GlobalInterfaceController.Instance().MainViewOperate;

    private static ModelingDesignViewModel Open(MapSetModel diagram)
    {
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        return (ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id);
    }

    /// <summary>
    /// A 模块定义图 with a block drawn from the toolbox; a saved copy in which the block is renamed ValveB (F2 in the tree); the
    /// project saved, closed and opened again, the diagram not opened: after a two-way merge of the copy, 确定, the diagram
    /// opens with ValveB on the block's shape.
    /// </summary>
    [AvaloniaFact]
    public async Task A_block_renamed_by_a_merge_shows_its_new_name_on_a_diagram_closed_at_ok()
    {
        var (root, _, main) = await Studio("MergeRename");
        using var _main = main;
        Assert.True(SingleApp.Instance().CurrentWork.TryGetMapSet(DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLBDDDiagram).CreateNew(root.Id, "").Id, out MapSetModel diagram));
        var vm = Open(diagram);
        var id = DiagramKindsTests.Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(150, 150))))[0].ID;
        Assert.True(vm.CurrentCanvas.GetElement(id).TryGetDataItem(out DataItem block));
        Main.CloseAllView();
        void Rename(string name)
        {
            block.Value = name;
            ProductTreeServiceProxyer.Instance().ModifyTreeNode(block);
        }
        var old = block.Value;
        Rename("ValveB");
        var source = SaveCopy("Source");
        Rename(old);
        // 保存, 关闭, 打开: the diagram has not been opened since.
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        Assert.True(SingleApp.Instance().CurrentWork.TryGetMapSet(diagram.Id, out diagram));
        var (_, window) = await OpenViewer(source, null);
        await Ok(window);

        var texts = ((ITextOper)Open(diagram).CurrentCanvas.GetElement(id)).GetAllTextMeta().Select(t => t.Text);
        Assert.Contains("ValveB", texts);
        Assert.DoesNotContain(old, texts);
    }
}
