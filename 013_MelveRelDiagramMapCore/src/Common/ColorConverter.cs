/*
 * Serialises an Avalonia Color to JSON as an "R,G,B" string and reads it back, also accepting a
 * single colour string handed to Color.Parse.
 */
using System;

using Avalonia;
using Avalonia.Media;

using Newtonsoft.Json;

namespace MelveRel.DiagramMap.Core.Common
{
    public class ColorConverter : JsonConverter<Color>
    {
        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            // Alpha is not written, so a colour read back through FromRgb comes out fully opaque.
            writer.WriteValue(value.R.ToString() + "," + value.G.ToString() + "," + value.B.ToString());
        }

        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value != null)
            {
                string? str = reader.Value.ToString();
                if (str != null)
                {
                    string[] arr = str.Split(',');
                    if (arr.Length == 3)
                    {
                        byte r, g, b;
                        // A part that fails to parse becomes 0, e.g. "255,x,10" reads as (255, 0,
                        // 10).
                        byte.TryParse(arr[0], out r);
                        byte.TryParse(arr[1], out g);
                        byte.TryParse(arr[2], out b);
                        return Color.FromRgb(r, g, b);
                    }

                    if(arr.Length == 1)
                    {
                        return Color.Parse(arr[0]);
                    }
                }
            }
            // A null value or any other part count falls back to black.
            return Colors.Black;
        }
    }
}
