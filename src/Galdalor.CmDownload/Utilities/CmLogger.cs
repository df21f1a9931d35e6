/*
 * Appends time-stamped messages to a log file named after the current process. InitLogger must run
 * first to open the synchronized writer. Write silently drops messages before then, and
 * WriteStatus writes raw text without a timestamp. A private lock keeps each write and flush
 * together.
 */
using System;
using System.IO;
using System.Diagnostics;
using Galdalor.CmDownload.Constants;

namespace Galdalor.CmDownload.Utilities
{
    public class CmLogger
    {
        private object syncObject = new object();
        private bool isTwOpen = false;
        private TextWriter tW;
        private string logFilePath;

        public void InitLogger(string path)
        {
            logFilePath = path;
            if (!Directory.Exists(logFilePath))
                Directory.CreateDirectory(logFilePath);
            // Putting the process id in the name gives concurrent processes separate log files.
            string LogFileName = string.Format(CmDownloadConst.LogFileName, Process.GetCurrentProcess().Id);
            // Path and name are joined without a separator, so the path must end with one.
            tW = TextWriter.Synchronized(File.AppendText(path + LogFileName));
            isTwOpen = true;
        }

        /// <summary>
        /// A message before InitLogger, while the system's folder is not yet known, goes to the
        /// console alone.
        /// </summary>
        public void Write(string logMessage)
        {
            if (isTwOpen)
                Log(logMessage);
        }

        public void WriteStatus(string logMessage)
        {
            lock (syncObject)
            {
                // Unlike Write, this does not check isTwOpen, so it needs InitLogger to have run.
                tW.Write(logMessage);
                tW.Flush();
            }
        }

        public void CloseLog()
        {
            if(isTwOpen)
                tW.Close();
        }

        /// <summary>
        /// logs the time and message sent
        /// </summary>
        private void Log(string logMessage)
        {
            lock (syncObject)
            {
                tW.WriteLine("{0} {1}:{2}",DateTime.Now.ToShortTimeString(), DateTime.Now.ToShortDateString(), logMessage);
                tW.Flush();
            }
        }


    }
}
