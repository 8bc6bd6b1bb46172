using System.Windows.Media;
using NetworkDiagnosticsPL.View;
using WelbeLio.App;
using WelbeLio.Plugins;

namespace NetworkDiagnosticsPL
{
    /// <summary>
    /// The Network Diagnostics entry of the Advanced Tools Diagnostics page: its title and
    /// description, and this plug-in's page when it is chosen.
    /// </summary>
    [PluginExtensionExport("NetworkDiagnostics", "AdvancedToolTitle", "AdvancedToolDescription", "AdvancedTools", "Diagnostics")]
    public class NetworkDiagnosticsExtension : IPluginExtension
    {
        /// <summary>
        /// The entry is its title and description alone.
        /// </summary>
        public Visual GetPluginExtensionVisual
        {
            get { return null; }
        }

        public void NavigateToContent()
        {
            AppCore.ApplicationService.GetInstanceOf<NetworkDiagnosticsView>().NavigateToView();
        }
    }
}
