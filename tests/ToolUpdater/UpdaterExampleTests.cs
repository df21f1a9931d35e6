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
    /// Runs the updater example (examples/UpdaterExample, file version 1.5.0.0) as a process
    /// against its update description, served on 127.0.0.1, with the xdg-open stand-in on PATH.
    /// </summary>
    public class UpdaterExampleTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string descriptionUrl;

        public UpdaterExampleTests()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            descriptionUrl = string.Format("http://127.0.0.1:{0}/update.xml", port);
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            byte[] description = File.ReadAllBytes(Path.Combine(AsupServiceFixture.RepositoryRoot, "examples", "UpdaterExample", "update.xml"));
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        if (context.Request.Url.AbsolutePath == "/update.xml")
                        {
                            context.Response.ContentLength64 = description.Length;
                            context.Response.OutputStream.Write(description, 0, description.Length);
                        }
                        else
                            context.Response.StatusCode = 404;
                        context.Response.Close();
                    }
                    catch (HttpListenerException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private static string Run(string applicationId, string url)
        {
            var start = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} {2}", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdaterExample.exe"), applicationId, url))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };
            start.EnvironmentVariables["PATH"] = Path.Combine(AsupServiceFixture.RepositoryRoot, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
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
            string output = Run("newer", descriptionUrl.Replace("update.xml", "missing.xml"));

            Assert.Contains("The Update Metadata Xml is not available... Cannot continue with update", output);
        }

        [Fact]
        public void AMissingAppIdOrANonWebLocationIsNotInTheDesiredFormat()
        {
            Assert.Contains("The Update Meta XML is not in desired format ... Cannot continue with update", Run("unknown", descriptionUrl));
            string output = Run("notweb", descriptionUrl);
            Assert.Contains("The Update Meta XML is not in desired format ... Cannot continue with update", output);
            Assert.DoesNotContain("xdg-open", output);
        }
    }
}
