using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using static GARVELIO.MelveRel.App.Tests.MergeViewerTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A merge that changes a diagram shows in that diagram's open tab, and so do 撤销/恢复 of it.</summary>
public class MergeInOpenTabTests
{
    /// <summary>
    /// A saved copy whose block diagram has a second block drawn (as in MergeViewerTests) merged into the project
    /// that lacks it, with the diagram open in the main window: after 确定 its tab shows the second block's shape;
    /// 撤销 takes it out of the tab and 恢复 brings it back.
    /// </summary>
    [AvaloniaFact]
    public async Task A_merge_that_adds_a_shape_shows_it_in_the_open_tab_and_undo_and_redo_show_theirs()
    {
        var (root, _, main) = await Studio("OpenTab");
        using var _main = main;
        var work = SingleApp.Instance().CurrentWork;
        Assert.True(work.TryGetMapSet(DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLBDDDiagram).CreateNew(root.Id, "").Id, out MapSetModel diagram));
        var vm = new ModelingDesignViewModel();
        vm.InitData(diagram, false);
        var view = new ModelingDesignView { DataContext = vm };
        new Window { Content = view, Width = 1000, Height = 700 }.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        var btn = vm.ToolBarGroups.SelectMany(g => g.ToolBarButtonExts).Single(b => b.Btn.Name == "模块").Btn;
        IShape Draw(double x)
        {
            vm.CurrentCanvas.Tag = btn.Id;
            vm.CurrentCanvas.CreatingParam = new CreateingParam(btn.MapType, "");
            return (IShape)vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", btn.MapType, new Point(x, 150)))[0];
        }
        Draw(150);
        var second = Draw(450);
        Dispatcher.UIThread.RunJobs();
        var source = SaveCopy("Source");
        Assert.True(work.TryGetDataRelationByTarget(second.ID, out var shows));
        Assert.True(work.TryGetDataItem(shows[0].SourceId, out var block));
        Delete(block);
        work.TryRemoveElementItem(second.ID, out _);
        // The diagram opened in the main window's document area, as a double click in the tree opens it.
        var operate = GlobalInterfaceController.Instance().MainViewOperate;
        operate.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        List<string> Shown() => ((ModelingDesignViewModel)operate.FindCanvasFormBy(diagram.Id)).CurrentCanvas.GetAllElement().Select(e => e.ID).ToList();
        Assert.DoesNotContain(second.ID, Shown());

        var (_, window) = await OpenViewer(source, null);
        await Ok(window);
        Assert.Contains(second.ID, Shown());

        var menu = new MenuViewModel();
        menu.UndoCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        Assert.DoesNotContain(second.ID, Shown());
        menu.RedoCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(second.ID, Shown());
    }
}
