using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Algorithm
{
    /// <summary>
    /// List-backed queue ordered by T's comparison; Dequeue always takes the item at index 0.
    /// </summary>
    public class PriorityQueue<T> where T : System.IComparable<T>
    {
        private List<T> items = new List<T>();

        public List<T> Items => items;

        public void Enqueue(T item)
        {
            // When an AGraphNode with the same F is already queued, the new item goes in ahead of
            // it, so among equal F the latest added comes out first.
            T old = items.FirstOrDefault(s => !ReferenceEquals(s, item) && s as AGraphNode != null && item as AGraphNode != null && (s as AGraphNode).F == (item as AGraphNode).F);
            if (old != null)
            {
                int index = items.IndexOf(old);
                if (index >= 0)
                {
                    // Going in ahead of the first equal-F node keeps the list in order.
                    items.Insert(index, item);
                }
            }
            else
            {
                items.Add(item);
                items.Sort();
            }
        }

        public T Dequeue()
        {
            // Throws InvalidOperationException on an empty queue; check IsEmpty first.
            T item = items.First();
            items.RemoveAt(0);
            return item;
        }

        public bool IsEmpty()
        {
            return items.Count == 0;
        }
    }

    public class SortedSetPriorityQueue<T>
    {
        private readonly SortedSet<T> _items;
        // Queue order of each held item; it breaks ties between equal-priority items, which
        // SortedSet would otherwise drop as duplicates.
        private readonly Dictionary<T, long> _order = new Dictionary<T, long>();
        private long _next;

        public SortedSetPriorityQueue()
        {
            _items = new SortedSet<T>(Comparer<T>.Create((a, b) =>
            {
                int result = Comparer<T>.Default.Compare(a, b);
                return result != 0 ? result : _order[a].CompareTo(_order[b]);
            }));
        }

        public SortedSet<T> Items => _items;

        public void Enqueue(T item)
        {
            // Equal-priority items are both queued and come out in the order they went in; the
            // same item queued twice is held once.
            if (!_order.ContainsKey(item))
                _order[item] = _next++;
            _items.Add(item);
        }

        public T Dequeue()
        {
            // Min is default(T) on an empty set, which is returned as is.
            T item = _items.Min;
            if (item != null)
            {
                _items.Remove(item);
                _order.Remove(item);
            }

            return item;
        }

        public bool IsEmpty()
        {
            return _items.Count == 0;
        }
    }
}
