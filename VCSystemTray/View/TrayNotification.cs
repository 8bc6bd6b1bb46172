namespace VCSystemTray.View
{
    using System;
    using System.ComponentModel.Composition;
    using System.Drawing;
    using System.Windows.Forms;

    using MiteVel.Utilities.VCUtilities;
    using WelbeLio.APIs;
    using WelbeLio.App;
    using WelbeLio.PubSub;

    /// <summary>
    /// The tray's notification area icon: its picture for the state a plug-in asks for, its
    /// tooltip and its toasts (balloon tips), whose click starts the main window with the toast's
    /// arguments (for example "-performance"). Other hosts reach it through the tray's command
    /// channel: "-notification icon|tooltip|toast ..." (see NotificationForwarder).
    /// </summary>
    [Export(typeof(INotification))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TrayNotification : INotification
    {
        // The notification area shows at most 63 characters of a tooltip.
        private const int MaxTooltip = 63;
        private const int LongToast = 10000;
        private const int ShortToast = 5000;

        private NotifyIcon notifyIcon;
        private string toastArguments = string.Empty;

        /// <summary>
        /// Made at the tray's start: its icon is in the notification area from then on, in the
        /// normal state.
        /// </summary>
        public TrayNotification()
        {
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(this.OnCommandLine, DispatchThread.UIThread);
            this.OnUIThread(() => this.Icon.Icon = IconOf(SystemStateIcon.Normal));
        }

        public void SetSystemTrayIconAsync(SystemStateIcon icon)
        {
            this.OnUIThread(() => this.Icon.Icon = IconOf(icon));
        }

        public void SetSystemTrayTooltipAsync(string tooltip)
        {
            string text = tooltip ?? string.Empty;
            this.OnUIThread(() => this.Icon.Text = text.Length > MaxTooltip ? text.Substring(0, MaxTooltip) : text);
        }

        /// <summary>
        /// A toast without text shows nothing: the notification area takes none (ShowBalloonTip
        /// throws on an empty text).
        /// </summary>
        public void NotifyUserAsync(bool isError, string message, string arguments, NotificationType type = NotificationType.Information, ToastDuration duration = ToastDuration.Short)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            this.OnUIThread(() =>
            {
                this.toastArguments = arguments ?? string.Empty;
                this.Icon.ShowBalloonTip(duration == ToastDuration.Long ? LongToast : ShortToast, this.Icon.Text, message, isError ? ToolTipIcon.Error : ToolTipIcon.Info);
            });
        }

        private NotifyIcon Icon
        {
            get
            {
                if (this.notifyIcon == null)
                {
                    this.notifyIcon = new NotifyIcon { Icon = IconOf(SystemStateIcon.Default), Visible = true };
                    this.notifyIcon.BalloonTipClicked += (sender, e) =>
                        VCCommonFunc.Instance.LaunchProgram(VCPathManager.OneClickCareExePath, this.toastArguments, VCPathManager.VCProgramFilesPath);
                    System.Windows.Application.Current.Exit += (sender, e) => this.notifyIcon.Dispose();
                }
                return this.notifyIcon;
            }
        }

        private static Icon IconOf(SystemStateIcon state)
        {
            switch (state)
            {
                case SystemStateIcon.FixInProgress:
                    return SystemIcons.Information;
                case SystemStateIcon.OCC_Internet:
                case SystemStateIcon.OCC_Security:
                case SystemStateIcon.OCC_Performance:
                    return SystemIcons.Warning;
                default:
                    return SystemIcons.Application;
            }
        }

        private void OnUIThread(Action action)
        {
            if (AppCore.UIDispatcher == null || AppCore.UIDispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                AppCore.UIDispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// A notification another host sent over the command channel.
        /// </summary>
        private void OnCommandLine(CommandLineParametersXME xme)
        {
            string[] args = xme.CommandLineParameters;
            if (args == null || args.Length < 3 || !string.Equals(args[0], NotificationForwarder.Switch, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            args[0] = string.Empty;
            SystemStateIcon icon;
            switch (args[1])
            {
                case NotificationForwarder.IconCommand:
                    if (Enum.TryParse(args[2], out icon))
                    {
                        this.SetSystemTrayIconAsync(icon);
                    }
                    break;
                case NotificationForwarder.TooltipCommand:
                    this.SetSystemTrayTooltipAsync(args[2]);
                    break;
                case NotificationForwarder.ToastCommand:
                    if (args.Length >= 7)
                    {
                        NotificationType type;
                        ToastDuration duration;
                        Enum.TryParse(args[5], out type);
                        Enum.TryParse(args[6], out duration);
                        this.NotifyUserAsync(bool.Parse(args[2]), args[3], args[4], type, duration);
                    }
                    break;
            }
        }
    }
}
