using System;

using Avalonia;

using Newtonsoft.Json;


namespace MelveRel.DiagramMap.Core.Common
{
    public class RectConverter : JsonConverter<Rect>
    {
        public override void WriteJson(JsonWriter writer, Rect value, JsonSerializer serializer)
        {
            // Written as "x,y,w,h" using the current culture; where the decimal separator is a
            // comma the output will not split back into four parts.
            writer.WriteValue(value.X.ToString() + "," + value.Y.ToString() + "," + value.Width.ToString() + "," + value.Height.ToString());
        }

        public override Rect ReadJson(JsonReader reader, Type objectType, Rect existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value != null)
            {
                string? str = reader.Value.ToString();
                if (str != null)
                {
                    // Any text not split into exactly four parts gives EmptyRect; an unparsable
                    // part becomes 0.
                    string[] arr = str.Split(',');
                    if (arr.Length == 4)
                    {
                        double x, y, w, h;
                        double.TryParse(arr[0], out x);
                        double.TryParse(arr[1], out y);
                        double.TryParse(arr[2], out w);
                        double.TryParse(arr[3], out h);
                        Rect rect = new Rect(x, y, w, h);
                        return rect;
                    }
                }
            }
            return ExtendClass.EmptyRect;
        }
    }

}
