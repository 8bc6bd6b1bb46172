using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using MiteVel.Utilities.VCUtilities;

namespace WelbeLio.Logger
{
    /// <summary>
    /// Logs one line per message to a file in the product's Logs folder, named after the process
    /// until the host names it.
    /// </summary>
    [Export(typeof(ILogger))]
    public class FileLogger : ILogger
    {
        private readonly object sync = new object();
        private string logName = Process.GetCurrentProcess().ProcessName + ".log";

        public void SetLogName(string fileName)
        {
            this.logName = fileName;
        }

        public void Log(string message, Category category, Priority priority)
        {
            try
            {
                string folder = Path.Combine(VCPathManager.VCProgramDataPath, "Logs");
                lock (this.sync)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, this.logName),
                        string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}{4}", DateTime.Now, category, priority, message, Environment.NewLine));
                }
            }
            catch (IOException)
            {
                // A log that cannot be written never stops the host.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
