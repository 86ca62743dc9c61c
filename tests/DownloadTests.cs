/*
 * Exercises DownloadManager, FileDownloader and SecureCommunicationManager against servers on the
 * loopback interface. Each test gets its own LocalHttpServer and a fresh temporary directory, both
 * removed in Dispose, which xUnit calls after every test because it creates a new class instance
 * per test. The download tests check counters, events, saved names and contents, duplicates,
 * errors, waiting with timeouts and abort. The certificate test runs a TLS server with a
 * self-signed certificate and checks what was recorded about the host.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Quaretix.InShop.BasicInterfaces;
using Quaretix.InShop.Misc;
using Quaretix.InShop.Misc.Utils;
using Xunit;

namespace Quaretix.InShop.Utils.Tests
{
    public class DownloadTests : IDisposable
    {
        private readonly LocalHttpServer _server = new LocalHttpServer();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "qdl-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            _server.Dispose();
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        /// <summary>
        /// One flag serves both abort interfaces. It is volatile so that a value written on one
        /// thread is seen by the download code on another.
        /// </summary>
        class Abort : IAbortableAction, IAbortRequest
        {
            public volatile bool Requested;
            public bool IsAbortRequested() => Requested;
        }

        [Fact]
        public async Task DownloadManagerSavesFilesInParallel()
        {
            var manager = new DownloadManager(2, null, "127.0.0.1");
            var events = new ConcurrentBag<DownloadCompletedEventArgs>();
            var names = new ConcurrentBag<string>();
            manager.DownloadCompleted += (s, e) => events.Add(e);
            foreach (string name in new[] { "disp", "png", "octet", "text", "photo", "missing" })
                manager.Enqueue(_server.BaseUrl + name, Path.Combine(_dir, "sub", name), names.Add);
            await manager.WaitToFinishAsync();

            Assert.Equal(6, manager.Total);
            // Completed counts only successes, so five successes plus one error make up the total
            // of six.
            Assert.Equal(5, manager.Completed);
            Assert.Equal(1, manager.WithError);
            Assert.Equal(0, manager.InProgress);
            // The save callback receives the final file name with an extension the manager
            // appended. The missing address never calls it.
            Assert.Equal(new[] { "disp.pdf", "octet.bin", "photo.jpg", "png.png", "text.bin" }, names.OrderBy(n => n));
            Assert.Equal(LocalHttpServer.Body("/png"), File.ReadAllText(Path.Combine(_dir, "sub", "png.png")));
            // Failures are reported through the event rather than thrown: the missing address
            // arrives with Success false and an HttpRequestException.
            DownloadCompletedEventArgs failed = events.Single(e => !e.Success);
            Assert.Equal(_server.BaseUrl + "missing", failed.Url);
            Assert.IsType<HttpRequestException>(failed.Error);
            Assert.Equal(5, events.Count(e => e.Success));
        }

        [Fact]
        public async Task DownloadManagerStopsOnAbort()
        {
            var abort = new Abort();
            var manager = new DownloadManager(1, abort, "127.0.0.1");
            // The first file's callback requests abort. With one download at a time, the two
            // queued items are expected not to be saved.
            manager.Enqueue(_server.BaseUrl + "png", Path.Combine(_dir, "a"), path => abort.Requested = true);
            manager.Enqueue(_server.BaseUrl + "png", Path.Combine(_dir, "b"));
            manager.Enqueue(_server.BaseUrl + "png", Path.Combine(_dir, "c"));
            await manager.WaitToFinishAsync();

            Assert.Equal(3, manager.Total);
            Assert.Equal(1, manager.Completed);
            Assert.False(File.Exists(Path.Combine(_dir, "b.png")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task FileDownloaderDownloadsEachAddressOnce(bool asyncMode)
        {
            // Both modes run the same steps and differ only in the handlers. Only the async mode
            // is expected to report the duplicate request's user data "two".
            var downloader = new FileDownloader { AsyncMode = asyncMode };
            var completed = new ConcurrentBag<object>();
            var addresses = new ConcurrentBag<string>();
            int queued = 0, finished = 0;
            downloader.DownloadFilesCountChanged += (s, e) => Interlocked.Increment(ref queued);
            if (asyncMode)
            {
                downloader.OnFileCompletedAsync += (s, e) => { completed.Add(e.UserData ?? e.Url); addresses.Add(e.Url); return Task.CompletedTask; };
                downloader.DownloadedFilesCountChangedAsync += (s, e) => { Interlocked.Increment(ref finished); return Task.CompletedTask; };
            }
            else
            {
                downloader.OnFileCompleted += (s, e) => { completed.Add(e.UserData ?? e.Url); addresses.Add(e.Url); };
                downloader.DownloadedFilesCountChanged += (s, e) => Interlocked.Increment(ref finished);
            }
            string dirA = Path.Combine(_dir, "a"), dirB = Path.Combine(_dir, "b");

            Assert.False(downloader.IsDownloadCalled);
            string first = downloader.Download(_server.BaseUrl + "img/12.jpg", dirA, "one");
            Assert.True(downloader.IsDownloadCalled);
            Assert.Equal(Path.Combine(dirA, "12.jpg"), first);
            // A second request for the same address returns the first file's path instead of
            // downloading again. The copy into dirB happens only in CopyDuplicateFilesAsync.
            Assert.Equal(first, downloader.Download(_server.BaseUrl + "img/12.jpg", dirB, "two"));
            Assert.Equal(Path.Combine(dirA, "p.png"), downloader.Download(new Uri(_server.BaseUrl + "png"), dirA, "p.png", FileDownloader.eDownloadType.WebRequest_Async, 5000, "three"));
            string unnamed = downloader.Download(new Uri(_server.BaseUrl + "text"), dirA, null, FileDownloader.eDownloadType.WebClient_FileAsync, 0);
            Assert.EndsWith(".down", unnamed);
            downloader.Download(_server.BaseUrl + "missing/x.jpg", dirA);
            downloader.Download(new Uri(_server.BaseUrl + "missing/y"), dirA, "y", FileDownloader.eDownloadType.WebRequest_Async, 5000);
            // The same missing address for another folder is a duplicate, so five distinct
            // addresses are counted below, two of them failing.
            downloader.Download(new Uri(_server.BaseUrl + "missing/y"), dirB, "y", FileDownloader.eDownloadType.WebRequest_Async, 5000);

            Assert.True(await downloader.WaitForAllDownloadedAsync(TimeSpan.FromSeconds(20)));
            Assert.True(downloader.IsAllDownloaded());
            Assert.True(downloader.WaitingForAllDownloaded());
            Assert.Equal(5, downloader.CountFileForDownload);
            Assert.Equal(5, downloader.CountFileDownloaded);
            Assert.Equal(2, downloader.CountFileDownloadedWithError);
            Assert.Equal(3, downloader.CountFileDownloadedWithSuccess);
            Assert.Equal(5, queued);
            Assert.Equal(5, finished);
            Assert.Equal(LocalHttpServer.Body("/img/12.jpg"), File.ReadAllText(first));
            Assert.Equal(LocalHttpServer.Body("/png"), File.ReadAllText(Path.Combine(dirA, "p.png")));
            Assert.Equal(LocalHttpServer.Body("/text"), File.ReadAllText(unnamed));

            await downloader.CopyDuplicateFilesAsync();
            Assert.Equal(LocalHttpServer.Body("/img/12.jpg"), File.ReadAllText(Path.Combine(dirB, "12.jpg")));
            // Copying is deferred until this call. Afterwards dirB holds the same content, and the
            // copy is counted once.
            Assert.Equal(1, downloader.CountDuplicateFilesCopied);
            Assert.Contains("one", completed);
            Assert.Contains("three", completed);
            Assert.Equal(asyncMode, completed.Contains("two"));
            Assert.Contains(_server.BaseUrl + "png", addresses);

            List<string> errors = downloader.GetErrors();
            Assert.Equal(2, errors.Count);
            // Errors are kept per address in three forms: readable lines from GetErrors, the
            // Errors dictionary keyed by URL, and the last error text.
            Assert.Contains(errors, e => e.StartsWith("Download file from \"" + _server.BaseUrl + "missing/x.jpg"));
            Assert.Contains(_server.BaseUrl + "missing/y", downloader.Errors.Keys);
            Assert.Contains("404", downloader.LastError);
            Assert.Equal("CountFileForDownload(5) Success(3) Error(2) LastError: " + downloader.LastError, downloader.StrActualState);
        }

        [Fact]
        public async Task FileDownloaderWaitsRejectsAndAborts()
        {
            var downloader = new FileDownloader();
            // A string that is not an absolute address throws. A well-formed mailto address
            // returns an empty path and is not queued.
            Assert.Throws<UriFormatException>(() => downloader.Download("not an address", _dir));
            Assert.Equal(string.Empty, downloader.Download(new Uri("mailto:a@example.cz"), _dir, "m", FileDownloader.eDownloadType.WebRequest_Async, 100));
            Assert.Equal(0, downloader.CountFileForDownload);
            Assert.True(downloader.IsAllDownloaded());

            var abort = new Abort();
            downloader.AbortRequest = abort;
            // The slow address keeps this download pending. A second downloader meanwhile finishes
            // on its own, so pending work is not shared between instances.
            downloader.Download(_server.BaseUrl + "slow", _dir);
            var other = new FileDownloader();
            other.Download(_server.BaseUrl + "png", Path.Combine(_dir, "other"));
            Assert.True(other.WaitingForAllDownloaded(TimeSpan.FromSeconds(20)));
            Assert.False(downloader.IsAllDownloaded());
            Assert.False(downloader.WaitingForAllDownloaded(TimeSpan.FromMilliseconds(10)));
            Assert.False(await downloader.WaitForAllDownloadedAsync(TimeSpan.FromMilliseconds(200)));
            abort.Requested = true;
            var watch = Stopwatch.StartNew();
            // Once abort is requested, the wait returns false well within a second instead of
            // running to its timeout.
            Assert.False(await downloader.WaitForAllDownloadedAsync(TimeSpan.FromSeconds(20)));
            Assert.True(watch.ElapsedMilliseconds < 1000);
            // Abort only ends the waiting: the slow download still completes and counts as a
            // success.
            Assert.True(downloader.WaitingForAllDownloaded(TimeSpan.FromSeconds(20)));
            Assert.Equal(1, downloader.CountFileDownloadedWithSuccess);
        }

        static X509Certificate2 SelfSignedCertificate(string dir)
        {
            Directory.CreateDirectory(dir);
            string key = Path.Combine(dir, "key.pem"), cert = Path.Combine(dir, "cert.pem"), pfx = Path.Combine(dir, "cert.pfx");
            void Run(string arguments)
            {
                // Runs the openssl command-line tool, found through PATH. Standard error is
                // drained before WaitForExit so that a full pipe cannot block the process.
                var process = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true });
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            // Makes a two-day RSA certificate whose CN and subject alternative name are localhost,
            // so the name matches the request.
            Run($"req -x509 -newkey rsa:2048 -nodes -keyout \"{key}\" -out \"{cert}\" -days 2 -subj /CN=localhost -addext subjectAltName=DNS:localhost");
            // Bundles the key and certificate into a password-protected PKCS#12 file that
            // X509Certificate2 loads together with the private key.
            Run($"pkcs12 -export -inkey \"{key}\" -in \"{cert}\" -out \"{pfx}\" -passout pass:test -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            return new X509Certificate2(pfx, "test");
        }

        [Fact]
        public async Task RecordsCertificatesOfRequestedHosts()
        {
            X509Certificate2 certificate = SelfSignedCertificate(_dir);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task server = Task.Run(async () =>
            {
                using (TcpClient client = await listener.AcceptTcpClientAsync())
                using (var ssl = new SslStream(client.GetStream()))
                {
                    // The handshake is expected to fail because the client rejects the untrusted
                    // certificate. The error is ignored so that the server task still ends.
                    try { await ssl.AuthenticateAsServerAsync(certificate); } catch (Exception) { }
                }
            });

            // Init is called twice and must not throw. It has to run before the request so that
            // the certificate check is recorded.
            SecureCommunicationManager.Init();
            SecureCommunicationManager.Init();
            var request = (HttpWebRequest)WebRequest.Create($"https://localhost:{port}/x");
            request.Timeout = 10000;
            Assert.Throws<WebException>(() => request.GetResponse().Dispose());
            await server;
            listener.Stop();

            // Results can be looked up by full URL or by host name. Hosts never contacted, and an
            // empty string, give unknown.
            Assert.Equal(CertificateValidityEnum.certificate_untrusted, SecureCommunicationManager.IsValidCertificate($"https://localhost:{port}/x"));
            Assert.Equal(CertificateValidityEnum.certificate_untrusted, SecureCommunicationManager.IsValidCertificate("localhost"));
            Assert.Equal(CertificateValidityEnum.unknown, SecureCommunicationManager.IsValidCertificate("never.asked.example"));
            Assert.Equal(CertificateValidityEnum.unknown, SecureCommunicationManager.IsValidCertificate(""));
            Assert.NotEqual((SecurityProtocolType)0, ServicePointManager.SecurityProtocol & SecurityProtocolType.Tls12);
        }
    }
}
