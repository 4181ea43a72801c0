/*
 * Text output that can clear, append, clear then write, and repeat recent text.
 */
namespace reddit_for_blind.Interfaces
{
    public interface IOutput
    {
        void Clear();

        void Write(string text);

        void ClearAndWrite(string text);

        void RepeatSinceLastCleared();
    }
}
