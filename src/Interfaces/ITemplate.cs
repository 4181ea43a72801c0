/*
 * Renders a value of type T into a string through its single method.
 */
namespace reddit_for_blind.Interfaces
{
    public interface ITemplate<T>
    {
        string Template(T thing);
    }
}
