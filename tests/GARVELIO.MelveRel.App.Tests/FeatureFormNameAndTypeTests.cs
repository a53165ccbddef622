using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;
using GARVELIO.MelveRel.PubControl.Views;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A name typed in the 特性 form relabels the tree in one 撤销 step; the 类型 picker lists each element once.</summary>
public class FeatureFormNameAndTypeTests
{
    /// <summary>Pump › 属性 › 特性 with its value property head, after a 模块定义图 (it brings in the SysML library) or with none:
    /// the cell of this column begun; head and the grid.</summary>
    internal static async Task<(DataItem Head, DataGrid Grid)> Begin(string column, bool diagram)
    {
        Application.Current!.Styles.Add(new StyleInclude(new Uri("avares://GARVELIO.MelveRel.App.Tests/")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
        var root = await T.Start();
        if (diagram) T.NewView(root, DiagramKindsTests.Bdd);
        var pump = T.Create(root, "模块");
        var head = T.Create(pump, "值属性");
        head.Value = "head";
        return (head, await Form(pump, column));
    }

    /// <summary>The block's 属性 › 特性 form opened, its first row's cell of this column begun.</summary>
    internal static async Task<DataGrid> Form(DataItem block, string column)
    {
        T.MenuOf(block, "属性").Command!.Execute(null);
        var form = await DependencyMatrixTests.Dialog<PropertyGroupView>();
        Dispatcher.UIThread.RunJobs();
        form.ViewModel!.CurrentViewModel.SelectedPropertyItem = form.ViewModel.CurrentViewModel.PropertyGroups.Single(g => g.Caption == PropertyGroupConst.Attributes);
        Dispatcher.UIThread.RunJobs();
        var grid = form.GetVisualDescendants().OfType<UcAttributesView>().Single().FindControl<DataGrid>("dataGrid_Attribute")!;
        grid.SelectedIndex = 0;
        grid.CurrentColumn = grid.Columns.Single(c => (string)c.Header! == column);
        Assert.True(grid.BeginEdit());
        Dispatcher.UIThread.RunJobs();
        return grid;
    }

    /// <summary>After a 模块定义图: the cell of this column begun, its editor.</summary>
    private static async Task<(DataItem Head, Control Editor)> Edit(string column)
    {
        var (head, grid) = await Begin(column, true);
        return (head, grid.GetVisualDescendants().OfType<Control>().First(c => c is TextBox { Name: "txt_Name" } || c is Button { Content: "..." }));
    }

    /// <summary>head renamed lift in the form's 元素名 cell: the tree reads lift at once; 撤销 gives head back, 恢复 lift.</summary>
    [AvaloniaFact]
    public async Task A_name_typed_in_the_form_relabels_the_tree_in_one_undo_step()
    {
        var (head, box) = await Edit("元素名");
        ((TextBox)box).Text = "lift";
        box.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
        string Label() => ProductTreeServiceProxyer.Instance().GetTreeListAllDataSource("Central").Single(o => o.DataId == head.Id).Name;
        Assert.StartsWith("lift", Label());
        var menu = new MenuViewModel();
        menu.UndoCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("head", head.Value);
        Assert.StartsWith("head", Label());
        menu.RedoCommand.Execute().Subscribe();
        Assert.Equal("lift", head.Value);
    }

    /// <summary>head's 类型 "...": its list holds each element once, VerdictKind among them.</summary>
    [AvaloniaFact]
    public async Task The_type_picker_lists_each_element_once()
    {
        var (_, button) = await Edit("类型");
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var dialog = await DependencyMatrixTests.Dialog<ProjectTreeSingleSelectionView>();
        await SimulationMenusTests.Until(() => dialog.ViewModel!.ListDataSource.Any(n => n.Name == "VerdictKind"));
        var ids = dialog.ViewModel!.ListDataSource.Select(n => n.DataId).ToList();
        Assert.Contains(dialog.ViewModel.ListDataSource, n => n.Name == "VerdictKind");
        Assert.Equal(ids.Distinct(), ids);
        DependencyMatrixTests.Click(dialog, "取消");
    }
}
