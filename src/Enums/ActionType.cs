/*
 * Lists the user actions that the key mapping refers to, 71 in all, each with a DisplayName label
 * and a Description help text. Some members have a matching interface in Interfaces.Actions:
 * Cancel pairs with IActionCancel, and both cross-post members pair with IActionCrossPost.
 * IInput.WaitForUserAction returns a list of these values rather than a single one. No member has
 * an explicit number, so each value is its position counting from 0: Cancel is 0 and
 * ViewWhatIsMonitored is 70. Inserting or moving a member therefore changes the number of every
 * member after it.
 */
using reddit_for_blind.Models;

namespace reddit_for_blind.Enums
{
    /// <summary>
    /// The first member, Cancel, is also default(ActionType), the value an unassigned field or
    /// array slot of this type holds.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Value 0; its method counterpart is IActionCancel.Cancel, which returns bool.
        /// </summary>
        [DisplayName("Cancel")]
        [Description("Go back. Note that for cancelling when editing text, it will always be Escape regardless of this key mapping.")]
        Cancel,
        /// <summary>
        /// Value 1; counterpart of IActionConfirm.Confirm.
        /// </summary>
        [DisplayName("Confirm")]
        [Description("Confirm an action. Note that when editing single line text, it will always be Enter and when editing multi line text it will always be Ctrl+Enter regardless of this mapping.")]
        Confirm,
        /// <summary>
        /// Forward half of a pair; CycleLinksBackwards, declared next as value 3, walks the same
        /// links in reverse.
        /// </summary>
        [DisplayName("Cycle links")]
        [Description("Posts, comments and messages often have links in their body text. This action will cycle through them, confirm to open the link in your browser.")]
        CycleLinks,
        [DisplayName("Cycle links backwards")]
        [Description("Posts, comments and messages often have links in their body text. This action will cycle through them in the reverse order, confirm to open the link in your browser.")]
        CycleLinksBackwards,
        /// <summary>
        /// Value 4; one of three vote members, with ResetVote (18) and UpVote (21), which are not
        /// declared together, so their values are not consecutive.
        /// </summary>
        [DisplayName("Downvote")]
        [Description("Downvote a post or comment")]
        DownVote,
        /// <summary>
        /// Value 5; ends the app outright, unlike CloseTab (34), whose description ties exit to
        /// closing the last tab.
        /// </summary>
        [DisplayName("Exit application")]
        [Description("Close the application. Next time you open the app, everything will be resetted, except for any changes in app settings.")]
        ExitApplication,
        /// <summary>
        /// Values 6 and 7 are the pair of jumps to the two ends of a list.
        /// </summary>
        [DisplayName("Go to top of list")]
        [Description("Whenever you can navigate up and down, you can go to the top or bottom. Note that when viewing posts, going to top will go to the first loaded post, you will have to navigate up to load new posts.")]
        GoToTopOfList,
        [DisplayName("Go to bottom of list")]
        [Description("Whenever you can navigate up and down, you can go to the top or bottom. Note that when viewing posts, going to bottom will go to the last loaded post, you will have to navigate down to load new posts.")]
        GoToBottomOfList,
        /// <summary>
        /// The four Navigate members take values 8 through 11 in the order up, down, left, right.
        /// </summary>
        [DisplayName("Navigate up")]
        [Description("Move focus up")]
        NavigateUp,
        [DisplayName("Navigate down")]
        [Description("Move focus down")]
        NavigateDown,
        [DisplayName("Navigate left")]
        [Description("Move focus left. This is often to go back to parent. For instance, on a comment, will go back to what that comment was replying to")]
        NavigateLeft,
        [DisplayName("Navigate right")]
        [Description("Move focus right. This is often an expand or drill in action. For example on a post, will load the comments, on a comment will load the replies to that comment. Tip: when a post or comment have replies you will hear a short sound effect to let you know. This sound effect doesn't work in comment history, because the API doesn't say if a comment has replies, so in this case you will have to try to navigate right and see if there are comments. Another case where the sound does not work is when you look say at recent posts which do not have comments when they were loaded, but got commented on since. In this case, try to navigate right to see if there are comments.")]
        NavigateRight,
        /// <summary>
        /// Values 12 to 14 are the three members whose descriptions open a page in the browser
        /// directly.
        /// </summary>
        [DisplayName("New post online")]
        [Description("Open your browser on the post creation form for the current subreddit")]
        NewPostOnline,
        [DisplayName("Open documentation")]
        [Description("Open RedditForBlind documentation for the current version of the app")]
        OpenDocumentation,
        [DisplayName("Open online")]
        [Description("Open a post, comment, message, subreddit online. This shortcut does not collide with confirm action")]
        OpenOnline,
        /// <summary>
        /// Value 15; IInput.CancellableGetString is the text entry method that accepts an
        /// IAutoComplete, the kind of name completion this description mentions.
        /// </summary>
        [DisplayName("Switch subreddit")]
        [Description("Will prompt you to enter a subreddit name and confirm. Then, the subreddit will be loaded showing you the rules and you can navigate down to start reading posts of that subreddit. Tip: you can auto complete subreddit names with the Tab key and pressing Tab key again to cycle through the autocomplete options.")]
        SwitchSubreddit,
        /// <summary>
        /// Value 16; companion of ReviewText (19), and IOutput.RepeatSinceLastCleared and
        /// IInput.ReviewText carry the matching names.
        /// </summary>
        [DisplayName("Repeat")]
        [Description("Repeat the last spoken text. Tip: if you want to review the text with a cursor, see the review text action")]
        Repeat,
        /// <summary>
        /// Value 17; its reply text is multiline, the kind of entry
        /// IInput.CancellableGetStringMultiline is named for.
        /// </summary>
        [DisplayName("Quick reply")]
        [Description("Quickly reply to a post, comment or message. Simply invoke the action, type your reply (multi line edit) and press Ctrl+Enter to send, Escape to cancel. If you reply to a message which is a comment reply, this will reply to the comment, not send a private message")]
        QuickReply,
        /// <summary>
        /// Value 18; the neutral state between UpVote (21) and DownVote (4).
        /// </summary>
        [DisplayName("Reset vote")]
        [Description("Remove any upvote or downvote on the post or comment")]
        ResetVote,
        [DisplayName("Review text")]
        [Description("Review the last spoken text. You can use your regular reviewing commands, like up/down for line by line, Ctrl+Left/right for word by word, etc. Works on any spoken text, except when editing, because you already have a cursor to proof read. Press Escape to exit review mode")]
        ReviewText,
        /// <summary>
        /// Value 20; one member whose scope depends on the current page, site-wide at home and a
        /// single subreddit elsewhere.
        /// </summary>
        [DisplayName("Search")]
        [Description("When on the home page, searches posts on entire reddit. When on a subreddit, searches posts on that subreddit.")]
        Search,
        /// <summary>
        /// Value 21, declared away from DownVote (4), so the two votes are not adjacent numbers.
        /// </summary>
        [DisplayName("Upvote")]
        [Description("Upvote a post or comment")]
        UpVote,
        /// <summary>
        /// Value 22, the last member before the template block.
        /// </summary>
        [DisplayName("Version")]
        [Description("Speak the version of the app")]
        Version,
        /// <summary>
        /// Template1 to Template5 take the contiguous values 23 to 27, so TemplateN is 22 + N; for
        /// example Template3 is 25. All five share one description and differ only by number,
        /// matching the five per-type ids PostTemplateN, CommentTemplateN and MessageTemplateN in
        /// PersistedID.
        /// </summary>
        [DisplayName("Template 1")]
        [Description("Speak the associated template for the item. A template defines how an item is read. There are templates for posts, comments and messages. There are 5 templates per item type. For instance a post template could tell the app to read the post title first, then the body. Another one could say to read the author, the post creation date and on which subreddit it was posted on. Those templates can be modified if you want to tailor what is read. To learn more, read the template section in the documentation. Template files must be modified directly and are an advanced feature. Make sure you experiment with all templates on an item to see what information you have access to with the preset templates coming with the app. To change which template is read by default on an item type, seemake template default actions or go to the settings on the home page")]
        Template1,
        [DisplayName("Template 2")]
        [Description("Speak the associated template for the item. A template defines how an item is read. There are templates for posts, comments and messages. There are 5 templates per item type. For instance a post template could tell the app to read the post title first, then the body. Another one could say to read the author, the post creation date and on which subreddit it was posted on. Those templates can be modified if you want to tailor what is read. To learn more, read the template section in the documentation. Template files must be modified directly and are an advanced feature. Make sure you experiment with all templates on an item to see what information you have access to with the preset templates coming with the app. To change which template is read by default on an item type, seemake template default actions or go to the settings on the home page")]
        Template2,
        [DisplayName("Template 3")]
        [Description("Speak the associated template for the item. A template defines how an item is read. There are templates for posts, comments and messages. There are 5 templates per item type. For instance a post template could tell the app to read the post title first, then the body. Another one could say to read the author, the post creation date and on which subreddit it was posted on. Those templates can be modified if you want to tailor what is read. To learn more, read the template section in the documentation. Template files must be modified directly and are an advanced feature. Make sure you experiment with all templates on an item to see what information you have access to with the preset templates coming with the app. To change which template is read by default on an item type, seemake template default actions or go to the settings on the home page")]
        Template3,
        [DisplayName("Template 4")]
        [Description("Speak the associated template for the item. A template defines how an item is read. There are templates for posts, comments and messages. There are 5 templates per item type. For instance a post template could tell the app to read the post title first, then the body. Another one could say to read the author, the post creation date and on which subreddit it was posted on. Those templates can be modified if you want to tailor what is read. To learn more, read the template section in the documentation. Template files must be modified directly and are an advanced feature. Make sure you experiment with all templates on an item to see what information you have access to with the preset templates coming with the app. To change which template is read by default on an item type, seemake template default actions or go to the settings on the home page")]
        Template4,
        /// <summary>
        /// Value 27, the end of the template block; MakeTemplate1Default follows immediately at 28.
        /// </summary>
        [DisplayName("Template 5")]
        [Description("Speak the associated template for the item. A template defines how an item is read. There are templates for posts, comments and messages. There are 5 templates per item type. For instance a post template could tell the app to read the post title first, then the body. Another one could say to read the author, the post creation date and on which subreddit it was posted on. Those templates can be modified if you want to tailor what is read. To learn more, read the template section in the documentation. Template files must be modified directly and are an advanced feature. Make sure you experiment with all templates on an item to see what information you have access to with the preset templates coming with the app. To change which template is read by default on an item type, seemake template default actions or go to the settings on the home page")]
        Template5,
        /// <summary>
        /// MakeTemplate1Default to MakeTemplate5Default take 28 to 32, so MakeTemplateNDefault is
        /// 27 + N and sits exactly five above TemplateN; Template2 is 24 and MakeTemplate2Default
        /// is 29. That five-step gap holds only while no member is inserted between or inside the
        /// two blocks.
        /// </summary>
        [DisplayName("Make template 1 default")]
        [Description("Set which template is read by default for an item type. This means that posts, comments and messages can have different template defaults. Posts could be set to read template 1 by default when navigate down a list of posts, comments could be set to template 5 when reading comments and messages could be set to template 3 when reading your inbox. To see how to modify templates, read the documentation templates section. Templates is a very powerful and advanced feature. The app comes prepackaged with 5 preset templates for posts, comments and messages, but you can modify them if you want to")]
        MakeTemplate1Default,
        [DisplayName("Make template 2 default")]
        [Description("Set which template is read by default for an item type. This means that posts, comments and messages can have different template defaults. Posts could be set to read template 1 by default when navigate down a list of posts, comments could be set to template 5 when reading comments and messages could be set to template 3 when reading your inbox. To see how to modify templates, read the documentation templates section. Templates is a very powerful and advanced feature. The app comes prepackaged with 5 preset templates for posts, comments and messages, but you can modify them if you want to")]
        MakeTemplate2Default,
        [DisplayName("Make template 3 default")]
        [Description("Set which template is read by default for an item type. This means that posts, comments and messages can have different template defaults. Posts could be set to read template 1 by default when navigate down a list of posts, comments could be set to template 5 when reading comments and messages could be set to template 3 when reading your inbox. To see how to modify templates, read the documentation templates section. Templates is a very powerful and advanced feature. The app comes prepackaged with 5 preset templates for posts, comments and messages, but you can modify them if you want to")]
        MakeTemplate3Default,
        [DisplayName("Make template 4 default")]
        [Description("Set which template is read by default for an item type. This means that posts, comments and messages can have different template defaults. Posts could be set to read template 1 by default when navigate down a list of posts, comments could be set to template 5 when reading comments and messages could be set to template 3 when reading your inbox. To see how to modify templates, read the documentation templates section. Templates is a very powerful and advanced feature. The app comes prepackaged with 5 preset templates for posts, comments and messages, but you can modify them if you want to")]
        MakeTemplate4Default,
        /// <summary>
        /// Value 32, ending the default-template block.
        /// </summary>
        [DisplayName("Make template 5 default")]
        [Description("Set which template is read by default for an item type. This means that posts, comments and messages can have different template defaults. Posts could be set to read template 1 by default when navigate down a list of posts, comments could be set to template 5 when reading comments and messages could be set to template 3 when reading your inbox. To see how to modify templates, read the documentation templates section. Templates is a very powerful and advanced feature. The app comes prepackaged with 5 preset templates for posts, comments and messages, but you can modify them if you want to")]
        MakeTemplate5Default,
        /// <summary>
        /// Value 33; NewTab starts the tab group, which runs through GoToTab10 at 48.
        /// </summary>
        [DisplayName("New tab")]
        [Description("Open a new tab. Useful say if you want to read two subreddits side by side. Tab management is very similar to browsers.")]
        NewTab,
        /// <summary>
        /// Value 34; counterpart of IActionCloseTab.CloseTab.
        /// </summary>
        [DisplayName("Close tab")]
        [Description("Close the current tab and moves you back to the previous tab. Closes the app if closing the last tab")]
        CloseTab,
        /// <summary>
        /// Values 35 to 38 form two pairs: the WithCycle pair wraps past the ends of the tab list,
        /// and the WithoutCycle pair (37, 38) stops at them.
        /// </summary>
        [DisplayName("Next tab with cycle")]
        [Description("Cycle to the next tab, this can loop around")]
        NextTabWithCycle,
        [DisplayName("Previous tab with cycle")]
        [Description("Cycle to the previous tab, this can loop around")]
        PreviousTabWithCycle,
        [DisplayName("Next tab without cycle")]
        [Description("Cycle to the next tab, this cannot loop around")]
        NextTabWithoutCycle,
        [DisplayName("Previous tab without cycle")]
        [Description("Cycle to the previous tab, this cannot loop around")]
        PreviousTabWithoutCycle,
        /// <summary>
        /// GoToTab1 to GoToTab10 take 39 to 48, so GoToTabN is 38 + N; GoToTab3 is 41. There are
        /// ten direct tab jumps and no member for an eleventh tab.
        /// </summary>
        [DisplayName("Go to tab 1")]
        [Description("Move focus to tab 1. Tab 1 always exists")]
        GoToTab1,
        [DisplayName("Go to tab 2")]
        [Description("Move focus to tab 2 if it exists, see new tab action")]
        GoToTab2,
        [DisplayName("Go to tab 3")]
        [Description("Move focus to tab 3 if it exists, see new tab action")]
        GoToTab3,
        [DisplayName("Go to tab 4")]
        [Description("Move focus to tab 4 if it exists, see new tab action")]
        GoToTab4,
        [DisplayName("Go to tab 5")]
        [Description("Move focus to tab 5 if it exists, see new tab action")]
        GoToTab5,
        [DisplayName("Go to tab 6")]
        [Description("Move focus to tab 6 if it exists, see new tab action")]
        GoToTab6,
        [DisplayName("Go to tab 7")]
        [Description("Move focus to tab 7 if it exists, see new tab action")]
        GoToTab7,
        [DisplayName("Go to tab 8")]
        [Description("Move focus to tab 8 if it exists, see new tab action")]
        GoToTab8,
        [DisplayName("Go to tab 9")]
        [Description("Move focus to tab 9 if it exists, see new tab action")]
        GoToTab9,
        /// <summary>
        /// Value 48, the last direct tab jump.
        /// </summary>
        [DisplayName("Go to tab 10")]
        [Description("Move focus to tab 10 if it exists, see new tab action")]
        GoToTab10,
        /// <summary>
        /// Values 49 and 50 are the subscribe and unsubscribe pair; Delete (62) also unsubscribes,
        /// but from the subscriptions list.
        /// </summary>
        [DisplayName("Subscribe")]
        [Description("Subscribe to the current subreddit")]
        Subscribe,
        [DisplayName("Unsubscribe")]
        [Description("Unsubscribe from the current subreddit")]
        Unsubscribe,
        /// <summary>
        /// Value 51; counterpart of IActionChangeSort.ChangeSort. The sort and filter enums in this
        /// namespace, such as SubredditPostsSort, PostCommentsSort, HistorySort and
        /// PostHistoryFilter, are the kinds of choices its description lists.
        /// </summary>
        [DisplayName("Change sort")]
        [Description("Change how posts, comments, search results, post history, comment history, overview are sorted. Sometimes this will show filters instead or on top of sorts. When there is one option to choose from, navigate up and down, confirm to select. When there are multiple items to choose from, navigate up and down to see the items, navigate left and right to choose the item's value, confirm to select. Escape will cancel the selection.")]
        ChangeSort,
        /// <summary>
        /// Value 52; counterpart of IActionChangeMailbox.ChangeMailbox, kept as a separate member
        /// from ChangeSort so each can have its own binding.
        /// </summary>
        [DisplayName("Change mailbox")]
        [Description("When viewing your messages, choose between inbox and sent messages. Does not collide with change sort action")]
        ChangeMailbox,
        /// <summary>
        /// Value 53; counterpart of IActionComposeNewPrivateMessage. Unlike
        /// SendPrivateMessageToThisUser (54), it also asks for the recipient.
        /// </summary>
        [DisplayName("Compose new private message")]
        [Description("Will prompt you for who to send the private message to, subject and body. Tip: it is a lot easier to use the send private message to this user action most of the time")]
        ComposeNewPrivateMessage,
        [DisplayName("Send private message to this user")]
        [Description("Will prompt you for a subject and a body. On posts and comments, will send a private message to the author. On a private message, will send a private message to the author if it is a received message and to the recipient if it is on a sent message. This is to avoid sending a message to yourself. This also works on a user when viewing their profile")]
        SendPrivateMessageToThisUser,
        /// <summary>
        /// Value 55; a single toggle rather than two members, so the post's current saved state
        /// decides which happens. Saved posts are reached through the saved choice,
        /// PostHistoryFilter.Saved.
        /// </summary>
        [DisplayName("Save or unsave post")]
        [Description("Save the post if it wasn't saved, unsave the post if it was saved. You can view your saved posts in your post history on the home page, you have to change sort and select saved on the filter. Tip: Reddit only indexes the last 1,000 posts per subreddit per sort. After that, the posts still exist, but are undiscoverable. Saving a post is a way to make sure you will be able to access it in the future when the post falls under that 1,000 post line. Posts you commented on will show in your comment history. Your post submissions will show in your post history. In the post history you can also see posts you upvoted or downvoted")]
        SaveOrUnsavePost,
        /// <summary>
        /// Values 56 and 57: SwitchToUserProfile takes a typed name, and GoToUserProfile takes the
        /// user from the focused item.
        /// </summary>
        [DisplayName("Switch to user profile")]
        [Description("Go to a user profile. Type the name and press Enter. You cannot auto complete users. Tip: you will probably want to use go to user profile action most of the time")]
        SwitchToUserProfile,
        [DisplayName("Go to user profile")]
        [Description("Load the user profile. On posts, comments and messages, that would be the author (sent messages that would be the recipient). On their profile you can friend / unfriend them, view the overview, post and comment history")]
        GoToUserProfile,
        /// <summary>
        /// Values 58 to 60 are the three ways to reach a thread's context; of the three, only
        /// BackToPost has its own interface.
        /// </summary>
        [DisplayName("Go to item")]
        [Description("View a post or comment in the subreddit context they were posted in. This is useful say if you are looking at a comment history and wanted to see what that comment was replying to. Go to item and navigate left. Or you can go to item and navigate up/down to see sibling comments on that thread. When looking at your inbox, you can also invoke this on comment replies to go to the comment. When looking at posts on your front page, you can use this to view that post on the subreddit it was posted in, and then use navigate up/down to view other posts on that sub. Note: if the post fell below the 1,00 post line, navigate up / down won't be able to load more posts. Look at the description of save or unsave post action to learn more about that 1,00 line")]
        GoToItem,
        [DisplayName("Go to item root")]
        [Description("Similar to go to item, but instead of going to the item, go to the item's root. This means that if you invoke this on a comment, you will land on the original post. This action invoked on a post will have the same effect as go to item. Note: do not use this to go back to the root post when browsing comments on a subreddit, for that, use Back to post action instead. Back to post is quick because it will not make any API calls where as go to item and go to item root will always make API calls")]
        GoToItemRoot,
        /// <summary>
        /// Value 60; counterpart of IActionBackToPost.BackToPost.
        /// </summary>
        [DisplayName("Back to post")]
        [Description("When browsing a subreddit and looking at comments, this action will bring you back to the original post. Useful when you are 6 levels of comments deep and want to just exit out of the thread to read other posts")]
        BackToPost,
        /// <summary>
        /// Value 61; IInput.CancellableGetStringMultilineEditMode is the input method that takes
        /// existing text and returns the edited text through an out parameter.
        /// </summary>
        [DisplayName("Edit")]
        [Description("Edit a post or comment you are the author of")]
        Edit,
        /// <summary>
        /// Value 62; a single member reused for three different deletions, so its effect depends on
        /// where focus is.
        /// </summary>
        [DisplayName("Delete")]
        [Description("Works in many places in the app. Delete a post or comment you are the author of, unsubscribe and remove a subreddit when looking at your subscriptions list from the home page, unfriend a user when looking at your friends list from the home page")]
        Delete,
        /// <summary>
        /// Values 63 and 64; both are methods of one interface, IActionCrossPost, rather than one
        /// interface each.
        /// </summary>
        [DisplayName("Cross Post")]
        [Description("Cross post text posts and link posts. For text posts, it will credit the original sub. If you do not want that, there is another action called cross post uncredited which do not have a keyboard shortcut assigned by default. You can go assign a shortcut or replace the shortcut for this action if you wish.")]
        CrossPost,
        [DisplayName("Cross Post uncredited")]
        [Description("Cross post text posts and link posts. Text posts will not credit the original subreddit.")]
        CrossPostUncredited,
        /// <summary>
        /// Value 65; counterpart of IActionAvailableActions.
        /// IContextualActions.GetContextualActions returns MenuItem entries, the shape of the
        /// entries a contextual menu like this one lists.
        /// </summary>
        [DisplayName("Available actions")]
        [Description("Displays a contextual menu showing you all the actions you can do in a given time as well as their shortcuts so you don't have to open that menu again next time. Some actions might not have shortcuts.")]
        AvailableActions,
        /// <summary>
        /// Values 66 to 70 are the monitor group that ends the enum.
        /// </summary>
        [DisplayName("Go to monitor feed")]
        [Description("Shows the monitoring feed which will update dynamically with everything you are monitoring, such as your inbox, a subreddit, a post for comments, etc.")]
        GoToMonitorFeed,
        /// <summary>
        /// A single member for both start and stop, so invoking it twice on the same resource
        /// returns to not monitoring.
        /// </summary>
        [DisplayName("Toggle monitoring")]
        [Description("Start monitoring an item, like your inbox if invoked on the messages menu item on the home page, a post for comments if invoked on a post (using current sort), a subreddit if invoked on the subreddit welcome message, etc. If already monitoring this resource, will stop monitoring.")]
        ToggleMonitoring,
        /// <summary>
        /// Unlike EnableOrDisableMonitors (69), this leaves tracking running and only affects the
        /// sound.
        /// </summary>
        [DisplayName("Toggle monitor notification sound")]
        [Description("When sound is on, every time there are new items detected and added to your monitor feed, you will hear a notification sound. You can turn this off with this action if the sound is annoying, you can always turn it back on later. You can change the default value of this setting in the settings.")]
        ToggleMonitorNotificationSound,
        /// <summary>
        /// Pauses all monitors at once without removing them; ToggleMonitoring (67) adds or removes
        /// a single monitor.
        /// </summary>
        [DisplayName("Enable or disable monitors")]
        [Description("When this is enabled , if you have monitors setup to track things like your inbox, a subreddit, new items will be added to your monitor feed. You can turn off monitors with this action. When it is off, monitors will not track anything until you turn it back on again. You can still add monitors to track things, but they will be disabled. This setting is useful if you have monitoring set at a high refresh rate and find out that the app is very slow. You can turn off monitoring temporarily to use the app and then turn monitoring back on later.")]
        EnableOrDisableMonitors,
        /// <summary>
        /// Value 70, the last member; a new action appended after it takes 71 and leaves every
        /// existing value unchanged.
        /// </summary>
        [DisplayName("View what is monitored")]
        [Description("View everything that is currently monitored. You can easily remove the ones you don't care about in this menu.")]
        ViewWhatIsMonitored
    }
}
