/*
 * Headless tests for the Gantt control. GanttPliot joins a TableGrid, which holds rows and
 * columns, with a MapBar, which places bars on a time scale. ShowLoaded builds a parent row and a
 * child row with matching parent and child bars. The tests check tree linking, selection carried
 * across both halves by mouse, cascading delete with its events, the cell editor's commit rules
 * and row indexing. They also cover the time scale's day rounding and the point-on-segment hit
 * test.
 */
using Xunit;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelveRel.Controls.GanttChart;
using MelveRel.Controls.GanttChart.Common;

namespace MelveRel.Controls.Tests;

public class GanttChartTests
{
    /// <summary>
    /// Bar times and the scale are given as day offsets from Start.
    /// </summary>
    private static readonly DateTime Start = new DateTime(2024, 1, 1);

    /// <summary>
    /// A parent row "p" with one child "c", the bars linked the same way, laid out in a window.
    /// Table rows start below the 60-unit map header, 30 units each: p at 60..90, c at 90..120.
    /// </summary>
    private static (Window window, GanttPliot pliot) ShowLoaded()
    {
        var pliot = new GanttPliot();
        var window = new Window { Width = 800, Height = 400, Content = pliot };
        window.Show();

        var name = pliot.CreateColumn("Name", typeof(string));
        name.IsMain = true;
        // Count is typed int, so the cell editor must parse text as an integer.
        var count = pliot.CreateColumn("Count", typeof(int));
        pliot.AddColumn(new[] { name, count });

        // p has a null parent id and c names p, so c nests under p. The bars repeat the same link
        // through their third argument.
        var p = pliot.CreateRow("p", null);
        p.AddValue("parent", 1);
        var c = pliot.CreateRow("c", "p");
        c.AddValue("child", 2);

        var barP = new GanttBar("p", "p", null, "parent");
        barP.Items.Add(new GanttBarItem("p", "p", "parent", Start.AddDays(1), Start.AddDays(9)));
        var barC = new GanttBar("c", "c", "p", "child");
        barC.Items.Add(new GanttBarItem("c", "c", "child", Start.AddDays(4), Start.AddDays(5)));

        // The scale spans 30 days from Start, enough for both bars.
        pliot.SetStartStopTime(Start, Start.AddDays(30));
        pliot.AddRow(new[] { p, c });
        pliot.AddBars(new[] { barP, barC });
        // One dispatcher pass lays the window out before the tests measure or click.
        Dispatcher.UIThread.RunJobs();
        return (window, pliot);
    }

    [AvaloniaFact]
    public void Rows_and_bars_are_linked_into_trees_by_parent_id()
    {
        var (_, pliot) = ShowLoaded();

        // Only p sits at the root, and GetAllRows flattens the tree parent first, then child.
        var root = Assert.Single(pliot.TableGrid.Table.Rows);
        Assert.Equal("p", root.ID);
        Assert.Equal(new[] { "p", "c" }, pliot.TableGrid.GetAllRows().Select(r => r.ID));
        Assert.Equal("p", pliot.TableGrid.GetAllRows()[1].PID);

        Assert.Equal(new[] { "p", "c" }, pliot.MapBar.AllBars.Select(b => b.ID));
        var child = Assert.Single(pliot.MapBar.AllBars[0].Bars);
        // Each bar item's Owner refers back to the bar that holds it.
        Assert.Same(child, child.Items[0].Owner);
    }

    [AvaloniaFact]
    public void A_bar_with_an_empty_parent_id_is_shown_as_a_root_row()
    {
        var (_, pliot) = ShowLoaded();
        // An empty parent id is treated like null, so q becomes a root entry instead of searching
        // for a parent.
        var bar = new GanttBar("q", "q", "", "other");
        bar.Items.Add(new GanttBarItem("q", "q", "other", Start.AddDays(2), Start.AddDays(3)));

        pliot.AddBars(new[] { bar });

        // The asserted height is the one reached once q is laid out as a row of its own.
        Assert.Equal(pliot.MapBar.Param.RowHeight + pliot.MapBar.Param.HeaderRowHeight * 3, pliot.MapBar.Height);
    }

    [AvaloniaFact]
    public void Selecting_a_row_in_either_half_selects_it_in_the_other()
    {
        var (window, pliot) = ShowLoaded();

        // Table side: the "Count" cell of row c.
        window.MouseDown(new Point(150, 105), MouseButton.Left);
        // A press and release at the same point act as a click. y 105 falls in row c, which spans
        // 90 to 120.
        window.MouseUp(new Point(150, 105), MouseButton.Left);
        Assert.Equal("c", pliot.TableGrid.GetSelectedID());
        // The map reads the same id, showing that a table selection carries over to the map.
        Assert.Equal("c", pliot.MapBar.GetSelectedID());

        // Map side: row p, away from its bar (the map starts at x 304, day 1..9 is 50..450).
        window.MouseDown(new Point(304 + 480, 75), MouseButton.Left);
        // Map-relative x 480 is past the bar's end at 450, and y 75 falls in row p, so the click
        // hits the row, not the bar.
        window.MouseUp(new Point(304 + 480, 75), MouseButton.Left);
        Assert.Equal("p", pliot.MapBar.GetSelectedID());
        Assert.Equal("p", pliot.TableGrid.GetSelectedID());
    }

    [AvaloniaFact]
    public void Deleting_a_row_removes_it_and_its_children_from_table_and_map()
    {
        var (_, pliot) = ShowLoaded();
        GanttBar[]? deletedBars = null;
        GanttRow[]? deletedRows = null;
        // Both handlers capture what the delete events report.
        pliot.MapBar.DeletedBars += bars => deletedBars = bars;
        pliot.TableGrid.DeletedGanttRows += rows => deletedRows = rows;

        // Deleting p cascades to c. Both the row and bar events list the parent before the child.
        pliot.DeletedRow("p");

        Assert.Empty(pliot.TableGrid.Table.Rows);
        Assert.Empty(pliot.MapBar.AllBars);
        Assert.Equal(new[] { "p", "c" }, deletedRows!.Select(r => r.ID));
        Assert.Equal(new[] { "p", "c" }, deletedBars!.Select(b => b.ID));
    }

    [AvaloniaFact]
    public void Deleting_a_child_row_drops_it_from_all_rows()
    {
        var (_, pliot) = ShowLoaded();

        // Removing only the child leaves the parent in place in the flattened list.
        pliot.DeletedRow("c");

        Assert.Equal(new[] { "p" }, pliot.TableGrid.GetAllRows().Select(r => r.ID));
    }

    [AvaloniaFact]
    public void Cell_editor_writes_the_typed_value_back_and_reports_the_cell()
    {
        var (_, pliot) = ShowLoaded();
        GanttCell? changed = null;
        pliot.TableGrid.CellValueChanged += cell => changed = cell;
        var count = pliot.TableGrid.GetAllColumns()[1];
        var row = pliot.TableGrid.GetAllRows()[1];

        // SetEditObject opens a single TextBox that shows the cell's current value, 2.
        count.Editor!.SetEditObject(row, count);
        var box = Assert.Single(pliot.TableGrid.GetVisualDescendants().OfType<TextBox>());
        Assert.Equal("2", box.Text);
        box.Text = "42";
        // Enter commits the edit: the text is parsed as an int, written to the row, reported
        // through CellValueChanged, and the editor is removed.
        box.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });

        Assert.Equal(42, row["Count"]);
        Assert.Same(row, changed!.Row);
        Assert.Equal(42, changed.Value);
        Assert.Empty(pliot.TableGrid.GetVisualDescendants().OfType<TextBox>());
    }

    [AvaloniaTheory]
    [InlineData("abc")]   // not an int: rejected
    [InlineData("2")]     // same value: nothing to report
    public void Cell_editor_keeps_the_value_when_the_text_is_invalid_or_unchanged(string text)
    {
        // The text abc fails to parse, and 2 equals the stored value, so neither case writes to
        // the row or raises the event.
        var (_, pliot) = ShowLoaded();
        GanttCell? changed = null;
        pliot.TableGrid.CellValueChanged += cell => changed = cell;
        var count = pliot.TableGrid.GetAllColumns()[1];
        var row = pliot.TableGrid.GetAllRows()[1];

        count.Editor!.SetEditObject(row, count);
        var box = Assert.Single(pliot.TableGrid.GetVisualDescendants().OfType<TextBox>());
        box.Text = text;
        box.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });

        Assert.Equal(2, row["Count"]);
        Assert.Null(changed);
    }

    [AvaloniaFact]
    public void Row_values_are_addressed_by_column_position_or_name()
    {
        var (_, pliot) = ShowLoaded();
        var row = pliot.TableGrid.GetAllRows()[0];

        // Values fill the columns by position. The third value has no column to go to and is
        // dropped.
        row.AddValue("renamed", 5, "dropped");

        Assert.Equal("renamed", row["Name"]);
        Assert.Equal(5, row[1]);
        // An unknown name and index 2 both throw. Assert.Throws requires exactly Exception, not a
        // subclass.
        Assert.Throws<Exception>(() => row["Missing"]);
        Assert.Throws<Exception>(() => row[2]);
    }

    [AvaloniaFact]
    public void Time_scale_includes_the_whole_stop_day()
    {
        var map = new GanttMap();

        // A stop at day 9, 15:00 rounds up to the start of day 10, so the width is 10 × DayLength.
        map.SetStartStopTime(Start, Start.AddDays(9).AddHours(15));

        Assert.Equal(Start.AddDays(10), map.StopTime);
        Assert.Equal(10 * map.DayLength, map.Width);
    }

    /// <summary>
    /// A plain Theory is enough here because PtInLine is static and needs no UI thread.
    /// </summary>
    [Theory]
    [InlineData(5, 1, 0.2f, true)]
    [InlineData(5, 1, 0.1f, false)]
    [InlineData(12, 0, 0.2f, false)]
    public void Point_counts_as_on_a_segment_within_the_range(double x, double y, float range, bool expected)
    {
        // Against the segment from (0,0) to (10,0), a point 1 unit off counts as on it with range
        // 0.2 but not with 0.1. A collinear point past the end never counts.
        Assert.Equal(expected, GanttTable.PtInLine(new Point(x, y), new Point(0, 0), new Point(10, 0), range));
    }
}
