/*
 * Abstract base whose subclasses write a T to a file path.
 */
namespace reddit_for_blind.Storage
{
    public abstract class FileStorer<T>
    {
        public abstract void StoreToPath(string path, T obj);
    }
}
