/*
 * Plugin that collects battery data when the host asks for battery info. IsSupport claims
 * ParameterEnum.BattInfo, and AggregateData then runs three steps: charge-level aggregation,
 * battery space data read through the BIOS wrapper and submitted with a hashed serial, and
 * smart-battery aggregation. Each step is isolated, so one failure does not skip the others. The
 * window handle it unregisters is the static mainHandle, which ModuleInit fills once plugins are
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


using VAIOKTToolkit;
using VAIOKTToolkit.Utilities;

using System.Windows;

using System.ComponentModel.Composition;

namespace TorleTor
{
    /// <summary>
    /// Exported to MEF as IKTPlugin with a shared creation policy, so the container hands out one
    /// instance.
    /// </summary>
    [Export(typeof(IKTPlugin))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BattSpaceDataInfo :
        IKTPlugin
    {
        private const string ASSEMBLYNAME = "TorleTor";
        private const string APPLICATIONID = "PELVOVAN Care K";

        /// <summary>
        /// Static so that ModuleInit can set it without a reference to the plugin instance; it
        /// stays IntPtr.Zero until SignalPluginsLoaded copies the handle.
        /// </summary>
        public static IntPtr mainHandle = IntPtr.Zero;

        public BattSpaceDataInfo() 
        {

        }

        /// <summary>
        /// Returns true and sets assebmlyName only for BattInfo; for any other parameter it returns
        /// false and leaves assebmlyName unchanged.
        /// </summary>
        public bool IsSupport(ParameterEnum parameter, ref string assebmlyName)
        {
            bool isSupport = false;

            if (parameter == ParameterEnum.BattInfo)
            {
                assebmlyName = ASSEMBLYNAME;
                isSupport = true;
            }

            return isSupport;
        }

        //collect data
        public void AggregateData(Action<string> callbackFunction)
        {
            try
            {
                // Aggregate RSOC data
                try
                {
                    BattRSOCAggr dataAggr = new BattRSOCAggr();
                    dataAggr.AggregateRSOCData();
                }
                catch { }

                try
                {
                    BravafenUtilsWrapper warpper = BravafenUtilsWrapper.Instance;
                    // Space data is read only when BIOS functions are supported and GetSerial23
                    // returns bytes, and both lists are submitted with the same hashed serial.
                    // UnRegWnd runs whenever BIOS functions are supported, even without a serial,
                    // using the handle ModuleInit stored.
                    if (warpper.IsSupportBIOSFuncTion())
                    {
                        byte[] src = warpper.GetSerial23();
                        if (src != null)
                        {
                            List<BattSpaceDataEntiry> spaceData = new List<BattSpaceDataEntiry>();
                            List<BattSpaceDataEntiry> spaceData1000To1006 = new List<BattSpaceDataEntiry>();
                            warpper.GetBattSpaceData(ref spaceData);
                            warpper.GetBattSpaceData1000To1006(ref spaceData1000To1006);
                            string VKGUID = Utilities.HashSrl.GetVKGUID();
                            // The serial bytes go with the GUID from GetVKGUID into
                            // GetHashedSerial, and only its result is submitted.
                            string hashedSerial = Utilities.HashSrl.GetHashedSerial(src, VKGUID);
                            LoadAndSubmittOutputData(spaceData, hashedSerial);
                            LoadAndSubmittOutputData(spaceData1000To1006, hashedSerial);
                        }

                        // 解除 WindowMessageRegist
                        warpper.UnRegWnd(mainHandle);
                    }
                }
                catch { }

                try
                {
                    SmartBattInfo info = new SmartBattInfo();
                    info.AggregateSmartBattData();
                }
                catch { }

            }
            catch
            { }
            finally
            {
                // Runs in finally, so the host callback is published even if a step throws.
                CommonFunc.PublishExecutedCommand(ASSEMBLYNAME, callbackFunction); 
            }
        }


        /// <summary>
        /// When RecordToVI is enabled, sends one five-field record per pair: message id, data type,
        /// hashed serial, address and value. Begin and end times are both the current UTC time,
        /// read when the method starts.
        /// </summary>
        private void LoadAndSubmittOutputData(List<BattSpaceDataEntiry> battSpaceDataInfo, string hashedSerial)
        {
            bool enableFlag = RecordToVI.IsEnable();

            if (enableFlag)
            {
                string messageId = "1.1.0";
                string dataType = "batterySpace";
                DateTime beginDt = DateTime.UtcNow;
                DateTime endDt = DateTime.UtcNow;
                DateTimeKind kind = DateTimeKind.Utc;

                for (int i = 0; i < battSpaceDataInfo.Count; i++)
                {
                    string[] dataList = { messageId, dataType, hashedSerial, battSpaceDataInfo[i].address.ToString(), battSpaceDataInfo[i].value.ToString() };
                    RecordToVI.RecordDataToVI(GenerateKey(), APPLICATIONID, dataList, beginDt, endDt, kind);
                }
            }

        }

        /// <summary>
        /// Same key derivation as BattRSOCAggr.GenerateKey: the filtered upper-case name, UUID and
        /// identifying number are MD5-hashed to 32 lowercase hex digits, or an empty string is
        /// returned on any exception.
        /// </summary>
        private string GenerateKey()
        {
            string handlErSid = string.Empty;
            try
            {
                StringBuilder sourceKey = new StringBuilder();
                CommonFunc myCommonFunc = new CommonFunc();
                string name = myCommonFunc.Name;
                string identifyingNumber = myCommonFunc.IdentifyingNumber;
                string uuid = myCommonFunc.UUID;

                name = CommonFunc.GetUpperString(name.ToUpperInvariant(), "[A-Z|0-9|\\-]");
                identifyingNumber = CommonFunc.GetUpperString(identifyingNumber.ToUpperInvariant(), "[0-9|\\-]");// 電腦serial Number
                uuid = CommonFunc.GetUpperString(uuid.ToUpperInvariant(), "[A-Z|0-9|\\-]");// UUID

                byte[] bhandlErSid = { 0x00 };
                sourceKey.Append(name).Append(uuid).Append(identifyingNumber);

                bhandlErSid = Encoding.ASCII.GetBytes(sourceKey.ToString());

                var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                bhandlErSid = md5.ComputeHash(bhandlErSid);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < bhandlErSid.Length; i++)
                {
                    sb.AppendFormat("{0:x2}", bhandlErSid[i]);
                }

                handlErSid = sb.ToString();
                md5.Clear();
                bhandlErSid = null;
            }
            catch { handlErSid = string.Empty; }

            return handlErSid;
        }



    }
}
