using SelfHealBL;
using SolveAPI;
using System.ComponentModel.Composition;
using UpdateCheckAPI;
using System.Windows;
using WelbeLio.App;
using WelbeLio.CrossProcessCommunication;

namespace SolveBL
{
    /// <summary>
    /// Shared policy gives importers of SelfHeal and ISelfHeal the same instance per container.
    /// </summary>
    [Export]
    [Export(typeof(ISelfHeal))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SelfHeal : ISelfHeal
    {
        /// <summary>
        /// The command a host other than the tray sends over the tray's command channel for the check.
        /// </summary>
        public const string CheckUpdateNowSwitch = "-checkmitevelupdatenow";

        public void LaunchSelfHeal()
        {
        }

        /// <summary>
        /// "Check for updates now" of the update settings page: the self-update check, not silent,
        /// so its answer is shown. It runs in the tray, beside NorlaLia, which the update closes or waits
        /// for before the updater starts; NorlaLia and the other hosts send it there (ModuleInit takes it).
        /// </summary>
        public void CheckMiteVelUpdateNow()
        {
            if (AppCore.HostProcess == VCHostProcess.VCSystemTray)
            {
                new MiteVelSelfUpdate().CheckSelfUpdate(false);
            }
            else
            {
                TrayCommandChannel.Send(new[] { CheckUpdateNowSwitch });
            }
        }
    }
}
