// Stand-in for the platform's schtasks.exe (Windows Task Scheduler command line), with only the
// commands the product runs: /end, /change /disable and /delete, each on one task named by /TN.
// The tasks are kept in the task store shared with the TaskScheduler.dll stand-in
// (stubs/TaskScheduler): a text file named by the TASK_STORE environment variable, one task a
// line, "<task path>|<state>", states Ready, Running and Disabled, optionally followed by
// "|<next run time>"; /end and /change set the state and keep the other fields. /delete needs /F.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace schtasks
{
    class Program
    {
        static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0].ToLowerInvariant() : string.Empty;
            int nameIndex = Array.FindIndex(args, a => a.Equals("/TN", StringComparison.OrdinalIgnoreCase)) + 1;
            if (nameIndex == 0 || nameIndex >= args.Length || (command != "/end" && command != "/change" && command != "/delete"))
            {
                Console.Error.WriteLine("schtasks stand-in: unknown arguments");
                return 1;
            }

            string taskName = args[nameIndex];
            string storePath = Environment.GetEnvironmentVariable("TASK_STORE");
            List<string> tasks = !string.IsNullOrEmpty(storePath) && File.Exists(storePath)
                ? File.ReadAllLines(storePath).ToList() : new List<string>();
            int index = tasks.FindIndex(t => t.Split('|')[0].TrimStart('\\').Equals(taskName.TrimStart('\\'), StringComparison.OrdinalIgnoreCase));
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
                if (!args.Any(a => a.Equals("/DISABLE", StringComparison.OrdinalIgnoreCase)))
                {
                    Console.Error.WriteLine("schtasks stand-in: unknown arguments");
                    return 1;
                }
                fields[1] = "Disabled";
                tasks[index] = string.Join("|", fields);
                Console.WriteLine("{0}: disabled", taskName);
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
    }
}
