/*
 * Orders SimulationInstance objects through the current work's CompareDataItemAB, using each
 * context's schema id, sort index and value, plus a schema sort table that is cached in a static
 * field.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.Sim.Interfaces.Models;
using System.Collections.Generic;

namespace MelveRel.Sim.UI.Services
{
    /// <summary>
    /// SimulationInstance 比较器
    /// </summary>
    public class SimulationInstanceCompare : IComparer<SimulationInstance>
    {
        private static Dictionary<string, int> dic = null;

        public int Compare(SimulationInstance x, SimulationInstance y)
        {
            // The table loads on the first comparison, and once it is non-null it is never
            // reloaded.
            if (dic == null)
                SingleApp.Instance().CurrentWork.TryGetSchemaSortValues(out dic);
            return SingleApp.Instance().CurrentWork.CompareDataItemAB(
                x.Context.SchemaId, y.Context.SchemaId,
                x.Context.SortIndex, y.Context.SortIndex,
                x.Context.Value, y.Context.Value, dic);
        }
    }
}
