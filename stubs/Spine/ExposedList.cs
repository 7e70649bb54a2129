// Stand-in for the Spine runtime's ExposedList (small working replacement: a list whose backing array is
// public as Items).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items = new T[0];
        public int Count;

        /// <summary>
        /// Add is internal in this stub, unlike the Spine runtime, where it is public, so code
        /// outside the assembly cannot fill a list.
        /// </summary>
        internal void Add(T item)
        {
            if (Count == Items.Length)
            {
                Array.Resize(ref Items, Math.Max(4, Count * 2));
            }
            Items[Count++] = item;
        }

        public bool Contains(T item)
        {
            return Array.IndexOf(Items, item, 0, Count) >= 0;
        }

        public int FindIndex(Predicate<T> match)
        {
            return Array.FindIndex(Items, 0, Count, match);
        }

        public ExposedList<T> FindAll(Predicate<T> match)
        {
            ExposedList<T> found = new ExposedList<T>();
            for (int i = 0; i < Count; i++)
            {
                if (match(Items[i]))
                {
                    found.Add(Items[i]);
                }
            }
            return found;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return Items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
