// Stands in for the AvRichTextBox package's RichTextBox (not served here): an editor of formatted
// text. It types, deletes, moves the caret (arrows, Home/End, mouse), selects (Shift, drag, Ctrl+A),
// copies/cuts/pastes plain text, shows each character in its own format, and saves the document
// as HTML (SaveHtml).
using System.Net;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using Avalonia.Utilities;

namespace AvRichTextBox;

public class RichTextBox : TemplatedControl
{
    private static readonly IBrush SelectionBrush = new SolidColorBrush(Color.FromArgb(0x66, 0x33, 0x99, 0xFF));
    private static readonly Thickness Padding4 = new(4);
    private TextLayout? _layout;
    private bool _selectingWithMouse;

    public RichTextBox()
    {
        Focusable = true;
        Cursor = new Cursor(StandardCursorType.Ibeam);
        Background = Brushes.White;
        FlowDocument.Changed += () =>
        {
            _layout = null;
            InvalidateMeasure();
            InvalidateVisual();
        };
    }

    public FlowDocument FlowDocument { get; } = new();

    /// <summary>The document as HTML: one p per paragraph, one styled span per run of equal format.</summary>
    public string SaveHtml()
    {
        var html = new StringBuilder();
        html.Append("<div style=\"").Append(Css(new CharFormat(FontFamily, FontSize, Foreground))).Append("\">");
        var text = FlowDocument.Text;
        var formats = FlowDocument.Formats;
        foreach (var (start, length) in Paragraphs(text))
        {
            html.Append("<p>");
            if (length == 0)
                html.Append("<br/>");
            var i = start;
            while (i < start + length)
            {
                var j = i + 1;
                while (j < start + length && formats[j] == formats[i])
                    j++;
                var css = Css(formats[i]);
                var escaped = WebUtility.HtmlEncode(text.Substring(i, j - i));
                if (css.Length == 0)
                    html.Append(escaped);
                else
                    html.Append("<span style=\"").Append(css).Append("\">").Append(escaped).Append("</span>");
                i = j;
            }
            html.Append("</p>");
        }
        html.Append("</div>");
        return html.ToString();
    }

    private static IEnumerable<(int Start, int Length)> Paragraphs(string text)
    {
        var start = 0;
        while (true)
        {
            var end = text.IndexOf('\n', start);
            if (end < 0)
            {
                yield return (start, text.Length - start);
                yield break;
            }
            yield return (start, end - start);
            start = end + 1;
        }
    }

    private static string Css(CharFormat f)
    {
        var css = new StringBuilder();
        if (f.FontFamily != null)
            css.Append("font-family:").Append(f.FontFamily.Name).Append(';');
        if (f.FontSize is double size)
            css.Append("font-size:").Append(size.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append("px;");
        if (f.Foreground is ISolidColorBrush brush)
            css.Append("color:#").Append(brush.Color.ToUInt32().ToString("X8").Substring(2)).Append(';');
        if (f.FontWeight is FontWeight weight)
            css.Append("font-weight:").Append((int)weight).Append(';');
        if (f.FontStyle is FontStyle style)
            css.Append("font-style:").Append(style == FontStyle.Normal ? "normal" : "italic").Append(';');
        return css.ToString();
    }

    private TextLayout Layout(double width)
    {
        if (_layout != null && Math.Abs(_layout.MaxWidth - width) < 0.5)
            return _layout;
        var text = FlowDocument.Text;
        var formats = FlowDocument.Formats;
        var overrides = new List<ValueSpan<TextRunProperties>>();
        var i = 0;
        while (i < text.Length)
        {
            var j = i + 1;
            while (j < text.Length && formats[j] == formats[i])
                j++;
            var f = formats[i];
            var typeface = new Typeface(f.FontFamily ?? FontFamily, f.FontStyle ?? FontStyle, f.FontWeight ?? FontWeight);
            overrides.Add(new ValueSpan<TextRunProperties>(i, j - i,
                new GenericTextRunProperties(typeface, f.FontSize ?? FontSize, null, f.Foreground ?? Foreground ?? Brushes.Black)));
            i = j;
        }
        _layout = new TextLayout(text, new Typeface(FontFamily, FontStyle, FontWeight), FontSize, Foreground ?? Brushes.Black,
            TextAlignment.Left, TextWrapping.Wrap, null, null, FlowDirection.LeftToRight, width, double.PositiveInfinity,
            double.NaN, 0, 0, overrides);
        return _layout;
    }

    private double TextWidth => Math.Max(0, Bounds.Width - Padding4.Left - Padding4.Right);

    protected override Size MeasureOverride(Size availableSize)
    {
        var width = double.IsInfinity(availableSize.Width) ? 400 : availableSize.Width;
        var layout = Layout(Math.Max(0, width - Padding4.Left - Padding4.Right));
        return new Size(width, Math.Max(layout.Height + Padding4.Top + Padding4.Bottom, FontSize * 3));
    }

    public override void Render(DrawingContext context)
    {
        context.FillRectangle(Background ?? Brushes.White, new Rect(Bounds.Size));
        var layout = Layout(TextWidth);
        var origin = new Point(Padding4.Left, Padding4.Top);
        var selection = FlowDocument.Selection;
        if (selection.Length > 0)
        {
            foreach (var rect in layout.HitTestTextRange(selection.Start, selection.Length))
                context.FillRectangle(SelectionBrush, rect.Translate(origin));
        }
        layout.Draw(context, origin);
        if (IsFocused)
        {
            var caret = layout.HitTestTextPosition(FlowDocument.Caret).Translate(origin);
            context.DrawLine(new Pen(Foreground ?? Brushes.Black, 1), caret.TopLeft, caret.BottomLeft);
        }
    }

    private int PositionAt(Point point)
    {
        var hit = Layout(TextWidth).HitTestPoint(new Point(point.X - Padding4.Left, point.Y - Padding4.Top));
        return hit.TextPosition;
    }

    protected override void OnGotFocus(GotFocusEventArgs e)
    {
        base.OnGotFocus(e);
        InvalidateVisual();
    }

    protected override void OnLostFocus(Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        InvalidateVisual();
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return;
        Focus();
        var position = PositionAt(e.GetPosition(this));
        var anchor = e.KeyModifiers.HasFlag(KeyModifiers.Shift) ? FlowDocument.Anchor : position;
        FlowDocument.Select(anchor, position);
        _selectingWithMouse = true;
        e.Pointer.Capture(this);
        e.Handled = true;
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (_selectingWithMouse)
            FlowDocument.Select(FlowDocument.Anchor, PositionAt(e.GetPosition(this)));
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        _selectingWithMouse = false;
        e.Pointer.Capture(null);
    }

    protected override void OnTextInput(TextInputEventArgs e)
    {
        base.OnTextInput(e);
        if (string.IsNullOrEmpty(e.Text) || e.Text.Any(c => char.IsControl(c) && c != '\n'))
            return;
        FlowDocument.ReplaceSelection(e.Text);
        e.Handled = true;
    }

    protected override async void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        var doc = FlowDocument;
        var shift = e.KeyModifiers.HasFlag(KeyModifiers.Shift);
        var command = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
        var caret = doc.Caret;

        void MoveTo(int position) => doc.Select(shift ? doc.Anchor : position, position);

        switch (e.Key)
        {
            case Key.Left:
                MoveTo(doc.Selection.Length > 0 && !shift ? doc.Selection.Start : caret - 1);
                break;
            case Key.Right:
                MoveTo(doc.Selection.Length > 0 && !shift ? doc.Selection.End : caret + 1);
                break;
            case Key.Up:
            case Key.Down:
            {
                var rect = Layout(TextWidth).HitTestTextPosition(caret);
                var y = e.Key == Key.Up ? rect.Top - 1 : rect.Bottom + 1;
                MoveTo(y < 0 ? 0 : Layout(TextWidth).HitTestPoint(new Point(rect.Left, y)).TextPosition);
                break;
            }
            case Key.Home:
                MoveTo(command ? 0 : doc.ParagraphAt(caret)!.Start);
                break;
            case Key.End:
            {
                var par = doc.ParagraphAt(caret)!;
                MoveTo(command ? doc.Text.Length : par.Start + par.Text.Length);
                break;
            }
            case Key.Back:
                if (doc.Selection.Length > 0)
                    doc.Delete(doc.Selection.Start, doc.Selection.Length);
                else if (caret > 0)
                    doc.Delete(caret - 1, 1);
                break;
            case Key.Delete:
                if (doc.Selection.Length > 0)
                    doc.Delete(doc.Selection.Start, doc.Selection.Length);
                else
                    doc.Delete(caret, 1);
                break;
            case Key.Enter:
                doc.ReplaceSelection("\n");
                break;
            case Key.A when command:
                doc.Select(0, doc.Text.Length);
                break;
            case Key.C when command:
            case Key.X when command:
            {
                var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
                if (clipboard != null && doc.Selection.Length > 0)
                {
                    await clipboard.SetTextAsync(doc.Text.Substring(doc.Selection.Start, doc.Selection.Length));
                    if (e.Key == Key.X)
                        doc.Delete(doc.Selection.Start, doc.Selection.Length);
                }
                break;
            }
            case Key.V when command:
            {
                var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
                var text = clipboard == null ? null : await clipboard.GetTextAsync();
                if (!string.IsNullOrEmpty(text))
                    doc.ReplaceSelection(text);
                break;
            }
            default:
                return;
        }
        e.Handled = true;
    }
}
