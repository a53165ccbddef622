namespace GARVELIO.MelveRel.OpenModelica
{
    partial class MElement
    {
        /// <summary>
        /// A component with a modification, e.g. <c>Modelica.StateGraph.Step s1(nIn=1,nOut=1)</c>.
        /// The value property is named after the component and kept in the export's list, so the
        /// connections between state graph components can find it by its data item id.
        /// </summary>
        public MElement(string name, string value, ValueProperty valueProperty)
            : this(name, value + "(" + valueProperty.Content + ")")
        {
            valueProperty.Name = value;
            ModelicaExportService.ValueProperties.Add(valueProperty);
        }
    }

    /// <summary>
    /// A state graph component written by the export: the data item's id, its kind
    /// (Initial, SimpleState, Transition), its modification text and its component name.
    /// </summary>
    class ValueProperty
    {
        public string Id { get; set; }

        public string Type { get; set; }

        public string Content { get; set; }

        public string Name { get; set; }
    }
}
