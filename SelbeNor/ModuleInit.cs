/*
 * Wires the fan-speed plugin into the host. It starts FanRPM once plugins report both initialized
 * and loaded, and it prunes FanRPM data when Windows reports a system time change.
 */
using System;
using System.ComponentModel.Composition;

using PELVOVANTmToolkit.App;
using PELVOVANTmToolkit.Log;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.PubSub;
using PELVOVANTmToolkit.Utility;


namespace SelbeNor
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInit : IModuleInit
    {
        /// <summary>
        /// The Windows message sent after the system time changes.
        /// </summary>
        private const int WM_TIMECHANGE = 0x001E;

        public void Initialize(IntPtr mainWindowHandle)
        {
            IsInitialized = true;
            CrossModuleCommunication<PluginLoadXME>.Subscribe(SignalPluginsLoaded);
            CrossModuleCommunication<EventPublishXME>.Subscribe(ReveiveSystemevent); 
            // Registers the time change message with the host, so that it is published as a
            // SystemEvent.
            AppCore.SetMessageList(WM_TIMECHANGE);
        }

        public string ValidateModule(string validStr)
        {
            AntiTamper at = new AntiTamper();

            // Returns the AntiTamper encryption of the given string.
            var encStr = at.Encrypt(validStr);

            return encStr;
        }

        public bool IsInitialized
        {
            get;
            set;
        }

        private void SignalPluginsLoaded(PluginLoadXME obj)
        {
            // Both flags must be true, so the timer starts only once loading is complete.
            if ((obj.InitializedEvent == true) && (obj.LoadEvent == true))
            {
                // When the container holds no FanRPM, nothing starts.
                if (AppCore.ApplicationService.GetInstanceOf<FanRPM>() is FanRPM frpm)
                {
                    frpm.Start();
                }
            }
        }

        private void ReveiveSystemevent(EventPublishXME obj)
        {
            // Handles only the time change message and ignores other system events.
            if (obj.EventTarget == "SystemEvent" && obj.Msg == WM_TIMECHANGE)
            {
                var frpm = AppCore.ApplicationService.GetInstanceOf<FanRPM>() as FanRPM;
                if (frpm != null)
                {
                    frpm.DeleteRepeatData();
                }
            }
        }
    }
}
