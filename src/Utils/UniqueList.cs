/*
 * Lists that keep each entry at most once by pairing the list with a shadow HashSet that answers
 * membership tests, so duplicates are dropped silently. The string version ignores case under the
 * current culture and can cap its size.
 */
using System;
using System.Collections.Generic;

namespace Quaretix.InShop.Utils
{
    public class UniqueList : List<string>
    {
        /// <summary>
        /// These members hide the List methods rather than override them, so they apply only when
        /// called through a UniqueList reference.
        /// </summary>
        public new bool Contains(string item)
        {
            return _uniqTable.Contains(item);
        }

        public new void Add(string item)
        {
            if (!_uniqTable.Contains(item))
            {
                bool maxNotExceeded = true;
                if (MaxCapacity.HasValue)
                {
                    // With MaxCapacity 3 and Count 3, the comparison is false and the item is
                    // dropped.
                    maxNotExceeded = Count < MaxCapacity;
                }

                if (maxNotExceeded)
                {
                    _uniqTable.Add(item);
                    base.Add(item);
                }
            }
        }

        /// <summary>
        /// Sends each item through Add so the duplicate check and the cap apply one by one; "a"
        /// then "A" keeps only "a".
        /// </summary>
        public void AddRange(IEnumerable<string> items)
        {
            foreach (var i in items)
            {
                Add(i);
            }
        }

        public new void Clear()
        {
            base.Clear();
            _uniqTable.Clear();
        }

        /// <summary>
        /// Compares case-insensitively under the current culture.
        /// </summary>
        HashSet<string> _uniqTable = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);

        public int? MaxCapacity { get; set; }
    }

    public class UniqueList<T> : List<T>
    {
        public new bool Contains(T item)
        {
            return _uniqTable.Contains(item);
        }

        public new void Add(T item)
        {
            if (!_uniqTable.Contains(item))
            {
                _uniqTable.Add(item);
                base.Add(item);
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var i in items)
            {
                Add(i);
            }
        }

        public new void Clear()
        {
            base.Clear();
            _uniqTable.Clear();
        }

        HashSet<T> _uniqTable = new HashSet<T>();
    }
}
