/*
 * Walks a non-empty list as a ring, keeping a single index that starts at -1 before any item is
 * chosen. MoveNext and MovePrevious wrap around the ends and report false when they wrap. GetNext
 * and GetPrevious move and then return the item, so callers can ignore the wrap flag. Select,
 * SelectPos, MoveToFirst and MoveToLast set the index directly.
 */
using System;
using System.Collections.Generic;

namespace reddit_for_blind.Utils
{
    public class CircularEnumerator<T>
    {
        private readonly List<T> items;
        private int pos = -1;

        public CircularEnumerator(List<T> items)
        {
            this.items = items ?? throw new ArgumentNullException(nameof(items));
            if (items.Count == 0)
            {
                throw new NotSupportedException("Circular enumerator doesn't support empty lists.");
            }
        }

        public bool MoveNext()
        {
            // The wrap check is made before moving. With Count 3 and position 2 the index becomes
            // 0 and false comes back; from the start position -1 it becomes 0 and returns true.
            bool canMove = pos != items.Count - 1;
            pos = (pos + 1) % items.Count;
            return canMove;
        }

        public bool MovePrevious()
        {
            // From position 0, or the start position -1, it goes to Count-1; from 0 it returns
            // false. With Count 3 and position 0: (0-1+3)%3 = 2.
            bool canChange = pos != 0;
            pos = (Math.Max(pos, 0) - 1 + items.Count) % items.Count;
            return canChange;
        }

        public T Current()
        {
            // Needs a prior move or selection first, since at the start position -1 the list
            // indexer throws.
            return items[pos];
        }

        public int CurrentPos()
        {
            return pos;
        }

        public void SelectPos(int pos)
        {
            //Make non-negative
            while (pos < 0)
                pos += items.Count;

            // With Count 3 and pos -4, the loop gives -4+3 = -1, then -1+3 = 2, and 2 % 3 = 2.
            this.pos = pos % items.Count;
        }

        public T GetNext()
        {
            MoveNext();
            return Current();
        }

        public T GetPrevious()
        {
            MovePrevious();
            return Current();
        }

        public bool Select(T item)
        {
            int index = items.IndexOf(item);
            if (index == -1)
            {
                return false;
            }

            pos = index;
            return true;
        }

        public bool MoveToFirst()
        {
            if (pos == 0)
            {
                return false;
            }
            pos = 0;
            return true;
        }

        public bool MoveToLast()
        {
            int index = items.Count - 1;
            if (pos == index)
            {
                return false;
            }
            pos = index;
            return true;
        }
    }

    public static class CircularEnumeratorExtensions
    {
        public static CircularEnumerator<T> GetCircularEnumerator<T>(this List<T> l)
        {
            if (l == null || l.Count == 0)
            {
                return null;
            }

            return new CircularEnumerator<T>(l);
        }
    }
}
