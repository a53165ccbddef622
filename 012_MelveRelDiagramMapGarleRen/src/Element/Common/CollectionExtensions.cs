/*
 * Extension helpers over ICollection<T>, IEnumerable<T> and arrays that count, search, filter,
 * exclude, project and take minimum or maximum values; most of them return a new List<T>. Most
 * operations come in pairs. The compiler picks the ICollection<T> overload for collections because
 * it is the more specific type, and that overload can use Count or stop early on empty input. The
 * IEnumerable<T> overload has to enumerate. Several ICollection<T> overloads return the caller's
 * own List<T> when there is nothing to remove or filter, so the result may share the input
 * instance. Many methods turn null or empty input into 0, false or default instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.Core.Common;

namespace MelveRel.DiagramMap.GarleRen.Element.Common
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// A null or empty collection gives 0. Without a predicate the stored Count is returned
        /// without enumerating; otherwise each item is tested.
        /// </summary>
        public static int Count<T>(this ICollection<T> collection, Predicate<T> predicate = null)
        {
            var count = 0;
            if (!collection.IsNullOrEmpty())
            {
                if (predicate == null) return collection.Count;
                foreach (var item in collection) if (predicate(item)) count++;
            }

            return count;
        }

        /// <summary>
        /// Gives the same result as the collection overload, but it must walk the sequence even
        /// without a predicate because IEnumerable&lt;T&gt; exposes no count. A null sequence gives
        /// 0.
        /// </summary>
        public static int Count<T>(this IEnumerable<T> enumerable, Predicate<T> predicate = null)
        {
            var count = 0;
            if (enumerable != null)
            {
                if (predicate == null)
                {
                    foreach (var item in enumerable) count++;
                    return count;
                }

                foreach (var item in enumerable) if (predicate(item)) count++;
            }
            return count;
        }

        #region Queue

        /// <summary>
        /// Appends items in enumeration order and returns the same queue so calls can be chained.
        /// Null or empty items leave the queue unchanged.
        /// </summary>
        public static Queue<T> Enqueue<T>(this Queue<T> queue, ICollection<T> items)
        {
            if (!items.IsNullOrEmpty())
            {
                foreach (var item in items) queue.Enqueue(item);
            }

            return queue;
        }

        public static Queue<T> Enqueue<T>(this Queue<T> queue, IEnumerable<T> items)
        {
            if (items != null)
            {
                foreach (var item in items) queue.Enqueue(item);
            }

            return queue;
        }

        #endregion Queue

        /// <summary>
        /// When exclusions are present this goes through LINQ Except, which is a set difference and
        /// also drops duplicates: [1, 1, 2] excluding 2 gives [1]. With no exclusions, duplicates
        /// are kept and the caller's own List&lt;T&gt; may be returned instead of a copy.
        /// </summary>
        public static List<T> Exclude<T>(this ICollection<T> collection, params T[] excluded)
        {
            if (excluded.IsNotEmpty()) return collection.Except(excluded).ToList();
            return collection as List<T> ?? collection.ToList();
        }

        /// <summary>
        /// ToList always builds a new list here, so unlike the collection overload the result never
        /// shares the source instance.
        /// </summary>
        public static List<T> Exclude<T>(this IEnumerable<T> enumerable, params T[] excluded)
        {
            if (excluded.IsNotEmpty()) return enumerable.Except(excluded).ToList();
            return enumerable.ToList();
        }

        /// <summary>
        /// A null excluded sequence means nothing is excluded. A non-null but empty one still goes
        /// through Except and so still removes duplicates.
        /// </summary>
        public static List<T> Exclude<T>(this ICollection<T> collection, IEnumerable<T> excluded)
        {
            if (excluded != null) return collection.Except(excluded).ToList();
            return collection as List<T> ?? collection.ToList();
        }

        public static List<T> Exclude<T>(this IEnumerable<T> enumerable, IEnumerable<T> excluded)
        {
            if (excluded != null) return enumerable.Except(excluded).ToList();
            return enumerable.ToList();
        }

        /// <summary>
        /// Checks each item against every non-null exclusion with exclude.Equals(item), so the
        /// exclusion's Equals decides what matches, and duplicates of kept items survive. For
        /// example, [1, 1, 2, 3] excluding (2, null) gives [1, 1, 3], and the null entry is
        /// ignored.
        /// </summary>
        public static List<TResult> Exclude<TResult, T>(this ICollection<TResult> collection, params T[] excluded)
        {
            if (excluded.IsNotEmpty())
            {
                var list = new List<TResult>(collection.Count);
                bool isExcluded;
                foreach (var item in collection)
                {
                    isExcluded = false;
                    foreach (var exclude in excluded)
                    {
                        if (exclude != null)
                        {
                            // The assignment inside the condition records the match for the check
                            // below. The break stops scanning the remaining exclusions once one
                            // matches.
                            if (isExcluded = exclude.Equals(item))
                            {
                                break;
                            }
                        }
                    }
                    if (!isExcluded) list.Add(item);
                }

                return list;
            }
            else return collection as List<TResult> ?? collection.ToList();
        }

        /// <summary>
        /// Uses the same matching as the collection overload, but the list grows without a preset
        /// capacity because the sequence length is unknown.
        /// </summary>
        public static List<TResult> Exclude<TResult, T>(this IEnumerable<TResult> enumerable, params T[] excluded)
        {
            if (excluded.IsNotEmpty())
            {
                var list = new List<TResult>();
                bool isExcluded;
                foreach (var item in enumerable)
                {
                    isExcluded = false;
                    foreach (var exclude in excluded)
                    if (exclude != null) if (isExcluded = exclude.Equals(item)) break;
                    if (!isExcluded) list.Add(item);
                }

                return list;
            }
            else return enumerable.ToList();
        }

        /// <summary>
        /// excluded is enumerated again for every item, so a lazily produced sequence runs once per
        /// item. A null excluded returns every item.
        /// </summary>
        public static List<TResult> Exclude<TResult, T>(this ICollection<TResult> collection, IEnumerable<T> excluded)
        {
            if (excluded != null)
            {
                var list = new List<TResult>(collection.Count);
                bool isExcluded;
                foreach (var item in collection)
                {
                    isExcluded = false;
                    foreach (var exclude in excluded)
                    if (exclude != null) if (isExcluded = exclude.Equals(item)) break;
                    if (!isExcluded) list.Add(item);
                }

                return list;
            }
            else return collection as List<TResult> ?? collection.ToList();
        }

        public static List<TResult> Exclude<TResult, T>(this IEnumerable<TResult> enumerable, IEnumerable<T> excluded)
        {
            if (excluded != null)
            {
                var list = new List<TResult>();
                bool isExcluded;
                foreach (var item in enumerable)
                {
                    isExcluded = false;
                    foreach (var exclude in excluded)
                    if (exclude != null) if (isExcluded = exclude.Equals(item)) break;
                    if (!isExcluded) list.Add(item);
                }

                return list;
            }
            else return enumerable.ToList();
        }

        /// <summary>
        /// Returns true at the first item the predicate accepts and stops there. A null or empty
        /// collection, or a null predicate, gives false.
        /// </summary>
        public static bool Exists<T>(this ICollection<T> collection, Predicate<T> predicate)
        {
            if (!collection.IsNullOrEmpty() && predicate != null)
            {
                foreach (var item in collection)
                {
                    if (predicate(item)) return true;
                }
            }

            return false;
        }

        public static bool Exists<T>(this IEnumerable<T> enumerable, Predicate<T> predicate)
        {
            if (enumerable != null && predicate != null)
            {
                foreach (var item in enumerable)
                {
                    if (predicate(item)) return true;
                }
            }

            return false;
        }

        public static bool Exists<T, U>(this ICollection<T> collection, Predicate<T> predicate)
        {
            if (!collection.IsNullOrEmpty() && predicate != null)
            {
                foreach (var item in collection)
                {
                    if (predicate(item)) return true;
                }
            }

            return false;
        }

        public static bool Exists<T, U>(this IEnumerable<T> enumerable, Predicate<T> predicate)
        {
            if (enumerable != null && predicate != null)
            {
                foreach (var item in enumerable)
                {
                    if (predicate(item)) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Null elements are skipped, and matching uses elem.Equals(item), so the element's own
        /// Equals decides. Searching for null finds nothing unless some element's Equals accepts
        /// null.
        /// </summary>
        public static bool Exists<T>(this ICollection<T> collection, T item)
        {
            if (!collection.IsNullOrEmpty())
            {
                foreach (var elem in collection)
                {
                    if (elem != null && elem.Equals(item)) return true;
                }
            }

            return false;
        }

        public static bool Exists<T>(this IEnumerable<T> enumerable, T item)
        {
            if (enumerable != null)
            {
                foreach (var elem in enumerable)
                {
                    if (elem != null && elem.Equals(item)) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The searched value may have a different static type U from the elements; it is still
        /// compared through elem.Equals.
        /// </summary>
        public static bool Exists<T, U>(this ICollection<T> collection, U item)
        {
            if (!collection.IsNullOrEmpty())
            {
                foreach (var elem in collection)
                {
                    if (elem != null && elem.Equals(item)) return true;
                }
            }

            return false;
        }

        public static bool Exists<T, U>(this IEnumerable<T> enumerable, U item)
        {
            if (enumerable != null)
            {
                foreach (var elem in enumerable)
                {
                    if (elem != null && elem.Equals(item)) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null predicate means no filtering, and the whole collection comes back, possibly as
        /// the same List&lt;T&gt; instance. Otherwise a new list sized to Count holds the accepted
        /// items in their original order.
        /// </summary>
        public static List<T> Filter<T>(this ICollection<T> collection, Predicate<T> predicate)
        {
            if (predicate != null)
            {
                var filtered = new List<T>(collection.Count);
                foreach (var item in collection)
                {
                    if (predicate(item)) filtered.Add(item);
                }

                return filtered;
            }

            return collection as List<T> ?? collection.ToList();
        }

        public static List<T> Filter<T>(this IEnumerable<T> enumerable, Predicate<T> predicate)
        {
            if (predicate != null)
            {
                var filtered = new List<T>();
                foreach (var item in enumerable)
                {
                    if (predicate(item)) filtered.Add(item);
                }

                return filtered;
            }

            return enumerable.ToList();
        }

        /// <summary>
        /// When nothing matches, this returns default(T) (null for reference types) instead of
        /// throwing.
        /// </summary>
        public static T First<T>(this ICollection<T> collection, Predicate<T> predicate)
        {
            foreach (var item in collection)
            {
                if (predicate(item)) return item;
            }
            return default(T);
        }

        public static T First<T>(this IEnumerable<T> enumerable, Predicate<T> predicate)
        {
            foreach (var item in enumerable)
            {
                if (predicate(item)) return item;
            }
            return default(T);
        }

        /// <summary>
        /// A null collection, or one whose Count is 0, counts as empty. This check is what lets the
        /// public ICollection overloads tolerate null.
        /// </summary>
        private static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count <= 0;
        }

        /// <summary>
        /// Returns the input itself when it is already a List&lt;T&gt;, so changes to the result
        /// show up in the source; otherwise it makes a copy.
        /// </summary>
        public static List<T> List<T>(this ICollection<T> collection)
        {
            return collection as List<T> ?? collection.ToList();
        }

        public static List<T> List<T>(this IEnumerable<T> enumerable)
        {
            var list = enumerable.ToList();
            return list;
        }

        /// <summary>
        /// Projects every item through converter into a list, then takes the LINQ Max of that list.
        /// An empty collection gives default(TResult), for example 0 for int.
        /// </summary>
        public static TResult Max<TResult, T>(this ICollection<T> collection, Func<T, TResult> converter)
        {
            if (collection.Count > 0)
            {
                var list = collection.SelectAs(e => converter(e));
                if (list != null) return list.Max();
            }

            return default(TResult);
        }

        /// <summary>
        /// A null sequence gives default(TResult); otherwise the items are projected and the
        /// largest value is returned.
        /// </summary>
        public static TResult Max<TResult, T>(this IEnumerable<T> enumerable, Func<T, TResult> converter)
        {
            if (enumerable != null) return enumerable.SelectAs(e => converter(e)).Max();

            return default(TResult);
        }

        /// <summary>
        /// A null or empty collection gives default(TResult); otherwise the smallest projected
        /// value is returned.
        /// </summary>
        public static TResult Min<TResult, T>(this ICollection<T> collection, Func<T, TResult> converter)
        {
            if (!collection.IsNullOrEmpty()) return collection.SelectAs(e => converter(e)).Min();

            return default(TResult);
        }

        public static TResult Min<TResult, T>(this IEnumerable<T> enumerable, Func<T, TResult> converter)
        {
            return enumerable.SelectAs(e => converter(e)).Min();
        }

        /// <summary>
        /// Converts each item, in enumeration order, into a new list pre-sized to Count. The
        /// IEnumerable overload below does the same with a list that grows as needed.
        /// </summary>
        public static List<TResult> SelectAs<TResult, T>(this ICollection<T> collection, Func<T, TResult> converter)
        {
            var list = new List<TResult>(collection.Count);
            foreach (var item in collection) list.Add(converter(item));

            return list;
        }

        public static List<TResult> SelectAs<TResult, T>(this IEnumerable<T> enumerable, Func<T, TResult> converter)
        {
            var list = new List<TResult>();
            foreach (var item in enumerable) list.Add(converter(item));

            return list;
        }

        /// <summary>
        /// Copies from sourceStartIndex to the end: for length 5 and start 2 it copies the 3
        /// elements at indexes 2, 3 and 4. A start at or past the end returns null, not an empty
        /// array.
        /// </summary>
        public static T[] SubArray<T>(this T[] source, int sourceStartIndex)
        {
            if (source.IsEmpty() || sourceStartIndex >= source.Length) return null;

            var destLength = source.Length - sourceStartIndex;
            var destination = new T[destLength];
            for (int i = 0; i < destLength; i++) destination[i] = source[sourceStartIndex + i];

            return destination;
        }

        /// <summary>
        /// The requested length is clipped to what remains: length 5, start 3 and length 10 copy 2
        /// elements. A non-positive length or a start past the end returns null.
        /// </summary>
        public static T[] SubArray<T>(this T[] source, int sourceStartIndex, int length)
        {
            if (source.IsEmpty() || sourceStartIndex >= source.Length || length <= 0) return null;

            length = Math.Min(length, source.Length - sourceStartIndex);
            var destination = new T[length];
            for (int i = 0; i < length; i++) destination[i] = source[sourceStartIndex + i];

            return destination;
        }

        /// <summary>
        /// Adds up the converter results; a null or empty collection gives 0.
        /// </summary>
        public static int Sum<T>(this ICollection<T> collection, Func<T, int> converter)
        {
            var value = 0;
            if (!collection.IsNullOrEmpty())
            {
                foreach (var item in collection) value += converter(item);
            }

            return value;
        }

        /// <summary>
        /// Runs operation on each item for its side effects and returns the same collection so
        /// calls can be chained. A null or empty collection skips the loop.
        /// </summary>
        public static ICollection<T> Traverse<T>(this ICollection<T> collection, Action<T> operation)
        {
            if (!collection.IsNullOrEmpty())
            {
                foreach (var item in collection) operation(item);
            }

            return collection;
        }

        public static IEnumerable<T> Traverse<T>(this IEnumerable<T> enumerable, Action<T> operation)
        {
            foreach (var item in enumerable) operation(item);

            return enumerable;
        }
    }
}
