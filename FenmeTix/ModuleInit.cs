/*
 * Wires the module into the toolkit by subscribing to plugin-load and system-event messages. It
 * starts the shared MonProcessor once plugins are both initialized and loaded, and prunes that
 * processor's data when a Windows time-change message arrives.
 */
namespace FenmeTix
{
    using System.ComponentModel.Composition;
    using PELVOVANTmToolkit.Plugins;
    using PELVOVANTmToolkit.App;
    using PELVOVANTmToolkit.Utility;
    using PELVOVANTmToolkit.PubSub;

    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ModuleInit : IModuleInit
    {
        /// <summary>
        /// Windows WM_TIMECHANGE message number; Initialize hands it to AppCore.SetMessageList, and
        /// ReveiveSystemevent matches incoming events against it.
        /// </summary>
        const int WM_TIMECHANGE = 0x1E;

        public void Initialize(System.IntPtr mainWindowHandle)
        {
            this.IsInitialized = true;

            CrossModuleCommunication<PluginLoadXME>.Subscribe(this.SignalPluginsLoaded);
            CrossModuleCommunication<EventPublishXME>.Subscribe(this.ReveiveSystemevent);

            AppCore.SetMessageList(WM_TIMECHANGE);
        }

        /// <summary>
        /// Returns whatever AntiTamper.Encrypt produces for the given string.
        /// </summary>
        public string ValidateModule(string validStr)
        {
            AntiTamper tamper = new AntiTamper();
            string encrypted = tamper.Encrypt(validStr);
            return encrypted;
        }

        public bool IsInitialized
        {
            get;
            set;
        }

        #region non-public members
        private void SignalPluginsLoaded(PluginLoadXME obj)
        {
            // Both flags must be set; a message carrying only one of them starts nothing.
            if (obj.InitializedEvent && obj.LoadEvent)
            {
                MonProcessor monProcessor = AppCore.ApplicationService.GetInstanceOf<MonProcessor>();
                if (monProcessor != null) monProcessor.Start();
            }
        }

        private void ReveiveSystemevent(EventPublishXME obj)
        {
            if (obj.EventTarget == "SystemEvent" &&
                obj.Msg == WM_TIMECHANGE)
            {
                MonProcessor monProcessor = AppCore.ApplicationService.GetInstanceOf<MonProcessor>();
                if (monProcessor != null)
                    monProcessor.DeleteRepeatData();
            }
        }

        #endregion
    }
}
