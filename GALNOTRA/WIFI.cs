/*
 * Turns weekly raw Wi-Fi log files into per-week aggregate tables. AggregateData starts a
 * background thread that sets today's UTC midnight and the raw and aggregate folders in instance
 * fields, groups raw files by week, and then runs three pipelines: state with access points,
 * signal strength with channels, and errors. Each pipeline parses the tab-separated lines of every
 * complete week, aggregates them, writes one .dat1 file per table and, when RecordToVI is enabled,
 * sends the same rows there. Raw files are deleted only when every table of that week was written.
 * Old or oversized aggregate files are then handed to cleanup, and the caller's callback is
 * published from a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using VAIOKTToolkit;
using VAIOKTToolkit.Utilities;

#pragma warning disable drc0002

namespace GALNOTRA
{
    /// <summary>
    ///  VAIOKWIFI main entry
    /// </summary>
    [Export(typeof(IKTPlugin))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class WIFI : IKTPlugin
    {
        /// <summary>
        /// Used three ways: IsSupport hands it back to the caller, PluginThreadWatcher stores the
        /// worker thread under it, and PublishExecutedCommand signals completion with it.
        /// </summary>
        public const string ASSEMBLYNAME = "VAIOKWIFIApp";

        /// <summary>
        /// Written on the worker thread at the start of each run, before the week lists are built
        /// from it.
        /// </summary>
        private string _rawDataFolder = string.Empty;
        /// <summary>
        /// Used only by the cleanup calls; the Export methods build their own target folder through
        /// CommonFunc.GetDataFolder.
        /// </summary>
        private string _aggrDataFolder = string.Empty;
        /// <summary>
        /// Holds the current time until the first run replaces it with midnight; the Analyze
        /// methods read it to find the current week's Sunday, so they must run after it is
        /// refreshed.
        /// </summary>
        private DateTime _utcToday = DateTime.UtcNow;

        /// <summary>
        /// Raw-file search patterns passed to CommonFunc.GetWeekFileList, one pattern per pipeline.
        /// </summary>
        private const string WSIGNAL_RAWDATA_FILENAME = "WSignal*.dat";
        private const string WSTATE_RAWDATA_FILENAME = "WState*.dat";
        private const string WERROR_RAWDATA_FILENAME = "WError*.dat";
        private const string STATE_AGGRDATA_FILENAME = "WStateAggr*.dat";
        /// <summary>
        /// The cleanup patterns end in .dat1 because each Export method writes its table prefix
        /// plus the week's Sunday as yyyyMMdd plus ".dat1", which these wildcards match.
        /// </summary>
        private const string COMPLEX_STATE_AGGRDATA_FILENAME = "WStateAggr*.dat1";
        private const string ACCESSPOINT_AGGRDATA_FILENAME = "WAPointAggr*.dat";
        private const string COMPLEX_ACCESSPOINT_AGGRDATA_FILENAME = "WAPointAggr*.dat1";
        private const string RSS_AGGRDATA_FILENAME = "WRssAggr.dat";
        private const string COMPLEX_RSS_AGGRDATA_FILENAME = "WRssAggr*.dat1";
        private const string CHANNEL2GHZ_AGGRDATA_FILENAME = "W2GHzAggr.dat";
        private const string COMPLEX_CHANNEL2GHZ_AGGRDATA_FILENAME = "W2GHzAggr*.dat1";
        private const string ERROR_AGGRDATA_FILE_NAME = "WErrorAggr.dat";
        private const string COMPLEX_ERROR_AGGRDATA_FILE_NAME = "WErrorAggr*.dat1";
        /// <summary>
        /// Passed as the application id on every RecordToVI.RecordDataToVI call in this class.
        /// </summary>
        private const string APPLICATIONID = "VAIO Care K";

        /// <summary>
        /// 10 × 1,048,576 = 10,485,760 bytes, the size limit handed to RemoveLocalFileLarger for
        /// each aggregate table.
        /// </summary>
        private const Int32 MAXSIZE_AGGRFILE = 1048576*10;

        /// <summary>
        /// Caps the access-point table at 50 rows and is also the 40–50 / 50–60 boundary in the
        /// signal-strength bins.
        /// </summary>
        private const Int32 WIFI_AP_COUNT = 50;
        /// <summary>
        /// Caps the error table at 10 rows and is also the 0–10 / 10–20 boundary in the
        /// signal-strength bins.
        /// </summary>
        private const Int32 WIFI_ER_COUNT = 10;

        #region Common

        /// <summary>Determine whether data plugin support the parameter</summary>
        /// <param name="parameter">Parameter</param>
        /// <param name="assebmlyName">If supported, return callback assebmly</param>
        /// <returns></returns>
        public bool IsSupport( ParameterEnum parameter, ref String assebmlyName )
        {
            // Only ParameterEnum.Wifi is accepted; for any other value assebmlyName is left as the
            // caller passed it and false is returned.
            var supportParameter = false;
            if( parameter == ParameterEnum.Wifi )
            {
                assebmlyName = ASSEMBLYNAME;
                supportParameter = true;
            }

            return supportParameter;
        }

        #endregion

        /// <summary>Aggregate data</summary>
        /// <param name="callbackFunction">Callback function</param>
        #region Aggregate
        public void AggregateData( Action<String> callbackFunction )
        {
            // The whole aggregation runs on this thread, so AggregateData returns as soon as the
            // thread is started and registered.
            Thread t = null;
            t = new Thread( () =>
                {
                    // Any exception stops the remaining steps of the run, but the finally block
                    // still publishes the callback, so the caller is notified even after a
                    // failure.
                    try
                    {
                        // Refresh today...
                        var now = DateTime.UtcNow;
                        // Dropping the time of day makes every week comparison and the six-month
                        // cutoff start at a day boundary; the new value has an unspecified
                        // DateTimeKind even though it is built from UTC parts.
                        this._utcToday = new DateTime( now.Year, now.Month, now.Day, 0, 0, 0 );
                                                    
                        // Raw input comes from the VTData subfolder of the common application-data
                        // folder, and aggregates are cleaned up under KTData beside it.
                        this._rawDataFolder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), @"Sony Corporation\PELVOVAN Care\VTData" );
                        this._aggrDataFolder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), @"Sony Corporation\PELVOVAN Care\KTData" );

                        // Each list is filled by GetWeekFileList with one entry per week; each
                        // entry carries that week's start date and the raw file names.
                        List<WeeklyFileInfo> wstateWeeklyFileList = new List<WeeklyFileInfo>();
                        List<WeeklyFileInfo> wsignalWeeklyFileList = new List<WeeklyFileInfo>();
                        List<WeeklyFileInfo> werrorWeeklyFileList = new List<WeeklyFileInfo>();

                        CommonFunc.GetWeekFileList( this._rawDataFolder, WIFI.WSTATE_RAWDATA_FILENAME, ref wstateWeeklyFileList );
                        CommonFunc.GetWeekFileList( this._rawDataFolder, WIFI.WSIGNAL_RAWDATA_FILENAME, ref wsignalWeeklyFileList );
                        CommonFunc.GetWeekFileList( this._rawDataFolder, WIFI.WERROR_RAWDATA_FILENAME, ref werrorWeeklyFileList );

                        // These calls rely on _utcToday, which was set above; each pipeline
                        // handles its own file list and failures in one do not stop the others.
                        this.AnalyzeWeekDataW( wstateWeeklyFileList );
                        this.AnalyzeWeekDataWS( wsignalWeeklyFileList );
                        this.AnalyzeWeekDataWE( werrorWeeklyFileList );

                        // Aggregated data not more than 6 months
                        DateTime compareTimeNotMoreThan = this._utcToday.AddMonths( -6 );
                        // The cutoff is six months before today's midnight and is handed to
                        // RemoveLocalFileExpire once per aggregate table pattern.
                        CommonFunc.RemoveLocalFileExpire( this._aggrDataFolder, WIFI.COMPLEX_STATE_AGGRDATA_FILENAME, compareTimeNotMoreThan );
                        CommonFunc.RemoveLocalFileExpire( this._aggrDataFolder, WIFI.COMPLEX_ACCESSPOINT_AGGRDATA_FILENAME, compareTimeNotMoreThan );
                        CommonFunc.RemoveLocalFileExpire( this._aggrDataFolder, WIFI.COMPLEX_RSS_AGGRDATA_FILENAME, compareTimeNotMoreThan );
                        CommonFunc.RemoveLocalFileExpire( this._aggrDataFolder, WIFI.COMPLEX_CHANNEL2GHZ_AGGRDATA_FILENAME, compareTimeNotMoreThan );
                        CommonFunc.RemoveLocalFileExpire( this._aggrDataFolder, WIFI.COMPLEX_ERROR_AGGRDATA_FILE_NAME, compareTimeNotMoreThan );

                        // Aggregated data not larger than 10M
                        CommonFunc.RemoveLocalFileLarger( this._aggrDataFolder, WIFI.COMPLEX_STATE_AGGRDATA_FILENAME, WIFI.MAXSIZE_AGGRFILE );
                        // The same 10,485,760-byte limit is handed to RemoveLocalFileLarger for
                        // each of the other four table patterns.
                        CommonFunc.RemoveLocalFileLarger( this._aggrDataFolder, WIFI.COMPLEX_ACCESSPOINT_AGGRDATA_FILENAME, WIFI.MAXSIZE_AGGRFILE );
                        CommonFunc.RemoveLocalFileLarger( this._aggrDataFolder, WIFI.COMPLEX_RSS_AGGRDATA_FILENAME, WIFI.MAXSIZE_AGGRFILE );
                        CommonFunc.RemoveLocalFileLarger( this._aggrDataFolder, WIFI.COMPLEX_CHANNEL2GHZ_AGGRDATA_FILENAME, WIFI.MAXSIZE_AGGRFILE );
                        CommonFunc.RemoveLocalFileLarger( this._aggrDataFolder, WIFI.COMPLEX_ERROR_AGGRDATA_FILE_NAME, WIFI.MAXSIZE_AGGRFILE );
                    }
                    catch
                    {
                        // Ignore current exception and deliver result to caller
                    }
                    finally
                    {
                        // Caller need to known finished event
                        CommonFunc.PublishExecutedCommand( WIFI.ASSEMBLYNAME, callbackFunction );
                    }
                } );

            // A background thread does not keep the process alive on exit; the name and normal
            // priority only label and schedule it.
            t.IsBackground = true;
            t.Name = "GALNOTRAApp aggr thread";
            t.Priority = ThreadPriority.Normal;
            t.Start();
            
            // Monitor ASSEMBLYNAME
            VAIOKTToolkit.PluginThreadEntity ptEntity = new VAIOKTToolkit.PluginThreadEntity
            {
                AggrThread = t,
                MillisecondsTimeout = 60 * 60 * 1000,
                WaitForTimeout = true
            };
            // The thread is registered only after Start, with a timeout of 60 × 60 × 1000 =
            // 3,600,000 ms and WaitForTimeout set, under the same key used for the callback.
            VAIOKTToolkit.PluginThreadWatcher.SetPluginThreadDic( WIFI.ASSEMBLYNAME, ptEntity );
        }
        #endregion
        #region AnalyzeRawData
        /// <summary>
        /// Handles the state and access-point pipeline: for each complete week it reads every raw
        /// file, parses state and AP rows together, writes the WStateAggr and WAPointAggr tables,
        /// records them, and deletes the week's raw files only when both tables were written.
        /// </summary>
        private void AnalyzeWeekDataW( List<WeeklyFileInfo> weeklyFileList )
        {
            // A null list is skipped without any work or deletion.
            if( weeklyFileList != null )
            {
                // Weeks whose start is earlier than this Sunday are complete; the current week is
                // left untouched so that a later run picks it up with all of its data.
                DateTime nowSunday = CommonFunc.GetTheWeekSunday( this._utcToday );
                // These lists are reused for every week and cleared at the start of each week so
                // that rows from one week never mix with the next.
                List<wifiState> rawDataListState = new List<wifiState>();
                List<WifiAccessPointAggrEntiry> rawDataListAP = new List<WifiAccessPointAggrEntiry>();
                WifiStateAggrEntiry aggrDataState = new WifiStateAggrEntiry();
                List<WifiAccessPointAggrEntiry> aggrDataAP = new List<WifiAccessPointAggrEntiry>();
                for( int i = 0; i < weeklyFileList.Count; i++ )
                {
                    // The try is inside the loop, so a failure in one week leaves that week's raw
                    // files in place and moves on to the next week.
                    try
                    {
                        DateTime weekSunday = weeklyFileList[i].BeginAggrDateTime;
                        if( DateTime.Compare( weekSunday, nowSunday ) < 0 )
                        {
                            rawDataListState.Clear();
                            rawDataListAP.Clear();
                            foreach( string fileName in weeklyFileList[i].FileNameList )
                            {
                                String fileContent = string.Empty;
                                // ReadRawData fills fileContent by ref; when it stays empty the
                                // file holds nothing usable.
                                ReadVTRawData.ReadRawData( fileName, ref fileContent );

                                // An empty raw file is deleted at once, even if the rest of the
                                // week later fails to export.
                                if( String.IsNullOrEmpty( fileContent ) )
                                {
                                    CommonFunc.DeleteFile( fileName );
                                    continue;
                                }

                                // Lines are split on CRLF only; the parser skips index 0 as the
                                // header and ignores blank entries such as a trailing empty line.
                                String[] fileContentList = fileContent.Split( new String[] { "\r\n" }, StringSplitOptions.None );
                                // Rows from all of the week's files are appended in file-list
                                // order, and the state and AP lists always grow together.
                                this.GetRawDataToListW( fileContentList, ref rawDataListState, ref rawDataListAP );
                            }

                            Boolean fileExportedState = false;
                            Boolean fileExportedAP = false;
                            String strFileNameState;
                            String strFileNameAP;
                            // Because both lists grow in lockstep, either both blocks below run or
                            // neither does.
                            if( rawDataListState.Count > 0 )
                            {
                                aggrDataState = this.AggregatingWifiStateData( rawDataListState );

                                strFileNameState = "WStateAggr" + weekSunday.ToString( "yyyyMMdd", CultureInfo.InvariantCulture );
                                fileExportedState = this.ExportFileState( aggrDataState, strFileNameState );

                                // The record is sent whether or not the file export succeeded.
                                RecordDataToVIState( aggrDataState, weekSunday );
                            }

                            if( rawDataListAP.Count > 0 )
                            {
                                aggrDataAP = this.AggregatingWifiAccessPointData( rawDataListAP );

                                strFileNameAP = "WAPointAggr" + weekSunday.ToString( "yyyyMMdd", CultureInfo.InvariantCulture );
                                // Like the state table, the AP table is exported and recorded
                                // independently of the other result.
                                fileExportedAP = this.ExportFileAP( aggrDataAP, strFileNameAP );
                                RecordDataToVIAP( aggrDataAP, weekSunday );
                            }

                            // Raw files are removed only when both tables exist on disk; otherwise
                            // they stay and the week is processed again on the next run, when each
                            // export deletes and rewrites its .dat1 file. A week with no valid
                            // rows keeps its raw files and is retried on every run.
                            if( fileExportedState )
                            {
                                if( fileExportedAP )
                                {
                                    foreach( string fileName in weeklyFileList[i].FileNameList )
                                    {
                                        CommonFunc.DeleteFile( fileName );
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Rest week still need aggregate, so just ignore exception and continue.
                    }
                }
            }
        }

        /// <summary>
        /// Handles the signal pipeline: each complete week's rows yield a signal-strength histogram
        /// (WRssAggr) and per-radio-type 2.4 GHz channel counts (W2GHzAggr), and the raw files are
        /// deleted only after both files exist.
        /// </summary>
        private void AnalyzeWeekDataWS( List<WeeklyFileInfo> weeklyFileList )
        {
            if( weeklyFileList != null )
            {
                // Only weeks that began before the current week's Sunday are processed; the
                // current week stays for a later run.
                DateTime nowSunday = CommonFunc.GetTheWeekSunday( this._utcToday );
                List<int> rawDataListRss = new List<int>();
                WifiRssAggrEntiry aggrDataRss = new WifiRssAggrEntiry();
                List<WIFI.wifiChannel> rawDataListChannel = new List<WIFI.wifiChannel>();
                List<WifiChannel2GHzAggrEntiry> aggrDataChannel = new List<WifiChannel2GHzAggrEntiry>();
                for( int i = 0; i < weeklyFileList.Count; i++ )
                {
                    try
                    {
                        DateTime weekSunday = weeklyFileList[i].BeginAggrDateTime;
                        if( DateTime.Compare( weekSunday, nowSunday ) < 0 )
                        {
                            // Both lists are cleared per week because they are reused across loop
                            // iterations.
                            rawDataListRss.Clear();
                            rawDataListChannel.Clear();
                            foreach( string fileName in weeklyFileList[i].FileNameList )
                            {
                                String fileContent = string.Empty;
                                ReadVTRawData.ReadRawData( fileName, ref fileContent );

                                // Empty raw files are deleted and skipped before parsing.
                                if( String.IsNullOrEmpty( fileContent ) )
                                {
                                    CommonFunc.DeleteFile( fileName );
                                    continue;
                                }

                                String[] fileContentList = fileContent.Split( new String[] { "\r\n" }, StringSplitOptions.None );
                                // Each accepted line adds one value to each list, so both lists
                                // always have the same count.
                                this.GetRawDataToListWS( fileContentList, ref rawDataListRss, ref rawDataListChannel );
                            }

                            Boolean fileExportedation = false;
                            Boolean fileExportedChannel = false;
                            String strFileNameRss;
                            String strFileNameChannel;
                            // An empty week leaves both flags false, so its raw files are kept and
                            // it is tried again next run.
                            if( rawDataListRss.Count > 0 )
                            {
                                aggrDataRss = this.AggregatingWifiRssData( rawDataListRss );

                                strFileNameRss = "WRssAggr" + weekSunday.ToString( "yyyyMMdd", CultureInfo.InvariantCulture );
                                fileExportedation = this.ExportFileRss( aggrDataRss, strFileNameRss );

                                // Recording happens even when the export above failed.
                                RecordDataToVIRss( aggrDataRss, weekSunday );
                            }

                            if( rawDataListChannel.Count > 0 )
                            {
                                aggrDataChannel = this.AggregatingWifiChannelData( rawDataListChannel );

                                strFileNameChannel = "W2GHzAggr" + weekSunday.ToString( "yyyyMMdd", CultureInfo.InvariantCulture );
                                fileExportedChannel = this.ExportFileChannel( aggrDataChannel, strFileNameChannel );

                                RecordDataToVIChannel( aggrDataChannel, weekSunday );
                            }

                            // Deletion needs both the histogram file and the channel file; one
                            // missing file keeps all raw files of the week.
                            if( fileExportedation )
                            {
                                if( fileExportedChannel )
                                {
                                    foreach( string fileName in weeklyFileList[i].FileNameList )
                                    {
                                        CommonFunc.DeleteFile( fileName );
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Rest week still need aggregate, so just ignore exception and continue.
                    }
                }
            }
        }

        /// <summary>
        /// Handles the error pipeline: each complete week's error rows are counted per reason code
        /// and hashed BSSID, the ten largest counts are written to WErrorAggr and recorded, and the
        /// raw files are deleted once the file exists.
        /// </summary>
        private void AnalyzeWeekDataWE( List<WeeklyFileInfo> weeklyFileList )
        {
            if( weeklyFileList != null )
            {
                // Same complete-week rule as the other pipelines: only weeks starting before this
                // Sunday are handled.
                DateTime nowSunday = CommonFunc.GetTheWeekSunday( this._utcToday );
                List<wifiError> rawDataListError = new List<wifiError>();
                List<WifiErrorAggrEntiy> aggrDataError = new List<WifiErrorAggrEntiy>();
                for( int i = 0; i < weeklyFileList.Count; i++ )
                {
                    try
                    {
                        DateTime weekSunday = weeklyFileList[i].BeginAggrDateTime;
                        if( DateTime.Compare( weekSunday, nowSunday ) < 0 )
                        {
                            // Cleared per week because the list is shared across loop iterations.
                            rawDataListError.Clear();
                            aggrDataError.Clear();
                            foreach( string fileName in weeklyFileList[i].FileNameList )
                            {
                                String fileContent = string.Empty;
                                ReadVTRawData.ReadRawData( fileName, ref fileContent );

                                // Empty raw files are deleted immediately and skipped.
                                if( String.IsNullOrEmpty( fileContent ) )
                                {
                                    CommonFunc.DeleteFile( fileName );
                                    continue;
                                }

                                String[] fileContentList = fileContent.Split( new String[] { "\r\n" }, StringSplitOptions.None );
                                // Rows from every file of the week accumulate in one list before
                                // aggregating.
                                this.GetRawDataToListWE( fileContentList, ref rawDataListError );
                            }

                            Boolean fileExportedError = false;

                            String strFileNameError;
                            // With no parsable rows nothing is exported, so the raw files stay and
                            // the week is retried on the next run.
                            if( rawDataListError.Count > 0 )
                            {
                                aggrDataError = this.AggregatingWifiErrorData( rawDataListError );

                                strFileNameError = "WErrorAggr" + weekSunday.ToString( "yyyyMMdd", CultureInfo.InvariantCulture );
                                fileExportedError = this.ExportFileError( aggrDataError, strFileNameError );

                                RecordDataToVIError( aggrDataError, weekSunday );
                            }
                            // Only one table is produced here, so its file alone decides whether
                            // the raw files are deleted.
                            if( fileExportedError )
                            {
                                foreach( string fileName in weeklyFileList[i].FileNameList )
                                {
                                    CommonFunc.DeleteFile( fileName );
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Rest week still need aggregate, so just ignore exception and continue.
                    }
                }
            }
        }

        /// <summary>
        /// Builds two comma-joined lines from consecutive state records. Example: timestamps 100,
        /// 160, 400 with states 1, 2, 1 give intervals (state 1, 60) and (state 2, 240); the last
        /// record has no successor and adds nothing. The result is Key "nrSamples, average,1,2" and
        /// Value "2,150,60,240". A week with one record yields no intervals.
        /// </summary>
        private WifiStateAggrEntiry AggregatingWifiStateData( List<wifiState> rawDataList )
        {
            WifiStateAggrEntiry aggrData = new WifiStateAggrEntiry();
            List<wifiStateSec> rawDataListSec = new List<wifiStateSec>();
            List<wifiStateSec> aggrDataList = new List<wifiStateSec>();

            // Stops one short of the end because each interval needs the next record's timestamp;
            // records keep file-list order, so the pair straddling two files also counts.
            for( int i = 0; i < rawDataList.Count -1; i++ )
            {
                wifiStateSec rawDataSec = new wifiStateSec();
                rawDataSec.state = rawDataList[i].state;
                // The gap between two timestamps is cast to int and booked to the earlier record's
                // state.
                rawDataSec.secInState =( int ) ( rawDataList[i + 1].timestamp - rawDataList[i].timestamp );
                rawDataListSec.Add( rawDataSec );
            }

            // Group by state
            var rawDataListGrouped =
                (from entify in rawDataListSec
                 group entify by new
                 {
                     entify.state
                 }
                     into g
                     select new wifiStateSec
                     {
                         state = g.Key.state,
                         secInState = g.Sum( entify => entify.secInState )
                     }
                );

            if( rawDataListGrouped != null )
            {
                // Sorting by state gives a stable column order, so the header and value lines line
                // up column by column.
                aggrDataList = rawDataListGrouped.OrderBy( item => item.state ).ToList();
                // The sample count is the number of intervals, which is one less than the number
                // of parsed records.
                int nrSamples = rawDataListSec.Count;
                double averge = 0.0;
                int secIn = 0;
                for( int i = 0; i < rawDataListSec.Count; i++ )
                {
                    secIn = secIn + rawDataListSec[i].secInState;
                }
                // The average is the total of all interval lengths over the interval count, e.g.
                // (60 + 240) / 2 = 150.
                averge =( double ) secIn / ( double ) nrSamples;
                String firstLine = "nrSamples, average";
                // The average is formatted with the invariant culture, so its decimal separator
                // never adds a column to this comma-joined line.
                String secondLine = nrSamples.ToString() + "," + averge.ToString( CultureInfo.InvariantCulture );
                for( int i = 0; i < aggrDataList.Count(); i++ )
                {
                    // Each state becomes one header column, and its summed duration goes in the
                    // same position on the value line.
                    firstLine = firstLine + "," + aggrDataList[i].state.ToString();
                    secondLine = secondLine + "," + aggrDataList[i].secInState.ToString();
                }
                // ExportFileState writes Key and Value as a single tab-separated row under a
                // "key\tvalue" header, and RecordDataToVIState sends them as two fields.
                aggrData.Key = firstLine;
                aggrData.Value = secondLine;
            }
            return aggrData;
        }

        /// <summary>
        /// Counts how often each combination of hashed BSSID, security flag, authentication and
        /// cipher appeared, keeping only the 50 most frequent. The input has one entry per parsed
        /// line and its Count field is not read; each output row's Count is the size of its group.
        /// </summary>
        private List<WifiAccessPointAggrEntiry> AggregatingWifiAccessPointData( List<WifiAccessPointAggrEntiry> rawDataList )
        {
            List<WifiAccessPointAggrEntiry> aggrData = new List<WifiAccessPointAggrEntiry>();

            // Group by HashedBssid_SecurityEnabled_Authentication_Cipher
            var rawDataListGrouped =
                (from entify in rawDataList
                 group entify by new
                 {
                     entify.HashedBssid,
                     entify.SecurityEnabled,
                     entify.Authentication,
                     entify.Cipher
                 }
                     into g
                     select new WifiAccessPointAggrEntiry
                     {
                         HashedBssid = g.Key.HashedBssid,
                         SecurityEnabled = g.Key.SecurityEnabled,
                         Authentication = g.Key.Authentication,
                         Cipher = g.Key.Cipher,
                         Count = g.Count()
                     }
                );

            // OrderByDescending is stable, so rows with equal counts keep the order in which their
            // groups first appeared.
            aggrData = rawDataListGrouped.OrderByDescending( item => item.Count ).ToList(); ;

            // Removing from the end drops the least frequent rows until 50 remain.
            while( aggrData.Count > WIFI.WIFI_AP_COUNT )
            {
                aggrData.RemoveAt( aggrData.Count - 1 );
            }
            return aggrData;
        }

        /// <summary>
        /// Buckets signal values into ten bins of width 10 and averages them. Example: 5, 47 and 95
        /// fall into Bin0_10, Bin40_50 and Bin90_100, and the average is 147 / 3 = 49. The parser
        /// only passes values from 0 to 100, so 100 lands in Bin90_100.
        /// </summary>
        private WifiRssAggrEntiry AggregatingWifiRssData( List<int> rawDataList )
        {
            WifiRssAggrEntiry aggrData = new WifiRssAggrEntiry();
            aggrData.NrSamples = rawDataList.Count;
            int overallAverge = 0;
            for( int i = 0; i < rawDataList.Count; i++ )
            {
                overallAverge = overallAverge + rawDataList[i];
                // The 10 and 50 boundaries come from WIFI_ER_COUNT and WIFI_AP_COUNT, so changing
                // either cap also moves these bin edges.
                if( rawDataList[i] < ( WIFI.WIFI_ER_COUNT ) )
                {
                    aggrData.Bin0_10 = aggrData.Bin0_10 + 1;
                }
                else if( ( WIFI.WIFI_ER_COUNT ) <= rawDataList[i] && rawDataList[i] < 20 )
                {
                    aggrData.Bin10_20 = aggrData.Bin10_20 + 1;
                }
                else if( 20 <= rawDataList[i] && rawDataList[i] < 30 )
                {
                    aggrData.Bin20_30 = aggrData.Bin20_30 + 1;
                }
                else if( 30 <= rawDataList[i] && rawDataList[i] < 40 )
                {
                    aggrData.Bin30_40 = aggrData.Bin30_40 + 1;
                }
                else if( 40 <= rawDataList[i] && rawDataList[i] <( WIFI.WIFI_AP_COUNT ) )
                {
                    aggrData.Bin40_50 = aggrData.Bin40_50 + 1;
                }
                else if( ( WIFI.WIFI_AP_COUNT ) <= rawDataList[i] && rawDataList[i] < 60 )
                {
                    aggrData.Bin50_60 = aggrData.Bin50_60 + 1;
                }
                else if( 60 <= rawDataList[i] && rawDataList[i] < 70 )
                {
                    aggrData.Bin60_70 = aggrData.Bin60_70 + 1;
                }
                else if( 70 <= rawDataList[i] && rawDataList[i] < 80 )
                {
                    aggrData.Bin70_80 = aggrData.Bin70_80 + 1;
                }
                else if( 80 <= rawDataList[i] && rawDataList[i] < 90 )
                {
                    aggrData.Bin80_90 = aggrData.Bin80_90 + 1;
                }
                else if( 90 <= rawDataList[i] )
                {
                    aggrData.Bin90_100 = aggrData.Bin90_100 + 1;
                }
            }
            // Callers run this only when the list is non-empty, so NrSamples is at least 1 here.
            aggrData.Average =( double ) overallAverge / ( double ) aggrData.NrSamples;
            return aggrData;
        }

        /// <summary>
        /// Keeps only frequencies strictly between 2400 and 2500 and produces one row per radio
        /// type, with a count, an average frequency and 14 bins. Bin 1 takes values below 2417,
        /// each next bin spans 5 values, and bin 14 takes 2477 and up. Example: 2412 goes to
        /// Bin1_14, 2437 to Bin6_14, 2484 to Bin14_14. Radio types with no in-range sample get no
        /// row.
        /// </summary>
        private List<WifiChannel2GHzAggrEntiry> AggregatingWifiChannelData( List<wifiChannel> rawDataList )
        {
            List<WifiChannel2GHzAggrEntiry> aggrData = new List<WifiChannel2GHzAggrEntiry>();

            // Group by radioType
            var rawDataListGrouped =
                (from entify in rawDataList.Where( entify => entify.channelFrequencies > 2400 && entify.channelFrequencies < 2500 )

                 group entify by new
                 {
                     entify.radioType
                 }
                     into g
                     select new WifiChannel2GHzAggrEntiry
                     {
                         RadioType = g.Key.radioType,
                         NrSamples = g.Count(),
                         Average =( double ) g.Sum( entify => entify.channelFrequencies ) / ( double ) g.Count(),
                         Bin1_14 = g.Count( entify => entify.channelFrequencies < 2417 ),
                         Bin2_14 = g.Count( entify => 2417 <= entify.channelFrequencies && entify.channelFrequencies < 2422 ),
                         Bin3_14 = g.Count( entify => 2422 <= entify.channelFrequencies && entify.channelFrequencies < 2427 ),
                         Bin4_14 = g.Count( entify => 2427 <= entify.channelFrequencies && entify.channelFrequencies < 2432 ),
                         Bin5_14 = g.Count( entify => 2432 <= entify.channelFrequencies && entify.channelFrequencies < 2437 ),
                         Bin6_14 = g.Count( entify => 2437 <= entify.channelFrequencies && entify.channelFrequencies < 2442 ),
                         Bin7_14 = g.Count( entify => 2442 <= entify.channelFrequencies && entify.channelFrequencies < 2447 ),
                         Bin8_14 = g.Count( entify => 2447 <= entify.channelFrequencies && entify.channelFrequencies < 2452 ),
                         Bin9_14 = g.Count( entify => 2452 <= entify.channelFrequencies && entify.channelFrequencies < 2457 ),
                         Bin10_14 = g.Count( entify => 2457 <= entify.channelFrequencies && entify.channelFrequencies < 2462 ),
                         Bin11_14 = g.Count( entify => 2462 <= entify.channelFrequencies && entify.channelFrequencies < 2467 ),
                         Bin12_14 = g.Count( entify => 2467 <= entify.channelFrequencies && entify.channelFrequencies < 2472 ),
                         Bin13_14 = g.Count( entify => 2472 <= entify.channelFrequencies && entify.channelFrequencies < 2477 ),
                         Bin14_14 = g.Count( entify => 2477 <= entify.channelFrequencies )
                     }
                );

            // GroupBy keeps groups in order of first appearance, so the rows follow the order in
            // which each radio type first occurred in the week.
            aggrData = rawDataListGrouped.ToList<WifiChannel2GHzAggrEntiry>();
            return aggrData;
        }

        /// <summary>
        /// Counts errors per reason code and hashed BSSID pair and keeps the ten pairs with the
        /// most errors; equal counts keep first-appearance order because the sort is stable.
        /// </summary>
        private List<WifiErrorAggrEntiy> AggregatingWifiErrorData( List<wifiError> rawDataList )
        {
            List<WifiErrorAggrEntiy> aggrData = new List<WifiErrorAggrEntiy>();

            // Group by ReasonCode_HashedBssid
            var rawDataListGrouped =
                (from entify in rawDataList
                 group entify by new
                 {
                     entify.reasonCode,
                     entify.hashedBssid
                 }
                     into g
                     select new WifiErrorAggrEntiy
                     {
                         ReasonCode = g.Key.reasonCode,
                         HashedBssid = g.Key.hashedBssid,
                         CountError = g.Count()
                     }
                );

            aggrData = rawDataListGrouped.OrderByDescending( item => item.CountError ).ToList(); ;

            // Trims from the end, dropping the lowest counts until 10 rows remain.
            while( aggrData.Count > WIFI.WIFI_ER_COUNT )
            {
                aggrData.RemoveAt( aggrData.Count - 1 );
            }
            return aggrData;
        }

        /// <summary>
        /// Parses state lines that have seven tab-separated fields: 0 timestamp, 1 state, 2 hashed
        /// BSSID, 3 security flag, 4 authentication, 5 cipher, while field 6 is not read. A line is
        /// kept only when the timestamp and all three integer fields parse.
        /// </summary>
        private void GetRawDataToListW( string[] fileContentList, ref List<wifiState> rawDataListState, ref List<WifiAccessPointAggrEntiry> rawDataListAP )
        {
            if( fileContentList != null )
            {
                // Index 0 is the header line of the raw file, so parsing starts at 1.
                for( Int32 i = 1; i < fileContentList.Count(); ++i )
                {
                    // For each line,parse into detail item
                    if( String.IsNullOrEmpty( fileContentList[i] ) == false )
                    {
                        String[] fileContentOneLine = fileContentList[i].Split( new char[] { '\t' } );
                        // Lines with any other field count are dropped without notice.
                        if( fileContentOneLine.Count() == 7 )
                        {
                            wifiState rawDataState = new wifiState();
                            WifiAccessPointAggrEntiry rawDataAP = new WifiAccessPointAggrEntiry();

                            // The parse writes straight into the record's field by ref; each later
                            // step runs only when the previous one succeeded.
                            var res = StringToLong( fileContentOneLine[0], ref rawDataState.timestamp );
                            if( res )
                            {
                                res = CommonFunc.StringToInt( fileContentOneLine[1], ref rawDataState.state );
                            }
                            if( res )
                            {
                                int authentication = 0;
                                res = CommonFunc.StringToInt( fileContentOneLine[4], ref authentication );
                                if( res )
                                {
                                    rawDataAP.Authentication = authentication;
                                    int cipher = 0;
                                    res = CommonFunc.StringToInt( fileContentOneLine[5], ref cipher );
                                    if( res )
                                    {
                                        rawDataAP.Cipher = cipher;
                                        rawDataAP.HashedBssid = fileContentOneLine[2];
                                        rawDataAP.SecurityEnabled = fileContentOneLine[3];
                                        // Both records are added only after every field parsed,
                                        // which keeps the state and AP lists the same length.
                                        rawDataListState.Add( rawDataState );
                                        rawDataListAP.Add( rawDataAP );
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses signal lines that have eight tab-separated fields, reading only the radio type at
        /// 1, the channel frequency at 3 and the signal value at 7.
        /// </summary>
        private void GetRawDataToListWS( string[] fileContentList, ref List<int> rawDataListRss, ref List<wifiChannel> rawDataListChannel )
        {
            if( fileContentList != null )
            {
                for( Int32 i = 1; i < fileContentList.Count(); ++i )
                {
                    // For each line,parse into detail item
                    if( String.IsNullOrEmpty( fileContentList[i] ) == false )
                    {
                        String[] fileContentOneLine = fileContentList[i].Split( new char[] { '\t' } );
                        if( fileContentOneLine.Count() == 8 )
                        {
                            int rss = 0;
                            wifiChannel rawDataChannel = new wifiChannel();
                            var res = CommonFunc.StringToInt( fileContentOneLine[7], ref rss );
                            // Values outside 0–100 drop the whole line, so that line adds nothing
                            // to the channel list either.
                            if( res && rss >= 0 && rss <= 100 )
                            {
                                res = CommonFunc.StringToInt( fileContentOneLine[3], ref rawDataChannel.channelFrequencies );
                                if( res )
                                {
                                    rawDataChannel.radioType = fileContentOneLine[1];
                                    rawDataListRss.Add( rss );
                                    // Both lists receive one entry per accepted line, so their
                                    // counts always match.
                                    rawDataListChannel.Add( rawDataChannel );
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses error lines that have four tab-separated fields, reading the reason code at 2 and
        /// the hashed BSSID at 3; fields 0 and 1 are not read.
        /// </summary>
        private void GetRawDataToListWE( string[] fileContentList, ref List<wifiError> rawDataListError )
        {
            if( fileContentList != null )
            {
                for( Int32 i = 1; i < fileContentList.Count(); ++i )
                {
                    // For each line,parse into detail item
                    if( String.IsNullOrEmpty( fileContentList[i] ) == false )
                    {
                        String[] fileContentOneLine = fileContentList[i].Split( new char[] { '\t' } );
                        if( fileContentOneLine.Count() == 4 )
                        {
                            wifiError rawDataError = new wifiError();
                            var res = CommonFunc.StringToInt( fileContentOneLine[2], ref rawDataError.reasonCode );
                            // A reason code that does not parse drops the line.
                            if( res )
                            {
                                rawDataError.hashedBssid = fileContentOneLine[3];
                                rawDataListError.Add( rawDataError );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the state table as a two-line file, a "key\tvalue" header followed by Key and
        /// Value joined by a tab. Success means only that the file exists after writing; its
        /// content is not checked.
        /// </summary>
        private Boolean ExportFileState( WifiStateAggrEntiry aggrData, String filename )
        {
            Boolean success = false;
            if( aggrData != null && String.IsNullOrEmpty( filename ) == false )
            {
                StringBuilder sb = new StringBuilder();
                sb.Append( "key\tvalue" );
                sb.Append( "\r\n" );

                sb.Append( aggrData.Key ).Append( "\t" );
                sb.Append( aggrData.Value );
                // The target folder is built from the same folder names as the cleanup folder, and
                // the file name gets the .dat1 extension that the cleanup patterns match.
                var   aggrDataFolder = CommonFunc.GetDataFolder( "Sony Corporation\\PELVOVAN Care", "KTData" );
                var fullFileName = Path.Combine( aggrDataFolder, filename + ".dat1" );
                // An existing file for the same week is deleted first, so a reprocessed week
                // replaces its earlier output instead of appending to it.
                if( File.Exists( fullFileName ) )
                {
                    CommonFunc.DeleteFile( fullFileName );
                }

                CommonFunc.GeneratePlainTextFile( fullFileName, sb.ToString() );

                // Success here is what lets the Analyze method delete the raw files.
                if( File.Exists( fullFileName ) )
                {
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Writes one tab-separated row per access point under a fixed header; each row is preceded
        /// by CRLF, so the file has no trailing newline. Rows with an empty hashed BSSID are left
        /// out.
        /// </summary>
        private Boolean ExportFileAP( List<WifiAccessPointAggrEntiry> aggrData, String filename )
        {
            Boolean success = false;
            if( aggrData != null && String.IsNullOrEmpty( filename ) == false )
            {
                StringBuilder sb = new StringBuilder();
                sb.Append( "hashedBssid\tsecurityEnabled\tauthentication\tcipher\treportCount" );
                for( int i = 0; i < aggrData.Count; i++ )
                {
                    if( string.IsNullOrEmpty( aggrData[i].HashedBssid ) == false )
                    {
                        sb.Append( "\r\n" );

                        sb.Append( aggrData[i].HashedBssid ).Append( "\t" );
                        sb.Append( aggrData[i].SecurityEnabled ).Append( "\t" );
                        sb.Append( aggrData[i].Authentication.ToString() ).Append( "\t" );
                        sb.Append( aggrData[i].Cipher.ToString() ).Append( "\t" );
                        sb.Append( aggrData[i].Count.ToString() );
                    }
                }
                var aggrDataFolder = CommonFunc.GetDataFolder( "Sony Corporation\\PELVOVAN Care", "KTData" );
                var fullFileName = Path.Combine( aggrDataFolder, filename + ".dat1" );
                if( File.Exists( fullFileName ) )
                {
                    CommonFunc.DeleteFile( fullFileName );
                }

                CommonFunc.GeneratePlainTextFile( fullFileName, sb.ToString() );

                if( File.Exists( fullFileName ) )
                {
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Writes the histogram as one header line and one tab-separated value line in the same
        /// column order as the bins.
        /// </summary>
        private Boolean ExportFileRss( WifiRssAggrEntiry aggrData, String filename )
        {
            Boolean success = false;
            if( aggrData != null && String.IsNullOrEmpty( filename ) == false )
            {
                StringBuilder sb = new StringBuilder();
                sb.Append( "nrSamples\taverage\tbin0_10\tbin10_20\tbin20_30\tbin30_40\tbin40_50\tbin50_60\tbin60_70\tbin70_80\tbin80_90\tbin90_100" );
                sb.Append( "\r\n" );

                sb.Append( aggrData.NrSamples ).Append( "\t" );
                sb.Append( aggrData.Average ).Append( "\t" );
                sb.Append( aggrData.Bin0_10 ).Append( "\t" );
                sb.Append( aggrData.Bin10_20 ).Append( "\t" );
                sb.Append( aggrData.Bin20_30 ).Append( "\t" );
                sb.Append( aggrData.Bin30_40 ).Append( "\t" );
                sb.Append( aggrData.Bin40_50 ).Append( "\t" );
                sb.Append( aggrData.Bin50_60 ).Append( "\t" );
                sb.Append( aggrData.Bin60_70 ).Append( "\t" );
                sb.Append( aggrData.Bin70_80 ).Append( "\t" );
                sb.Append( aggrData.Bin80_90 ).Append( "\t" );
                sb.Append( aggrData.Bin90_100 );

                var aggrDataFolder = CommonFunc.GetDataFolder( "Sony Corporation\\PELVOVAN Care", "KTData" );
                var fullFileName = Path.Combine( aggrDataFolder, filename + ".dat1" );
                if( File.Exists( fullFileName ) )
                {
                    CommonFunc.DeleteFile( fullFileName );
                }

                CommonFunc.GeneratePlainTextFile( fullFileName, sb.ToString() );

                if( File.Exists( fullFileName ) )
                {
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Writes one row per radio type after a header with 17 columns: radio type, sample count,
        /// average and the 14 channel bins.
        /// </summary>
        private Boolean ExportFileChannel( List<WifiChannel2GHzAggrEntiry> aggrData, String filename )
        {
            Boolean success = false;
            if( aggrData != null && String.IsNullOrEmpty( filename ) == false )
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(
                    "radioType\tnrSamples\taverage\t" +
                    "bin1_14\tbin2_14\tbin3_14\t" +
                    "bin4_14\tbin5_14\tbin6_14\t" +
                    "bin7_14\tbin8_14\tbin9_14\t" +
                    "bin10_14\tbin11_14\tbin12_14\t" +
                    "bin13_14\tbin14_14" );

                // With no radio type in the 2.4 GHz range the list is empty and the file holds
                // only the header, which still counts as a successful export.
                for( int i = 0; i < aggrData.Count; i++ )
                {
                    sb.Append( "\r\n" );

                    sb.Append( aggrData[i].RadioType ).Append( "\t" );
                    sb.Append( aggrData[i].NrSamples.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Average.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Bin1_14.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Bin2_14.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Bin3_14.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Bin4_14.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Bin5_14.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Bin6_14.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Bin7_14.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Bin8_14.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Bin9_14.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Bin10_14.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Bin11_14.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Bin12_14.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Bin13_14.ToString() ).Append( "\t" );
                    sb.Append( aggrData[i].Bin14_14.ToString() );
                }

                var   aggrDataFolder = CommonFunc.GetDataFolder( "Sony Corporation\\PELVOVAN Care", "KTData" );
                var fullFileName = Path.Combine( aggrDataFolder, filename + ".dat1" );
                if( File.Exists( fullFileName ) )
                {
                    CommonFunc.DeleteFile( fullFileName );
                }

                CommonFunc.GeneratePlainTextFile( fullFileName, sb.ToString() );

                if( File.Exists( fullFileName ) )
                {
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Writes reason code, hashed BSSID and error count per row, leaving out rows whose hashed
        /// BSSID is empty.
        /// </summary>
        private Boolean ExportFileError( List<WifiErrorAggrEntiy> aggrData, String filename )
        {
            Boolean success = false;
            if( aggrData != null && String.IsNullOrEmpty( filename ) == false )
            {
                StringBuilder sb = new StringBuilder();
                sb.Append( "reasonCode\thashedBssid\tcountErrors" );

                for( int i = 0; i < aggrData.Count; i++ )
                {
                    if( string.IsNullOrEmpty( aggrData[i].HashedBssid ) == false )
                    {

                        sb.Append( "\r\n" );

                        sb.Append( aggrData[i].ReasonCode.ToString() ).Append( "\t" );
                        sb.Append( aggrData[i].HashedBssid ).Append( "\t" );
                        sb.Append( aggrData[i].CountError.ToString() );
                    }
                }

                var  aggrDataFolder = CommonFunc.GetDataFolder( "Sony Corporation\\PELVOVAN Care", "KTData" );
                var fullFileName = Path.Combine( aggrDataFolder, filename + ".dat1" );
                if( File.Exists( fullFileName ) )
                {
                    CommonFunc.DeleteFile( fullFileName );
                }

                CommonFunc.GeneratePlainTextFile( fullFileName, sb.ToString() );

                if( File.Exists( fullFileName ) )
                {
                    success = true;
                }
            }
            return success;
        }
        #endregion
        #region Record to VI
        /// <summary>
        /// Sends the state table as one record when RecordToVI reports enabled. The content is the
        /// table version, the table name, then Key and Value; the period runs from the week's
        /// Sunday to seven days later, marked as UTC.
        /// </summary>
        private void RecordDataToVIState( WifiStateAggrEntiry aggrData, DateTime fileDate )
        {
            var enabled = RecordToVI.IsEnable();
            if( enabled )
            {
                var tableVersion = "1.1.0";
                var recordTable = "wifiState";
                var recordContent = new String[4] { tableVersion, recordTable, aggrData.Key, aggrData.Value };
                // The week's start plus seven days gives the end of the week that the record
                // covers.
                var fileTime = fileDate.AddDays( 7 );
                var fileTimeKind = DateTimeKind.Utc;

                RecordToVI.RecordDataToVI( GenerateKey(), WIFI.APPLICATIONID, recordContent, fileDate, fileTime, fileTimeKind );
            }
        }

        /// <summary>
        /// Sends one record per access-point row, with a fresh GenerateKey result for each call; a
        /// null list sends nothing.
        /// </summary>
        private void RecordDataToVIAP( List<WifiAccessPointAggrEntiry> aggrData, DateTime fileDate )
        {
            var enabled = RecordToVI.IsEnable();
            if( enabled && aggrData != null )
            {
                var tableVersion = "1.1.0";
                var recordTable = "wifiAccessPoint";
                var fileTime = fileDate.AddDays( 7 );
                var fileTimeKind = DateTimeKind.Utc;

                for( int i = 0; i < aggrData.Count; i++ )
                {
                    // Seven fields: version, table name, then the same five columns that
                    // ExportFileAP writes, in the same order.
                    var recordContent = new String[7] { tableVersion, recordTable, aggrData[i].HashedBssid, aggrData[i].SecurityEnabled, aggrData[i].Authentication.ToString(), aggrData[i].Cipher.ToString(), aggrData[i].Count.ToString() };
                    RecordToVI.RecordDataToVI( GenerateKey(), WIFI.APPLICATIONID, recordContent, fileDate, fileTime, fileTimeKind );
                }
            }
        }

        /// <summary>
        /// Sends the signal histogram as one 14-field record: version, table name, sample count,
        /// average and the ten bins in ascending order.
        /// </summary>
        private void RecordDataToVIRss( WifiRssAggrEntiry aggrData, DateTime fileDate )
        {
            var enabled = RecordToVI.IsEnable();
            if( enabled )
            {
                var tableVersion = "1.1.0";
                var recordTable = "wifiRss";
                var recordContent = new String[14] {tableVersion, recordTable, aggrData.NrSamples.ToString(), aggrData.Average.ToString(), aggrData.Bin0_10.ToString(), 
            aggrData.Bin10_20.ToString(), aggrData.Bin20_30.ToString(), aggrData.Bin30_40.ToString(), aggrData.Bin40_50.ToString(), aggrData.Bin50_60.ToString(), 
            aggrData.Bin60_70.ToString(),aggrData.Bin70_80.ToString(), aggrData.Bin80_90.ToString(), aggrData.Bin90_100.ToString() };
                var fileTime = fileDate.AddDays( 7 );
                var fileTimeKind = DateTimeKind.Utc;

                RecordToVI.RecordDataToVI( GenerateKey(), WIFI.APPLICATIONID, recordContent, fileDate, fileTime, fileTimeKind );
            }
        }

        /// <summary>
        /// Sends one 19-field record per radio type: version, table name, radio type, sample count,
        /// average and the 14 bins.
        /// </summary>
        private void RecordDataToVIChannel( List<WifiChannel2GHzAggrEntiry> aggrData, DateTime fileDate )
        {
            var enabled = RecordToVI.IsEnable();
            if( enabled && aggrData != null )
            {
                var tableVersion = "1.1.0";
                var recordTable = "wifiChannel";
                var fileTime = fileDate.AddDays( 7 );
                var fileTimeKind = DateTimeKind.Utc;

                for( int i = 0; i < aggrData.Count; i++ )
                {
                    var recordContent = new String[19] { tableVersion, recordTable, aggrData[i].RadioType, aggrData[i].NrSamples.ToString(), aggrData[i].Average.ToString(),
             aggrData[i].Bin1_14.ToString(), aggrData[i].Bin2_14.ToString(), aggrData[i].Bin3_14.ToString(), aggrData[i].Bin4_14.ToString(), aggrData[i].Bin5_14.ToString(), 
             aggrData[i].Bin6_14.ToString(),aggrData[i].Bin7_14.ToString(), aggrData[i].Bin8_14.ToString(), aggrData[i].Bin9_14.ToString(), aggrData[i].Bin10_14.ToString(),
             aggrData[i].Bin11_14.ToString(), aggrData[i].Bin12_14.ToString(), aggrData[i].Bin13_14.ToString(), aggrData[i].Bin14_14.ToString()
            };
                    RecordToVI.RecordDataToVI( GenerateKey(), WIFI.APPLICATIONID, recordContent, fileDate, fileTime, fileTimeKind );
                }
            }
        }

        /// <summary>
        /// Sends one record per error row, with reason code, hashed BSSID and count after the
        /// version and table name.
        /// </summary>
        private void RecordDataToVIError( List<WifiErrorAggrEntiy> aggrData, DateTime fileDate )
        {
            var enabled = RecordToVI.IsEnable();
            if( enabled && aggrData != null )
            {
                var tableVersion = "1.1.0";
                var recordTable = "wifiError";
                var fileTime = fileDate.AddDays( 7 );
                var fileTimeKind = DateTimeKind.Utc;

                for( int i = 0; i < aggrData.Count; i++ )
                {
                    var recordContent = new String[5] { tableVersion, recordTable, aggrData[i].ReasonCode.ToString(), aggrData[i].HashedBssid, aggrData[i].CountError.ToString() };
                    RecordToVI.RecordDataToVI( GenerateKey(), WIFI.APPLICATIONID, recordContent, fileDate, fileTime, fileTimeKind );
                }
            }
        }

        /// <summary>
        /// Builds a device key: the Name, UUID and IdentifyingNumber values from a CommonFunc
        /// instance are upper-cased, filtered to the allowed characters, joined in that order,
        /// hashed with MD5 and written as 32 lowercase hex digits. Any exception gives an empty
        /// string instead.
        /// </summary>
        private String GenerateKey()
        {
            var key = string.Empty;
            try
            {
                StringBuilder allInfo = new StringBuilder(); ;
                var getInfo = new CommonFunc();

                var name = getInfo.Name;
                var number = getInfo.IdentifyingNumber;
                var uuid = getInfo.UUID;

                // Name and UUID keep characters from the letter, digit and hyphen class, while the
                // identifying number keeps only characters from the digit and hyphen class;
                // changing a pattern or the join order below changes every key produced.
                name = CommonFunc.GetUpperString( name.ToUpperInvariant(), @"[A-Z|0-9|\-]" );
                number = CommonFunc.GetUpperString( number.ToUpperInvariant(), @"[0-9|\-]" );
                uuid = CommonFunc.GetUpperString( uuid.ToUpperInvariant(), @"[A-Z|0-9|\-]" );

                allInfo.Append( name ).Append( uuid ).Append( number );

                // Filtering leaves only characters in the patterns' classes, so the ASCII encoding
                // maps each character to one byte.
                var data = Encoding.ASCII.GetBytes( allInfo.ToString() );

                var md5MY = new System.Security.Cryptography.MD5CryptoServiceProvider();
                // MD5 always yields 16 bytes, so the hex string below is always 32 characters
                // long.
                data = md5MY.ComputeHash( data );

                var sb = new StringBuilder();
                for( int i = 0; i < data.Length; i++ )
                {
                    // "x2" writes each byte as two lowercase hex digits with a leading zero, e.g.
                    // 10 becomes "0a".
                    sb.AppendFormat( "{0:x2}", data[i] );
                }

                key = sb.ToString();

                // Clear releases the hash provider's resources once the key is built.
                md5MY.Clear();
                data = null;
            }
            catch
            {
                // The empty key is still returned to the Record methods, which pass it on
                // unchanged.
                key = string.Empty;
            }
            return key;

        }

        #endregion

        /// <summary>
        /// Parses with Int64.TryParse; on failure it returns false and leaves longValue as it was,
        /// so callers must check the result before using the value.
        /// </summary>
        public bool StringToLong( String value, ref long longValue )
        {
            Int64 tempInt64;
            var success = true;
            if( Int64.TryParse( value, out tempInt64 ) )
            {
                longValue = tempInt64;
            }
            else
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// One parsed state line: the raw timestamp and the numeric state, later paired with the
        /// next record to get a duration.
        /// </summary>
        private class wifiState
        {
            public Int64 timestamp;
            public Int32 state;
        }

        /// <summary>
        /// A state together with a duration: one interval before grouping, then the summed total
        /// for that state after grouping.
        /// </summary>
        private class wifiStateSec
        {
            public Int32 secInState;
            public Int32 state;
        }

        /// <summary>
        /// One parsed signal line's radio type and channel frequency, filtered and binned in
        /// AggregatingWifiChannelData.
        /// </summary>
        private class wifiChannel
        {
            public String radioType;
            public Int32 channelFrequencies;
        }

        /// <summary>
        /// One parsed error line; rows are grouped on reasonCode and hashedBssid together.
        /// </summary>
        private class wifiError
        {
            public Int32 reasonCode;
            public String hashedBssid;
        }
    }
}
