// Replacement for the ERP web server that the app talks to: serves a site folder, ends sessions
// (Navigator/Kick) and hands out files (Company/Download), on loopback only.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;

namespace ErpServerStub
{
    public record Kick(string SesKey, string DevType, string Method);

    public class ErpServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string site;

        public string Url { get; }
        public ConcurrentQueue<Kick> EndedSessions { get; } = new ConcurrentQueue<Kick>();

        /// <summary>Port 0 takes a free loopback port.</summary>
        public ErpServer(string site, int port = 0)
        {
            this.site = Path.GetFullPath(site);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        void OnContext(IAsyncResult ar)
        {
            HttpListenerContext context;
            try { context = listener.EndGetContext(ar); }
            catch (Exception) { return; }
            listener.BeginGetContext(OnContext, null);
            using (var response = context.Response)
            {
                try { Handle(context.Request, response); }
                catch (Exception e) { Console.WriteLine(e); response.StatusCode = 500; }
            }
        }

        void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            Console.WriteLine(request.HttpMethod + " " + path);
            string file = null;
            if (path.Equals("/zenvato/api/Navigator/Kick", StringComparison.OrdinalIgnoreCase))
            {
                var kick = new Kick(request.Headers["sesKey"], request.Headers["devType"], request.HttpMethod);
                EndedSessions.Enqueue(kick);
                Console.WriteLine("Session ended: " + kick);
                return;
            }
            if (path.Equals("/api/Company/Download", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
            {
                using var reader = new StreamReader(request.InputStream);
                string name = HttpUtility.ParseQueryString(reader.ReadToEnd())["FileName"];
                file = name == null ? null : Find("downloads/" + name);
            }
            else if (request.HttpMethod == "GET")
                file = Find(Uri.UnescapeDataString(path));

            if (file == null)
            {
                response.StatusCode = 404;
                response.StatusDescription = "Not Found";
                return;
            }
            byte[] data = File.ReadAllBytes(file);
            response.ContentType = file.EndsWith(".html") ? "text/html" : file.EndsWith(".xml") ? "text/xml" : "application/octet-stream";
            response.OutputStream.Write(data, 0, data.Length);
        }

        /// <summary>The file under the site folder whose path matches, ignoring case; null if none.</summary>
        string Find(string path)
        {
            string current = site;
            foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Directory.Exists(current)) return null;
                current = Directory.EnumerateFileSystemEntries(current)
                    .FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                if (current == null) return null;
            }
            return File.Exists(current) ? current : null;
        }

        public void Dispose() => listener.Close();
    }

    static class Program
    {
        static void Main(string[] args)
        {
            string site = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "site");
            string url = args.Length > 1 ? args[1] : "http://127.0.0.1:5080";
            using var server = new ErpServer(site, new Uri(url).Port);
            Console.WriteLine("ERP server replacement serving " + site + " on " + server.Url + "/ (Enter stops it)");
            if (Console.ReadLine() == null)
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
