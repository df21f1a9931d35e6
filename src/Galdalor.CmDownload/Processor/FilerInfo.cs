/*
 * Handles one lookup value from start to finish. Invoke asks the REST service which system or
 * systems the value names, picks the download directory and opens that directory's log. It then
 * runs DownloadFileUrls, logs the queued, downloaded and missing counts, and zips the directory if
 * asked. When the lookup returns more than one system, the lookup field switches to serial numbers
 * and the value list becomes the serials of every system found; this stays in instance fields
 * across calls.
 */
using System;
using System.Linq;
using Galdalor.CmDownload.Constants;
using System.Data;
using Galdalor.CmDownload.Utilities;


namespace Galdalor.CmDownload.Processor
{
    public class FilerInfo
    {
        /// <summary>
        /// Each instance opens its own log, in the directory chosen in Invoke.
        /// </summary>
        CmLogger logger = new CmLogger();

        private object syncObject = new object();
        bool multiHosts;
        int line;
        string filer = string.Empty;
        string serial = string.Empty;
        string param = string.Empty;
        /// <summary>
        /// Starts as the field chosen by Options and is replaced by the serial-number field when
        /// the lookup finds several systems.
        /// </summary>
        string field = Options.Field;
        public bool Invoke(string fieldparam)
        {
            param = fieldparam;
            try
            {
                lock (ConsoleWriter.Sync)
                {
                    // Reserves a console row for this value's messages under the shared lock.
                    line = ConsoleWriter.Line++;
                }

                GetFilerInfo();
                string dirName = string.Empty;
                string logDir = String.Empty;
                // With -dirserial, a single system uses its serial as the directory, while several
                // systems use the value as typed, since no single serial is stored for them.
                // Without it, the directory is the host name, or the typed value when several
                // systems were found.
                if (Options.dirserial)
                {
                    if (multiHosts)
                        dirName = fieldparam;
                    else
                        dirName = serial;
                }
                else
                    dirName = filer;
                // The log directory is the download directory plus /log, for example host1/log.
                logDir = dirName + CmDownloadConst.LogDirName;
                logger.InitLogger(logDir);
                new DownloadFileUrls(field, param, multiHosts, filer, dirName, logger).InitiateDownload();
                // The status line is queued,downloaded,not downloaded; for example, 10 queued and
                // 8 downloaded gives 10,8,2. A directory with no counts reports 0,0,0.
                lock (syncObject)
                {
                    int todowncount=0;
                    if(CmDownloadConst.ToDownloadStats.ContainsKey(dirName))
                        todowncount = CmDownloadConst.ToDownloadStats[dirName];
                    int downcount=0;
                    if(CmDownloadConst.DownloadedStats.ContainsKey(dirName))
                         downcount = CmDownloadConst.DownloadedStats[dirName];
                    int notdownloaded = todowncount - downcount;
                    logger.WriteStatus(string.Format("{0},{1},{2}", todowncount, downcount,notdownloaded));
                }
                logger.CloseLog();
                if (Options.zip)
                ZipFiles.Zip(dirName);
            }
            catch (Exception ex)
            {
                // Any failure, including a failed lookup, is shown on this value's row and makes
                // Invoke return false instead of throwing.
                ConsoleWriter.ConsoleWrite(ex.Message, 0, line, logger, true);
                logger.CloseLog();
                return false;
            }

            return true;

        }
        private void GetFilerInfoFromResult(DataSet filerData)
        {
            // results_count comes from the first row of the Results table. With more than one
            // system, param becomes the comma list of every system row's serial (rows with serials
            // S1 and S2 give S1,S2), and the typed value is kept as filer for naming.
            if (Convert.ToInt32(filerData.Tables[CmDownloadConst.FieldResults].Rows[0][CmDownloadConst.FieldResultsCount].ToString()) > 1)
            {//sno
                filer = param;
                ConsoleWriter.ConsoleWrite(string.Format("Filer {0} has multiple filers asscociated ", filer),0,line,null,true);
                multiHosts = true;
                field = CmDownloadConst.FieldSysSerialNo;
                param = string.Empty;
                foreach (DataRow row in filerData.Tables[CmDownloadConst.FieldSystem].Rows)
                    param = string.Format("{0}{1},", param, row[CmDownloadConst.FieldSysSerialNo].ToString());
                param = param.TrimEnd(',');
            }
            else
            {
                // With one system, the host name and serial come from the first system row.
                multiHosts = false;
                filer = filerData.Tables[CmDownloadConst.FieldSystem].Rows[0][CmDownloadConst.FieldHostName].ToString();
                serial = filerData.Tables[CmDownloadConst.FieldSystem].Rows[0][CmDownloadConst.FieldSysSerialNo].ToString();
            }
        }

        /// <summary>
        /// This function gets the filer information from rest api
        /// </summary>
        private void GetFilerInfo()
        {
            // Uses Options.Field, which still equals field at this point because field only
            // changes later, in GetFilerInfoFromResult.
            string url = string.Format(CmDownloadConst.FileInfoUrl, Options.Field, param);
            int retry = 0;
            bool retryNotPossible = true;
            DataSet filerData = null;
            // Makes up to RetryCount (3) attempts. The flag turns false on the first successful
            // call, so a success ends the loop and three failures leave it true.
            while (retry < CmDownloadConst.RetryCount && retryNotPossible != false)
            {
                try
                {
                    ConsoleWriter.ConsoleWrite(string.Format("Getting filer info for Filer {0}", param),0,line,null,true);
                    RestUtil restutil = new RestUtil(line,null,null);
                    filerData = restutil.GetRestData(url);
                    retryNotPossible = false;
                }
                catch (Exception ex)
                {
                    ConsoleWriter.ConsoleWrite(string.Format("{0} ... Retrying", ex.Message),0,line,logger,true);
                    retry++;
                }
            }
            if (retryNotPossible)
                throw new ApplicationException(string.Format("Not able to get FilerInfo for Filer {0} in the given number of weeks.",param));
            // A reply without a Results table is treated as no match and ends the work for this
            // value.
            if (!filerData.Tables.Contains(CmDownloadConst.FieldResults))
                    throw new ApplicationException(string.Format("No Filer Info available for the Filer {0} in the given number of weeks.",param));

            ConsoleWriter.ConsoleWrite(string.Format("Successfully received filer info for Filer {0}", param),0,line,null,true);
            GetFilerInfoFromResult(filerData);
        }
    }
}
