/*
 * Builds a paged list of the signed-in account's own submitted posts and the posts it has
 * commented on, and opens a post window for whichever one is selected. Two history feeds are
 * buffered in queues and merged by taking the queue head with the later date. A comment
 * contributes its root post, and repeated posts are dropped. The queues, the Last* paging cursors,
 * the finished flags and UniquePost persist between GetPosts calls, so each batch that
 * StreamedContainer requests through LoadActivityAfter continues where the previous one stopped.
 * Each opened post window is wired back to this window's navigation methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Reddit.Controllers;
using Reddit.Controllers.EventArgs;
using reddit_for_blind.Models;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Managers;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Utils;
using System.Windows;
using Reddit.Exceptions;

namespace reddit_for_blind.Windows
{
    ///<summary>
    /// Class to show a list of own activity, ie posts and comments
    ///</summary>
    public class MyActivityWindow : Window, IActionNavigateUp, IActionInvokable, IActionNavigateDown, IActionGoToTopBottomOfList
    {
        public bool HasResults { get { return Activity.HasItems(); } }
        public StreamedContainer<Post> Activity { get; private set; }
        /// <summary>
        /// Used to remove duplicates, when activity a post and comment from the same post.
        /// </summary>
        public HashSet<string> UniquePost = new HashSet<string>();
        /// <summary>
        /// Set once a history request returns null or an empty page; that feed is then never
        /// requested again.
        /// </summary>
        public bool PostQueueFinished = false;
        public bool CommentQueueFinished = false;
        public Queue<Post> PostActivity { get; set; } = new Queue<Post>();
        public Queue<Comment> CommentActivity { get; set; } = new Queue<Comment>();
        /// <summary>
        /// LastPost and LastComment hold the last dequeued item of each feed, whose fullname
        /// becomes the "after" cursor of the next request. They are updated even when the item is
        /// skipped as a duplicate.
        /// </summary>
        public Post LastPost;
        public Comment LastComment;
        public ActivityFilter Filter { get; }

        public MyActivityWindow(Reddit.RedditClient client, IOutput output, ActivityFilter filter)
        {
            Reddit = client;
            Output = output;
            Filter = filter;
            // The first batch is fetched during construction. With no LoadItemsBefore, earlier
            // pages are never requested.
            Activity = new StreamedContainer<Post>(
                initialItems: GetActivity(),
                LoadItemsBefore: null,
                LoadItemsAfter: LoadActivityAfter,
                postFilter: null
                );
        }

        /// <summary>
        /// Get activity based on what is set in the filter.
        /// </summary>
        private List<Post> GetActivity()
        {
            if (Filter == ActivityFilter.Posts)
            {
                return GetPosts(5);
            }

            // Any filter other than Posts throws here, both at construction and when loading later
            // batches.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get a certain amount of posts.
        /// </summary>
        public List<Reddit.Controllers.Post> GetPosts(int howMany)
        {
            var result = new List<Reddit.Controllers.Post>();
            // Uses the edit date when its year is above 1000 and the creation date otherwise, so
            // an unset Edited value falls back to Created.
            var postDate = new Func<Post, DateTime>(p => p.Edited.Year > 1000 ? p.Edited : p.Created);
            var commentDate = new Func<Comment, DateTime>(c => c.Edited.Year > 1000 ? c.Edited : c.Created);

            //Get new history
            while (result.Count < howMany)
            {
                // A queue is refilled only once it is empty and its feed is not finished. Each
                // request asks for 25 items after the last item taken from that feed, with an
                // empty cursor for the first page.
                if (PostActivity.Count == 0 && !PostQueueFinished)
                {
                    //the nullables can happen when Reddit bugs out.
                    List<Post>? posts = Reddit.Account.Me.GetPostHistory("submitted", 3, "all", limit: 25, after: LastPost?.Fullname ?? "");
                    posts?.ForEach(p => PostActivity.Enqueue(p));
                    PostQueueFinished = (posts?.Count ?? 0) == 0;
                }

                if (CommentActivity.Count == 0 && !CommentQueueFinished)
                {
                    List<Comment>? comments = Reddit.Account.Me.GetCommentHistory(3, "all", limit: 25, after: LastComment?.Fullname ?? "");
                    comments?.ForEach(c => CommentActivity.Enqueue(c));
                    CommentQueueFinished = (comments?.Count ?? 0) == 0;
                }

                //if both queues are empty, we have reached the end
                if (PostActivity.Count == 0 && CommentActivity.Count == 0)
                {
                    // Reached once both feeds are drained after refilling, so a batch can hold
                    // fewer than howMany posts or none at all.
                    break;
                }

                if (PostActivity.Count == 0)
                {
                    LastComment = CommentActivity.Dequeue();
                    Post root = LastComment.Root;
                    // Skipped duplicates do not count toward howMany, so commenting twice on one
                    // post, or posting and then commenting on it, yields one entry and the loop
                    // keeps pulling.
                    if (!UniquePost.Contains(root.Fullname))
                    {
                        UniquePost.Add(root.Fullname);
                        result.Add(root);
                    }
                }
                //Other queue is empty, No need to compare posted date.
                else if (CommentActivity.Count == 0)
                {
                    LastPost = PostActivity.Dequeue();
                    if (!UniquePost.Contains(LastPost.Fullname))
                    {
                        UniquePost.Add(LastPost.Fullname);
                        result.Add(LastPost);
                    }
                }
                else if (postDate(PostActivity.Peek()) > commentDate(CommentActivity.Peek()))
                {
                    // The post is taken only when its date is strictly later. For example, a post
                    // edited at 10:05 beats a comment created at 10:03, while on equal dates the
                    // comment goes first.
                    LastPost = PostActivity.Dequeue();
                    if (!UniquePost.Contains(LastPost.Fullname))
                    {
                        UniquePost.Add(LastPost.Fullname);
                        result.Add(LastPost);
                    }
                }
                else
                {
                    LastComment = CommentActivity.Dequeue();
                    Post root = LastComment.Root;
                    if (!UniquePost.Contains(root.Fullname))
                    {
                        UniquePost.Add(root.Fullname);
                        result.Add(root);
                    }
                }

            }
            // An empty batch speaks "No more activities" before returning.
            if (!result.Any())
            {
                Output.ClearAndWrite("No more activities");
            }
            return result;
        }

        public override void Activate()
        {
            // Speaks only when nothing is loaded; otherwise activation stays silent and speech
            // comes from the opened post window.
            if (!HasResults)
            {
                Output.ClearAndWrite("No activity");
            }
        }

        public bool NavigateUp()
        {
            // At the start of the list it stays put and still reports the key as handled.
            if (!Activity.Previous(out Post post))
            {
                //infinite scolling disabled us just ending here
                return true;
            }
            Window activityWindow = CreatePostWindow(post, this);
            WindowManager.SetActiveWindowInCurrentTab(activityWindow, false, true);
            return true;
        }

        public bool NavigateDown()
        {
            if (!Activity.Next(out Post post))
            {
                return true;
            }
            Window activityWindow = CreatePostWindow(post, this);
            WindowManager.SetActiveWindowInCurrentTab(activityWindow, false, true);
            return true;
        }

        public Window CreatePostWindow(Post post, Window parent = null)
        {
            // The post window's previous/next/first/last callbacks point at this window, so
            // stepping inside a post moves through this activity list.
            PostWindow window = new PostWindow(post, SettingsManager);
            window.PreviousPost = NavigateUp;
            window.NextPost = NavigateDown;
            window.FirstPost = GoToTopOfList;
            window.LastPost = GoToBottomOfList;
            return window.SetParentAndInterfaces(parent ?? this);
        }

        /// <summary>
        /// The passed post is ignored: the next page depends only on the stored queues and cursors.
        /// </summary>
        public List<Post>? LoadActivityAfter(Post p)
        {
            Output.ClearAndWrite("loading");
            return GetActivity();
        }

        public bool GoToTopOfList()
        {
            if(!Activity.First(out Post post)) return true;
            Window activityWindow = CreatePostWindow(post, this);
            WindowManager.SetActiveWindowInCurrentTab(activityWindow, false, true);
            return true;
        }

        public bool GoToBottomOfList()
        {            
            if(!Activity.Last(out Post post)) return true;
            Window activityWindow = CreatePostWindow(post, this);
            WindowManager.SetActiveWindowInCurrentTab(activityWindow, false, true);
            return true;
        }
    }
}
