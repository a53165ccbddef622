/*
 * Newtonsoft.Json converters for Avalonia drawing values used in line styling. ColorConverter
 * stores a Color as an "R,G,B" string. When reading, it accepts either that form or any single
 * text that Color.Parse accepts. DashStyleConverter reduces an IDashStyle to a small integer code
 * by matching it against a fixed table, and the table's order must stay in step with the switch in
 * its ReadJson. DashStyleJsonConverter writes the full Dashes list and Offset as an object
 * instead, so any dash pattern round-trips. Each class stands alone, and a property picks one
 * through a converter attribute or serializer settings.
 */
using Avalonia.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Color = Avalonia.Media.Color;

namespace GARVELIO.MelveRel.CommonClass
{
    public class ColorConverter : JsonConverter<Color>
    {
        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            // Alpha is not written, and ReadJson rebuilds the colour with FromRgb, so a
            // half-transparent colour reads back opaque; for example R=255, G=128, B=0 becomes
            // "255,128,0".
            writer.WriteValue(value.R.ToString() + "," + value.G.ToString() + "," + value.B.ToString());
        }

        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Black is the result for a null token, a part count other than one or three, or a
            // string that Color.Parse rejects.
            var oriColor = Colors.Black;
            if (reader.Value is object jValue)
            {
                var jsonStr = jValue.ToString();
                if (jsonStr != null)
                {
                    var RGB = jsonStr.Split(',');
                    if (RGB.Length == 3)
                    {
                        // A part that fails to parse leaves its channel at 0, so "300,20,10" gives
                        // R=0, G=20, B=10.
                        byte.TryParse(RGB[0], out byte R);
                        byte.TryParse(RGB[1], out byte G);
                        byte.TryParse(RGB[2], out byte B);
                        oriColor = Color.FromRgb(R, G, B);
                    }
                    else if (RGB.Length == 1)
                    {
                        try
                        {
                            // A single part covers hex or named colours such as "#FF8000"; on a
                            // parse error the exception goes to the console and black is kept.
                            oriColor = Color.Parse(RGB[0]);
                        }
                        catch (Exception v)
                        {
                            Console.WriteLine(v);
                        }
                    }
                }
            }
            return oriColor;
        }
    }

    public class DashStyleConverter : JsonConverter<IDashStyle>
    {
        public override void WriteJson(JsonWriter writer, IDashStyle value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteValue(GetCode(value));
        }

        private static int GetCode(IDashStyle value)
        {
            // Array position plus one is the stored code: Dash is 1, {1,2} with offset 0 is 2,
            // DashDot is 3, DashDotDot is 4, and {10,5} with offset 1 is 5. The switch in ReadJson
            // must use the same numbers.
            var known = new IDashStyle[] { DashStyle.Dash, new DashStyle(new[] { 1.0, 2.0 }, 0), DashStyle.DashDot, DashStyle.DashDotDot, new Avalonia.Media.Immutable.ImmutableDashStyle(new[] { 10.0, 5.0 }, 1) };
            for (int i = 0; i < known.Length; i++)
            {
                // Matching is by value, not by reference: offsets must be exactly equal, and null
                // Dashes count as an empty sequence.
                if (value.Offset == known[i].Offset && (value.Dashes ?? Array.Empty<double>()).SequenceEqual(known[i].Dashes ?? Array.Empty<double>()))
                {
                    return i + 1;
                }
            }
            // Code 0 marks a style that is not in the table; on reading, it becomes a new
            // DashStyle() rather than the original pattern.
            return 0;
        }

        public override IDashStyle ReadJson(JsonReader reader, Type objectType, IDashStyle existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            int value;
            // A null token or non-integer text yields null, which matches WriteJson writing null
            // for a null style.
            if (reader.Value != null && int.TryParse(reader.Value.ToString(), out value))
            {
                switch (value)
                {
                    case 2:
                        return new DashStyle(new[] { 1.0, 2.0 }, 0);
                    case 3:
                        return DashStyle.DashDot;
                    case 4:
                        return DashStyle.DashDotDot;
                    case 1:
                        return DashStyle.Dash;
                    case 5:
                        return new Avalonia.Media.Immutable.ImmutableDashStyle(new[] { 10.0, 5.0 }, 1);
                    default:
                        return new DashStyle();
                }
            }
            return null;
        }
    }


    public class DashStyleJsonConverter : JsonConverter<IDashStyle>
    {
        public override IDashStyle ReadJson(JsonReader reader, Type objectType, IDashStyle existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var temp = new DashStyle(null, 0);

            try
            {
                // JObject.Load consumes the whole object. A missing Dashes gives null dashes, and
                // a missing Offset gives 0.
                var jObject = JObject.Load(reader);
                var dashes = jObject["Dashes"]?.ToObject<List<double>>();
                var offset = jObject["Offset"]?.Value<double>() ?? 0.0;
                temp = new DashStyle(dashes, offset);
            }
            catch (Exception v)
            {
                // On malformed input the error is logged and the DashStyle(null, 0) created above
                // is returned.
                Console.WriteLine(v);
            }

            return temp;
        }

        public override void WriteJson(JsonWriter writer, IDashStyle value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteStartObject();
            writer.WritePropertyName("Dashes");
            // Dashes is written through the serializer, so a null list is written as JSON null and
            // reads back as null dashes.
            serializer.Serialize(writer, value.Dashes);
            writer.WritePropertyName("Offset");
            writer.WriteValue(value.Offset);
            writer.WriteEndObject();
        }
    }
}
