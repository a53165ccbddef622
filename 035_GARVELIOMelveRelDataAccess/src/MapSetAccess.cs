/*
 * Finds the diagrams, held as MapSetModel, that relate to a data item in the current work. These
 * are the map sets that own an element the item relates to, and the map sets the item owns.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using System.Collections.Concurrent;

namespace GARVELIO.MelveRel.DataAccess
{
    public class MapSetAccess : IMapSetAccess
    {
        /// <summary>
        /// A map set holding several of the item's targets is added once, matched by Id, in
        /// first-seen order.
        /// </summary>
        List<MapSetModel> IMapSetAccess.GetBelongDiagram(string dataItemId)
        {
            List<MapSetModel> sets = new();
            if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, dataItemId, out var relations))
            {
                foreach (var relation in relations)
                {
                    if (DataExtends.TryGetElementItem(SingleApp.Instance().CurrentWork, relation.TargetId, out var element))
                    { 
                        if (DataExtends.TryGetMapSet(SingleApp.Instance().CurrentWork, element!.OwnerId, out var mapSetModel))
                        {
                            if (!sets.Exists(o => o.Id == mapSetModel!.Id))
                            {
                                sets.Add(mapSetModel!);
                            }
                        }
                    }
                }
            }
            return sets;
        }

        List<MapSetModel> IMapSetAccess.GetOwnedDiagrams(string dataItemId)
        {
            // Parallel.ForEach adds from several threads, so matches go into a ConcurrentBag and
            // the returned order is not fixed.
            ConcurrentBag<MapSetModel> bag = new();
            List<MapSetModel> sets = new();
            if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItemId, out var items))
            {
                Parallel.ForEach(items, item =>
                {
                    var category = DataExtends.GetDataItemCategory(SingleApp.Instance().CurrentWork, item.SchemaId);
                    // An item is kept only if its schema's category is MapSet and it is also a
                    // MapSetModel instance.
                    if (category == DataCategory.MapSet)
                    {
                        if (item is MapSetModel mapSetModel)
                        {
                            bag.Add(mapSetModel);
                        }
                    }
                });
                sets = bag.ToList();
            }
            return sets;
        }
    }
}
