namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// ResetVote clears the user's vote, so the item ends up neither upvoted nor downvoted.
    /// </summary>
    public interface IActionVote : IActionInvokable
    {
        // support reddit by adding your voice to the conversation
        //   select "upvote" to indicate you agree with the item :: post, comment or subreddit
        bool UpVote();

        // support reddit by adding your voice to the conversation
        //   select "downvote" to indicate you disagree with the item :: post, comment or subreddit
        bool DownVote();

        // remove your vote from :: post, comment or subreddit
        bool ResetVote();
    }
}
