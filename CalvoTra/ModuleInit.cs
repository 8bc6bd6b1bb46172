namespace CalvoTra
{
    #region Import

    using System.ComponentModel.Composition;
    using System;
    using PELVOVANTmToolkit.App;
    using PELVOVANTmToolkit.PubSub;
    using PELVOVANTmToolkit.Plugins;
    using PELVOVANTmToolkit.Utility;

    #endregion Import

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    class ModuleInit : IModuleInit
    {
        /// <summary>
        /// Windows message sent when the system time changes.
        /// </summary>
        private const int WM_TIMECHANGE = 0x001E;
        #region IModuleInit Members

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="mainWindowHandle">主程式視窗的handle</param>
        public void Initialize(IntPtr mainWindowHandle)
        {
            // Mark as initialized to ensure we are only initialized once
            this.IsInitialized = true;

            CrossModuleCommunication<PluginLoadXME>.Subscribe(SignalPluginsLoaded, DispatchThread.UIThread);
            CrossModuleCommunication<EventPublishXME>.Subscribe(ReveiveSystemevent, DispatchThread.UIThread);

            // Registers the time-change message so it is forwarded as a system event to
            // ReveiveSystemevent.
            AppCore.SetMessageList(WM_TIMECHANGE);
        }

        /// <summary>
        /// 驗證模組內容
        /// </summary>
        /// <param name="validStr">驗證字串</param>
        /// <returns>模組內容結果傳回</returns>
        public string ValidateModule(string validStr)
        {
            AntiTamper antiT = new AntiTamper();
            string outStr = antiT.Encrypt(validStr);

            return outStr;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized
        {
            get;
            set;
        }

        #endregion

        #region declaration

        /// <summary>
        /// 收到插件載入完成通知後啟動紀錄
        /// </summary>
        /// <param name="obj">Transferred Entity</param>
        private void SignalPluginsLoaded(PluginLoadXME obj)
        {
            // Sampling starts only after both the initialized and loaded flags are set.
            if (obj.InitializedEvent && obj.LoadEvent)
            {
                MonDisk monTM = AppCore.ApplicationService.GetInstanceOf<MonDisk>();
                if (monTM != null)
                {
                    monTM.Start();
                }
            }
        }

        /// <summary>
        /// 收系統的變化通知Event
        /// </summary>
        /// <param name="obj">系統事件</param>
        private void ReveiveSystemevent(EventPublishXME obj)
        {
            // After a clock change, future-stamped samples and files are removed so logs do not
            // hold out-of-order times.
            if (obj.EventTarget == "SystemEvent" && obj.Msg == WM_TIMECHANGE)
            {
                MonDisk monTM = AppCore.ApplicationService.GetInstanceOf<MonDisk>();
                if (monTM != null)
                {
                    monTM.DeleteRepeatData();
                }
            }
        }

        #endregion
    }
}
