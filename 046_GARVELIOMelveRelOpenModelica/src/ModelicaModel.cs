using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GARVELIO.MelveRel.OpenModelica
{
    /// <summary>
    /// The part of OpenModelica's getModelInstance JSON that the import reads: the class name,
    /// its restriction (model, block, ...) and its elements.
    /// </summary>
    public class ModelicaModel
    {
        public string Name { get; set; }

        public string Restriction { get; set; }

        public List<Element> Elements { get; set; }
    }

    /// <summary>
    /// One element of a getModelInstance class: a component with its type, modifiers
    /// (e.g. {"start": "1"}), binding value and comment.
    /// </summary>
    public class Element
    {
        public string Name { get; set; }

        /// <summary>
        /// getModelInstance writes a predefined type as a plain name ("Real") and any other type
        /// as an object holding the instance of that class; both are read as the type's name.
        /// </summary>
        [JsonConverter(typeof(ModelicaTypeNameConverter))]
        public string Type { get; set; }

        public string Comment { get; set; }

        public JsonElement Modifiers { get; set; }

        public ElementValue Value { get; set; }
    }

    /// <summary>
    /// The "value" of an element; Binding is the bound expression, e.g. 1.5, true or "text".
    /// </summary>
    public class ElementValue
    {
        public JsonElement Binding { get; set; }
    }

    internal class ModelicaTypeNameConverter : JsonConverter<string>
    {
        public override string Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            using var document = JsonDocument.ParseValue(ref reader);
            var root = document.RootElement;
            switch (root.ValueKind)
            {
                case JsonValueKind.String:
                    return root.GetString();
                case JsonValueKind.Object:
                    return root.TryGetProperty("name", out var name) && name.ValueKind == JsonValueKind.String
                        ? name.GetString()
                        : null;
                default:
                    return null;
            }
        }

        public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value);
        }
    }
}
