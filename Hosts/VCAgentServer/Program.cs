using WelbeLio.App;

namespace VCAgentServer
{
    /// <summary>
    /// VCAgentServer.exe: the agent the tray starts once its plug-ins are loaded (LaunchProcess.OpenVCAgentServic). A host without a window; the plug-ins act in it as VCHostProcess.VCAgentServer.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            new HostBootstrapper(VCHostProcess.VCAgentServer, args).RunUntilStopped();
        }
    }
}
