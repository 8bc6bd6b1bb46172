using System.Windows.Input;
using System.Windows.Media;

namespace AdvancedToolsPL.Model
{
    /// <summary>
    /// An entry another plug-in offers on the Diagnostics page (IPluginExtension).
    /// </summary>
    public class DiagnosticsExtensionItem
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public Visual Visual { get; set; }

        public ICommand ExecuteDiagnosticCommand { get; set; }
    }
}
