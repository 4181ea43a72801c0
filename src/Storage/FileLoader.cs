/*
 * Abstract base whose subclasses read a T from a file path.
 */
namespace reddit_for_blind.Storage
{
    public abstract class FileLoader<T>
    {
        public abstract T LoadFromPath(string path);
    }
}
