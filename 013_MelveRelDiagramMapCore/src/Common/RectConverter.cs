/*
 * Converts an Avalonia Rect to and from a JSON string of four comma-separated numbers: x, y, width
 * and height.
 */
using System;
using System.Globalization;

using Avalonia;

using Newtonsoft.Json;


namespace MelveRel.DiagramMap.Core.Common
{
    public class RectConverter : JsonConverter<Rect>
    {
        public override void WriteJson(JsonWriter writer, Rect value, JsonSerializer serializer)
        {
            // Written as "x,y,w,h" using the invariant culture so the output always splits
            // back into four parts.
            writer.WriteValue(value.X.ToString(CultureInfo.InvariantCulture) + "," + value.Y.ToString(CultureInfo.InvariantCulture) + "," + value.Width.ToString(CultureInfo.InvariantCulture) + "," + value.Height.ToString(CultureInfo.InvariantCulture));
        }

        public override Rect ReadJson(JsonReader reader, Type objectType, Rect existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value != null)
            {
                string? str = reader.Value.ToString();
                if (str != null)
                {
                    string[] arr = str.Split(',');
                    // Only exactly four parts build a Rect; any other count, or a null value,
                    // returns ExtendClass.EmptyRect. Splitting happens before parsing, so the
                    // thousands option never sees a comma. A part that fails to parse becomes 0,
                    // e.g. "10,20,abc,40" gives Rect(10, 20, 0, 40).
                    if (arr.Length == 4)
                    {
                        double x, y, w, h;
                        double.TryParse(arr[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x);
                        double.TryParse(arr[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y);
                        double.TryParse(arr[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out w);
                        double.TryParse(arr[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out h);
                        Rect rect = new Rect(x, y, w, h);
                        return rect;
                    }
                }
            }
            return ExtendClass.EmptyRect;
        }
    }

}
