using SelfHealBL;
using SolveAPI;
using System.ComponentModel.Composition;
using UpdateCheckAPI;
using System.Windows;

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
        public void LaunchSelfHeal()
        {
        }

        /// <summary>
        /// "Check for updates now" of the update settings page: the self-update check, not silent,
        /// so its answer is shown.
        /// </summary>
        public void CheckMiteVelUpdateNow()
        {
            new MiteVelSelfUpdate().CheckSelfUpdate(false);
        }
    }
}
