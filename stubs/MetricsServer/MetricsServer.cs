// Stand-in for the metrics server the tray uploads the metrics file to, which is not here. It
// listens on this machine (by default http://localhost:8733/metrics/, the tray's MetricsServerUrl)
// and keeps the body of each POST as a file in its folder, so a run can read what was sent.
//   mono MetricsServer.exe [prefix] [folder]
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace MetricsServer
{
    public class MetricsServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private int received;

        public MetricsServer(string prefix, string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            this.listener.Prefixes.Add(prefix);
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                if (context.Request.HttpMethod == "POST")
                {
                    string file = Path.Combine(this.folder, string.Format("metrics-{0:yyyyMMddHHmmss}-{1}.xml", DateTime.Now, Interlocked.Increment(ref this.received)));
                    using (FileStream output = File.Create(file))
                    {
                        context.Request.InputStream.CopyTo(output);
                    }
                    context.Response.StatusCode = 200;
                }
                else
                {
                    context.Response.StatusCode = 405;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8733/metrics/";
            string folder = args.Length > 1 ? args[1] : Path.Combine(Directory.GetCurrentDirectory(), "received");
            using (new MetricsServer(prefix, folder))
            {
                Console.WriteLine("Metrics server on {0}, keeping uploads in {1}; Ctrl+C stops it.", prefix, folder);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
