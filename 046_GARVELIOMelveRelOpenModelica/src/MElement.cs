using System.Collections.Generic;

namespace GARVELIO.MelveRel.OpenModelica
{
    /// <summary>
    /// One line of a Modelica text built by the export: a keyword or type (Name) followed by a
    /// name or value (Value), with optional annotation and child elements. Children are further
    /// MElements or plain statement strings.
    /// </summary>
    partial class MElement
    {
        public MElement(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public string Annotation { get; set; }

        public List<object> Elements { get; } = new List<object>();

        public void Add(object element)
        {
            Elements.Add(element);
        }
    }

    internal static class ModelicaStringExtension
    {
        /// <summary>
        /// Each indent level adds two spaces, e.g. level 3 gives six.
        /// </summary>
        private const byte IndentSize = 2;

        internal static string Indent(this string str, int indentLevel)
        {
            return "".PadLeft(indentLevel * IndentSize) + str;
        }
    }
}
