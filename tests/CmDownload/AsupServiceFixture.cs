/*
 * Shared fixture for the CmDownload tests. It starts the Python service script from the
 * repository's stubs folder on local port 80 once for the whole collection, lets tests stop and
 * restart it, and runs CmDownload.exe under Mono in a folder the test chooses. The repository root
 * is found by walking up from the test binaries until the script appears. Dispose ends the service
 * unless a test has already stopped it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace GaldaLor.Tests.CmDownload
{
    /// <summary>
    /// Starts the report service stand-in (stubs/asup_rest.py) on 127.0.0.1:80 for the CmDownload
    /// tests, and runs CmDownload.exe under Mono in a fresh folder. rest.asup.example must point at
    /// 127.0.0.1 in /etc/hosts (see README).
    /// </summary>
    public class AsupServiceFixture : IDisposable
    {
        public static readonly string RepositoryRoot = FindRoot();
        private Process server;

        public AsupServiceFixture()
        {
            // A service already on port 80 would answer instead of the one started here, so the
            // fixture refuses to start.
            if (IsListening())
                throw new InvalidOperationException("Port 80 is in use: stop the report service stand-in before the tests start their own.");
            Start();
        }

        public void Start()
        {
            server = Process.Start(new ProcessStartInfo("python3", Path.Combine(RepositoryRoot, "stubs", "asup_rest.py")) { UseShellExecute = false });
            // Polls up to 100 times at 100 ms, about ten seconds, and returns whether or not the
            // port opened.
            for (int i = 0; i < 100 && !IsListening(); i++)
                Thread.Sleep(100);
        }

        public void Stop()
        {
            server.Kill();
            // Waiting for the exit frees the port before a later Start.
            server.WaitForExit();
        }

        public void Dispose()
        {
            // Kill throws on a process that has exited, so a service a test has stopped is left
            // alone.
            if (!server.HasExited)
                Stop();
        }

        /// <summary>
        /// Runs CmDownload with the arguments in the given folder and returns what it printed.
        /// </summary>
        public static string Run(string folder, params string[] arguments)
        {
            Directory.CreateDirectory(folder);
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CmDownload.exe") + " " + string.Join(" ", arguments))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = folder
            };
            // With "all", Mono ignores case and backslash differences in file paths.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Closing input means any read from it gets end of stream instead of waiting.
                process.StandardInput.Close();
                // Stderr is drained in the background while stdout is read, so a full pipe cannot
                // stall the program.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                // 180000 ms is three minutes.
                Assert.True(process.WaitForExit(180000), "CmDownload did not end");
                Assert.Equal(0, process.ExitCode);
                // Standard output comes first, then standard error.
                return output + error.Result;
            }
        }

        public static string NewFolder()
        {
            // Returns only a path; Run creates the folder.
            return Path.Combine(Path.GetTempPath(), "cmdownload-" + Guid.NewGuid().ToString("N"));
        }

        private static bool IsListening()
        {
            try
            {
                // A refused connection raises SocketException, which means nothing is listening.
                using (var client = new TcpClient("127.0.0.1", 80))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static string FindRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one folder at a time. TrimEnd drops a trailing separator so GetDirectoryName
            // returns the parent and not the same folder.
            while (!File.Exists(Path.Combine(folder, "stubs", "asup_rest.py")))
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            return folder;
        }
    }

    /// <summary>
    /// Test classes in the AsupService collection share one fixture instance and run one after
    /// another.
    /// </summary>
    [CollectionDefinition("AsupService")]
    public class AsupServiceCollection : ICollectionFixture<AsupServiceFixture>
    {
    }
}
