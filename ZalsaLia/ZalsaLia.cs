using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ioloToolsTypeLib;
using ZalsaLia.Collection;

namespace ZalsaLia
{
    /// <summary>
    /// The tune-up tools a scan or clean runs, as a flag set (the saved tune-up options are such a
    /// set too). DiskDefrag and DD name the one disk defragmentation.
    /// </summary>
    [Flags]
    public enum ZalsaLiaTypes
    {
        RP = 1,
        DC = 2,
        DD = 4,
        DiskDefrag = DD,
        RecycleBinClean = 8
    }

    /// <summary>
    /// Runs the tune-up tools of AllaBex for the selected ZalsaLiaTypes. A scan sends one analysis
    /// report per tool and drive through IoloStatusEvent (disk defragmentation reports are kept in
    /// the disk scan log as well) and all of them through IoloScanFinishEvent; a clean sends
    /// &lt;Iolo&gt; with one element per tool run (PCCleanup: megabytes freed, DiskDefrag: percent,
    /// RegistryDefrag) through IoloCleanFinishEvent. Progress is in percent of the whole run.
    /// </summary>
    public class ZalsaLia
    {
        public delegate void IoloProgressEventHandle(int progress);
        public delegate void IoloScanFinishEventHandle(string result);
        public delegate void IoloStatusEventHandle(string status);
        public delegate void IoloToolStartEventHandle(string tool, bool isScan);
        public delegate void IoloCleanFinishEventHandle(string result);

        public event IoloProgressEventHandle IoloProgressEvent;
        public event IoloScanFinishEventHandle IoloScanFinishEvent;
        public event IoloStatusEventHandle IoloStatusEvent;
        public event IoloToolStartEventHandle IoloToolStartEvent;
        public event IoloCleanFinishEventHandle IoloCleanFinishEvent;

        private volatile bool _stop;

        public ZalsaLia()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// 028 hands in its localization folder; the runs and reports need none, so it is not kept.
        /// </summary>
        public ZalsaLia(string localizeDir)
        {
        }

        public string Language { get; set; }

        public void BeginIoloScanning(bool fix, ZalsaLiaTypes items)
        {
            if (fix)
            {
                RunClean(items);
            }
            else
            {
                RunScan(items);
            }
        }

        public void RunScan(ZalsaLiaTypes items)
        {
            XElement reports = new XElement("Iolo");
            Run(items, true, (name, tool, target) =>
            {
                string report = tool.Analyze(target);
                if (name == "DiskDefrag")
                {
                    DiskScanResultCollection.AddTempratureInfoToLogFile(report);
                }
                reports.Add(XElement.Parse(report));
                IoloStatusEvent?.Invoke(report);
            });
            IoloScanFinishEvent?.Invoke(reports.ToString(SaveOptions.DisableFormatting));
        }

        public void RunClean(ZalsaLiaTypes items)
        {
            long freedMegabytes = 0;
            List<double> defragmented = new List<double>();
            XElement result = new XElement("Iolo");
            Run(items, false, (name, tool, target) =>
            {
                string figure = tool.Fix(target);
                if (name == "PCCleanup")
                {
                    freedMegabytes += long.Parse(figure, CultureInfo.InvariantCulture);
                }
                else if (name == "DiskDefrag")
                {
                    defragmented.Add(double.Parse(figure, CultureInfo.InvariantCulture));
                }
                else
                {
                    result.Add(new XElement("RegistryDefrag"));
                }
            });
            if (items.HasFlag(ZalsaLiaTypes.DC) || items.HasFlag(ZalsaLiaTypes.RecycleBinClean))
            {
                result.Add(new XElement("PCCleanup", freedMegabytes));
            }
            if (defragmented.Count > 0)
            {
                result.Add(new XElement("DiskDefrag", defragmented.Average().ToString("0.00", CultureInfo.InvariantCulture)));
            }
            IoloCleanFinishEvent?.Invoke(result.ToString(SaveOptions.DisableFormatting));
        }

        public void StopScanning()
        {
            _stop = true;
        }

        public void StopCleaning()
        {
            _stop = true;
        }

        public string GetRescueList()
        {
            return AllaBex.ToolManager.GetRescueList();
        }

        public void RescueItem(int id)
        {
            AllaBex.ToolManager.RescueItem(id);
        }

        /// <summary>
        /// Runs one step per tool (disk defragmentation: per fixed drive) until all are done or a
        /// stop is asked; each step is announced through IoloToolStartEvent. The tools are those
        /// AllaBex keeps for the process, so progress is told here after each step.
        /// </summary>
        private void Run(ZalsaLiaTypes items, bool isScan, Action<string, ITool, string> step)
        {
            List<Tuple<string, Func<ITool>, string>> steps = new List<Tuple<string, Func<ITool>, string>>();
            if (items.HasFlag(ZalsaLiaTypes.DC) || items.HasFlag(ZalsaLiaTypes.RecycleBinClean))
            {
                string target = items.HasFlag(ZalsaLiaTypes.DC) ? (items.HasFlag(ZalsaLiaTypes.RecycleBinClean) ? "All" : "Files") : "RecycleBin";
                steps.Add(Tuple.Create<string, Func<ITool>, string>("PCCleanup", () => AllaBex.GetPCCleanupTool(null), target));
            }
            if (items.HasFlag(ZalsaLiaTypes.DD))
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady))
                {
                    steps.Add(Tuple.Create<string, Func<ITool>, string>("DiskDefrag", () => AllaBex.GetDiskDefragTool(null), drive.Name));
                }
            }
            if (items.HasFlag(ZalsaLiaTypes.RP))
            {
                steps.Add(Tuple.Create<string, Func<ITool>, string>("RegistryCompactor", () => AllaBex.GetRegCompactorTool(null), string.Empty));
            }

            for (int done = 0; done < steps.Count && !_stop; done++)
            {
                IoloToolStartEvent?.Invoke(steps[done].Item1, isScan);
                step(steps[done].Item1, steps[done].Item2(), steps[done].Item3);
                IoloProgressEvent?.Invoke((done + 1) * 100 / steps.Count);
            }
        }
    }
}
