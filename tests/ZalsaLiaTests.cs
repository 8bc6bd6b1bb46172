/*
 * Tests two parts of ZalsaLia. DiskScanResultCollection keeps one summary per volume in the
 * DiskScanResult.xml under the run's ProgramData. The ZalsaLia engine raises start, status,
 * progress and finish events during scans and cleans. Scan builds a minimal analysis report for
 * one volume, and Summaries loads the log file and returns its summary nodes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Xunit;
using ZalsaLia;
using ZalsaLia.Collection;

namespace Client.Tests
{
    [Collection("Framework")]
    public class ZalsaLiaTests
    {
        public ZalsaLiaTests()
        {
            TestEnvironment.Ensure();
        }

        private static string Scan(string letter, string files)
        {
            // For example, Scan("C", "10") gives <analysis_report><summary volume_letter="C"
            // fragmented_files="10"/></analysis_report>.
            return "<analysis_report><summary volume_letter=\"" + letter + "\" fragmented_files=\"" + files + "\"/></analysis_report>";
        }

        private static XmlNodeList Summaries()
        {
            // Single fails if the log is missing or if more than one copy exists under the run's
            // folder.
            string log = Directory.GetFiles(TestEnvironment.ProgramData, "DiskScanResult.xml", SearchOption.AllDirectories).Single();
            XmlDocument document = new XmlDocument();
            document.Load(log);
            return document.SelectNodes("/analysis_report/summary");
        }

        [Fact]
        public void DiskScanResultsAreKeptOnePerVolume()
        {
            DiskScanResultCollection.AddTempratureInfoToLogFile(Scan("C", "10"));
            DiskScanResultCollection.AddTempratureInfoToLogFile(Scan("D", "20"));
            // A second C report follows the D report, so the kept order shows whether the repeat
            // replaced the old C entry.
            DiskScanResultCollection.AddTempratureInfoToLogFile(Scan("C", "30"));
            // Not one ASCII letter: nothing is added.
            DiskScanResultCollection.AddTempratureInfoToLogFile(Scan("CD", "40"));

            XmlNodeList summaries = Summaries();
            // The expected order is D then C: the old C entry is dropped and the new one is
            // appended after D.
            Assert.Equal(new[] { "D", "C" }, summaries.Cast<XmlElement>().Select(s => s.GetAttribute("volume_letter")));
            XmlElement c = (XmlElement)summaries[1];
            Assert.Equal("30", c.GetAttribute("fragmented_files"));
            // Collected and ScanDateTime are not in the input, so the collection adds them to each
            // kept entry.
            Assert.Equal("false", c.GetAttribute("Collected"));
            Assert.NotEmpty(c.GetAttribute("ScanDateTime"));
        }

        [Fact]
        public void ScanReportsEachToolAndCleanSumsUpWhatItFixed()
        {
            ZalsaLia.ZalsaLia iolo = new ZalsaLia.ZalsaLia();
            List<string> started = new List<string>();
            List<string> reports = new List<string>();
            List<int> progress = new List<int>();
            string finished = null;
            // Each start is recorded as "tool scan" or "tool clean", so both the order and the
            // mode are checked.
            iolo.IoloToolStartEvent += (tool, isScan) => started.Add(tool + (isScan ? " scan" : " clean"));
            iolo.IoloStatusEvent += reports.Add;
            iolo.IoloProgressEvent += progress.Add;
            iolo.IoloScanFinishEvent += result => finished = result;
            iolo.IoloCleanFinishEvent += result => finished = result;

            // Both tools are selected, so two starts, two status reports and two progress steps
            // are expected.
            iolo.RunScan(ZalsaLiaTypes.DC | ZalsaLiaTypes.RP);
            Assert.Equal(new[] { "PCCleanup scan", "RegistryCompactor scan" }, started);
            Assert.Equal(new[] { "3", "2" }, reports.Select(r => XDocument.Parse(r).Root.Element("summary").Attribute("tool_id").Value));
            // With two tools, progress goes to half after the first and to full after the second.
            Assert.Equal(new[] { 50, 100 }, progress);
            // The scan result wraps one analysis_report for each tool that ran.
            Assert.Equal(2, XDocument.Parse(finished).Root.Elements("analysis_report").Count());

            // The recycle bin alone runs the cleanup too; a stop asked before the run ends it at once.
            started.Clear();
            // Selecting the recycle bin alone also starts the PCCleanup clean.
            iolo.RunClean(ZalsaLiaTypes.RecycleBinClean | ZalsaLiaTypes.RP);
            Assert.Equal(new[] { "PCCleanup clean", "RegistryCompactor clean" }, started);
            // Both finish handlers write the same variable, so it now holds the clean result
            // rather than the scan result.
            Assert.Equal("<Iolo><RegistryDefrag /><PCCleanup>0</PCCleanup></Iolo>", finished);
            iolo.StopCleaning();
            started.Clear();
            iolo.RunClean(ZalsaLiaTypes.DC);
            // StopCleaning was called before this run, so no tool starts even though DC is
            // selected.
            Assert.Empty(started);
        }
    }
}
