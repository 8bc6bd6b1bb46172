namespace WelbeLio.StateManager
{
    /// <summary>
    /// The process-wide states that one owner at a time may hold (AppCore.StateManager).
    /// </summary>
    public enum LockType
    {
        Test,
        CommandOnly,
        CheckUpdatesLockType,
        ResourceIntensive,
        OCC,
        MainScreenProcessing,
        FixInProgress
    }
}
