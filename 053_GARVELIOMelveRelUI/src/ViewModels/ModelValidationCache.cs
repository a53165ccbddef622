/*
 * Holds validation results per string id in one shared instance reached through Instance, which
 * creates it on first access. AddCache stores or replaces, RemoveCache drops, and GetCache returns
 * the stored sequence or null.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class ModelValidationCache
    {
        private static ModelValidationCache instance;
        Dictionary<string, IEnumerable<ValidationResultEntity>> _cache = new Dictionary<string, IEnumerable<ValidationResultEntity>>();

        private ModelValidationCache()
        {

        }

        public static ModelValidationCache Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ModelValidationCache();
                }
                return instance;
            }
        }

        public void AddCache(string dataId, IEnumerable<ValidationResultEntity> data)
        {
            // Indexer assignment overwrites any existing entry for the same id instead of throwing
            // as Add would.
            _cache[dataId] = data;
        }

        public void RemoveCache(string dataId)
        {
            _cache.Remove(dataId);
        }

        public IEnumerable<ValidationResultEntity> GetCache(string prjId)
        {
            if (_cache.TryGetValue(prjId, out var data))
            {
                return data;
            }
            // Null, not an empty sequence, signals an unknown id.
            return null;
        }
    }
}
