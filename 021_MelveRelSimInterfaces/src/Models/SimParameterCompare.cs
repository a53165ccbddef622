/*
 * Orders simulation parameters by passing their schema ids, sort indexes and display names to
 * DataExtends.CompareDataItemAB, together with a schema sort table.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using System.Collections.Generic;

namespace MelveRel.Sim.Interfaces.Models
{
    public class SimParameterCompare : IComparer<SimulationParameter>
    {
        /// <summary>
        /// A static cache shared by every comparer instance, filled on the first comparison and
        /// then reused. If the lookup leaves it null, the next comparison tries the lookup again.
        /// </summary>
        static Dictionary<string, int> dic;

        public int Compare(SimulationParameter? x, SimulationParameter? y)
        {
            if (dic == null)
                DataExtends.TryGetSchemaSortValues(SingleApp.Instance().CurrentWork, out dic);

            return DataExtends.CompareDataItemAB(SingleApp.Instance().CurrentWork, x.SchemaId, y.SchemaId, x.SortIndex, y.SortIndex, x.DisplayName, y.DisplayName, dic);
        }
    }
}
