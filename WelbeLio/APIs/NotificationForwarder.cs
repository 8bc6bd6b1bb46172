using System.ComponentModel.Composition;
using WelbeLio.CrossProcessCommunication;

namespace WelbeLio.APIs
{
    /// <summary>
    /// The tray's notifications as a host without the tray icon gets them (HostBootstrapper
    /// registers it): each call is sent to the running tray over its command channel as
    /// "-notification icon|tooltip|toast ...", which the tray's INotification carries out; when no
    /// tray runs, nothing is shown.
    /// </summary>
    [Export(typeof(INotification))]
    public class NotificationForwarder : INotification
    {
        public const string Switch = "-notification";
        public const string IconCommand = "icon";
        public const string TooltipCommand = "tooltip";
        public const string ToastCommand = "toast";

        public void SetSystemTrayIconAsync(SystemStateIcon icon)
        {
            Send(IconCommand, icon.ToString());
        }

        public void SetSystemTrayTooltipAsync(string tooltip)
        {
            Send(TooltipCommand, tooltip ?? string.Empty);
        }

        public void NotifyUserAsync(bool isError, string message, string arguments, NotificationType type = NotificationType.Information, ToastDuration duration = ToastDuration.Short)
        {
            Send(ToastCommand, isError.ToString(), message ?? string.Empty, arguments ?? string.Empty, type.ToString(), duration.ToString());
        }

        private static void Send(params string[] command)
        {
            string[] args = new string[command.Length + 1];
            args[0] = Switch;
            command.CopyTo(args, 1);
            TrayCommandChannel.Send(args);
        }
    }
}
