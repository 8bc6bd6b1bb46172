using WelbeLio.App;

namespace VCBackground
{
    /// <summary>
    /// VCBackground.exe: the background process that runs the one-click care checks. A host without a window; the plug-ins act in it as VCHostProcess.VCBackground.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            new HostBootstrapper(VCHostProcess.VCBackground, args).RunUntilStopped();
        }
    }
}
