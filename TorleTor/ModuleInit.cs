/*
 * Module initializer that hooks the host window to battery-related system events and passes the
 * window handle to BattSpaceDataInfo. Initialize must run first: it registers a named window
 * message, enables events through the wrapper when registration succeeds, and subscribes two
 * handlers on the UI thread. SignalPluginsLoaded copies the handle once plugins report loaded, and
 * ReveiveSystemevent calls the wrapper's SetEvent for one event code.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel.Composition;

using PELVOVANTmToolkit.PubSub;
using PELVOVANTmToolkit.App;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;

namespace TorleTor
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]

    public class ModuleInit : IModuleInit
    {
        IntPtr mainHandle = IntPtr.Zero;
        /// <summary>
        /// Guards SignalPluginsLoaded so the handle is copied to BattSpaceDataInfo only once.
        /// </summary>
        bool isSetHandle;

        private string msgstr = "SonyAsyncEvent";
        private uint SonyAsyncEvent;

        private BravafenUtilsWrapper warpper = BravafenUtilsWrapper.Instance;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint RegisterWindowMessage(string lpString);

        public void Initialize(IntPtr mainWindowHandle)
        {
            mainHandle = mainWindowHandle;
            IsInitialized = true;

            // user32.dll
            SonyAsyncEvent = RegisterWindowMessage(msgstr);
            // RegisterWindowMessage returns the same nonzero id for the same string across
            // processes, and 0 on failure. On failure the wrapper registration is skipped, though
            // the id is still passed to AppCore below.
            if (SonyAsyncEvent != 0)
            {
                uint eventType = 0x00000003; //SONYSN_EVENTCLASS_OTHERS
                warpper.RegWnd(mainHandle, eventType);
                warpper.EnableSNCXEvents();
            }

            // Subscribe to WM_Message.
            CrossModuleCommunication<PluginLoadXME>.Subscribe(SignalPluginsLoaded,
                               DispatchThread.UIThread);
            CrossModuleCommunication<EventPublishXME>.Subscribe(ReveiveSystemevent,
                               DispatchThread.UIThread);
            
            AppCore.SetMessageList((int)SonyAsyncEvent);
        }

        public string ValidateModule(string validStr)
        {
            AntiTamper obj = new AntiTamper();
            string str = obj.Encrypt(validStr);

            return str;
        }

        public bool IsInitialized
        {
            get;
            set;
        }

        private void SignalPluginsLoaded(PluginLoadXME obj)
        {
            // Requires IsInitialized, which Initialize sets, so a load event arriving before
            // initialization is ignored.
            if (!isSetHandle && IsInitialized)
            {
                if (obj.LoadEvent == true)
                {
                    BattSpaceDataInfo.mainHandle = mainHandle;
                    isSetHandle = true;
                }
            }
        }

        /// <summary>
        /// Reacts only to system events that carry the registered message id with WParam 368, then
        /// calls SetEvent on the wrapper.
        /// </summary>
        void ReveiveSystemevent(EventPublishXME obj)
        {
            // SONYSN_EVE_CUST_POSTLAUNCHDONE：368 
            if (obj.EventTarget == "SystemEvent" && obj.Msg == SonyAsyncEvent && (Int32)obj.WParam == 368)
            {
                warpper.SetEvent();
            }
        }
    }
}
