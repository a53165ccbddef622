// Part of the stand-in for Irihi.Ursa (not served here): shows a window modally over the
// application's active window and hands back the value it was closed with.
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
    /// <summary>The given owner, else the desktop application's active window, else its main window.</summary>
    public static Window? FindOwner(Window? owner)
    {
        if (owner != null)
            return owner;
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            return desktop.Windows.FirstOrDefault(w => w.IsActive && w.IsVisible) ?? desktop.MainWindow;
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
