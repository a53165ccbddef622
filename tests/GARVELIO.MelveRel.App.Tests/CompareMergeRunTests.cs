using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.CompareProjects;
using GARVELIO.MelveRel.UI.CompareProjects.ViewModels;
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
    public async Task A_saved_project_and_its_changed_copy_show_their_differences_in_the_compare_viewer()
    {
        var opened = new List<Window>();
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        var root = await ValidationRunTests.LoadStudioWithNewProject("Compare");
        var work = SingleApp.Instance().CurrentWork;
        // The 校验结果 panel and status bar of the main view, which validation and saving write to.
        _ = new GARVELIO.MelveRel.UI.ViewModels.ModelValidationViewModel();
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        var engine = ValidationRunTests.Create("Block", root.Id);
        Assert.True(work.TryGetMapSet(DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLBDDDiagram).CreateNew(root.Id, "").Id, out MapSetModel diagram));
        // Saved, then saved as a copy that is changed: the saved file is the base of the comparison.
        Assert.True(DataStorageService.Instance().SaveProjectData());
        var saved = Path.Combine(Path.GetDirectoryName(DataStorageService.Instance().ModzipPath)!, "Saved" + Global.Suffix);
        File.Copy(DataStorageService.Instance().ModzipPath, saved);
        engine.Value = "Motor";
        var pump = ValidationRunTests.Create("Block", root.Id);
        diagram.Value = "结构";

        var viewer = await WindowOf<CompareDifferenceViewerViewModel>(opened, () =>
            CompareProjectService.Instance().CompareProjectsAsync(DataStorageService.Instance().ExtractOnlyProjectInstance(saved), false));

        Assert.Equal(new[] { pump.Id }, viewer.DifferenceView.AddItems.Select(o => o.Id));
        Assert.Empty(viewer.DifferenceView.DeleteItems);
        var renamed = viewer.DifferenceView.ModifyItems.Single(o => o.Id == engine.Id);
        Assert.Equal(("Value", "Motor"), (renamed.DifferenceId.Single(), viewer.Properties.Single(p => p.Id == engine.Id).Properties.Single().Value as string));
        Assert.Contains(viewer.DifferenceView.ModifyItems, o => o.Id == diagram.Id);
        Assert.Contains(viewer.DataSource, n => n.DataId == pump.Id && n.DifferentType == DifferentType.Add);
    }
}
