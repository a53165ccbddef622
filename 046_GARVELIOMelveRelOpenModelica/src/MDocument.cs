/*
 * Renders a tree of MElements as Modelica-style source text. GetString walks each top-level
 * element, and GetElements recurses into its children, which may be nested MElements or raw
 * strings. For each element, GenerateScript writes the header line and AddEnd writes the closing
 * line. Indentation grows by one per nesting level, except that equation and algorithm headers
 * step back one level.
 */
using System.Collections.Generic;
using System.Text;
using GARVELIO.MelveRel.Extend;


namespace GARVELIO.MelveRel.OpenModelica
{

    class MDocument
    {
        /// <summary>
        /// Top-level elements, rendered in insertion order by GetString.
        /// </summary>
        List<MElement> Elements { get; } = new List<MElement>();



        public void Add(MElement element)
        {
            this.Elements.Add(element);
        }

        public string GetString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var item in Elements)
            {
                // Top-level headers get no indent, no semicolon and no annotation, unlike nested
                // ones.
                sb.AppendLine($"{item.Name} {item.Value}");
                this.GetElements(item, sb, 1);
                this.AddEnd(item, sb, 0);
            }

            return sb.ToString();
        }

        private void GetElements(MElement element, StringBuilder sb, int indentLevel)
        {
            foreach (var item in element.Elements)
            {
                if (item is MElement mitem)
                {
                    // Passed by ref, so an equation or algorithm header also lowers the level for
                    // the remaining siblings in this loop.
                    this.GenerateScript(mitem, sb, ref indentLevel);
                    this.GetElements(mitem, sb, indentLevel + 1);
                    this.AddEnd(mitem, sb, indentLevel);
                }
                else if (item is string strValue)
                {
                    // A plain string becomes one statement, e.g. "x = 1" gives "x = 1;".
                    sb.AppendLine((strValue + ";").Indent(indentLevel));
                }
            }

            // Diagram annotations are written after all children and without indent, so they land
            // just before the element's end line.
            if (String.IsNullOrWhiteSpace(element.Annotation) == false && element.Annotation.Contains("Diagram"))
            {
                sb.AppendLine($"{element.Annotation};");
            }
        }

        private void GenerateScript(MElement element, StringBuilder sb, ref int indentLevel)
        {
            string script;

            if (String.IsNullOrWhiteSpace(element.Name) == true)
            {
                script = element.Value ?? "";
            }
            else if (String.IsNullOrWhiteSpace(element.Value) == true)
            {
                script = element.Name ?? "";
            }
            else
            {
                script = element.Name + " " + element.Value;
            }

            // Other annotations are appended with no separator, e.g. "Real x" plus "(start=0)"
            // gives "Real x(start=0)".
            if (String.IsNullOrWhiteSpace(element.Annotation) == false && element.Annotation.Contains("Diagram") == false)
            {
                script += element.Annotation;
            }

            // Class-like headers take no semicolon because AddEnd closes them later; any other
            // element becomes a single statement.
            switch (element.Name)
            {
                case "model":
                case "package":
                case "connector":
                case "block":
                    sb.AppendLine(script.Indent(indentLevel));

                    break;

                case "equation":
                case "algorithm":
                    // Moves the section keyword out one level; its children, at indentLevel + 1,
                    // return to the original level.
                    indentLevel--;
                    sb.AppendLine(script.Indent(indentLevel));
                    break;

                default:
                    sb.AppendLine((script + ";").Indent(indentLevel));
                    break;
            }
        }

        private void AddEnd(MElement element, StringBuilder sb, int indentLevel)
        {
            if (element.Name == "model" || element.Name == "package" || element.Name == "connector" || element.Name == "block")
            {
                sb.AppendLine(("end " + element.Value + ";").Indent(indentLevel));
            }

            // A type is closed only when it holds more than one child.
            if (element.Name == "type" && element.Elements.Count > 1)
            {
                sb.AppendLine(("end " + element.Value + ";").Indent(indentLevel));
            }
        }
    }
}
