namespace NetworkDiagnosticsPL
{
    /// <summary>
    /// The location category of a network connection.
    /// </summary>
    public enum NetworkCategory
    {
        Work,
        Public,
        Home,
        Private
    }

    /// <summary>
    /// The state of the auto-fix run.
    /// </summary>
    public enum Status
    {
        Undefined,
        InProgress,
        Error,
        Cancelled,
        Completed
    }
}
