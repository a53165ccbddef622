using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Common
{
    public static class IterationExtensions
    {
        /// <summary>
        /// Runs the operation on each item in order.
        /// </summary>
        public static void Loop<T>(this IEnumerable<T> enumerable, Action<T> operation)
        {
            foreach (var item in enumerable) operation(item);
        }

        /// <summary>
        /// The items that are a TResult, in source order; the others are left out.
        /// </summary>
        public static List<TResult> SelectAs<TResult>(this System.Collections.IEnumerable enumerable)
        {
            return enumerable.OfType<TResult>().ToList();
        }

        /// <summary>
        /// The items of a T sequence that are a TResult, in source order; the others are left out.
        /// </summary>
        public static List<TResult> SelectAs<TResult, T>(this IEnumerable<T> enumerable)
        {
            return enumerable.OfType<TResult>().ToList();
        }
    }
}
