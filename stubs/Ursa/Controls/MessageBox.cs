// Stands in for Irihi.Ursa's Ursa.Controls.MessageBox (not served here): ShowAsync opens a real
// modal window with the given text, title, icon and buttons and returns the button pressed.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace Ursa.Controls;

public enum MessageBoxButton
{
    OK,
    OKCancel,
    YesNo,
    YesNoCancel,
}

public enum MessageBoxIcon
{
    None,
    Information,
    Question,
    Warning,
    Error,
}

public enum MessageBoxResult
{
    None,
    OK,
    Cancel,
    Yes,
    No,
}

public static class MessageBox
{
    /// <summary>
    /// Shows the message in a modal window over the application's main window, above every window, and
    /// returns the pressed button; closing the window without a button gives None.
    /// </summary>
    public static Task<MessageBoxResult> ShowAsync(string message, string? title = null,
        MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxButton button = MessageBoxButton.OK)
    {
        var window = new MessageBoxWindow(message, title, icon, button);
        return WindowHost.ShowModal<MessageBoxResult>(window, null);
    }

    /// <summary>The buttons a choice offers, in the order shown.</summary>
    internal static MessageBoxResult[] ButtonsOf(MessageBoxButton button) => button switch
    {
        MessageBoxButton.OK => new[] { MessageBoxResult.OK },
        MessageBoxButton.OKCancel => new[] { MessageBoxResult.OK, MessageBoxResult.Cancel },
        MessageBoxButton.YesNo => new[] { MessageBoxResult.Yes, MessageBoxResult.No },
        MessageBoxButton.YesNoCancel => new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel },
        _ => throw new ArgumentOutOfRangeException(nameof(button)),
    };
}

/// <summary>The window that MessageBox.ShowAsync opens.</summary>
internal sealed class MessageBoxWindow : ResultWindow
{
    public MessageBoxWindow(string message, string? title, MessageBoxIcon icon, MessageBoxButton button)
    {
        Title = title ?? string.Empty;
        SizeToContent = SizeToContent.WidthAndHeight;
        CanResize = false;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        MinWidth = 320;
        MaxWidth = 640;

        var text = new SelectableTextBlock
        {
            Text = message,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var body = new DockPanel { Margin = new Thickness(20, 20, 20, 12) };
        var glyph = IconGlyph(icon);
        if (glyph != null)
        {
            DockPanel.SetDock(glyph, Dock.Left);
            body.Children.Add(glyph);
        }
        body.Children.Add(text);

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 8,
            Margin = new Thickness(20, 0, 20, 16),
        };
        foreach (var result in MessageBox.ButtonsOf(button))
        {
            var b = new Button { Content = Caption(result), MinWidth = 72, HorizontalContentAlignment = HorizontalAlignment.Center };
            b.Classes.Add("Primary");
            b.Click += (_, _) => CloseWith(result);
            buttons.Children.Add(b);
        }

        var root = new DockPanel();
        DockPanel.SetDock(buttons, Dock.Bottom);
        root.Children.Add(buttons);
        root.Children.Add(body);
        Content = root;
    }

    internal static string Caption(MessageBoxResult result) => result switch
    {
        MessageBoxResult.OK => "确定",
        MessageBoxResult.Cancel => "取消",
        MessageBoxResult.Yes => "是",
        MessageBoxResult.No => "否",
        _ => result.ToString(),
    };

    private static Control? IconGlyph(MessageBoxIcon icon)
    {
        (string glyph, Color color) = icon switch
        {
            MessageBoxIcon.Information => ("i", Color.FromRgb(0x00, 0x64, 0xFA)),
            MessageBoxIcon.Question => ("?", Color.FromRgb(0x00, 0x64, 0xFA)),
            MessageBoxIcon.Warning => ("!", Color.FromRgb(0xFC, 0x88, 0x00)),
            MessageBoxIcon.Error => ("×", Color.FromRgb(0xF9, 0x39, 0x20)),
            _ => (null, default),
        };
        if (glyph == null)
            return null;
        return new Border
        {
            Width = 32,
            Height = 32,
            CornerRadius = new CornerRadius(16),
            Background = new SolidColorBrush(color),
            Margin = new Thickness(0, 0, 16, 0),
            VerticalAlignment = VerticalAlignment.Top,
            Child = new TextBlock
            {
                Text = glyph,
                Foreground = Brushes.White,
                FontWeight = FontWeight.Bold,
                FontSize = 18,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            },
        };
    }
}
