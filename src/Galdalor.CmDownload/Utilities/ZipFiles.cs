using System;
using System.IO;
using Galdalor.CmDownload.Constants;
using Ionic.Zip;

namespace Galdalor.CmDownload.Utilities
{
    public class ZipFiles
    {
        /// <summary>
        /// Replaces the folder's contents with one zip archive of it, and keeps its "log" subfolder
        /// beside the zip.
        /// </summary>
        public static void Zip(string path)
        {
            path = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            var dirInfo = new DirectoryInfo(path);
            string currentDir = Directory.GetCurrentDirectory();
            // Builds a path relative to the current directory, such as ".\out\", for adding
            // entries, or keeps the full path of a folder outside it; the "^" in the pattern is
            // matched as a literal character.
            string folderPath = path.StartsWith(currentDir + Path.DirectorySeparatorChar) ? "." + path.Substring(currentDir.Length) : path;
            folderPath = folderPath.Replace(@"^\\", "");
            folderPath = folderPath + "\\";
            
            // The zip and the log folder wait beside the folder, named after it.
            string zipFilePath = path + ".zip";
            string newZipFilePath = Path.Combine(folderPath, dirInfo.Name + ".zip");

            string logFilePath = path + "_log";
            string newlogFilePath = Path.Combine(folderPath, "log");

            using (ZipFile zip = new ZipFile())
            {
                foreach (System.IO.FileInfo file in dirInfo.GetFiles())
                    zip.AddFile(folderPath + file.Name);
                foreach (System.IO.DirectoryInfo subDir in dirInfo.GetDirectories())
                {
                    // The log folder is moved out first so it does not go into the archive.
                    if (subDir.Name.Equals("log"))
                    {
                        if(Directory.Exists(logFilePath))
                            Directory.Delete(logFilePath, true);
                        subDir.MoveTo(logFilePath);
                    }
                    else
                        zip.AddDirectory(folderPath+subDir.Name, subDir.Name);
                }

                if (File.Exists(zipFilePath))
                    File.Delete(zipFilePath);

                // The zip is saved outside the folder because the folder is deleted and recreated
                // next.
                zip.Save(zipFilePath);

                Directory.Delete(path, true);
                Directory.CreateDirectory(path);
                // The zip and the log folder, if there was one, are then moved back into the
                // emptied folder.
                File.Move(zipFilePath, newZipFilePath);
                if (Directory.Exists(logFilePath))
                    Directory.Move(logFilePath, newlogFilePath);
            }
        }
    }
}
