namespace WelbeLio.Logger
{
    public enum Category
    {
        Default,
        Info,
        Debug,
        Exception
    }

    public enum Priority
    {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// The host's log.
    /// </summary>
    public interface ILogger
    {
        void Log(string message, Category category, Priority priority);

        /// <summary>
        /// Names the file this process logs to.
        /// </summary>
        void SetLogName(string fileName);
    }
}
