using reddit_for_blind.Models;

namespace reddit_for_blind.Interfaces.Managers
{
    /// <summary>
    /// Changes to KeyMap are not kept until Save is called.
    /// </summary>
    public interface IKeyMapManager
    {
        KeyMap KeyMap { get; set; }

        // call this once you've done making updates to the KeyMap to save your changes
        void Save();
    }
}
