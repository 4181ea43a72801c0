/*
 * Watches the comments on one post in a single sort order and forwards new or newly edited ones to
 * a collector callback. The post and sort are fixed at construction, and SetCollector supplies the
 * callback. ToggleMonitoring pairs two actions: it attaches or detaches NewStuff on the sort's
 * update event of Post.Comments, then switches the library's polling for that sort. Each update
 * passes through a time filter keyed to the last toggle before reaching the collector. Status,
 * label and key all derive from Sort.
 */
using System;
using System.Collections.Generic;
using Reddit.Controllers;
using reddit_for_blind.Enums;
using System.Linq;

namespace reddit_for_blind.Managers
{
    public class PostMonitor : BaseMonitor
    {
        public Post Post { get; }
        public PostCommentsSort Sort { get; }
        public PostMonitor(Post post, PostCommentsSort sort)
        {
            Post = post;
            Sort = sort;
        }

        /// <summary>
        /// Later events read this field directly, so a new callback takes over from the next update
        /// onward.
        /// </summary>
        public override void SetCollector(Action<List<object>> collector)
        {
            Collector = collector;
        }

        /// <summary>
        /// Chooses the update event from Sort. The default case leaves NewStuff unattached, so
        /// nothing is ever collected for an unlisted sort.
        /// </summary>
        private void RegisterHandler()
        {
            switch (Sort)
            {
                case PostCommentsSort.Confidence:
                    Post.Comments.ConfidenceUpdated += NewStuff;
                    break;
                case PostCommentsSort.Top:
                    Post.Comments.TopUpdated += NewStuff;
                    break;
                case PostCommentsSort.New:
                    Post.Comments.NewUpdated += NewStuff;
                    break;
                case PostCommentsSort.Controversial:
                    Post.Comments.ControversialUpdated += NewStuff;
                    break;
                case PostCommentsSort.Old:
                    Post.Comments.OldUpdated += NewStuff;
                    break;
                case PostCommentsSort.Random:
                    Post.Comments.RandomUpdated += NewStuff;
                    break;
                case PostCommentsSort.QuestionsAndAnswer:
                    Post.Comments.QAUpdated += NewStuff;
                    break;
                case PostCommentsSort.Live:
                    Post.Comments.LiveUpdated += NewStuff;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Detaches from exactly the event RegisterHandler chose for the same Sort. Sort has no
        /// setter, so both methods always see the same value.
        /// </summary>
        private void UnregisterHandler()
        {
            switch (Sort)
            {
                case PostCommentsSort.Confidence:
                    Post.Comments.ConfidenceUpdated -= NewStuff;
                    break;
                case PostCommentsSort.Top:
                    Post.Comments.TopUpdated -= NewStuff;
                    break;
                case PostCommentsSort.New:
                    Post.Comments.NewUpdated -= NewStuff;
                    break;
                case PostCommentsSort.Controversial:
                    Post.Comments.ControversialUpdated -= NewStuff;
                    break;
                case PostCommentsSort.Old:
                    Post.Comments.OldUpdated -= NewStuff;
                    break;
                case PostCommentsSort.Random:
                    Post.Comments.RandomUpdated -= NewStuff;
                    break;
                case PostCommentsSort.QuestionsAndAnswer:
                    Post.Comments.QAUpdated -= NewStuff;
                    break;
                case PostCommentsSort.Live:
                    Post.Comments.LiveUpdated -= NewStuff;
                    break;
                default: return;
            }
        }

        /// <summary>
        /// An item counts as new when either Created or Edited is after UTCStartMonitor. For
        /// example, toggling on at 09:00 lets a comment created at 09:02 through and drops one
        /// created at 08:40 and never edited since. The method returns early, with no collector
        /// call, when the event, its Added list or the collector is null.
        /// </summary>
        private void NewStuff(object sender, Reddit.Controllers.EventArgs.CommentsUpdateEventArgs e)
        {
            if (e is null || e.Added is null || Collector is null) { return; }
            // Null entries inside Added are skipped, and the survivors are copied into a new list
            // before the callback sees them.
            Collector(e.Added.Where(o => !(o is null) && (UTCStartMonitor < o.Created || UTCStartMonitor < o.Edited)).Cast<object>().ToList());
        }

        /// <summary>
        /// Asks the post's comment controller whether polling runs for this sort. The answer is
        /// independent of the handler subscription, and any unlisted sort gives false.
        /// </summary>
        public override bool IsMonitoring
        {
            get
            {
                switch (Sort)
                {
                    case PostCommentsSort.Confidence:
                        return Post.Comments.ConfidenceCommentsIsMonitored();
                    case PostCommentsSort.Top:
                        return Post.Comments.TopCommentsIsMonitored();
                    case PostCommentsSort.New:
                        return Post.Comments.NewCommentsIsMonitored();
                    case PostCommentsSort.Controversial:
                        return Post.Comments.ControversialCommentsIsMonitored();
                    case PostCommentsSort.Old:
                        return Post.Comments.OldCommentsIsMonitored();
                    case PostCommentsSort.Random:
                        return Post.Comments.RandomCommentsIsMonitored();
                    case PostCommentsSort.QuestionsAndAnswer:
                        return Post.Comments.QACommentsIsMonitored();
                    case PostCommentsSort.Live:
                        return Post.Comments.LiveCommentsIsMonitored();
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Joins the sort label with the post title, for example "top comments for post " plus the
        /// title.
        /// </summary>
        public override string HumanReadableWhatIsBeingTracked => ConsiderTopAllTheSame(Sort) + " comments for post " + Post.Title;

        /// <summary>
        /// Combines the post's fullname with the sort label, so monitors on the same post and sort
        /// share one key.
        /// </summary>
        public override string UniqueKey => Post.Fullname + " " + ConsiderTopAllTheSame(Sort);

        /// <summary>
        /// Only a name starting with "top", ignoring case, is reduced to lowercase "top". Other
        /// names such as "Confidence" pass through as written.
        /// </summary>
        public string ConsiderTopAllTheSame(PostCommentsSort sort)
        {
            if (sort.ToString().StartsWith("top", StringComparison.OrdinalIgnoreCase))
            {
                return "top";
            }
            return sort.ToString();
        }

        public override bool ToggleMonitoring(int RefreshRate)
        {
            // Set on every toggle, including switching off, so items are always measured against
            // the latest toggle time.
            UTCStartMonitor = DateTime.UtcNow;
            // This check must come before the Monitor call, since that call flips the polling
            // state that IsMonitoring reports and would reverse which branch runs.
            if (!IsMonitoring)
            {
                RegisterHandler();
            }
            else
            {
                UnregisterHandler();
            }
            // The result is whatever the library's Monitor method returns for this sort, or false
            // for an unlisted one.
            switch (Sort)
            {
                case PostCommentsSort.Confidence:
                    return Post.Comments.MonitorConfidence(RefreshRate);
                case PostCommentsSort.Top:
                    return Post.Comments.MonitorTop(RefreshRate);
                case PostCommentsSort.New:
                    return Post.Comments.MonitorNew(RefreshRate);
                case PostCommentsSort.Controversial:
                    return Post.Comments.MonitorControversial(RefreshRate);
                case PostCommentsSort.Old:
                    return Post.Comments.MonitorOld(RefreshRate);
                case PostCommentsSort.Random:
                    return Post.Comments.MonitorRandom(RefreshRate);
                case PostCommentsSort.QuestionsAndAnswer:
                    return Post.Comments.MonitorQA(RefreshRate);
                case PostCommentsSort.Live:
                    return Post.Comments.MonitorLive(RefreshRate);
                default: return false;
            }
        }
    }
}
