/*
 * Turns a typed query into a completion string, with a reverse-order variant.
 */
namespace reddit_for_blind.Interfaces
{
    public interface IAutoComplete
    {
        string AutoComplete(string query);

        string AutoCompleteInReverse(string query);
    }
}
