/*
 * Shows one Reddit comment as a window in a text-output interface and maps the user's navigation,
 * voting, link, reply and account actions onto it. Sibling movement is shared between windows: a
 * window that opens one of its replies keeps a Replies cursor, and each child window it creates
 * has that window as its Parent. A child whose own move fails hands the move up to that Parent,
 * which advances the cursor and opens the next child. A comment opened by fullname, or through
 * GoToItem, starts as an orphan with no real parent. SpawnParent later fetches that parent and
 * inserts it into the Parent chain, positioned at this comment.
 */
using System;
using System.Collections.Generic;
using reddit_for_blind.Managers;
using reddit_for_blind.Models;
using reddit_for_blind.Utils;
using reddit_for_blind.Windows;
using Reddit;
using Reddit.Controllers;
using Reddit.Exceptions;

namespace reddit_for_blind.Windows
{
    public class CommentWindow : Window,
                                 reddit_for_blind.Interfaces.Actions.IActionNavigateLeft,
                                 reddit_for_blind.Interfaces.Actions.IActionInvokable,
                                 reddit_for_blind.Interfaces.Actions.IActionNavigateRight,
                                 reddit_for_blind.Interfaces.Actions.IActionNavigateUp,
                                 reddit_for_blind.Interfaces.Actions.IActionNavigateDown,
                                 reddit_for_blind.Interfaces.Actions.IActionReply,
                                 reddit_for_blind.Interfaces.Actions.IActionOpenOnline,
                                 reddit_for_blind.Interfaces.Actions.IActionGoToTopBottomOfList,
                                 reddit_for_blind.Interfaces.Actions.IActionCycleLinks,
                                 reddit_for_blind.Interfaces.Actions.IActionCancel,
                                 reddit_for_blind.Interfaces.Actions.IActionVote,
                                 reddit_for_blind.Interfaces.Actions.IActionTemplate,
                                 reddit_for_blind.Interfaces.Actions.IActionSendPrivateMessageToThisUser,
                                 reddit_for_blind.Interfaces.Actions.IActionGoToUserProfile,
                                 reddit_for_blind.Interfaces.Actions.IActionGoToItem,
                                 reddit_for_blind.Interfaces.Actions.IActionBackToPost,
                                 reddit_for_blind.Interfaces.Actions.IActionEdit,
                                 reddit_for_blind.Interfaces.Actions.IActionDelete,
                                 reddit_for_blind.Interfaces.Actions.IActionToggleMonitoring,
                                 reddit_for_blind.Interfaces.IContextualActions
    {
        // The comment shown; Refresh, Edit and the vote actions replace it with a freshly fetched
        // copy so IsUpvoted, IsDownvoted and Body reflect the server.
        public Comment Comment { get; set; }
        // Cursor over this comment's loaded replies, used to choose which reply window to open
        // next. A non-null value also makes this window offer the up, down, top and bottom menu
        // items, which its child windows fall back to.
        public StreamedContainer<Comment> Replies { get; set; }
        // Non-null only while the user is cycling links. OpenOnline then targets the current link
        // instead of the permalink, and Cancel clears it.
        public Utils.CircularEnumerator<(string url, string text)> LinksEnumerator { get; set; }

        // Captures the name after an optional leading slash and r/ or R/, so "/r/csharp" yields
        // "csharp". The \b before $ needs the last character to be a word character, so
        // "r/csharp/" does not match.
        private const string subredditRegex = @"^/?[rR]/(.+)\b$";

        // True while Parent does not stand for this comment's real parent. Left, up, down, top and
        // bottom then call SpawnParent before doing anything else.
        private bool isOrphan;

        public CommentWindow(Comment comment, bool isOrphan = false)
        {
            Comment = comment;
            this.isOrphan = isOrphan;
        }

        // Fetches the comment by fullname through About, so this makes a network call. The window
        // is marked orphan because no parent window exists yet.
        public CommentWindow(Dispatch dispatch, string fullName) : this(new Comment(dispatch, fullName).About(), isOrphan: true)
        {

        }

        // Used by SpawnParent to build a parent comment window positioned on the child it came
        // from. Comment is already fetched by the chained constructor, so its replies can be
        // searched for the child. Only replies already loaded are searched.
        public CommentWindow(Comment child, Dispatch dispatch, string fullName)
            : this(dispatch, fullName)
        {
            if (child != null)
            {
                Replies = new StreamedContainer<Comment>(Comment.replies);
                Replies.SelectFromLoaded(r => r.Fullname == child.Fullname);
            }
        }

        public override void Activate()
        {
            // Dropping the cursor means sibling movement through this comment's replies starts
            // over from a fresh container after the window is shown again.
            Replies = null;
            Output.ClearAndWrite(TemplateManager.Template(GetCommentContext(Comment), SettingsManager.UserSettings.DefaultCommentTemplate));
        }

        private CommentTemplateContext GetCommentContext(Comment c)
        {
            return new CommentTemplateContext() {Comment = c, Client = Reddit};
        }

        #region Actions
        // Returns false when inactive or when an orphan's parent cannot be built. In that case
        // isOrphan stays true, so the next attempt tries again.
        public bool NavigateLeft()
        {
            if (!IsActive)
            {
                return false;
            }
            if (isOrphan)
            {
                if (!SpawnParent())
                {
                    return false;
                }
                // SpawnParent has just replaced Parent, so the activation below lands on the
                // fetched parent window.
                isOrphan = false;
            }
            
            WindowManager.SetActiveWindowInCurrentTab(Parent, setCurrentWindowAsWayPoint: false);

            return true;
        }

        // Opens the first available reply in a new child window. The child window has this window
        // as its parent, and this window keeps the Replies cursor for the child's later up and
        // down moves.
        public bool NavigateRight()
        {
            // The held comment may have been fetched without its replies, so it is re-fetched once
            // before deciding there are none.
            if (Comment.replies.IsNullOrEmpty())
            {
                Comment = Comment.About();
            }

            Replies = new StreamedContainer<Comment>(Comment.replies);

            // allowLoading is false, so only replies already present are used. With none, the
            // cursor is discarded and the action still counts as handled, without changing window.
            if (!Replies.Next(out var comment, allowLoading: false))
            {
                Replies = null;
                return true;
            }
            
            
            var newWindow = CreateReplyWindow(comment);

            WindowManager.SetActiveWindowInCurrentTab(newWindow, setCurrentWindowAsWayPoint: false);
            
            return true;
        }

        // On a window without a cursor this returns false. The menu item then forwards the move to
        // Parent, whose cursor holds this comment's position.
        public bool NavigateUp()
        {
            if (Replies == null)
            {
                if (!isOrphan)
                {
                    return false;
                }
                // An orphan first builds its real parent, positioned on this comment. The
                // recursive call below then finds Replies still null and isOrphan now false, so it
                // returns false. The menu item's fallback then sends the move to the new Parent.
                if (!SpawnParent(child: Comment))
                {
                    return false;
                }

                isOrphan = false;
                return NavigateUp();
            }

            // Reaching the first reply is still reported as handled, so no fallback to Parent
            // happens.
            if (!Replies.Previous(out var comment, allowLoading: false))
            {
                return true;
            }

            var newWindow = CreateReplyWindow(comment);

            WindowManager.SetActiveWindowInCurrentTab(newWindow, setCurrentWindowAsWayPoint: false);

            return true;
        }

        // Each reply window gets this window as its parent and is not marked orphan, because its
        // parent is real.
        private Window CreateReplyWindow(Comment comment)
        {
            return new CommentWindow(comment).SetParentAndInterfaces(this);
        }

        // Mirrors NavigateUp, stepping forward in the cursor instead of back, including the orphan
        // path that returns false so the move falls through to the spawned Parent.
        public bool NavigateDown()
        {
            if (Replies == null)
            {
                if (!isOrphan)
                {
                    return false;
                }
                if (!SpawnParent(child: Comment))
                {
                    return false;
                }

                isOrphan = false;
                return NavigateDown();
            }

            if (!Replies.Next(out var comment, allowLoading: false))
            {
                return true;
            }

            var newWindow = CreateReplyWindow(comment);

            WindowManager.SetActiveWindowInCurrentTab(newWindow, setCurrentWindowAsWayPoint: false);

            return true;
        }

        // Reads a multiline reply. Cancelling re-renders the comment and still reports the action
        // as handled.
        public bool QuickReply()
        {
            if (!IsActive)
            {
                return false;
            }

            Output.ClearAndWrite("Type reply ");

            if (!Input.CancellableGetStringMultiline(out var text))
            {
                Activate();
                return true;
            }
            
            try
            {
                // After posting, the comment is re-fetched before rendering so the default
                // template can show the updated state.
                Comment.Reply(text);
                Refresh();
                Activate();
                return true;
            }
            catch (RedditControllerException c)
            {
                // Only a controller error whose message mentions deletion gets a spoken
                // explanation. Others return false silently, and exception types other than
                // RedditControllerException are not caught.
                if (c.Message.Contains("deleted"))
                {
                    Output.ClearAndWrite("Cannot reply to deleted comments");
                }

                return false;
            }

            
        }

        // Opens the current cycled link, or the comment's permalink when no link is selected. A
        // link whose text names a subreddit opens inside the app instead of the browser.
        public bool OpenOnline()
        {
            if (!IsActive)
            {
                return false;
            }

            // If there was a subreddit link they clicked on, then take them to that subreddit, not the link on the comment
            if (LinksEnumerator != null)
            {
                var pair = LinksEnumerator.Current();
                var url = pair.url;
                var match = System.Text.RegularExpressions.Regex.Match(pair.text, subredditRegex);
                var urlMatch = System.Text.RegularExpressions.Regex.Match(url, subredditRegex);
                
                if (match.Success)
                {
                    var subredditName = match.Groups[1].Value;

                    // The in-app path is taken when the URL is blank or names the same subreddit,
                    // ignoring case. For example, text "r/csharp" with URL "/r/csharp" matches,
                    // while the same text pointing to an external address falls through to the
                    // browser.
                    if (string.IsNullOrWhiteSpace(url) || subredditName.Equals(urlMatch.Groups[1].Value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            var window = new SubredditPostsWindow(Reddit.Subreddit(subredditName).About(), SettingsManager).SetParentAndInterfaces(this);

                            WindowManager.SetActiveWindowInCurrentTab(window, setCurrentWindowAsWayPoint: true);
                            return true;
                        }
                        catch (Exception ex) when (ex is RedditForbiddenException || ex is RedditNotFoundException || ex is RedditBadRequestException)
                        {
                            // Failures to load the subreddit are reported here and still return
                            // true, so the link is not then opened in the browser.
                            Output.ClearAndWrite("That Subreddit doesn't exist. Remember that you can search for Subreddits");
                        }

                        return true;
                    }
                }
            }

            // The permalink is site-relative, so it is prefixed with the site root to form a full
            // address.
            var linkUrl = LinksEnumerator != null ? LinksEnumerator.Current().url : $@"{RedditAppConstants.RedditUrl}{Comment.Permalink}";

            if (!Uri.TryCreate(linkUrl, UriKind.Absolute, out var linkUri))
            {
                // A cycled link may also be relative. The retry prefixes the site root; if it
                // still fails, linkUri stays null and is rejected below.
                Uri.TryCreate($@"{RedditAppConstants.RedditUrl}{linkUrl}", UriKind.Absolute, out linkUri);
            }

            // Only http and https addresses are handed to the shell, so schemes such as mailto or
            // file are refused with a message.
            if (linkUri == null || (linkUri.Scheme != Uri.UriSchemeHttp && linkUri.Scheme != Uri.UriSchemeHttps))
            {
                Output.ClearAndWrite("Can't open that link");
                return true;
            }

            // UseShellExecute lets the operating system open the address in the default browser
            // instead of trying to run it as a program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(linkUri.AbsoluteUri) { UseShellExecute = true });
            return true;
        }

        // Same orphan handling as NavigateUp, but jumps to the first loaded reply instead of
        // stepping one place.
        public bool GoToTopOfList()
        {
            if (Replies == null)
            {
                if (!isOrphan)
                {
                    return false;
                }
                if (!SpawnParent(child: Comment))
                {
                    return false;
                }

                isOrphan = false;
                return GoToTopOfList();
            }

            if (!Replies.First(out var comment, allowLoading: false))
            {
                return true;
            }

            var newWindow = CreateReplyWindow(comment);

            WindowManager.SetActiveWindowInCurrentTab(newWindow, setCurrentWindowAsWayPoint: false);

            return true;
        }

        // Same orphan handling as NavigateDown, but jumps to the last loaded reply without loading
        // more.
        public bool GoToBottomOfList()
        {
            if (Replies == null)
            {
                if (!isOrphan)
                {
                    return false;
                }
                if (!SpawnParent(child: Comment))
                {
                    return false;
                }

                isOrphan = false;
                return GoToBottomOfList();
            }

            if (!Replies.Last(out var comment, allowLoading: false))
            {
                return true;
            }

            var newWindow = CreateReplyWindow(comment);

            WindowManager.SetActiveWindowInCurrentTab(newWindow, setCurrentWindowAsWayPoint: false);

            return true;
        }

        // Builds the link list from the comment's HTML body on first use, then keeps cycling it
        // until Cancel clears it.
        public bool CycleToNextLink()
        {
            if (!IsActive)
            {
                return false;
            }
            
            if (LinksEnumerator == null)
            {
                LinksEnumerator = new Utils.LinkExtractor(Comment.BodyHTML).GetLinks().GetCircularEnumerator();
            }

            // If the extractor chain yields null, there are no links to cycle and the action
            // reports false.
            if (LinksEnumerator == null)
            {
                return false;
            }

            var (url, text) = LinksEnumerator.GetNext();
            // Reads only the URL when the link text is empty or identical to it. Otherwise it
            // reads "text (url)", so a link labelled "docs" is spoken as "docs (" followed by its
            // address and ")".
            Output.ClearAndWrite(string.IsNullOrEmpty(text) || url == text ? url : $"{text} ({url})");
            return true;
        }

        // Same as CycleToNextLink but steps backwards; the active check goes through WindowManager
        // instead of IsActive.
        public bool CycleToPreviousLink()
        {
            if (!WindowManager.IsWindowActive(this))
            {
                return false;
            }

            if (LinksEnumerator == null)
            {
                LinksEnumerator = new Utils.LinkExtractor(Comment.BodyHTML).GetLinks().GetCircularEnumerator();
            }

            if (LinksEnumerator == null)
            {
                return false;
            }


            var url = LinksEnumerator.GetPrevious();
            Output.ClearAndWrite(string.IsNullOrEmpty(url.text) || url.url == url.text ? url.url : $"{url.text} ({url.url})");

            return true;
        }

        // Leaves link cycling and re-renders the comment, so OpenOnline goes back to the
        // permalink. Returns false when there is nothing to cancel, so the action can be handled
        // elsewhere.
        public bool Cancel()
        {
            if (IsActive && LinksEnumerator != null)
            {
                LinksEnumerator = null;
                Activate();
                return true;
            }

            return false;
        }

        // Skips the API call when already upvoted. Any failure of the vote or the refresh is
        // reported with the same rate-limit message.
        public bool UpVote()
        {
            var comment = Comment;

            if (!IsActive)
            {
                return false;
            }

            if (comment.IsUpvoted)
            {
                Output.Write("Already upvoted");
            }
            else
            {
                try
                {
                    comment.Upvote();
                    Refresh();
                    Output.Write("Upvoted");
                }
                catch (Exception e)
                {
                    Output.ClearAndWrite("Too many Reddit API requests.");
                }
            }
            return true;
        }

        // Mirrors UpVote for downvotes, re-fetching the comment after a successful vote so the
        // menu's vote items change.
        public bool DownVote()
        {
            if (!WindowManager.IsWindowActive(this))
            {
                return false;
            }
            
            if (Comment.IsDownvoted)
            {
                Output.Write("Already downvoted");
            }
            else
            {
                try
                {
                    Comment.Downvote();
                    Refresh();
                    Output.Write("Downvoted");
                }
                catch (Exception e)
                {
                    Output.ClearAndWrite("Too many Reddit API requests.");
                }
            }
            return true;
        }

        // Clears an existing vote. With neither vote set, it only announces that and makes no
        // request.
        public bool ResetVote()
        {
            if (!IsActive)
            {
                return false;
            }
            
            if (!Comment.IsUpvoted && !Comment.IsDownvoted)
            {
                Output.Write("Already no vote");
            }
            else
            {
                try
                {
                    Comment.Unvote();
                    Refresh();
                    Output.Write("Vote resetted");
                }
                catch (Exception e)
                {
                    Output.ClearAndWrite("Too many Reddit API requests.");
                }
            }

            return true;
        }

        // Replaces Comment with a fresh server copy. It always reports true and lets fetch errors
        // propagate to the caller.
        public bool Refresh()
        {
            Comment = Comment.About();
            return true;
        }

        // Renders the comment once with the chosen template without changing the default; Activate
        // keeps using the default template.
        public bool Template(int templateNum)
        {
            if (!IsActive)
            {
                return false;
            }
            
            Output.ClearAndWrite(TemplateManager.Template(GetCommentContext(Comment), templateNum));

            return true;
        }

        // Announces only when the default actually changes, but stores and saves the setting every
        // time.
        public bool MakeTemplateDefault(int templateNum)
        {
            if (!IsActive)
            {
                return false;
            }
            
            if (SettingsManager.UserSettings.DefaultCommentTemplate != templateNum)
            {
                Output.ClearAndWrite($"Comment template {templateNum} is now default.");

            }
            SettingsManager.UserSettings.DefaultCommentTemplate = templateNum;
            SettingsManager.Save();

            return true;
        }
        
        // Asks for a single-line subject and then a multiline body. Cancelling either one
        // re-renders the active window and reports false.
        public bool SendPrivateMessageToThisUser()
        {
            if (!IsActive)
            {
                return false;
            }
            
            var userName = Comment.Author;

            Output.ClearAndWrite("Send a private message to U/" + userName + ". Enter subject");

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
                Reddit.Account.Messages.Compose(userName, subject, body);
                WindowManager.ActiveWindow.Activate();
                return true;
            }
            catch (System.Exception e)
            {
                Output.ClearAndWrite("An error occured while trying to send the message. Make sure that their account settings accept private messages.");
                Telemetry.TrackException(e);
                return true;
            }
        }

        // Fetches the author's profile and opens it as a waypoint. Missing, forbidden or invalid
        // users produce a message instead of a new window.
        public bool GoToUserProfile()
        {
            if (!IsActive)
            {
                return false;
            }
            
            try
            {
                var user = Reddit.User(Comment.Author).About();
                var newWindow = CreateUserWindow(user);
                WindowManager.SetActiveWindowInCurrentTab(newWindow, setCurrentWindowAsWayPoint: true);
            }
            catch (Exception e) when (e is RedditBadRequestException || e is RedditNotFoundException || e is RedditForbiddenException)
            {
                Output.ClearAndWrite("Can't go to that user's profile.");
            }
            
            return true;
        }

        // The parent defaults to this window, so going back from the profile returns here.
        public Window CreateUserWindow(User user, Window parent = null)
        {
            var window = new UserWindow(user);
            return window.SetParentAndInterfaces(parent ?? this);
        }

        // Reopens this same comment as an orphan window. Its Parent is this window, but left, up
        // and down will fetch and insert the comment's real parent.
        public bool GoToItem()
        {
            if (!IsActive)
            {
                return false;
            }
            
            var newWindow = new CommentWindow(Comment, true).SetParentAndInterfaces(this);
            WindowManager.SetActiveWindowInCurrentTab(newWindow, setCurrentWindowAsWayPoint: true);
            return true;
        }

        public bool GoToItemRoot()
        {
            if (!IsActive)
            {
                return false;
            }
            
            // Opens the post the comment belongs to, taken from Comment.Root, as a waypoint.
            var newWindow = new PostWindow(Comment.Root, SettingsManager, true).SetParentAndInterfaces(this);
            WindowManager.SetActiveWindowInCurrentTab(newWindow, setCurrentWindowAsWayPoint: true);
            return true;
        }

        // Inserts a window for the real parent between this window and its current Parent. For
        // example, a chain X then this becomes X, then the new parent, then this. The fullname
        // prefix picks the window type: t3 builds a post window and t1 builds a comment window. An
        // empty or other prefix returns false and changes nothing.
        public bool SpawnParent(Comment child = null)
        {
            if (String.IsNullOrEmpty(Comment.ParentFullname))
            {
                return false;
            }
            
            // Parent is a link / self post
            if (Comment.ParentFullname.StartsWith("t3", StringComparison.OrdinalIgnoreCase))
            {
                // The child is passed so the post window can position its list on this comment.
                var parentWindow = new PostWindow(child, Reddit.Models, Comment.ParentFullname, SettingsManager).SetParentAndInterfaces(Parent);
                Parent = parentWindow;
                return true;
            }
            
            if (Comment.ParentFullname.StartsWith("t1", StringComparison.OrdinalIgnoreCase))
            {
                // The new parent comment window is itself an orphan, so it can in turn fetch its
                // own parent later.
                var parentComment = new CommentWindow(child, Reddit.Models, Comment.ParentFullname).SetParentAndInterfaces(Parent);
                Parent = parentComment;
                return true;
            }

            return false;
        }

        // Climbs the Parent chain only while each window is this comment's real parent. For
        // example, with post P and comments C1 and C2 where C2 replies to C1, it moves from C2 to
        // C1, then activates P. Any break in the chain stops the climb silently, and the action
        // still reports true.
        public bool BackToPost()
        {
            if (!IsActive || Parent == null)
            {
                return false;
            }

            var comment = this;

            while (true)
            {
                var window = comment.Parent;
                if (window == null)
                {
                    return true;
                }

                if (window is PostWindow pw)
                {
                    // A post window that is not this comment's own post, such as one reached
                    // through other navigation, is not activated.
                    if (comment.Comment.ParentFullname != pw.Post.Fullname)
                    {
                        return true;
                    }

                    WindowManager.SetActiveWindowInCurrentTab(window, setCurrentWindowAsWayPoint: false);

                    return true;
                }
                
                if (window is CommentWindow cw)
                {
                    if (comment.Comment.ParentFullname != cw.Comment.Fullname)
                    {
                        return true;
                    }

                    comment = cw;
                }
                else
                {
                    // A parent window that is neither a post nor a comment ends the climb without
                    // changing window.
                    break;
                }
            }

            return true;
        }

        // Only the signed-in author may edit. The input opens prefilled with the current body, and
        // cancelling re-renders and reports false.
        public bool Edit()
        {
            if (!IsActive )
            {
                return false;
            }
            
            if (Reddit.Account.Me.Name != Comment.Author)
            {
                return false;
            }

            try
            {
                if (!Input.CancellableGetStringMultilineEditMode(Comment.Body, out var text))
                {
                    Activate();
                    return false;
                }
                Comment.Edit(text);
                // Re-fetched so the rendered text shows the edited body. Any failure in the edit
                // or the refetch is reported as a failed edit.
                Comment = Comment.About();
                Activate();
                return true;
            }
            catch (Exception)
            {
                Output.ClearAndWrite("Failed to edit");
                return false;
            }
        }

        // Only the author may delete. The held Comment object is not re-fetched, so the window
        // keeps showing the old text until a later refresh.
        public bool Delete()
        {
            if (!IsActive || Reddit.Account.Me.Name != Comment.Author)
            {
                return false;
            }

            try
            {
                Comment.Delete();
                Output.ClearAndWrite("Comment deleted, it will still hang around until next refresh");

                return true;
            }
            catch (Exception)
            {
                Output.ClearAndWrite("Failed to delete");
                return false;
            }
        }

        // The monitor call toggles tracking: a true result means tracking is now on or queued, and
        // false means it was switched off. New comments are watched in newest-first order.
        public bool ToggleMonitor()
        {
            if (!IsActive)
            {
                return false;
            }

            if (MonitorManager.MonitorCommentForComments(Comment, Enums.PostCommentsSort.New))
            {
                Output.ClearAndWrite(MonitorManager.MonitorsEnabled ? "Tracking new comments for this comment" : "Will track new comments for this comment once monitors are enabled");
            }
            else
            {
                Output.ClearAndWrite("No longer tracking new comments for this comment");
            }

            return true;
        }

        #endregion

        // Items are yielded lazily, so IsActive, the vote state and the link check are read as the
        // caller enumerates, not when this method is called.
        public IEnumerable<MenuItem> GetContextualActions()
        {
            if (IsActive && LinksEnumerator != null)
            {
                yield return new MenuItem("Cancel")
                {
                    Confirm = Cancel,
                    Tag = Enums.ActionType.Cancel.ToString()
                };
            }
            
            
            if (IsActive)
            {
                yield return new MenuItem("Reply")
                {
                    Confirm = QuickReply,
                    Tag = Enums.ActionType.QuickReply.ToString()
                };
            }

            
            if (IsActive)
            {
                yield return new MenuItem("Send private message to this user")
                {
                    Confirm = SendPrivateMessageToThisUser,
                    Tag = Enums.ActionType.SendPrivateMessageToThisUser.ToString()
                };
            }
            
            // When no cycle has started, a throwaway extractor is built just to test whether the
            // body has any links.
            if (IsActive && (LinksEnumerator != null || new Utils.LinkExtractor(Comment.BodyHTML).GetLinks().GetCircularEnumerator() != null))
            {
                yield return new MenuItem("Cycle to next link")
                {
                    Confirm = CycleToNextLink,
                    Tag = Enums.ActionType.CycleLinks.ToString()
                };

                yield return new MenuItem("Cycle to previous link")
                {
                    Confirm = CycleToPreviousLink,
                    Tag = Enums.ActionType.CycleLinksBackwards.ToString()
                };
            }

            if (IsActive && !Comment.IsUpvoted)
            {
                yield return new MenuItem("Upvote")
                {
                    Confirm = UpVote,
                    Tag = Enums.ActionType.UpVote.ToString()
                };                
            }
            
            if (IsActive && !Comment.IsDownvoted)
            {
                yield return new MenuItem("Downvote")
                {
                    Confirm = DownVote,
                    Tag = Enums.ActionType.DownVote.ToString()
                };                
            }

            if (IsActive && (Comment.IsUpvoted || Comment.IsDownvoted))
            {
                yield return new MenuItem("Reset vote")
                {
                    Confirm = ResetVote,
                    Tag = Enums.ActionType.ResetVote.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Open online")
                {
                    Confirm = OpenOnline,
                    Tag = Enums.ActionType.OpenOnline.ToString()
                };
            }
            
            // Edit and Delete are offered only when the signed-in name matches the author, the
            // same check those actions repeat.
            if (IsActive && Reddit.Account.Me.Name == Comment.Author)
            {
                yield return new MenuItem("Edit")
                {
                    Confirm = Edit,
                    Tag = Enums.ActionType.Edit.ToString()
                };

                yield return new MenuItem("Delete")
                {
                    Confirm = Delete,
                    Tag = Enums.ActionType.Delete.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Go to user profile")
                {
                    Confirm = GoToUserProfile,
                    Tag = Enums.ActionType.GoToUserProfile.ToString()
                };
            }
            
            if (IsActive)
            {
                yield return new MenuItem("Back to post")
                {
                    Confirm = BackToPost,
                    Tag = Enums.ActionType.BackToPost.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Go to item")
                {
                    Confirm = GoToItem,
                    Tag = Enums.ActionType.GoToItem.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Go to item root")
                {
                    Confirm = GoToItemRoot,
                    Tag = Enums.ActionType.GoToItemRoot.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Monitor / Unmonitor")
                {
                    Confirm = ToggleMonitor,
                    Tag = Enums.ActionType.ToggleMonitoring.ToString()
                };
            }
            
            if (IsActive)
            {
                // Relies on Template1 through Template5 being consecutive enum values; Template3
                // minus Template1 plus 1 gives 3.
                for (var type = Enums.ActionType.Template1; type <= Enums.ActionType.Template5; type++)
                {
                    var template = type - Enums.ActionType.Template1 + 1;
                    // template is declared inside the loop body, so each lambda captures its own
                    // number rather than the final one.
                    yield return new MenuItem($"Template {template}")
                    {
                        Confirm = () => Template(template),
                        Tag = type.ToString()
                    };
                }
            }

            if (IsActive)
            {
                // Same arithmetic over the consecutive MakeTemplate enum values, giving template
                // numbers 1 to 5.
                for (var type = Enums.ActionType.MakeTemplate1Default; type <= Enums.ActionType.MakeTemplate5Default; type++)
                {
                    var template = type - Enums.ActionType.MakeTemplate1Default + 1;
                    yield return new MenuItem($"Make template {template} default")
                    {
                        Confirm = () => MakeTemplateDefault(template),
                        Tag = type.ToString()
                    };
                }
            }
            
            if (IsActive)
            {
                yield return new MenuItem("Navigate Left")
                {
                    Confirm = NavigateLeft,
                    Tag = Enums.ActionType.NavigateLeft.ToString()
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Navigate Right")
                {
                    Confirm = NavigateRight,
                    Tag = Enums.ActionType.NavigateRight.ToString()
                };
            }

            // Offered by a window holding a reply cursor, which serves its children's moves, or by
            // an active orphan that can still fetch its parent.
            if (Replies != null || (IsActive && isOrphan))
            {
                yield return new MenuItem("Navigate Up")
                {
                    Confirm = () =>
                    {
                        // When this window cannot move, for example because it has no cursor, the
                        // move is passed to the parent that holds the cursor over this comment and
                        // its siblings.
                        if (!NavigateUp() && Parent != null)
                        {
                            if (Parent is reddit_for_blind.Interfaces.Actions.IActionNavigateUp navigateUp)
                            {
                                return navigateUp.NavigateUp();
                            }
                        }

                        return true;
                    },
                    Tag = Enums.ActionType.NavigateUp.ToString()
                };

                yield return new MenuItem("Navigate Down")
                {
                    Confirm = () =>
                    {
                        // Same fallback as Navigate Up, stepping forward in the parent's cursor.
                        if (!NavigateDown() && Parent != null)
                        {
                            if (Parent is reddit_for_blind.Interfaces.Actions.IActionNavigateDown navigateDown)
                            {
                                return navigateDown.NavigateDown();
                            }
                        }

                        return true;
                    },
                    Tag = Enums.ActionType.NavigateDown.ToString()
                };

                yield return new MenuItem("Go to top")
                {
                    Confirm = () =>
                    {
                        // A failed jump here is passed to the parent, whose cursor jumps to the
                        // first sibling.
                        if (!GoToTopOfList() && Parent != null)
                        {
                            if (Parent is reddit_for_blind.Interfaces.Actions.IActionGoToTopBottomOfList goToTop)
                            {
                                return goToTop.GoToTopOfList();
                            }
                        }

                        return true;

                    },
                    Tag = Enums.ActionType.GoToTopOfList.ToString()
                };

                yield return new MenuItem("Go to bottom")
                {
                    Confirm = () =>
                    {                
                        // A failed jump here is passed to the parent, whose cursor jumps to the
                        // last loaded sibling.
                        if (!GoToBottomOfList() && Parent != null)
                        {
                            if (Parent is reddit_for_blind.Interfaces.Actions.IActionGoToTopBottomOfList goToBottom)
                            {
                                return goToBottom.GoToBottomOfList();
                            }
                        }

                        return true;
                        
                    },
                    Tag = Enums.ActionType.GoToBottomOfList.ToString()
                };
            }
        }
    }
}
