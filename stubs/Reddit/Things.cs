// Stands in for the Reddit client library and for Reddit itself (a plain stand-in; the real library
// is not served by any registry): the data objects listings hand out.
using System;
using System.Collections.Generic;

namespace Reddit.Things
{
    /// <summary>A post's data as a listing carries it.</summary>
    public class Post
    {
        public string Name { get; internal set; }
        public string AuthorFlairText { get; internal set; }
        public string LinkFlairType { get; internal set; }
        public string LinkFlairText { get; internal set; }
        public string Category { get; internal set; }
        public int? ViewCount { get; internal set; }
        public int NumCrossposts { get; internal set; }
        public int NumComments { get; internal set; }
        public bool IsSelf { get; internal set; }
        public string URL { get; internal set; }
        public string SelfText { get; internal set; }
        public bool Saved { get; set; }

        internal string Title, Author, Subreddit, Permalink, SelfTextHTML;
        internal DateTime Created, Edited;
        internal int Score, UpVotes, DownVotes, Likes;
        internal double UpvoteRatio;
        internal bool NSFW, Spam;
        internal Awards Awards;
    }

    /// <summary>A comment's data as a listing carries it.</summary>
    public class Comment
    {
        public string Name { get; internal set; }
        public string AuthorFlairText { get; internal set; }
        public Replies Replies { get; internal set; }

        internal string Body, BodyHTML, Author, Subreddit, ParentId, LinkId, Permalink;
        internal DateTime Created, Edited;
        internal int Score, UpVotes, DownVotes, Likes;
        internal int? NumReplies;
        internal bool Spam;
        internal Awards Awards;
    }

    /// <summary>A comment's replies: those loaded, and the fullnames of those left for a later load.</summary>
    public class Replies
    {
        public List<Comment> Comments { get; internal set; } = new List<Comment>();
        public List<string> MoreData { get; internal set; } = new List<string>();
    }

    /// <summary>The awards a post or comment received.</summary>
    public class Awards
    {
        public int Count { get; internal set; }
        public int Silver { get; internal set; }
        public int Gold { get; internal set; }
        public int Platinum { get; internal set; }
    }

    /// <summary>A subreddit's data as seen by the signed-in user.</summary>
    public class Subreddit
    {
        /// <summary>Whether the signed-in user is subscribed; null when not known.</summary>
        public bool? UserIsSubscriber { get; set; }
    }

    /// <summary>One item of a user's overview: exactly one of Post and Comment is set.</summary>
    public class CommentOrPost
    {
        public Post Post { get; internal set; }
        public Comment Comment { get; internal set; }
    }

    /// <summary>A private message or a comment-reply notification in a mailbox.</summary>
    public class Message
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public string Fullname { get; internal set; }
        public string Author { get; internal set; }
        public string Dest { get; internal set; }
        public string Subject { get; internal set; }
        public string Body { get; internal set; }
        public string BodyHTML { get; internal set; }
        public string Subreddit { get; internal set; }
        public string ParentId { get; internal set; }
        public string Context { get; internal set; }
        public DateTime CreatedUTC { get; internal set; }
        public int Score { get; internal set; }
        public int? NumComments { get; internal set; }
        public bool WasComment { get; internal set; }
        public bool New { get; set; }
    }

    /// <summary>A friend of the signed-in user.</summary>
    public class UserPrefs
    {
        public string Name { get; internal set; }
        public string Id { get; internal set; }
    }

    /// <summary>A subreddit's rules.</summary>
    public class RulesContainer
    {
        public List<Rule> Rules { get; internal set; }
    }

    /// <summary>One subreddit rule.</summary>
    public class Rule
    {
        public string ShortName { get; internal set; }
        public string Description { get; internal set; }
        public string ViolationReason { get; internal set; }
    }

    /// <summary>A subreddit name offered while typing.</summary>
    public class SubredditAutocompleteResult
    {
        public string Name { get; internal set; }
    }
}
