using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A type picked in the 特性 form marks the project changed and is one 撤销 step.</summary>
public class FeatureFormTypePickTests
{
    /// <summary>After 保存, head's 类型 "..." › Real › 确定: the title reads *; 撤销 takes Real off head, 恢复 puts it back.</summary>
    [AvaloniaFact]
    public async Task A_type_picked_in_the_form_marks_the_project_and_is_one_undo_step()
    {
        var (head, grid) = await FeatureFormNameAndTypeTests.Begin("类型", true);
        var menu = new MenuViewModel();
        menu.SaveCommand.Execute().Subscribe();
        var main = (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;
        Assert.False(main.Title.EndsWith(" *"));
        await SysmlLibraryTypeBeforeDiagramTests.PickReal(grid, "...");
        string? Type() => ExtendMethodService.TryGetDataProperty(head, "type", out var type) ? type.Value : null;
        await SimulationMenusTests.Until(() => Type() != null);
        Assert.EndsWith(" *", main.Title);

        menu.UndoCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        Assert.True(string.IsNullOrEmpty(Type()));
        menu.RedoCommand.Execute().Subscribe();
        Assert.Equal("5eca90b6-09a5-0d98-49fe-b11656942fe2", Type());
    }
}
