/*
 * Headless Avalonia tests for MatrixControl. Each test shows a window holding the control and
 * loads the same small row and column trees through ShowLoaded. The tests then check how flat node
 * lists become trees, relation lookup by cell, hit testing of a double click, moving and sorting
 * siblings, deletion, axis swapping and pen registration. Dispatcher.UIThread.RunJobs is called
 * after showing the window and after loading, so UI-thread work queued by those steps has run
 * before any assertion reads node state. Row and Col find a node by ID in the vertical or
 * horizontal node list.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using MelveRel.Controls.Matrix.Models;
using MelveRel.Controls.Matrix.Views;
using Xunit;

namespace MelveRel.Controls.Tests;

public class MatrixTests
{
    /// <summary>
    /// Rows: virtual group R with r0, r1 (r1 has r1a) and r2. Columns: virtual group C with c0, c1.
    /// Each row and column is 26 units; the cell region starts at (204, 204) in the window.
    /// </summary>
    private static (Window window, MatrixControl matrix) ShowLoaded()
    {
        var matrix = new MatrixControl();
        var window = new Window { Width = 800, Height = 600, Content = matrix };
        window.Show();
        // Runs the work queued by Show before any nodes are added.
        Dispatcher.UIThread.RunJobs();

        // The three-string form takes a parent ID, an ID and a name. The form ending in true makes
        // a virtual root whose first argument is its ID, since the axis-swap test finds C as a
        // node ID. r1a is listed before its parent r1, so parents are matched by ID, not by input
        // order.
        var rows = new[]
        {
            new MatrixTreeNode("R", "Rows", true),
            new MatrixTreeNode("R", "r0", "b row"),
            new MatrixTreeNode("r1", "r1a", "sub row"),
            new MatrixTreeNode("R", "r1", "c row"),
            new MatrixTreeNode("R", "r2", "a row"),
        };
        var cols = new[]
        {
            new MatrixTreeNode("C", "Columns", true),
            new MatrixTreeNode("C", "c0", "col 0"),
            new MatrixTreeNode("C", "c1", "col 1"),
        };
        // Rows and columns are loaded in one call, then the queued work is run again before any
        // test reads layout values such as Rect.
        matrix.AddMatrixTreeNode(rows, cols);
        Dispatcher.UIThread.RunJobs();
        return (window, matrix);
    }

    /// <summary>
    /// Single throws if the ID is missing or repeated, so every lookup also checks that IDs stay
    /// unique.
    /// </summary>
    private static MatrixTreeNode Row(MatrixControl m, string id) => m.GetVerNodes().Single(n => n.ID == id);
    private static MatrixTreeNode Col(MatrixControl m, string id) => m.GetHorNodes().Single(n => n.ID == id);

    [AvaloniaFact]
    public void Flat_node_lists_become_trees_by_parent_id()
    {
        var (_, matrix) = ShowLoaded();

        // R is the only top-level node of VerTree. Its direct children keep the order they were
        // given in, and r1a is left out of that level.
        var root = Assert.Single(matrix.VerTree.Nodes);
        Assert.Equal(new[] { "r0", "r1", "r2" }, root.Nodes.Select(n => n.ID));
        Assert.Same(Row(matrix, "r1"), Row(matrix, "r1a").Parent);
        Assert.Same(matrix.VerTree, Row(matrix, "r1a").Tree);
        // With true the walk goes depth-first, so r1a comes right after its parent r1. With false
        // it stops at the direct children.
        Assert.Equal(new[] { "r0", "r1", "r1a", "r2" }, root.GetChildNodes(true).Select(n => n.ID));
        Assert.Equal(new[] { "r0", "r1", "r2" }, root.GetChildNodes(false).Select(n => n.ID));
    }

    [AvaloniaFact]
    public void Cell_relations_match_in_either_direction()
    {
        var (_, matrix) = ShowLoaded();
        // Relation 2 names the column first and the row second, yet the lookup for (r2, c0) still
        // finds it.
        matrix.AddDataRelation(new[]
        {
            new DataRelation("1", "", "r0", "c0"),
            new DataRelation("2", "", "c0", "r2"),
            new DataRelation("3", "", "r0", "c1"),
        });

        Assert.Equal(new[] { "1" }, matrix.GetSelectedCellRelations(Row(matrix, "r0"), Col(matrix, "c0")).Select(r => r.ID));
        Assert.Equal(new[] { "2" }, matrix.GetSelectedCellRelations(Row(matrix, "r2"), Col(matrix, "c0")).Select(r => r.ID));
        // A cell with no relation gives an empty sequence, not null.
        Assert.Empty(matrix.GetSelectedCellRelations(Row(matrix, "r1"), Col(matrix, "c0")));
    }

    [AvaloniaFact]
    public void Double_clicking_a_cell_reports_its_row_and_column()
    {
        var (window, matrix) = ShowLoaded();
        HitTarget? target = null;
        matrix.DoubleClickedMatrix += t => target = t;

        // Row r0 is the second row, column c0 the second column.
        var pt = new Point(204 + 39, 204 + 39);
        // Two down/up pairs at the same point make the double click. The point 39 in from the
        // region edge lies in the second 26-unit band (26 to 52) on each axis.
        for (int i = 0; i < 2; i++)
        {
            window.MouseDown(pt, MouseButton.Left);
            window.MouseUp(pt, MouseButton.Left);
        }

        Assert.NotNull(target?.DataCell);
        Assert.Equal("r0", target!.DataCell!.RowNode.ID);
        Assert.Equal("c0", target.DataCell.ColNode.ID);
    }

    [AvaloniaFact]
    public void Moving_a_node_stays_among_its_siblings()
    {
        var (_, matrix) = ShowLoaded();
        var root = matrix.VerTree.Nodes[0];

        // MoveUp swaps r1 with the sibling above it, r0, so the order becomes r1, r0, r2.
        Row(matrix, "r1").MoveUp();
        Assert.Equal(new[] { "r1", "r0", "r2" }, root.Nodes.Select(n => n.ID));

        // r1 is now first among its siblings, so a second MoveUp changes nothing. Likewise,
        // MoveDown on the last sibling r2 leaves the order as it is.
        Row(matrix, "r1").MoveUp();
        Assert.Equal(new[] { "r1", "r0", "r2" }, root.Nodes.Select(n => n.ID));

        Row(matrix, "r2").MoveDown();
        Assert.Equal(new[] { "r1", "r0", "r2" }, root.Nodes.Select(n => n.ID));
        // The moved row is laid out in its new place.
        Assert.True(Row(matrix, "r1").Rect.Y < Row(matrix, "r0").Rect.Y);
    }

    [AvaloniaTheory]
    [InlineData(true, new[] { "r2", "r0", "r1" })]
    [InlineData(false, new[] { "r1", "r0", "r2" })]
    public void Sorting_orders_each_level_by_name(bool ascending, string[] expected)
    {
        var (_, matrix) = ShowLoaded();

        // The names are r0 "b row", r1 "c row" and r2 "a row". Ascending order a, b, c gives r2,
        // r0, r1, and descending gives r1, r0, r2.
        matrix.VerTree.Sort(ascending);

        Assert.Equal(expected, matrix.VerTree.Nodes[0].Nodes.Select(n => n.ID));
        // Sorting reorders siblings without moving r1a away from its parent.
        Assert.Same(Row(matrix, "r1"), Row(matrix, "r1a").Parent);
    }

    [AvaloniaFact]
    public void Deleting_a_node_removes_it_from_its_parent_and_the_tree()
    {
        var (_, matrix) = ShowLoaded();

        // DeletedNode takes a collection, so several nodes can be removed in one call.
        matrix.DeletedNode(new[] { Row(matrix, "r0") });

        Assert.Equal(new[] { "r1", "r2" }, matrix.VerTree.Nodes[0].Nodes.Select(n => n.ID));
        Assert.DoesNotContain(matrix.GetVerNodes(), n => n.ID == "r0");
    }

    [AvaloniaFact]
    public void Swapping_axes_moves_the_nodes_and_lays_them_out_for_the_other_tree()
    {
        var (_, matrix) = ShowLoaded();

        // After the swap, the vertical node list holds the former column nodes in order, root C
        // first.
        matrix.ChangeAxes();

        Assert.Equal(new[] { "C", "c0", "c1" }, matrix.GetVerNodes().Select(n => n.ID));
        var r1a = Assert.Single(matrix.GetHorNodes(), n => n.ID == "r1a");
        Assert.Same(matrix.HorTree, r1a.Tree);
        // Columns are one row height wide and run down to the header bottom.
        Assert.Equal(MatrixControl.Param.RowHeight, r1a.Rect.Width);
        // The swapped row r1a ends at the height of the header, and both trees store the header
        // size the control reports.
        Assert.Equal(matrix.GetHorTreeHeight(), r1a.Rect.Bottom);
        Assert.Equal(matrix.GetHorTreeHeight(), matrix.HorTree.Height);
        Assert.Equal(matrix.GetVerTreeWidth(), matrix.VerTree.Width);
    }

    [AvaloniaFact]
    public void Registering_a_dashed_relation_type_again_as_solid_draws_it_solid_in_the_new_color()
    {
        var (_, matrix) = ShowLoaded();

        // The first call passes false as a third argument; the second call leaves it out.
        matrix.AddRelationColor("t", Colors.Black, false);
        matrix.AddRelationColor("t", Colors.Red);

        var pen = matrix.MatrixRegion.GetPen("t", false);
        Assert.Equal(Colors.Red, ((ISolidColorBrush)pen.Brush!).Color);
        // A pen with no DashStyle draws solid, so the second registration replaced the dashed one.
        Assert.Null(pen.DashStyle);
    }
}
