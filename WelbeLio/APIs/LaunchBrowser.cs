namespace WelbeLio.APIs
{
    /// <summary>
    /// Opens web pages in the default browser when the connection allows it (LaunchBrowserBL).
    /// </summary>
    public interface ILaunchBrowser
    {
        void LaunchBrowser(string uri);

        /// <summary>
        /// Whether a page may be opened now: online, and not on a pay connection unless the user
        /// allows it; the flags say whether the no-internet and pay-connection dialogs may be shown.
        /// </summary>
        bool IsConnectionAllowed(bool bPopupInternetDialog = true, bool bPopupPayAsYouGoDialog = true);
    }
}
