using System;
using System.Collections.Generic;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// Rule for creating a further element when another element is created.
    /// </summary>
    [Serializable]
    public sealed class CascadeCreateRule
    {
        /// <summary>
        /// Create element schema id
        /// </summary>
        public string CascadeSchemaId { get; set; }

        /// <summary>
        /// Mount level, > 0 => Propertie(1 - ...),  == 0 => Interior, < 0 => Relation(-1 - ...)
        /// </summary>
        public int MountLevel { get; set; }

        /// <summary>
        /// Mapping properties
        /// </summary>
        public Dictionary<string, string> MappingProperties { get; set; }
    }
}
