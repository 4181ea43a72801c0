namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// The base interface shared by all action interfaces.
    /// </summary>
    public interface IActionInvokable
    {
    }
}
