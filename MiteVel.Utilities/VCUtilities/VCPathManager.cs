using System;
using ZalvaTec.KnownPath;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// Paths of the product's folders and files. Folders end with a separator unless said otherwise.
    /// </summary>
    public static class VCPathManager
    {
        /// <summary>
        /// The product's ProgramData folder.
        /// </summary>
        public static string VCProgramDataPath
        {
            get { return new KnownPathManager().GetProgramDataPath() + "\\Sony Corporation\\PELVOVAN Care\\"; }
        }

        /// <summary>
        /// The program folder, where the product is installed.
        /// </summary>
        public static string VCProgramFilesPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// The folder that holds Contact\langregion\&lt;region&gt;\&lt;culture&gt;\Contacts.xml.
        /// </summary>
        public static string ContactXmlFilePath
        {
            get { return VCProgramDataPath; }
        }

        /// <summary>
        /// The schema of Contacts.xml, shipped in the program folder.
        /// </summary>
        public static string ContactsXSDFilePath
        {
            get { return VCProgramFilesPath + "Contacts.xsd"; }
        }

        /// <summary>
        /// The folder of the one-click care reports, ReportNNNNN.xml.
        /// </summary>
        public static string ReportFolderPath
        {
            get { return VCProgramDataPath + "report\\"; }
        }

        /// <summary>
        /// The folder of the reports' HTML copies for the history.
        /// </summary>
        public static string HtmlReportFolderPath
        {
            get { return VCProgramDataPath + "history\\"; }
        }

        /// <summary>
        /// The history index, the list of the reports' HTML copies.
        /// </summary>
        public static string HtmlIndexFilePath
        {
            get { return HtmlReportFolderPath + "ReportList.xml"; }
        }

        /// <summary>
        /// The helper batch file that runs its arguments as a command line.
        /// </summary>
        public static string LaunchProcessBatPath
        {
            get { return VCProgramFilesPath + "LaunchProcess.bat"; }
        }

        /// <summary>
        /// The folder of the performance analyzer's data, without a trailing separator.
        /// </summary>
        public static string IntelDataFolderPath
        {
            get { return VCProgramDataPath + "inteldata"; }
        }

        /// <summary>
        /// The list of processes the performance analyzer leaves out.
        /// </summary>
        public static string IgnoreListFilePath
        {
            get { return VCProgramFilesPath + "IgnoreList.xml"; }
        }

        /// <summary>
        /// The battery charge (RSOC) log.
        /// </summary>
        public static string RSOCLogFile
        {
            get { return VCProgramDataPath + "RSOCLog.xml"; }
        }

        /// <summary>
        /// The program that runs one-click care, started again after a reboot.
        /// </summary>
        public static string OneClickCareExePath
        {
            get { return VCProgramFilesPath + "norlalia.exe"; }
        }

        /// <summary>
        /// The task definition of the weekly one-click care run.
        /// </summary>
        public static string VCOneClickWeeklyXmlFilePath
        {
            get { return VCProgramDataPath + "Config\\VCOneClickWeekly.xml"; }
        }

        /// <summary>
        /// The task definition of the monthly one-click care run.
        /// </summary>
        public static string VCOneClickMonthlyXmlFilePath
        {
            get { return VCProgramDataPath + "Config\\VCOneClickMonthly.xml"; }
        }
    }
}
