// Stand-in for the advanced disk-test library, a disk maker's code that is not here. The disk is
// what a run gives: the file or device named by the DISKTEST_DEVICE environment variable. The
// quick test reads its first QuickTestBytes, the extensive one reads it to its end; each writes
// report <n> to DiskTest<n>.txt in the report folder (the device, the test, the bytes read, the
// read errors and the result), which ExportToHtml turns into a page.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace HardwareTests
{
    public enum DiskTestStatus
    {
        AlreadyRunning,
        UnableToInitialize,
        NoDevice,
        Success,
        Canceled
    }

    public class DiskTest
    {
        public const long QuickTestBytes = 64L << 20;

        private readonly string reportFolder;
        private readonly object sync = new object();
        private Thread running;
        private volatile bool abort;

        public DiskTest(string reportFolder)
        {
            this.reportFolder = reportFolder;
        }

        public event Action<double> Progress;

        /// <summary>
        /// Whether the run gives a disk to test.
        /// </summary>
        public static bool HasDevice
        {
            get
            {
                string device = Environment.GetEnvironmentVariable("DISKTEST_DEVICE");
                return !string.IsNullOrEmpty(device) && File.Exists(device);
            }
        }

        /// <summary>
        /// The test ended: its status and the number of its report (0 for none).
        /// </summary>
        public event Action<DiskTestStatus, int> Finished;

        public string ReportPath(int reportNumber)
        {
            return Path.Combine(this.reportFolder, "DiskTest" + reportNumber.ToString(CultureInfo.InvariantCulture) + ".txt");
        }

        /// <summary>
        /// Starts the test on a thread of its own; Finished tells how it ended.
        /// </summary>
        public void Start(bool quickTest)
        {
            lock (this.sync)
            {
                if (this.running != null)
                {
                    this.OnFinished(DiskTestStatus.AlreadyRunning, 0);
                    return;
                }
                this.abort = false;
                this.running = new Thread(() => this.Run(quickTest)) { IsBackground = true };
                this.running.Start();
            }
        }

        public void Abort()
        {
            this.abort = true;
        }

        public void ExportToHtml(int reportNumber, string htmlFilePath)
        {
            string rows = string.Concat(File.ReadAllLines(this.ReportPath(reportNumber)).Select(line =>
            {
                int equal = line.IndexOf('=');
                return "<tr><th>" + WebUtility.HtmlEncode(line.Substring(0, equal)) + "</th><td>" + WebUtility.HtmlEncode(line.Substring(equal + 1)) + "</td></tr>\r\n";
            }));
            File.WriteAllText(htmlFilePath, "<html><body><h1>Disk test report " + reportNumber.ToString(CultureInfo.InvariantCulture) + "</h1><table>\r\n" + rows + "</table></body></html>");
        }

        private void Run(bool quickTest)
        {
            DiskTestStatus status;
            int reportNumber = 0;
            string device = Environment.GetEnvironmentVariable("DISKTEST_DEVICE");
            try
            {
                if (!HasDevice)
                {
                    status = DiskTestStatus.NoDevice;
                }
                else
                {
                    Directory.CreateDirectory(this.reportFolder);
                    reportNumber = Directory.GetFiles(this.reportFolder, "DiskTest*.txt").Select(f => Path.GetFileNameWithoutExtension(f).Substring(8))
                        .Select(n => { int i; return int.TryParse(n, out i) ? i : 0; }).DefaultIfEmpty(0).Max() + 1;
                    status = this.Read(device, quickTest, reportNumber);
                }
            }
            catch (Exception)
            {
                status = DiskTestStatus.UnableToInitialize;
            }
            lock (this.sync)
            {
                this.running = null;
            }
            this.OnFinished(status, status == DiskTestStatus.Success ? reportNumber : 0);
        }

        private DiskTestStatus Read(string device, bool quickTest, int reportNumber)
        {
            long read = 0;
            int errors = 0;
            using (FileStream stream = new FileStream(device, FileMode.Open, FileAccess.Read))
            {
                long length = quickTest ? Math.Min(QuickTestBytes, stream.Length) : stream.Length;
                byte[] buffer = new byte[1 << 20];
                while (read < length)
                {
                    if (this.abort)
                    {
                        return DiskTestStatus.Canceled;
                    }
                    try
                    {
                        int count = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, length - read));
                        if (count == 0)
                        {
                            break;
                        }
                        read += count;
                    }
                    catch (IOException)
                    {
                        errors++;
                        read = Math.Min(length, read + buffer.Length);
                        stream.Seek(read, SeekOrigin.Begin);
                    }
                    Action<double> progress = this.Progress;
                    if (progress != null)
                    {
                        progress(length == 0 ? 100 : read * 100.0 / length);
                    }
                }
            }
            File.WriteAllLines(this.ReportPath(reportNumber), new[]
            {
                "Device=" + device,
                "Test=" + (quickTest ? "Quick" : "Extensive"),
                "Date=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                "BytesRead=" + read.ToString(CultureInfo.InvariantCulture),
                "ReadErrors=" + errors.ToString(CultureInfo.InvariantCulture),
                "Result=" + (errors == 0 ? "Pass" : "Fail")
            });
            return DiskTestStatus.Success;
        }

        private void OnFinished(DiskTestStatus status, int reportNumber)
        {
            Action<DiskTestStatus, int> finished = this.Finished;
            if (finished != null)
            {
                finished(status, reportNumber);
            }
        }
    }
}
