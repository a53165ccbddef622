using System.Collections.Generic;

namespace MelveRel.AppFrame.Core
{
    /// <summary>
    /// Double-ended queue: items are added at the tail and removed from either end. The capacity
    /// is only a hint; the owner keeps the size in check.
    /// </summary>
    internal sealed class Deque<T>
    {
        private readonly LinkedList<T> items = new LinkedList<T>();

        public Deque(int capacity)
        {
        }

        public int Count
        {
            get { return items.Count; }
        }

        public void AddTail(T item)
        {
            items.AddLast(item);
        }

        /// <summary>
        /// Throws InvalidOperationException when empty.
        /// </summary>
        public T RemoveHead()
        {
            T item = GetHead();
            items.RemoveFirst();
            return item;
        }

        /// <summary>
        /// Throws InvalidOperationException when empty.
        /// </summary>
        public T RemoveTail()
        {
            T item = GetTail();
            items.RemoveLast();
            return item;
        }

        /// <summary>
        /// Throws InvalidOperationException when empty.
        /// </summary>
        public T GetTail()
        {
            if (items.Count == 0)
            {
                throw new System.InvalidOperationException("The deque is empty.");
            }
            return items.Last.Value;
        }

        private T GetHead()
        {
            if (items.Count == 0)
            {
                throw new System.InvalidOperationException("The deque is empty.");
            }
            return items.First.Value;
        }

        public void Clear()
        {
            items.Clear();
        }
    }
}
