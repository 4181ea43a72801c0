/*
 * Turns any object into a string, choosing by numbered variant.
 */
namespace reddit_for_blind.Interfaces.Managers
{
    public interface ITemplateManager
    {
        string Template(object thing, int variant);
    }
}
