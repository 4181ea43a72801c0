/*
 * Cycles through subreddit name suggestions for typed text: new text fetches suggestions from
 * Reddit, and passing back the last returned name steps forward or backward through the cached
 * list, wrapping at both ends, using the shared list, last result and position.
 */
using System.Collections.Generic;
using Reddit;
using Reddit.Things;
using reddit_for_blind.Interfaces;


namespace reddit_for_blind.Utils
{
    public class SRAutoComplete : IAutoComplete
    {
        public SRAutoComplete(RedditClient reddit)
        {
            Reddit = reddit;
        }

        private RedditClient Reddit { get; }

        private List<SubredditAutocompleteResult> autoCompletes;
        private string lastAuto = "";
        private int pos = -1;

        public string AutoComplete(string query)
        {
            // Any text other than the last returned name fetches a new list and resets the
            // position.
            if (!query.Equals(lastAuto))
            {
                autoCompletes = Reddit.SubredditAutocomplete(query, true, true);
                pos = -1;
            }

            if (autoCompletes.IsNullOrEmpty())
            {
                lastAuto = query;
                return lastAuto;
            }

            lastAuto = MoveAndGet().Name;
            return lastAuto;
        }
        
        public string  AutoCompleteInReverse(string query)
        {
            if (!query.Equals(lastAuto))
            {
                autoCompletes = Reddit.SubredditAutocomplete(query, true, true);
                // Starting at 1 makes the first backward step land on index 0, matching the
                // forward start.
                pos = 1;

            }

            if (autoCompletes.IsNullOrEmpty())
            {
                lastAuto = query;
                return lastAuto;
            }

            lastAuto = MoveAndGet(true).Name;
            return lastAuto;
        }

        private SubredditAutocompleteResult MoveAndGet(bool backwards=false)
        {
            // Adding Count keeps the index non-negative before the modulo; with 3 results, moving
            // back from 0 gives (0 - 1 + 3) % 3 = 2, the last entry.
            pos = ((pos + (backwards ? -1 : 1)) + autoCompletes.Count) % autoCompletes.Count;
            return autoCompletes[pos];
        }
    }
}
