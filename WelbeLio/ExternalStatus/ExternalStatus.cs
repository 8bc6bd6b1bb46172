namespace WelbeLio.ExternalStatus
{
    /// <summary>
    /// Whether this process is waiting on a program it started outside the product (a tool, a
    /// system dialog): set while it runs, cleared when it has ended.
    /// </summary>
    public static class ExternalStatus
    {
        public static bool IsExternalRunning { get; private set; }

        public static void SetExternalFlag(bool running)
        {
            IsExternalRunning = running;
        }
    }
}
