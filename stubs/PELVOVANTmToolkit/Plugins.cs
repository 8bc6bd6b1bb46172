// Stand-in for the monitoring toolkit's plug-in contracts (PELVOVANTmToolkit.Plugins), which the
// toolkit host imports through MEF. Members are those the plug-ins implement and the host calls.
using System;

namespace PELVOVANTmToolkit.Plugins
{
    /// <summary>A module the host validates and initializes once it is loaded.</summary>
    public interface IModuleInit
    {
        void Initialize(IntPtr mainWindowHandle);

        string ValidateModule(string validStr);

        bool IsInitialized { get; }
    }

    /// <summary>A collector: the host asks it to write what it sampled, periodically and at exit.</summary>
    public interface IPlugin
    {
        void SaveData(bool shutdown = false);
    }
}
