/*
 * Presents the user's Reddit private messages one at a time as spoken text output, and lets the
 * user page through a mailbox, reply, compose, follow links, open related items and switch
 * templates. Messages sit in a StreamedContainer built from a first page plus before/after loader
 * delegates. Those loaders dispatch on the selected mailbox, so paging fetches further pages from
 * Reddit. In list mode Init picks and loads the mailbox; the one-message constructor instead wraps
 * a single message and turns off navigation and mailbox switching. Activate re-reads the current
 * message after each change, and the link enumerator is dropped whenever the current message
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Reddit.Exceptions;
using Reddit.Inputs.LinksAndComments;
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Models;
using reddit_for_blind.Utils;

namespace reddit_for_blind.Windows
{
    /// <summary>
    /// Each action method returns a bool. Most return false when their guard (IsActive, mode or
    /// emptiness) fails, and true once they have acted or consumed the request.
    /// </summary>
    public class PrivateMessagesWindow : Window, 
        IActionNavigateUp,
        IActionInvokable,
        IActionNavigateDown,
        IActionGoToTopBottomOfList,
        IActionOpenOnline, 
        IActionReply, 
        IActionCancel, 
        IActionCycleLinks,
        IActionTemplate,
        IActionChangeMailbox,
        IActionComposeNewPrivateMessage,
        IActionSendPrivateMessageToThisUser,
        IActionGoToUserProfile,
        IActionGoToItem,
        IActionToggleMonitoring,
        IContextualActions
    {
        /// <summary>
        /// Set by Init to the first entry of GetMailboxes and replaced by ApplyMailbox. The loaders
        /// read it on every call, so paging follows whichever mailbox is current.
        /// </summary>
        private Option<Mailbox> selectedMailbox;
        /// <summary>
        /// Makes Activate ask Reddit to mark everything read at most once per window instance: the
        /// first time a new message is shown in list mode.
        /// </summary>
        private bool markedAllRead;
        /// <summary>
        /// True only after the one-message constructor. It disables navigation and mailbox changes
        /// with their menu items, and makes reading mark only that message read.
        /// </summary>
        private bool singleMessageMode;
        /// <summary>
        /// Null until Init or the one-message constructor runs, which is why most actions check it
        /// before use.
        /// </summary>
        public StreamedContainer<Reddit.Things.Message> Inbox { get; private set; }
        /// <summary>
        /// Links of the current message as (url, visible text) pairs, created lazily by the cycle
        /// actions. While it is null, OpenOnline opens the message itself rather than a link.
        /// </summary>
        public CircularEnumerator<(string, string)> LinksEnumerator { get; set; }

        public PrivateMessagesWindow()
        {
        }

        /// <summary>
        /// The container gets no loaders here, so it holds only this message. As in Init, it is
        /// advanced once before Current is read.
        /// </summary>
        public PrivateMessagesWindow(Reddit.Things.Message m)
        {
            singleMessageMode = true;
            Inbox = new StreamedContainer<Reddit.Things.Message>(new List<Reddit.Things.Message>() {m});
            Inbox.Next(true);
        }

        /// <summary>
        /// Starts on the first mailbox option, Inbox, loads its first page synchronously and
        /// advances onto the first message.
        /// </summary>
        public void Init()
        {
            selectedMailbox = GetMailboxes().First();
            Inbox = new StreamedContainer<Reddit.Things.Message>(LoadMessages(), LoadMessagesBefore, LoadMessagesAfter);
            Inbox.Next(true);
        }

        /// <summary>
        /// Reads the current message through the user's default template, followed by its context
        /// line, and then updates read state. In single-message mode only this message is marked
        /// read, on the server and locally. In list mode the first new message shown triggers one
        /// mark-all-read request whose failure is ignored.
        /// </summary>
        public override void Activate()
        {
            // An empty or unloaded container only announces "No messages"; nothing is marked read.
            if (Inbox == null || !Inbox.HasItems())
            {
                Output.ClearAndWrite("No messages");
                return;
            }

            Output.ClearAndWrite(TemplateManager.Template(GetMessageContext(Inbox.Current()), SettingsManager.UserSettings.DefaultMessageTemplate));
            Output.Write($"\n{Inbox.Current().Context}");
            // Clearing the local New flag stops a later Activate on the same message from calling
            // ReadMessage again.
            if (singleMessageMode && Inbox.Current().New)
            {
                Reddit.Account.Messages.ReadMessage(Inbox.Current().Name);
                Inbox.Current().New = false;
            }
            // The flag is set before the request, so a failed mark-all-read is not retried by this
            // window.
            if (!singleMessageMode && Inbox.Current().New && !markedAllRead)
            {
                markedAllRead = true;
                Retry.IgnoreIfFail(() => Reddit.Account.Messages.MarkAllRead());
            }
        }

        /// <summary>
        /// Returns true even at the first message when nothing moves, so the request is consumed.
        /// Only an inactive window or single-message mode gives false.
        /// </summary>
        public bool NavigateUp()
        {
            if (!IsActive || singleMessageMode)
            {
                return false;
            }

            // Only when the container actually moves is the new message read and link mode
            // dropped, because the old links belonged to the previous message.
            if (Inbox.Previous(true))
            {
                Activate();
                LinksEnumerator = null;
            }

            return true;
        }

        /// <summary>
        /// Same contract as NavigateUp, moving toward later messages.
        /// </summary>
        public bool NavigateDown()
        {
            if (!IsActive || singleMessageMode)
            {
                return false;
            }

            if (Inbox.Next(true))
            {
                Activate();
                LinksEnumerator = null;
            }

            return true;
        }

        #region LoadMessages
        /// <summary>
        /// Supplies the first page when Init or ApplyMailbox builds a fresh container.
        /// </summary>
        public List<Reddit.Things.Message> LoadMessages()
        {
            // Only Inbox, Unread and Sent are supported. Any other Mailbox value throws, and the
            // loaders for each direction follow the same rule.
            switch (selectedMailbox.Value)
            {
                case Mailbox.Inbox:
                    return Reddit.Account.Messages.GetMessagesInbox(true);
                case Mailbox.Unread:
                    return Reddit.Account.Messages.GetMessagesUnread(true);
                case Mailbox.Sent:
                    return Reddit.Account.Messages.GetMessagesSent(true);
                default:
                    throw new NotSupportedException("Not supported mailbox type.");
            }
        }

        /// <summary>
        /// Given to StreamedContainer as the loader for messages before a boundary message. The
        /// mailbox is chosen at call time from selectedMailbox.
        /// </summary>
        public List<Reddit.Things.Message> LoadMessagesBefore(Reddit.Things.Message message)
        {
            switch (selectedMailbox.Value)
            {
                case Mailbox.Inbox:
                    return LoadInboxBefore(message);
                case Mailbox.Unread:
                    return LoadUnreadBefore(message);
                case Mailbox.Sent:
                    return LoadSentBefore(message);
                default:
                    throw new NotSupportedException("Not supported mailbox type.");
            }
        }

        /// <summary>
        /// Counterpart loader for messages after a boundary message, with the same mailbox
        /// dispatch.
        /// </summary>
        public List<Reddit.Things.Message> LoadMessagesAfter(Reddit.Things.Message message)
        {
            switch (selectedMailbox.Value)
            {
                case Mailbox.Inbox:
                    return LoadInboxAfter(message);
                case Mailbox.Unread:
                    return LoadUnreadAfter(message);
                case Mailbox.Sent:
                    return LoadSentAfter(message);
                default:
                    throw new NotSupportedException("Not supported mailbox type.");
            }
        }

        public List<Reddit.Things.Message> LoadInboxBefore(Reddit.Things.Message message)
        {
            // This uses the library's before/after paging keyed on the boundary message's
            // Fullname, fetching up to 100 messages per page. With no boundary message (an empty
            // mailbox) the after loaders fetch the first page.
            return Reddit.Account.Messages.GetMessagesInbox(true, limit: 100, before: message.Fullname);
        }

        public List<Reddit.Things.Message> LoadInboxAfter(Reddit.Things.Message message)
        {
            return Reddit.Account.Messages.GetMessagesInbox(true, limit: 100, after: message?.Fullname);
        }
        
        /// <summary>
        /// The unread loaders use a page size of 25, not 100.
        /// </summary>
        public List<Reddit.Things.Message> LoadUnreadBefore(Reddit.Things.Message message)
        {
            return Reddit.Account.Messages.GetMessagesUnread(true, limit: 25, before: message.Fullname);
        }

        public List<Reddit.Things.Message> LoadUnreadAfter(Reddit.Things.Message message)
        {
            return Reddit.Account.Messages.GetMessagesUnread(true, limit: 25, after: message?.Fullname);
        }

        /// <summary>
        /// Sent pages use the same 100-message page size as the inbox.
        /// </summary>
        public List<Reddit.Things.Message> LoadSentBefore(Reddit.Things.Message message)
        {
            return Reddit.Account.Messages.GetMessagesSent(true, limit: 100, before: message.Fullname);
        }

        public List<Reddit.Things.Message> LoadSentAfter(Reddit.Things.Message message)
        {
            return Reddit.Account.Messages.GetMessagesSent(true, limit: 100, after: message?.Fullname);
        }
        #endregion

        /// <summary>
        /// Moves only when not already at the first message, so repeating the command at the top
        /// does not re-read the message. Returns true either way in active list mode.
        /// </summary>
        public bool GoToTopOfList()
        {
            if (!IsActive || singleMessageMode)
            {
                return false;
            }

            if (!Inbox.IsFirst())
            {
                // The out message is not used; Activate reads the new current message from the
                // container itself.
                Inbox.First(out var m, true);
                LinksEnumerator = null;
                Activate();
            }

            return true;
        }

        /// <summary>
        /// Mirror of GoToTopOfList for the last loaded message.
        /// </summary>
        public bool GoToBottomOfList()
        {
            if (!IsActive || singleMessageMode)
            {
                return false;
            }

            if (!Inbox.IsLast())
            {
                Inbox.Last(out var m, true);
                LinksEnumerator = null;
                Activate();
            }

            return true;
        }

        /// <summary>
        /// Opens the current item. In link mode, a link that names a subreddit opens that subreddit
        /// inside the app, and any other link opens in the default browser. Outside link mode, the
        /// message's own Reddit page opens, chosen by the kind prefix of its Name.
        /// </summary>
        public bool OpenOnline()
        {
            // This check runs before the IsActive check, so with no messages the call reports
            // handled even when the window is not active.
            if (Inbox == null || !Inbox.HasItems())
            {
                return true;
            }

            if (!IsActive || Inbox.Current() == null)
            {
                return false;
            }

            #region Open Subreddit
            // A subreddit opens in-app only when the link text matches the subreddit pattern and
            // the URL is blank or its first capture equals the text's, ignoring case. For example,
            // captures foo and FOO match, while foo and bar fall through to the browser path.
            if (LinksEnumerator != null)
            {
                var (url, context) = LinksEnumerator.Current();
                Match urlMatch = Regex.Match(context, RedditAppConstants.SubredditRegex);
                Match linkMatch = Regex.Match(url, RedditAppConstants.SubredditRegex);
                if (urlMatch.Success)
                {
                    string subreddit = urlMatch.Groups[1].Value;
                    if (string.IsNullOrWhiteSpace(url) || subreddit.Equals(linkMatch.Groups[1].Value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            Window postsWindow = new SubredditPostsWindow(Reddit.Subreddit(subreddit).About(), SettingsManager).SetParentAndInterfaces(this);
                            WindowManager.SetActiveWindowInCurrentTab(postsWindow);
                        }
                        catch (Exception ex) when (ex is RedditForbiddenException || ex is RedditNotFoundException || ex is RedditBadRequestException)
                        {
                            Output.ClearAndWrite("That Subreddit doesn't exist. Remember that you can search for Subreddits");
                        }
                        return true;
                    }
                }
            }
            #endregion

            #region Open Post
            // For a Name with none of the three prefixes, uri stays null and nothing is opened.
            string uri = null;
            if (LinksEnumerator != null)
            {
                uri = LinksEnumerator.Current().Item1;
            }
            else
            {
                var current = Inbox.Current();
                // Reddit fullname prefixes: t4_ is a private message, whose page is built from its
                // Id alone. t1_ (comment) and t3_ (post) need a network fetch for a relative
                // permalink, which is appended to the site URL.
                if (current.Name.StartsWith("t4_", StringComparison.OrdinalIgnoreCase))
                {
                    uri = $"{RedditAppConstants.RedditUrl}/message/messages/{current.Id}";
                }
                else if (current.Name.StartsWith("t1_", StringComparison.OrdinalIgnoreCase))
                {
                    uri = RedditAppConstants.RedditUrl + Reddit.Comment(current.Name).About().Permalink;
                }
                else if (current.Name.StartsWith("t3_", StringComparison.OrdinalIgnoreCase))
                {
                    uri = RedditAppConstants.RedditUrl + Reddit.Post(current.Name).About().Permalink;
                }
            }

            // Only an absolute http or https URI is handed to the shell. A relative link or
            // another scheme is silently skipped.
            if (!string.IsNullOrEmpty(uri) && IsWebUrl(uri))
            {
                Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
            }
            #endregion

            return true;
        }

        /// <summary>
        /// Requires an absolute URI whose scheme is exactly http or https; a relative path or an
        /// ftp scheme fails.
        /// </summary>
        private static bool IsWebUrl(string uri)
        {
            return Uri.TryCreate(uri, UriKind.Absolute, out Uri parsed)
                && (parsed.Scheme == Uri.UriSchemeHttp || parsed.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Prompts for multiline text and sends it as a reply to the current message. Cancelling
        /// the prompt just re-reads the message and still returns true.
        /// </summary>
        public bool QuickReply()
        {
            if (!IsActive)
            {
                return false;
            }

            if (Inbox == null || !Inbox.HasItems())
            {
                return true;
            }

            Output.ClearAndWrite("Type reply ");
            if (!Input.CancellableGetStringMultiline(out string reply))
            {
                Activate();
                return true;
            }

            // thing_id takes the kind-prefixed Name, not the bare Id.
            LinksAndCommentsThingInput replyInput = new LinksAndCommentsThingInput { text = reply, thing_id = Inbox.Current().Name };
            Reddit.Account.Messages.Reply(replyInput);
            Activate();

            return true;
        }

        /// <summary>
        /// Only leaves link mode: it clears the enumerator, re-reads the message and returns true.
        /// Without link mode it returns false, leaving the request unhandled.
        /// </summary>
        public bool Cancel()
        {
            if (!WindowManager.IsWindowActive(this))
            {
                return false;
            }
            if (LinksEnumerator != null)
            {
                LinksEnumerator = null;
                Activate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The first call enters link mode by extracting links from the current message's HTML
        /// body. Each call then steps circularly to the next link and speaks it.
        /// </summary>
        public bool CycleToNextLink()
        {
            if (!IsActive)
            {
                return false;
            }

            if (LinksEnumerator == null && Inbox.HasItems())
            {
                LinksEnumerator = new LinkExtractor(Inbox.Current().BodyHTML).GetLinks().GetCircularEnumerator();
            }

            // Still null when there are no messages or the extractor yields no enumerator; the
            // request is reported handled anyway.
            if (LinksEnumerator == null)
            {
                return true;
            }
            var (url, context) = LinksEnumerator.GetNext();
            // Text and URL are both spoken unless the text is empty or equal to the URL. For
            // example, text docs with URL U is spoken as "docs (U)".
            Output.ClearAndWrite(string.IsNullOrEmpty(context) || url == context ? url : $"{context} ({url})");

            return true;
        }

        /// <summary>
        /// Same as CycleToNextLink but steps backwards through the circular list.
        /// </summary>
        public bool CycleToPreviousLink()
        {
            if (!WindowManager.IsWindowActive(this))
            {
                return false;
            }

            if (LinksEnumerator == null && Inbox.HasItems())
            {
                LinksEnumerator = new LinkExtractor(Inbox.Current().BodyHTML).GetLinks().GetCircularEnumerator();
            }

            if (LinksEnumerator == null)
            {
                return true;
            }
            var (url, context) = LinksEnumerator.GetPrevious();
            Output.ClearAndWrite(string.IsNullOrEmpty(context) || url == context ? url : $"{context} ({url})");

            return true;
        }

        /// <summary>
        /// Re-reads the current message with a chosen template without changing the default. Unlike
        /// Activate, it does not append the context line.
        /// </summary>
        public bool Template(int templateNum)
        {
            if (!IsActive || Inbox == null || !Inbox.HasItems())
            {
                return false;
            }

            Output.ClearAndWrite(TemplateManager.Template(GetMessageContext(Inbox.Current()), templateNum));

            return true;
        }

        /// <summary>
        /// Announces only when the default actually changes, but stores and saves the setting on
        /// every call.
        /// </summary>
        public bool MakeTemplateDefault(int templateNum)
        {
            if (!IsActive)
            {
                return false;
            }

            if (SettingsManager.UserSettings.DefaultMessageTemplate != templateNum)
            {
                Output.ClearAndWrite($"Message template {templateNum} is now default.");
            }

            SettingsManager.UserSettings.DefaultMessageTemplate = templateNum;
            SettingsManager.Save();

            return true;
        }

        /// <summary>
        /// The template input carries the message together with the Reddit client.
        /// </summary>
        private MessageTemplateContext GetMessageContext(Reddit.Things.Message m)
        {
            return new MessageTemplateContext
            {
                Message = m,
                Client = Reddit
            };
        }

        /// <summary>
        /// Opens a picker over the mailboxes with the current one preselected; the user's choice
        /// comes back through ApplyMailbox.
        /// </summary>
        public bool ChangeMailbox()
        {
            if (!IsActive || singleMessageMode)
            {
                return false;
            }

            Window messagesWindow = new PickOptionWindow<Mailbox>(
                GetMailboxes(),
                selectedMailbox,
                ApplyMailbox)
                .SetParentAndInterfaces(WindowManager.ActiveWindow);

            WindowManager.SetActiveWindowInCurrentTab(messagesWindow, true);

            return true;
        }

        /// <summary>
        /// Order matters because Init takes the first entry, which makes Inbox the starting
        /// mailbox. Each call builds new Option objects.
        /// </summary>
        public static List<Option<Mailbox>> GetMailboxes()
        {
            return new List<Option<Mailbox>>()
            {
                new Option<Mailbox>("Inbox", Mailbox.Inbox),
                new Option<Mailbox>("Unread", Mailbox.Unread),
                new Option<Mailbox>("Sent", Mailbox.Sent),
            };
        }

        /// <summary>
        /// Choosing the mailbox already shown returns to the last waypoint without reloading.
        /// Otherwise the new mailbox's first page replaces the container. If that page is empty,
        /// Activate announces no messages and GoToLastWayPoint is skipped.
        /// </summary>
        public void ApplyMailbox(Option<Mailbox> mailbox)
        {
            if (selectedMailbox == mailbox)
            {
                WindowManager.GoToLastWayPoint();
                return;
            }

            selectedMailbox = mailbox;
            Inbox = new StreamedContainer<Reddit.Things.Message>(LoadMessages(), LoadMessagesBefore, LoadMessagesAfter);
            if (!Inbox.HasItems())
            {
                Activate();
                return;
            }
            Inbox.Next(true);
            
            WindowManager.GoToLastWayPoint();
        }

        /// <summary>
        /// Asks in turn for a recipient (with user and subreddit autocomplete), a subject and a
        /// multiline body. Cancelling any prompt re-reads the current message and returns false.
        /// </summary>
        public bool ComposeNewPrivateMessage()
        {
            if (!IsActive)
            {
                return false;
            }

            Output.ClearAndWrite("Send a private message to who?");
            if (!Input.CancellableGetString(out string to, new UserAndSRAutoComplete(Reddit)))
            {
                Activate();
                return false;
            }

            Output.ClearAndWrite("Enter subject");
            if (!Input.CancellableGetString(out string subject))
            {
                Activate();
                return false;
            }

            Output.ClearAndWrite("Enter Body");
            if (!Input.CancellableGetStringMultiline(out string body))
            {
                Activate();
                return false;
            }

            // Any send failure is spoken, recorded through Telemetry and still returns true. Only
            // a successful send re-reads the current message.
            try
            {
                Reddit.Account.Messages.Compose(to, subject, body);
                Activate();
                return true;
            }
            catch (Exception e)
            {
                Output.ClearAndWrite(
                    "An error occured while trying to send the message. Make sure you typed the name properly and that their account settings accept private messages.");
                Telemetry.TrackException(e);
                return true;
            }
        }

        /// <summary>
        /// Sends to the other party of the current message: the recipient (Dest) in the Sent
        /// mailbox, otherwise the Author. The prompt flow and error handling match
        /// ComposeNewPrivateMessage.
        /// </summary>
        public bool SendPrivateMessageToThisUser()
        {
            if (!IsActive || Inbox == null || !Inbox.HasItems())
            {
                return false;
            }

            string userName;
            if (selectedMailbox.Value != Mailbox.Sent)
            {
                userName = Inbox.Current().Author;
            }
            else
            {
                userName = Inbox.Current().Dest;
            }

            Output.ClearAndWrite($"Send a private message to U/{userName}. Enter subject");
            if (!Input.CancellableGetString(out string subject))
            {
                Activate();
                return false;
            }

            Output.ClearAndWrite("Enter Body");
            if (!Input.CancellableGetStringMultiline(out string body))
            {
                Activate();
                return false;
            }

            try
            {
                Reddit.Account.Messages.Compose(userName, subject, body);
                Activate();
                return true;
            }
            catch (Exception e)
            {
                Output.ClearAndWrite(
                    "An error occured while trying to send the message. Make sure that their account settings accept private messages.");
                Telemetry.TrackException(e);
                return true;
            }
        }

        /// <summary>
        /// Uses the same Author/Dest choice as SendPrivateMessageToThisUser. Fetching the profile
        /// is a network call; bad-request, not-found and forbidden errors become a spoken notice,
        /// and other exceptions propagate. Returns true after either outcome.
        /// </summary>
        public bool GoToUserProfile()
        {
            if (!IsActive || Inbox == null || !Inbox.HasItems())
            {
                return false;
            }

            try
            {
                string userName;
                if (selectedMailbox.Value != Mailbox.Sent)
                {
                    userName = Inbox.Current().Author;
                }
                else
                {
                    userName = Inbox.Current().Dest;
                }
                Reddit.Controllers.User user = Reddit.User(userName).About();
                Window userWindow = CreateUserWindow(user);
                WindowManager.SetActiveWindowInCurrentTab(userWindow);
            }
            catch (Exception ex) when (ex is RedditBadRequestException || ex is RedditNotFoundException || ex is RedditForbiddenException)
            {
                Output.ClearAndWrite("Can't go to that user's profile.");
            }

            return true;
        }

        /// <summary>
        /// The new user window's parent defaults to this window when none is given.
        /// </summary>
        public Window CreateUserWindow(Reddit.Controllers.User user, Window parent = null)
        {
            var window = new UserWindow(user);
            return window.SetParentAndInterfaces(parent ?? this);
        }

        /// <summary>
        /// Only messages that came from a comment can be opened; the comment view is built from the
        /// message's Name. Any exception while building or showing it gives false, with nothing
        /// spoken.
        /// </summary>
        public bool GoToItem()
        {
            if (!IsActive || Inbox == null || !Inbox.HasItems())
            {
                return false;
            }

            Reddit.Things.Message current = Inbox.Current();
            if (!current.WasComment)
            {
                return false;
            }

            try
            {
                Window commentWindow = new CommentWindow(Reddit.Models, current.Name).SetParentAndInterfaces(this);
                WindowManager.SetActiveWindowInCurrentTab(commentWindow);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the post at the comment's Root rather than the comment itself, which needs a
        /// network fetch of the comment first. Failures give false silently, as in GoToItem.
        /// </summary>
        public bool GoToItemRoot()
        {
            if (!IsActive || Inbox == null || !Inbox.HasItems())
            {
                return false;
            }

            Reddit.Things.Message current = Inbox.Current();
            if (!current.WasComment)
            {
                return false;
            }

            try
            {
                Window commentWindow = new PostWindow(new Reddit.Controllers.Comment(Reddit.Models, current.Name).About().Root, SettingsManager, true).SetParentAndInterfaces(this);
                WindowManager.SetActiveWindowInCurrentTab(commentWindow);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// When the current message came from a comment, this toggles watching for new replies to
        /// that comment, sorted New. Otherwise, including an empty mailbox, it toggles watching the
        /// unread inbox. The bool each monitor call returns chooses between the tracking and
        /// no-longer-tracking announcements.
        /// </summary>
        public bool ToggleMonitor()
        {
            if (!IsActive)
            {
                return false;
            }

            bool commentMonitor = false;
            try
            {
                Reddit.Things.Message current = null;
                if (Inbox != null && Inbox.HasItems())
                {
                    current = Inbox.Current();
                    commentMonitor = current.WasComment;
                }

                if (commentMonitor)
                {
                    Reddit.Controllers.Comment comment = Reddit.Comment(current.Name).About();
                    if (MonitorManager.MonitorCommentForComments(comment, PostCommentsSort.New))
                    {
                        Output.ClearAndWrite($"Tracking new comments for this comment");
                    }
                    else
                    {
                        Output.ClearAndWrite($"No longer tracking new comments for this comment");
                    }
                }
                else
                {
                    if (MonitorManager.MonitorUnread())
                    {
                        Output.ClearAndWrite($"Tracking your inbox");
                    }
                    else
                    {
                        Output.ClearAndWrite($"No longer tracking your inbox");
                    }
                }

                return true;
            }
            catch (Exception)
            {
                // commentMonitor is decided before any network call, so the failure text names the
                // target that was attempted.
                Output.ClearAndWrite($"failed to monitor {(commentMonitor ? "comment" : "inbox")}");
                return false;
            }
        }

        #region IContextualActions
        /// <summary>
        /// Builds the context menu lazily, offering each action only under conditions matching its
        /// method's guard. The list therefore changes with activity, mode, emptiness and whether
        /// the current message came from a comment. Compose is always offered, first. Each Tag is
        /// the corresponding ActionType name.
        /// </summary>
        public IEnumerable<MenuItem> GetContextualActions()
        {
            yield return new MenuItem("Compose new private message")
            {
                Confirm = ComposeNewPrivateMessage,
                Tag = nameof(ActionType.ComposeNewPrivateMessage)
            };

            if (IsActive && LinksEnumerator != null)
            {
                yield return new MenuItem("Cancel")
                {
                    Confirm = Cancel,
                    Tag = nameof(ActionType.Cancel)
                };
            }

            if (IsActive && !singleMessageMode)
            {
                yield return new MenuItem("Change mailbox")
                {
                    Confirm = ChangeMailbox,
                    Tag = nameof(ActionType.ChangeMailbox)
                };
            }

            if (IsActive && Inbox != null && Inbox.HasItems())
            {
                yield return new MenuItem("Reply")
                {
                    Confirm = QuickReply,
                    Tag = nameof(ActionType.QuickReply)
                };
            }

            if (IsActive && Inbox != null && Inbox.HasItems())
            {
                yield return new MenuItem("Send private message to this user")
                {
                    Confirm = SendPrivateMessageToThisUser,
                    Tag = nameof(ActionType.SendPrivateMessageToThisUser)
                };
            }

            // Each time the menu is built, this runs a full link extraction on the current body
            // just to test whether an enumerator would exist. The two cycle items always appear
            // together.
            if (IsActive && Inbox != null && Inbox.HasItems() && (LinksEnumerator != null || new LinkExtractor(Inbox.Current().BodyHTML).GetLinks().GetCircularEnumerator() != null))
            {
                yield return new MenuItem("Cycle to next link")
                {
                    Confirm = CycleToNextLink,
                    Tag = nameof(ActionType.CycleLinks)
                };
                yield return new MenuItem("Cycle to previous link")
                {
                    Confirm = CycleToPreviousLink,
                    Tag = nameof(ActionType.CycleLinksBackwards)
                };
            }

            if (IsActive && Inbox != null && Inbox.HasItems())
            {
                yield return new MenuItem("Open online")
                {
                    Confirm = OpenOnline,
                    Tag = nameof(ActionType.OpenOnline)
                };
            }

            if (IsActive && Inbox != null && Inbox.HasItems())
            {
                yield return new MenuItem("Go to user profile")
                {
                    Confirm = GoToUserProfile,
                    Tag = nameof(ActionType.GoToUserProfile)
                };
            }

            if (IsActive && Inbox != null && Inbox.HasItems() && Inbox.Current().WasComment)
            {
                yield return new MenuItem("Go to item")
                {
                    Confirm = GoToItem,
                    Tag = nameof(ActionType.GoToItem)
                };
            }

            if (IsActive && Inbox != null && Inbox.HasItems() && Inbox.Current().WasComment)
            {
                yield return new MenuItem("Go to item root")
                {
                    Confirm = GoToItemRoot,
                    Tag = nameof(ActionType.GoToItemRoot)
                };
            }

            if (IsActive)
            {
                yield return new MenuItem("Monitor / Unmonitor")
                {
                    Confirm = ToggleMonitor,
                    Tag = nameof(ActionType.ToggleMonitoring)
                };
            }

            if (IsActive && Inbox != null && Inbox.HasItems())
            {
                for (var actionType = ActionType.Template1; actionType <= ActionType.Template5; actionType++)
                {
                    // Maps the enum range onto template numbers starting at 1. For example,
                    // Template1 gives 1 and Template5 gives 5, assuming the members are
                    // consecutive.
                    var template = (int)actionType - (int)ActionType.Template1 + 1;
                    yield return new MenuItem($"Template {template}")
                    {
                        Confirm = () => Template(template),
                        Tag = actionType.ToString()
                    };
                }
                for (var actionType = ActionType.MakeTemplate1Default; actionType <= ActionType.MakeTemplate5Default; actionType++)
                {
                    // Same mapping for the make-default items; for example, MakeTemplate3Default
                    // gives 3.
                    var template = (int)actionType - (int)ActionType.MakeTemplate1Default + 1;
                    yield return new MenuItem($"Make template {template} default")
                    {
                        Confirm = () => MakeTemplateDefault(template),
                        Tag = actionType.ToString()
                    };
                }
            }

            // The navigation items appear only in list mode with messages, matching the guards of
            // the four navigation methods.
            if (IsActive && Inbox != null && Inbox.HasItems() && !singleMessageMode)
            {
                yield return new MenuItem("Navigate Up")
                {
                    Confirm = NavigateUp,
                    Tag = nameof(ActionType.NavigateUp)
                };
                yield return new MenuItem("Navigate Down")
                {
                    Confirm = NavigateDown,
                    Tag = nameof(ActionType.NavigateDown)
                };
                yield return new MenuItem("Go to top")
                {
                    Confirm = GoToTopOfList,
                    Tag = nameof(ActionType.GoToTopOfList)
                };
                yield return new MenuItem("Go to bottom")
                {
                    Confirm = GoToBottomOfList,
                    Tag = nameof(ActionType.GoToBottomOfList)
                };
            }
        }
        #endregion
    }
}
