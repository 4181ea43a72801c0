/*
 * Cycles through user and subreddit suggestions for a query. A call whose text differs from the
 * last returned suggestion runs both Reddit searches and caches the results, users first with a
 * "U/" prefix, then subreddits with "R/". Calling again with the suggestion just returned steps to
 * the next or previous cached entry without searching.
 */
using Reddit;
using Reddit.Inputs.Search;
using reddit_for_blind.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace reddit_for_blind.Utils
{
    public class UserAndSRAutoComplete : IAutoComplete
    {
        private RedditClient Reddit { get; }

        private List<string> autoCompletes;
        private string lastAuto = "";
        private int pos = -1;

        public UserAndSRAutoComplete(RedditClient reddit)
        {
            Reddit = reddit;
        }

        public string AutoComplete(string query)
        {
            // Update autocompletes if a new query is get
            if (!query.Equals(lastAuto))
            {
                var InputUsers = new SearchGetSearchInput(q: query);
                IEnumerable<string> users = Reddit.SearchUsers(InputUsers).Select(u => "U/" + u.Name);
                IEnumerable<string> subrs = Reddit.SearchSubredditNames(query).Select(sr => "R/" +  sr.Name);

                autoCompletes = users.Concat(subrs).ToList();
                // Starting at -1 makes the first forward step land on index 0.
                pos = -1;
            }

            // With no results, the query itself becomes lastAuto and is returned unchanged, so
            // repeating it does not search again.
            if (autoCompletes.IsNullOrEmpty())
            {
                lastAuto = query;
                return lastAuto;
            }

            lastAuto = MoveAndGet();

            return lastAuto;
        }

        public string AutoCompleteInReverse(string query)
        {
            // Update autocompletes if a new query is get
            if (!query.Equals(lastAuto))
            {
                var InputUsers = new SearchGetSearchInput(q: query);
                IEnumerable<string> users = Reddit.SearchUsers(InputUsers).Select(u => "U/" + u.Name);
                IEnumerable<string> subrs = Reddit.SearchSubredditNames(query).Select(sr => "R/" + sr.Name);

                autoCompletes = users.Concat(subrs).ToList();
                // Starting at 1 makes the first backward step land on index 0. For example, with 3
                // entries, (1 - 1 + 3) % 3 = 0.
                pos = 1;
            }

            if (autoCompletes.IsNullOrEmpty())
            {
                lastAuto = query;
                return lastAuto;
            }

            lastAuto = MoveAndGet(true);

            return lastAuto;
        }

        private string MoveAndGet(bool backwards = false)
        {
            // Adding Count before the modulo keeps the index non-negative when stepping back from
            // 0. For example, with Count 4 and pos 0, going backwards gives (0 - 1 + 4) % 4 = 3.
            pos = (pos + (backwards ? -1 : 1) + autoCompletes.Count) % autoCompletes.Count;
            return autoCompletes[pos];
        }
    }
}
