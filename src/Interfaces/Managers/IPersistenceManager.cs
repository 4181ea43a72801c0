/*
 * Stores and loads values of any type under a PersistedID, and lets typed watchers register or
 * unregister for updates to one ID.
 */
using System.Collections.Concurrent;
using reddit_for_blind.Enums;

namespace reddit_for_blind.Interfaces.Managers
{
    public interface IPersistenceManager
    {
        bool Exists(PersistedID persistedID);
        T Load<T>(PersistedID persistedID);
        void Store<T>(PersistedID persistedID, T value);

        /// <summary>
        /// Watchers are keyed by both ID and type, so unregistering needs the same pair.
        /// </summary>
        void RegisterOnUpdate<T>(PersistedID toTrack, IPersistedMonitor<T> watcher);
        void UnRegisterOnUpdate<T>(PersistedID toTrack, IPersistedMonitor<T> watcher);
    }
}
