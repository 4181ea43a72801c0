/*
 * Callback that receives the new T value when the persisted item with a given PersistedID changes.
 */
using reddit_for_blind.Enums;

namespace reddit_for_blind.Interfaces
{
    public interface IPersistedMonitor<T>
    {
        void FileUpdated(PersistedID id, T newValue);
    }
}
