/*
 * Runs the download tests' HTTP server: the constructor picks a free loopback port, starts an
 * HttpListener on it and leaves the accept loop running on a background task. Each request is
 * answered on its own task, so a slow answer does not hold up others. Dispose closes the listener,
 * which ends the accept loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Quaretix.InShop.Utils.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 for the download tests. Paths: /disp (Content-Disposition
    /// report.pdf), /png, /octet, /text, /slow (answers after 1.5 s), /missing... (404); any other path
    /// answers image/jpeg. The body is "body of " and the path.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LocalHttpServer()
        {
            // Port 0 lets the operating system pick a free port; the probe is stopped again so
            // that the listener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // The loop runs without being awaited, so the constructor returns as soon as the
            // listener is started.
            Task.Run(ServeAsync);
        }

        public string BaseUrl { get; }

        public static string Body(string path) => "body of " + path;

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // GetContextAsync throws once the listener is closed, and that exception is
                    // what ends the loop.
                    return;
                }
                // Not awaited, so the next request can be accepted while this one waits, as /slow
                // does for 1.5 s.
                _ = Task.Run(() => AnswerAsync(context));
            }
        }

        private static async Task AnswerAsync(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            HttpListenerResponse response = context.Response;
            // Every path starting with "/missing" shares one case, while the body still echoes the
            // full path.
            switch (path.StartsWith("/missing") ? "/missing" : path)
            {
                case "/disp":
                    response.ContentType = "application/octet-stream";
                    response.AddHeader("Content-Disposition", "attachment; filename=\"report.pdf\"");
                    break;
                case "/png": response.ContentType = "image/png"; break;
                case "/octet": response.ContentType = "application/octet-stream"; break;
                case "/text": response.ContentType = "text/plain"; break;
                case "/slow": await Task.Delay(1500); break;
                case "/missing": response.StatusCode = 404; break;
                default: response.ContentType = "image/jpeg"; break;
            }
            byte[] body = Encoding.UTF8.GetBytes(Body(path));
            // The length is set before writing, and even 404 answers carry the body text.
            response.ContentLength64 = body.Length;
            await response.OutputStream.WriteAsync(body, 0, body.Length);
            response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
