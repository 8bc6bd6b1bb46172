using Microsoft.Win32;

namespace OneClickCareBL
{
    /// <summary>
    /// A fix that goes on after a restart: the user's RunOnce entry that starts the program again.
    /// </summary>
    public static class OCHelper
    {
        private const string RunOnceKey = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";

        /// <summary>
        /// Whether a fix waits for the restart already: the RunOnce entry of that title is there.
        /// </summary>
        public static bool RebootNeedResumeFix(string title)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunOnceKey))
            {
                return key != null && !string.IsNullOrEmpty(title) && key.GetValue(title) != null;
            }
        }

        public static void SetRunOnce(string programPath, string title)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunOnceKey))
            {
                key.SetValue(title ?? string.Empty, "\"" + programPath + "\"");
            }
        }
    }
}
