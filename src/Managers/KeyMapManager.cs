/*
 * Keeps the current key map in memory. It loads the map through the persistence manager and
 * registers for changes, so outside edits to the key map file replace it, and Save writes it back.
 */
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Models;

namespace reddit_for_blind.Managers
{
    public class KeyMapManager : IKeyMapManager, IPersistedMonitor<KeyMap>
    {
        private IPersistenceManager persistenceManager;
        public KeyMapManager(IPersistenceManager persistenceManager)
        {
            this.persistenceManager = persistenceManager;
            this.KeyMap = persistenceManager.Load<KeyMap>(PersistedID.KeyMap);
            persistenceManager.RegisterOnUpdate(PersistedID.KeyMap, this);
        }

        public KeyMap KeyMap
        {
            get; set;
        }

        /// <summary>
        /// Called by the persistence manager after it reloads a changed key map file.
        /// </summary>
        public void FileUpdated(PersistedID id, KeyMap newValue)
        {
            this.KeyMap = newValue;
        }

        public void Save()
        {
            persistenceManager.Store(PersistedID.KeyMap, this.KeyMap);
        }
    }
}
