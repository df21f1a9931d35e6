/*
 * Runs the download tool end to end against a shared report service fixture and checks the
 * folders, file names and log it leaves. Expected names are built from the clock at assertion
 * time, through StatsSlots, Files and Log, and AssertStatsAndConfig combines them, so most tests
 * only choose the arguments and the folder to check. The AsupService collection makes xUnit run
 * these tests one at a time with the same fixture, so stopping the service in one test cannot
 * disturb another running beside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Ionic.Zip;
using Xunit;

namespace GaldaLor.Tests.CmDownload
{
    /// <summary>
    /// Each job runs CmDownload.exe against the report service stand-in, whose data
    /// (stubs/asup_data.json) holds hourly stats records at 02 and 14 o'clock, daily config records
    /// at 00 with the -V status sections, and weekly ones at 23 with the standard status sections.
    /// </summary>
    [Collection("AsupService")]
    public class DownloadJobTests
    {
        /// <summary>
        /// Injected by xUnit from the collection; only the retry test uses it, to stop and restart
        /// the service.
        /// </summary>
        private readonly AsupServiceFixture service;

        public DownloadJobTests(AsupServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Gives the date daysBack days before now as yyyy-MM-dd, the form the log's search lines
        /// use; Day(0) is today.
        /// </summary>
        private static string Day(int daysBack)
        {
            return DateTime.Now.AddDays(-daysBack).ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// The stats records (yyyyMMdd-HH) from the start of the day daysBack ago until now.
        /// </summary>
        private static List<string> StatsSlots(int daysBack)
        {
            DateTime now = DateTime.Now;
            var slots = new List<string>();
            // Starts at 02:00 of the first day and steps 12 hours, so slots fall at 02 and 14 and
            // a slot later than now is left out; for daysBack 7 at 10:00 that is seven days of two
            // slots plus today's 02, 15 slots.
            for (DateTime time = now.Date.AddDays(-daysBack).AddHours(2); time <= now; time = time.AddHours(12))
                slots.Add(time.ToString("yyyyMMdd-HH"));
            return slots;
        }

        private static string[] Files(string folder, string section)
        {
            // The pattern needs the name to end in "-" plus the section, so STORAGE does not also
            // pick up STORAGE-DISK files; sorting lines the names up with the slot order.
            return Directory.GetFiles(folder, "*-" + section).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        private static string[] Log(string folder)
        {
            // Single fails unless the log subfolder holds exactly one file; splitting on '\n'
            // makes Last the text after the final newline, which the tests read as the count line.
            return File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "log")).Single()).Split('\n');
        }

        /// <summary>
        /// Every stats file of the range once, the newest config files, and a log whose last line
        /// counts the stats files of systems systems as all downloaded.
        /// </summary>
        private static void AssertStatsAndConfig(string folder, string host, int daysBack, string logFolder = null, int systems = 1)
        {
            // Comparing whole sequences means a missing, extra or repeated slot in any of the
            // three stats sections fails.
            foreach (string section in new[] { "CM-HOURLY-STATS.gz", "CM-STATS-HOURLY-DATA.XML", "CM-STATS-HOURLY-INFO.XML" })
                Assert.Equal(StatsSlots(daysBack).Select(slot => string.Format("{0}-{1}-{2}", host, slot, section)), Files(folder, section));
            foreach (string section in new[] { "STORAGE", "STORAGE-DISK", "SYSCONFIG-R", "AGGR-STATUS" })
                Assert.Single(Files(folder, section));
            // For 15 slots and two systems this is 15 * 3 * 2 = 90.
            int stats = StatsSlots(daysBack).Count * 3 * systems;
            // The line reads as found, downloaded, skipped, as the re-run test's n,0,n shows; when
            // systems share one log in a parent folder, logFolder points there.
            Assert.Equal(string.Format("{0},{0},0", stats), Log(logFolder ?? folder).Last());
        }

        [Fact]
        public void FilerIdDownloadsConfigAndHourlyStatsIntoTheHostFolder()
        {
            string folder = AsupServiceFixture.NewFolder();
            // Digits are taken as a system id, yet the folder is named by the hostname filer1, and
            // with no -weeks the range is seven days.
            AsupServiceFixture.Run(folder, "-filer", "12345");

            AssertStatsAndConfig(Path.Combine(folder, "filer1"), "filer1", 7);
            Assert.Equal(new[] { "filer1" }, Directory.GetDirectories(folder).Select(Path.GetFileName));
        }

        [Fact]
        public void AnAmbiguousHostnameGetsOneSubfolderPerSystem()
        {
            string folder = AsupServiceFixture.NewFolder();
            string output = AsupServiceFixture.Run(folder, "-filer", "twin");

            Assert.Contains("Filer twin has multiple filers", output);
            // Each serial gets its own subfolder under twin, but the one log in twin counts the
            // files of both, hence systems 2.
            AssertStatsAndConfig(Path.Combine(folder, "twin", "twin-700000000331"), "twin", 7, Path.Combine(folder, "twin"), 2);
            AssertStatsAndConfig(Path.Combine(folder, "twin", "twin-700000000332"), "twin", 7, Path.Combine(folder, "twin"), 2);
        }

        [Fact]
        public void SerialDownloadsIntoTheHostFolder()
        {
            string folder = AsupServiceFixture.NewFolder();
            AsupServiceFixture.Run(folder, "-serial", "700000000202");

            AssertStatsAndConfig(Path.Combine(folder, "filer2"), "filer2", 7);
        }

        [Fact]
        public void CommandsFetchOnlyThoseOutputsInTwentyEightDayRequestsWithTheVSections()
        {
            string folder = AsupServiceFixture.NewFolder();
            // Five weeks are 35 days, asked for as 35 to 28 and 28 to 0 days back, the two search
            // lines checked below.
            AsupServiceFixture.Run(folder, "-filer", "12345", "-command", "SYSCONFIG-A", "-command", "vol-status", "-weeks", "5");
            string filer = Path.Combine(folder, "filer1");

            // No subfolder but the log, and every file is one of the two outputs asked for; the
            // lowercase vol-status is saved upper-cased.
            Assert.Equal(new[] { "log" }, Directory.GetDirectories(filer).Select(Path.GetFileName));
            Assert.All(Directory.GetFiles(filer), f => Assert.Matches("-(SYSCONFIG-A|VOL-STATUS)$", f));
            // VOL-STATUS-V is saved under the standard name, and the weekly records' standard
            // VOL-STATUS (at 23 o'clock) is left out because the -V section was found.
            string[] volStatus = Files(filer, "VOL-STATUS");
            // One file per daily 00 record from 35 days back through today inclusive gives 36.
            Assert.Equal(36, volStatus.Length);
            Assert.All(volStatus, f => Assert.Matches(@"^filer1-\d{8}-00-VOL-STATUS$", f));
            // SYSCONFIG-A from the weekly 23 o'clock records is kept, unlike their VOL-STATUS.
            Assert.Contains(Files(filer, "SYSCONFIG-A"), f => f.Contains("-23-"));

            string[] log = Log(filer);
            Assert.Contains(log, l => l.EndsWith(string.Format("Searching Command files for 0000012345 from {0} to {1}", Day(35), Day(28))));
            Assert.Contains(log, l => l.EndsWith(string.Format("Searching Command files for 0000012345 from {0} to {1}", Day(28), Day(0))));
        }

        [Fact]
        public void ZipLeavesTheArchiveAndTheLogFolder()
        {
            string folder = AsupServiceFixture.NewFolder();
            string output = AsupServiceFixture.Run(folder, "-filer", "12345", "-zip");
            string filer = Path.Combine(folder, "filer1");

            Assert.DoesNotContain("Exception", output);
            // Only the archive is left among the host folder's files, with the log folder still
            // beside it.
            Assert.Equal(new[] { "filer1.zip" }, Directory.GetFiles(filer).Select(Path.GetFileName));
            Assert.Equal(new[] { "log" }, Directory.GetDirectories(filer).Select(Path.GetFileName));
            using (ZipFile zip = ZipFile.Read(Path.Combine(filer, "filer1.zip")))
                Assert.Equal(StatsSlots(7).Count * 3 + 4, zip.Entries.Count);
            // The backreference requires the first two counts to be equal and none skipped,
            // without fixing the number.
            Assert.Matches(@"^(\d+),\1,0$", Log(filer).Last());
        }

        [Fact]
        public void DirSerialNamesTheFolderBySerial()
        {
            string folder = AsupServiceFixture.NewFolder();
            AsupServiceFixture.Run(folder, "-filer", "12345", "-dirserial");

            // The folder takes the serial while the file names keep the hostname prefix.
            AssertStatsAndConfig(Path.Combine(folder, "700000000101"), "filer1", 7);
        }

        [Fact]
        public void SeveralSystemsAreEachHandledInTheirOwnFolder()
        {
            string folder = AsupServiceFixture.NewFolder();
            // A comma-separated list gives each system its own folder and its own log.
            AsupServiceFixture.Run(folder, "-filer", "12345,22222");

            AssertStatsAndConfig(Path.Combine(folder, "filer1"), "filer1", 7);
            AssertStatsAndConfig(Path.Combine(folder, "filer2"), "filer2", 7);
        }

        [Fact]
        public void ATruncatedSearchIsSplitAndMergedSoEveryFileComesDownOnce()
        {
            string folder = AsupServiceFixture.NewFolder();
            AsupServiceFixture.Run(folder, "-filer", "12345", "-weeks", "2");
            string filer = Path.Combine(folder, "filer1");

            // Fourteen days of stats records are more than the stand-in's page of 20.
            AssertStatsAndConfig(filer, "filer1", 14);
            // No file was reported as already present, so the split searches did not hand back a
            // file twice.
            Assert.DoesNotContain(Log(filer), l => l.Contains("Skipping"));
        }

        [Fact]
        public void StatsAreRequestedInFourteenDayChunksBackFromToday()
        {
            string folder = AsupServiceFixture.NewFolder();
            AsupServiceFixture.Run(folder, "-filer", "12345", "-weeks", "3");
            string filer = Path.Combine(folder, "filer1");

            // Substring drops whatever precedes Searching on each line, and sorting makes the
            // check independent of request order.
            string[] searches = Log(filer).Where(l => l.Contains("Searching")).Select(l => l.Substring(l.IndexOf("Searching"))).OrderBy(l => l).ToArray();
            Assert.Equal(new[]
            {
                string.Format("Searching Meta files for 0000012345 from {0} to {1}", Day(30), Day(0)),
                string.Format("Searching Stats files for 0000012345 from {0} to {1}", Day(21), Day(14)),
                string.Format("Searching Stats files for 0000012345 from {0} to {1}", Day(14), Day(0))
            }, searches);
            // The day where two requests meet comes in both; its files are skipped the second time.
            int stats = StatsSlots(21).Count * 3;
            // The day 14 back holds two slots, 02 and 14, of three sections each, which gives the
            // 6 found twice and skipped once.
            Assert.Equal(string.Format("{0},{1},6", stats + 6, stats), Log(filer).Last());
        }

        [Fact]
        public void MissingOrInvalidOptionsPrintTheErrorAndUsage()
        {
            string folder = AsupServiceFixture.NewFolder();
            string output = AsupServiceFixture.Run(folder);
            Assert.Contains("Error: No Filer information provided", output);
            Assert.Contains("Usage", output);

            output = AsupServiceFixture.Run(folder, "-filer", "12345", "-weeks", "x");
            Assert.Contains("Error: Invalid weeks entered", output);
            // Both runs used this folder, so its being empty shows that neither run wrote
            // anything.
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void AnUnknownSystemHasNoFilerInfo()
        {
            string folder = AsupServiceFixture.NewFolder();
            string output = AsupServiceFixture.Run(folder, "-filer", "99999");

            // The id is padded to ten digits in the message, and nothing, not even a log folder,
            // is written.
            Assert.Contains("No Filer Info available for the Filer 0000099999", output);
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void AFileAlreadyPresentIsSkippedAndNotCountedAsDownloaded()
        {
            string folder = AsupServiceFixture.NewFolder();
            AsupServiceFixture.Run(folder, "-serial", "700000000202");
            string output = AsupServiceFixture.Run(folder, "-serial", "700000000202");

            Assert.Contains("exists. Skipping.", output);
            // Two runs leave two log files; the one mentioning Skipping is the second run's.
            string log = Directory.GetFiles(Path.Combine(folder, "filer2", "log")).Select(File.ReadAllText).Single(l => l.Contains("Skipping"));
            // Only the stats files are counted: all found, none downloaded, all skipped.
            Assert.Equal(string.Format("{0},0,{0}", StatsSlots(7).Count * 3), log.Split('\n').Last());
        }

        [Fact]
        public void TheServiceDownIsRetriedThenReported()
        {
            string folder = AsupServiceFixture.NewFolder();
            service.Stop();
            string output;
            try
            {
                // Restarting in finally keeps the service up for later tests in the collection
                // even when Run throws.
                output = AsupServiceFixture.Run(folder, "-filer", "12345");
            }
            finally
            {
                service.Start();
            }

            // Exactly three retries are printed before the lookup is given up.
            Assert.Equal(3, Regex.Matches(output, "Retrying").Count);
            Assert.Contains("Not able to get FilerInfo for Filer 0000012345", output);
        }
    }
}
