/*
 * Connects a console view model to its log control: whenever a console view model becomes the data
 * context, it is handed one callback that appends a line and one that clears the log.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using MelveRel.Sim.UserControls.LogViewer;
using MelveRel.Sim.UserControls.ViewModels;

namespace MelveRel.Sim.UserControls.Views;

/// <summary>
/// 仿真控制台：视图模型写出的每一行加到日志控件上，清空时一并清空
/// </summary>
public class UcConsoleView : UserControl
{
    private readonly FastLogViewer _logViewer;

    public UcConsoleView()
    {
        AvaloniaXamlLoader.Load(this);
        // The lookup must follow Load, because the named control exists only once the markup is
        // loaded.
        _logViewer = this.FindControl<FastLogViewer>("LogViewer")!;
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is UcConsoleViewModel vm)
        {
            // Each callback posts its work to the UI thread, so the view model may call it from
            // background threads without touching the control directly.
            vm.LogOutputAction = line => Dispatcher.UIThread.Post(() => _logViewer.AddLogLine(line.content, line.type, line.uriText, line.uri));
            vm.ClearOutputAction = () => Dispatcher.UIThread.Post(_logViewer.Clear);
        }
    }
}
