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
        private readonly SortedSet<T> _items = new SortedSet<T>();

        public SortedSet<T> Items => _items;

        public void Enqueue(T item)
        {
            // SortedSet drops an item that compares equal to one already held, so equal-priority
            // items cannot both be queued.
            _items.Add(item);
        }

        public T Dequeue()
        {
            // Min is default(T) on an empty set, which is returned as is.
            T item = _items.Min;
            if (item != null)
                _items.Remove(item);

            return item;
        }

        public bool IsEmpty()
        {
            return _items.Count == 0;
        }
    }
}
