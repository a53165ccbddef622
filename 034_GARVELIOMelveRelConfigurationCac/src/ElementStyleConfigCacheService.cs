using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    /// <summary>
    /// The style properties the style panel offers, read from Configer\ElementStyleConfig.xml.
    /// </summary>
    public class ElementStyleConfigCacheService
    {
        private static readonly string configFileName = "ElementStyleConfig.xml";
        private static ElementStyleConfigCacheService _instance;

        private ElementStyleConfigCacheService()
        {
            StyleConfigView = new StyleConfigView();
        }

        public static ElementStyleConfigCacheService Instance()
        {
            if (_instance == null)
            {
                _instance = new ElementStyleConfigCacheService();
            }
            return _instance;
        }

        public StyleConfigView StyleConfigView { get; private set; }

        /// <summary>
        /// A missing or unreadable file leaves no style properties.
        /// </summary>
        public void ReadConfig()
        {
            var view = XmlConfigFile.Read<StyleConfigView>(XmlConfigFile.ConfigerPath(configFileName)) ?? new StyleConfigView();
            view.ElementStyleDefinitions ??= new List<ElementStyleDefinition>();
            view.MapPropertys ??= new List<StyleMapProperty>();
            StyleConfigView = view;
        }
    }

    /// <summary>
    /// All style property definitions, and the mappings that say which of them an element kind
    /// offers.
    /// </summary>
    [Serializable]
    [XmlRoot("StyleConfig")]
    public class StyleConfigView
    {
        public StyleConfigView()
        {
            ElementStyleDefinitions = new List<ElementStyleDefinition>();
            MapPropertys = new List<StyleMapProperty>();
        }

        public List<ElementStyleDefinition> ElementStyleDefinitions { get; set; }

        public List<StyleMapProperty> MapPropertys { get; set; }

        /// <summary>
        /// The definitions mapped to an element kind ("Diagram", "Shape", "Relation", "Class",
        /// "Control"), in definition order, as a new list holding the shared definition objects;
        /// null when no mapping has that id.
        /// </summary>
        public List<ElementStyleDefinition> this[string mapId]
        {
            get
            {
                var map = MapPropertys.Find(o => o.MapId == mapId && o.Category != "Additional");
                if (map == null)
                {
                    return null;
                }
                return ElementStyleDefinitions.FindAll(o => map.ElementStyleIds.Contains(o.ID));
            }
        }
    }

    /// <summary>
    /// Maps an element kind (MapId) to the ids of its style definitions. Category "Additional"
    /// marks extra definitions offered to elements whose schema generalises from the schema named
    /// by MapId.
    /// </summary>
    [Serializable]
    public class StyleMapProperty
    {
        public StyleMapProperty()
        {
            ElementStyleIds = new List<string>();
        }

        public string MapId { get; set; }

        public string Category { get; set; }

        public List<string> ElementStyleIds { get; set; }
    }
}
