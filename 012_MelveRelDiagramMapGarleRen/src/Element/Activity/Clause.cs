/*
 * Holds one branch of a conditional node as a list of regions: either a test region paired with a
 * body region, or a single else region. The public constructor checks that shape. The protected
 * one, used by Read, leaves the list empty, and Read restores only the business id from the
 * entity. Write emits the business id and one "region" child per region carrying that region's ID.
 */
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using Avalonia.Controls.Presenters;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
    public class Clause
    {
        #region field
        /// <summary>
        /// Filled once by the public constructor; nothing in this class adds or removes regions
        /// afterwards.
        /// </summary>
        protected List<ClauseRegion> m_regions = new List<ClauseRegion>();
        #endregion

        /// <summary>
        /// Business identifier of the clause
        /// </summary>
        public virtual string BusinessId { get; protected internal set; }

        /// <summary>
        /// Gets the regions that make up the clause
        /// </summary>
        public virtual ClauseRegion[] ClauseRegions
        {
            get
            {
                // Returns a copy, so callers cannot change the clause's own list through it.
                return m_regions.ToArray();
            }
        }

        /// <summary>
        /// Whether the clause consists of a single else region
        /// </summary>
        public bool IsElseClause
        {
            get
            {
                // A clause with no regions, such as one built by Read, does not count as an else
                // clause.
                return (m_regions.Count == 1) && (m_regions[0].RegionType == ClauseRegionType.Else);
            }
        }

        /// <summary>
        /// Creates a clause from a test and a body region, or from a single else region
        /// </summary>
        /// <param name="regions">regions of the clause</param>
        /// <exception cref="System.ArgumentNullException"/>
        /// <exception cref="System.ArgumentException"/>
        public Clause(params ClauseRegion[] regions)
        {
            if (regions == null)
                throw new ArgumentNullException("regions");

            if ((regions.Length == 0) || (regions.Length > 2))
                throw new ArgumentException("regions");

            if (1 == regions.Length)
            {
                if (regions[0] == null || ClauseRegionType.Else != regions[0].RegionType)
                    throw new ArgumentException("regions");
            }
            else
            {
                // Both regions must be non-null, and that is checked first so the later lambdas
                // never read a null. Then at least one region must be other than Test and at least
                // one other than Body. Test plus Body passes, while Test plus Test or Body plus
                // Body throws.
                if ((2 != regions.Count(r => r != null)) || (0 >= regions.Count(r => ClauseRegionType.Test != r.RegionType)) || (0 >= regions.Count(r => ClauseRegionType.Body != r.RegionType)))
                {
                    throw new ArgumentException("regions");
                }
            }

            m_regions.AddRange(regions);
        }

        protected Clause() { }

        public static Clause Read(EntityDefinition clauseEntity, bool isTemplate)
        {
            if (clauseEntity != null)
            {
                // The protected constructor skips all validation, so the clause starts with no
                // regions.
                Clause clause = new Clause();

                clause.BusinessId = clauseEntity.ReadString("businessID", isTemplate);

                return clause;
            }

            return null;
        }

        public virtual void Write(EntityDefinition clauseEntity, bool isTemplate)
        {
            // Nothing is written, not even the business id, when the clause holds no regions.
            if (m_regions.Count > 0)
            {
                if (!string.IsNullOrEmpty(BusinessId))
                    clauseEntity.Write("businessID", BusinessId);

                foreach (var region in m_regions)
                {
                    EntityDefinition regionEntity = clauseEntity.Write("region");
                    regionEntity.Write("regionId", region.ID);
                }
            }
        }
    }
}
