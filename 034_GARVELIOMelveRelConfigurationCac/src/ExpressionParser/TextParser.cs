/*
 * TextParser holds a font name and size plus an ordered list of TextArea pieces that together make
 * one formatted text. ToString serializes the whole object to JSON, and ToBody turns such JSON
 * back into an object. Text and DisplayText are excluded from the JSON. Text is rebuilt on each
 * read by joining the pieces and HTML-decoding the result. The main-piece helpers act only on the
 * first area flagged IsMain and do nothing when there is none.
 */
using Avalonia.Media;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace GARVELIO.MelveRel.ConfigurationCache.ExpressionParser;

[Serializable]
public class TextParser
{
    public string FontName { get; set; } = "Microsoft YaHei UI";

    public float FontSize { get; set; } = 11.0f;

    /// <summary>
    /// One buffer is cleared and refilled on every read of Text rather than allocated each time.
    /// </summary>
    private System.Text.StringBuilder _text=new();

    [JsonIgnore]
    public string Text {
        get
        {
            _text.Clear();
            foreach (var item in Areas) { _text.Append(item.Text); }
            // Area text is stored HTML-encoded. For example, pieces "a&amp;" and "b" read back as
            // "a&b".
            return HttpUtility.HtmlDecode(_text.ToString());
        }
    }

    [JsonIgnore]
    public string DisplayText { get; set; }

    private List<TextArea> m_list;
    /// <summary>
    /// The getter never returns null: if the list is unset, or the setter was given null, a new
    /// empty list is created on the next read.
    /// </summary>
    public List<TextArea> Areas
    {
        get
        {
            if (m_list == null)
            {
                m_list = new List<TextArea>();
            }
            return m_list;
        }
        set
        {
            m_list = value;
        }
    }

    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }

    public static TextParser? ToBody(string str)
    {
        try
        {
            // Any exception from malformed JSON is swallowed, so callers get null both for bad
            // input and for the literal JSON "null".
            return JsonConvert.DeserializeObject<TextParser>(str);
        }
        catch
        {
            return null;
        }
    }

    public string? GetMainText()
    {
        // Unlike Text, this returns the first main piece's stored text as-is, without HTML
        // decoding.
        var area = Areas.FirstOrDefault(c => c.IsMain);
        if (area != null)
        {
            return area.Text;
        }
        return null;
    }

    public void SetMainText(string text)
    {
        var area = Areas.FirstOrDefault(c => c.IsMain);
        if (area != null)
        {
            area.Text = text;
        }
    }

    /// <summary>
    /// With no argument the colour is default(Color), which has every channel, alpha included, at
    /// zero.
    /// </summary>
    public void SetMainFontColor(Color color = default)
    {
        var area = Areas.Find(c => c.IsMain);
        if (area != null)
        {
            area.FontColor = color;
        }
    }

    public void SetMainFontStyle(FontStyle fontStyle)
    {
        var area = Areas.Find(c => c.IsMain);
        if (area != null)
        {
            area.FontStyle = fontStyle;
        }
    }
}
