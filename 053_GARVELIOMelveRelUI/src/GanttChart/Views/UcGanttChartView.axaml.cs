/*
 * Hosts a XAML-declared Gantt chart and exposes it through a public field.
 */
using Avalonia.Controls;
using MelveRel.Controls.GanttChart;

namespace GARVELIO.MelveRel.UI.GanttChart.Views;

/// <summary>
/// 甘特图视图
/// </summary>
public partial class UcGanttChartView : UserControl
{
    public GanttPliot CurrentGanttPliot;
    public UcGanttChartView()
    {
        InitializeComponent();
        // Must follow InitializeComponent, which assigns GanttControl; earlier it is null.
        CurrentGanttPliot = GanttControl;
    }
}
