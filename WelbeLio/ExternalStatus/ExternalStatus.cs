namespace WelbeLio.ExternalStatus
{
    /// <summary>
    /// Whether the process waits on an outside program it started (for example a tool of a page).
    /// </summary>
    public static class ExternalStatus
    {
        private static volatile bool externalFlag;

        public static void SetExternalFlag(bool isExternalRunning)
        {
            externalFlag = isExternalRunning;
        }
    }
}
