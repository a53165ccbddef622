/*
 * Code-behind for a user control that only loads its markup.
 */
using Avalonia.Controls;
namespace MelveRel.Controls.GanttChart.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        InitializeComponent();
    }
}
