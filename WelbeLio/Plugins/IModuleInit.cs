namespace WelbeLio.Plugins
{
    /// <summary>
    /// Exported by each plug-in assembly; the host configures its localization and initializes it
    /// once the plug-ins are loaded.
    /// </summary>
    public interface IModuleInit
    {
        void Initialize();

        void ConfigureLocalization();

        bool IsInitialized { get; set; }
    }
}
