using System;
using System.ComponentModel.Composition;
using PELVOVANTmToolkit.App;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.PubSub;
using PELVOVANTmToolkit.Utility;

namespace QuanoVex
{
    /// <summary>
    /// Shared creation policy gives the whole application a single ModuleInit instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    internal class ModuleInit : IModuleInit
    {
        #region IModuleInit implementation

        /// <summary>
        /// Wnd Message
        /// </summary>
        private const int WM_TIMECHANGE = 30;

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize(IntPtr mainWindowHandle)
        {
            IsInitialized = true;

            // Monitoring starts only once the plugin load signal arrives, not during Initialize.
            CrossModuleCommunication<PluginLoadXME>.Subscribe(SignalPluginsLoaded);

            CrossModuleCommunication<EventPublishXME>.Subscribe(ReveiveSystemevent);

            // Registers WM_TIMECHANGE with the host so it is republished as a SystemEvent to the
            // handler below.
            AppCore.SetMessageList(WM_TIMECHANGE);
        }

        /// <summary>
        /// Returns the input encrypted by the anti-tamper library; the host uses it to check the
        /// module.
        /// </summary>
        public string ValidateModule(string validStr)
        {
            //anti-tamper lib
            AntiTamper objAntiTamper = new AntiTamper();
            string retValStr = objAntiTamper.Encrypt(validStr);

            return retValStr;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Signal the plugins loaded
        /// </summary>
        /// <param name="obj">The obj.</param>
        private void SignalPluginsLoaded(PluginLoadXME obj)
        {
            //Check the xME arguments
            if (obj.InitializedEvent && obj.LoadEvent)
            {
                //start to monitor the network usage
                MonNetwork monNet = AppCore.ApplicationService.GetInstanceOf<MonNetwork>();
                // The same shared MonNetwork instance is used here and for time change handling,
                // so both act on one sample buffer.
                if (monNet != null)
                {
                    monNet.Start();
                }
            }
        }

        /// <summary>
        /// Receive the system event
        /// </summary>
        /// <param name="obj">The obj.</param>
        private void ReveiveSystemevent(EventPublishXME obj)
        {
            // Only time changes trigger the cleanup; other system events are ignored.
            if (obj.EventTarget == "SystemEvent" && obj.Msg == WM_TIMECHANGE)
            {
                MonNetwork monNet = AppCore.ApplicationService.GetInstanceOf<MonNetwork>();
                if (monNet != null)
                {
                    monNet.DeleteRepeatData();
                }
            }
        }

        #endregion
    }
}
