/*
 * Plays one of two WAV cues from the Sounds folder for a SoundType, and plays nothing for any
 * other value. The players are static, built once from paths relative to the working directory,
 * and Play returns without waiting for the sound to finish.
 */
using reddit_for_blind.Interfaces;
using System.Media;

namespace reddit_for_blind
{
    public class WindowsSoundPlayer : ISoundPlayer
    {
        static SoundPlayer expandableSound = new SoundPlayer(System.IO.Path.Combine(RedditAppConstants.SoundsBasePath, "Sound_Expandable.wav"));
        static SoundPlayer newItemSound = new SoundPlayer(System.IO.Path.Combine(RedditAppConstants.SoundsBasePath, "Sound_New_Item.wav"));

        public WindowsSoundPlayer()
        {
        }

        public void Play(SoundType soundType)
        {
            switch (soundType)
            {
                case SoundType.Expandable:
                    expandableSound.Play();
                    break;
                case SoundType.NewItem:
                    newItemSound.Play();
                    break;
            }
        }
    }
}
