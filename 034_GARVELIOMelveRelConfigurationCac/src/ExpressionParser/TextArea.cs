/*
 * TextArea describes one styled piece of text: its content, a main-piece flag, emphasis flags,
 * font style and colour, icon, embedded image and kind. Newtonsoft.Json serializes it, and
 * FontColor goes through ColorConverter. That converter writes the colour as an "R,G,B" string. It
 * reads back either that triple or a single colour string, and falls back to black.
 */
using Avalonia.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace GARVELIO.MelveRel.ConfigurationCache.ExpressionParser;

[Serializable]
public class TextArea
{
    public TextArea()
    {
    }

    /// <summary>
    /// Only Text and IsMain are set here; every other property keeps its default, so AreaType
    /// starts as Character.
    /// </summary>
    public TextArea(string text, bool isMain)
    {
        Text = text;
        IsMain = isMain;
    }

    public string Text { get; set; }

    public bool IsMain { get; set; }

    public bool Reference { get; set; }

    public bool IsUnderline { get; set; }

    public bool IsBold { get; set; }

    public FontStyle FontStyle { get; set; }

    [JsonConverter(typeof(ColorConverter))]
    public Color FontColor { get; set; }

    public string IconID { get; set; }

    public string IconFileName { get; set; }

    public string ImageBase64 { get; set; }

    public AreaType AreaType { get; set; }
}

public class ColorConverter : JsonConverter<Color>
{
    public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
    {
        // Only the red, green and blue channels are written, so pure red becomes "255,0,0" and
        // alpha is not stored.
        writer.WriteValue(value.R + "," + value.G + "," + value.B);
    }

    public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // A null token, or a string that splits into two or four or more parts, skips both
        // branches and reaches the black fallback.
        if (reader.Value != null)
        {
            var value = reader.Value.ToString();
            if (value != null)
            {
                var strs = value.Split(',');
                if (strs.Length == 3)
                {
                    // A part that fails to parse leaves its channel at 0, so "255,x,300" reads as
                    // (255,0,0).
                    byte.TryParse(strs[0], out var r);
                    byte.TryParse(strs[1], out var g);
                    byte.TryParse(strs[2], out var b);
                    return Color.FromRgb(r, g, b);
                }
                else if (strs.Length == 1)
                {
                    // A single part with no commas is handed to Avalonia's colour parser, for
                    // example a "#RRGGBB" string or a colour name.
                    return Color.Parse(strs[0]);
                }
            }
        }
        return Colors.Black;
    }
}

[Serializable]
public enum AreaType
{
    Character,
    Region,
    Key,
    Or,
    Strong
}
