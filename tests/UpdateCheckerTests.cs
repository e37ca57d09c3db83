/*
 * Tests UpdateChecker against a local HttpListener on a free port. Paths ending in .json return
 * the current manifest text, paths ending in 99.zip return a fixed 200000-byte package, and all
 * others get 404. The constructor points the shared UpdateUrl setting at this server. Each test
 * sets manifest before calling CheckAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using WinUI.Services;
using Xunit;

namespace WinUI.Tests
{
    public class UpdateCheckerTests : IDisposable
    {
        private static readonly byte[] Package = new byte[200000];
        private readonly HttpListener listener = new HttpListener();
        private readonly string baseUrl = "http://localhost:" + FreePort() + "/";
        private string manifest;

        public UpdateCheckerTests()
        {
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Task.Run(Serve);
            // Written through the indexer because UpdateUrl has no setter.
            WinUI.Properties.Settings.Default["UpdateUrl"] = baseUrl + "update/version.json";
        }

        public void Dispose()
        {
            listener.Close();
        }

        [Fact]
        public async Task NewerVersion_IsFoundAndDownloaded()
        {
            manifest = "{\"Version\":\"99.0.0\",\"PackageUrl\":\"WinUI-99.zip\"}";

            UpdateInfo update = await UpdateChecker.CheckAsync();

            // Shows the relative name resolved against the manifest's update/ folder.
            Assert.Equal(baseUrl + "update/WinUI-99.zip", update.PackageUrl);
            string path = Path.GetTempFileName();
            List<int> reported = new List<int>();
            await UpdateChecker.DownloadAsync(update, path, new SyncProgress(reported.Add));
            Assert.Equal(Package, File.ReadAllBytes(path));
            // Only the last report is checked, and DownloadAsync always ends with 100.
            Assert.Equal(100, reported[reported.Count - 1]);
        }

        [Fact]
        public async Task SameVersion_IsNoUpdate()
        {
            // An equal version is not newer, so CheckAsync returns null.
            manifest = "{\"Version\":\"" + typeof(UpdateChecker).Assembly.GetName().Version + "\",\"PackageUrl\":\"p.zip\"}";

            Assert.Null(await UpdateChecker.CheckAsync());
        }

        [Fact]
        public async Task UnreadableManifest_IsUpdateError()
        {
            // Deserialization throws, and that becomes UpdateException rather than the unavailable
            // kind.
            manifest = "not json";

            UpdateException error = await Assert.ThrowsAsync<UpdateException>(UpdateChecker.CheckAsync);
            Assert.IsNotType<UpdateUnavailableException>(error);
        }

        [Fact]
        public async Task ServerThatDoesNotAnswer_IsUnavailable()
        {
            // Nothing listens on the new port, so the request fails and gives
            // UpdateUnavailableException.
            WinUI.Properties.Settings.Default["UpdateUrl"] = "http://localhost:" + FreePort() + "/version.json";

            await Assert.ThrowsAsync<UpdateUnavailableException>(UpdateChecker.CheckAsync);
        }

        [Fact]
        public async Task FailedDownload_IsUpdateError()
        {
            UpdateInfo update = new UpdateInfo { Version = "99.0.0", PackageUrl = baseUrl + "missing.zip" };

            // missing.zip gets 404, which EnsureSuccessStatusCode turns into an exception, wrapped
            // as UpdateException.
            await Assert.ThrowsAsync<UpdateException>(() => UpdateChecker.DownloadAsync(update, Path.GetTempFileName(), new SyncProgress(p => { })));
        }

        private async Task Serve()
        {
            // Closing the listener in Dispose makes the pending GetContextAsync throw, which ends
            // this unawaited task.
            while (listener.IsListening)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                string path = context.Request.Url.AbsolutePath;
                byte[] body = path.EndsWith(".json") ? Encoding.UTF8.GetBytes(manifest) : path.EndsWith("99.zip") ? Package : null;
                context.Response.StatusCode = body == null ? 404 : 200;
                if (body != null)
                    context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back and released.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Calls the action directly on the reporting thread, unlike Progress&lt;T&gt;, which posts
        /// to a captured context, so the list holds every report when DownloadAsync returns.
        /// </summary>
        private class SyncProgress : IProgress<int>
        {
            private readonly Action<int> report;

            public SyncProgress(Action<int> report)
            {
                this.report = report;
            }

            public void Report(int value) => report(value);
        }
    }
}
