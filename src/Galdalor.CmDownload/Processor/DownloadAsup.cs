using System;
using Galdalor.CmDownload.Constants;
using Galdalor.CmDownload.Utilities;
using System.IO;

namespace Galdalor.CmDownload.Processor
{
    public class DownloadAsup
    {
        bool multiHosts;
        private CmLogger logger;
        /// <summary>
        /// Static, so every instance in the process shares one lock over the counters and over the
        /// check-then-create step.
        /// </summary>
        private static object syncObj = new object();
        private int line;
        private bool isMeta;
        private string fileName = string.Empty;
        private string asupId = string.Empty;
        private string hostName = string.Empty;
        private string serial = string.Empty;
        private string dirName = string.Empty;
        private string logDir = String.Empty;

        public DownloadAsup(string filename, string asupid, string hostname, string serial, string dirname,bool isMeta,string logdir,bool multihosts,CmLogger logger)
        {
            this.fileName = filename; this.hostName = hostname; this.serial = serial; this.dirName = dirname;this.logDir = logdir;this.isMeta = isMeta;this.multiHosts=multihosts;
            this.logger = logger;
            this.asupId = asupid;
        }

        /// <summary>
        /// Returns false only when an exception is thrown. A skipped existing file and a
        /// RestUtil.Download that returns false both return true.
        /// </summary>
        public bool DownloadFile(string url)
        {
            
            try
            {
                lock (ConsoleWriter.Sync)
                {
                    // Claims a console row for this file's progress messages. The shared counter
                    // is advanced under ConsoleWriter.Sync so no two downloads get the same row.
                    line = ConsoleWriter.Line++;
                }
                // The first 8 characters of the id and the remainder become separate name parts; a
                // 12-character id gives host-first8-last4-fileName. An id shorter than 8
                // characters throws here, and the method returns false.
                string dt = asupId.Substring(0, 8);
                string hour = asupId.Substring(8);
                string filePath = string.Format("{0}-{1}-{2}-{3}",hostName, dt, hour, fileName);
                if (!isMeta)
                {
                    lock (syncObj)
                    {
                        if (CmDownloadConst.ToDownloadStats.ContainsKey(logDir))
                        {
                            CmDownloadConst.ToDownloadStats[logDir]++;
                        }
                        else
                            CmDownloadConst.ToDownloadStats[logDir] = 1;

                    }
                }

                filePath = string.Format("{0}/{1}", dirName, filePath);
                // The check and the empty-file creation share one lock, so only one thread can
                // claim a path. Any later call for the same path finds the placeholder and skips.
                lock (syncObj)
                {
                    if (File.Exists(filePath))
                    {
                        ConsoleWriter.ConsoleWrite(string.Format("{0} exists. Skipping.", filePath), 0, line, logger, true);
                        return true;

                    }
                    CreateEmptyFile(filePath);
                }
                RestUtil restutil = new RestUtil(line,logger,dirName);
                // Only a successful, non-meta transfer is counted as downloaded.
                if (restutil.Download(url, filePath) && !isMeta)
                {
                    lock (syncObj)
                    {
                        if (CmDownloadConst.DownloadedStats.ContainsKey(logDir))
                        {
                            CmDownloadConst.DownloadedStats[logDir]++;
                        }
                        else
                            CmDownloadConst.DownloadedStats[logDir] = 1;

                    }
                }
            }
            catch (Exception ex)
            {
                ConsoleWriter.ConsoleWrite(string.Format("Cannot Download File: {0}", ex.Message),0,line,logger,true);
                return false;
            }
            return true;
        }

        public static void CreateEmptyFile(string filename)
        {
            // File.Create opens a stream; disposing it at once leaves an empty file and releases
            // the handle for the later download.
            File.Create(filename).Dispose();
        }
    }
}
