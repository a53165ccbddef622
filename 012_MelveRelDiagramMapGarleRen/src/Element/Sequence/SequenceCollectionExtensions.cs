using System.Collections.Generic;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence
{
    /// <summary>
    /// Sequence elements leave out items of their own type with Exclude(params T[]). Declared
    /// in this namespace so those calls bind here rather than being ambiguous between the
    /// one- and two-type-parameter overloads of CollectionExtensions.
    /// </summary>
    internal static class SequenceCollectionExtensions
    {
        public static List<T> Exclude<T>(this IEnumerable<T> enumerable, params T[] excluded)
        {
            return Common.CollectionExtensions.Exclude<T>(enumerable, excluded);
        }
    }
}
