/*
 * Adds or replaces data items, relations and map models in a BusinessModel's id-keyed
 * dictionaries, creating each dictionary on the first insert, and removes relations or maps by id.
 * Null arguments are ignored, so callers need not check first.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
namespace MelveRel.AppFrame.Core.Extends
{
    public static class DataServiceExtends
    {
        public static void SetDataItem(this BusinessModel bm, DataItem item)
        {
            if (item != null)
            {
                if (bm.DataModels == null)
                {
                    bm.DataModels = new Dictionary<string, DataItem>();
                }
                // Indexer assignment replaces any entry with the same Id instead of throwing like
                // Add; a null Id still throws.
                bm.DataModels[item.Id] = item;
            }
        }

        public static void SetDataRelation(this BusinessModel bm, DataRelation relation)
        {
            if (relation != null)
            {
                if (bm.Relations == null)
                {
                    bm.Relations = new Dictionary<string, DataRelation>();
                }
                bm.Relations[relation.Id] = relation;
            }
        }

        public static void RemoveByRelationId(this BusinessModel bm,string dataRelationId)
        {
            // Empty ids and a never-created dictionary are no-ops; Remove on an unknown id simply
            // returns false.
            if (!string.IsNullOrEmpty(dataRelationId) && bm.Relations != null)
            {
                bm.Relations.Remove(dataRelationId);
            }
        }

        public static void SetMapModel(this BusinessModel bm, MapSetModel map)
        {
            if (map != null)
            {
                // Created lazily, so MapModels stays null until a map is set.
                if (bm.MapModels == null)
                {
                    bm.MapModels = new Dictionary<string, MapSetModel>();
                }
                bm.MapModels[map.Id] = map;
            }
        }

        public static void RemoveByMapId(this BusinessModel bm, string mapId)
        {
            if (!string.IsNullOrEmpty(mapId) && bm.MapModels != null)
            {
                bm.MapModels.Remove(mapId);
            }
        }
    }
}
