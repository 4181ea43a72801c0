// Stands in for the Reddit client library and for Reddit itself (a plain stand-in; the real library
// is not served by any registry): the client, the account, the mailbox, users and the monitor timer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Reddit.Controllers;
using Reddit.Controllers.EventArgs;
using Reddit.Inputs.LinksAndComments;
using Reddit.Inputs.Search;

namespace Reddit
{
    /// <summary>
    /// A client signed in with a refresh token, talking to the in-memory Reddit of the world file
    /// named by REDDIT_STANDIN_DATA (an empty world without it).
    /// </summary>
    public class RedditClient
    {
        /// <summary>
        /// Binds to the user whose refresh token this is. The app id is accepted as Reddit takes it.
        /// An unknown token does not fail here: Account.Me.About() reports it.
        /// </summary>
        public RedditClient(string appId, string refreshToken)
        {
            World world = World.Open(Environment.GetEnvironmentVariable("REDDIT_STANDIN_DATA"));
            Models = new Dispatch(world, world.SignIn(refreshToken));
            Account = new Account(Models);
        }

        public Account Account { get; }

        public Dispatch Models { get; }

        /// <summary>A subreddit handle; no name means the front page.</summary>
        public Subreddit Subreddit(string name = "")
        {
            if (string.IsNullOrEmpty(name))
            {
                return new Subreddit(Models, "", null);
            }
            var (canonical, fullname) = Models.World.SubHandle(name);
            return new Subreddit(Models, canonical, fullname);
        }

        public User User(string username) => new User(Models, username);

        public Comment Comment(string fullname) => new Comment(Models, fullname);

        public Post Post(string fullname) => new Post(Models, fullname);

        /// <summary>Searches posts site-wide. flair limits to one link flair ("" = any); titleOnly searches titles alone.</summary>
        public List<Post> Search(string q, string sort, string flair, bool titleOnly, int? limit, string t, string after, string before)
        {
            return Models.World.Search(Models.Viewer, null, q, sort, t, flair, titleOnly, after, before, limit ?? 25).Select(p => Controllers.Post.Wrap(Models, p)).ToList();
        }

        public IEnumerable<User> SearchUsers(SearchGetSearchInput input)
        {
            return Models.World.UserNames(Models.Viewer, input.Query).Select(n => new User(Models, n)).ToList();
        }

        public IEnumerable<Subreddit> SearchSubredditNames(string query)
        {
            return Models.World.SubredditNames(Models.Viewer, query, true, true).Select(n => Subreddit(n)).ToList();
        }

        public List<Things.SubredditAutocompleteResult> SubredditAutocomplete(string query, bool includeOver18, bool includePrivate)
        {
            return Models.World.SubredditNames(Models.Viewer, query, includeOver18, includePrivate)
                .Select(n => new Things.SubredditAutocompleteResult { Name = n }).ToList();
        }
    }
}

namespace Reddit.Controllers
{
    /// <summary>The connection every controller shares: the in-memory Reddit and who is signed in.</summary>
    public class Dispatch
    {
        internal Dispatch(World world, string viewer)
        {
            World = world;
            Viewer = viewer;
        }

        internal World World { get; }

        /// <summary>The signed-in user's name, or null when the refresh token was refused.</summary>
        internal string Viewer { get; }
    }

    /// <summary>The signed-in account.</summary>
    public class Account
    {
        private readonly Dispatch dispatch;

        internal Account(Dispatch dispatch)
        {
            this.dispatch = dispatch;
            Me = new User(dispatch, dispatch.Viewer);
            Messages = new PrivateMessages(dispatch);
        }

        public User Me { get; }

        public PrivateMessages Messages { get; }

        /// <summary>The friends, paged by UserPrefs.Id.</summary>
        public List<Things.UserPrefs> Friends(int limit = 25, string after = "", string before = "")
        {
            return dispatch.World.Friends(dispatch.Viewer, after, before, limit);
        }

        public void DeleteFriend(string username) => dispatch.World.Friend(dispatch.Viewer, username, false);

        /// <summary>Adds the user as a friend. The json (the friend's details as Reddit takes them) adds nothing here.</summary>
        public void UpdateFriend(string username, string json) => dispatch.World.Friend(dispatch.Viewer, username, true);

        /// <summary>
        /// The subscribed subreddits by name, paged by fullname. show, srDetail, includeCategories and
        /// count are accepted as Reddit takes them; every subscription is listed with its details.
        /// </summary>
        public List<Subreddit> MySubscribedSubreddits(int limit, string after, string before, string show, bool srDetail, bool includeCategories, int count)
        {
            return dispatch.World.Subscriptions(dispatch.Viewer, after, before, limit).Select(s => new Subreddit(dispatch, s.Name, s.Fullname, true)).ToList();
        }
    }

    /// <summary>The signed-in user's mail.</summary>
    public class PrivateMessages
    {
        private readonly Dispatch dispatch;
        private readonly Poller<Things.Message> unread;

        internal PrivateMessages(Dispatch dispatch)
        {
            this.dispatch = dispatch;
            unread = new Poller<Things.Message>(limit => Box("unread", false, limit, "", ""), m => m.Fullname,
                added => UnreadUpdated?.Invoke(this, new MessagesUpdateEventArgs(added)));
        }

        public event EventHandler<MessagesUpdateEventArgs> UnreadUpdated;

        public bool PrivateMessagesUnreadIsMonitored() => unread.On;

        /// <summary>Starts or stops watching for unread messages; returns whether it now watches. See Poller.Toggle.</summary>
        public bool MonitorUnread(int? startDelayMs, int refreshMs, int? expirationMs, int? limit, int? maxFailures, bool baseline)
        {
            return unread.Toggle(startDelayMs, refreshMs, expirationMs, limit, maxFailures, baseline);
        }

        /// <summary>Sends a message to a user, or to a subreddit's moderators with "r/name"; throws when it cannot be sent.</summary>
        public void Compose(string to, string subject, string text) => dispatch.World.Compose(dispatch.Viewer, to, subject, text);

        public void ReadMessage(string fullname) => dispatch.World.MarkRead(dispatch.Viewer, fullname ?? "");

        public void MarkAllRead() => dispatch.World.MarkRead(dispatch.Viewer, null);

        /// <summary>Answers the message (or comment or post) named by thing_id with text.</summary>
        public void Reply(LinksAndCommentsThingInput input) => dispatch.World.Reply(dispatch.Viewer, input.thing_id, input.text);

        /// <summary>The inbox, newest first, paged by fullname; markRead marks the returned messages read (they still show as new).</summary>
        public List<Things.Message> GetMessagesInbox(bool markRead, int limit = 25, string after = "", string before = "") => Box("inbox", markRead, limit, after, before);

        /// <summary>The sent messages, newest first; markRead has nothing to mark here.</summary>
        public List<Things.Message> GetMessagesSent(bool markRead, int limit = 25, string after = "", string before = "") => Box("sent", markRead, limit, after, before);

        public List<Things.Message> GetMessagesUnread(bool markRead, int limit = 25, string after = "", string before = "") => Box("unread", markRead, limit, after, before);

        private List<Things.Message> Box(string box, bool markRead, int limit, string after, string before)
        {
            return dispatch.World.Mailbox(dispatch.Viewer, box, markRead, after, before, limit);
        }
    }

    /// <summary>A user: a handle by name until About() loads it.</summary>
    public class User
    {
        private readonly Dispatch dispatch;

        internal User(Dispatch dispatch, string name, string id = null, bool isFriend = false)
        {
            this.dispatch = dispatch;
            Name = name;
            Id = id;
            IsFriend = isFriend;
        }

        public string Name { get; }

        public string Id { get; }

        /// <summary>Whether the signed-in user has this user as a friend (known after About()).</summary>
        public bool IsFriend { get; }

        /// <summary>Loads the profile: NotFound (no such user), Forbidden (suspended) or BadRequest (closed).</summary>
        public User About()
        {
            var (name, id, isFriend) = dispatch.World.UserInfo(dispatch.Viewer, Name);
            return new User(dispatch, name, id, isFriend);
        }

        /// <summary>The user's posts and comments. context (Reddit's lines of comment context) adds nothing here.</summary>
        public List<Things.CommentOrPost> GetOverview(int context, string t, int limit, string sort, string after, string before)
        {
            return dispatch.World.Overview(dispatch.Viewer, Name, sort, t, after, before, limit);
        }

        /// <summary>The user's posts of one kind: submitted, upvoted, downvoted, hidden, gilded, saved or overview.</summary>
        public List<Post> GetPostHistory(string where, int context, string t, int limit = 25, string sort = "new", string after = "", string before = "")
        {
            return dispatch.World.PostHistory(dispatch.Viewer, Name, where, sort, t, after, before, limit).Select(p => Post.Wrap(dispatch, p)).ToList();
        }

        public List<Comment> GetCommentHistory(int context, string t, int limit = 25, string sort = "new", string after = "", string before = "")
        {
            return dispatch.World.CommentHistory(dispatch.Viewer, Name, sort, t, after, before, limit).Select(c => new Comment(dispatch, c)).ToList();
        }
    }

    /// <summary>
    /// Polls a listing on a background timer and reports the items not seen in an earlier poll.
    /// </summary>
    internal sealed class Poller<T>
    {
        private readonly Func<int, List<T>> fetch;
        private readonly Func<T, string> key;
        private readonly Action<List<T>> report;
        private readonly object gate = new object();
        private Timer timer;
        private HashSet<string> seen;
        private DateTime? expires;
        private int limit, failures;
        private int? maxFailures;
        private bool busy;

        internal Poller(Func<int, List<T>> fetch, Func<T, string> key, Action<List<T>> report)
        {
            this.fetch = fetch;
            this.key = key;
            this.report = report;
        }

        internal bool On
        {
            get
            {
                lock (gate)
                {
                    return timer != null;
                }
            }
        }

        /// <summary>
        /// Stops a running poller, or starts one: first poll after startDelayMs (null: at once), then
        /// every refreshMs; it stops by itself after expirationMs or maxFailures failed polls in a row
        /// (null: never). Each poll reads limit items (null: 100). With baseline the first poll only
        /// notes what is there; without it, the first poll reports everything. Returns the new state.
        /// </summary>
        internal bool Toggle(int? startDelayMs, int refreshMs, int? expirationMs, int? limit, int? maxFailures, bool baseline)
        {
            lock (gate)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                    return false;
                }
                seen = baseline ? null : new HashSet<string>();
                expires = expirationMs.HasValue ? DateTime.UtcNow.AddMilliseconds(expirationMs.Value) : (DateTime?)null;
                this.limit = limit ?? 100;
                this.maxFailures = maxFailures;
                failures = 0;
                timer = new Timer(Tick, null, Math.Max(startDelayMs ?? 0, 0), Math.Max(refreshMs, 1));
                return true;
            }
        }

        private void Tick(object state)
        {
            Timer mine;
            lock (gate)
            {
                if (timer == null || busy)
                {
                    return;
                }
                if (expires < DateTime.UtcNow)
                {
                    timer.Dispose();
                    timer = null;
                    return;
                }
                mine = timer;
                busy = true;
            }
            List<T> added = null;
            try
            {
                List<T> items = fetch(limit);
                lock (gate)
                {
                    if (timer == mine)
                    {
                        added = seen == null ? new List<T>() : items.Where(i => !seen.Contains(key(i))).ToList();
                        seen = seen ?? new HashSet<string>();
                        seen.UnionWith(items.Select(key));
                        failures = 0;
                    }
                }
                if (added?.Count > 0)
                {
                    report(added);
                }
            }
            catch (Exception)
            {
                lock (gate)
                {
                    if (timer == mine && ++failures >= maxFailures)
                    {
                        timer.Dispose();
                        timer = null;
                    }
                }
            }
            finally
            {
                lock (gate)
                {
                    busy = false;
                }
            }
        }
    }
}
