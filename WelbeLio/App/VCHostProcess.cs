namespace WelbeLio.App
{
    /// <summary>
    /// The processes the framework hosts plug-ins in; plug-ins branch on AppCore.HostProcess.
    /// </summary>
    public enum VCHostProcess
    {
        Unknown = 0,
        NorlaLia,
        VCSystemTray,
        VCAgentServer,
        VCAdmin,
        VCService64Bit,
        VCBackground,
        VCManagementConsole,
        VCViewer,
        BE,
        Update,
        ShellInstaller
    }
}
