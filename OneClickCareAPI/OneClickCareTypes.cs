using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace OneClickCareAPI
{
    /// <summary>
    /// Which checks or fixes a one-click care run covers; the single groups combine as flags.
    /// </summary>
    [Flags]
    public enum FixType
    {
        None = 0,
        Security = 1,
        SystemSettings = 2,
        Performance = 4,
        Internet = 8,
        Battery = 16,
        Custom = 32,
        Normal = 64,
        IoloSystemSearch = 128,
        BeforeSecurityUpdate = 256,
        AfterSecurityUpdate = 512,
        All = Security | SystemSettings | Performance,
        AllFix = All | Internet | Battery
    }

    public enum CheckType
    {
        None,
        AutomaticUpgradeAlert
    }

    /// <summary>The grade of one check, from information only to critical.</summary>
    public enum CheckResult
    {
        Info,
        Good,
        Notice,
        Warning,
        Alarm,
        Dead
    }

    /// <summary>The step of a run the presentation is told about.</summary>
    public enum OCCOperation
    {
        Begin,
        Started,
        DoOccCheck,
        DoLastCheck,
        FixAll,
        FullScan,
        PLUpdateTitleFrame,
        Finished,
        End
    }

    public enum OCCScanStatus
    {
        ScanError = -1
    }

    public enum ScheduleInterval
    {
        Weekly,
        BiWeekly,
        Monthly
    }

    public delegate void CheckRetryEventHandler(int testResult, CheckReportField reportField, bool lastCheck);

    /// <summary>One line of the care report as the presentation shows it.</summary>
    public class OCCItem
    {
        public string TaskId { get; set; }
        public string TaskName { get; set; }
        public string Description { get; set; }
        public string HelpTopic { get; set; }
        public string Link { get; set; }
        public string LinkParam { get; set; }
        public CheckResult Result { get; set; }
        public int SortIndex { get; set; }
    }

    public class SystemInfo
    {
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
        public string ServiceTag { get; set; }
    }

    /// <summary>The newest care report: when it ran, the machine, and its three groups of checks.</summary>
    public class OCCReport
    {
        public DateTime TimeStamp { get; set; }
        public SystemInfo System { get; set; }
        public string ESupport { get; set; }
        public ObservableCollection<OCCItem> PerformanceChecks { get; set; }
        public ObservableCollection<OCCItem> SystemSettingsChecks { get; set; }
        public ObservableCollection<OCCItem> SecurityChecks { get; set; }
    }

    /// <summary>One check's record as it is written into the report and sent between processes.</summary>
    [DataContract]
    public class CheckReportField
    {
        [DataMember]
        public string TaskId { get; set; }
        [DataMember]
        public string TaskName { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string HelpTopic { get; set; }
        [DataMember]
        public string Link { get; set; }
        [DataMember]
        public string LinkArgs { get; set; }
        [DataMember]
        public string Result { get; set; }
    }

    /// <summary>The schedule and switches of the automatic status check.</summary>
    public class OCCConfigSettings
    {
        public bool EnableRunStatusCheck { get; set; }
        public bool EnablePerfMonitor { get; set; }
        public ScheduleInterval OptionInterval { get; set; }
        public int OptionOneRunDay { get; set; }
        public int OptionOneRunTime { get; set; }
        public string LastRunOCC { get; set; }
        public string NextRunOCC { get; set; }
    }
}
