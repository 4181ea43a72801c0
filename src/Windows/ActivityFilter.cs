/*
 * Filters activity to everything, only posts, or only comments.
 */
namespace reddit_for_blind.Windows
{
    public enum ActivityFilter
    {
        All = 0,
        Posts = 1,
        Comments = 2
    }
}
