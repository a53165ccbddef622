/*
 * Picks the shapes sitting at the lowest or highest vertical edge after the excluded shapes are
 * dropped, keeping every shape tied at that edge; an empty result means nothing was left after
 * exclusion.
 */
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence
{
    internal static class ElementExtensions
    {
        /// <summary>
        /// Ties are found with exact == on Bottom, so shapes whose bottoms differ by any fraction
        /// are not grouped together.
        /// </summary>
        public static List<T> GetLowermost<T>(this IEnumerable<T> enumerable, params T[] excluded) where T : IShape
        {
            List<T> items = enumerable.Exclude(excluded);
            if (items.IsNotEmpty())
            {
                double bottom = items.Max(s => s.Bottom);
                return items.Where(s => s.Bottom == bottom).ToList();
            }

            return new List<T>();
        }
        /// <summary>
        /// This overload takes its bottom value from whichever item ElementYComparer sorts last,
        /// not from a Max over Bottom; it then returns every item with that same Bottom.
        /// </summary>
        public static List<IShape> GetLowermost(this List<IShape> shapes, params IShape[] excluded)
        {
            List<IShape> items = shapes.Except(excluded).ToList();
            if (0 == items.Count)
                return new List<IShape>();
            items.Sort(new ElementYComparer());
            double bottom = items[items.Count - 1].Bottom;
            return items.Where(s => s.Bottom == bottom).ToList();
        }
        public static List<T> GetUppermost<T>(this IEnumerable<T> shapes, params T[] excluded) where T : IShape
        {
            List<T> items = shapes.Exclude(excluded);
            if (items.IsNotEmpty())
            {
                double top = items.Min(s => s.Top);
                // The same exact-equality tie rule applies to Top.
                return items.Filter(s => s.Top == top);
            }

            return new List<T>();
        }

        /// <summary>
        /// A null sequence gives -1 instead of throwing; an empty sequence is left to
        /// Common.CollectionExtensions.Max.
        /// </summary>
        public static double GetLowermostBottom<T>(this IEnumerable<T> enumerable) where T : IShape
        {
            return enumerable != null ? Common.CollectionExtensions.Max<double, T>(enumerable, r => r.Bottom) : -1;
        }
    }
}
