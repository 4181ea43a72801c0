/*
 * Plays a sound cue chosen from SoundType, whose two members are declared in this file.
 */
namespace reddit_for_blind.Interfaces
{
    public interface ISoundPlayer
    {
        void Play(SoundType soundType);
    }

    public enum SoundType
    {
        Expandable,
        NewItem
    }
}
