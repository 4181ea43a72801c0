/*
 * Keeps the user's settings in memory: it loads them from the persistence manager at construction
 * and writes them back on Save. It registers itself for update notifications, so when the stored
 * settings change, FileUpdated swaps in the new object.
 */
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Enums;
using reddit_for_blind.Models;

namespace reddit_for_blind.Managers
{
    public class SettingsManager : ISettingsManager, IPersistedMonitor<UserSettings>
    {
        IPersistenceManager persistenceManager;

        public SettingsManager(IPersistenceManager persistenceManager)
        {
            this.persistenceManager = persistenceManager;
            this.UserSettings = persistenceManager.Load<UserSettings>(PersistedID.UserSettings);
            persistenceManager.RegisterOnUpdate<UserSettings>(PersistedID.UserSettings, this);
        }

        public UserSettings UserSettings { get; set; }

        public void FileUpdated(PersistedID id, UserSettings newValue)
        {
            // Replaces the whole object rather than merging, so any reference to the previous
            // UserSettings keeps its old values.
            this.UserSettings = newValue;
        }

        public void Save()
        {
            persistenceManager.Store<UserSettings>(PersistedID.UserSettings, UserSettings);
        }
    }
}
