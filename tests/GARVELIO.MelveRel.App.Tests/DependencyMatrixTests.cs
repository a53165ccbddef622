/*
 * Drives the dependency matrix in the headless studio. Studio builds two blocks, three
 * requirements (the second inside a package) and two satisfy relations, then opens a dependency
 * matrix on them. Press, Dialog, Click and PickType work the matrix's buttons and the dialogs they
 * open, and each flushes the UI dispatcher so later reads see the result. Rows and Cols turn the
 * matrix's non-virtual nodes into sorted, joined id strings, so expected sets can be compared
 * without regard to order. The tests check type and scope picking, kept settings after save and
 * reopen, row/column swap with undo, the relation filters and the legend colour after a deletion.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The dependency matrix's toolbar and criteria "..." buttons reach their handlers, and "With relations"
/// counts a relation for the row and the column it joins, in a matrix of blocks × requirements with two 满足.
/// </summary>
public class DependencyMatrixTests
{
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;

    /// <summary>The studio with blocks b1, b2, requirements r1, r2 (in a package), r3, satisfies b1 → r1 and b2 → r2, and the matrix open in its tab.</summary>
    internal static async Task<(MatrixViewModel Vm, DataItem Matrix, DataItem Package, DataItem[] B, DataItem[] R)> Studio()
    {
        var root = await T.Start();
        var package = T.Create(root, "包");
        DataItem[] b = { T.Create(root, "模块"), T.Create(root, "模块") };
        // r[1] is the only requirement in the package, so the scope test later expects it alone as
        // a row.
        DataItem[] r = { T.Create(root, "需求"), T.Create(package, "需求"), T.Create(root, "需求") };
        // With i at 0 and 1, this makes b1 → r1 and b2 → r2, both owned by the root; r3 is left
        // without a relation, and the "Row without relations" test relies on that.
        for (var i = 0; i < 2; i++) DataCreationService.GetService<IRelationalDataCreation>("c.Satisfy").CreateNew(root.Id, b[i].Id, r[i].Id);
        var matrix = T.NewView(root, TableMatrixTests.DependencyMatrix);
        return (Opened(matrix), matrix, package, b, r);
    }

    internal static MatrixViewModel Opened(DataItem matrix)
    {
        // Running the jobs lets the tab be created before it is looked up; IsType fails the test
        // if the form found is not a MatrixViewModel.
        Main.OpenForm(matrix);
        Dispatcher.UIThread.RunJobs();
        return Assert.IsType<MatrixViewModel>(Main.TabContainer.FindBaseChildForm(matrix.Id));
    }

    /// <summary>The matrix's button with this tip, or the "..." beside this label, pressed.</summary>
    internal static void Press(MatrixViewModel vm, string name)
    {
        // The search starts from this matrix's own view, so only its buttons are candidates.
        var view = vm.MelveRelMatrix.FindLogicalAncestorOfType<MatrixView>()!;
        // A button matches by its tooltip, or by being in a Grid whose first TextBlock reads the
        // name plus a colon (for "行范围", the label "行范围:"). Single fails on no match or on two.
        var button = view.GetLogicalDescendants().OfType<Button>().Single(b => ToolTip.GetTip(b) as string == name
            || (b.Parent as Grid)?.Children.OfType<TextBlock>().FirstOrDefault()?.Text == name + ":");
        // The name is the assertion's message, so a disabled command reports which button it was.
        Assert.True(button.Command!.CanExecute(null), name);
        button.Command.Execute(null);
        Dispatcher.UIThread.RunJobs();
    }

    internal static async Task<W> Dialog<W>() where W : Window
    {
        // Dialogs may open after a delay, so this polls for an owned window of type W; Single then
        // requires exactly one.
        await SimulationMenusTests.Until(() => T.window.OwnedWindows.OfType<W>().Any());
        return T.window.OwnedWindows.OfType<W>().Single();
    }

    /// <summary>
    /// Raising ClickEvent runs the button's click handling as a real click would, rather than only
    /// its command.
    /// </summary>
    internal static void Click(Window dialog, string text) =>
        dialog.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == text).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>行/列元素类型 "...": the picked kinds checked, the others unchecked, 确定.</summary>
    internal static async Task PickType(MatrixViewModel vm, string label, params string[] kinds)
    {
        Press(vm, label);
        var dialog = await Dialog<ElementTypeMultiSelectionView>();
        // Walks the kind tree one level at a time, from the roots down to the first empty level.
        // Virtual nodes are skipped; every other node is checked only if its id is among the
        // kinds, which also clears kinds checked before.
        for (var level = dialog.ViewModel!.UcCheckTreeViewModel.TreeDataSource.ToList(); level.Count > 0; level = level.SelectMany(n => n.SubNodes).ToList())
            level.Where(n => !n.VirtualNode).ToList().ForEach(n => n.IsChecked = kinds.Contains(n.Id));
        Click(dialog, "确定");
        // The picked kinds are taken only once the dialog has closed.
        await SimulationMenusTests.Until(() => !dialog.IsVisible);
    }

    /// <summary>
    /// Virtual nodes are left out. Ids are sorted before joining, so ids "x" and "a" give "a;x" in
    /// either order.
    /// </summary>
    private static string Rows(MatrixViewModel vm) => Ids(vm.MelveRelMatrix.GetVerNodes().Where(n => !n.IsVirtualNode).Select(n => n.ID));
    private static string Cols(MatrixViewModel vm) => Ids(vm.MelveRelMatrix.GetHorNodes().Where(n => !n.IsVirtualNode).Select(n => n.ID));
    private static string Ids(IEnumerable<string> ids) => string.Join(";", ids.OrderBy(o => o));
    private static string Ids(params DataItem[] items) => Ids(items.Select(o => o.Id));

    [AvaloniaFact]
    public async Task The_type_scope_and_criteria_buttons_and_refresh_make_requirements_by_blocks_kept_after_save_and_open()
    {
        var (vm, matrix, package, b, r) = await Studio();
        Assert.Equal(Ids(b), Rows(vm));

        await PickType(vm, "行元素类型", "sysml.Requirement");
        await PickType(vm, "列元素类型", "sysml.Block");
        Press(vm, "刷新");
        // After picking requirements for rows and blocks for columns and refreshing, the rows are
        // r1–r3 and the columns b1, b2; the two satisfy relations are still counted.
        Assert.Equal((Ids(r), Ids(b)), (Rows(vm), Cols(vm)));
        Assert.Equal(2, vm.MelveRelMatrix.GetAllDataRelation().Length);

        // 行范围 "...": the package added, 确定.
        Press(vm, "行范围");
        var scope = await Dialog<ProjectTreeMultiSelectionView>();
        var tree = scope.ViewModel!.SingleSelectionVM;
        await SimulationMenusTests.Until(() => tree.TreeDataSource.Count > 0);
        // The package's entry from the tree cache is selected, and AddCommand puts it in the scope
        // before 确定.
        tree.SelectedEntity = TreeListDataCacheService.Instance().TreeListAllDataSource.Single(n => n.DataId == package.Id);
        scope.ViewModel.AddCommand.Execute().Subscribe();
        Click(scope, "确定");
        await SimulationMenusTests.Until(() => !scope.IsVisible);
        Press(vm, "刷新");
        // With the package as the row scope, only r2 (r[1]) remains.
        Assert.Equal(Ids(r[1]), Rows(vm));

        // 关系 "...": the criteria editor, with the matrix's 满足.
        Press(vm, "关系");
        var criteria = await Dialog<DependencyCriteriaManagerView>();
        Assert.NotEmpty(criteria.ViewModel!.CallExpressionDatas);
        Click(criteria, "取消");

        // 隐藏设置, 保存, the project closed and opened again, the matrix opened: the rows are still the package's
        // requirement, the criteria area hidden, and 显示设置 shows all its rows.
        Press(vm, "隐藏设置");
        // Saving goes through the main menu's view model, as the studio's 保存 does.
        var menu = (MenuViewModel)T.window.GetVisualDescendants().OfType<MenuView>().Single().DataContext!;
        menu.SaveCommand.Execute().Subscribe();
        // The steps after this are in order: close, clear the tree, open the saved file, set the
        // project mode to Local and reload the tree, and only then look up the matrix.
        var path = DataStorageService.Instance().ProjectInstance.ProjectService.FilePath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        DataStorageService.Instance().ResetProjectMode(ProjectMode.Local);
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        // The matrix is fetched again by id from the reopened work before it is opened.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(matrix.Id, out var reopened));
        vm = Opened(reopened);
        // The row type, the row scope and the hidden criteria head are expected to survive the
        // save and reopen.
        Assert.Equal((Ids(r[1]), Ids(b), "Requirement;", false), (Rows(vm), Cols(vm), vm.RowElementType, vm.IsVisibleHead));
        Press(vm, "显示设置");
        Assert.True(vm.IsVisibleHead && vm.IsVisibleType && vm.IsVisibleRange && vm.IsVisibleDependencyCriteria);
    }

    [AvaloniaFact]
    public async Task The_toolbar_swaps_rows_and_columns_undoes_the_swap_removes_a_row_from_the_view_hides_and_shows_the_criteria_and_locates_the_matrix()
    {
        var (vm, matrix, _, b, r) = await Studio();

        Press(vm, "行列转换");
        Assert.Equal((Ids(r), Ids(b)), (Rows(vm), Cols(vm)));
        var menu = (MenuViewModel)T.window.GetVisualDescendants().OfType<MenuView>().Single().DataContext!;
        // Undo runs through the main menu; the dispatcher flush lets the matrix redraw before rows
        // and columns are read.
        menu.UndoCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        Assert.Equal((Ids(b), Ids(r)), (Rows(vm), Cols(vm)));

        // 从视图删除 on a selected row: it stays out after 刷新.
        vm.MelveRelMatrix.GetVerNodes().Single(n => n.ID == b[0].Id).IsSelected = true;
        // The removed row must still be absent after 刷新, so the removal is kept by the view and
        // not only on screen.
        Press(vm, "从视图删除");
        Press(vm, "刷新");
        Assert.Equal(Ids(b[1]), Rows(vm));

        Press(vm, "隐藏设置");
        // Hiding the settings is also written to the matrix's suppressCriteriaArea property, as
        // the text "True" or "False".
        Assert.Equal((false, true, "True"), (vm.IsVisibleHead, vm.IsShowSet, Property(matrix, "suppressCriteriaArea")));
        Press(vm, "显示设置");
        Assert.Equal((true, false, "False"), (vm.IsVisibleHead, vm.IsShowSet, Property(matrix, "suppressCriteriaArea")));

        Press(vm, "在全部模型中定位");
        var tree = (CentralTreeViewModel)T.window.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;
        Assert.Equal(matrix.Id, tree.FocusedNodeEntity?.DataId);
    }

    [AvaloniaFact]
    public async Task With_relations_keeps_the_requirement_rows_a_satisfy_joins_and_row_without_relations_keeps_the_other()
    {
        var (vm, _, _, b, r) = await Studio();
        Press(vm, "行列转换");
        // The show-type combo is found by name in the matrix view; the swap earlier makes
        // requirements the rows.
        var show = vm.MelveRelMatrix.FindLogicalAncestorOfType<MatrixView>()!.FindControl<ComboBox>("Combox_ShowType")!;

        show.SelectedItem = "With relations";
        Press(vm, "刷新");
        // With relations keeps r1 and r2, the requirements a satisfy joins; r3 drops out.
        Assert.Equal((Ids(r[0], r[1]), Ids(b)), (Rows(vm), Cols(vm)));

        show.SelectedItem = "Row without relations";
        Press(vm, "刷新");
        // Row without relations keeps only r3, the one requirement no satisfy joins.
        Assert.Equal((Ids(r[2]), Ids(b)), (Rows(vm), Cols(vm)));
    }

    [AvaloniaFact]
    public async Task Deleting_one_satisfy_from_its_cell_keeps_the_legend_colour_of_the_other()
    {
        var (vm, _, _, _, _) = await Studio();
        var relations = vm.MelveRelMatrix.GetAllDataRelation();
        // The colour is read before the deletion, so the later comparison shows the deletion did
        // not change it.
        var colour = Colour(vm, relations[1].RelationType);

        // OnDeleteRelation is not public, so it is called through reflection with the first
        // relation.
        typeof(MatrixViewModel).GetMethod("OnDeleteRelation", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
            .Invoke(vm, new object[] { relations[0] });

        Assert.Equal(relations[1].ID, Assert.Single(vm.MelveRelMatrix.GetAllDataRelation()).ID);
        Assert.Equal(colour, Colour(vm, relations[1].RelationType));
    }

    /// <summary>
    /// The pen's brush is cast to a solid colour brush; the cast fails the test for any other
    /// brush.
    /// </summary>
    private static Avalonia.Media.Color Colour(MatrixViewModel vm, string relationType) =>
        ((Avalonia.Media.ISolidColorBrush)vm.MelveRelMatrix.MatrixRegion.GetPen(relationType, true).Brush!).Color;

    /// <summary>
    /// Gives null when the item has no property of that name.
    /// </summary>
    private static string? Property(DataItem item, string name) =>
        SingleApp.Instance().CurrentWork.TryGetDataProperty(item, name, out var property) ? property.Value : null;
}
