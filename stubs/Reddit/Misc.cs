// Stands in for the Reddit client library and for Reddit itself (a plain stand-in; the real library
// is not served by any registry): its exceptions, request inputs and monitoring event arguments.
using System;
using System.Collections.Generic;

namespace Reddit.Exceptions
{
    /// <summary>The refresh token was refused (or the client is not signed in).</summary>
    public class RedditUnauthorizedException : Exception
    {
        internal RedditUnauthorizedException(string message) : base(message) { }
    }

    /// <summary>The thing asked for does not exist.</summary>
    public class RedditNotFoundException : Exception
    {
        internal RedditNotFoundException(string message) : base(message) { }
    }

    /// <summary>The thing exists but may not be read or changed (private subreddit, suspended user, someone else's post).</summary>
    public class RedditForbiddenException : Exception
    {
        internal RedditForbiddenException(string message) : base(message) { }
    }

    /// <summary>The request cannot be carried out as asked (banned subreddit, closed account, missing text).</summary>
    public class RedditBadRequestException : Exception
    {
        internal RedditBadRequestException(string message) : base(message) { }
    }

    /// <summary>An action on a post or comment failed, e.g. because it was deleted.</summary>
    public class RedditControllerException : Exception
    {
        internal RedditControllerException(string message) : base(message) { }
    }
}

namespace Reddit.Inputs.Search
{
    /// <summary>A search request.</summary>
    public class SearchGetSearchInput
    {
        public SearchGetSearchInput(string q)
        {
            Query = q;
        }

        internal string Query { get; }
    }
}

namespace Reddit.Inputs.LinksAndComments
{
    /// <summary>A reply: its text and the fullname of the thing answered.</summary>
    public class LinksAndCommentsThingInput
    {
        public string text { get; set; }
        public string thing_id { get; set; }
    }
}

namespace Reddit.Controllers.EventArgs
{
    /// <summary>The posts a monitored listing gained since the last poll.</summary>
    public class PostsUpdateEventArgs : System.EventArgs
    {
        internal PostsUpdateEventArgs(List<Post> added)
        {
            Added = added;
        }

        public IEnumerable<Post> Added { get; }
    }

    /// <summary>The comments a monitored thread gained since the last poll.</summary>
    public class CommentsUpdateEventArgs : System.EventArgs
    {
        internal CommentsUpdateEventArgs(List<Comment> added)
        {
            Added = added;
        }

        public IEnumerable<Comment> Added { get; }
    }

    /// <summary>The unread messages that arrived since the last poll.</summary>
    public class MessagesUpdateEventArgs : System.EventArgs
    {
        internal MessagesUpdateEventArgs(List<Things.Message> added)
        {
            Added = added;
        }

        public IEnumerable<Things.Message> Added { get; }
    }
}
