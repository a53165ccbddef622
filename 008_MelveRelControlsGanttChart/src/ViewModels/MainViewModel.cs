namespace MelveRel.Controls.GanttChart.ViewModels;

/// <summary>
/// View model of MainView.
/// </summary>
public class MainViewModel
{
    public string Greeting { get; } = "Welcome to Avalonia!";
}
