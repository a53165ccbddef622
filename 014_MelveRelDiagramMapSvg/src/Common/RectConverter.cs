/*
 * Converts Avalonia Rect values to and from a JSON string of four comma-separated numbers in the
 * order x, y, width, height.
 */
using System;

using Avalonia;

using MelveRel.DiagramMap.Svg.Base;

using Newtonsoft.Json;

namespace MelveRel.DiagramMap.Svg.Common
{
    /// <summary>
    /// 矩形的JSON转换："x,y,w,h" 文本与 Rect 互转
    /// </summary>
    public class RectConverter : JsonConverter<Rect>
    {
        public override void WriteJson(JsonWriter writer, Rect value, JsonSerializer serializer)
        {
            writer.WriteValue(value.X.ToString() + "," + value.Y.ToString() + "," + value.Width.ToString() + "," + value.Height.ToString());
        }

        public override Rect ReadJson(JsonReader reader, Type objectType, Rect existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            string? str = reader.Value?.ToString();
            if (str != null)
            {
                // A null token or a count other than four parts gives ExtendClass.EmptyRect. A
                // part that fails to parse becomes 0 and the others are kept, so "1,x,3,4" reads
                // as Rect(1,0,3,4).
                string[] arr = str.Split(',');
                if (arr.Length == 4)
                {
                    double.TryParse(arr[0], out double x);
                    double.TryParse(arr[1], out double y);
                    double.TryParse(arr[2], out double w);
                    double.TryParse(arr[3], out double h);
                    return new Rect(x, y, w, h);
                }
            }
            return ExtendClass.EmptyRect;
        }
    }
}
