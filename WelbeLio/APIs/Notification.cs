namespace WelbeLio.APIs
{
    /// <summary>The tray icon states a plug-in can ask for.</summary>
    public enum SystemStateIcon
    {
        Default,
        Idle,
        Normal,
        VCNormal,
        FixInProgress,
        OCC_Internet,
        OCC_Security,
        OCC_Performance
    }

    public enum NotificationType
    {
        Information
    }

    public enum ToastDuration
    {
        Short,
        Long
    }

    /// <summary>
    /// The tray's notifications a plug-in uses: its icon, its tooltip and a toast whose button
    /// starts the program with the given arguments (for example "-performance").
    /// </summary>
    public interface INotification
    {
        void SetSystemTrayIconAsync(SystemStateIcon icon);

        void SetSystemTrayTooltipAsync(string tooltip);

        void NotifyUserAsync(bool isError, string message, string arguments, NotificationType type = NotificationType.Information, ToastDuration duration = ToastDuration.Short);
    }
}
