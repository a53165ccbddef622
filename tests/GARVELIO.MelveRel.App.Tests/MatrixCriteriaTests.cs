/*
 * Drives the dependency matrix's 关系 criteria editor through the M helpers. Criteria presses 关系,
 * waits for the editor dialog and returns it together with its 简单导航 page's view model. One test
 * turns 满足 off and 派生需求 on, confirms, refreshes and expects the matrix to show only the derive
 * relation it created. The other confirms the defaults, right-clicks an empty cell in a window
 * hosting the matrix view, runs 创建满足 from the context menu, then undoes it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.LogicalTree;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using M = GARVELIO.MelveRel.App.Tests.DependencyMatrixTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The matrix's 关系 "..." editor lists the relation kinds to pick, and a criterion picked there offers its
/// relation in an empty cell's menu.
/// </summary>
public class MatrixCriteriaTests
{
    /// <summary>关系 "...": the editor open on its 简单导航 page.</summary>
    private static async Task<(DependencyCriteriaManagerView Dialog, UcSimpleNavigationEditViewModel Page)> Criteria(MatrixViewModel vm)
    {
        M.Press(vm, "关系");
        var dialog = await M.Dialog<DependencyCriteriaManagerView>();
        // Single fails if the dialog holds zero or several simple-navigation views. Their
        // DataContext is cast straight to the page view model.
        return (dialog, (UcSimpleNavigationEditViewModel)dialog.GetVisualDescendants().OfType<UcSimpleNavigationEditView>().Single().DataContext!);
    }

    [AvaloniaFact]
    public async Task Picking_derive_requirement_in_the_criteria_editor_shows_the_derive_and_not_the_satisfies()
    {
        var (vm, matrix, _, _, r) = await M.Studio();
        // The derive relation from r[0] to r[2] is created first so its Id can be compared with
        // the one relation the matrix shows.
        var derive = DataCreationService.GetService<IRelationalDataCreation>("c.DeriveReqt").CreateNew(matrix.OwnerId, r[0].Id, r[2].Id);
        await M.PickType(vm, "行元素类型", "sysml.Block", "sysml.Requirement");

        var (dialog, page) = await Criteria(vm);
        // Materialized once so every lookup by caption below searches the same rows.
        var rows = page.DataGridRelationDataSource!.Cast<RelationLineItem>().ToList();
        foreach (var (caption, apply) in new[] { ("满足", "False"), ("派生需求", "True") })
        {
            // The row is selected first because RelationItemValueChanged takes no row; it acts on
            // the selection, with 应用 given as the strings False or True.
            page.SelectedRelationDataEntity = rows.Single(o => o.Caption == caption);
            page.RelationItemValueChanged("应用", apply);
        }
        M.Click(dialog, "确定");
        // Waits for the dialog to hide after 确定 before refreshing, so the refresh works with the
        // applied criteria.
        await SimulationMenusTests.Until(() => !dialog.IsVisible);
        M.Press(vm, "刷新");

        // Assert.Single fails if any satisfy relation still shows or if the derive relation is
        // missing.
        Assert.Equal(derive.Id, Assert.Single(vm.MelveRelMatrix.GetAllDataRelation()).ID);
    }

    [AvaloniaFact]
    public async Task With_the_picked_satisfy_criterion_an_empty_cell_s_menu_creates_a_satisfy_that_undo_removes()
    {
        var (vm, _, _, b, r) = await M.Studio();
        var (dialog, _) = await Criteria(vm);
        M.Click(dialog, "确定");
        await SimulationMenusTests.Until(() => !dialog.IsVisible);
        M.Press(vm, "刷新");

        // The matrix's view (the tab's, which the headless dock leaves unshown) in a window; a right click on the cell of
        // b[0] and r[1]: 创建满足.
        var window = new Window { Content = vm.MelveRelMatrix.FindLogicalAncestorOfType<MatrixView>(), Width = 1000, Height = 700 };
        window.Show();
        var row = vm.MelveRelMatrix.GetVerNodes().Single(n => n.ID == b[0].Id);
        var col = vm.MelveRelMatrix.GetHorNodes().Single(n => n.ID == r[1].Id);
        // Cell centre, e.g. a column at X 200 with width 80 gives 240, paired with the row's
        // vertical centre. The point is translated from matrix coordinates to window coordinates,
        // and the ! assumes the two visuals are connected.
        var point = vm.MelveRelMatrix.MatrixRegion.TranslatePoint(new Point(col.Rect.X + col.Rect.Width / 2, row.Rect.Y + row.Rect.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Right);
        window.MouseUp(point, MouseButton.Right);
        Dispatcher.UIThread.RunJobs();
        // The context menu is a private field, so it is read by reflection.
        var menu = (ContextMenu)typeof(MatrixViewModel).GetField("contextMenu", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(vm)!;
        menu.Items.OfType<MenuItem>().Single(m => (string)m.Header! == "创建满足").Command!.Execute(null);
        // Closing the menu and running jobs lets the new relation reach the matrix before the
        // Contains check.
        menu.Close();
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(vm.MelveRelMatrix.GetAllDataRelation(), o => (o.SrcID, o.TrgID) == (b[0].Id, r[1].Id));

        WholeCommandService.Instance().Undo();
        Dispatcher.UIThread.RunJobs();
        window.Close();
        // Counts Satisfy items across every business model after the undo; 2 is the count the undo
        // must leave.
        Assert.Equal(2, SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values.SelectMany(o => o.DataModels.Values).Count(o => o.SchemaId == "Satisfy".ToSchemaId()));
    }
}
