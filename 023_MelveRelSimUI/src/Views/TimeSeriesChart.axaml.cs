/*
 * Builds a chart view for one data item by loading its layout, creating a view model from the item
 * and instance id, and making that view model the binding source.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.DiagramMap.Core;
using MelveRel.Sim.UI.Services;
using MelveRel.Sim.UI.ViewModels;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.Themes;
using LiveChartsCore.VisualElements;
using System.Collections.Concurrent;


namespace MelveRel.Sim.UI.Views
{
    public partial class TimeSeriesChart : UserControl
    {
        public TimeSeriesChartViewModel TimeSeriesChartViewModel { get; private set; }

        public TimeSeriesChart(DataItem dataItem, string instanceId)
        {
            this.InitializeComponent();
            // InitializeComponent runs first so the named CartesianChart control exists before it
            // is handed to the view model.
            this.TimeSeriesChartViewModel = new TimeSeriesChartViewModel(dataItem, instanceId, instanceId)
            {
                Key = instanceId,
                CartesianChart = this.CartesianChart
            };
            // Set last, so bindings see Key and CartesianChart already assigned.
            this.DataContext = this.TimeSeriesChartViewModel;
        }
    }
}
