/*
 * A display label paired with a value, in untyped and generic forms; IOption<T> does not extend
 * IOption.
 */
namespace reddit_for_blind.Interfaces
{
    public interface IOption
    {
        string Display { get; }

        object Value { get; }
    }

    public interface IOption<T>
    {
        string Display { get; }

        T Value { get; }
    }
}
