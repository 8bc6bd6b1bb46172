/*
 * Shared constants for the plugin: negative result scores for failure cases, security status
 * codes, names of the RSOC nodes, and the user-type strings for external antimalware upsell
 * launches.
 */
namespace OneClickCareBL
{
    /// <summary>
    /// No access modifier, so the class is internal and its constants can be read only from inside
    /// this assembly.
    /// </summary>
    class Constants
    {
        // plugin Name
        public const string PLUGIN_NAME = "OCC";

        //Result Scoring
        public const int NO_VIRUS_SCANNER_AVAIL = -100;
        /// <summary>
        /// The four failure scores are negative and 10 apart (-100 to -130), so each is distinct
        /// and none can match a zero or positive score.
        /// </summary>
        public const int NO_NETWORK_AVAIL = -110;
        public const int DATA_UPDATE_FAILED = -120;
        public const int VIRUS_SCANNER_ERROR = -130; 
        public const string RerunOCCSecurity = "RerunOCCSecurity";

        //Security code
        public const int WSC_SECURITY_PROVIDER_ANTIVIRUS = 4;
        /// <summary>
        /// GOOD, NOTMONITORED and POOR are the values 0, 1 and 2, so comparing a status against
        /// them is a plain integer test.
        /// </summary>
        public const int GOOD = (int)0;
        public const int NOTMONITORED = (int)1;
        public const int POOR = (int)2;
        public const string ANTIMALWARE_FIX_ISSUE = "AntimalwareFixIssue";
        public const string HIDE_ANTIMALWARE = "HideAntimalware";

        public const string RSOCNODE = "RSOC";
        public const string INTERNALBATTNODE = "RsocInternal";
        public const string EXTERNALVATTNODE = "RsocExternal";

        //Upsell External Launch UserType
        public const string ANTIMALWARE_ND = "ND&T";
        public const string ANTIMALWARE_LAUNCH_MSS = "Launch_mss";
        public const string ANTIMALWARE_RENEW = "UpsellRenew";
        public const string ANTIMALWARE_NEW = "UpsellNew";
        public const string ANTIMALWARE_LAUNCH_VB = "Launch_vb";
        public const string ANTIMALWARE_MCAFEE = "McAfeeVS";
        public const string ANTIMALWARE_TRENDMICRO = "TrendMicroVS";

    }
}
