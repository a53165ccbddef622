// Stands in for Irihi.Ursa's Ursa.Controls.Dialog and DialogOptions (not served here):
// ShowCustomModal opens a real modal window hosting a new view whose DataContext is the given
// view model, and completes with the result that the view model's RequestClose hands over.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Irihi.Avalonia.Shared.Contracts;

namespace Ursa.Controls;

/// <summary>The kind of a dialog, shown as the colour of the band at the window's top.</summary>
public enum DialogMode
{
    None,
    Warning,
}

public class DialogOptions
{
    public DialogMode Mode { get; set; } = DialogMode.None;
    public bool ShowInTaskBar { get; set; } = true;
    public bool IsCloseButtonVisible { get; set; } = true;
    public WindowStartupLocation StartupLocation { get; set; } = WindowStartupLocation.CenterOwner;
    public bool CanDragMove { get; set; } = true;
    public bool CanResize { get; set; }
}

public static class Dialog
{
    /// <summary>
    /// Hosts a new TView with vm as DataContext in a modal window over owner (or the main
    /// window). When vm is an IDialogContext, its RequestClose closes the window and its argument,
    /// when a TResult, is the result; any other close gives default(TResult).
    /// </summary>
    public static Task<TResult?> ShowCustomModal<TView, TViewModel, TResult>(TViewModel? vm, Window? owner = null, DialogOptions? options = null)
        where TView : Control, new()
    {
        options ??= new DialogOptions();
        var view = new TView { DataContext = vm };
        var window = new DialogWindow(view, options) { DataContext = vm };
        if (vm is IDialogContext context)
        {
            EventHandler<object?> onRequestClose = (_, result) => window.CloseWith(result);
            context.RequestClose += onRequestClose;
            window.Closed += (_, _) => context.RequestClose -= onRequestClose;
        }
        return WindowHost.ShowModal<TResult?>(window, owner);
    }
}

/// <summary>The window that Dialog.ShowCustomModal opens.</summary>
internal sealed class DialogWindow : ResultWindow
{
    private readonly DialogOptions _options;

    public DialogWindow(Control view, DialogOptions options)
    {
        _options = options;
        SizeToContent = SizeToContent.WidthAndHeight;
        CanResize = options.CanResize;
        ShowInTaskbar = options.ShowInTaskBar;
        WindowStartupLocation = options.StartupLocation;
        // Without a close button the window has no title bar; it is then moved by dragging its body.
        if (!options.IsCloseButtonVisible)
            SystemDecorations = SystemDecorations.BorderOnly;
        // A view model with a Title property names the window.
        if (view.DataContext?.GetType().GetProperty("Title")?.PropertyType == typeof(string))
            this.Bind(TitleProperty, new Binding("Title"));

        var band = new Border { Height = 3, Background = BandBrush(options.Mode), IsVisible = options.Mode != DialogMode.None };
        var root = new DockPanel();
        DockPanel.SetDock(band, Avalonia.Controls.Dock.Top);
        root.Children.Add(band);
        root.Children.Add(view);
        Content = root;
    }

    private static IBrush BandBrush(DialogMode mode) => mode switch
    {
        DialogMode.Warning => new SolidColorBrush(Color.FromRgb(0xFC, 0x88, 0x00)),
        _ => Brushes.Transparent,
    };

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        if (_options.CanDragMove && !_options.IsCloseButtonVisible && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            BeginMoveDrag(e);
    }
}
