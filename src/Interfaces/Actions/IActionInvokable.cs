namespace reddit_for_blind.Interfaces.Actions
{
    public interface IActionInvokable
    {
        /// <summary>
        /// The base interface shared by all action interfaces. Its return value reports whether the
        /// dynamic invocation succeeded.
        /// </summary>
        bool DynamicallyInvoked();
    }
}
