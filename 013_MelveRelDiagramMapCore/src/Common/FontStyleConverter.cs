/*
 * Stores an Avalonia FontStyle in JSON as its integer value in string form and reads it back.
 */
using Avalonia.Media;

using Newtonsoft.Json;

using System;

namespace MelveRel.DiagramMap.Core.Common
{
    public class FontStyleConverter : JsonConverter<FontStyle>
    {
        public override FontStyle ReadJson(JsonReader reader, Type objectType, FontStyle existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value != null)
            {
                int r = 0;
                if (int.TryParse(reader.Value.ToString(), out r))
                    return (FontStyle)r;
            }
            // A null or non-integer value keeps the existing value.
            return existingValue;
        }

        public override void WriteJson(JsonWriter writer, FontStyle value, JsonSerializer serializer)
        {
            writer.WriteValue(((int)value).ToString());
        }
    }
}
