namespace WelbeLio.BaseClasses
{
    /// <summary>
    /// The size of the shell's content panel a page asks for.
    /// </summary>
    public enum ShellState
    {
        NotMaximized,
        MediumView,
        FullView,
        FullState,
        EditState
    }
}
