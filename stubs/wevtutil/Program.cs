// Stand-in for the platform's wevtutil.exe (event log command line), with only the command the
// product runs: "qe <log> [/rd:true] /f:xml /q:<query>", which prints the events of the log that
// match the query, one Event element a line, newest first with /rd:true.
// The logs are files of the folder the WEVTUTIL_LOGS environment variable names: <log>.xml, the
// log's name with "/" written "%4" as the platform names its log files (for example
// Microsoft-Windows-Diagnostics-Performance%4Operational.xml), whose root holds the log's events
// oldest first, in the platform's event XML. A log without a file has no events. Of the XPath
// query, the EventID and Level values it names are applied: an event matches when its
// System/EventID is one of the EventID values and its System/Level one of the Level values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace wevtutil
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2 || !args[0].Equals("qe", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("wevtutil stand-in: only qe <log> is known");
                return 1;
            }

            string query = Option(args, "/q:") ?? string.Empty;
            string format = Option(args, "/f:");
            if (format != null && !format.Equals("xml", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("wevtutil stand-in: only /f:xml is known");
                return 1;
            }

            string[] ids = Values(query, "EventID");
            string[] levels = Values(query, "Level");
            string folder = Environment.GetEnvironmentVariable("WEVTUTIL_LOGS");
            string file = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, args[1].Replace("/", "%4") + ".xml");
            IEnumerable<XElement> events = file != null && File.Exists(file) ? XElement.Load(file).Elements() : new XElement[0];
            if (string.Equals(Option(args, "/rd:"), "true", StringComparison.OrdinalIgnoreCase))
            {
                events = events.Reverse();
            }

            foreach (XElement item in events)
            {
                XElement system = item.Elements().FirstOrDefault(e => e.Name.LocalName == "System");
                if (system != null && Matches(system, "EventID", ids) && Matches(system, "Level", levels))
                {
                    Console.WriteLine(item.ToString(SaveOptions.DisableFormatting));
                }
            }
            return 0;
        }

        private static string Option(string[] args, string prefix)
        {
            string option = args.FirstOrDefault(a => a.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            return option == null ? null : option.Substring(prefix.Length).Trim('"');
        }

        private static string[] Values(string query, string name)
        {
            return Regex.Matches(query, name + @"\s*=\s*(\d+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        private static bool Matches(XElement system, string name, string[] values)
        {
            XElement element = system.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            return values.Length == 0 || (element != null && values.Contains(element.Value.Trim()));
        }
    }
}
