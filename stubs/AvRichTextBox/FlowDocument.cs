// Stands in for the AvRichTextBox package's document model (not served here): the text of a
// RichTextBox with a format per character, its paragraphs, and the selection (a TextRange) whose
// formatting can be read and changed.
using Avalonia;
using Avalonia.Media;

namespace AvRichTextBox;

/// <summary>The formatting of one character; a null member means the editor's own value.</summary>
internal sealed record CharFormat(FontFamily? FontFamily = null, double? FontSize = null, IBrush? Foreground = null,
    FontWeight? FontWeight = null, FontStyle? FontStyle = null)
{
    public static readonly CharFormat Default = new();

    public object? Get(string property) => property switch
    {
        "FontFamily" => FontFamily,
        "FontSize" => FontSize,
        "Foreground" => Foreground,
        "FontWeight" => FontWeight,
        "FontStyle" => FontStyle,
        _ => throw new NotSupportedException($"{property} is not a character format."),
    };

    public CharFormat With(string property, object? value) => property switch
    {
        "FontFamily" => this with { FontFamily = (FontFamily?)value },
        "FontSize" => this with { FontSize = value is null ? null : Convert.ToDouble(value) },
        "Foreground" => this with { Foreground = (IBrush?)value },
        "FontWeight" => this with { FontWeight = (FontWeight?)value },
        "FontStyle" => this with { FontStyle = (FontStyle?)value },
        _ => throw new NotSupportedException($"{property} is not a character format."),
    };
}

/// <summary>One paragraph of the document: the text between two line breaks.</summary>
public sealed class Paragraph
{
    internal Paragraph(int start, string text)
    {
        Start = start;
        Text = text;
    }

    /// <summary>Offset of the paragraph's first character in the document.</summary>
    public int Start { get; }

    public string Text { get; }
}

/// <summary>A stretch of the document between two offsets.</summary>
public sealed class TextRange
{
    private readonly FlowDocument _document;

    internal TextRange(FlowDocument document, int start, int end)
    {
        _document = document;
        Start = start;
        End = end;
    }

    public int Start { get; internal set; }

    public int End { get; internal set; }

    public int Length => End - Start;

    /// <summary>Sets a character format (font family, size, weight, style or foreground) on the range;
    /// on an empty range it applies to the text typed next.</summary>
    public void ApplyFormatting(AvaloniaProperty property, object? value) => _document.ApplyFormatting(this, property.Name, value);

    /// <summary>The range's value of a character format, or null where the range mixes values or uses
    /// the editor's own.</summary>
    public object? GetFormatting(AvaloniaProperty property) => _document.GetFormatting(this, property.Name);

    /// <summary>The paragraph holding the start of the range.</summary>
    public Paragraph? GetStartPar() => _document.ParagraphAt(Start);
}

public sealed class FlowDocument
{
    private string _text = string.Empty;
    private List<CharFormat> _formats = new();
    private CharFormat? _typingFormat;

    public FlowDocument()
    {
        Selection = new TextRange(this, 0, 0);
    }

    /// <summary>Raised whenever the selection (or the caret) moves.</summary>
    public event Action<TextRange>? Selection_Changed;

    internal event Action? Changed;

    public TextRange Selection { get; }

    /// <summary>The end of the selection that moves with the caret.</summary>
    internal int Caret { get; private set; }

    internal string Text => _text;

    internal IReadOnlyList<CharFormat> Formats => _formats;

    internal void Select(int anchor, int caret)
    {
        anchor = Math.Clamp(anchor, 0, _text.Length);
        caret = Math.Clamp(caret, 0, _text.Length);
        var start = Math.Min(anchor, caret);
        var end = Math.Max(anchor, caret);
        var moved = start != Selection.Start || end != Selection.End || caret != Caret;
        Selection.Start = start;
        Selection.End = end;
        Caret = caret;
        if (moved)
        {
            _typingFormat = null;
            Selection_Changed?.Invoke(Selection);
            Changed?.Invoke();
        }
    }

    internal int Anchor => Caret == Selection.Start ? Selection.End : Selection.Start;

    /// <summary>Replaces the selection with text in the format in force at the caret.</summary>
    internal void ReplaceSelection(string text)
    {
        text = text.Replace("\r\n", "\n").Replace('\r', '\n');
        var start = Selection.Start;
        var format = _typingFormat ?? FormatBefore(start);
        _text = _text.Remove(start, Selection.Length).Insert(start, text);
        _formats.RemoveRange(start, Selection.Length);
        _formats.InsertRange(start, Enumerable.Repeat(format, text.Length));
        Selection.Start = Selection.End = start;
        Select(start + text.Length, start + text.Length);
        Changed?.Invoke();
    }

    internal void Delete(int start, int length)
    {
        if (length <= 0 || start < 0 || start + length > _text.Length)
            return;
        _text = _text.Remove(start, length);
        _formats.RemoveRange(start, length);
        Selection.Start = Selection.End = Math.Min(Selection.Start, _text.Length);
        Select(start, start);
        Changed?.Invoke();
    }

    private CharFormat FormatBefore(int offset) =>
        offset > 0 ? _formats[offset - 1] : _formats.Count > 0 ? _formats[0] : CharFormat.Default;

    internal void ApplyFormatting(TextRange range, string property, object? value)
    {
        if (range.Length == 0)
        {
            _typingFormat = (_typingFormat ?? FormatBefore(range.Start)).With(property, value);
            return;
        }
        for (var i = range.Start; i < range.End; i++)
            _formats[i] = _formats[i].With(property, value);
        Changed?.Invoke();
    }

    internal object? GetFormatting(TextRange range, string property)
    {
        if (range.Length == 0)
            return (_typingFormat ?? FormatBefore(range.Start)).Get(property);
        var first = _formats[range.Start].Get(property);
        for (var i = range.Start + 1; i < range.End; i++)
        {
            if (!Equals(_formats[i].Get(property), first))
                return null;
        }
        return first;
    }

    internal Paragraph? ParagraphAt(int offset)
    {
        if (offset < 0 || offset > _text.Length)
            return null;
        var start = offset == 0 ? 0 : _text.LastIndexOf('\n', offset - 1) + 1;
        var end = _text.IndexOf('\n', offset);
        return new Paragraph(start, _text.Substring(start, (end < 0 ? _text.Length : end) - start));
    }
}
