/*
 * Builds a project with a block that holds a value property in the headless app, saves it, closes
 * it and opens the saved file again. It then opens the type picker from the block's feature form
 * and waits until the SysML library's Real shows up in its list. Helpers from other test classes
 * create the elements, find the form row, catch the dialog and poll until a condition holds.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.PubControl.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>After 打开 of a project that references no SysML_Profile, the 类型 picker still lists the shipped SysML library.</summary>
public class OpenedProjectSysmlLibraryTests
{
    /// <summary>Pump with a value property, 保存, 关闭, 打开; Pump › 属性 › 特性, the value property's 类型 "...": the picker lists Real.</summary>
    [AvaloniaFact]
    public async Task The_type_picker_of_an_opened_project_lists_the_SysML_library()
    {
        // Adds the DataGrid Fluent theme to the application styles before the feature form is
        // built, because that form shows its rows in a grid.
        Application.Current!.Styles.Add(new StyleInclude(new Uri("avares://GARVELIO.MelveRel.App.Tests/")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
        var pump = T.Create(await T.Start(), "模块");
        T.Create(pump, "值属性");
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        // The path is read after 保存 so that this same file can be reopened below.
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        await GlobalInterfaceController.Instance().MainFuncOperate.OpenProject(path);
        // After reopening, the block is looked up again by its id, and pump is replaced by the
        // reloaded instance that the form is built from.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(pump.Id, out pump));

        var grid = await FeatureFormNameAndTypeTests.Form(pump!, "类型");
        grid.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "..." && b.IsVisible).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var dialog = await DependencyMatrixTests.Dialog<ProjectTreeSingleSelectionView>();
        // The list may fill after the dialog appears, so the test polls first and only then
        // asserts that there is exactly one Real.
        await SimulationMenusTests.Until(() => dialog.ViewModel!.ListDataSource.Any(n => n.Name == "Real"));
        Assert.Single(dialog.ViewModel!.ListDataSource, n => n.Name == "Real");
        DependencyMatrixTests.Click(dialog, "取消");
    }
}
