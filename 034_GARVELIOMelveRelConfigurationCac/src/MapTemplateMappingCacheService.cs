using System.Collections.Generic;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    /// <summary>
    /// Lookup from a schema id (metaclass or stereotype) to the map type of its symbol, built from
    /// the project options' symbol styles.
    /// </summary>
    public class MapTemplateMappingCacheService
    {
        private static MapTemplateMappingCacheService _instance;
        private Dictionary<string, string> mapTypes = new Dictionary<string, string>();

        private MapTemplateMappingCacheService()
        {
        }

        public static MapTemplateMappingCacheService Instance()
        {
            if (_instance == null)
            {
                _instance = new MapTemplateMappingCacheService();
            }
            return _instance;
        }

        /// <summary>
        /// Rebuilds the lookup from the project options, so those must be read first. Styles
        /// without an id or a map type are skipped; for a repeated id the first style wins.
        /// </summary>
        public void InitData()
        {
            var result = new Dictionary<string, string>();
            foreach (var item in ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems)
            {
                if (string.IsNullOrEmpty(item?.Id) || string.IsNullOrEmpty(item.MapTemplate?.MapType))
                {
                    continue;
                }
                result.TryAdd(item.Id, item.MapTemplate.MapType);
            }
            mapTypes = result;
        }

        public bool TryGetMapTypeBySchemaId(string schemaId, out string mapType)
        {
            mapType = null;
            if (string.IsNullOrEmpty(schemaId))
            {
                return false;
            }
            return mapTypes.TryGetValue(schemaId, out mapType);
        }
    }
}
