// Stands in for the Reddit client library and for Reddit itself: a plain in-memory Reddit kept in
// the JSON world file named by REDDIT_STANDIN_DATA. The real library is not served by any registry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Markdig;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Reddit.Exceptions;

namespace Reddit.Controllers
{
    /// <summary>
    /// The in-memory Reddit: users, subreddits, posts, comments and messages, loaded from the world
    /// file and written back after every change. Every call names the signed-in user ("viewer"),
    /// runs under one lock and reloads the file first when someone else has changed it.
    /// </summary>
    internal sealed class World
    {
        private static readonly Dictionary<string, World> Cache = new Dictionary<string, World>();
        private static readonly MarkdownPipeline Markdown = new MarkdownPipelineBuilder().DisableHtml().UseAutoLinks().Build();
        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            Formatting = Formatting.Indented,
        };
        private static readonly DateTime HotEpoch = new DateTime(2005, 12, 8, 7, 46, 43, DateTimeKind.Utc);

        private readonly object gate = new object();
        private string path;
        private DateTime stamp;
        private Data data;
        private long nextId;
        private Dictionary<string, int[]> tally;

        private World(string path)
        {
            this.path = path;
        }

        /// <summary>The world of the file (shared by every client of it in this process).</summary>
        internal static World Open(string file)
        {
            string key = string.IsNullOrEmpty(file) ? "" : Path.GetFullPath(file);
            lock (Cache)
            {
                if (!Cache.TryGetValue(key, out World world))
                {
                    Cache[key] = world = new World(key);
                }
                lock (world.gate)
                {
                    world.Refresh();
                }
                return world;
            }
        }

        #region Records (the world file's shape)
#pragma warning disable CS0649 // Fields set only by the JSON reader.

        internal sealed class Data
        {
            public List<UserRec> Users = new List<UserRec>();
            public List<SubRec> Subreddits = new List<SubRec>();
            public List<PostRec> Posts = new List<PostRec>();
            public List<CommentRec> Comments = new List<CommentRec>();
            public List<MessageRec> Messages = new List<MessageRec>();
        }

        internal sealed class UserRec
        {
            public string Id, Name, RefreshToken;
            public bool Suspended, Closed;
            public List<string> Friends = new List<string>(), Subscriptions = new List<string>();
            public List<string> Saved = new List<string>(), Hidden = new List<string>();
            public Dictionary<string, int> Votes = new Dictionary<string, int>();
        }

        internal sealed class SubRec
        {
            public string Id, Name, Title;
            public bool Private, Banned, Over18;
            public List<string> Moderators = new List<string>(), Members = new List<string>();
            public List<RuleRec> Rules = new List<RuleRec>();
        }

        internal sealed class RuleRec
        {
            public string ShortName, Description, ViolationReason;
        }

        internal abstract class ThingRec
        {
            public string Id, Author, AuthorFlairText;
            public DateTime Created;
            public DateTime? Edited;
            public int Score, Silver, Gold, Platinum;
            public bool Deleted, Spam;
            internal abstract string Fullname { get; }
        }

        internal sealed class PostRec : ThingRec
        {
            public string Subreddit, Title, SelfText, Url, LinkFlairText, Category, CrosspostParent;
            public bool Nsfw;
            public int? ViewCount;
            internal override string Fullname => "t3_" + Id;
            internal bool IsSelf => string.IsNullOrEmpty(Url);
        }

        internal sealed class CommentRec : ThingRec
        {
            public string Post, Parent, Body;
            internal override string Fullname => "t1_" + Id;
        }

        internal sealed class MessageRec
        {
            public string Id, Author, To, Subject, Body, Subreddit, ParentId;
            public DateTime Created;
            public bool Unread, WasComment;
            internal string Fullname => (WasComment ? "t1_" : "t4_") + Id;
        }
#pragma warning restore CS0649

        #endregion

        #region Loading and saving

        private void Refresh()
        {
            DateTime now = path.Length > 0 && File.Exists(path) ? File.GetLastWriteTimeUtc(path) : default(DateTime);
            if (data != null && now == stamp)
            {
                return;
            }
            var loaded = new Data();
            if (now != default(DateTime))
            {
                try
                {
                    loaded = JsonConvert.DeserializeObject<Data>(File.ReadAllText(path), Json) ?? new Data();
                }
                catch (Exception e) when (e is JsonException || e is IOException)
                {
                    if (data != null)
                    {
                        return; // Perhaps caught mid-write: keep what is loaded and look again next time.
                    }
                    // A broken file is left alone: this world stays empty and is not written back.
                    Console.Error.WriteLine("Reddit stand-in: cannot read " + path + ": " + e.Message);
                    path = "";
                }
            }
            data = loaded;
            stamp = now;
            tally = null;
            var things = data.Posts.Cast<ThingRec>().Concat(data.Comments).ToList();
            var ids = data.Users.Select(u => u.Id).Concat(data.Subreddits.Select(s => s.Id))
                .Concat(things.Select(t => t.Id)).Concat(data.Messages.Select(m => m.Id));
            // New ids start at "1000", so they never look like the short ids a hand-written world uses.
            nextId = Math.Max(ids.Select(FromBase36).DefaultIfEmpty(0).Max() + 1, 36 * 36 * 36);
            foreach (CommentRec c in data.Comments)
            {
                c.Post = Bare(c.Post);
                c.Parent = string.IsNullOrEmpty(c.Parent) || c.Parent.StartsWith("t3_") ? null : Bare(c.Parent);
            }
            bool assigned = false;
            Func<string, string> assign = id =>
            {
                assigned |= id == null;
                return id ?? NewId();
            };
            data.Users.ForEach(u => u.Id = assign(u.Id));
            data.Subreddits.ForEach(s => s.Id = assign(s.Id));
            things.ForEach(t => t.Id = assign(t.Id));
            data.Messages.ForEach(m => m.Id = assign(m.Id));
            if (assigned)
            {
                Persist();
            }
        }

        private void Persist()
        {
            tally = null;
            if (path.Length == 0)
            {
                return;
            }
            File.WriteAllText(path, JsonConvert.SerializeObject(data, Json));
            stamp = File.GetLastWriteTimeUtc(path);
        }

        private T Read<T>(string viewer, Func<UserRec, T> read)
        {
            lock (gate)
            {
                Refresh();
                return read(Me(viewer));
            }
        }

        private void Change(string viewer, Action<UserRec> change)
        {
            lock (gate)
            {
                Refresh();
                change(Me(viewer));
                Persist();
            }
        }

        #endregion

        #region Names, ids and lookups

        private static long FromBase36(string id)
        {
            long n = 0;
            foreach (char ch in (id ?? "").ToLowerInvariant())
            {
                int digit = char.IsDigit(ch) ? ch - '0' : ch >= 'a' && ch <= 'z' ? ch - 'a' + 10 : -1;
                if (digit < 0 || n > long.MaxValue / 72)
                {
                    return 0;
                }
                n = n * 36 + digit;
            }
            return n;
        }

        private string NewId()
        {
            long n = nextId++;
            string s = "";
            do
            {
                s = "0123456789abcdefghijklmnopqrstuvwxyz"[(int)(n % 36)] + s;
                n /= 36;
            } while (n > 0);
            return s;
        }

        private static DateTime Now()
        {
            long ticks = DateTime.UtcNow.Ticks;
            return new DateTime(ticks - ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        }

        private static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>The id without a "t1_"-style type prefix.</summary>
        internal static string Bare(string fullname)
        {
            fullname = fullname ?? "";
            return fullname.Length > 3 && fullname[0] == 't' && fullname[2] == '_' ? fullname.Substring(3) : fullname;
        }

        /// <summary>The fullname with the given prefix, whether or not one was passed.</summary>
        internal static string Full(string prefix, string fullname) => prefix + Bare(fullname);

        private static string Strip(string name, string prefix)
        {
            name = (name ?? "").Trim().TrimStart('/');
            return name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? name.Substring(prefix.Length).TrimEnd('/') : name.TrimEnd('/');
        }

        private UserRec Me(string viewer)
        {
            return data.Users.FirstOrDefault(u => u.Name == viewer && viewer != null)
                ?? throw new RedditUnauthorizedException("The refresh token was not accepted.");
        }

        private UserRec FindUser(string name) => data.Users.FirstOrDefault(u => Eq(u.Name, Strip(name, "u/")));
        private SubRec FindSub(string name) => data.Subreddits.FirstOrDefault(s => Eq(s.Name, Strip(name, "r/")));
        private PostRec FindPost(string id) => data.Posts.FirstOrDefault(p => p.Id == Bare(id));
        private CommentRec FindComment(string id) => data.Comments.FirstOrDefault(c => c.Id == Bare(id));

        private ThingRec FindThing(string fullname)
        {
            ThingRec thing = fullname != null && fullname.StartsWith("t1_") ? (ThingRec)FindComment(fullname) : FindPost(fullname);
            return thing ?? throw new RedditNotFoundException(fullname + " does not exist.");
        }

        private static bool CanEnter(SubRec s, UserRec me)
        {
            return !s.Private || s.Moderators.Concat(s.Members).Any(n => Eq(n, me.Name));
        }

        /// <summary>The subreddit, if the viewer may read it: NotFound, Forbidden (private) or BadRequest (banned, bad name).</summary>
        private SubRec Sub(string name, UserRec me)
        {
            string bare = Strip(name, "r/");
            // Only the characters are checked here, not the length, although Reddit also limits
            // subreddit names to 21 characters.
            if (bare.Length == 0 || !bare.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
            {
                throw new RedditBadRequestException("\"" + name + "\" is not a subreddit name.");
            }
            SubRec s = FindSub(bare) ?? throw new RedditNotFoundException("r/" + bare + " does not exist.");
            if (s.Banned)
            {
                throw new RedditBadRequestException("r/" + s.Name + " is banned.");
            }
            if (!CanEnter(s, me))
            {
                throw new RedditForbiddenException("r/" + s.Name + " is private.");
            }
            return s;
        }

        /// <summary>The user: NotFound, Forbidden (suspended) or BadRequest (account closed).</summary>
        private UserRec Person(string name)
        {
            UserRec u = FindUser(name) ?? throw new RedditNotFoundException("u/" + Strip(name, "u/") + " does not exist.");
            if (u.Closed)
            {
                throw new RedditBadRequestException("u/" + u.Name + " has closed the account.");
            }
            if (u.Suspended)
            {
                throw new RedditForbiddenException("u/" + u.Name + " is suspended.");
            }
            return u;
        }

        private bool Visible(PostRec p, UserRec me)
        {
            SubRec s = FindSub(p.Subreddit);
            return s != null && !s.Banned && CanEnter(s, me);
        }

        private PostRec ReadablePost(string fullname, UserRec me)
        {
            PostRec p = FindPost(fullname) ?? throw new RedditNotFoundException(fullname + " does not exist.");
            if (!Visible(p, me))
            {
                throw new RedditForbiddenException("The post's subreddit cannot be read.");
            }
            return p;
        }

        /// <summary>The name of the user whose refresh token this is, or null.</summary>
        internal string SignIn(string refreshToken)
        {
            lock (gate)
            {
                return data.Users.FirstOrDefault(u => !string.IsNullOrEmpty(refreshToken) && u.RefreshToken == refreshToken)?.Name;
            }
        }

        #endregion

        #region Votes, sorts and paging

        private int[] Votes(ThingRec t)
        {
            if (tally == null)
            {
                tally = new Dictionary<string, int[]>();
                foreach (var vote in data.Users.SelectMany(u => u.Votes).Where(v => v.Value != 0))
                {
                    if (!tally.TryGetValue(vote.Key, out int[] count))
                    {
                        tally[vote.Key] = count = new int[2];
                    }
                    count[vote.Value > 0 ? 0 : 1]++;
                }
            }
            tally.TryGetValue(t.Fullname, out int[] c);
            return new[] { Math.Max(t.Score, 0) + (c?[0] ?? 0), Math.Max(-t.Score, 0) + (c?[1] ?? 0) };
        }

        private int ScoreOf(ThingRec t)
        {
            int[] v = Votes(t);
            return v[0] - v[1];
        }

        private static double Hot(int score, DateTime created)
        {
            double order = Math.Log10(Math.Max(Math.Abs(score), 1));
            return Math.Sign(score) * order + (created - HotEpoch).TotalSeconds / 45000;
        }

        private static double Controversy(int[] v)
        {
            return v[0] <= 0 || v[1] <= 0 ? 0 : Math.Pow(v[0] + v[1], v[0] > v[1] ? (double)v[1] / v[0] : (double)v[0] / v[1]);
        }

        /// <summary>The lower bound of the Wilson interval of the upvote share (Reddit's "best").</summary>
        private static double Confidence(int[] v)
        {
            double n = v[0] + v[1], z = 1.281551565545;
            if (n == 0)
            {
                return 0;
            }
            double p = v[0] / n;
            return (p + z * z / (2 * n) - z * Math.Sqrt((p * (1 - p) + z * z / (4 * n)) / n)) / (1 + z * z / n);
        }

        private static bool Within(DateTime created, string t)
        {
            switch ((t ?? "").ToLowerInvariant())
            {
                case "hour": return created > DateTime.UtcNow.AddHours(-1);
                case "day": return created > DateTime.UtcNow.AddDays(-1);
                case "week": return created > DateTime.UtcNow.AddDays(-7);
                case "month": return created > DateTime.UtcNow.AddMonths(-1);
                case "year": return created > DateTime.UtcNow.AddYears(-1);
                default: return true;
            }
        }

        /// <summary>Only top and controversial listings (and searches) are limited to a time range.</summary>
        private static bool TimeRanged(string sort) => Eq(sort, "top") || Eq(sort, "controversial");

        private IEnumerable<T> Sorted<T>(IEnumerable<T> items, string sort, string originalPoster = null) where T : ThingRec
        {
            Func<T, double> key;
            switch ((sort ?? "").ToLowerInvariant())
            {
                case "new":
                case "newforced":
                case "live":
                    key = t => t.Created.Ticks;
                    break;
                case "old":
                    key = t => -t.Created.Ticks;
                    break;
                case "top":
                    key = t => ScoreOf(t);
                    break;
                case "controversial":
                    key = t => Controversy(Votes(t));
                    break;
                case "rising":
                    key = t => ScoreOf(t) / ((DateTime.UtcNow - t.Created).TotalHours + 2);
                    break;
                case "comments":
                    key = t => t is PostRec p ? CommentCount(p) : 0;
                    break;
                case "random":
                    var random = new Random();
                    key = t => random.NextDouble();
                    break;
                case "confidence":
                    key = t => Confidence(Votes(t));
                    break;
                case "qa":
                    // Threads the original poster took part in come first, each group by confidence.
                    key = t => (Eq(t.Author, originalPoster) || Children(t as CommentRec).Any(c => Eq(c.Author, originalPoster)) ? 1 : 0) + Confidence(Votes(t));
                    break;
                default:
                    key = t => Hot(ScoreOf(t), t.Created);
                    break;
            }
            return items.OrderByDescending(key).ThenByDescending(t => t.Created).ThenByDescending(t => t.Id, StringComparer.Ordinal);
        }

        /// <summary>
        /// One page of an ordered listing: the items just after or just before the anchor (never the
        /// anchor itself), or the first ones without an anchor. An unknown anchor gives an empty page.
        /// </summary>
        internal static List<T> Page<T>(IEnumerable<T> ordered, Func<T, string> key, string after, string before, int limit)
        {
            var list = ordered.ToList();
            limit = limit <= 0 ? 25 : Math.Min(limit, 100);
            string anchor = !string.IsNullOrEmpty(after) ? after : before;
            if (string.IsNullOrEmpty(anchor))
            {
                return list.Take(limit).ToList();
            }
            int at = list.FindIndex(item => key(item) == anchor);
            if (at < 0)
            {
                return new List<T>();
            }
            if (!string.IsNullOrEmpty(after))
            {
                return list.Skip(at + 1).Take(limit).ToList();
            }
            int start = Math.Max(0, at - limit);
            return list.GetRange(start, at - start);
        }

        #endregion

        #region Turning records into the library's data

        private static string Html(string markdown)
        {
            return string.IsNullOrEmpty(markdown) ? "" : "<div class=\"md\">" + Markdig.Markdown.ToHtml(markdown, Markdown) + "</div>";
        }

        private static string Slug(string title)
        {
            var words = new string((title ?? "").ToLowerInvariant().Select(ch => char.IsLetterOrDigit(ch) ? ch : ' ').ToArray())
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string slug = string.Join("_", words);
            return slug.Length > 50 ? slug.Substring(0, 50).TrimEnd('_') : slug;
        }

        private string PostLink(PostRec p) => "/r/" + (FindSub(p.Subreddit)?.Name ?? p.Subreddit) + "/comments/" + p.Id + "/" + Slug(p.Title) + "/";

        private int CommentCount(PostRec p) => data.Comments.Count(c => c.Post == p.Id && !c.Deleted);

        private IEnumerable<CommentRec> Children(CommentRec parent) => parent == null ? Enumerable.Empty<CommentRec>() : Children(parent.Post, parent.Id);

        /// <summary>The replies shown under a post (parentId null) or comment: deleted ones only while they have replies.</summary>
        private List<CommentRec> Children(string postId, string parentId)
        {
            return data.Comments.Where(c => c.Post == postId && c.Parent == parentId && (!c.Deleted || data.Comments.Any(r => r.Parent == c.Id))).ToList();
        }

        private static Things.Awards Awards(ThingRec t)
        {
            return new Things.Awards { Silver = t.Silver, Gold = t.Gold, Platinum = t.Platinum, Count = t.Silver + t.Gold + t.Platinum };
        }

        private Things.Post PostData(PostRec p, UserRec me)
        {
            SubRec sub = FindSub(p.Subreddit);
            // Exact up and down counts go into the post here, as CommentData does for comments,
            // while Reddit itself fuzzes its vote numbers and reports downs as 0.
            int[] votes = Votes(p);
            me.Votes.TryGetValue(p.Fullname, out int like);
            string text = p.Deleted ? "[deleted]" : p.SelfText ?? "";
            return new Things.Post
            {
                Name = p.Fullname,
                Title = p.Title ?? "",
                Author = p.Deleted ? "[deleted]" : p.Author ?? "",
                Subreddit = sub?.Name ?? p.Subreddit,
                Permalink = PostLink(p),
                IsSelf = p.IsSelf,
                URL = p.IsSelf ? "https://www.reddit.com" + PostLink(p) : p.Url,
                SelfText = text,
                SelfTextHTML = Html(text),
                Created = p.Created,
                Edited = p.Edited ?? default(DateTime),
                Score = votes[0] - votes[1],
                UpVotes = votes[0],
                DownVotes = votes[1],
                UpvoteRatio = votes[0] + votes[1] == 0 ? 0 : Math.Round((double)votes[0] / (votes[0] + votes[1]), 2),
                Likes = like,
                Saved = me.Saved.Contains(p.Fullname),
                NSFW = p.Nsfw || sub?.Over18 == true,
                Spam = p.Spam,
                Awards = Awards(p),
                AuthorFlairText = p.AuthorFlairText,
                LinkFlairText = p.LinkFlairText,
                LinkFlairType = string.IsNullOrEmpty(p.LinkFlairText) ? null : "text",
                Category = p.Category,
                ViewCount = p.ViewCount,
                NumComments = CommentCount(p),
                NumCrossposts = data.Posts.Count(x => x.CrosspostParent == p.Fullname && !x.Deleted),
            };
        }

        /// <summary>The comment with its replies down to depth levels (the comment itself is level 1).</summary>
        private Things.Comment CommentData(CommentRec c, UserRec me, string sort, int depth)
        {
            PostRec post = FindPost(c.Post);
            int[] votes = Votes(c);
            me.Votes.TryGetValue(c.Fullname, out int like);
            List<CommentRec> kids = Children(c.Post, c.Id);
            string body = c.Deleted ? "[deleted]" : c.Body ?? "";
            var replies = new Things.Replies();
            if (depth > 1)
            {
                replies.Comments = Sorted(kids, sort, post?.Author).Select(k => CommentData(k, me, sort, depth - 1)).ToList();
            }
            else
            {
                replies.MoreData = kids.Select(k => k.Fullname).ToList();
            }
            return new Things.Comment
            {
                Name = c.Fullname,
                Body = body,
                BodyHTML = Html(body),
                Author = c.Deleted ? "[deleted]" : c.Author ?? "",
                Subreddit = post == null ? "" : FindSub(post.Subreddit)?.Name ?? post.Subreddit,
                ParentId = c.Parent == null ? "t3_" + c.Post : "t1_" + c.Parent,
                LinkId = "t3_" + c.Post,
                Permalink = post == null ? "" : PostLink(post) + c.Id + "/",
                Created = c.Created,
                Edited = c.Edited ?? default(DateTime),
                Score = votes[0] - votes[1],
                UpVotes = votes[0],
                DownVotes = votes[1],
                Likes = like,
                Spam = c.Spam,
                Awards = Awards(c),
                AuthorFlairText = c.AuthorFlairText,
                NumReplies = kids.Count,
                Replies = replies,
            };
        }

        private bool Receives(MessageRec m, UserRec me)
        {
            if (m.To != null && m.To.StartsWith("r/", StringComparison.OrdinalIgnoreCase))
            {
                return FindSub(m.To)?.Moderators.Any(n => Eq(n, me.Name)) == true;
            }
            return Eq(m.To, me.Name);
        }

        private Things.Message MessageData(MessageRec m, UserRec me)
        {
            CommentRec c = m.WasComment ? FindComment(m.Id) : null;
            PostRec post = c == null ? null : FindPost(c.Post);
            return new Things.Message
            {
                Id = m.Id,
                Name = m.Fullname,
                Fullname = m.Fullname,
                Author = m.Author ?? "",
                Dest = m.To ?? "",
                Subject = m.Subject ?? "",
                Body = m.Body ?? "",
                BodyHTML = Html(m.Body),
                Subreddit = m.Subreddit,
                ParentId = m.ParentId,
                CreatedUTC = m.Created,
                WasComment = m.WasComment,
                Context = post == null ? "" : PostLink(post) + c.Id + "/?context=3",
                Score = c == null ? 0 : ScoreOf(c),
                NumComments = post == null ? (int?)null : CommentCount(post),
                New = m.Unread && Receives(m, me),
            };
        }

        #endregion

        #region Reading

        internal (string Name, string Id, bool IsFriend) UserInfo(string viewer, string name)
        {
            return Read(viewer, me =>
            {
                UserRec u = Person(name);
                return (u.Name, u.Id, me.Friends.Any(f => Eq(f, u.Name)));
            });
        }

        /// <summary>The canonical name and fullname of a subreddit, without any access check (for handles).</summary>
        internal (string Name, string Fullname) SubHandle(string name)
        {
            lock (gate)
            {
                Refresh();
                SubRec s = FindSub(name);
                return s == null ? (Strip(name, "r/"), null) : (s.Name, "t5_" + s.Id);
            }
        }

        internal (string Name, string Fullname, bool Subscribed) SubInfo(string viewer, string name)
        {
            return Read(viewer, me =>
            {
                SubRec s = Sub(name, me);
                return (s.Name, "t5_" + s.Id, me.Subscriptions.Any(n => Eq(n, s.Name)));
            });
        }

        internal List<Things.Rule> Rules(string viewer, string subreddit)
        {
            return Read(viewer, me => Sub(subreddit, me).Rules
                .Select(r => new Things.Rule { ShortName = r.ShortName, Description = r.Description, ViolationReason = r.ViolationReason }).ToList());
        }

        internal Things.Post GetPost(string viewer, string fullname)
        {
            return Read(viewer, me => PostData(ReadablePost(fullname, me), me));
        }

        internal Things.Comment GetComment(string viewer, string fullname, int depth)
        {
            return Read(viewer, me =>
            {
                CommentRec c = FindComment(fullname) ?? throw new RedditNotFoundException(fullname + " does not exist.");
                ReadablePost(c.Post, me);
                return CommentData(c, me, "confidence", depth);
            });
        }

        /// <summary>A subreddit's posts, or the front page (subreddit "": the subscriptions, or everything without any).</summary>
        internal List<Things.Post> Posts(string viewer, string subreddit, string sort, string t, string flair, string after, string before, int limit)
        {
            return Read(viewer, me =>
            {
                IEnumerable<PostRec> pool;
                if (string.IsNullOrEmpty(subreddit))
                {
                    var subscribed = me.Subscriptions.Select(FindSub).Where(s => s != null).ToList();
                    pool = data.Posts.Where(p => Visible(p, me) && (subscribed.Count == 0 || subscribed.Contains(FindSub(p.Subreddit))));
                }
                else
                {
                    SubRec s = Sub(subreddit, me);
                    pool = data.Posts.Where(p => Eq(p.Subreddit, s.Name));
                }
                pool = pool.Where(p => !p.Deleted && (string.IsNullOrEmpty(flair) || Eq(p.LinkFlairText, flair)) && (!TimeRanged(sort) || Within(p.Created, t)));
                return Page(Sorted(pool, sort), p => p.Fullname, after, before, limit).Select(p => PostData(p, me)).ToList();
            });
        }

        /// <summary>Posts that contain every word of the query, site-wide (subreddit null) or in one subreddit.</summary>
        internal List<Things.Post> Search(string viewer, string subreddit, string q, string sort, string t, string flair, bool titleOnly, string after, string before, int limit)
        {
            return Read(viewer, me =>
            {
                SubRec s = subreddit == null ? null : Sub(subreddit, me);
                // Each whitespace-separated word is a required substring. Reddit's search syntax,
                // with operators such as OR and fields such as author: or title:, is not
                // understood here, so such a word is matched literally.
                string[] words = (q ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                Func<string, string, int> count = (text, word) =>
                {
                    int n = 0;
                    for (int i = (text ?? "").IndexOf(word, StringComparison.OrdinalIgnoreCase); i >= 0; i = text.IndexOf(word, i + word.Length, StringComparison.OrdinalIgnoreCase))
                    {
                        n++;
                    }
                    return n;
                };
                Func<PostRec, string, int> relevance = (p, w) => 3 * count(p.Title, w) + (titleOnly ? 0 : count(p.SelfText, w) + count(p.Url, w));
                var found = data.Posts.Where(p => !p.Deleted && words.Length > 0 && (s == null ? Visible(p, me) : Eq(p.Subreddit, s.Name))
                    && Within(p.Created, t) && (string.IsNullOrEmpty(flair) || Eq(p.LinkFlairText, flair)) && words.All(w => relevance(p, w) > 0));
                var ordered = Eq(sort, "relevance") || string.IsNullOrEmpty(sort)
                    ? found.OrderByDescending(p => words.Sum(w => relevance(p, w))).ThenByDescending(p => ScoreOf(p)).ThenByDescending(p => p.Created)
                    : Sorted(found, sort);
                return Page(ordered, p => p.Fullname, after, before, limit).Select(p => PostData(p, me)).ToList();
            });
        }

        /// <summary>
        /// The replies to a post ("t3_") or comment ("t1_") in the given sort, each with its replies
        /// down to depth levels; or, when flat, every reply below it at any depth without nesting.
        /// </summary>
        internal List<Things.Comment> Thread(string viewer, string parent, string sort, int depth, bool flat)
        {
            return Read(viewer, me =>
            {
                PostRec post;
                string parentId = null;
                if (parent != null && parent.StartsWith("t1_"))
                {
                    CommentRec c = FindComment(parent) ?? throw new RedditNotFoundException(parent + " does not exist.");
                    post = ReadablePost(c.Post, me);
                    parentId = c.Id;
                }
                else
                {
                    post = ReadablePost(parent, me);
                }
                var result = new List<Things.Comment>();
                Action<string> walk = null;
                walk = id =>
                {
                    foreach (CommentRec c in Sorted(Children(post.Id, id), sort, post.Author))
                    {
                        result.Add(CommentData(c, me, sort, flat ? 1 : depth));
                        if (flat)
                        {
                            walk(c.Id);
                        }
                    }
                };
                walk(parentId);
                return result;
            });
        }

        private static Things.CommentOrPost Either(Things.Post post, Things.Comment comment) => new Things.CommentOrPost { Post = post, Comment = comment };

        /// <summary>A user's posts and comments together.</summary>
        internal List<Things.CommentOrPost> Overview(string viewer, string user, string sort, string t, string after, string before, int limit)
        {
            return Read(viewer, me =>
            {
                UserRec u = Person(user);
                var items = data.Posts.Where(p => Eq(p.Author, u.Name) && !p.Deleted && Visible(p, me)).Cast<ThingRec>()
                    .Concat(data.Comments.Where(c => Eq(c.Author, u.Name) && !c.Deleted && FindPost(c.Post) is PostRec p && Visible(p, me)))
                    .Where(x => !TimeRanged(sort) || Within(x.Created, t));
                return Page(Sorted(items, sort), x => x.Fullname, after, before, limit)
                    .Select(x => x is PostRec p ? Either(PostData(p, me), null) : Either(null, CommentData((CommentRec)x, me, sort, 1))).ToList();
            });
        }

        /// <summary>
        /// A user's posts of one kind: submitted/overview, gilded (with awards), or, for the signed-in
        /// user alone (others get an empty list), upvoted, downvoted, hidden or saved.
        /// </summary>
        internal List<Things.Post> PostHistory(string viewer, string user, string where, string sort, string t, string after, string before, int limit)
        {
            return Read(viewer, me =>
            {
                UserRec u = Person(user);
                bool own = u == me;
                Func<PostRec, bool> pick;
                switch ((where ?? "").ToLowerInvariant())
                {
                    case "upvoted": pick = p => own && me.Votes.TryGetValue(p.Fullname, out int v) && v > 0; break;
                    case "downvoted": pick = p => own && me.Votes.TryGetValue(p.Fullname, out int v) && v < 0; break;
                    case "hidden": pick = p => own && me.Hidden.Contains(p.Fullname); break;
                    case "saved": pick = p => own && me.Saved.Contains(p.Fullname); break;
                    case "gilded": pick = p => Eq(p.Author, u.Name) && p.Silver + p.Gold + p.Platinum > 0; break;
                    default: pick = p => Eq(p.Author, u.Name); break;
                }
                var posts = data.Posts.Where(p => !p.Deleted && Visible(p, me) && pick(p) && (!TimeRanged(sort) || Within(p.Created, t)));
                return Page(Sorted(posts, sort), p => p.Fullname, after, before, limit).Select(p => PostData(p, me)).ToList();
            });
        }

        internal List<Things.Comment> CommentHistory(string viewer, string user, string sort, string t, string after, string before, int limit)
        {
            return Read(viewer, me =>
            {
                UserRec u = Person(user);
                var comments = data.Comments.Where(c => Eq(c.Author, u.Name) && !c.Deleted && FindPost(c.Post) is PostRec p && Visible(p, me)
                    && (!TimeRanged(sort) || Within(c.Created, t)));
                return Page(Sorted(comments, sort), c => c.Fullname, after, before, limit).Select(c => CommentData(c, me, sort, 1)).ToList();
            });
        }

        /// <summary>The signed-in user's mailbox ("inbox", "unread" or "sent"), newest first; markRead marks the page read.</summary>
        internal List<Things.Message> Mailbox(string viewer, string box, bool markRead, string after, string before, int limit)
        {
            lock (gate)
            {
                Refresh();
                UserRec me = Me(viewer);
                var mail = data.Messages.Where(m => box == "sent" ? Eq(m.Author, me.Name) && !m.WasComment : Receives(m, me) && (box != "unread" || m.Unread))
                    .OrderByDescending(m => m.Created).ThenByDescending(m => m.Id, StringComparer.Ordinal);
                var records = Page(mail, m => m.Fullname, after, before, limit);
                var page = records.Select(m => MessageData(m, me)).ToList();
                if (markRead && box != "sent" && records.Any(m => m.Unread))
                {
                    records.ForEach(m => m.Unread = false);
                    Persist();
                }
                return page;
            }
        }

        internal List<Things.UserPrefs> Friends(string viewer, string after, string before, int limit)
        {
            return Read(viewer, me => Page(me.Friends.Select(FindUser).Where(u => u != null), u => u.Id, after, before, limit)
                .Select(u => new Things.UserPrefs { Name = u.Name, Id = u.Id }).ToList());
        }

        internal List<(string Name, string Fullname)> Subscriptions(string viewer, string after, string before, int limit)
        {
            return Read(viewer, me =>
            {
                var subs = me.Subscriptions.Select(FindSub).Where(s => s != null).Distinct().OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase);
                return Page(subs, s => "t5_" + s.Id, after, before, limit).Select(s => (s.Name, "t5_" + s.Id)).ToList();
            });
        }

        /// <summary>Names that start with the query first, then names that contain it (at most 10).</summary>
        private static List<string> Complete(IEnumerable<string> names, string query)
        {
            query = Strip(Strip(query, "u/"), "r/");
            if (query.Length == 0)
            {
                return new List<string>();
            }
            return names.Where(n => n.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(n => n.StartsWith(query, StringComparison.OrdinalIgnoreCase) ? 0 : 1).ThenBy(n => n, StringComparer.OrdinalIgnoreCase).Take(10).ToList();
        }

        internal List<string> UserNames(string viewer, string query)
        {
            return Read(viewer, me => Complete(data.Users.Where(u => !u.Closed && !u.Suspended).Select(u => u.Name), query));
        }

        internal List<string> SubredditNames(string viewer, string query, bool includeOver18, bool includePrivate)
        {
            return Read(viewer, me => Complete(data.Subreddits.Where(s => !s.Banned && (includeOver18 || !s.Over18) && (includePrivate || CanEnter(s, me))).Select(s => s.Name), query));
        }

        #endregion

        #region Changing

        /// <summary>Sets the signed-in user's vote on a post or comment: 1 up, -1 down, 0 none.</summary>
        internal void Vote(string viewer, string fullname, int direction)
        {
            Change(viewer, me =>
            {
                if (FindThing(fullname).Deleted)
                {
                    throw new RedditControllerException("That has been deleted and cannot be voted on.");
                }
                if (direction == 0)
                {
                    me.Votes.Remove(fullname);
                }
                else
                {
                    me.Votes[fullname] = direction;
                }
            });
        }

        internal void SetSaved(string viewer, string fullname, bool saved)
        {
            Change(viewer, me =>
            {
                FindThing(fullname);
                me.Saved.Remove(fullname);
                if (saved)
                {
                    me.Saved.Add(fullname);
                }
            });
        }

        private ThingRec OwnThing(string fullname, UserRec me)
        {
            ThingRec thing = FindThing(fullname);
            if (thing.Deleted)
            {
                throw new RedditControllerException("That has been deleted.");
            }
            if (!Eq(thing.Author, me.Name))
            {
                throw new RedditForbiddenException("Only the author can change that.");
            }
            return thing;
        }

        internal void Edit(string viewer, string fullname, string text)
        {
            Change(viewer, me =>
            {
                ThingRec thing = OwnThing(fullname, me);
                if (thing is PostRec post)
                {
                    if (!post.IsSelf)
                    {
                        throw new RedditBadRequestException("A link post has no text to edit.");
                    }
                    post.SelfText = text ?? "";
                }
                else
                {
                    ((CommentRec)thing).Body = text ?? "";
                }
                thing.Edited = Now();
            });
        }

        internal void Delete(string viewer, string fullname)
        {
            Change(viewer, me => OwnThing(fullname, me).Deleted = true);
        }

        /// <summary>
        /// Adds a reply to a post ("t3_") or comment ("t1_"), upvoted by its author, and tells the
        /// parent's author through a comment-reply item in their inbox.
        /// </summary>
        internal void AddComment(string viewer, string parent, string text)
        {
            Change(viewer, me =>
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    throw new RedditBadRequestException("A comment needs text.");
                }
                ThingRec target = FindThing(parent);
                if (target.Deleted)
                {
                    throw new RedditControllerException("That " + (target is PostRec ? "post" : "comment") + " has been deleted and cannot be replied to.");
                }
                PostRec post = ReadablePost(target is CommentRec c ? c.Post : target.Id, me);
                var reply = new CommentRec { Id = NewId(), Post = post.Id, Parent = target is CommentRec ? target.Id : null, Author = me.Name, Body = text, Created = Now() };
                data.Comments.Add(reply);
                me.Votes[reply.Fullname] = 1;
                UserRec owner = FindUser(target.Author);
                if (owner != null && owner != me)
                {
                    data.Messages.Add(new MessageRec
                    {
                        Id = reply.Id,
                        WasComment = true,
                        Author = me.Name,
                        To = owner.Name,
                        Subject = target is PostRec ? "post reply" : "comment reply",
                        Body = text,
                        Subreddit = FindSub(post.Subreddit)?.Name ?? post.Subreddit,
                        ParentId = target.Fullname,
                        Created = reply.Created,
                        Unread = true,
                    });
                }
            });
        }

        /// <summary>Posts a copy of the post to another subreddit; a credited copy counts as its cross-post.</summary>
        internal void CrossPost(string viewer, string fullname, string subreddit, bool credited)
        {
            Change(viewer, me =>
            {
                PostRec source = ReadablePost(fullname, me);
                if (source.Deleted)
                {
                    throw new RedditControllerException("That post has been deleted.");
                }
                SubRec target = Sub(subreddit, me);
                var copy = new PostRec
                {
                    Id = NewId(), Subreddit = target.Name, Author = me.Name, Title = source.Title, SelfText = source.SelfText, Url = source.Url,
                    Nsfw = source.Nsfw, Created = Now(), CrosspostParent = credited ? source.Fullname : null,
                };
                data.Posts.Add(copy);
                me.Votes[copy.Fullname] = 1;
            });
        }

        internal void Subscribe(string viewer, string subreddit, bool subscribe)
        {
            Change(viewer, me =>
            {
                SubRec s = subscribe ? Sub(subreddit, me) : FindSub(subreddit) ?? throw new RedditNotFoundException("r/" + subreddit + " does not exist.");
                me.Subscriptions.RemoveAll(n => Eq(n, s.Name));
                if (subscribe)
                {
                    me.Subscriptions.Add(s.Name);
                }
            });
        }

        internal void Friend(string viewer, string name, bool befriend)
        {
            Change(viewer, me =>
            {
                if (!befriend)
                {
                    if (me.Friends.RemoveAll(f => Eq(f, Strip(name, "u/"))) == 0)
                    {
                        throw new RedditBadRequestException(name + " is not a friend.");
                    }
                    return;
                }
                UserRec u = Person(name);
                if (u == me)
                {
                    throw new RedditBadRequestException("You cannot befriend yourself.");
                }
                if (!me.Friends.Any(f => Eq(f, u.Name)))
                {
                    me.Friends.Add(u.Name);
                }
            });
        }

        /// <summary>Sends a private message to a user, or to a subreddit's moderators when "to" is "r/name".</summary>
        internal void Compose(string viewer, string to, string subject, string body, string parentId = null)
        {
            Change(viewer, me =>
            {
                if (string.IsNullOrWhiteSpace(subject) || string.IsNullOrWhiteSpace(body))
                {
                    throw new RedditBadRequestException("A message needs a subject and text.");
                }
                string subreddit = null;
                if (Strip(to, "").StartsWith("r/", StringComparison.OrdinalIgnoreCase))
                {
                    SubRec s = FindSub(to) ?? throw new RedditNotFoundException(to + " does not exist.");
                    to = "r/" + s.Name;
                    subreddit = s.Name;
                }
                else
                {
                    to = Person(to).Name;
                }
                data.Messages.Add(new MessageRec
                {
                    Id = NewId(), Author = me.Name, To = to, Subject = subject, Body = body, Subreddit = subreddit,
                    ParentId = parentId, Created = Now(), Unread = true,
                });
            });
        }

        /// <summary>Answers a private message ("t4_") in its thread, or replies to a comment or post.</summary>
        internal void Reply(string viewer, string thing, string text)
        {
            if (thing == null || !thing.StartsWith("t4_"))
            {
                AddComment(viewer, thing, text);
                return;
            }
            var (to, subject) = Read(viewer, me =>
            {
                MessageRec m = data.Messages.FirstOrDefault(x => !x.WasComment && x.Fullname == thing)
                    ?? throw new RedditNotFoundException(thing + " does not exist.");
                if (!Eq(m.Author, me.Name) && !Receives(m, me))
                {
                    throw new RedditForbiddenException("That message is not yours.");
                }
                string subj = m.Subject ?? "";
                return (Eq(m.Author, me.Name) ? m.To : m.Author, subj.StartsWith("re:", StringComparison.OrdinalIgnoreCase) ? subj : "re: " + subj);
            });
            Compose(viewer, to, subject, text, thing);
        }

        /// <summary>Marks the signed-in user's inbox items read: those named (comma-separated), or all.</summary>
        internal void MarkRead(string viewer, string fullnames)
        {
            var names = fullnames?.Split(',').Select(n => n.Trim()).ToList();
            Change(viewer, me =>
            {
                foreach (MessageRec m in data.Messages.Where(m => m.Unread && Receives(m, me) && (names == null || names.Contains(m.Fullname))))
                {
                    m.Unread = false;
                }
            });
        }

        #endregion
    }
}
