/*
 * Runs the update check and the file download against a local HTTP server. UpdateServer starts
 * python3's http.server on the stubs folder and waits until the port accepts connections. Through
 * IClassFixture, xUnit shares one server across the test class and disposes it after the last
 * test, killing the process. Each test builds a WebUpdate whose settings point at the served
 * SoftwareInfo.xml and compares a current version with the served one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.WebUpdate;
using Branelor.WebUpdate.Dialog;
using Xunit;

namespace Cardio2D.Tests
{
    /// <summary>
    /// Serves stubs/UpdateServer on 127.0.0.1:8000, the address its files name, with python3's HTTP server.
    /// </summary>
    public class UpdateServer : IDisposable
    {
        private readonly Process server;

        public UpdateServer()
        {
            // Four levels up from the build output folder lies the folder holding stubs.
            string folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "UpdateServer"));
            server = Process.Start(new ProcessStartInfo("python3", "-m http.server 8000 --bind 127.0.0.1 --directory \"" + folder + "\"") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // Polls at most 100 times, 50 ms apart, about five seconds in all. If the port never
            // opens, the constructor still returns and the tests then fail on their requests.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 8000))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
        }

        public void Dispose()
        {
            // The server process runs until it is killed; Dispose then frees the Process handle.
            server.Kill();
            server.Dispose();
        }
    }

    public class WebUpdateTests : IClassFixture<UpdateServer>
    {
        private static WebUpdate Update(string currentVersion, string url = "http://127.0.0.1:8000/SoftwareInfo.xml")
        {
            var settings = new WebUpdateSettings(SoftwareName.enSoftwareName.Cardio2D) { SoftwarePathUrl = url };
            return new WebUpdate(settings, currentVersion, false);
        }

        [Fact]
        public async Task CheckFindsTheNewerVersionAndItsSetupFile()
        {
            // the program's product version, as Help > Check for Updates takes it (Application.ProductVersion)
            string productVersion = typeof(MainForm).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
            // Reads the same informational version attribute that the program's product version
            // comes from.
            UpdateInfo info = await Update(productVersion).CheckForUpdate();

            Assert.True(info.HasNewerVersion());
            // The served newest version has four parts, so ToString yields 1.1.0.0.
            Assert.Equal("1.1.0.0", info.NewestVersion.Version.ToString());
            Assert.Equal("http://127.0.0.1:8000/Cardio2D/Cardio2D-Setup-1.1.0.txt", info.NewestVersion.SetupFile.AbsoluteUri);
            Assert.Equal("Maps of two MEAs on the summary page.\r\nFaster replay.", info.NewestVersion.ReleaseNotes);
        }

        [Fact]
        public async Task CheckFindsNothingNewerThanTheServedVersion()
        {
            UpdateInfo info = await Update("1.1.0").CheckForUpdate();

            Assert.False(info.HasNewerVersion());
        }

        [Fact]
        public async Task CheckFailsWhenTheServerIsDown()
        {
            // Nothing listens on port 8001, so the request fails with a WebException.
            await Assert.ThrowsAsync<WebException>(() => Update("1.0.0", "http://127.0.0.1:8001/SoftwareInfo.xml").CheckForUpdate());
        }

        [Fact]
        public void DownloadFetchesThePatchFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cardio2d-download-" + Guid.NewGuid().ToString("N"));
            var download = new FileDownload { DownloadFolder = folder };
            string finished = null;
            download.DownloadFileFinished += (s, e) => finished = e.FileName;

            // The download is synchronous, and its result is returned as a DialogResult.
            DialogResult result = download.StartDownload(new Uri("http://127.0.0.1:8000/Cardio2D/Cardio2D-Setup-1.1.0.txt"), null);

            Assert.Equal(DialogResult.OK, result);
            // The file is saved under the URL's file name inside DownloadFolder, and the event
            // reports its full path.
            Assert.Equal(Path.Combine(folder, "Cardio2D-Setup-1.1.0.txt"), finished);
            Assert.StartsWith("Stand-in setup file", File.ReadAllText(finished));
            // The folder is deleted only when every assertion passes; a failed test leaves it
            // behind.
            Directory.Delete(folder, true);
        }
    }
}
