using System;
using System.Collections.Generic;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// Rule for creating an element when one item is dragged onto a target in a given diagram type.
    /// </summary>
    [Serializable]
    public sealed class DragToCreateRule
    {
        /// <summary>
        /// Target diagram type
        /// </summary>
        public string TargetDiagram { get; set; }

        /// <summary>
        /// Target element
        /// </summary>
        public string TargetElement { get; set; }

        /// <summary>
        /// Create element schema id
        /// </summary>
        public string CreateSchemaId { get; set; }

        /// <summary>
        /// Mapping properties
        /// </summary>
        public Dictionary<string, string> MappingProperties { get; set; }
    }
}
