// Stand-in for the monitoring toolkit's settings (PELVOVANTmToolkit.ResolutionCfg): the host's
// configuration file (appSettings of <host>.exe.config).
using System.Configuration;

namespace PELVOVANTmToolkit.ResolutionCfg
{
    internal static class ConfigFile
    {
        public static string Read(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
