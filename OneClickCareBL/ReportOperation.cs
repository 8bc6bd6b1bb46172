/*
 * Builds an XML care report, keeps it up to date, and saves it as a numbered, encrypted file plus
 * an HTML view that is listed in an index file. CreateXML starts a rootNode document with a VC
 * child that holds the date, model, serial number, service tag, version, network and disk nodes.
 * ConstructBatteryReport, ConstructBCFReport, AddRecord_Click and IPAndHDDCheck then add, rebuild
 * or remove child nodes of that VC element, and SaveXML writes the result to disk. The battery
 * state words chosen while the report is built are kept in instance fields, so ExportBatteryState
 * records real values only after ConstructBatteryReport has run on the same instance. The
 * localization service is imported, and any method here that needs text fetches it from the
 * application service if it is still null.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Threading;
using WelbeLio.Localization;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.KeyUtilities;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;

namespace OneClickCareBL
{
    /// <summary>
    /// ファイルの作成処理、ファイルへの書き込み処理に関するクラスを提供します。
    /// </summary>
    internal class ReportOperation
    {
        /// <summary>
        /// 自BLの動的格納名を表現します。
        /// </summary>
        private const string CURRENT_BLNAME = "OneClickCare";

        /// <summary>
        /// English words that ExportBatteryState writes to the registry. They come from these
        /// constants and not from the localization service, so the registry text is the same in
        /// every UI language.
        /// </summary>
        private const string BATTERY_LIFE_EXCELLENT = "Excellent";
        private const string BATTERY_LIFE_GOOD = "Good";
        private const string BATTERY_LIFE_POOR = "Poor";
        private const string BATTERY_LIFE_CRITICAL = "Critical";
        private const string BATTERY_LIFE_NOT_AVAILABLE = "Not available";


        #region レジストリ値
        /// <summary>
        /// レジストリ値:ケアフォルダ内(%CAREFOLDER%¥COMMON¥Status)に作成している情報ファイルのキー値(サポートへのメール添付に使用しないと思われる項目1)
        /// </summary>
        private const string REGISTRYVALUE_OCCINFO_1 = "OCCinfo_1";

        /// <summary>
        /// レジストリ値:ケアフォルダ内(%CAREFOLDER%¥COMMON¥Status)に作成している情報ファイルのキー値(サポートへのメール添付に使用しないと思われる項目2)
        /// </summary>
        private const string REGISTRYVALUE_OCCINFO_2 = "OCCinfo_2";

        /// <summary>
        ///レジストリ値: レポート番号
        /// </summary>
        private const string REGISTRYVALUE_REPORTNUMBER = "ReportNumber";
        #endregion

        /// <summary>
        /// ローカライズ取得class
        /// </summary>
        [Import]
        ILocalizationService _localize;

        /// <summary>
        /// 共通機能（BL内共通関数を保持しているclass）
        /// </summary>
        private CommonFunction _commonFunction = new CommonFunction();

        /// <summary>
        /// バテリ状態を表現する状態変数
        /// </summary>
        private enum BatteryHealthState
        {
            /// <summary>
            /// Names battery states 0 to 4. The report code below works with BatterHealthStatusEnum
            /// values, not with this enum.
            /// </summary>
            Not_available = 0,

            Excellent = 1,

            Good = 2,

            Poor = 3,

            Critical = 4,
        }

        /// <summary>
        /// バテリ告知機能の状態リストを受取り、日英のバテリ状態に変換する処理中でバテリの格納情報を表現します。
        /// </summary>
        private enum BatteryInfoEnum
        {
            /// <summary>
            /// 内蔵バテリで表現します
            /// </summary>
            Internal,
            /// <summary>
            /// 外づけバテリで表現します
            /// </summary>
            External,
            /// <summary>
            /// バテリは単数で表現します
            /// </summary>
            Single
        }

        // モデル
        private string _modelName = string.Empty;
        // シリアルナンバー
        private string _serialNumber = string.Empty;
        //サービスタグ
        private string _stag = string.Empty;
        // MiteVelのバージョン
        private string _version = string.Empty;
        //IP情報
        private List<string> _IPList = new List<string>();


        /// <summary>
        /// レジストリ記録用の内蔵バテリ状態
        /// </summary>
        private string _internalbatteryHealthStatusforReg = string.Empty;

        /// <summary>
        /// レジストリ記録用のバテリ状態
        /// </summary>
        private string _batteryHealthStatusforReg = string.Empty;    
        
        
        /// <summary>
        /// Path of the report index file. SaveXML sets it from VCPathManager.HtmlIndexFilePath
        /// before it calls InitOCCRepListxml and UpdateHTMLIndex, and both of those read it.
        /// InitOCCRepListxml therefore depends on SaveXML having filled this field first.
        /// </summary>
        private string _OCCRepListFileName = string.Empty;

        /// <summary>
        /// 監査中のレポートナンバー
        /// </summary>
        private string _reportNum = string.Empty;

        /// <summary>
        /// 内蔵バテリーの存在
        /// </summary>
        private bool _internalBatteryExist = false;

        /// <summary>
        /// 外付けバテリーの存在
        /// </summary>
        private bool _externalBatteryExist = false;

        /// <summary>
        /// バテリ記録をレジストリに記録します
        /// </summary>
        public void ExportBatteryState()
        {
            // Returns at once unless the region value equals 4316, so nothing is written to the
            // registry in any other region.
            if ( 4316 != (int)VCCommonFunc.Instance.GetRegionEnumValue() ) return;

            string batteryStateInfo = string.Empty;
            // The battery count used below comes from the driver through the high-privilege
            // service, not from the list that ConstructBatteryReport parsed. The registry layout
            // therefore follows the driver's count.
            IHighPrivilegeCommonFunc func = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>() as IHighPrivilegeCommonFunc;

            int batteryCount = 0;
            func.GetBatteryDriverNum( ref batteryCount );
            // Any exception from the registry writes is swallowed by the empty catch below, so the
            // caller never sees a failed export.
            try
            {
                // An empty field means ConstructBatteryReport reset it and then found nothing to
                // put there. Examples are a two-device report with only an internal battery, or a
                // report whose result flag was false. Such slots are recorded as Not available,
                // and the field keeps that text after this call.
                if ( string.IsNullOrEmpty( this._internalbatteryHealthStatusforReg ) )
                {
                    this._internalbatteryHealthStatusforReg = BATTERY_LIFE_NOT_AVAILABLE;
                }
                if ( string.IsNullOrEmpty( this._batteryHealthStatusforReg ) )
                {
                    this._batteryHealthStatusforReg = BATTERY_LIFE_NOT_AVAILABLE;
                }
                // With one driver battery, the shared state goes to OCCinfo_1. With two, the
                // internal state goes to OCCinfo_1 and the shared state to OCCinfo_2. Any other
                // count writes nothing. Example: the driver reports 2 and the report found only an
                // internal Good battery, giving OCCinfo_1 = Good and OCCinfo_2 = Not available.
                if ( 1 == batteryCount )
                {
                    func.SetRegistryValue( REGISTRYVALUE_OCCINFO_1 , this._batteryHealthStatusforReg );
                }
                else if ( 2 == batteryCount )
                {
                    func.SetRegistryValue( REGISTRYVALUE_OCCINFO_1 , this._internalbatteryHealthStatusforReg );
                    func.SetRegistryValue( REGISTRYVALUE_OCCINFO_2 , this._batteryHealthStatusforReg );
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// [バテリ記録表示]を実施してバテリ報告書情報を作成します
        /// </summary>
        /// <param name="vc">vcxml information for report</param>
        /// <param name="xml">Report xml information</param>
        /// <param name="battInfoList">バテリ報告押下により取得したバテリ情報</param>
        /// <returns></returns>
        public void ConstructBatteryReport( ref XMLWrapper vc , ref XMLWrapper xml , List<string> battInfoList )
        {
            // 情報がない場合もお完結
            if ( ( null == battInfoList ) || ( battInfoList.Count < 5 ) )
            {
                // A null list, or one shorter than the five header entries, leaves the XML and the
                // stored battery states untouched. A later ExportBatteryState would then see the
                // values from an earlier call.
                return;
            }

            bool retVal = false; 
            // Header layout: [0] is the overall result flag, [1] and [2] are the two support
            // flags, [3] is the device count and [4] is the number of battery entries. Text that
            // cannot be parsed leaves false or 0, because TryParse writes the default value on
            // failure.
            bool.TryParse( battInfoList[0] , out retVal );

            bool deviceSupportBatterySimple = false; 
            bool.TryParse( battInfoList[1] , out deviceSupportBatterySimple );

            bool deviceSupportBatteryCareFunction = false; 
            bool.TryParse( battInfoList[2] , out deviceSupportBatteryCareFunction );

            int despCount = 0; //バテリの数
            int.TryParse( battInfoList[3] , out despCount );

            int batteryCount = 0; 
            int.TryParse( battInfoList[4] , out batteryCount );

            // Each battery adds a type entry and a status entry after the header. A batteryCount
            // of 2 therefore needs at least 5 + 2*2 = 9 entries (indices 5 to 8), and a shorter
            // list ends the method here with no changes. A negative count passes this check, and
            // the loop below then does not run.
            if (  battInfoList.Count < ( 5 + batteryCount * 2 ) )
            {
                return;
            }

            // The dictionary is keyed by battery type, so Add throws if the same type appears
            // twice in the list. Nothing in this method catches that, so the list must name each
            // type at most once.
            Dictionary<BatteryType , BatterHealthStatusEnum> batteryList = new Dictionary<BatteryType , BatterHealthStatusEnum>();

            for ( int i = 0 ; i < batteryCount ; i++ )
            {
                BatteryType type = 0;
                // Entry 5+2i is the type and 6+2i is its status; for i = 1 these are indices 7 and
                // 8. A value that TryParse cannot read becomes the enum's zero value.
                Enum.TryParse<BatteryType>( battInfoList[5 + i * 2]  , out type );

                BatterHealthStatusEnum status = 0;
                Enum.TryParse<BatterHealthStatusEnum>( battInfoList[6 + i * 2] , out status );

                batteryList.Add( type , status );
            }

            // The existence flags and the two registry strings are reset before the branches below
            // run. This keeps states from an earlier report out of this one.
            _externalBatteryExist = false;
            _internalBatteryExist = false;
            // Reuses the VC child of the report document and creates it if CreateXML has not run.
            // The ref parameter hands that node back to the caller.
            vc = xml.GetChildWithTag( "VC" );
            if ( null == vc )
            {
                vc = xml.NewChild( "VC" , string.Empty );
            }
            _batteryHealthStatusforReg = string.Empty;
            _internalbatteryHealthStatusforReg = string.Empty;
            // When the result flag is false, the else branch at the end removes both battery nodes
            // and adds none.
            if ( retVal )
            {
                int devCount = despCount;
                BatterHealthStatusEnum temp_internalbatteryStatus = 0;
                BatterHealthStatusEnum temp_externalbatteryHealthStatus = 0;
                BatterHealthStatusEnum currentHealthStatus = 0;
                int count = batteryList.Count;
                // With no battery entries, or a device count other than 1 or 2, no node is added
                // or removed and both registry strings stay empty.
                if ( count > 0 )
                {
                    // デバイス数１、単体デバイス
                    if ( devCount == 1 )
                    {
                        // 単体バッテリ
                        foreach ( KeyValuePair<BatteryType , BatterHealthStatusEnum> kp in batteryList )
                        {
                            //选取最后一块电池的健康状态
                            currentHealthStatus = kp.Value;
                        }

                        // 检查[BatteryHealth]存在性
                        if ( vc.FindChild2( "BatteryHealth" ) )
                        {
                            // 清除当前的[BatteryHealth]
                            vc.ClearCurrentChild( "VC" );
                            // 查找[VC]元素
                            vc.FindChild2( "VC" );
                        }

                        // For a single device, only the status of the last enumerated entry is
                        // kept, whatever its type, and it is written to one BatteryHealth node as
                        // Single. The find, clear, find-VC sequence above runs whenever FindChild2
                        // reports an existing BatteryHealth node, before the new node is made. The
                        // same sequence is used for every node this class rebuilds.
                        XMLWrapper item = vc.NewChild( "BatteryHealth" , string.Empty );
                        // 设置电池信息
                        this.AddBatteryInfoToXml( ref item , currentHealthStatus , BatteryInfoEnum.Single );
                    }
                    else if ( devCount == 2 )
                    {
                        // 双デバイス
                        foreach ( KeyValuePair<BatteryType , BatterHealthStatusEnum> kp in batteryList )
                        {
                            // 内部电池状态
                            if ( BatteryType.Internal == kp.Key )
                            {
                                // 内蔵电池状态
                                temp_internalbatteryStatus = kp.Value;
                                // Only the Internal and External types set the existence flags; in
                                // the two-device case, entries of any other type are ignored.
                                this._internalBatteryExist = true;
                            }

                            if ( kp.Key == BatteryType.External )
                            {
                                // 外部电池状态
                                temp_externalbatteryHealthStatus = kp.Value;
                                this._externalBatteryExist = true;
                            }
                        }

                        // 内蔵电池
                        if ( _internalBatteryExist )
                        {
                            // 检查[InternalBatteryHealth]存在性
                            if ( vc.FindChild2( "InternalBatteryHealth" ) )
                            {
                                // 清除当前的[InternalBatteryHealth]
                                vc.ClearCurrentChild( "VC" );
                                // 查找[VC]元素
                                vc.FindChild2( "VC" );
                            }
                            // The internal battery gets its own InternalBatteryHealth node at
                            // SortIndex 150. AddBatteryInfoToXml also fills
                            // _internalbatteryHealthStatusforReg from it.
                            XMLWrapper item = vc.NewChild( "InternalBatteryHealth" , string.Empty );
                            // 设置内蔵电池信息
                            this.AddBatteryInfoToXml( ref item , temp_internalbatteryStatus , BatteryInfoEnum.Internal );
                        }
                        // 外部
                        if ( this._externalBatteryExist )
                        {
                            // 检查[BatteryHealth]存在性
                            if ( vc.FindChild2( "BatteryHealth" ) )
                            {
                                // 清除当前的[BatteryHealth]
                                vc.ClearCurrentChild( "VC" );
                                // 查找[VC]元素
                                vc.FindChild2( "VC" );
                            }
                            // 设置外部電池
                            XMLWrapper item = vc.NewChild( "BatteryHealth" , string.Empty );
                            // The external battery becomes the BatteryHealth node at SortIndex
                            // 151, so it sorts after the internal one. Its state goes into
                            // _batteryHealthStatusforReg.
                            this.AddBatteryInfoToXml( ref item , temp_externalbatteryHealthStatus , BatteryInfoEnum.External );
                        }
                        else
                        {   // 如果没有外部电池
                            // 如果内蔵电池存在
                            if ( _internalBatteryExist )
                            {
                                // 检查[BatteryHealth]存在性
                                if ( vc.FindChild2( "BatteryHealth" ) )
                                {
                                    // 清除当前的[BatteryHealth]
                                    vc.ClearCurrentChild( "VC" );
                                    // 查找[VC]元素
                                    vc.FindChild2( "VC" );
                                }
                                // 显示未检测到的警告
                                if ( this._localize == null )
                                {
                                    // Fetches the localization service when the Import has not
                                    // supplied it. The same fallback appears in every method here
                                    // that reads localized text.
                                    this._localize = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>() as ILocalizationService;
                                }
                                // Only an internal battery was found. A BatteryHealth node still
                                // appears, with the 1a task text, an empty description and the 1n
                                // text as battery life, at SortIndex 150.
                                // _batteryHealthStatusforReg stays empty, so ExportBatteryState
                                // records that slot as Not available.
                                XMLWrapper item = vc.NewChild( "BatteryHealth" , string.Empty );
                                item.AddAttribute( "HelpTopic" , "BatteryHealth" );
                                item.AddAttribute( "Task" , (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.21_Report_1a" ) );
                                item.AddAttribute( "Description" , "" );
                                item.AddAttribute( "BatteryLife" , (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.21_Report_1n" ) );
                                item.AddAttribute( "SortIndex" , "150" );
                            }
                        }
                    }
                }
            }
            else
            {
                // 检查[BatteryHealth]存在性
                if ( vc.FindChild2( "BatteryHealth" ) )
                {
                    // 清除当前的[BatteryHealth]
                    vc.ClearCurrentChild( "VC" );
                    // 查找[VC]元素
                    vc.FindChild2( "VC" );
                }

                // 检查[InternalBatteryHealth]存在性
                if ( vc.FindChild2( "InternalBatteryHealth" ) )
                {
                    // 清除当前的[InternalBatteryHealth]
                    vc.ClearCurrentChild( "VC" );
                    // 查找[VC]元素
                    vc.FindChild2( "VC" );
                }
            }
        }

        /// <summary>
        /// バテリ状態を表現する文字列を用いて、バ平リの情報を表現するXMLにデータを格納します
        /// </summary>
        /// <param name="item">バテリ情報格納するためのXMLデータ表現用オブジェクト</param>
        /// <param name="battStatus">バテリの状態</param>
        /// <param name="batteryInfoEnum">バテリデバイスの情報</param>
        private void AddBatteryInfoToXml( ref XMLWrapper item , BatterHealthStatusEnum battStatus , BatteryInfoEnum batteryInfoEnum )
        {
            // body and bateryLife start empty. A status or battery kind that no case matches
            // therefore leaves those attributes empty rather than missing.
            string body = string.Empty;
            string bateryLife = string.Empty;
            string batteryName = string.Empty;

            if ( this._localize == null )
            {
                this._localize = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>() as ILocalizationService;
            }

            // 备用型电池状态告知机能：以4段阶段通知电池状态。(内蔵、外部共通)
            switch ( battStatus )
            {
                // Each of the four states picks a localized battery-life label and a description
                // chosen by battery kind. It then appends one advice line after "\n" and stores
                // the English word for the registry. Excellent and Good share the 10d advice key.
                case BatterHealthStatusEnum.Excellent:
                    bateryLife = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.21_Report_1o" );
                    switch ( batteryInfoEnum )
                    {
                        case BatteryInfoEnum.Internal:
                            body = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.00_Status_10c10" );
                            break;
                        case BatteryInfoEnum.External:
                            body = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.00_Status_10c12" );
                            break;
                        case BatteryInfoEnum.Single:
                            body = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.21_Report_1b" );
                            break;
                        default:
                            batteryName = string.Empty;
                            break;
                    }
                    body = body + "\n" + this._localize.GetLocalizedResource<string>( CURRENT_BLNAME , "05.00_Message_10d" );
                    // Internal sets only the internal registry field. External and Single share
                    // _batteryHealthStatusforReg, which ExportBatteryState uses for the
                    // single-battery slot and for the second slot.
                    if ( BatteryInfoEnum.Internal == batteryInfoEnum )
                    {
                        this._internalbatteryHealthStatusforReg = BATTERY_LIFE_EXCELLENT;
                    }
                    if ( ( batteryInfoEnum == BatteryInfoEnum.External ) || ( batteryInfoEnum == BatteryInfoEnum.Single ) )
                    {
                        this._batteryHealthStatusforReg = BATTERY_LIFE_EXCELLENT;
                    }
                    break;
                case BatterHealthStatusEnum.Good:
                    bateryLife = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.21_Report_1p" );
                    switch ( batteryInfoEnum )
                    {
                        case BatteryInfoEnum.Internal:
                            body = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.00_Status_10c11" );
                            break;
                        case BatteryInfoEnum.External:
                            body = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.00_Status_10c13" );
                            break;
                        case BatteryInfoEnum.Single:
                            body = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.21_Report_1s" );
                            break;
                        default:
                            batteryName = string.Empty;
                            break;
                    }
                    body = body + "\n" + this._localize.GetLocalizedResource<string>( CURRENT_BLNAME , "05.00_Message_10d" );
                    if ( BatteryInfoEnum.Internal == batteryInfoEnum )
                    {
                        this._internalbatteryHealthStatusforReg = BATTERY_LIFE_GOOD;
                    }
                    if ( ( batteryInfoEnum == BatteryInfoEnum.External ) || ( batteryInfoEnum == BatteryInfoEnum.Single ) )
                    {
                        this._batteryHealthStatusforReg = BATTERY_LIFE_GOOD;
                    }
                    break;
                // Poor uses the 10d1 advice line, and each battery kind has its own description
                // key.
                case BatterHealthStatusEnum.Poor:
                    bateryLife = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.21_Report_1q" );
                    switch ( batteryInfoEnum )
                    {
                        case BatteryInfoEnum.Internal:
                            body = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.00_Status_10c2" );
                            break;
                        case BatteryInfoEnum.External:
                            body = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.00_Status_10c6" );
                            break;
                        case BatteryInfoEnum.Single:
                            body = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.00_Status_10c8" );
                            break;
                        default:
                            batteryName = string.Empty;
                            break;
                    }
                    body = body + "\n" + this._localize.GetLocalizedResource<string>( CURRENT_BLNAME , "05.00_Message_10d1" );
                    if ( BatteryInfoEnum.Internal == batteryInfoEnum )
                    {
                        this._internalbatteryHealthStatusforReg = BATTERY_LIFE_POOR;
                    }
                    if ( ( batteryInfoEnum == BatteryInfoEnum.External ) || ( batteryInfoEnum == BatteryInfoEnum.Single ) )
                    {
                        this._batteryHealthStatusforReg = BATTERY_LIFE_POOR;
                    }
                    break;
                // Critical uses the 10d2 advice line, and each battery kind has its own
                // description key.
                case BatterHealthStatusEnum.Critical:
                    bateryLife = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.21_Report_1r" );
                    switch ( batteryInfoEnum )
                    {
                        case BatteryInfoEnum.Internal:
                            body = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.00_Status_10c3" );
                            break;
                        case BatteryInfoEnum.External:
                            body = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.00_Status_10c7" );
                            break;
                        case BatteryInfoEnum.Single:
                            body = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.00_Status_10c9" );
                            break;
                        default:
                            batteryName = string.Empty;
                            break;
                    }
                    body = body + "\n" + this._localize.GetLocalizedResource<string>( CURRENT_BLNAME , "05.00_Message_10d2" );
                    if ( BatteryInfoEnum.Internal == batteryInfoEnum )
                    {
                        this._internalbatteryHealthStatusforReg = BATTERY_LIFE_CRITICAL;
                    }
                    if ( ( batteryInfoEnum == BatteryInfoEnum.External ) || ( batteryInfoEnum == BatteryInfoEnum.Single ) )
                    {
                        this._batteryHealthStatusforReg = BATTERY_LIFE_CRITICAL;
                    }
                    break;
                // A status outside the four known ones leaves the label and description empty and
                // changes neither registry field. ExportBatteryState would then write Not
                // available for that slot.
                default:
                    bateryLife = string.Empty;
                    body = string.Empty;
                    break;
            }
            // These attributes are added for every status, so even a status that no case matches
            // still gives a node with HelpTopic, Task and SortIndex.
            item.AddAttribute( "HelpTopic" , "BatteryHealth" );
            item.AddAttribute( "Task" , (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.21_Report_1a" ) );
            item.AddAttribute( "Description" , body );
            item.AddAttribute( "BatteryLife" , bateryLife );

            // External batteries get 151; Internal and Single get 150. This places an external
            // entry right after the internal one.
            item.AddAttribute( "SortIndex" , batteryInfoEnum == BatteryInfoEnum.External ? "151" : "150" );
        }

        /// <summary>
        /// [バテリケアファンクション]を実施してバテリ報告書情報を作成します
        /// </summary>
        /// <param name="vc"></param>
        /// <param name="xml">レポートのXMLオブジェクト</param>
        /// <param name="battInfoList">取得したバテリ情報</param>
        /// <returns></returns>
        public void ConstructBCFReport( ref XMLWrapper vc , ref XMLWrapper xml , List<string> battInfoList )
        {
            // 情報がない場合もお完結
            if ( ( null == battInfoList ) || ( battInfoList.Count < 5 ) )
            {
                return;
            }

            bool retVal = false; 
            // Uses the same header layout as ConstructBatteryReport, with [0] as the result flag
            // and [1] and [2] as the support flags. Entries from index 3 on are not read here.
            bool.TryParse( battInfoList[0] , out retVal );

            bool deviceSupportBatterySimple = false; 
            bool.TryParse( battInfoList[1] , out deviceSupportBatterySimple );

            bool deviceSupportBatteryCareFunction = false; 
            bool.TryParse( battInfoList[2] , out deviceSupportBatteryCareFunction );

            string status = string.Empty;
            string body = string.Empty;
            string link = string.Empty;
            string arg = string.Empty;

            // Reuses or creates the VC child, as in ConstructBatteryReport, and hands it back
            // through the ref parameter.
            vc = xml.GetChildWithTag( "VC" );
            if ( null == vc )
            {
                vc = xml.NewChild( "VC" , string.Empty );
            }

            if ( null == this._localize )
            {
                this._localize = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>() as ILocalizationService;
            }

            // A BatteryBCF node is written only when [1] is true, GetVCCInfor returns a non-empty
            // link and [0] is true. Every other combination removes any existing BatteryBCF node
            // and adds nothing.
            if ( deviceSupportBatterySimple )
            {
                // link and arg are filled through ref and become the node's Link and Arg
                // attributes unchanged.
                VCCommonFunc.Instance.GetVCCInfor( ref link , ref arg );
                if ( !string.IsNullOrEmpty( link ) )
                {
                    if ( retVal )
                    {
                        if ( deviceSupportBatteryCareFunction )
                        {
                            // [2] decides the text. True gives Status Enable with the 2b and 11c
                            // texts; false gives Disable with 2c and 11c1. Either way the 11d note
                            // follows after a blank line, using "\r\n" rather than the "\n" of the
                            // battery health descriptions.
                            status = "Enable";
                            body = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.21_Report_2b" ) + "\r\n" +
                                   (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.00_Message_11c" );
                        }
                        else
                        {
                            status = "Disable";
                            body = (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.21_Report_2c" ) + "\r\n" +
                                   (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.00_Message_11c1" );
                        }
                        body = body + "\r\n\r\n" + (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.00_Note_11d" );
                        // 检查[BatteryBCF]存在性
                        if ( vc.FindChild2( "BatteryBCF" ) )
                        {
                            // 清除当前的[BatteryBCF]
                            vc.ClearCurrentChild( "VC" );
                            // 查找[VC]元素
                            vc.FindChild2( "VC" );
                        }

                        // SortIndex 160 places this node after the battery health nodes (150, 151)
                        // and before the disk (170) and network (220) nodes.
                        XMLWrapper item = vc.NewChild( "BatteryBCF" , string.Empty );
                        item.AddAttribute( "HelpTopic" , "BatteryCareFunction" );
                        item.AddAttribute( "Task" , (string)this._localize.GetLocalizedResource( CURRENT_BLNAME , "05.21_Report_2a" ) );
                        item.AddAttribute( "Description" , body );
                        item.AddAttribute( "Status" , status );
                        item.AddAttribute( "SortIndex" , "160" );
                        item.AddAttribute( "Link" , link );
                        item.AddAttribute( "Arg" , arg );
                    }
                    else
                    {
                        // 检查[BatteryBCF]存在性
                        if ( vc.FindChild2( "BatteryBCF" ) )
                        {
                            // 清除当前的[BatteryBCF]
                            vc.ClearCurrentChild( "VC" );
                            // 查找[VC]元素
                            vc.FindChild2( "VC" );
                        }
                    }
                }
                else
                {
                    // 检查[BatteryBCF]存在性
                    if ( vc.FindChild2( "BatteryBCF" ) )
                    {
                        // 清除当前的[BatteryBCF]
                        vc.ClearCurrentChild( "VC" );
                        // 查找[VC]元素
                        vc.FindChild2( "VC" );
                    }
                }
            }
            else
            {
                // 检查[BatteryBCF]存在性
                if ( vc.FindChild2( "BatteryBCF" ) )
                {
                    // 清除当前的[BatteryBCF]
                    vc.ClearCurrentChild( "VC" );
                    // 查找[VC]元素
                    vc.FindChild2( "VC" );
                }
            }
        }

        /// <summary>
        /// 通用报告共通文件创建
        /// </summary>
        /// <param name="vc"></param>
        /// <param name="xml"></param>
        /// <param name="rDate"></param>
        public void CreateXML( ref XMLWrapper vc , ref XMLWrapper xml , DateTime rDate )
        {
            var temp = new CultureInfo( VCCommonFunc.Instance.CurrentCulture ); // only for writting time and date in doc
            // Document settings go on the root object itself, so they stay in place when its
            // content is cleared below.
            xml.Encoding = "utf-8";
            xml.Standalone = true;
            xml.Tag = "rootNode";

            // Clearing happens only when the caller passes in an earlier VC node. With vc null,
            // xml is used as it stands and the new VC child is appended to it.
            if ( null != vc )
            {
                vc.Clear();
                // 清除内容
                xml.Clear();
            }

            vc = xml.NewChild( "VC" , string.Empty );
            // "F" is the culture's full date and long time pattern. SaveXML later reads this Date
            // attribute back from the first child and uses it as the index timestamp.
            vc.AddAttribute( "Date" , rDate.ToString( "F" , temp ) );

            // モデル名称をXMLに追加
            XMLWrapper modelName = vc.NewChild( "ModelName" , string.Empty );
            // Each SystemInformationWrapper call fills the matching field through ref, so the
            // fields keep the last values read. The model name comes through the singleton; the
            // serial number and service tag come through static members.
            SystemInformationWrapper.Instance.GetModelName( ref _modelName );
            modelName.AddAttribute( "Name" , _modelName );

            // シリアルナンバーをXMLに追加
            XMLWrapper node = vc.NewChild( "SerialNumber" , string.Empty );
            SystemInformationWrapper.GetSerialNumber( ref _serialNumber );
            node.AddAttribute( "SNumber" , _serialNumber );

            //サービスタグをXMLに追加
            XMLWrapper stag = vc.NewChild( "STAG" , string.Empty );
            SystemInformationWrapper.GetServiceTag( ref _stag );
            stag.AddAttribute( "Stag" , _stag );

            // VCCのバージョンをXMLに追加
            XMLWrapper vccVersion = vc.NewChild( "VCVersion" , string.Empty );
            // The full version string is stored here. SaveXML trims its own copy for the index.
            _version = VCCommonFunc.Instance.GetVersion();
            vccVersion.AddAttribute( "Version" , _version );

            // IP、GW、PING、MACの取得とXMLへの反映
            try
            {
                // The list is cleared first because GetIPAddress fills it by ref. The code below
                // reads the entries in the order IP, gateway, ping result, MAC.
                _IPList.Clear();
                _commonFunction.GetIPAddress( ref _IPList );

                XMLWrapper networkInFo = vc.NewChild( "Network" , string.Empty );
                networkInFo.AddAttribute( "HelpTopic" , "NetworkInfo" );
                // A list with fewer than four entries throws while indexing. The empty catch
                // swallows the exception, and the Network node already created keeps only the
                // attributes added before the failure.
                networkInFo.AddAttribute( "IP" , _IPList[0] );
                networkInFo.AddAttribute( "GW" , _IPList[1] );
                networkInFo.AddAttribute( "PING" , _IPList[2] );
                networkInFo.AddAttribute( "MAC" , _IPList[3] );

                networkInFo.AddAttribute( "SortIndex" , "220" );
            }
            catch
            {
            }

            // HDDの使用率の取得とXMLへの反映
            try
            {
                string[] info = null;
                // The result is a flat array of ID and usage pairs. For example, {"C:", "40%",
                // "D:", "12%"} gives two HardDisk nodes. With an odd length, the last info[i + 1]
                // throws after its node is created, so that node has no Usage. The catch keeps the
                // nodes already added.
                info = SystemInformationWrapper.GetHDDInfoForOCC();
                if ( info != null )
                {
                    for ( int i = 0 ; i < info.Length ; i += 2 )
                    {
                        XMLWrapper hardDisk = vc.NewChild( "HardDisk" , string.Empty );
                        hardDisk.AddAttribute( "HelpTopic" , "HDDUsage" );
                        hardDisk.AddAttribute( "ID" , info[i] );
                        hardDisk.AddAttribute( "Usage" , info[i + 1] );

                        // Every disk node gets the same SortIndex 170, so disks keep their array
                        // order among themselves.
                        hardDisk.AddAttribute( "SortIndex" , "170" );
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 項目タグを追加する
        /// </summary>
        /// <param name="vc">当前XML文档的VC节点</param>
        /// <param name="name">节点的TagName</param>
        /// <param name="task2">节点属性：任务</param>
        /// <param name="Description">节点属性：特徴</param>
        /// <param name="result2">节点属性：結果</param>
        /// <param name="link2">节点属性：启动</param>
        /// <param name="arg2">节点属性：参数</param>
        /// <param name="sortIndex">节点属性：sortIndex</param>
        public void AddRecord_Click( XMLWrapper vc , string name , string task2 , string Description , string result2 , string link2 , string arg2 , int sortIndex )
        {
            // Adds a generic check item. Unlike the battery nodes it is never replaced, so each
            // call appends another node. Clicked always starts as "0".
            XMLWrapper testNode = vc.NewChild( "check" , string.Empty );
            testNode.AddAttribute( "HelpTopic" , name );
            testNode.AddAttribute( "Task" , task2 );
            testNode.AddAttribute( "Description" , Description );
            testNode.AddAttribute( "Result" , result2 );
            testNode.AddAttribute( "Link" , link2 );
            testNode.AddAttribute( "Arg" , arg2 );
            testNode.AddAttribute( "Clicked" , "0" );

            // The int sort index is stored as text, like the fixed SortIndex strings used
            // elsewhere in this class.
            testNode.AddAttribute( "SortIndex" , sortIndex.ToString() );
        }

        /// <summary>
        /// XMLファイルを指定されたフォルダに保存する
        /// </summary>
        /// <param name="xml"></param>
        /// <returns>成功时为报告编号，-1 空间不足，-2 其他原因保存失败</returns>
        public int SaveXML( ref XMLWrapper xml )
        {
            // Holds the result of IsRemainingSpaceEnough; true means the save location has room.
            bool var_noSpace = false;
            string numStr = string.Empty;

            // 监査的时候用缓存，非监査用注册表
            if ( AuditMode.InAudit() )
            {
                // In audit mode the counter lives in _reportNum on this instance, and the registry
                // value is neither read nor written. Outside audit mode, the ReportNumber registry
                // value carries the counter between runs.
                numStr = this._reportNum;
            }
            else
            {
                numStr = VCCommonFunc.GetRegistryValue( REGISTRYVALUE_REPORTNUMBER );
            }
            if ( string.IsNullOrEmpty( numStr ) )
            {
                // A missing counter counts as 0. int.Parse below throws on a non-numeric stored
                // value, and nothing in this method catches it.
                numStr = "0";
            }
            int num = int.Parse( numStr );
            // Example trace: a stored "41" gives 42 and the name Report00042.xml, and an empty
            // value gives 1 and Report00001.xml. PadLeft only pads, so a number like 123456 stays
            // six digits.
            num++;

            // 报告五位数。当前数 +1 ，不足 5 位用 0 补齐
            string reportNum = num.ToString().PadLeft( 5 , '0' );

            // 创建报告文件保存路径
            var paths = VCPathManager.ReportFolderPath;

            #region [File History Management]
            // 创建保存报告列表文件的路径名
            this._OCCRepListFileName = VCPathManager.HtmlIndexFilePath;
            // Creates the report folder if it does not exist, so that SaveXml has a place to
            // write.
            if ( !Directory.Exists( paths ) )
            {
                Directory.CreateDirectory( paths );
            }

            // 文件名
            var xmlFile = "Report" + reportNum + ".xml";

            // Passed by ref to UpdateHTMLIndex, which receives the index entry it adds.
            XMLWrapper lastNewAddedItem = new XMLWrapper();
            #endregion

            // Get info to create Html file for Review function
            string reviewHtmlFile = string.Empty;
            int lastIndex = this._OCCRepListFileName.LastIndexOf( "\\" );
            // Cuts the index path at its last backslash to get the index file's folder, for
            // example A\B\list.xml gives A\B. That folder is created below if it is missing.
            reviewHtmlFile = this._OCCRepListFileName.Remove( lastIndex );

            if ( !Directory.Exists( reviewHtmlFile ) )
            {
                Directory.CreateDirectory( reviewHtmlFile );
            }

            // Makes sure the index file exists before the report is saved and later listed in it.
            this.InitOCCRepListxml();
            // 创建xml文件
            bool saved = xml.SaveXml( paths + xmlFile );
            // After a failed save, free space is checked. If there is enough space, the failure
            // had another cause and the result is -2; if there is too little, old reports are
            // deleted.
            if ( !saved )
            {
                // 处理磁盘空间足够时，报告输出失败的情况。
                var_noSpace = xml.IsRemainingSpaceEnough( paths + xmlFile );
                // 剩余空间不够则删除文件，1个文件不够则多删除几个
                if ( !var_noSpace )
                {
                    // Each pass deletes one old report and checks the space again. The loop stops
                    // when there is enough space or DeleteOldReport returns false; in the second
                    // case -1 is returned and the report is not saved.
                    while ( !var_noSpace )
                    {
                        if ( !VCCommonFunc.Instance.DeleteOldReport() )
                        {
                            break;
                        }
                        var_noSpace = xml.IsRemainingSpaceEnough( paths + xmlFile );
                    }
                    if ( !var_noSpace )
                    {
                        num = -1;
                    }
                    else
                    {
                        // 文件删除成功，再尝试保存文件: then it is numbered and indexed as below.
                        saved = xml.SaveXml( paths + xmlFile );
                    }
                }
                else
                {
                    // 因为其他原因（比如：文件名字符不合法）文件保存失败则返回错误信息。
                    num = -2;
                }
            }
            // Everything below runs only for a saved file. After -1 or -2 the counter does not
            // advance, so the next attempt reuses the same number.
            if ( saved )
            {
                // Encrypt Report file: in place, with the same path as source and destination,
                // so the plain XML on disk is replaced by the encrypted form.
                Aes.EncryptFile( paths + xmlFile , paths + xmlFile , Encoding.UTF8 );

                // The counter is stored only here, after a successful save and encryption, in the
                // same place it was read from.
                if ( AuditMode.InAudit() )
                {
                    _reportNum = num.ToString();
                }
                else
                {
                    VCCommonFunc.SetRegistryValue( REGISTRYVALUE_REPORTNUMBER , num.ToString() );
                }

                #region [File history in Review Tool / Report Management]
                // Get report file path
                string htmlFileName = xmlFile.Split( '.' )[0] + ".html";

                // Get VC version
                string VCversion = VCCommonFunc.Instance.GetVersion();
                // To get like this 1.0.2.0 only
                if ( !string.IsNullOrEmpty( VCversion ) )
                {
                    // Drops the last dot-separated part, so 1.0.2.0.15 becomes 1.0.2.0. An empty
                    // version is passed on unchanged.
                    int x = VCversion.LastIndexOf( '.' );
                    VCversion = VCversion.Remove( x );
                }

                string cultureFolder = VCCommonFunc.Instance.CultureFolder;

                string timeResult = string.Empty;
                if ( xml != null )
                {
                    // Reads the Date attribute that CreateXML writes on the VC node, which
                    // CreateXML creates as the first child.
                    timeResult = xml.FirstChild().GetAttrValue( "Date" );
                }

                string reviewFilesPath = VCPathManager.HtmlReportFolderPath;
                // The HTML file goes to the HTML report folder under the XML base name, for
                // example Report00042.html, and is tied to the XML file name.
                HTMLReport sampleHTMLReport = new HTMLReport( reviewFilesPath + htmlFileName , xmlFile );

                ulong requireSpace = 0;
                // requireSpace comes back through ref. After a failure, a nonzero value triggers
                // an error dialog that shows the amount with a KB suffix.
                bool bRet = sampleHTMLReport.GenerateHtml( false , ref requireSpace );
                if ( !bRet )
                {
                    if ( null == _localize )
                    {
                        _localize = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>() as ILocalizationService;
                    }

                    if ( 0 != requireSpace )
                    {
                        // Invoke runs the lambda on the UI thread and does not return until the
                        // lambda has finished.
                        WelbeLio.App.AppCore.UIDispatcher.Invoke(
                              ( Delegate ) ( Action ) ( ( ) =>
                              {
                                  var checkMsg = new TaskDialog
                                  {
                                      Icon = TaskDialogStandardIcon.Error ,
                                      StandardButtons = TaskDialogStandardButtons.Ok ,
                                      Caption = _localize.GetLocalizedResource<string>( string.Empty , "02.00_Logo_A" ) ,
                                      Text = string.Format( _localize.GetLocalizedResource<string>( string.Empty , "InSufficientSpace" ) , ( requireSpace.ToString() + "KB" ) )
                                  };
                                  checkMsg.Show();
                              } ) ,
                              DispatcherPriority.Normal );
                    }

                    // Every HTML failure is logged as a metric, with or without the dialog. The
                    // report number is still returned, because the XML file was saved.
                    WelbeLio.Metrics.MetricsController.LogItem( CURRENT_BLNAME , "CreateHtmlFileForRes" , "Error" );
                }
                else
                {
                    // On success the HTML file is added to the index. If that fails, the index
                    // file is created again if missing and the update is tried once more; the
                    // second result is not checked.
                    bool retVal = sampleHTMLReport.UpdateHTMLIndex( this._OCCRepListFileName , htmlFileName , VCversion , cultureFolder , timeResult , ref lastNewAddedItem );
                    if ( !retVal )
                    {
                        this.InitOCCRepListxml();
                        sampleHTMLReport.UpdateHTMLIndex( this._OCCRepListFileName , htmlFileName , VCversion , cultureFolder , timeResult , ref lastNewAddedItem );
                    }
                }
                #endregion
            }
            // Returns the new report number on success, -1 when deleting old reports could not
            // free enough space, and -2 for other save failures.
            return num;
        }

        /// <summary>
        ///  IP情報の更新とXMLの変更を行います。
        /// </summary>
        /// <param name="vc"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        public void IPAndHDDCheck( ref XMLWrapper vc , ref XMLWrapper xml )
        {
            // Reuses or creates the VC child, as the battery methods do, so this refresh also
            // works on a document without one.
            vc = xml.GetChildWithTag( "VC" );
            if ( null == vc )
            {
                vc = xml.NewChild( "VC" , string.Empty );
            }
            // 既存のVCのIP、GWを削除する
            while ( vc.FindChild2( "Network" ) )
            {
                // Repeats until FindChild2 finds no Network node, so every earlier Network node is
                // removed, not only the first, before one is built from current data.
                vc.ClearCurrentChild( "VC" );
                vc.FindChild2( "VC" );
            }
            XMLWrapper network = new XMLWrapper();
            // IP、GW、PING、MACの取得と成否による結果表示の選択
            try
            {
                // Same network refresh as in CreateXML: the list is refilled through ref and read
                // as IP, gateway, ping result, MAC. A short list ends in the empty catch.
                _IPList.Clear();
                _commonFunction.GetIPAddress( ref _IPList );

                network = vc.NewChild( "Network" , string.Empty );
                network.AddAttribute( "HelpTopic" , "NetworkInfo" );
                network.AddAttribute( "IP" , this._IPList[0] );
                network.AddAttribute( "GW" , this._IPList[1] );
                network.AddAttribute( "PING" , this._IPList[2] );
                network.AddAttribute( "MAC" , this._IPList[3] );
                network.AddAttribute( "SortIndex" , "220" );
            }
            catch
            {
            }
            // 既存のVCのHDDを削除する
            while ( vc.FindChild2( "HardDisk" ) )
            {
                // Removes every existing HardDisk node the same way before the disk list is read
                // again.
                vc.ClearCurrentChild( "VC" );
                vc.FindChild2( "VC" );
            }
            // HDDの使用率の取得とXMLへの反映
            try
            {
                string[] info = null;
                // Same ID and usage pair layout as in CreateXML; an odd length ends in the catch,
                // and the nodes already added stay.
                info = SystemInformationWrapper.GetHDDInfoForOCC();
                if ( info != null )
                {
                    for ( int i = 0 ; i < info.Length ; i += 2 )
                    {
                        XMLWrapper hardDisk = vc.NewChild( "HardDisk" , string.Empty );
                        hardDisk.AddAttribute( "HelpTopic" , "HDDUsage" );
                        hardDisk.AddAttribute( "ID" , info[i] );
                        hardDisk.AddAttribute( "Usage" , info[i + 1] );

                        hardDisk.AddAttribute( "SortIndex" , "170" );
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates an index document with only a reportlist root when the file is missing, and
        /// leaves an existing index untouched. It relies on SaveXML having set _OCCRepListFileName
        /// first.
        /// </summary>
        private void InitOCCRepListxml()
        {
            // 如果文件不存在，就创建一个新的xml文件
            if ( !File.Exists( this._OCCRepListFileName ) )
            {
                XMLWrapper _OCCRepListxml = new XMLWrapper();
                _OCCRepListxml.Encoding = "UTF-8";
                _OCCRepListxml.Tag = "reportlist";

                _OCCRepListxml.SaveXml( this._OCCRepListFileName );
            }
        }
    }
}
