/*
 * Keeps a list of items with a cursor into it and lets callers step forward, back, to the first
 * item or to the last, fetching more items through optional loader delegates when the cursor
 * reaches either end. The loaders are wrapped so that a call within two seconds of the previous
 * one returns null. When items are Reddit Message objects, a fetched page is cut off at the
 * message that already heads the list. An optional post-filter drops unwanted items from the
 * initial list and from every fetched page. CurrentPos is -1 while nothing is selected, and of the
 * stepping methods only Next starts from that state.
 */
using Reddit.Things;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace reddit_for_blind.Models
{
    public class StreamedContainer<T>
    {
        private List<T> StreamedItems;
        public Func<T, List<T>> LoadBefore { get; }
        public Func<T, List<T>> LoadAfter { get; }
        /// <summary>
        /// Index of the selected item, or -1 when none is selected.
        /// </summary>
        private int CurrentPos = -1;

        public StreamedContainer(List<T> initialItems, Func<T, List<T>> LoadItemsBefore = null, Func<T, List<T>> LoadItemsAfter = null, Func<T, bool> postFilter = null)
        {
            // A null initial list becomes an empty one; the same post-filter is applied here and
            // to loaded pages.
            StreamedItems = initialItems?.Where(i => postFilter == null || postFilter(i)).ToList() ?? new List<T>();
            LoadBefore = WrapWithTimer(LoadItemsBefore, postFilter, false);
            LoadAfter = WrapWithTimer(LoadItemsAfter, postFilter, true);
        }

        /// <summary>
        /// Returns null when no loader is given, which Next and Previous treat as loading disabled.
        /// Each wrapper captures its own loading flag, so the before and after loaders throttle
        /// independently; the flag clears on a timer 2000 ms after a call starts.
        /// </summary>
        private Func<T, List<T>> WrapWithTimer(Func<T, List<T>> f, Func<T, bool> postFilter, bool goingDown)
        {
            if (f == null) return null;
            bool loading = false;
            return (a) =>
            {
                // A call during the throttle window returns null, which callers read as nothing
                // loaded.
                if (loading) return null;
                loading = true;
                var t = new Timer(2000) { AutoReset = false };
                t.Elapsed += (sender, e) => { loading = false; };
                t.Start();
                var next = f(a);
                if (next != null && next.Count != 0)
                {
                    // The as-cast yields null unless T is Message, so other item types pass
                    // through unchanged. Example: the list starts with m5 and a fetched page is
                    // m7, m6, m5, m4; TakeWhile keeps m7 and m6.
                    var firstStreamedMessage = StreamedItems.Count > 0 ? (object)StreamedItems[0] as Message : null;
                    if (firstStreamedMessage != null)
                        next = next.Cast<Message>().TakeWhile(m => m.Fullname != firstStreamedMessage.Fullname).Cast<T>().ToList();
                    if (postFilter != null)
                    {
                        // A page with no item passing the filter is skipped by fetching again,
                        // anchored on its last item when going down and its first when going up.
                        // The loop stops on a page with a match or on an empty or null page. These
                        // inner calls use the raw loader, so they are not throttled.
                        while (next != null && next.Count > 0 && next.Where(postFilter).Count() == 0)
                            next = f(goingDown ? next.Last() : next.First());
                        if (next == null || next.Count == 0) return next;
                        next = next.Where(postFilter).ToList();
                        // The message cut is repeated because pages fetched in the loop above
                        // never went through the first cut.
                        if (firstStreamedMessage != null)
                            next = next.Cast<Message>().TakeWhile(m => m.Fullname != firstStreamedMessage.Fullname).Cast<T>().ToList();
                    }
                }
                return next;
            };
        }

        /// <summary>
        /// Inserts items at the front in their given order and raises CurrentPos once per item, so
        /// a selected item stays selected. From -1 the cursor ends on items.Count - 1, the last
        /// inserted item.
        /// </summary>
        public void AddRangeToStart(List<T> items)
        {
            for (var i = 0; i < items.Count; i++)
            {
                StreamedItems.Insert(i, items[i]);
                CurrentPos++;
            }
        }

        public int Count { get => StreamedItems.Count; }

        /// <summary>
        /// Example: with three items and CurrentPos 2, removal leaves Count 2 and CurrentPos clamps
        /// to 1. Removing the only item leaves -1.
        /// </summary>
        public void RemoveCurrent()
        {
            if (CurrentPos < 0) return;
            StreamedItems.RemoveAt(CurrentPos);
            if (CurrentPos > StreamedItems.Count - 1) CurrentPos = StreamedItems.Count - 1;
            if (StreamedItems.Count == 0) CurrentPos = -1;
        }

        /// <summary>
        /// Selects the first match by index. It returns false and leaves the cursor unchanged when
        /// nothing matches or the list is empty.
        /// </summary>
        public bool SelectFromLoaded(Predicate<T> selector)
        {
            if (!HasItems()) return false;
            for (var i = 0; i < StreamedItems.Count; i++)
            {
                if (selector(StreamedItems[i]))
                {
                    CurrentPos = i;
                    return true;
                }
            }
            return false;
        }

        public bool Next(bool allowLoading = true) => Next(out _, allowLoading);

        /// <summary>
        /// At the end, or with an empty list, this asks LoadAfter for items after Current(), which
        /// is default(T) when nothing is selected. It appends them, then retries once with loading
        /// off, so each call makes at most one fetch. A throttled or empty load returns false and
        /// leaves the cursor in place.
        /// </summary>
        public bool Next(out T nextItem, bool allowLoading = true)
        {
            allowLoading &= LoadAfter != null;
            if (StreamedItems.Count == 0 || CurrentPos == StreamedItems.Count - 1)
            {
                if (allowLoading)
                {
                    var nextSet = LoadAfter(Current());
                    if (nextSet != null && nextSet.Count > 0)
                        StreamedItems.AddRange(nextSet);
                    return Next(out nextItem, false);
                }
                else
                {
                    nextItem = default(T);
                    return false;
                }
            }
            CurrentPos++;
            nextItem = Current();
            return true;
        }

        public bool Previous(bool allowLoading = true) => Previous(out _, allowLoading);

        /// <summary>
        /// From -1 nothing moves. At index 0, loaded items go in front and CurrentPos becomes their
        /// count, so it still points at the same item; the retry then steps onto the item just
        /// before it. Example: 3 loaded items give CurrentPos 3, then 2.
        /// </summary>
        public bool Previous(out T previousItem, bool allowLoading = true)
        {
            allowLoading &= LoadBefore != null;
            if (CurrentPos == -1)
            {
                previousItem = default(T);
                return false;
            }
            if (CurrentPos == 0)
            {
                if (allowLoading)
                {
                    var prevSet = LoadBefore(Current());
                    if (prevSet != null && prevSet.Count > 0)
                    {
                        StreamedItems.InsertRange(0, prevSet);
                        CurrentPos = prevSet.Count;
                    }
                    return Previous(out previousItem, false);
                }
                else
                {
                    previousItem = default(T);
                    return false;
                }
            }
            CurrentPos--;
            previousItem = Current();
            return true;
        }

        public T Current() => CurrentPos == -1 ? default(T) : StreamedItems[CurrentPos];

        public void Reset() => CurrentPos = -1;

        public bool First(bool allowLoading = true) => First(out _, allowLoading);

        /// <summary>
        /// With nothing selected this returns false. When already at index 0, Previous may load
        /// earlier items, and CurrentPos is then forced to 0, the first element of the loaded
        /// block.
        /// </summary>
        public bool First(out T firstItem, bool allowLoading = true)
        {
            if (CurrentPos == -1)
            {
                firstItem = default(T);
                return false;
            }
            if (CurrentPos == 0 && allowLoading)
            {
                Previous(out T _, allowLoading);
            }
            CurrentPos = 0;
            firstItem = Current();
            return true;
        }

        public bool IsFirst() => CurrentPos == 0;
        /// <summary>
        /// Reports false when nothing is selected, although an empty list also makes Count - 1
        /// equal -1.
        /// </summary>
        public bool IsLast() => CurrentPos == -1 ? false : CurrentPos == StreamedItems.Count - 1;

        public bool Last(bool allowLoading = true) => Last(out _, allowLoading);

        /// <summary>
        /// Mirrors First: at the last index Next may append a page, and the cursor then moves to
        /// the new last item.
        /// </summary>
        public bool Last(out T lastItem, bool allowLoading = true)
        {
            if (CurrentPos == -1)
            {
                lastItem = default(T);
                return false;
            }
            if (CurrentPos == StreamedItems.Count - 1 && allowLoading)
            {
                Next(out T _, allowLoading);
            }
            CurrentPos = StreamedItems.Count - 1;
            lastItem = Current();
            return true;
        }

        /// <summary>
        /// Null-safe, although the constructor always assigns a list.
        /// </summary>
        public bool HasItems() => (StreamedItems?.Count ?? 0) > 0;
    }
}
