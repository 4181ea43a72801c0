/*
 * Watches the replies under one comment in a single sort order and passes newly created or edited
 * ones to a collector callback. The constructor fixes the comment and sort, and SetCollector
 * supplies the callback. ToggleMonitoring subscribes or unsubscribes this monitor's handler on the
 * matching update event of Comment.Comments, then switches the library's polling for that sort.
 * When an update event fires, NewStuff drops entries older than the last toggle and hands the rest
 * on as an object list. IsMonitoring, UniqueKey and the readable label all branch on the same Sort
 * value, so each sort maps to one event, one poll and one status check.
 */
using System;
using System.Collections.Generic;
using reddit_for_blind.Enums;
using Reddit.Controllers;
using System.Linq;

namespace reddit_for_blind.Managers
{
    public class CommentMonitor : BaseMonitor
    {
        public Comment Comment { get; }
        public PostCommentsSort Sort { get; }
        public CommentMonitor(Comment comment, PostCommentsSort sort)
        {
            Comment = comment;
            Sort = sort;
        }

        /// <summary>
        /// Replaces any earlier callback. NewStuff reads Collector on every event, so a change
        /// applies to the next update without toggling again.
        /// </summary>
        public override void SetCollector(Action<List<object>> collector)
        {
            Collector = collector;
        }

        /// <summary>
        /// Subscribes NewStuff to the one update event that belongs to Sort. A sort outside the
        /// listed cases subscribes nothing, so such a monitor never reports.
        /// </summary>
        private void RegisterHandler()
        {
            switch (Sort)
            {
                case PostCommentsSort.Confidence:
                    Comment.Comments.ConfidenceUpdated += NewStuff;
                    break;
                case PostCommentsSort.Top:
                    Comment.Comments.TopUpdated += NewStuff;
                    break;
                case PostCommentsSort.New:
                    Comment.Comments.NewUpdated += NewStuff;
                    break;
                case PostCommentsSort.Controversial:
                    Comment.Comments.ControversialUpdated += NewStuff;
                    break;
                case PostCommentsSort.Old:
                    Comment.Comments.OldUpdated += NewStuff;
                    break;
                case PostCommentsSort.Random:
                    Comment.Comments.RandomUpdated += NewStuff;
                    break;
                case PostCommentsSort.QuestionsAndAnswer:
                    Comment.Comments.QAUpdated += NewStuff;
                    break;
                case PostCommentsSort.Live:
                    Comment.Comments.LiveUpdated += NewStuff;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Must match RegisterHandler case by case. Removing NewStuff from a different event than
        /// the one it was added to would leave the first subscription in place.
        /// </summary>
        private void UnregisterHandler()
        {
            switch (Sort)
            {
                case PostCommentsSort.Confidence:
                    Comment.Comments.ConfidenceUpdated -= NewStuff;
                    break;
                case PostCommentsSort.Top:
                    Comment.Comments.TopUpdated -= NewStuff;
                    break;
                case PostCommentsSort.New:
                    Comment.Comments.NewUpdated -= NewStuff;
                    break;
                case PostCommentsSort.Controversial:
                    Comment.Comments.ControversialUpdated -= NewStuff;
                    break;
                case PostCommentsSort.Old:
                    Comment.Comments.OldUpdated -= NewStuff;
                    break;
                case PostCommentsSort.Random:
                    Comment.Comments.RandomUpdated -= NewStuff;
                    break;
                case PostCommentsSort.QuestionsAndAnswer:
                    Comment.Comments.QAUpdated -= NewStuff;
                    break;
                case PostCommentsSort.Live:
                    Comment.Comments.LiveUpdated -= NewStuff;
                    break;
                default: return;
            }
        }

        /// <summary>
        /// Passes on only items whose creation or edit time is later than UTCStartMonitor. For
        /// example, after toggling at 12:00, a reply created at 11:50 and edited at 12:05 passes,
        /// while one created at 11:50 and not edited since is dropped. A null event, a null Added
        /// list or a missing collector produces no call, and null entries are skipped.
        /// </summary>
        private void NewStuff(object sender, Reddit.Controllers.EventArgs.CommentsUpdateEventArgs e)
        {
            if (e is null || e.Added is null || Collector is null) { return; }
            // The cast to object gives the collector the same signature as the other monitors, so
            // one callback can take comments and posts alike.
            Collector(e.Added.Where(o => !(o is null) && (UTCStartMonitor < o.Created || UTCStartMonitor < o.Edited)).Cast<object>().ToList());
        }

        /// <summary>
        /// Reports the library's polling state for the chosen sort, not whether NewStuff is
        /// subscribed. An unlisted sort reads as false.
        /// </summary>
        public override bool IsMonitoring
        {
            get
            {
                switch (Sort)
                {
                    case PostCommentsSort.Confidence:
                        return Comment.Comments.ConfidenceCommentsIsMonitored();
                    case PostCommentsSort.Top:
                        return Comment.Comments.TopCommentsIsMonitored();
                    case PostCommentsSort.New:
                        return Comment.Comments.NewCommentsIsMonitored();
                    case PostCommentsSort.Controversial:
                        return Comment.Comments.ControversialCommentsIsMonitored();
                    case PostCommentsSort.Old:
                        return Comment.Comments.OldCommentsIsMonitored();
                    case PostCommentsSort.Random:
                        return Comment.Comments.RandomCommentsIsMonitored();
                    case PostCommentsSort.QuestionsAndAnswer:
                        return Comment.Comments.QACommentsIsMonitored();
                    case PostCommentsSort.Live:
                        return Comment.Comments.LiveCommentsIsMonitored();
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Sort Top gives "top comments for comment " followed by the comment body, while Sort New
        /// keeps the enum casing, giving "New comments for comment ...".
        /// </summary>
        public override string HumanReadableWhatIsBeingTracked => ConsiderTopAllTheSame(Sort) + " comments for comment " + Comment.Body;

        /// <summary>
        /// Joins the comment's fullname and the sort label, so two monitors on the same comment and
        /// sort produce equal keys.
        /// </summary>
        public override string UniqueKey => Comment.Fullname + " " + ConsiderTopAllTheSame(Sort);

        /// <summary>
        /// Only names that begin with "top", in any case, collapse to lowercase "top". Every other
        /// sort returns its enum name unchanged.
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
            // Reset when switching both on and off, so the age filter in NewStuff always counts
            // from the most recent toggle.
            UTCStartMonitor = DateTime.UtcNow;
            // IsMonitoring is read before the Monitor call below changes the polling, so it still
            // describes the old state: not polling means subscribe, polling means unsubscribe.
            // Moving the Monitor call above this check would invert that choice.
            if (!IsMonitoring)
            {
                RegisterHandler();
            }
            else
            {
                UnregisterHandler();
            }
            // Returns the library's bool from the Monitor call for this sort. An unlisted sort
            // starts no polling and returns false.
            switch (Sort)
            {
                case PostCommentsSort.Confidence:
                    return Comment.Comments.MonitorConfidence(RefreshRate);
                case PostCommentsSort.Top:
                    return Comment.Comments.MonitorTop(RefreshRate);
                case PostCommentsSort.New:
                    return Comment.Comments.MonitorNew(RefreshRate);
                case PostCommentsSort.Controversial:
                    return Comment.Comments.MonitorControversial(RefreshRate);
                case PostCommentsSort.Old:
                    return Comment.Comments.MonitorOld(RefreshRate);
                case PostCommentsSort.Random:
                    return Comment.Comments.MonitorRandom(RefreshRate);
                case PostCommentsSort.QuestionsAndAnswer:
                    return Comment.Comments.MonitorQA(RefreshRate);
                case PostCommentsSort.Live:
                    return Comment.Comments.MonitorLive(RefreshRate);
                default: return false;
            }
        }
    }
}
