/*
 * Shows one Reddit post as a window, renders it through a text template, and routes the app's
 * navigation, voting, link and post actions to it. The window has two modes, chosen by whether
 * Comments is null. At the post itself, up/down/top/bottom call the
 * PreviousPost/NextPost/FirstPost/LastPost delegates to move among sibling posts. After
 * NavigateRight has loaded comments for the selected sort, the same moves step through those
 * comments, opening a CommentWindow whose parent is this window. A post opened with no list behind
 * it (isOrphan) builds its subreddit posts window lazily in SpawnParent on the first list move and
 * takes that window's navigation methods as its delegates. LinksEnumerator holds the link the user
 * has cycled to, which changes what OpenOnline opens until Cancel clears it, and
 * GetContextualActions lists the actions that fit the current state.
 */
using Reddit.Controllers;
using Reddit.Exceptions;
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Models;
using reddit_for_blind.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace reddit_for_blind.Windows
{
    public class PostWindow : Window, IActionNavigateRight, IActionInvokable, IActionNavigateUp,
        IActionNavigateDown, IActionReply, IActionOpenOnline, IActionGoToTopBottomOfList,
        IActionCycleLinks, IActionCancel, IActionVote, IActionTemplate, IActionChangeSort,
        IActionSendPrivateMessageToThisUser, IActionSaveOrUnsavePost, IActionGoToUserProfile,
        IActionGoToItem, IActionEdit, IActionDelete, IActionCrossPost, IActionToggleMonitoring,
        IContextualActions
    {
        /// <summary>
        /// The post being shown. Refresh and Edit replace it with a freshly fetched copy from
        /// About, so vote, saved and text state follow the server instead of the object first
        /// passed in.
        /// </summary>
        public Post Post { get; set; }
        /// <summary>
        /// Null means the user is on the post itself and list moves go to the post delegates.
        /// Non-null means the user is among comments and list moves step through this container.
        /// Activate sets it back to null.
        /// </summary>
        public StreamedContainer<Comment> Comments { get; set; }
        /// <summary>
        /// Built lazily by the cycle-link actions. While it is non-null, OpenOnline acts on its
        /// current link, and Cancel clears it to return to the plain post view.
        /// </summary>
        public CircularEnumerator<(string link, string description)> LinksEnumerator { get; set; }
        /// <summary>
        /// The four post delegates are set by whatever list owns this window, or by SpawnParent. A
        /// null delegate makes the matching move return false, so the menu's fallback can hand the
        /// move to Parent.
        /// </summary>
        public Func<bool> PreviousPost { get; set; }
        public Func<bool> NextPost { get; set; }
        public Func<bool> FirstPost { get; set; }
        public Func<bool> LastPost { get; set; }

        /// <summary>
        /// True when no post list stands behind this window. The first list move at post level
        /// calls SpawnParent and clears the flag only if that succeeds, so a failed attempt is
        /// retried on the next move.
        /// </summary>
        private bool isOrphan = false;
        /// <summary>
        /// The comment sort used by LoadComments, ChangeSort and ToggleMonitor. It starts at the
        /// user's default sort.
        /// </summary>
        private Option<PostCommentsSort> selectedSort;

        public PostWindow(Post post, ISettingsManager settings)
        {
            Post = post;
            // First throws if the configured default sort matches none of the options returned by
            // GetSorts.
            selectedSort = GetSorts().First(o => o.Value == settings.UserSettings.DefaultPostCommentsSort);
        }

        public PostWindow(Post post, ISettingsManager settings, bool isOrphan)
            : this(post, settings)
        {
            // Runs after the chained constructor, so the post and sort are already set when the
            // orphan flag is applied.
            this.isOrphan = isOrphan;
        }

        // Used to navigate from dispatch
        public PostWindow(Dispatch dispatch, string fullName, ISettingsManager settings)
            : this(new Post(dispatch, fullName).About(), settings, true) { }

        // Used to navigate from dispatch
        public PostWindow(Comment child, Dispatch dispatch, string fullName, ISettingsManager settings)
            : this(dispatch, fullName, settings)
        {
            // With a child comment given, the comments are loaded at once and the container is
            // asked to select the loaded comment with the same Fullname, so comment navigation can
            // start from that comment.
            if (child != null)
            {
                Comments = new StreamedContainer<Comment>(LoadComments());
                Comments.SelectFromLoaded(c => c.Fullname == child.Fullname);
            }
        }

        /// <summary>
        /// Clearing Comments here means any redraw of the post, including after a reply, edit or
        /// cancel, drops the user back to post-level navigation.
        /// </summary>
        public override void Activate()
        {
            Comments = null;
            Output.ClearAndWrite(
                TemplateManager.Template(GetPostContext(Post), SettingsManager.UserSettings.DefaultPostTemplate)
            );
        }

        /// <summary>
        /// Bundles the post with the API client, so templates can read the post and make further
        /// lookups through the client.
        /// </summary>
        private PostTemplateContext GetPostContext(Post p)
        {
            return new PostTemplateContext()
            {
                Post = p,
                Client = Reddit
            };
        }

        #region IActions
        /// <summary>
        /// Fetches the comments from the API again on every call, using the current sort. If none
        /// come back, Comments is reset to null so the window stays at post level, and true is
        /// still returned so the key counts as handled.
        /// </summary>
        public bool NavigateRight()
        {
            Comments = new StreamedContainer<Comment>(LoadComments());
            // Asks the freshly built container for its next comment, and that comment is the one
            // whose window is opened.
            if (!Comments.Next(out var comment))
            {
                Comments = null;
                return true;
            }
            var window = CreateCommentWindow(comment);
            WindowManager.SetActiveWindowInCurrentTab(window, false);
            return true;
        }

        /// <summary>
        /// Maps selectedSort to the matching getter on Post.Comments and passes the same argument,
        /// 3, to each. A sort value without a case here throws NotSupportedException, so any new
        /// option added to GetSorts needs a case too.
        /// </summary>
        private List<Comment> LoadComments()
        {
            switch (selectedSort.Value)
            {
                case PostCommentsSort.Confidence:
                    return Post.Comments.GetConfidence(3);
                case PostCommentsSort.Top:
                    return Post.Comments.GetTop(3);
                case PostCommentsSort.New:
                    return Post.Comments.GetNew(3);
                case PostCommentsSort.Controversial:
                    return Post.Comments.GetControversial(3);
                case PostCommentsSort.Old:
                    return Post.Comments.GetOld(3);
                case PostCommentsSort.Random:
                    return Post.Comments.GetRandom(3);
                case PostCommentsSort.QuestionsAndAnswer:
                    return Post.Comments.GetQA(3);
                case PostCommentsSort.Live:
                    return Post.Comments.GetLive(3);
                default:
                    throw new NotSupportedException("Sort missing.");
            }
        }

        /// <summary>
        /// At post level, an orphan first spawns its parent list. If that fails it returns false
        /// without trying the delegate. Otherwise it calls PreviousPost, whose false result lets
        /// the menu fall back to Parent. Among comments, it moves to the previous comment.
        /// </summary>
        public bool NavigateUp()
        {
            if (Comments == null)
            {
                if (isOrphan)
                {
                    // A successful SpawnParent has just set PreviousPost, so the null check below
                    // passes for an orphan whose parent was built.
                    if (SpawnParent(Post))
                    {
                        isOrphan = false;
                    }
                    else
                    {
                        return false;
                    }
                }
                if (PreviousPost == null)
                {
                    return false;
                }
                return PreviousPost();
            }
            // At the first comment Previous fails. Returning true keeps the user on the current
            // comment instead of letting the move fall through to the parent's handler.
            if (!Comments.Previous(out var comment))
            {
                return true; // Stop user from ending up in nowhere land
            }
            Window window = CreateCommentWindow(comment);
            WindowManager.SetActiveWindowInCurrentTab(window, false);
            return true;
        }

        /// <summary>
        /// Passing this as parent lets the comment window send its own moves and actions back to
        /// this window.
        /// </summary>
        private Window CreateCommentWindow(Comment comment)
        {
            Window window = new CommentWindow(comment, false);
            return window.SetParentAndInterfaces(this);
        }

        /// <summary>
        /// Mirrors NavigateUp but uses NextPost at post level and Next among comments. At the last
        /// comment it returns true, so the user stays put.
        /// </summary>
        public bool NavigateDown()
        {
            if (Comments == null)
            {
                if (isOrphan)
                {
                    if (SpawnParent(Post))
                    {
                        isOrphan = false;
                    }
                    else
                    {
                        return false;
                    }
                }
                if (NextPost == null)
                {
                    return false;
                }
                return NextPost();
            }
            if (!Comments.Next(out var comment))
            {
                return true; // Stop user from ending up in nowhere land
            }
            Window window = CreateCommentWindow(comment);
            WindowManager.SetActiveWindowInCurrentTab(window, false);
            return true;
        }

        /// <summary>
        /// Only runs while this window itself is active, not one of its comment windows. Cancelling
        /// the prompt just redraws the post. After posting, Refresh fetches the post again before
        /// Activate redraws it.
        /// </summary>
        public bool QuickReply()
        {
            if (!WindowManager.IsWindowActive(this)) return false;
            Output.ClearAndWrite("Type reply ");
            if (!Input.CancellableGetStringMultiline(out var reply))
            {
                Activate();
                return true;
            }
            Post.Reply(reply);
            Refresh();
            Activate();
            return true;
        }

        /// <summary>
        /// Has three outcomes. If the selected link's description names a subreddit and the link is
        /// empty or names the same subreddit, that subreddit's posts open inside the app. Otherwise
        /// the selected link, or the post's permalink when no link is selected, is checked and
        /// opened in the system's default handler.
        /// </summary>
        public bool OpenOnline()
        {
            string url;
            if (LinksEnumerator != null)
            {
                (string link, string description) = LinksEnumerator.Current();
                // Group 1 of SubredditRegex is taken as the subreddit name, from both the
                // description and the link.
                Match descMatch = Regex.Match(description, RedditAppConstants.SubredditRegex);
                Match linkMatch = Regex.Match(link, RedditAppConstants.SubredditRegex);
                if (descMatch.Success)
                {
                    string subreddit = descMatch.Groups[1].Value;
                    // A link naming a different subreddit, or any other link, skips the in-app
                    // view and goes to the browser path below.
                    if (string.IsNullOrWhiteSpace(link) ||
                        subreddit.Equals(linkMatch.Groups[1].Value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            // About fetches the subreddit first, so a private, missing or banned
                            // subreddit throws here before any window is created.
                            Window w = new SubredditPostsWindow(Reddit.Subreddit(subreddit).About(), SettingsManager);
                            w.SetParentAndInterfaces(this);
                            WindowManager.SetActiveWindowInCurrentTab(w);
                        }
                        catch (Exception exception) when
                            (exception is RedditForbiddenException // private
                            || exception is RedditNotFoundException // Doesn't exist
                            || exception is RedditBadRequestException) // Banned
                        {
                            Output.ClearAndWrite("That Subreddit doesn't exist. Remember that you can search for " +
                                "Subreddits");
                        }
                        // Returns true even after the error message, so the action counts as
                        // handled and no browser is opened.
                        return true;
                    }
                }
            }
            // The permalink is appended to RedditAppConstants.RedditUrl. TryGetWebUri then
            // resolves the result against that same base.
            url = LinksEnumerator != null ? LinksEnumerator.Current().link
                : RedditAppConstants.RedditUrl + Post.Permalink;
            if (!TryGetWebUri(url, out var uri))
            {
                Output.ClearAndWrite("That link can't be opened.");
                return true;
            }
            // UseShellExecute lets the operating system choose the program for the URL. Starting a
            // URL as a process with shell execution off fails, and .NET Core and later default it
            // to off.
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            return true;
        }

        private static bool TryGetWebUri(string url, out Uri uri)
        {
            uri = null;
            return !string.IsNullOrWhiteSpace(url)
                && Uri.TryCreate(RedditAppConstants.RedditUrl, UriKind.Absolute, out var baseUri)
                && Uri.TryCreate(baseUri, url, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Same two-mode pattern as NavigateUp, using FirstPost at post level and First among
        /// comments.
        /// </summary>
        public bool GoToTopOfList()
        {
            if (Comments == null)
            {
                if (isOrphan)
                {
                    if (SpawnParent(Post))
                    {
                        isOrphan = false;
                    }
                    else
                    {
                        return false;
                    }
                }
                if (FirstPost == null)
                {
                    return false;
                }
                return FirstPost();
            }
            if (!Comments.First(out var comment))
            {
                return true; // Stop user from ending up in nowhere land
            }
            var window = CreateCommentWindow(comment);
            WindowManager.SetActiveWindowInCurrentTab(window, false);
            return true;
        }

        /// <summary>
        /// Same two-mode pattern, using LastPost at post level and Last among comments.
        /// </summary>
        public bool GoToBottomOfList()
        {
            if (Comments == null)
            {
                if (isOrphan)
                {
                    if (SpawnParent(Post))
                    {
                        isOrphan = false;
                    }
                    else
                    {
                        return false;
                    }
                }
                if (LastPost == null)
                {
                    return false;
                }
                return LastPost();
            }
            if (!Comments.Last(out var comment))
            {
                return true; // Stop user from ending up in nowhere land
            }
            var window = CreateCommentWindow(comment);
            WindowManager.SetActiveWindowInCurrentTab(window, false);
            return true;
        }

        /// <summary>
        /// Builds the enumerator on first use. For a self post, the links come from its HTML body.
        /// For a link post, the list holds its single URL with an empty description. If neither
        /// gives an enumerator, it returns false.
        /// </summary>
        public bool CycleToNextLink()
        {
            if (!IsActive) return false;
            if (LinksEnumerator == null)
            {
                if (Post is SelfPost s)
                {
                    LinksEnumerator = new LinkExtractor(s.SelfTextHTML)
                        .GetLinks()
                        .GetCircularEnumerator();
                }
            }
            // This second check only succeeds for link posts, because a self post was handled
            // above.
            if (LinksEnumerator == null)
            {
                if (Post is LinkPost l)
                {
                    LinksEnumerator = new List<(string, string)>()
                    {
                        (l.URL, "")
                    }.GetCircularEnumerator();
                }
            }
            if (LinksEnumerator == null) return false;
            (string link, string description) = LinksEnumerator.GetNext();
            // Reads the description before the link, or the link alone when the description is
            // empty or equal to it. For example, description "D" with link "L" is spoken as "D
            // (L)", while a link post's entry, whose description is empty, is spoken as its bare
            // URL.
            Output.ClearAndWrite(string.IsNullOrEmpty(description) || link == description
                ? link
                : $"{description} ({link})");
            return true;
        }

        /// <summary>
        /// Same lazy build as CycleToNextLink, but steps backwards with wrap-around.
        /// </summary>
        public bool CycleToPreviousLink()
        {
            if (!IsActive) return false;
            if (LinksEnumerator == null)
            {
                if (Post is SelfPost s)
                {
                    LinksEnumerator = new LinkExtractor(s.SelfTextHTML)
                        .GetLinks()
                        .GetCircularEnumerator();
                }
            }
            if (LinksEnumerator == null)
            {
                if (Post is LinkPost l)
                {
                    LinksEnumerator = new List<(string, string)>()
                    {
                        (l.URL, "")
                    }.GetCircularEnumerator();
                }
            }

            if (LinksEnumerator == null) return false;
            (string link, string description) = LinksEnumerator.GetPrevious();
            Output.ClearAndWrite(string.IsNullOrEmpty(description) || link == description
                ? link
                : $"{description} ({link})");
            return true;
        }

        /// <summary>
        /// Only handles the action while a link is selected. Clearing the enumerator makes
        /// OpenOnline go back to the permalink, and Activate redraws the post. It returns false
        /// otherwise, so another handler can take the cancel.
        /// </summary>
        public bool Cancel()
        {
            if (WindowManager.IsWindowActive(this) && LinksEnumerator != null)
            {
                LinksEnumerator = null;
                Activate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// If the post is already upvoted, it says so without calling the API. After a successful
        /// vote, Refresh fetches the post again so IsUpvoted and the menu's vote items are current.
        /// Any exception is reported as the rate-limit message.
        /// </summary>
        public bool UpVote()
        {
            if (!WindowManager.IsWindowActive(this)) return false;
            if (Post.IsUpvoted) Output.Write("Already upvoted");
            else
            {
                try
                {
                    Post.Upvote();
                    Refresh();
                    Output.Write("Upvoted");
                }
                catch (Exception)
                {
                    Output.ClearAndWrite("Too many Reddit API requests.");
                }
            }
            return true;
        }

        /// <summary>
        /// Mirrors UpVote for downvotes, with the same refresh and the same catch-all message.
        /// </summary>
        public bool DownVote()
        {
            if (!WindowManager.IsWindowActive(this)) return false;
            if (Post.IsDownvoted) Output.Write("Already downvoted");
            else
            {
                try
                {
                    Post.Downvote();
                    Refresh();
                    Output.Write("Downvoted");
                }
                catch (Exception)
                {
                    Output.ClearAndWrite("Too many Reddit API requests.");
                }
            }
            return true;
        }

        /// <summary>
        /// Only calls Unvote when some vote exists, then refreshes so both vote flags clear.
        /// </summary>
        public bool ResetVote()
        {
            if (!WindowManager.IsWindowActive(this)) return false;
            if (!Post.IsUpvoted && !Post.IsDownvoted) Output.Write("Already no vote");
            else
            {
                try
                {
                    Post.Unvote();
                    Refresh();
                    Output.Write("Vote resetted");
                }
                catch (Exception)
                {
                    Output.ClearAndWrite("Too many Reddit API requests.");
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces only Post. Comments and LinksEnumerator are kept, so the user's place among
        /// comments or links survives a refresh.
        /// </summary>
        public bool Refresh()
        {
            // Needed for upvotes and downvotes not showing as well as comment changes
            Post = Post.About();
            return true;
        }
        #endregion

        #region IContextualActions
        /// <summary>
        /// Renders the post with the given template number without changing the saved default.
        /// </summary>
        public bool Template(int templateNum)
        {
            if (!IsActive) return false;
            Output.ClearAndWrite(
                TemplateManager.Template(GetPostContext(Post), templateNum)
            );
            return true;
        }

        /// <summary>
        /// Only announces a change when the number differs from the current default, but it sets
        /// and saves the setting in every case.
        /// </summary>
        public bool MakeTemplateDefault(int templateNum)
        {
            if (!IsActive) return false;
            if (SettingsManager.UserSettings.DefaultPostTemplate != templateNum)
            {
                Output.ClearAndWrite($"Post template {templateNum} is now default.");
            }
            SettingsManager.UserSettings.DefaultPostTemplate = templateNum;
            SettingsManager.Save();
            return true;
        }
        #endregion

        #region IActionChangeSort
        /// <summary>
        /// Builds new Option instances on each call. The order here is the order shown in the
        /// picker, and it is the list the constructor searches for the default sort.
        /// </summary>
        public static List<Option<PostCommentsSort>> GetSorts()
        {
            return new List<Option<PostCommentsSort>>()
            {
                new Option<PostCommentsSort>("New", PostCommentsSort.New),
                new Option<PostCommentsSort>("Controversial", PostCommentsSort.Controversial),
                new Option<PostCommentsSort>("Confidence", PostCommentsSort.Confidence),
                new Option<PostCommentsSort>("Old", PostCommentsSort.Old),
                new Option<PostCommentsSort>("Random", PostCommentsSort.Random),
                new Option<PostCommentsSort>("Live", PostCommentsSort.Live),
                new Option<PostCommentsSort>("Q&A", PostCommentsSort.QuestionsAndAnswer),
                new Option<PostCommentsSort>("Top", PostCommentsSort.Top),
            };
        }

        /// <summary>
        /// Only offered among comments. The picker's parent is the current active window, usually a
        /// comment window, and the choice comes back through ApplySort.
        /// </summary>
        public bool ChangeSort()
        {
            if (Comments == null) return false;
            Window window = new PickOptionWindow<PostCommentsSort>(
                GetSorts(), selectedSort, ApplySort).SetParentAndInterfaces(WindowManager.ActiveWindow);
            WindowManager.SetActiveWindowInCurrentTab(window, true);
            return true;
        }

        /// <summary>
        /// Choosing the current sort just returns to the last waypoint. A new sort loads its
        /// comments. If none come back, the old sort is restored and a message is shown. Otherwise
        /// Comments is replaced, the waypoint is restored, and NavigateDown opens the next comment
        /// of the new container.
        /// </summary>
        public void ApplySort(Option<PostCommentsSort> sort)
        {
            if (selectedSort == sort)
            {
                WindowManager.GoToLastWayPoint(true);
                return;
            }


            // The old sort is kept because LoadComments reads selectedSort, so the new value must
            // be set before the load and put back if the load is empty.
            var past = selectedSort;
            selectedSort = sort;
            var comments = LoadComments();
            if (comments.IsNullOrEmpty())
            {
                Output.ClearAndWrite("No comments with that sort.");
                selectedSort = past;
                return;
            }
            Comments = new StreamedContainer<Comment>(comments);
            WindowManager.GoToLastWayPoint(false);

            NavigateDown();

        }
        #endregion

        #region IActionSendPrivateMessageToThisUser
        /// <summary>
        /// Asks for a subject, then a body. Cancelling at either step redraws the active window and
        /// returns false. A failed send is reported and passed to telemetry, and true is still
        /// returned.
        /// </summary>
        public bool SendPrivateMessageToThisUser()
        {
            if (!IsActive) return false;
            var to = Post.Author;
            Output.ClearAndWrite($"Send a private message to U/{to}. Enter subject");
            if (!Input.CancellableGetString(out var subject))
            {
                WindowManager.ActiveWindow.Activate();
                return false;
            }
            Output.ClearAndWrite("Enter Body");
            if (!Input.CancellableGetStringMultiline(out var body))
            {
                WindowManager.ActiveWindow.Activate();
                return false;
            }
            try
            {
                Reddit.Account.Messages.Compose(to, subject, body);
                WindowManager.ActiveWindow.Activate();
                return true;
            }
            catch (Exception e)
            {
                Output.ClearAndWrite("An error occured while trying to send the message. Make sure " +
                    "that their account settings accept private messages.");
                Telemetry.TrackException(e);
                return true;
            }
        }
        #endregion

        #region IActionSaveOrUnsavePost
        /// <summary>
        /// The current saved state is read from Listing. After a successful call the local flag is
        /// set by hand, because the post is not fetched again, and that flag drives the "Save post"
        /// / "Unsave post" menu label.
        /// </summary>
        public bool SaveOrUnsavePost()
        {
            if (!IsActive) return false;
            bool unsave = Post.Listing.Saved;
            try
            {
                if (unsave)
                {
                    Post.Unsave();
                    Post.Listing.Saved = false;
                }
                else
                {
                    Post.Save();
                    Post.Listing.Saved = true;
                }
                Output.ClearAndWrite(unsave ? "Post removed from saved list." : "Post saved.");
            }
            catch (Exception)
            {
                Output.ClearAndWrite("Error " + (unsave ? "removing post from saved list."
                    : " saving post."));
            }
            return true;
        }
        #endregion

        #region IActionGoToUserProfile
        /// <summary>
        /// Fetches the author's profile before opening it, so closed, missing or suspended accounts
        /// throw here. Only those three exception types are turned into a message.
        /// </summary>
        public bool GoToUserProfile()
        {
            if (!IsActive) return false;
            try
            {
                var user = Reddit.User(Post.Author).About();
                Window window = CreateUserWindow(user);
                WindowManager.SetActiveWindowInCurrentTab(window);
            }
            catch (Exception exception) when
                (exception is RedditBadRequestException // user's account has been closed.
                || exception is RedditNotFoundException // user doesn't exist
                || exception is RedditForbiddenException) // user has been suspended
            {
                Output.ClearAndWrite("Can't go to that user's profile.");
            }
            return true;
        }

        /// <summary>
        /// The parent defaults to this window when none is given.
        /// </summary>
        public Window CreateUserWindow(User user, Window parent = null)
        {
            var window = new UserWindow(user);
            return window.SetParentAndInterfaces(parent != null ? parent : this);
        }
        #endregion

        #region IActionGoToItem
        /// <summary>
        /// Opens a new window for the same Post object, marked as an orphan, so its list moves
        /// build a subreddit posts window through SpawnParent instead of using this window's
        /// delegates.
        /// </summary>
        public bool GoToItem()
        {
            if (!IsActive) return false;

            var window = new PostWindow(Post, SettingsManager, true);
            window.SetParentAndInterfaces(this);
            WindowManager.SetActiveWindowInCurrentTab(window);
            return true;
        }
        #endregion
        #region IActionGoToItemRoot
        /// <summary>
        /// GoToItemRoot does the same as GoToItem.
        /// </summary>
        public bool GoToItemRoot() // Posts are the root
        {
            return GoToItem();
        }
        #endregion

        /// <summary>
        /// Fetches the post's subreddit and builds its posts window, passing the child post. That
        /// window takes over this window's old parent, this window's four post delegates point at
        /// its list moves, and it becomes this window's Parent. Every assignment comes after the
        /// calls that can throw, so on any exception nothing has changed and false is returned.
        /// </summary>
        public bool SpawnParent(Post child)
        {
            try
            {
                var parent = new SubredditPostsWindow(Reddit.Subreddit(Post.Subreddit).About(), SettingsManager, child);

                parent.SetParentAndInterfaces(Parent);
                this.PreviousPost = parent.NavigateUp;
                this.NextPost = parent.NavigateDown;
                this.FirstPost = parent.GoToTopOfList;
                this.LastPost = parent.GoToBottomOfList;
                Parent = parent;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region IActionEdit
        /// <summary>
        /// Only the author can edit, and link posts are refused with a message. The editor opens
        /// with the current body text. A saved edit fetches the post again and redraws it. A post
        /// that is neither a LinkPost nor a SelfPost fails the cast, and the catch reports that as
        /// a failed edit.
        /// </summary>
        public bool Edit()
        {
            if (!IsActive) return false;
            if (Reddit.Account.Me.Name != Post.Author) return false;
            if (Post is LinkPost)
            {
                Output.ClearAndWrite("You can only edit text posts, not link posts");
                return false;
            }
            try
            {
                SelfPost p = (SelfPost)Post;
                if (!Input.CancellableGetStringMultilineEditMode(p.SelfText, out string body))
                {
                    Activate();
                    return false;
                }
                p.Edit(body);
                Post = Post.About();
                Activate();
                return true;
            }
            catch (Exception)
            {
                Output.ClearAndWrite("Failed to edit");
                return false;
            }
        }
        #endregion
        #region IActionDelete
        /// <summary>
        /// Only the author can delete. Post is not fetched again afterwards, which is why the
        /// message warns that the post stays visible until the next refresh.
        /// </summary>
        public bool Delete()
        {
            if (!IsActive) return false;
            if (Reddit.Account.Me.Name != Post.Author) return false;
            try
            {
                Post.Delete();
                Output.ClearAndWrite("Post deleted, it will still hang around until next refresh");
                return true;
            }
            catch (Exception)
            {
                Output.ClearAndWrite("Failed to delete");
                return false;
            }
        }
        #endregion
        #region IActionCrossPost
        /// <summary>
        /// Asks for a target subreddit with autocomplete; cancelling redraws the post. For a self
        /// post it passes true to XPostTo, while CrossPostUncredited passes false. A link post gets
        /// the same call from both actions.
        /// </summary>
        public bool CrossPost()
        {
            if (!IsActive) return false;
            try
            {
                Output.ClearAndWrite("Cross post to R/");
                if (!Input.CancellableGetString(out var subreddit, new SRAutoComplete(Reddit)))
                {
                    Activate();
                    return false;
                }
                if (Post is LinkPost l)
                {
                    l.XPostTo(subreddit);
                }
                else if (Post is SelfPost s)
                {
                    s.XPostTo(subreddit, true);
                }
                Activate();
                return true;
            }
            catch (Exception)
            {
                Output.ClearAndWrite($"Failed to cross post");
                return false;
            }
        }

        /// <summary>
        /// Same as CrossPost except for the self-post flag passed to XPostTo.
        /// </summary>
        public bool CrossPostUncredited()
        {
            if (!IsActive) return false;
            try
            {
                Output.ClearAndWrite("Cross post to R/");
                if (!Input.CancellableGetString(out var subreddit, new SRAutoComplete(Reddit)))
                {
                    Activate();
                    return false;
                }
                if (Post is LinkPost l)
                {
                    l.XPostTo(subreddit);
                }
                else if (Post is SelfPost s)
                {
                    s.XPostTo(subreddit, false);
                }
                Activate();
                return true;
            }
            catch (Exception)
            {
                Output.ClearAndWrite($"Failed to cross post");
                return false;
            }
        }
        #endregion
        #region IActionToggleMonitoring
        /// <summary>
        /// MonitorPostForComments returning true means the post has just been added, and the
        /// message then depends on whether monitors are on. Otherwise it is reported as no longer
        /// tracked. Both cases use the current comment sort.
        /// </summary>
        public bool ToggleMonitor()
        {
            if (!IsActive) return false;
            if (MonitorManager.MonitorPostForComments(Post, selectedSort.Value)) // If added to monitors
            {
                Output.ClearAndWrite(MonitorManager.MonitorsEnabled?
                    $"Tracking {selectedSort.Value} comments of this post"
                    : $"Will track {selectedSort.Value} comments of this post once monitors are enabled");
            }
            else
            {
                Output.ClearAndWrite($"No longer tracking {selectedSort.Value} comments of this post");
            }
            return true;
        }
        #endregion
        #region IContextualActions
        /// <summary>
        /// This is an iterator, so each condition is checked only as the caller enumerates the
        /// items. Most items need this window to be active. "Change sort" needs only loaded
        /// comments, and the navigation items need loaded comments, or an active orphan window.
        /// </summary>
        public IEnumerable<MenuItem> GetContextualActions()
        {
            if (IsActive && LinksEnumerator != null)
            {
                yield return new MenuItem("Cancel")
                {
                    Confirm = Cancel,
                    Tag = ActionType.Cancel.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem(Post.Listing.Saved ? "Unsave post" : "Save post")
                {
                    Confirm = SaveOrUnsavePost,
                    Tag = ActionType.SaveOrUnsavePost.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Cross post")
                {
                    Confirm = CrossPost,
                    Tag = ActionType.CrossPost.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Cross post uncredited")
                {
                    Confirm = CrossPostUncredited,
                    Tag = ActionType.CrossPostUncredited.ToString()
                };
            }

            if (Comments != null)
            {
                yield return new MenuItem("Change sort")
                {
                    Confirm = ChangeSort,
                    Tag = ActionType.ChangeSort.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Reply")
                {
                    Confirm = QuickReply,
                    Tag = ActionType.QuickReply.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Send private message to this user")
                {
                    Confirm = SendPrivateMessageToThisUser,
                    Tag = ActionType.SendPrivateMessageToThisUser.ToString()
                };
            }

            // The operands short-circuit. Only when nothing is selected and the post is not a link
            // post is it cast to SelfPost and its links extracted, just to test for an enumerator.
            // That enumerator is not kept.
            if (IsActive && (LinksEnumerator != null || (Post is LinkPost) || // Must be link, either extracted or actual
                new LinkExtractor(((SelfPost)Post).SelfTextHTML).GetLinks()
                .GetCircularEnumerator() != null))
            {
                yield return new MenuItem("Cycle to next link")
                {
                    Confirm = CycleToNextLink,
                    Tag = ActionType.CycleLinks.ToString()
                };
                yield return new MenuItem("Cycle to previous link")
                {
                    Confirm = CycleToPreviousLink,
                    Tag = ActionType.CycleLinksBackwards.ToString()
                };
            }

            if (IsActive && !Post.IsUpvoted)
            {
                yield return new MenuItem("Upvote")
                {
                    Confirm = UpVote,
                    Tag = ActionType.UpVote.ToString()
                };
            }
            
            if (IsActive && !Post.IsDownvoted)
            {
                yield return new MenuItem("Downvote") 
                {
                    Confirm = DownVote,
                    Tag = ActionType.DownVote.ToString()
                };
            }

            if (IsActive && (Post.IsUpvoted || Post.IsDownvoted))
            {
                yield return new MenuItem("Reset vote") 
                {
                    Confirm = ResetVote,
                    Tag = ActionType.ResetVote.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Open online")
                {
                    Confirm = OpenOnline,
                    Tag = ActionType.OpenOnline.ToString()
                };
            }

            // Edit and Delete are offered only to the post's author, and Edit is left out for link
            // posts, matching the checks inside those methods.
            if (IsActive && Reddit.Account.Me.Name == Post.Author)
            {
                if (!(Post is LinkPost))
                {
                    yield return new MenuItem("Edit")
                    {
                        Confirm = Edit,
                        Tag = ActionType.Edit.ToString()
                    };
                }
                yield return new MenuItem("Delete")
                {
                    Confirm = Delete,
                    Tag = ActionType.Delete.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Go to user profile")
                {
                    Confirm = GoToUserProfile,
                    Tag = ActionType.GoToUserProfile.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Go to item")
                {
                    Confirm = GoToItem,
                    Tag = ActionType.GoToItem.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Go to item root")
                {
                    Confirm = GoToItemRoot,
                    Tag = ActionType.GoToItemRoot.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Monitor / Unmonitor")
                {
                    Confirm = ToggleMonitor,
                    Tag = ActionType.ToggleMonitoring.ToString()
                };
            }
            
            if (IsActive)
            {
                // Relies on Template1 to Template5 being consecutive enum values.
                for (var action = ActionType.Template1;
                action <= ActionType.Template5;
                action++)
                {
                    // For example, Template3 minus Template1 is 2, so the item is labelled and
                    // runs template 3. The variable is declared inside the loop body, so each
                    // lambda captures its own number.
                    var template = action - ActionType.Template1 + 1; // 0-based index + 1
                    yield return new MenuItem($"Template {template}")
                    {
                        Confirm = () => Template(template),
                        Tag = action.ToString()
                    };
                }
            }
            
            if (IsActive)
            {
                // Same consecutive-enum loop over the make-default actions. MakeTemplate4Default,
                // for example, gives 3 + 1 = 4.
                for (ActionType action = ActionType.MakeTemplate1Default;
                action <= ActionType.MakeTemplate5Default;
                action++)
                {
                    var template = action - ActionType.MakeTemplate1Default + 1; // 0-based index + 1
                    yield return new MenuItem($"Make template {template} default")
                    {
                        Confirm = () => MakeTemplateDefault(template),
                        Tag = action.ToString()
                    };
                }
            }

            if (IsActive)
            {
                yield return new MenuItem("Navigate Right")
                {
                    Confirm = NavigateRight,
                    Tag = ActionType.NavigateRight.ToString()
                };
            }

            // && binds tighter than ||, so this reads as: comments are loaded, or the window is
            // active and an orphan.
            if (Comments != null || IsActive && isOrphan)
            {
                yield return new MenuItem("Navigate Up")
                {
                    Confirm = () =>
                    {
                        // Starts true, so the result stays true when this window handles the move,
                        // and also when Parent cannot handle an up move.
                        bool flag = true;
                        if (!NavigateUp())
                        {
                            // When this window returns false, for instance at post level with no
                            // PreviousPost and no parent it could spawn, the move is handed to
                            // Parent.
                            if (Parent != null && Parent is IActionNavigateUp up)
                            {
                                flag = up.NavigateUp();
                            }
                        }
                        return flag;
                    },
                    Tag = ActionType.NavigateUp.ToString()
                };

                yield return new MenuItem("Navigate Down")
                {
                    Confirm = () =>
                    {
                        // Same fallback as "Navigate Up", passing a failed down move to Parent.
                        bool flag = true;
                        if (!NavigateDown())
                        {
                            if (Parent != null && Parent is IActionNavigateDown down)
                            {
                                flag = down.NavigateDown();
                            }
                        }
                        return flag;
                    },
                    Tag = ActionType.NavigateDown.ToString()
                };

                yield return new MenuItem("Go to top")
                {
                    Confirm = () =>
                    {
                        // Same fallback, handing the move to a Parent that can go to the top or
                        // bottom of its list.
                        bool flag = true;
                        if (!GoToTopOfList())
                        {
                            if (Parent != null && Parent is IActionGoToTopBottomOfList up)
                            {
                                flag = up.GoToTopOfList();
                            }
                        }
                        return flag;
                    },
                    Tag = ActionType.GoToTopOfList.ToString()
                };

                yield return new MenuItem("Go to bottom") 
                {
                    Confirm = () =>
                    {
                        // Same fallback for the bottom of the list.
                        bool flag = true;
                        if (!GoToBottomOfList())
                        {
                            if (Parent != null && Parent is IActionGoToTopBottomOfList up)
                            {
                                flag = up.GoToBottomOfList();
                            }
                        }
                        return flag;
                    },
                    Tag = ActionType.GoToBottomOfList.ToString()
                };
            }
        }
        #endregion
    }
}
