// Stands in for the Reddit client library and for Reddit itself (a plain stand-in; the real library
// is not served by any registry): posts, comments and comment threads.
using System;
using System.Collections.Generic;
using System.Linq;
using Reddit.Controllers.EventArgs;

namespace Reddit.Controllers
{
    /// <summary>A post; listings hand out its SelfPost or LinkPost form.</summary>
    public class Post
    {
        private protected readonly Dispatch dispatch;

        /// <summary>A handle to the post with this "t3_" fullname, to be loaded with About().</summary>
        public Post(Dispatch dispatch, string fullname) : this(dispatch, new Things.Post { Name = World.Full("t3_", fullname) })
        {
        }

        /// <summary>Wraps a post's listing data as it is.</summary>
        public Post(Dispatch dispatch, Things.Post listing)
        {
            this.dispatch = dispatch;
            Listing = listing;
            Comments = new Comments(dispatch, listing.Name);
        }

        internal static Post Wrap(Dispatch dispatch, Things.Post data) => data.IsSelf ? new SelfPost(dispatch, data) : (Post)new LinkPost(dispatch, data);

        public Things.Post Listing { get; private protected set; }

        public string Title => Listing.Title;
        public string Author => Listing.Author;
        public string Subreddit => Listing.Subreddit;
        public string Fullname => Listing.Name;
        public string Permalink => Listing.Permalink;
        public DateTime Created => Listing.Created;
        public DateTime Edited => Listing.Edited;
        public double UpvoteRatio => Listing.UpvoteRatio;
        public int UpVotes => Listing.UpVotes;
        public int DownVotes => Listing.DownVotes;
        public int Score => Listing.Score;
        public bool Spam => Listing.Spam;
        public bool NSFW => Listing.NSFW;
        public bool IsUpvoted => Listing.Likes > 0;
        public bool IsDownvoted => Listing.Likes < 0;
        public Things.Awards Awards => Listing.Awards;

        /// <summary>The post's comments (the same object every time).</summary>
        public Comments Comments { get; }

        /// <summary>The post as it is now, as a SelfPost or LinkPost.</summary>
        public Post About() => Wrap(dispatch, dispatch.World.GetPost(dispatch.Viewer, Fullname));

        public void Reply(string text) => dispatch.World.AddComment(dispatch.Viewer, Fullname, text);

        public void Upvote() => dispatch.World.Vote(dispatch.Viewer, Fullname, 1);

        public void Downvote() => dispatch.World.Vote(dispatch.Viewer, Fullname, -1);

        public void Unvote() => dispatch.World.Vote(dispatch.Viewer, Fullname, 0);

        public void Save() => dispatch.World.SetSaved(dispatch.Viewer, Fullname, true);

        public void Unsave() => dispatch.World.SetSaved(dispatch.Viewer, Fullname, false);

        public void Delete() => dispatch.World.Delete(dispatch.Viewer, Fullname);
    }

    /// <summary>A text post.</summary>
    public class SelfPost : Post
    {
        internal SelfPost(Dispatch dispatch, Things.Post listing) : base(dispatch, listing)
        {
        }

        /// <summary>The text as markdown.</summary>
        public string SelfText => Listing.SelfText;

        public string SelfTextHTML => Listing.SelfTextHTML;

        /// <summary>Replaces the text (own posts only) and reloads this object.</summary>
        public void Edit(string text)
        {
            dispatch.World.Edit(dispatch.Viewer, Fullname, text);
            Listing = dispatch.World.GetPost(dispatch.Viewer, Fullname);
        }

        /// <summary>Posts it to another subreddit too; credited links the copy to this post.</summary>
        public void XPostTo(string subreddit, bool credited) => dispatch.World.CrossPost(dispatch.Viewer, Fullname, subreddit, credited);
    }

    /// <summary>A link post.</summary>
    public class LinkPost : Post
    {
        internal LinkPost(Dispatch dispatch, Things.Post listing) : base(dispatch, listing)
        {
        }

        public string URL => Listing.URL;

        public void XPostTo(string subreddit) => dispatch.World.CrossPost(dispatch.Viewer, Fullname, subreddit, true);
    }

    /// <summary>A comment with its loaded replies.</summary>
    public class Comment
    {
        private readonly Dispatch dispatch;
        private Post root;

        /// <summary>A handle to the comment with this "t1_" fullname, to be loaded with About().</summary>
        public Comment(Dispatch dispatch, string fullname) : this(dispatch, new Things.Comment { Name = World.Full("t1_", fullname), Replies = new Things.Replies() })
        {
        }

        /// <summary>Wraps a comment's listing data (and its loaded replies) as it is.</summary>
        public Comment(Dispatch dispatch, Things.Comment listing)
        {
            this.dispatch = dispatch;
            Load(listing);
            Comments = new Comments(dispatch, listing.Name);
        }

        private void Load(Things.Comment listing)
        {
            Listing = listing;
            replies = (listing.Replies?.Comments ?? new List<Things.Comment>()).Select(c => new Comment(dispatch, c)).ToList();
        }

        public Things.Comment Listing { get; private set; }

        /// <summary>The loaded direct replies.</summary>
        public List<Comment> replies { get; private set; }

        public string Body => Listing.Body;
        public string BodyHTML => Listing.BodyHTML;
        public string Author => Listing.Author;
        public string Subreddit => Listing.Subreddit;
        public string Fullname => Listing.Name;
        public string ParentFullname => Listing.ParentId;
        public string Permalink => Listing.Permalink;
        public DateTime Created => Listing.Created;
        public DateTime Edited => Listing.Edited;
        public int UpVotes => Listing.UpVotes;
        public int DownVotes => Listing.DownVotes;
        public int Score => Listing.Score;
        public int? NumReplies => Listing.NumReplies;
        public bool Spam => Listing.Spam;
        public bool IsUpvoted => Listing.Likes > 0;
        public bool IsDownvoted => Listing.Likes < 0;
        public Things.Awards Awards => Listing.Awards;

        /// <summary>The post of the thread (loaded on first use).</summary>
        public Post Root => root ?? (root = Post.Wrap(dispatch, dispatch.World.GetPost(dispatch.Viewer, Listing.LinkId)));

        /// <summary>The replies to this comment (the same object every time).</summary>
        public Comments Comments { get; }

        /// <summary>The comment as it is now, with three levels of replies.</summary>
        public Comment About() => new Comment(dispatch, dispatch.World.GetComment(dispatch.Viewer, Fullname, 4));

        /// <summary>Replies; a deleted comment gives a RedditControllerException saying so.</summary>
        public void Reply(string text) => dispatch.World.AddComment(dispatch.Viewer, Fullname, text);

        public void Upvote() => dispatch.World.Vote(dispatch.Viewer, Fullname, 1);

        public void Downvote() => dispatch.World.Vote(dispatch.Viewer, Fullname, -1);

        public void Unvote() => dispatch.World.Vote(dispatch.Viewer, Fullname, 0);

        /// <summary>Replaces the text (own comments only) and reloads this object.</summary>
        public void Edit(string text)
        {
            dispatch.World.Edit(dispatch.Viewer, Fullname, text);
            Load(dispatch.World.GetComment(dispatch.Viewer, Fullname, 4));
        }

        public void Delete() => dispatch.World.Delete(dispatch.Viewer, Fullname);
    }

    /// <summary>
    /// The replies to a post or comment in each sort. The Get methods return the direct replies with
    /// theirs filled down to the given depth; the monitors report any new reply below, at any depth.
    /// </summary>
    public class Comments
    {
        private readonly Dispatch dispatch;
        private readonly string parent;
        private readonly Dictionary<string, Poller<Comment>> pollers = new Dictionary<string, Poller<Comment>>();

        internal Comments(Dispatch dispatch, string parent)
        {
            this.dispatch = dispatch;
            this.parent = parent;
        }

        private List<Comment> Get(string sort, int depth, bool flat = false)
        {
            return dispatch.World.Thread(dispatch.Viewer, parent, sort, depth, flat).Select(c => new Comment(dispatch, c)).ToList();
        }

        private Poller<Comment> Watcher(string sort, Action<List<Comment>> report)
        {
            lock (pollers)
            {
                if (!pollers.TryGetValue(sort, out Poller<Comment> poller) && report != null)
                {
                    pollers[sort] = poller = new Poller<Comment>(limit => Get(sort, 1, true), c => c.Fullname, report);
                }
                return poller;
            }
        }

        private bool Monitor(string sort, int refreshMs, Action<List<Comment>> report) => Watcher(sort, report).Toggle(null, refreshMs, null, null, null, true);

        private bool Monitored(string sort) => Watcher(sort, null)?.On == true;

        public List<Comment> GetConfidence(int depth) => Get("confidence", depth);
        public List<Comment> GetTop(int depth) => Get("top", depth);
        public List<Comment> GetNew(int depth) => Get("new", depth);
        public List<Comment> GetControversial(int depth) => Get("controversial", depth);
        public List<Comment> GetOld(int depth) => Get("old", depth);
        public List<Comment> GetRandom(int depth) => Get("random", depth);
        public List<Comment> GetQA(int depth) => Get("qa", depth);
        public List<Comment> GetLive(int depth) => Get("live", depth);

        public event EventHandler<CommentsUpdateEventArgs> ConfidenceUpdated;
        public event EventHandler<CommentsUpdateEventArgs> TopUpdated;
        public event EventHandler<CommentsUpdateEventArgs> NewUpdated;
        public event EventHandler<CommentsUpdateEventArgs> ControversialUpdated;
        public event EventHandler<CommentsUpdateEventArgs> OldUpdated;
        public event EventHandler<CommentsUpdateEventArgs> RandomUpdated;
        public event EventHandler<CommentsUpdateEventArgs> QAUpdated;
        public event EventHandler<CommentsUpdateEventArgs> LiveUpdated;

        /// <summary>Starts or stops polling every refreshMs ms; returns whether it now polls.</summary>
        public bool MonitorConfidence(int refreshMs) => Monitor("confidence", refreshMs, a => ConfidenceUpdated?.Invoke(this, new CommentsUpdateEventArgs(a)));
        public bool MonitorTop(int refreshMs) => Monitor("top", refreshMs, a => TopUpdated?.Invoke(this, new CommentsUpdateEventArgs(a)));
        public bool MonitorNew(int refreshMs) => Monitor("new", refreshMs, a => NewUpdated?.Invoke(this, new CommentsUpdateEventArgs(a)));
        public bool MonitorControversial(int refreshMs) => Monitor("controversial", refreshMs, a => ControversialUpdated?.Invoke(this, new CommentsUpdateEventArgs(a)));
        public bool MonitorOld(int refreshMs) => Monitor("old", refreshMs, a => OldUpdated?.Invoke(this, new CommentsUpdateEventArgs(a)));
        public bool MonitorRandom(int refreshMs) => Monitor("random", refreshMs, a => RandomUpdated?.Invoke(this, new CommentsUpdateEventArgs(a)));
        public bool MonitorQA(int refreshMs) => Monitor("qa", refreshMs, a => QAUpdated?.Invoke(this, new CommentsUpdateEventArgs(a)));
        public bool MonitorLive(int refreshMs) => Monitor("live", refreshMs, a => LiveUpdated?.Invoke(this, new CommentsUpdateEventArgs(a)));

        public bool ConfidenceCommentsIsMonitored() => Monitored("confidence");
        public bool TopCommentsIsMonitored() => Monitored("top");
        public bool NewCommentsIsMonitored() => Monitored("new");
        public bool ControversialCommentsIsMonitored() => Monitored("controversial");
        public bool OldCommentsIsMonitored() => Monitored("old");
        public bool RandomCommentsIsMonitored() => Monitored("random");
        public bool QACommentsIsMonitored() => Monitored("qa");
        public bool LiveCommentsIsMonitored() => Monitored("live");
    }
}
