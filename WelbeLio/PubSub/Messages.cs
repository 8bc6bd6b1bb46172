namespace WelbeLio.PubSub
{
    /// <summary>
    /// The command line of a host launch, published once the plug-ins are loaded. Subscribers
    /// blank the entries they consume, so all of them see one array.
    /// </summary>
    public class CommandLineParametersXME
    {
        public string[] CommandLineParameters { get; set; }
    }

    /// <summary>
    /// Plug-in loading progress: first to the "ModuleInitializer" (load done), then with
    /// InitializedEvent once the modules are initialized.
    /// </summary>
    public class PluginLoadXME
    {
        public string EventTarget { get; set; }

        public bool LoadEvent { get; set; }

        public bool InitializedEvent { get; set; }
    }

    /// <summary>
    /// A command for the plug-in named by EventTarget.
    /// </summary>
    public class CrossPluginCommandXME
    {
        public string EventTarget { get; set; }

        public string Command { get; set; }

        public string Parameter { get; set; }

        public object Data { get; set; }
    }

    /// <summary>
    /// A hardware test that failed, for the plug-in named by EventTarget.
    /// </summary>
    public class DiagnosticsFailureXME
    {
        public string EventTarget { get; set; }

        public string TestName { get; set; }
    }

    /// <summary>
    /// Exports report reportNumber of the disk test as an HTML page to htmlFilePath.
    /// </summary>
    public class ExportReportXME
    {
        public int reportNumber { get; set; }

        public string htmlFilePath { get; set; }
    }

    /// <summary>
    /// Opens the manual page at HtmlFilePath.
    /// </summary>
    public class OpenManualXME
    {
        public string EventTarget { get; set; }

        public string HtmlFilePath { get; set; }
    }

    /// <summary>
    /// Starts the Solve plug-in's self heal through the shell's navigation.
    /// </summary>
    public class SolveSelfHealXME
    {
        public string EventTarget { get; set; }

        public INavigationManager NavigationManager { get; set; }
    }

    /// <summary>
    /// Runs the system tune-up items Options selects (one bit an item).
    /// </summary>
    public class SystemTuneupXME
    {
        public string EventTarget { get; set; }

        public string EventPublisher { get; set; }

        public int Options { get; set; }
    }

    public class ContactSonyXME
    {
        public string EventTarget { get; set; }
    }

    public class LoadContactsInfoParametersXME
    {
        public string EventTarget { get; set; }
    }

    public class QueryLoadContactsInfoXME
    {
        public string EventTarget { get; set; }
    }

    public class QueryParseContactsInfoXME
    {
        public string EventTarget { get; set; }
    }

    public class SolveXME
    {
        public string EventTarget { get; set; }
    }

    public class QueryConfigSettingXME
    {
        public string EventTarget { get; set; }
    }

    public class FailedCancelingProgressCommandXme
    {
        public string EventTarget { get; set; }
    }
}
