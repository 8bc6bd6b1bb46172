// Stand-in for the platform's schtasks.exe (Windows Task Scheduler command line), with only the
// commands the product runs: /end, /change /disable or /enable, /delete and /create /xml, each on
// one task named by /TN. /create takes the task's calendar trigger from the definition file: its
// next run is the first start time of the trigger's days (weekly days of the week, monthly days
// of the month) from now.
// The tasks are kept in the task store shared with the TaskScheduler.dll stand-in
// (stubs/TaskScheduler): a text file named by the TASK_STORE environment variable, one task a
// line, "<task path>|<state>", states Ready, Running and Disabled, optionally followed by
// "|<next run time>"; /end and /change set the state and keep the other fields. /delete needs /F.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace schtasks
{
    class Program
    {
        static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0].ToLowerInvariant() : string.Empty;
            int nameIndex = Array.FindIndex(args, a => a.Equals("/TN", StringComparison.OrdinalIgnoreCase)) + 1;
            if (nameIndex == 0 || nameIndex >= args.Length || (command != "/end" && command != "/change" && command != "/delete" && command != "/create"))
            {
                Console.Error.WriteLine("schtasks stand-in: unknown arguments");
                return 1;
            }

            string taskName = args[nameIndex];
            string storePath = Environment.GetEnvironmentVariable("TASK_STORE");
            List<string> tasks = !string.IsNullOrEmpty(storePath) && File.Exists(storePath)
                ? File.ReadAllLines(storePath).ToList() : new List<string>();
            int index = tasks.FindIndex(t => t.Split('|')[0].TrimStart('\\').Equals(taskName.TrimStart('\\'), StringComparison.OrdinalIgnoreCase));
            if (command == "/create")
            {
                int xmlIndex = Array.FindIndex(args, a => a.Equals("/XML", StringComparison.OrdinalIgnoreCase)) + 1;
                if (xmlIndex == 0 || xmlIndex >= args.Length || !File.Exists(args[xmlIndex]))
                {
                    Console.Error.WriteLine("schtasks stand-in: no task definition");
                    return 1;
                }
                string task = "\\" + taskName.TrimStart('\\') + "|Ready|" + NextRun(XDocument.Load(args[xmlIndex])).ToString("yyyy-MM-dd HH:mm:ss");
                if (index < 0)
                {
                    tasks.Add(task);
                }
                else
                {
                    tasks[index] = task;
                }
                File.WriteAllLines(storePath, tasks);
                Console.WriteLine("{0}: created", taskName);
                return 0;
            }
            if (index < 0)
            {
                Console.Error.WriteLine("schtasks stand-in: no such task");
                return 1;
            }

            string[] fields = tasks[index].Split('|');
            if (fields.Length < 2)
            {
                fields = new[] { fields[0], string.Empty };
            }
            if (command == "/end")
            {
                if (fields[1] == "Running")
                {
                    fields[1] = "Ready";
                    tasks[index] = string.Join("|", fields);
                }
                Console.WriteLine("{0}: ended", taskName);
            }
            else if (command == "/change")
            {
                bool enable = args.Any(a => a.Equals("/ENABLE", StringComparison.OrdinalIgnoreCase));
                if (!enable && !args.Any(a => a.Equals("/DISABLE", StringComparison.OrdinalIgnoreCase)))
                {
                    Console.Error.WriteLine("schtasks stand-in: unknown arguments");
                    return 1;
                }
                fields[1] = enable ? "Ready" : "Disabled";
                tasks[index] = string.Join("|", fields);
                Console.WriteLine("{0}: {1}", taskName, enable ? "enabled" : "disabled");
            }
            else
            {
                if (!args.Any(a => a.Equals("/F", StringComparison.OrdinalIgnoreCase)))
                {
                    Console.Error.WriteLine("schtasks stand-in: unknown arguments");
                    return 1;
                }
                tasks.RemoveAt(index);
                Console.WriteLine("{0}: deleted", taskName);
            }

            File.WriteAllLines(storePath, tasks);
            return 0;
        }

        /// <summary>
        /// The first start of the definition's calendar trigger from now: the start boundary's
        /// time of day on the next of its days of the week, or of its days of the month.
        /// </summary>
        private static DateTime NextRun(XDocument definition)
        {
            XElement trigger = definition.Descendants().First(e => e.Name.LocalName == "CalendarTrigger");
            DateTime start = DateTime.Parse(trigger.Elements().First(e => e.Name.LocalName == "StartBoundary").Value);
            string[] weekDays = trigger.Descendants().Where(e => e.Parent != null && e.Parent.Name.LocalName == "DaysOfWeek").Select(e => e.Name.LocalName).ToArray();
            int[] monthDays = trigger.Descendants().Where(e => e.Name.LocalName == "Day").Select(e => int.Parse(e.Value)).ToArray();
            DateTime run = DateTime.Today + start.TimeOfDay;
            for (int i = 0; i < 62; i++, run = run.AddDays(1))
            {
                if (run > DateTime.Now && (weekDays.Contains(run.DayOfWeek.ToString()) || monthDays.Contains(run.Day)))
                {
                    break;
                }
            }
            return run;
        }
    }
}
