// Stands in for the Reddit client library and for Reddit itself (a plain stand-in; the real library
// is not served by any registry): subreddits and their post listings.
using System;
using System.Collections.Generic;
using System.Linq;
using Reddit.Controllers.EventArgs;

namespace Reddit.Controllers
{
    /// <summary>A subreddit (or, with the empty name, the front page): a handle until About() loads it.</summary>
    public class Subreddit
    {
        private readonly Dispatch dispatch;

        internal Subreddit(Dispatch dispatch, string name, string fullname, bool? subscribed = null)
        {
            this.dispatch = dispatch;
            Name = name;
            Fullname = fullname;
            URL = name.Length == 0 ? "/" : "/r/" + name + "/";
            // SubredditData carries only the subscription flag in this stub, while the library's
            // subreddit data also holds the subreddit's title, description, subscriber count and
            // the like.
            SubredditData = new Things.Subreddit { UserIsSubscriber = subscribed };
            Posts = new SubredditPosts(dispatch, name);
        }

        public string Name { get; }

        public string URL { get; }

        public string Fullname { get; }

        public Things.Subreddit SubredditData { get; }

        public SubredditPosts Posts { get; }

        /// <summary>Loads the subreddit: NotFound (none), Forbidden (private) or BadRequest (banned or bad name).</summary>
        public Subreddit About()
        {
            if (Name.Length == 0)
            {
                return this;
            }
            var (name, fullname, subscribed) = dispatch.World.SubInfo(dispatch.Viewer, Name);
            return new Subreddit(dispatch, name, fullname, subscribed);
        }

        public Things.RulesContainer GetRules() => new Things.RulesContainer { Rules = dispatch.World.Rules(dispatch.Viewer, Name) };

        public void Subscribe() => dispatch.World.Subscribe(dispatch.Viewer, Name, true);

        public void Unsubscribe() => dispatch.World.Subscribe(dispatch.Viewer, Name, false);

        /// <summary>Searches posts here (or site-wide without restrictSr). flair limits to one link flair ("" = any).</summary>
        public List<Post> Search(string q, bool restrictSr, string sort, string flair, bool titleOnly, int? limit, string t, string after, string before)
        {
            return dispatch.World.Search(dispatch.Viewer, restrictSr && Name.Length > 0 ? Name : null, q, sort, t, flair, titleOnly, after, before, limit ?? 25)
                .Select(p => Post.Wrap(dispatch, p)).ToList();
        }
    }

    /// <summary>A subreddit's (or the front page's) post listings, each pageable by fullname and monitorable.</summary>
    public class SubredditPosts
    {
        private readonly Dispatch dispatch;
        private readonly string subreddit;
        private readonly Poller<Post> hot, fresh, rising, controversial, top;

        internal SubredditPosts(Dispatch dispatch, string subreddit)
        {
            this.dispatch = dispatch;
            this.subreddit = subreddit;
            hot = Watch("hot", added => HotUpdated?.Invoke(this, new PostsUpdateEventArgs(added)));
            fresh = Watch("new", added => NewUpdated?.Invoke(this, new PostsUpdateEventArgs(added)));
            rising = Watch("rising", added => RisingUpdated?.Invoke(this, new PostsUpdateEventArgs(added)));
            controversial = Watch("controversial", added => ControversialUpdated?.Invoke(this, new PostsUpdateEventArgs(added)));
            top = Watch("top", added => TopUpdated?.Invoke(this, new PostsUpdateEventArgs(added)));
        }

        public event EventHandler<PostsUpdateEventArgs> HotUpdated;
        public event EventHandler<PostsUpdateEventArgs> NewUpdated;
        public event EventHandler<PostsUpdateEventArgs> RisingUpdated;
        public event EventHandler<PostsUpdateEventArgs> ControversialUpdated;
        public event EventHandler<PostsUpdateEventArgs> TopUpdated;

        /// <summary>The listing is monitored over the last day for the time-ranged sorts.</summary>
        private Poller<Post> Watch(string sort, Action<List<Post>> report)
        {
            return new Poller<Post>(limit => List(sort, "day", "", "", "", limit), p => p.Fullname, report);
        }

        private List<Post> List(string sort, string t, string flair, string after, string before, int limit)
        {
            return dispatch.World.Posts(dispatch.Viewer, subreddit, sort, t, flair, after, before, limit).Select(p => Post.Wrap(dispatch, p)).ToList();
        }

        /// <summary>Hot posts; flair limits them to one link flair ("" = any).</summary>
        public List<Post> GetHot(string flair = "", string after = "", string before = "", int limit = 25) => List("hot", "", flair, after, before, limit);

        public List<Post> GetNew(string after = "", string before = "", int limit = 25) => List("new", "", "", after, before, limit);

        public List<Post> GetRising(string after = "", string before = "", int limit = 25) => List("rising", "", "", after, before, limit);

        public List<Post> GetControversial(string t = "all", string after = "", string before = "", int limit = 25) => List("controversial", t, "", after, before, limit);

        public List<Post> GetTop(string t = "all", string after = "", string before = "", int limit = 25) => List("top", t, "", after, before, limit);

        /// <summary>Starts or stops watching hot posts; returns whether it now watches (parameters as in MonitorUnread).</summary>
        public bool MonitorHot(int? startDelayMs, int refreshMs, int? expirationMs, int? limit, int? maxFailures, bool baseline) => hot.Toggle(startDelayMs, refreshMs, expirationMs, limit, maxFailures, baseline);

        public bool MonitorNew(int? startDelayMs, int refreshMs, int? expirationMs, int? limit, int? maxFailures, bool baseline) => fresh.Toggle(startDelayMs, refreshMs, expirationMs, limit, maxFailures, baseline);

        public bool MonitorRising(int? startDelayMs, int refreshMs, int? expirationMs, int? limit, int? maxFailures, bool baseline) => rising.Toggle(startDelayMs, refreshMs, expirationMs, limit, maxFailures, baseline);

        public bool MonitorControversial(int? startDelayMs, int refreshMs, int? expirationMs, int? limit, int? maxFailures, bool baseline) => controversial.Toggle(startDelayMs, refreshMs, expirationMs, limit, maxFailures, baseline);

        public bool MonitorTop(int? startDelayMs, int refreshMs, int? expirationMs, int? limit, int? maxFailures, bool baseline) => top.Toggle(startDelayMs, refreshMs, expirationMs, limit, maxFailures, baseline);

        public bool HotPostsIsMonitored() => hot.On;

        public bool NewPostsIsMonitored() => fresh.On;

        public bool RisingPostsIsMonitored() => rising.On;

        public bool ControversialPostsIsMonitored() => controversial.On;

        public bool TopPostsIsMonitored() => top.On;
    }
}
