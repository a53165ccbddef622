using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>With Pump's head in a project with no diagram, so it does not use the SysML library yet, the 特性 form's 类型 and 元素值 pickers set a type of the shipped SysML library before any diagram brings it in.</summary>
public class SysmlLibraryTypeBeforeDiagramTests
{
    private const string SysmlReal = "5eca90b6-09a5-0d98-49fe-b11656942fe2";

    /// <summary>The cell editor's button of this text clicked, then Real picked in the picker it opens and 确定.</summary>
    internal static async Task PickReal(DataGrid grid, string button)
    {
        grid.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == button && b.IsVisible).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var dialog = await DependencyMatrixTests.Dialog<ProjectTreeSingleSelectionView>();
        await SimulationMenusTests.Until(() => dialog.ViewModel!.ListDataSource.Any(n => n.DataId == SysmlReal));
        dialog.ViewModel!.SelectedEntity = dialog.ViewModel.ListDataSource.First(n => n.DataId == SysmlReal);
        DependencyMatrixTests.Click(dialog, "确定");
    }

    private static string Label(DataItem item) => ProductTreeServiceProxyer.Instance().GetTreeListAllDataSource("Central").Single(o => o.DataId == item.Id).Name;

    /// <summary>head's 类型 "..." › Real › 确定: the tree reads head : Real[1] at once, and head keeps Real after 保存/关闭/打开.</summary>
    [AvaloniaFact]
    public async Task Real_picked_as_the_type_before_any_diagram_is_set_and_kept()
    {
        var (head, grid) = await FeatureFormNameAndTypeTests.Begin("类型", false);
        await PickReal(grid, "...");
        string? Type() => ExtendMethodService.TryGetDataProperty(head, "type", out var type) ? type.Value : null;
        await SimulationMenusTests.Until(() => Type() == SysmlReal);
        Assert.Equal("head : Real[1]", Label(head));

        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(head.Id, out head));
        Assert.Equal(SysmlReal, Type());
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(SysmlReal, out _));
    }

    /// <summary>head's 默认值 › 值规约 › 元素值, its "..." › Real › 确定: the tree reads head's default value Real.</summary>
    [AvaloniaFact]
    public async Task Real_picked_as_an_element_value_before_any_diagram_is_shown()
    {
        var (head, grid) = await FeatureFormNameAndTypeTests.Begin("默认值", false);
        ContextMenu? menu = null;
        using (ContextMenu.OpenedEvent.AddClassHandler<ContextMenu>((m, _) => menu = m))
            grid.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == ">").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        menu!.Items.OfType<MenuItem>().Single().Items.OfType<MenuItem>().Single(m => (string?)m.Header == "元素值").Command!.Execute(null);
        menu.Close();
        Dispatcher.UIThread.RunJobs();
        await PickReal(grid, "...");
        await SimulationMenusTests.Until(() => Label(head).EndsWith("= Real"));
        Assert.EndsWith("= Real", Label(head));
    }
}
