using WelbeLio.App;

namespace VCService64Bit
{
    /// <summary>
    /// VCService64Bit.exe: the 64-bit service process that collects and uploads the usage data (-getcollectdata, -uploaddata). A host without a window; the plug-ins act in it as VCHostProcess.VCService64Bit.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            new HostBootstrapper(VCHostProcess.VCService64Bit, args).RunUntilStopped();
        }
    }
}
