/*
 * Keeps one shared Logger for the process that appends timestamped entries to ConnectionSetup.log
 * in the temporary folder. StartLog opens the file once, Write only records between StartLog and
 * EndLog, and EndLog closes it; one lock serializes all three.
 */
using System;
using System.Globalization;
using System.IO;

namespace Tracer
{
    public enum TLogSeverity
    {
        sInformational,
        sError
    }

    /// <summary>The wizard's trace log: ConnectionSetup.log in the temporary folder, one line per entry.</summary>
    public class Logger
    {
        private static readonly Logger _instance = new Logger();
        private readonly object _lock = new object();
        private StreamWriter _writer;

        public static Logger GetInstance()
        {
            return _instance;
        }

        public void StartLog()
        {
            lock (_lock)
            {
                if (_writer == null)
                {
                    // Opens in append mode, so lines from earlier runs stay; AutoFlush puts each
                    // entry on disk at once.
                    _writer = new StreamWriter(Path.Combine(Path.GetTempPath(), "ConnectionSetup.log"), true) { AutoFlush = true };
                }
            }
        }

        public void Write(TLogSeverity severity, string message)
        {
            lock (_lock)
            {
                if (_writer != null)
                {
                    _writer.WriteLine("{0} {1} {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), severity, message);
                }
            }
        }

        public void EndLog()
        {
            lock (_lock)
            {
                if (_writer != null)
                {
                    _writer.Dispose();
                    // Clearing the writer lets a later StartLog open the file again.
                    _writer = null;
                }
            }
        }
    }
}
