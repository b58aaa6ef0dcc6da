using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace DraroTec.Core.Tests
{
    /// <summary>
    /// The tests' own update server: serves the files a test puts in it on 127.0.0.1, 404 for the rest.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();

        public string Url { get; }

        public UpdateServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        public void AddVersion(string name, int major, int minor, int build, string installer = "DraroTec_Install_Version_1.msi")
        {
            Files[name] = Encoding.UTF8.GetBytes(
                $"<VelneVia><DownloadUrlMsi>{Url}{installer}</DownloadUrlMsi><Major>{major}</Major><Minor>{minor}</Minor><Build>{build}</Build><MinorRevision>0</MinorRevision></VelneVia>");
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                if (Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out byte[] body))
                {
                    context.Response.ContentLength64 = body.Length;
                    await context.Response.OutputStream.WriteAsync(body);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
