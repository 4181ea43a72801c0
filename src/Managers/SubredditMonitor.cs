/*
 * Watches one subreddit's posts in a single sort order and sends new or newly edited posts to a
 * collector callback. ToggleMonitoring attaches or detaches NewStuff on the Sr.Posts update event
 * for the sort, then switches the library's polling for it. Every Top variant shares the same
 * event, status check, poll call and label, so the chosen time period makes no difference here.
 * NewStuff filters each update against the time of the last toggle before calling the collector.
 */
using System;
using System.Collections.Generic;
using Reddit.Controllers;
using reddit_for_blind.Enums;
using System.Linq;

namespace reddit_for_blind.Managers
{
    public class SubredditMonitor : BaseMonitor
    {
        public Subreddit Sr { get; }
        public SubredditPostsSort Sort { get; private set; }
        public SubredditMonitor(Subreddit sr, SubredditPostsSort sort)
        {
            Sr = sr;
            Sort = sort;
        }

        /// <summary>
        /// Stores the callback that NewStuff invokes. Setting it is independent of toggling and
        /// applies to the next update.
        /// </summary>
        public override void SetCollector(Action<List<object>> collector)
        {
            Collector = collector;
        }

        /// <summary>
        /// The six Top variants all subscribe to TopUpdated. An unlisted sort subscribes nothing.
        /// </summary>
        private void RegisterHandler()
        {
            switch (Sort)
            {
                case SubredditPostsSort.Hot:
                    Sr.Posts.HotUpdated += NewStuff;
                    break;
                case SubredditPostsSort.New:
                    Sr.Posts.NewUpdated += NewStuff;
                    break;
                case SubredditPostsSort.Rising:
                    Sr.Posts.RisingUpdated += NewStuff;
                    break;
                case SubredditPostsSort.Controversial:
                    Sr.Posts.ControversialUpdated += NewStuff;
                    break;
                case SubredditPostsSort.TopHour:
                case SubredditPostsSort.TopDay:
                case SubredditPostsSort.TopWeek:
                case SubredditPostsSort.TopMonth:
                case SubredditPostsSort.TopYear:
                case SubredditPostsSort.TopAll:
                    Sr.Posts.TopUpdated += NewStuff;
                    break;
                default: return;
            }
        }

        /// <summary>
        /// Mirrors RegisterHandler so that NewStuff is removed from the same event it was added to,
        /// including the shared TopUpdated event.
        /// </summary>
        private void UnregisterHandler()
        {
            switch (Sort)
            {
                case SubredditPostsSort.Hot:
                    Sr.Posts.HotUpdated -= NewStuff;
                    break;
                case SubredditPostsSort.New:
                    Sr.Posts.NewUpdated -= NewStuff;
                    break;
                case SubredditPostsSort.Rising:
                    Sr.Posts.RisingUpdated -= NewStuff;
                    break;
                case SubredditPostsSort.Controversial:
                    Sr.Posts.ControversialUpdated -= NewStuff;
                    break;
                case SubredditPostsSort.TopHour:
                case SubredditPostsSort.TopDay:
                case SubredditPostsSort.TopWeek:
                case SubredditPostsSort.TopMonth:
                case SubredditPostsSort.TopYear:
                case SubredditPostsSort.TopAll:
                    Sr.Posts.TopUpdated -= NewStuff;
                    break;
                default: return;
            }
        }

        /// <summary>
        /// Keeps posts whose Created or Edited time is after UTCStartMonitor. For example, after
        /// toggling at 15:00, a post made at 14:30 and edited at 15:10 is kept, and one made at
        /// 14:30 with no later edit is dropped. A null event, a null Added list or a null collector
        /// means no call, and null posts are skipped.
        /// </summary>
        private void NewStuff(object sender, Reddit.Controllers.EventArgs.PostsUpdateEventArgs e)
        {
            if (e is null || e.Added is null || Collector is null) { return; }
            Collector(e.Added.Where(o => !(o is null) && (UTCStartMonitor < o.Created || UTCStartMonitor < o.Edited)).Cast<object>().ToList());
        }

        /// <summary>
        /// Reads the library's polling flag, not the handler subscription. Any Top variant reports
        /// the one shared Top flag.
        /// </summary>
        public override bool IsMonitoring
        {
            get
            {
                switch (Sort)
                {
                    case SubredditPostsSort.Hot:
                        return Sr.Posts.HotPostsIsMonitored();
                    case SubredditPostsSort.New:
                        return Sr.Posts.NewPostsIsMonitored();
                    case SubredditPostsSort.Rising:
                        return Sr.Posts.RisingPostsIsMonitored();
                    case SubredditPostsSort.Controversial:
                        return Sr.Posts.ControversialPostsIsMonitored();
                    case SubredditPostsSort.TopHour:
                    case SubredditPostsSort.TopDay:
                    case SubredditPostsSort.TopWeek:
                    case SubredditPostsSort.TopMonth:
                    case SubredditPostsSort.TopYear:
                    case SubredditPostsSort.TopAll:
                        return Sr.Posts.TopPostsIsMonitored();
                    default: return false;
                }
            }
        }

        /// <summary>
        /// TopDay and TopAll both read as "top posts on R/" plus the subreddit name, while Hot
        /// reads "Hot posts on R/...".
        /// </summary>
        public override string HumanReadableWhatIsBeingTracked => ConsiderTopAllTheSame(Sort) + " posts on R/" + Sr.Name;

        /// <summary>
        /// Because the Top variants collapse to "top", a TopDay and a TopWeek monitor on the same
        /// subreddit have equal keys.
        /// </summary>
        public override string UniqueKey => "R/" + Sr.Name + " " + ConsiderTopAllTheSame(Sort);

        /// <summary>
        /// Every SubredditPostsSort name beginning with "top", in any case, maps to "top". Other
        /// names are returned as written.
        /// </summary>
        public string ConsiderTopAllTheSame(SubredditPostsSort sort)
        {
            if(sort.ToString().StartsWith("top", StringComparison.OrdinalIgnoreCase))
            {
                return "top";
            }
            return sort.ToString();
        }

        public override bool ToggleMonitoring(int RefreshRate)
        {
            // Reset on both switching on and off, so NewStuff always filters against the latest
            // toggle.
            UTCStartMonitor = DateTime.UtcNow;
            // IsMonitoring must be read before the Monitor call, which changes the state it
            // reports. Until then it still shows whether polling was running, and that decides
            // subscribe or unsubscribe.
            if (!IsMonitoring)
            {
                RegisterHandler();
            }
            else
            {
                UnregisterHandler();
            }
            // Each Monitor call passes RefreshRate as its second argument, leaves the other
            // optional arguments null and sets the last flag to true. The bool it returns becomes
            // this method's result, and an unlisted sort returns false.
            switch (Sort)
            {
                case SubredditPostsSort.Hot:
                    return Sr.Posts.MonitorHot(null, RefreshRate, null, null, null, true);
                case SubredditPostsSort.New:
                    return Sr.Posts.MonitorNew(null, RefreshRate, null, null, null, true);
                case SubredditPostsSort.Rising:
                    return Sr.Posts.MonitorRising(null, RefreshRate, null, null, null, true);
                case SubredditPostsSort.Controversial:
                    return Sr.Posts.MonitorControversial(null, RefreshRate, null, null, null, true);
                //Top with all the options
                case SubredditPostsSort.TopHour:
                case SubredditPostsSort.TopDay:
                case SubredditPostsSort.TopWeek:
                case SubredditPostsSort.TopMonth:
                case SubredditPostsSort.TopYear:
                case SubredditPostsSort.TopAll:
                    return Sr.Posts.MonitorTop(null, RefreshRate, null, null, null, true);
                default: return false;
            }
        }
    }
}
