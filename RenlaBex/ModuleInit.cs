/*
 * Wires the plugin into the host: on initialization it subscribes to plugin-load and system-event
 * messages and registers the time-change message with AppCore. Once the plugins report both loaded
 * and initialized, it starts DiskTemp sampling. Each time-change system event makes DiskTemp drop
 * samples through DeleteRepeatData.
 */
using System;
using System.ComponentModel.Composition;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.App;
using PELVOVANTmToolkit.PubSub;
using PELVOVANTmToolkit.Utility;

namespace RenlaBex
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ModuleInit : IModuleInit
    {
        private const int WM_TIMECHANGE = 30;//时间改变消息
        #region IModuleInit Members
        /// <summary>
        /// 模块初始化
        /// </summary>
        public void Initialize(IntPtr mainWindowHandle)
        {
            IsInitialized = true;

            CrossModuleCommunication<PluginLoadXME>.Subscribe(this.SignalPluginsLoaded);

            CrossModuleCommunication<EventPublishXME>.Subscribe(this.ReveiveSystemevent);

            AppCore.SetMessageList(WM_TIMECHANGE);
        }

        public string ValidateModule(string validStr)
        {
            // Returns the AntiTamper encryption of the given string.
            AntiTamper at = new AntiTamper();
            String s = at.Encrypt(validStr);
            return s;
        }

        /// <summary>
        /// 是否已经初始化
        /// </summary>
        public bool IsInitialized
        {
            get;
            set;
        }
        #endregion
        /// <summary>
        /// 当模块初始化完成消息响应
        /// </summary>
        private void SignalPluginsLoaded(PluginLoadXME obj)
        {
            // Both flags must be set; a message with either flag false leaves sampling stopped.
            if (obj.InitializedEvent && obj.LoadEvent)
            {
                DiskTemp dt = AppCore.ApplicationService.GetInstanceOf<DiskTemp>();
                // Skips silently when no DiskTemp instance is available.
                if (dt != null)
                {
                    dt.Start();
                }
            }
        }

        /// <summary>
        /// 响应系统事件
        /// </summary>
        private void ReveiveSystemevent(EventPublishXME obj)
        {
            if (obj.EventTarget == "SystemEvent")
            {
                // Only the time-change message is acted on; other system events are ignored.
                if (obj.Msg == WM_TIMECHANGE)
                {
                    DiskTemp dt = AppCore.ApplicationService.GetInstanceOf<DiskTemp>();
                    if (dt != null)
                    {
                        dt.DeleteRepeatData();
                    }
                }
            }
        }
    }
}
