using reddit_for_blind.Models;

namespace reddit_for_blind.Interfaces.Managers
{
    /// <summary>
    /// Changes to UserSettings are not kept until Save is called.
    /// </summary>
    public interface ISettingsManager
    {
        UserSettings UserSettings { get; set; }

        // call this once you've done making updates to the UserSettings to save your changes
        void Save();
    }
}
