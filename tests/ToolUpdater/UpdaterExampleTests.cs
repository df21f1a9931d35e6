/*
 * Runs the updater example as a separate process against an update description served over HTTP
 * and checks what it prints. DescriptionServer, shared by the test class as a class fixture,
 * serves the example folder through python3's http.server on a free loopback port and kills it on
 * dispose. Run starts the example under mono with an application id and the description URL, and
 * each test picks an id that leads to one outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GaldaLor.Tests.CmDownload;
using Xunit;

namespace GaldaLor.Tests.ToolUpdater
{
    /// <summary>
    /// Serves the example's folder, with its update description, on 127.0.0.1 through Python's
    /// http.server.
    /// </summary>
    public class DescriptionServer : IDisposable
    {
        public readonly string DescriptionUrl;
        private readonly Process server;

        public DescriptionServer()
        {
            // Binding port 0 lets the system pick a free port, which is read and then released for
            // the server to take.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            DescriptionUrl = string.Format("http://127.0.0.1:{0}/update.xml", port);
            // http.server serves its working directory, so update.xml is looked up in the example
            // folder.
            server = Process.Start(new ProcessStartInfo("python3", string.Format("-m http.server --bind 127.0.0.1 {0}", port))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                WorkingDirectory = Path.Combine(AsupServiceFixture.RepositoryRoot, "examples", "UpdaterExample")
            });
            // Polls for up to about 10 s, 100 tries 100 ms apart, until a connection succeeds; if
            // it never does, the constructor still returns.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // Waiting for exit makes sure the server is gone before the fixture is done.
            server.Kill();
            server.WaitForExit();
        }
    }

    /// <summary>
    /// Runs the updater example (examples/UpdaterExample, file version 1.5.0.0) as a process
    /// against its update description, with the xdg-open stand-in on PATH.
    /// </summary>
    public class UpdaterExampleTests : IClassFixture<DescriptionServer>
    {
        private readonly string descriptionUrl;

        public UpdaterExampleTests(DescriptionServer server)
        {
            descriptionUrl = server.DescriptionUrl;
        }

        private static string Run(string applicationId, string url)
        {
            // The executable path is quoted so spaces in the test output folder survive.
            var start = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} {2}", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdaterExample.exe"), applicationId, url))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };
            start.EnvironmentVariables["PATH"] = Path.Combine(AsupServiceFixture.RepositoryRoot, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(start))
            {
                // Closing stdin makes any console read in the example end at once instead of
                // blocking.
                process.StandardInput.Close();
                // Reading all output before waiting keeps the child from blocking on a full output
                // pipe.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                // Every case, the mandatory one included, must exit with code 0.
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        [Fact]
        public void ANewerVersionOpensTheDownloadPageAndTheToolGoesOn()
        {
            string output = Run("newer", descriptionUrl);

            Assert.Contains("xdg-open stand-in: opening https://tools.example/newer/2.0", output);
            Assert.Contains("The current running version is 1.5.0.0\r\nThe latest version available is 2.0.0.0 with changes for faster downloads", output);
            Assert.Contains("Please download and update from the tool site", output);
            Assert.DoesNotContain("mandatory", output);
            Assert.Contains("The tool goes on after the update check.", output);
        }

        [Fact]
        public void ARunningVersionBelowTheMinimumEndsTheProcess()
        {
            string output = Run("mandatory", descriptionUrl);

            Assert.Contains("xdg-open stand-in: opening https://tools.example/mandatory/2.0", output);
            Assert.Contains("The latest version available is 2.0.0.0", output);
            Assert.Contains("This is a mandatory update for the tool.", output);
            // Nothing after the update check runs once the mandatory update ends the tool.
            Assert.DoesNotContain("The tool goes on", output);
        }

        [Fact]
        public void TheSameVersionHasNoUpdates()
        {
            string output = Run("current", descriptionUrl);

            Assert.Contains("No updates available", output);
            Assert.DoesNotContain("xdg-open", output);
            Assert.Contains("The tool goes on after the update check.", output);
        }

        [Fact]
        public void ADescriptionNotServedCannotBeUsed()
        {
            // A path the server does not have brings the not-available message.
            string output = Run("newer", descriptionUrl.Replace("update.xml", "missing.xml"));

            Assert.Contains("The Update Metadata Xml is not available... Cannot continue with update", output);
        }

        [Fact]
        public void AMissingAppIdOrANonWebLocationIsNotInTheDesiredFormat()
        {
            // An id absent from the description and one whose location is not a web address both
            // give the format message, and the latter never opens a page.
            Assert.Contains("The Update Meta XML is not in desired format ... Cannot continue with update", Run("unknown", descriptionUrl));
            string output = Run("notweb", descriptionUrl);
            Assert.Contains("The Update Meta XML is not in desired format ... Cannot continue with update", output);
            Assert.DoesNotContain("xdg-open", output);
        }
    }
}
