using System.ComponentModel.Composition;
using System.Resources;
using AdvancedToolsPL.ViewModel;
using WelbeLio.App;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using WelbeLio.PubSub;

namespace AdvancedToolsPL
{
    /// <summary>
    /// The Advanced Tools plug-in: its strings, and the export of a disk test report that another
    /// part asks for through ExportReportXME.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AdvancedToolsModuleInit : IModuleInit
    {
        public bool IsInitialized { get; set; }

        public void ConfigureLocalization()
        {
            AppCore.ApplicationService.GetInstanceOf<ILocalizationService>().AssignResourcesForPlugin("AdvancedTools",
                new ResourceManager("AdvancedToolsPL.Properties.Resources", typeof(AdvancedToolsModuleInit).Assembly));
        }

        public void Initialize()
        {
            IsInitialized = true;
            CrossModuleCommunication<ExportReportXME>.Subscribe(
                xme => AppCore.ApplicationService.GetInstanceOf<DiagnosticsViewModel>().ExportHtmlReport(xme), DispatchThread.UIThread);
        }
    }
}
