using WelbeLio.App;

namespace VCAdmin
{
    /// <summary>
    /// VCAdmin.exe: the administrator service process the plug-ins open their privileged WCF hosts in (VCCommonFunc.OpenVCAdminServic). A host without a window; the plug-ins act in it as VCHostProcess.VCAdmin.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            new HostBootstrapper(VCHostProcess.VCAdmin, args).RunUntilStopped();
        }
    }
}
