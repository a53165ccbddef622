/*
 * Demo window that fills the Gantt control once it has loaded. It defines five table columns,
 * builds two top-level rows with three child rows each, creates a matching GanttBar for every row,
 * and then sets the visible time range.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using MelveRel.Controls.GanttChart.Common;
using System;
using System.Collections.Generic;
using System.Linq;
namespace MelveRel.Controls.GanttChart.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Columns are defined before rows, and each row passes five values in the same order as these
    /// five columns.
    /// </summary>
    protected override void OnLoaded(RoutedEventArgs e)
    {
        AddColumns();
        AddRows();
    }
    private void AddColumn()
    {

    }
    private void AddColumns()
    {
        var c = this.ganttPliot1.TableGrid.Table.CreateColumn("Name", typeof(string), false);
        var c1 = this.ganttPliot1.TableGrid.Table.CreateColumn("Start Time", typeof(DateTime), false);
        var c2 = this.ganttPliot1.TableGrid.Table.CreateColumn("End Time", typeof(DateTime), false);
        var c3 = this.ganttPliot1.TableGrid.Table.CreateColumn("Completed", typeof(string), false);
        var c4 = this.ganttPliot1.TableGrid.Table.CreateColumn("other", typeof(string), false);
        this.ganttPliot1.TableGrid.AddColumn(c, c1, c2, c3, c4);
    }
    private void AddRow()
    {

    }
    private void AddRows()
    {
        List<GanttRow> list = new List<GanttRow>();
        List<GanttBar> bars = new List<GanttBar>();
        // Builds 2 parents × (1 + 3 children) = 8 rows and 8 bars in total.
        for (int i = 0; i < 2; i++)
        {
            var parentID = Guid.NewGuid().ToString();
            // A null parent ID makes this a top-level row. Child rows pass row.ID instead.
            var row = this.ganttPliot1.CreateRow(parentID, null);
            var name = i.ToString();
            var startDate= DateTime.Now;
            var endDate = startDate.AddDays(10);
            row.AddValue(name, startDate, endDate, 0.2f, "hello world");
            list.Add(row);
            // The bar reuses the row's ID so that bar and row refer to the same entry, and it
            // stores the generated GUID as its BusinessID.
            var bar = new GanttBar(row.ID, parentID, null, name);
            var barItem = new GanttBarItem(row.ID, parentID, name, DateTime.Now, startDate.AddDays(15), DateTime.MinValue);
            bar.Items.Add(barItem);
            bars.Add(bar);
            for (int j = 0; j < 3; j++)
            {
                var rowStartDate = DateTime.Now;
                // The end date comes from the parent's startDate, so every child row ends 5 days
                // after its parent starts.
                var rowEndDate = startDate.AddDays(5);
                var chid1 = Guid.NewGuid().ToString();
                var row1 = this.ganttPliot1.CreateRow(chid1, row.ID);
                var name1 = j.ToString();
                row1.AddValue(name1, rowStartDate, rowEndDate, 0.2f, "hello world");
                list.Add(row1);
                var bar1 = new GanttBar(row1.ID, chid1, row.ID, name1);
                var barItem1 = new GanttBarItem(row1.ID, chid1, "测试项", rowStartDate, rowEndDate, rowStartDate.AddDays(2));
                // The second item starts 2 days after the first one ends and runs for 8 days.
                var barItem2 = new GanttBarItem(row1.ID, chid1, "测试项", rowEndDate.AddDays(2), rowEndDate.AddDays(10), rowEndDate.AddDays(4));
                bar1.Items.Add(barItem1);
                bar1.Items.Add(barItem2);
                bars.Add(bar1);
            }
        }
        // All rows are added in one call, then all bars.
        this.ganttPliot1.AddRow(list.ToArray());
        this.ganttPliot1.AddBars(bars.ToArray());
        // The window runs from 5 days before now to 55 days after, 60 days in all. It covers the
        // latest item end, about 15 days out.
        this.ganttPliot1.SetStartStopTime(DateTime.Now.AddDays(-5), DateTime.Now.AddDays(55));
    }

    private void ScreenDataExport(object? sender, RoutedEventArgs e)
    {
    }
    
    private void AllDataExport(object? sender, RoutedEventArgs e)
    {
    }
}
