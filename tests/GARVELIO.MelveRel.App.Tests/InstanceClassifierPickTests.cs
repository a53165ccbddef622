/*
 * A single headless test sets an instance's classifier through the docked property grid. It
 * creates block Pump and instance p1 in the tree and selects p1, then starts editing the grid's
 * classifier cell and clicks its "..." button. In the tree picker dialog that opens it adds Pump
 * and confirms with 确定. Finally it checks both the stored classifier property and the row's
 * display text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.PubControl.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>An instance's 分类器 row opens the tree picker, so an 实例 made in the tree is typed by a block.</summary>
public class InstanceClassifierPickTests
{
    /// <summary>Block Pump, 实例 p1 made in the tree and clicked; the docked grid's 所有 › 分类器 cell edited, its "..." › 选择分类器
    /// lists Pump; Pump picked, 确定: p1's classifier is Pump and the row reads Pump.</summary>
    [AvaloniaFact]
    public async Task An_instances_classifier_row_picks_a_block_from_the_tree()
    {
        // The Dock and DataGrid Fluent themes are added so the docked PropertyView and its
        // DataGrid get templates, which the visual-tree searches below depend on.
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        Application.Current!.Styles.Add(new StyleInclude(new Uri("avares://GARVELIO.MelveRel.App.Tests/")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
        var root = await T.Start();
        var pump = T.Create(root, "模块");
        pump.Value = "Pump";
        var p1 = T.Create(root, "实例");
        T.Click(p1.Id);
        var panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        // With visibility 所有 the classifier row is part of the data source, so Row can find it.
        panel.PropertyTab.Visibility = "所有";
        Dispatcher.UIThread.RunJobs();
        // A local function, so the row is looked up again at the end, after the pick.
        GridEditor Row() => panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "classifier");
        var grid = T.window.GetVisualDescendants().OfType<PropertyView>().Single().FindControl<DataGrid>("dataGrid")!;
        grid.SelectedItem = Row();
        // Column 1 is made current so BeginEdit opens that cell's editor, whose "..." button is
        // clicked next.
        grid.CurrentColumn = grid.Columns[1];
        grid.ScrollIntoView(grid.SelectedItem, grid.CurrentColumn);
        Dispatcher.UIThread.RunJobs();
        Assert.True(grid.BeginEdit());
        Dispatcher.UIThread.RunJobs();

        // Single requires exactly one "..." button inside the grid once editing has begun.
        grid.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "...").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var pick = await DependencyMatrixTests.Dialog<ProjectTreeMultiSelectionView>();
        Assert.Equal("选择分类器", pick.Title);
        var tree = pick.ViewModel!.SingleSelectionVM;
        // Selection is set only after the tree has loaded nodes; set earlier, the node would not
        // yet be in the source.
        await T.Until(() => tree.TreeDataSource.Count > 0);
        tree.SelectedEntity = TreeListDataCacheService.Instance().TreeListAllDataSource.Single(n => n.DataId == pump.Id);
        pick.ViewModel.AddCommand.Execute().Subscribe();
        DependencyMatrixTests.Click(pick, "确定");
        // Polls until p1's classifier holds Pump's Id, then the assertions read it again along
        // with the row's label.
        await T.Until(() => SingleApp.Instance().CurrentWork.TryGetDataProperty(p1, "classifier", out var c) && c.Value == pump.Id);

        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(p1, "classifier", out var classifier));
        Assert.Equal(pump.Id, classifier!.Value);
        Assert.Equal("Pump", Assert.Single(Row().DisplayValue).Text);
    }
}
