/*
 * Builds a folder with a nested file under the temp directory and checks that ZipFiles.Zip leaves
 * only an archive named after the folder, holding the files of subfolders too.
 */
using System;
using System.IO;
using System.Linq;
using Galdalor.CmDownload.Utilities;
using Ionic.Zip;
using Xunit;

namespace GaldaLor.Tests.CmDownload
{
    public class ZipFilesTests
    {
        [Fact]
        public void AFolderOutsideTheCurrentOneGivenWithATrailingSeparatorAndNoLogIsZippedInPlace()
        {
            string folder = Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid().ToString("N"), "filer1");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "b");
            // The folder lies outside the working directory, so the path cannot be resolved
            // against it.
            Assert.False(folder.StartsWith(Directory.GetCurrentDirectory()));

            // The trailing separator must not change the archive name.
            ZipFiles.Zip(folder + Path.DirectorySeparatorChar);

            Assert.Equal(new[] { "filer1.zip" }, Directory.GetFileSystemEntries(folder).Select(Path.GetFileName));
            using (ZipFile zip = ZipFile.Read(Path.Combine(folder, "filer1.zip")))
                Assert.Equal(new[] { "a.txt", "b.txt" }, zip.Entries.Where(e => !e.IsDirectory).Select(e => Path.GetFileName(e.FileName)).OrderBy(n => n));
        }
    }
}
