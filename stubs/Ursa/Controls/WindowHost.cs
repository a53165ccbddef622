// Part of the stand-in for Irihi.Ursa (not served here): shows a window modally over the
// application's main window (or the given owner) and hands back the value it was closed with.
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace Ursa.Controls;

/// <summary>A window that remembers the value it was closed with.</summary>
internal class ResultWindow : Window
{
    protected override Type StyleKeyOverride => typeof(Window);

    public object? Result { get; private set; }

    public void CloseWith(object? result)
    {
        Result = result;
        Close(result);
    }
}

internal static class WindowHost
{
    /// <summary>
    /// The given owner; else the desktop application's main window while it shows, not the active window,
    /// which may close before the message is answered (a dialog closing after its message, a loading
    /// window) and take the message with it; else the active window, else the main window.
    /// </summary>
    public static Window? FindOwner(Window? owner)
    {
        if (owner != null)
            return owner;
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            return desktop.MainWindow is { IsVisible: true } main ? main
                : desktop.Windows.FirstOrDefault(w => w.IsActive && w.IsVisible) ?? desktop.MainWindow;
        return null;
    }

    /// <summary>
    /// Modal over a visible owner; with none (e.g. before the main window shows) the window opens
    /// on its own and the task completes when it closes. The result is the value given to
    /// CloseWith, or default when the window was closed otherwise.
    /// </summary>
    public static Task<T> ShowModal<T>(ResultWindow window, Window? owner)
    {
        var done = new TaskCompletionSource<T>();
        window.Closed += (_, _) => done.TrySetResult(window.Result is T value ? value : default!);
        // With no owner given, the window the user works in may be a dialog over the found owner:
        // the window stays above every window until it is answered.
        window.Topmost = owner == null;
        owner = FindOwner(owner);
        if (owner != null && owner.IsVisible && !ReferenceEquals(owner, window))
        {
            _ = window.ShowDialog(owner);
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Show();
        }
        return done.Task;
    }
}
