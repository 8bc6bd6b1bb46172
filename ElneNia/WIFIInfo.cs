/*
 * Monitors the machine's wireless connection through the Windows Native Wifi API and logs it to
 * daily tab-separated files. The constructor opens a client handle, records the current connection
 * once, registers WlanNotification for every notification source and starts a timer. Notifications
 * append state records, plus reason-code records for connection events, to in-memory lists, while
 * each timer tick refreshes channel, frequency and radio type and appends a periodic record. These
 * lists are shared between native callback threads, timer threads and callers of SaveData and
 * DeleteRepeatData, so each list has its own lock and each output file its own lock. SaveData
 * writes the lists out and removes what it wrote, and DeleteRepeatData trims lists and files
 * against the current second.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;

namespace ElneNia
{
    /// <summary>
    /// Exported to the composition container both as itself and as IPlugin; the Shared policy makes
    /// the container hand out one instance, so the lists, the native handle and the timer exist
    /// once per container.
    /// </summary>
    [Export(typeof(ElneNia))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IPlugin))]
    internal class ElneNia : IPlugin
    {
        /// <summary>
        /// Keeps the callback delegate reachable for as long as this object lives; native code
        /// holds only a function pointer, and a delegate with no managed reference could be
        /// collected while notifications still arrive.
        /// </summary>
        private NativeWiFiAPI.WlanNotificationCallbackDelegate CallBackDelegate;
        /// <summary>
        /// WIFI CtlのハンドルをしまっておくIntPtrです
        /// </summary>
        private IntPtr _wlanHandle = IntPtr.Zero;
        /// <summary>
        /// タイマー
        /// </summary>
        Timer _timer;
        /// <summary>
        /// 見守り対象WIFIを格納するList
        /// </summary>
        List<WIFIInfoE> _WIFIInfoListE = new List<WIFIInfoE>();

        /// <summary>
        /// Periodic records built on the timer path by SaveWlanDataP, guarded by _lockInfoP.
        /// </summary>
        List<WIFIInfoP> _WIFIInfoListP = new List<WIFIInfoP>();

        /// <summary>
        /// Reason-code records from connection notifications, built by SaveErrorData and guarded by
        /// _lockError.
        /// </summary>
        List<ErrorInfo> _errorList = new List<ErrorInfo>();

        /// <summary>
        /// The three list locks are held only to add, copy, remove or replace list contents, and
        /// are not held while a file is being written, so notification threads wait only briefly.
        /// </summary>
        private object _lockInfoE = new object();
        private object _lockInfoP = new object();
        private object _lockError = new object();
        /// <summary>
        /// Serializes GetWlanAttributes, which is entered from the constructor, the timer thread
        /// and the notification callback, so two queries do not interleave their writes to the
        /// shared attribute fields below.
        /// </summary>
        private object _lockFunction = new object();

        /// <summary>
        /// Set only when WlanOpenHandle returned 0 and a non-zero handle; while false,
        /// GetWlanAttributes returns false without querying anything.
        /// </summary>
        private bool _bIsInit;
        /// <summary>
        /// Last queried connection attributes; SaveWlanDataE, SaveWlanDataP and SaveErrorData read
        /// BSSID, security and signal from here, and the first and last skip their record while the
        /// profile name is still null.
        /// </summary>
        private NativeWiFiAPI.WLAN_CONNECTION_ATTRIBUTES _wlanAttributes;
        /// <summary>
        /// Channel, center frequency in MHz and PHY type are filled only by GetWlanAttributes with
        /// a non-zero type and are read by SaveWlanDataP.
        /// </summary>
        private uint _wlanChannel;
        private uint _centerFrequency;
        private NativeWiFiAPI.DOT11_PHY_TYPE _phyType;

        /// <summary>
        /// One lock per output file prefix (WState, WSignal, WError), shared by that file's writer
        /// and DeleteRepeatData, so within this class a save and a cleanup never touch the same
        /// prefix at once.
        /// </summary>
        private object _lockWFile = new object();
        private object _lockWSFile = new object();
        private object _lockWErrorFile = new object();

        /// <summary>
        /// コンストラクタ
        /// ライブラリのインスタンス化
        /// WIFI CtlのハンドルをオープンしてハンドルのIntPtrを_wlanHandleに設定
        /// _wlanHandle != IntPtr.Zero であれば初期化成功
        /// </summary>
        public ElneNia()
        {
            // Version 2 is passed as the requested client version; the opened handle is written
            // into _wlanHandle by reference.
            uint clientVersion = 0;
            uint funRst = NativeWiFiAPI.WlanOpenHandle(2, IntPtr.Zero, out clientVersion, ref _wlanHandle);
            // Both a zero return code and a non-zero handle are required before the instance
            // counts as initialized.
            if (funRst == 0 && IntPtr.Zero != _wlanHandle)
            {
                _bIsInit = true;
            }

            // Takes one snapshot of the current connection at startup and logs it as connected, so
            // the state file begins with the existing connection before any notification arrives;
            // nothing is logged if no profile name was captured.
            if (GetWlanAttributes())
            {
                SaveWlanDataE(NativeWiFiAPI.WlanState.wlan_state_connected);
            }

            // The delegate is created and stored in the field before registration, so the instance
            // handed to native code is the one this object keeps alive.
            CallBackDelegate = new NativeWiFiAPI.WlanNotificationCallbackDelegate(WlanNotification);
            // Subscribes to every notification source; WlanNotification itself decides which
            // sources and codes to record.
            NativeWiFiAPI.WlanRegisterNotification(_wlanHandle, NativeWiFiAPI.WLAN_NOTIFICATION_SOURCE.WLAN_NOTIFICATION_SOURCE_ALL, false, 
                CallBackDelegate, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);                    

            // The periodic timer starts last, after the handle, the initial snapshot and the
            // callback are in place.
            Start();
        }

        /// <summary>
        /// デストラクタ
        /// ElneNiaが解放された時点でハンドルをクローズ
        /// </summary>
        ~ElneNia()
        {
            // Closes the native handle when the object is finalized; resetting the field to zero
            // keeps a later pass from closing it again.
            if (IntPtr.Zero != _wlanHandle)
            {
                NativeWiFiAPI.WlanCloseHandle(_wlanHandle, IntPtr.Zero);
                _wlanHandle = IntPtr.Zero;
            }
        }

        #region Function

        /// <summary>
        /// SSID、BSSIDなどのWlan Attributesを取得
        /// チャンネル、チャンネル周波数、phyTypeなどのWlan情報を取得
        /// _wlanAttributes、_wlanChannel、_centerFrequency、_phyTypeに設定
        /// </summary>
        /// <param name="type">取得Wlan情報のタイプ　0:Wlan Attributesのみ 1:すべてのWlan情報</param>
        /// <returns>true = 成功 false = 失敗</returns>
        public bool GetWlanAttributes(int type = 0)
        {
            // The whole query, including all native buffer handling, runs under _lockFunction.
            lock (_lockFunction)
            {
                try
                {
                    // Without an open handle the method reports failure and leaves every stored
                    // field unchanged.
                    if (!_bIsInit)
                    {
                        return false;
                    }

                    IntPtr ifListPtr = IntPtr.Zero;
                    uint dataSize = 0;
                    IntPtr attribEntryPtr = IntPtr.Zero;
                    IntPtr channelPtr = IntPtr.Zero;
                    IntPtr bssListPtr = IntPtr.Zero;
                    NativeWiFiAPI.WLAN_INTERFACE_INFO iface = new NativeWiFiAPI.WLAN_INTERFACE_INFO();

                    // WlanEnumInterfaces allocates the interface list in native memory, which is
                    // why ifListPtr is later passed to WlanFreeMemory.
                    if (0 != NativeWiFiAPI.WlanEnumInterfaces(_wlanHandle, IntPtr.Zero, ref ifListPtr))
                    {
                        return false;
                    }

                    var interfaceList = new NativeWiFiAPI.WLAN_INTERFACE_INFO_LIST(ifListPtr);

                    // With no wireless interface there is nothing to query, so the call reports
                    // failure.
                    if (interfaceList.dwNumberofItems < 1)
                    {
                        return false;
                    }

                    // Each interface overwrites the same fields, so with several adapters the
                    // stored values are those of the last interface in the list.
                    for (int i = 0; i < interfaceList.dwNumberofItems; i++)
                    {
                        iface = interfaceList.InterfaceInfo[i];

                        // Asks for the current connection of this interface; if the query fails
                        // the interface list is freed and the whole call returns false.
                        if (0 != NativeWiFiAPI.WlanQueryInterface(_wlanHandle, ref iface.InterfaceGuid, NativeWiFiAPI.WLAN_INTF_OPCODE.wlan_intf_opcode_current_connection, IntPtr.Zero, out dataSize, ref attribEntryPtr, IntPtr.Zero))
                        {
                            NativeWiFiAPI.WlanFreeMemory(ifListPtr);
                            return false;
                        }
                        // The parsed attributes become the source for every record built after
                        // this call.
                        _wlanAttributes = new NativeWiFiAPI.WLAN_CONNECTION_ATTRIBUTES(attribEntryPtr);

                        // Type 0, used at startup and on connection completion, stops after the
                        // attributes; any other value also loads channel, PHY type and center
                        // frequency for the periodic record.
                        if (type != 0)
                        {
                            if (0 != NativeWiFiAPI.WlanQueryInterface(_wlanHandle, ref iface.InterfaceGuid, 
                                NativeWiFiAPI.WLAN_INTF_OPCODE.wlan_intf_opcode_channel_number, IntPtr.Zero, out dataSize, ref channelPtr, IntPtr.Zero))
                            {
                                // On failure the channel is reset to 0 and false is returned, so
                                // the timer callback adds no periodic record for this tick.
                                _wlanChannel = 0;
                                return false;
                            }
                            // The channel opcode returns a single 32-bit value at channelPtr, read
                            // directly and cast to uint.
                            _wlanChannel = (uint)Marshal.ReadInt32(channelPtr);

                            // Rebuilds the connected SSID as a DOT11_SSID_STRING; only the first
                            // uSSIDLength bytes are decoded as ASCII, so bytes past the reported
                            // length are excluded.
                            NativeWiFiAPI.DOT11_SSID_STRING ssid = new NativeWiFiAPI.DOT11_SSID_STRING();
                            ssid.uSSIDLength = _wlanAttributes.wlanAssociationAttributes.dot11Ssid.uSSIDLength;
                            ssid.ucSSID = Encoding.ASCII.GetString(_wlanAttributes.wlanAssociationAttributes.dot11Ssid.ucSSID, 0, (int)ssid.uSSIDLength);
                            var sz = Marshal.SizeOf(ssid);
                            // The struct is marshaled into CoTaskMem memory because
                            // WlanGetNetworkBssList takes the SSID by pointer; the block is
                            // released with FreeCoTaskMem once the list has been read.
                            var ptrSSID = Marshal.AllocCoTaskMem(Marshal.SizeOf(ssid));
                            Marshal.StructureToPtr(ssid, ptrSSID, false);

                            // Filters the BSS list by the connected SSID, BSS type and security
                            // flag so the returned entries describe the current network.
                            if (0 != NativeWiFiAPI.WlanGetNetworkBssList(_wlanHandle, ref iface.InterfaceGuid,
                                ptrSSID, _wlanAttributes.wlanAssociationAttributes.dot11BssType,
                                _wlanAttributes.wlanSecurityAttributes.bSecurityEnabled, IntPtr.Zero, ref bssListPtr))
                            {
                                // When the BSS list cannot be fetched, the PHY type becomes
                                // unknown and the frequency 0, and false is returned.
                                _phyType = NativeWiFiAPI.DOT11_PHY_TYPE.dot11_phy_type_unknown;
                                _centerFrequency = 0;
                                return false;
                            }
                            var bssList = new NativeWiFiAPI.WLAN_BSS_LIST(bssListPtr);
                            // Only the first entry is used; with an empty list the previous PHY
                            // type and frequency stay in place.
                            if (bssList.dwNumberOfItems > 0)
                            {
                                _phyType = bssList.wlanBssEntries[0].dot11BssPhyType;
                                // For example, an entry of 2412000 gives 2412, and any remainder
                                // below 1000 is dropped by integer division.
                                _centerFrequency = bssList.wlanBssEntries[0].ulChCenterFrequency / 1000; //devide by 1000 to convert from kHz to Mhz
                            }

                            Marshal.FreeCoTaskMem(ptrSSID);
                        }
                    }

                    // マネージドメモリからアンマネージドメモリが呼ばれる場合は、このタイミングで解放する
                    if (IntPtr.Zero != attribEntryPtr)
                    {
                        NativeWiFiAPI.WlanFreeMemory(attribEntryPtr);
                        attribEntryPtr = IntPtr.Zero;
                    }

                    // Each buffer is freed only if the API filled it, and the pointer is cleared
                    // right after release.
                    if (IntPtr.Zero != channelPtr)
                    {
                        NativeWiFiAPI.WlanFreeMemory(channelPtr);
                        channelPtr = IntPtr.Zero;
                    }

                    if (IntPtr.Zero != ifListPtr)
                    {
                        NativeWiFiAPI.WlanFreeMemory(ifListPtr);
                        ifListPtr = IntPtr.Zero;
                    }
                    if (IntPtr.Zero != bssListPtr)
                    {
                        NativeWiFiAPI.WlanFreeMemory(bssListPtr);
                        bssListPtr = IntPtr.Zero;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Reached after a completed query and also after any exception, because the catch
            // block above only absorbs the exception and falls through to here.
            return true;
        }
        /// <summary>
        /// 見守り対象WIFI情報をファイルへ出力
        /// </summary>
        /// <param name="shutdown">シャットダウンを行うかどうかのフラグ</param>
        public void SaveData(bool shutdown = false)
        {
            // Writes the state, periodic and error files in turn; each writer takes its own file
            // lock and returns early when its list is empty.
            SaveWIFIInfoEInFile();
            SaveWIFIInfoPInFile();
            SaveErrorInfoInFile();
        }

        /// <summary>
        /// 見守り対象のWIFIが取得できた場合はListに値を格納
        /// </summary>
        /// <param name="state">SSIDのState</param>
        private void SaveWlanDataE(NativeWiFiAPI.WlanState state = NativeWiFiAPI.WlanState.wlan_state_connected)
        {
            // 接続が切れた時点で呼ばれた場合は_wlanAttributesは設定されない

            if (_wlanAttributes.strProfileName != null)
            {
                // Builds one state record from the attributes stored by the last query, so its
                // BSSID and signal describe that query rather than the moment of the notification.
                WIFIInfoE wifiInfo = new WIFIInfoE();
                DateTime basedt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Seconds since the Unix epoch: a tick is 100 ns, so dividing by TicksPerSecond
                // (10,000,000) truncates, and 1.9 s after the epoch (19,000,000 ticks) becomes 1.
                wifiInfo.TimeStamp = (DateTime.UtcNow - basedt).Ticks / TimeSpan.TicksPerSecond;
                // The state is the value chosen by the caller, stored as its enum number.
                wifiInfo.State = (int)state;
                string bssid = string.Empty;
                // Formats the six BSSID bytes as lowercase two-digit hex joined by colons with no
                // colon after the sixth; bytes 00 1A 2B 3C 4D 5E give 00:1a:2b:3c:4d:5e.
                for (int i = 0; i < 6; i++)
                {
                    int cValue = _wlanAttributes.wlanAssociationAttributes.dot11Bssid[i];
                    if (i == 5)
                    {
                        bssid = bssid + cValue.ToString("x2");
                    }
                    else
                    {
                        bssid = bssid + cValue.ToString("x2") + ":";
                    }
                }
                wifiInfo.BSSID = bssid;

                // bool -> Char
                if (_wlanAttributes.wlanSecurityAttributes.bSecurityEnabled)
                {
                    // Security is stored as the single letter t or f, which is what the file rows
                    // contain.
                    wifiInfo.SecurityEnabled = "t";
                }
                else
                {
                    wifiInfo.SecurityEnabled = "f";
                }

                // Authentication and cipher are kept as raw enum numbers, not names.
                wifiInfo.Authentication = (int)_wlanAttributes.wlanSecurityAttributes.dot11AuthAlgorithm;
                wifiInfo.Cipher = (int)_wlanAttributes.wlanSecurityAttributes.dot11CipherAlgorithm;
                wifiInfo.Signal = _wlanAttributes.wlanAssociationAttributes.wlanSignalQuality;

                // Only the append is locked; the record is built outside the lock.
                lock (_lockInfoE)
                {
                    _WIFIInfoListE.Add(wifiInfo);
                }
            }
        }
        /// <summary>
        /// 見守り対象のWIFIが取得できた場合はListに値を格納
        /// </summary>
        private void SaveWlanDataP()
        {
            // Builds the periodic record from the fields stored by GetWlanAttributes(1); it is
            // called only from the timer callback after that query succeeded.
            WIFIInfoP wifiInfo = new WIFIInfoP();
            DateTime basedt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            wifiInfo.TimeStamp = (DateTime.UtcNow - basedt).Ticks / TimeSpan.TicksPerSecond;
            // Maps known PHY types to 802.11 letters (DSSS b, OFDM a, ERP g, HT n, VHT ac); any
            // other type, including unknown, is written as its numeric enum value.
            switch (_phyType)
            {
                case NativeWiFiAPI.DOT11_PHY_TYPE.dot11_phy_type_dsss:
                    wifiInfo.RadioType = "b";
                    break;
                case NativeWiFiAPI.DOT11_PHY_TYPE.dot11_phy_type_ofdm:
                    wifiInfo.RadioType = "a";
                    break;
                case NativeWiFiAPI.DOT11_PHY_TYPE.dot11_phy_type_erp:
                    wifiInfo.RadioType = "g";
                    break;
                case NativeWiFiAPI.DOT11_PHY_TYPE.dot11_phy_type_ht:
                    wifiInfo.RadioType = "n";
                    break;
                case NativeWiFiAPI.DOT11_PHY_TYPE.dot11_phy_type_vht:
                    wifiInfo.RadioType = "ac";
                    break;
                default:
                    wifiInfo.RadioType = ((int)_phyType).ToString();
                    break;
            }
            // Channel and frequency are whatever the last full query stored; the frequency is
            // already in MHz.
            wifiInfo.Channel = _wlanChannel;
            wifiInfo.ChannelFrequencies = _centerFrequency;

            // bool -> Char
            if (_wlanAttributes.wlanSecurityAttributes.bSecurityEnabled)
            {
                wifiInfo.SecurityEnabled = "t";
            }
            else
            {
                wifiInfo.SecurityEnabled = "f";
            }

            wifiInfo.Authentication = (int)_wlanAttributes.wlanSecurityAttributes.dot11AuthAlgorithm;
            wifiInfo.Cipher = (int)_wlanAttributes.wlanSecurityAttributes.dot11CipherAlgorithm;
            wifiInfo.Signal = _wlanAttributes.wlanAssociationAttributes.wlanSignalQuality;

            lock (_lockInfoP)
            {
                _WIFIInfoListP.Add(wifiInfo);
            }

        }

        /// <summary>
        /// Wifiの状態変更時やWlanScanが終わった場合に呼ばれるイベントハンドラ
        /// </summary>
        private void WlanNotification(ref NativeWiFiAPI.WLAN_NOTIFICATION_DATA wlanNotifData, IntPtr p)
        {
            // Runs on a native callback thread; each handled ACM code records one state entry, and
            // the connection-start, connection-complete, disconnected and attempt-failed codes
            // also record a reason code when a payload is attached.
            if (wlanNotifData.notificationSource == NativeWiFiAPI.WLAN_NOTIFICATION_SOURCE.WLAN_NOTIFICATION_SOURCE_ACM)
            {
                NativeWiFiAPI.WLAN_CONNECTION_NOTIFICATION_DATA connectionData;
                NativeWiFiAPI.WlanState target = NativeWiFiAPI.WlanState.wlan_state_unknown;

                switch ((NativeWiFiAPI.WLAN_NOTIFICATION_ACM)wlanNotifData.notificationCode)
                {
                    // Scan failure, filter-list change and interface arrival are acknowledged
                    // without recording anything.
                    case NativeWiFiAPI.WLAN_NOTIFICATION_ACM.wlan_notification_acm_scan_fail:
                        break;
                    case NativeWiFiAPI.WLAN_NOTIFICATION_ACM.wlan_notification_acm_filter_list_change:
                        break;
                    case NativeWiFiAPI.WLAN_NOTIFICATION_ACM.wlan_notification_acm_interface_arrival:
                        break;
                    // For connection events the reason code comes from the notification payload,
                    // which may be absent, hence the pointer check before it is parsed.
                    case NativeWiFiAPI.WLAN_NOTIFICATION_ACM.wlan_notification_acm_connection_start:
                        target = NativeWiFiAPI.WlanState.wlan_state_connecting;
                        if (wlanNotifData.pData != IntPtr.Zero)  // null check
                        {
                            connectionData = new NativeWiFiAPI.WLAN_CONNECTION_NOTIFICATION_DATA(wlanNotifData.pData);
                            SaveErrorData(connectionData.wlanReasonCode.ToString(), target);
                        }
                        SaveWlanDataE(target);
                        break;
                    case NativeWiFiAPI.WLAN_NOTIFICATION_ACM.wlan_notification_acm_connection_complete:
                        target = NativeWiFiAPI.WlanState.wlan_state_connected;
                        if (wlanNotifData.pData != IntPtr.Zero)  // null check
                        {
                            connectionData = new NativeWiFiAPI.WLAN_CONNECTION_NOTIFICATION_DATA(wlanNotifData.pData);
                            SaveErrorData(connectionData.wlanReasonCode.ToString(), target);
                        }
                        // Attributes are refreshed before the state record so it carries the new
                        // network's BSSID, while the reason-code record above was built from the
                        // attributes stored before this refresh.
                        GetWlanAttributes();
                        SaveWlanDataE(target);
                        break;
                    // Disconnecting carries no reason code here, so only the state is logged with
                    // the attributes still held.
                    case NativeWiFiAPI.WLAN_NOTIFICATION_ACM.wlan_notification_acm_disconnecting:
                        target = NativeWiFiAPI.WlanState.wlan_state_disconnecting;
                        SaveWlanDataE(target);
                        break;
                    case NativeWiFiAPI.WLAN_NOTIFICATION_ACM.wlan_notification_acm_disconnected:
                        target = NativeWiFiAPI.WlanState.wlan_state_disconnected;
                        if (wlanNotifData.pData != IntPtr.Zero)  // null check
                        {
                            connectionData = new NativeWiFiAPI.WLAN_CONNECTION_NOTIFICATION_DATA(wlanNotifData.pData);
                            SaveErrorData(connectionData.wlanReasonCode.ToString(), target);
                        }
                        SaveWlanDataE(target);
                        break;
                    // Interface removal is logged as disabled; scan completion below is logged as
                    // scanning.
                    case NativeWiFiAPI.WLAN_NOTIFICATION_ACM.wlan_notification_acm_interface_removal:
                        target = NativeWiFiAPI.WlanState.wlan_state_disabled;
                        SaveWlanDataE(target);
                        break;
                    case NativeWiFiAPI.WLAN_NOTIFICATION_ACM.wlan_notification_acm_scan_complete:
                        target = NativeWiFiAPI.WlanState.wlan_state_scanning;
                        SaveWlanDataE(target);
                        break;
                    case NativeWiFiAPI.WLAN_NOTIFICATION_ACM.wlan_notification_acm_connection_attempt_fail:
                        target = NativeWiFiAPI.WlanState.wlan_state_failed;
                        if (wlanNotifData.pData != IntPtr.Zero)  // null check
                        {
                            connectionData = new NativeWiFiAPI.WLAN_CONNECTION_NOTIFICATION_DATA(wlanNotifData.pData);
                            SaveErrorData(connectionData.wlanReasonCode.ToString(), target);
                        }
                        SaveWlanDataE(target);
                        break;
                    default:
                        break;
                }
            }
            else if (wlanNotifData.notificationSource == NativeWiFiAPI.WLAN_NOTIFICATION_SOURCE.WLAN_NOTIFICATION_SOURCE_MSM)
            {
                // Only this one code from the MSM source is handled; every other MSM code is
                // ignored.
                if (wlanNotifData.notificationCode == 3) //wlan_notification_msm_authenticating
                {
                    SaveWlanDataE(NativeWiFiAPI.WlanState.wlan_state_authenticating);
                }
            }
            else if (wlanNotifData.notificationSource == NativeWiFiAPI.WLAN_NOTIFICATION_SOURCE.WLAN_NOTIFICATION_SOURCE_NONE)
            {
                // A notification with source NONE is logged as an unknown state; sources other
                // than ACM, MSM and NONE are ignored.
                SaveWlanDataE(NativeWiFiAPI.WlanState.wlan_state_unknown);
            }
        }

        private void Start()
        {
            // Reads the timer period in milliseconds from the configuration key WSignalInterval,
            // with 60000 passed as the fallback.
            ParseConfig iniFile = new ParseConfig();
            // WSignalInterval : 何ミリ秒ごとに接続しているSSIDの情報を取得するか
            int iTimeoutMsec = 60000;
            iTimeoutMsec = iniFile.GetConfigInterval("WSignalInterval", iTimeoutMsec);
            TimerCallback callbackAPI = GetWIFIInfoPInList;

            // First tick after 40000 ms, then every iTimeoutMsec; holding the timer in _timer
            // keeps it referenced while the plugin lives.
            _timer = new Timer(callbackAPI, null, 40000, iTimeoutMsec);
        }

        /// <summary>
        /// Timer callback on a thread-pool thread; a periodic record is added only when the full
        /// query, including channel and BSS list, succeeded, so a disconnected adapter produces no
        /// signal rows.
        /// </summary>
        private void GetWIFIInfoPInList(Object statrInfo)
        {
            if (GetWlanAttributes(1))
            {
                SaveWlanDataP();
            }
        }

        /// <summary>
        /// 見守り対象Errorをファイルへ出力する。
        /// </summary>
        private void SaveErrorInfoInFile()
        {
            // Holds the WError file lock for the whole write, which also keeps DeleteRepeatData
            // from cleaning that prefix meanwhile.
            lock (_lockWErrorFile)
            {
                if (_errorList.Count == 0)
                {
                    return;
                }

                // The file name carries the current UTC day as yyyyMMdd, so records move to a new
                // file when the UTC day changes.
                string fileName = "WError" + DateTime.UtcNow.ToString("yyyyMMdd") + ".dat";
                string fileFullPath = CommonFunction.GetDataFolder();
                fileFullPath = System.IO.Path.Combine(fileFullPath, fileName);

                bool fileExist = false;
                if (System.IO.File.Exists(fileFullPath))
                {
                    fileExist = true;
                }

                StringBuilder sb = new StringBuilder();
                // The column header is added only when the day's file does not exist yet, so later
                // appends do not repeat it.
                if (!fileExist)
                {
                    sb.Append("timeStamp\tstate\treasonCode\thashedBssid\r\n");
                }

                List<ErrorInfo> written;
                lock (_lockError)
                {
                    // Works on a copy so notifications can keep appending to the list while the
                    // text is built and written.
                    written = new List<ErrorInfo>(_errorList);
                }
                foreach (ErrorInfo info in written)
                {
                    sb.Append(info.TimeStamp.ToString()).Append("\t");
                    sb.Append(info.State.ToString()).Append("\t");
                    sb.Append(info.ReasonCode).Append("\t");
                    // The BSSID passes through HashSrl.GetHashedSerial before it is written,
                    // matching the hashedBssid column of the header.
                    sb.Append(Utilities.HashSrl.GetHashedSerial(info.Bssid, null));
                    sb.Append("\r\n");
                }


                AntiTamper antiTamper = new AntiTamper();
                // All rows of this save go to the file in a single UpdateLogFile call.
                antiTamper.UpdateLogFile(fileFullPath, sb.ToString(), true);

                // ログファイルの削除と確認
                CommonFunction.DeleteFiles("WError", 30);
                CommonFunction.CheckFilesSize("WError", 10);

                // RemoveAll with written.Contains matches by reference, since ErrorInfo has no
                // equality override, so records added during the write, even with identical
                // values, stay for the next save.
                lock (_lockError)
                {
                    // Written entries are removed only after the write and pruning calls have returned.
                    _errorList.RemoveAll(written.Contains);
                }
            }
        }

        /// <summary>
        /// 見守り対象WIFIをファイルへ出力する。
        /// </summary>
        private void SaveWIFIInfoEInFile()
        {
            // Same snapshot, write, prune and remove sequence as the error writer, applied to
            // state records and the WState file.
            lock (_lockWFile)
            {
                if (_WIFIInfoListE.Count <= 0)
                {
                    return;
                }

                string fileName = "WState" + DateTime.UtcNow.ToString("yyyyMMdd") + ".dat";
                string fileFullPath = CommonFunction.GetDataFolder();
                fileFullPath = System.IO.Path.Combine(fileFullPath, fileName);

                bool fileExist = false;
                if (System.IO.File.Exists(fileFullPath))
                {
                    fileExist = true;
                }

                StringBuilder sb = new StringBuilder();
                if (!fileExist)
                {
                    // The header's seven columns must stay in the same order as the appends in the
                    // loop below.
                    sb.Append("timeStamp\tstate\thashedBssid\tsecurityEnabled\tauthentication\tcipher\tsignal\r\n");
                }

                List<WIFIInfoE> written;
                lock (_lockInfoE)
                {
                    written = new List<WIFIInfoE>(_WIFIInfoListE);
                }
                foreach (WIFIInfoE info in written)
                {
                    sb.Append(info.TimeStamp.ToString()).Append("\t");
                    sb.Append(info.State.ToString()).Append("\t");
                    sb.Append(Utilities.HashSrl.GetHashedSerial(info.BSSID, null)).Append("\t");
                    sb.Append(info.SecurityEnabled).Append("\t");
                    sb.Append(info.Authentication.ToString()).Append("\t");
                    sb.Append(info.Cipher.ToString()).Append("\t");
                    sb.Append(info.Signal.ToString());
                    sb.Append("\r\n");
                }

                AntiTamper antiTamper = new AntiTamper();
                antiTamper.UpdateLogFile(fileFullPath, sb.ToString(), true);

                // ログファイルの削除と確認
                CommonFunction.DeleteFiles("WState", 30);
                CommonFunction.CheckFilesSize("WState", 10);

                lock (_lockInfoE)
                {
                    // Reference matching against the snapshot removes exactly the written records
                    // and keeps any added while the file was being written.
                    _WIFIInfoListE.RemoveAll(written.Contains);
                }
            }
        }

        /// <summary>
        /// 見守り対象WIFIをファイルへ出力する。
        /// </summary>
        private void SaveWIFIInfoPInFile()
        {
            // Writes periodic records to the WSignal file under its own lock; radio type is the
            // letter or number chosen in SaveWlanDataP.
            lock (_lockWSFile)
            {
                if (_WIFIInfoListP.Count <= 0)
                {
                    return;
                }

                string fileName = "WSignal" + DateTime.UtcNow.ToString("yyyyMMdd") + ".dat";
                string fileFullPath = CommonFunction.GetDataFolder();
                fileFullPath = System.IO.Path.Combine(fileFullPath, fileName);

                bool fileExist = false;
                if (System.IO.File.Exists(fileFullPath))
                {
                    fileExist = true;
                }

                StringBuilder sb = new StringBuilder();
                if (!fileExist)
                {
                    // The header's eight columns must stay in the same order as the appends in the
                    // loop below.
                    sb.Append("timeStamp\tradioType\tchannel\tchannelFrequencies\tsecurityEnabled\tauthentication\tcipher\tsignal\r\n");
                }

                List<WIFIInfoP> written;
                lock (_lockInfoP)
                {
                    written = new List<WIFIInfoP>(_WIFIInfoListP);
                }
                foreach (WIFIInfoP info in written)
                {
                    sb.Append(info.TimeStamp.ToString()).Append("\t");
                    sb.Append(info.RadioType).Append("\t");
                    sb.Append(info.Channel.ToString()).Append("\t");
                    sb.Append(info.ChannelFrequencies.ToString()).Append("\t");
                    sb.Append(info.SecurityEnabled).Append("\t");
                    sb.Append(info.Authentication.ToString()).Append("\t");
                    sb.Append(info.Cipher.ToString()).Append("\t");
                    sb.Append(info.Signal.ToString());
                    sb.Append("\r\n");
                }

                AntiTamper antiTamper = new AntiTamper();
                antiTamper.UpdateLogFile(fileFullPath, sb.ToString(), true);

                // ログファイルの削除と確認
                CommonFunction.DeleteFiles("WSignal", 30);
                CommonFunction.CheckFilesSize("WSignal", 10);

                lock (_lockInfoP)
                {
                    // As in the other writers, only the snapshot's records are removed.
                    _WIFIInfoListP.RemoveAll(written.Contains);
                }
            }
        }

        /// <summary>
        /// 切断エラー情報を保存する
        /// </summary>
        private void SaveErrorData(string reasonCode, NativeWiFiAPI.WlanState wlanState)
        {
            // Skipped when no connection attributes were captured; otherwise the BSSID is the one
            // stored at call time, which may belong to the previous connection.
            if (_wlanAttributes.strProfileName != null)
            {
                ErrorInfo info = new ErrorInfo();
                string bssid = string.Empty;
                // Uses the same lowercase, colon-separated BSSID format as SaveWlanDataE, so error
                // rows and state rows pass identical strings to the hash.
                for (int i = 0; i < 6; i++)
                {
                    int cValue = _wlanAttributes.wlanAssociationAttributes.dot11Bssid[i];
                    if (i == 5)
                    {
                        bssid = bssid + cValue.ToString("x2");
                    }
                    else
                    {
                        bssid = bssid + cValue.ToString("x2") + ":";
                    }
                }
                info.Bssid = bssid;

                DateTime basedt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                info.TimeStamp = (DateTime.UtcNow - basedt).Ticks / TimeSpan.TicksPerSecond;
                // The reason code arrives already converted to text from the notification payload.
                info.ReasonCode = reasonCode;
                info.State = (int)wlanState;

                lock (_lockError)
                {
                    _errorList.Add(info);
                }
            }
        }

        public void DeleteRepeatData()
        {
            // One captured instant supplies both the cutoff second and the time passed to the file
            // cleanup, so lists and files are trimmed against the same moment.
            DateTime now = DateTime.UtcNow;
            DateTime basedt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var cmpTimeStamp = (now - basedt).Ticks / TimeSpan.TicksPerSecond;

            lock (_lockInfoE)
            {
                // Keeps only records stamped strictly before the current second and replaces the
                // list with a new instance; with a cutoff of 1000, a record stamped 1000 is
                // dropped and one stamped 999 is kept.
                _WIFIInfoListE = _WIFIInfoListE.Where(i => i.TimeStamp < cmpTimeStamp).ToList();
            }

            lock (_lockInfoP)
            {
                _WIFIInfoListP = _WIFIInfoListP.Where(i => i.TimeStamp < cmpTimeStamp).ToList();
            }

            lock (_lockError)
            {
                _errorList = _errorList.Where(i => i.TimeStamp < cmpTimeStamp).ToList();
            }

            // Each file prefix is cleaned under the same lock its writer uses, so cleanup cannot
            // overlap a write to that file.
            lock (_lockWFile)
            {
                CommonFunction.DeleteFiles(now, "WState", cmpTimeStamp);
            }

            lock (_lockWSFile)
            {
                CommonFunction.DeleteFiles(now, "WSignal", cmpTimeStamp);
            }

            lock (_lockWErrorFile)
            {
                CommonFunction.DeleteFiles(now, "WError", cmpTimeStamp);
            }
        }

        #endregion
    } // ElneNia

    /// <summary>
    /// WIFI情報クラス
    /// WIFI接続状態時に格納する情報
    /// </summary>
    public class WIFIInfoE
    {
        #region Property

        /// <summary>
        /// 時間
        /// </summary>
        public long TimeStamp { get; set; }

        /// <summary>
        /// 状態
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// BSSID
        /// </summary>
        public string BSSID { get; set; }

        /// <summary>
        /// セキュリティ状態
        /// </summary>
        public string SecurityEnabled { get; set; }

        /// <summary>
        /// 認証アルゴリズム
        /// </summary>
        public int Authentication { get; set; }

        /// <summary>
        /// 暗号化アルゴリズム
        /// </summary>
        public int Cipher { get; set; }

        /// <summary>
        /// 接続品質
        /// </summary>
        public uint Signal { get; set; }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WIFIInfoE()
        {
            // Every field starts at zero or an empty string, so a record written before its text
            // fields are set yields empty columns rather than null.
            TimeStamp = 0;
            BSSID = string.Empty;
            State = 0;
            SecurityEnabled = string.Empty;
            Authentication = 0;
            Cipher = 0;
            Signal = 0;
        }
    } // WIFIInfoE

    /// <summary>
    /// WIFI情報クラス
    /// WIFI接続状態時に格納する情報
    /// </summary>
    public class WIFIInfoP
    {
        #region Property

        /// <summary>
        /// 時間
        /// </summary>
        public long TimeStamp { get; set; }

        /// <summary>
        /// RadioType
        /// </summary>
        public string RadioType { get; set; }

        /// <summary>
        /// Channel
        /// </summary>
        public uint Channel { get; set; }

        /// <summary>
        /// ChannelFrequencies
        /// </summary>
        public uint ChannelFrequencies { get; set; }

        /// <summary>
        /// セキュリティ状態
        /// </summary>
        public string SecurityEnabled { get; set; }

        /// <summary>
        /// 認証アルゴリズム
        /// </summary>
        public int Authentication { get; set; }

        /// <summary>
        /// 暗号化アルゴリズム
        /// </summary>
        public int Cipher { get; set; }

        /// <summary>
        /// 接続品質
        /// </summary>
        public uint Signal { get; set; }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WIFIInfoP()
        {
            // Same defaults as WIFIInfoE; Channel and ChannelFrequencies stay 0 until
            // SaveWlanDataP copies the last full query.
            TimeStamp = 0;
            RadioType = string.Empty;
            Channel = 0;
            ChannelFrequencies = 0;
            SecurityEnabled = string.Empty;
            Authentication = 0;
            Cipher = 0;
            Signal = 0;
        }
    } // WIFIInfoP



    /// <summary>
    /// エラー情報クラス
    /// </summary>
    public class ErrorInfo
    {
        #region Property

        /// <summary>
        /// 時間
        /// </summary>
        public long TimeStamp { get; set; }

        /// <summary>
        /// BSSID
        /// </summary>
        public string Bssid { get; set; }

        /// <summary>
        /// Reasoncode
        /// </summary>
        public string ReasonCode { get; set; }

        

        /// <summary>
        /// 状態
        /// </summary>
        public int State { get; set; }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ErrorInfo()
        {
            // Default values only; the class has no equality override, so removal in
            // SaveErrorInfoInFile matches instances by reference.
            TimeStamp = 0;
            Bssid = string.Empty;
            ReasonCode = string.Empty;
            State = 0;
        }
    } // ErrorInfo
}
