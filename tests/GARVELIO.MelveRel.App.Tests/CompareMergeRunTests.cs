using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Controls.DiagramComparer.Views;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.CompareProjects;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.Views;
using GARVELIO.MelveRel.UI.CompareProjects.ViewModels;
using GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class CompareMergeRunTests
{
    private static async Task<T> WindowOf<T>(List<Window> opened, Func<Task> open)
    {
        var task = open();
        for (int i = 0; i < 200 && !opened.Any(w => w.DataContext is T); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        return (T)opened.First(w => w.DataContext is T).DataContext!;
    }

    [AvaloniaFact]
    public async Task A_saved_project_and_its_changed_copy_show_their_differences_in_the_compare_and_merge_viewers()
    {
        var opened = new List<Window>();
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        var root = await ValidationRunTests.LoadStudioWithNewProject("Compare");
        var work = SingleApp.Instance().CurrentWork;
        var diagram = DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLBDDDiagram).CreateNew(root.Id, "");
        Assert.True(work.TryGetMapSet(diagram.Id, out MapSetModel map));
        // A block drawn on the diagram: a click on the toolbox button, then on the canvas.
        var editor = new ModelingDesignViewModel();
        editor.InitData(diagram, false);
        new ModelingDesignView { DataContext = editor }.InitUI();
        editor.CurrentCanvas.Tag = "tb.bdd.Block";
        var shape = (IShape)editor.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(null, null, null, "Block", new Point(100, 100))).Single();
        Dispatcher.UIThread.RunJobs();
        Assert.True(work.TryGetDataItem(shape.BusinessID, out var engine));
        Assert.True(map.ElementModels.ContainsKey(shape.ID));
        // Saved, then saved as a copy that is changed: the saved file is the base of the comparison.
        Assert.True(DataStorageService.Instance().SaveProjectData());
        var saved = Path.Combine(Path.GetDirectoryName(DataStorageService.Instance().ModzipPath)!, "Saved" + Global.Suffix);
        File.Copy(DataStorageService.Instance().ModzipPath, saved);
        engine.Value = "Motor";
        var pump = ValidationRunTests.Create("Block", root.Id);
        shape.MoveTo(new Point(300, 200), true);
        Dispatcher.UIThread.RunJobs();

        var viewer = await WindowOf<CompareDifferenceViewerViewModel>(opened, () =>
            CompareProjectService.Instance().CompareProjectsAsync(DataStorageService.Instance().ExtractOnlyProjectInstance(saved), false));

        Assert.Equal(new[] { pump.Id }, viewer.DifferenceView.AddItems.Select(o => o.Id));
        Assert.Empty(viewer.DifferenceView.DeleteItems);
        var renamed = viewer.DifferenceView.ModifyItems.Single(o => o.Id == engine.Id);
        Assert.Equal(("Value", "Motor"), (renamed.DifferenceId.Single(), viewer.Properties.Single(p => p.Id == engine.Id).Properties.Single().Value as string));
        var moved = viewer.DifferenceView.ModifyItems.Single(o => o.Id == map.Id);
        Assert.Equal(ModifyType.MapModify, moved.ModifyState);
        Assert.Contains(viewer.DataSource, n => n.DataId == pump.Id && n.DifferentType == DifferentType.Add);

        // Double-clicking the changed diagram in the list opens the diagram comparer on both versions.
        CompareController.Instance().CompareOperate.OpenForm(moved.ModifiedItem,
            ((MapSetModel)moved.BaseItem).ElementModels.Values.ToList(), ((MapSetModel)moved.ModifiedItem).ElementModels.Values.ToList());
        Dispatcher.UIThread.RunJobs();
        var tab = (UcDifferenceMapViewModel)viewer.TabContainer.FindAllBaseChildForm(typeof(UcDifferenceMapViewModel)).Single();
        Assert.NotNull(tab.CurrentCanvas);
        Assert.True(tab.CurrentCanvas.IsChanged());
        var shown = (IShape)tab.CurrentCanvas.RightDgm.GetElement(shape.ID);
        Assert.Equal(tab.CurrentCanvas.Param.UpdateColor, shown.BorderPattern.LineColor);

        // 工程合并 of the saved project into the open one lists the same differences to choose from.
        var merge = await WindowOf<ProjectMergeViewerViewModel>(opened, () =>
            MergeProjectService.Instance().ProjectMergeAsync(DataStorageService.Instance().ExtractOnlyProjectInstance(saved), work.ProjectMode, false, false));

        // Two-way: the open project is the ancestor, so the saved one lacks the added block and has the old name and place.
        Assert.Equal(new[] { pump.Id }, merge.SourceView.DeleteItems.Select(o => o.Id));
        Assert.Equal(new[] { engine.Id, map.Id }.OrderBy(o => o), merge.SourceView.ModifyItems.Select(o => o.Id).OrderBy(o => o));
        Assert.Contains(merge.Properties, p => p.Id == engine.Id && p.Properties.Any(o => o.SchemaId == "Value" && o.IsSourceChange));
    }
}
