/*
 * Converts Color to and from JSON text for Newtonsoft.Json. Writing emits decimal "r,g,b" and
 * drops alpha, so a round trip yields an opaque colour. Reading passes the token's text to
 * CommonFun.ColorConverter, and a null token reads as black.
 */
using System;

using Avalonia.Media;

using Newtonsoft.Json;

namespace MelveRel.DiagramMap.Svg.Common
{
    /// <summary>
    /// 颜色的JSON转换："r,g,b" 文本与 Color 互转
    /// </summary>
    public class ColorConverter : JsonConverter<Color>
    {
        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            writer.WriteValue(value.R.ToString() + "," + value.G.ToString() + "," + value.B.ToString());
        }

        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value != null)
            {
                return CommonFun.ColorConverter(reader.Value.ToString(), Colors.Black);
            }
            return Colors.Black;
        }
    }
}
