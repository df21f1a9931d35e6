/*
 * Searches a REST service for the support files of one system over the date range named in a URL,
 * then downloads every file found on parallel threads. SearchAndDownloadFile claims a console row
 * and calls GetAsupDataForUrl, which fills filerData, hostName, serial and isMeta and returns a
 * map from "index:filename" keys to links. It then calls SetDirectory, which needs hostName and
 * serial, and CreateDelegate, which builds one DownloadAsup per link and looks up its asup id in
 * filerData. When the service reports a truncated result, GetRestData splits the date range in
 * two, queries each part recursively and merges the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using Galdalor.CmDownload.Constants;
using Galdalor.CmDownload.Utilities;
using System.Text.RegularExpressions;

using GaldaLor.Framework.Threading;
using GaldaLor.Framework.Threading.Types;

namespace Galdalor.CmDownload.Processor
{
    public class SearchASUP
    {
        private string hostName = string.Empty;
        private string serial = string.Empty;
        private string dirName = string.Empty;
        /// <summary>
        /// Console row claimed for this search, used by every progress and error message it writes.
        /// </summary>
        private int line;
        private bool multiHosts;
        private string logDir = string.Empty;
        private object syncObj = new object();
        private CmLogger logger;
        /// <summary>
        /// Search result shared by GetAsupDataForUrl, which fills it, and CreateDelegate, which
        /// reads its asup table to map each link's biz_key to an asup id.
        /// </summary>
        private DataSet filerData;
        /// <summary>
        /// Set when the URL's last segment is "Meta"; it makes the search keep one link per file
        /// name instead of every link.
        /// </summary>
        private bool isMeta;
        public SearchASUP(bool multihosts, string dirname, string logdir, CmLogger logger)
        {
            multiHosts = multihosts;
            dirName = dirname;
            logDir = logdir;
            this.logger = logger;
        }

        /// <summary>
        /// Always returns true: any failure in searching or starting downloads is only written to
        /// this search's console row and the log.
        /// </summary>
        public bool SearchAndDownloadFile(string url)
        {
            try
            {
                lock (ConsoleWriter.Sync)
                {
                    // Takes the next free row under the shared lock so that concurrent searches
                    // never write to the same console row.
                    line = ConsoleWriter.Line++;
                }
                Dictionary<string, string> allUrls = GetAsupDataForUrl(url);
                // Must run after GetAsupDataForUrl, because the folder name is built from the
                // hostName and serial that the search sets.
                SetDirectory();
                var manager = new ThreadManager<string, bool>(CmDownloadConst.DownloadAsupMaxThread, allUrls.Values.Count, allUrls.Values.ToArray(), CreateDelegate(allUrls, filerData), true);
                manager.StartThreads();
                manager.WaitAllThread();
            }
            catch (Exception e)
            {
                ConsoleWriter.ConsoleWrite(e.Message, 0, line, logger, true);
            }
            return true;
        }

        /// <summary>
        /// Builds one delegate per map entry, in key order, each bound to its own DownloadAsup that
        /// carries the file name, asup id, host, serial and the folder chosen by SetDirectory.
        /// </summary>
        private ThreadAction<string, bool>[] CreateDelegate(Dictionary<string, string> allUrls, DataSet data)
        {
            ThreadAction<string, bool>[] delegates = new ThreadAction<string, bool>[allUrls.Count()];
            int i = 0;
            foreach (string key in allUrls.Keys)
            {
                string Url = allUrls[key];
                // Keys have the form "index:filename", so the second piece is the file name, e.g.
                // "3:foo" gives "foo".
                string fileName = key.Split(':')[1];
                // The "V" variants of the aggregate and volume status files are passed on under
                // the plain status names, so either variant is handed to DownloadAsup under the
                // same name.
                if (fileName.Equals(CmDownloadConst.AggrStatusVFilename))
                    fileName = CmDownloadConst.AggrStatusFilename;
                if (fileName.Equals(CmDownloadConst.VolStatusVFilename))
                    fileName = CmDownloadConst.VolStatusFilename;
                string asupId = GetAsupID(Url, data);

                DownloadAsup downloadAsup = new DownloadAsup(fileName, asupId, hostName, serial, dirName, isMeta, logDir, multiHosts, logger);
                delegates[i++] = new ThreadAction<string, bool>(downloadAsup.DownloadFile);
            }
            return delegates;
        }

        /// <summary>
        /// Takes the URL segment that follows the "biz_key" segment and returns the asup id of the
        /// first asup row with that biz_key; ElementAt(0) throws when no row matches.
        /// </summary>
        private string GetAsupID(string url, DataSet data)
        {
            List<string> elements = url.Split('/').ToList();
            int index = elements.IndexOf("biz_key");
            string bizKey = elements.ElementAt(index + 1);
            return GetAsupIDFromBizKey(data, bizKey);
        }

        private string GetAsupIDFromBizKey(DataSet data, string bizKey)
        {
            var row = from Row in data.Tables["asup"].AsEnumerable() where Row.Field<string>("biz_key").Equals(bizKey) select Row.Field<string>("asup_id");
            return row.ElementAt(0);
        }

        /// <summary>
        /// Parses the date range, file type and system from the URL, runs the search with retries,
        /// and turns the content rows into keys of the form "index:filename". Status files are held
        /// back and appended at the end. The count reported at the end is i - 1, which equals the
        /// number of entries added.
        /// </summary>
        private Dictionary<string, string> GetAsupDataForUrl(string url)
        {
            Dictionary<string, string> allUrls = new Dictionary<string, string>();
            int i = 1;
            List<string> elements = url.Split('/').ToList();
            string fileType = string.Empty;
            // Each date is the URL segment right after its marker segment; Convert.ToDateTime
            // parses it later.
            string startDate = elements.ElementAt(elements.IndexOf(CmDownloadConst.StartDate) + 1);
            string endDate = elements.ElementAt(elements.IndexOf(CmDownloadConst.EndDate) + 1);
            string hostOrSerial = string.Empty;
            fileType = elements.Last();
            if (fileType.Equals("Meta"))
                isMeta = true;

            // Strips the trailing "/fileType" segment, so ".../end_date/D/Meta" becomes
            // ".../end_date/D" before the search.
            string pattern = "/" + fileType + "$";
            url = Regex.Replace(url, pattern, string.Empty);
            // Only used in messages; a serial number is preferred over a host name, and a host
            // name over a system id.
            if (elements.Contains(CmDownloadConst.FieldSysSerialNo))
                hostOrSerial = elements.ElementAt(elements.IndexOf(CmDownloadConst.FieldSysSerialNo) + 1);
            else if (elements.Contains(CmDownloadConst.FieldHostName))
                hostOrSerial = elements.ElementAt(elements.IndexOf(CmDownloadConst.FieldHostName) + 1);
            else if (elements.Contains(CmDownloadConst.FieldSysId))
                hostOrSerial = elements.ElementAt(elements.IndexOf(CmDownloadConst.FieldSysId) + 1);
            int retry = 0;
            bool retrysearch = true;
            // Any exception from parsing the dates or from GetRestData counts as a failed try;
            // after RetryCount failures retrysearch stays true and the search is abandoned.
            while (retry < CmDownloadConst.RetryCount && retrysearch != false)
            {
                try
                {
                    ConsoleWriter.ConsoleWrite(string.Format("Searching {0} files for {1} from {2} to {3}", fileType, hostOrSerial, startDate, endDate), 0, line, logger, true);
                    filerData = GetRestData(url, Convert.ToDateTime(startDate), Convert.ToDateTime(endDate));
                    retrysearch = false;
                }
                catch (Exception e)
                {
                    ConsoleWriter.ConsoleWrite(e.Message + " ... Retrying", 0, line, logger, true);
                    retry++;
                }
            }

            if (retrysearch)
                throw new ApplicationException(string.Format("Not able to search and download the {0} file  for {1} from {2} to {3}", fileType, hostOrSerial, startDate, endDate));

            // A missing content table means nothing was found, as does the null result of a
            // truncated search that cannot be split.
            if (filerData == null || filerData.Tables[CmDownloadConst.FieldContent] == null)
                throw new Exception(string.Format("No Asup Found for {0} files for {1} from {2} to {3}", fileType, hostOrSerial, startDate, endDate));

            // The host name and serial come from the first row of the system table and are later
            // used for the folder name and by every DownloadAsup.
            hostName = filerData.Tables[CmDownloadConst.FieldSystem].Rows[0][CmDownloadConst.FieldHostName].ToString();
            serial = filerData.Tables[CmDownloadConst.FieldSystem].Rows[0][CmDownloadConst.FieldSysSerialNo].ToString();

            List<string> aggrStatusLinks = new List<string>();
            bool aggrStatusVFound = false;
            List<string> volStatusLinks = new List<string>();
            bool volStatusVFound = false;
            // A "V" status file found anywhere in the content wins over the plain one: plain links
            // are collected here but dropped after the loop if the V variant was seen.
            foreach (DataRow row in filerData.Tables[CmDownloadConst.FieldContent].Rows)
            {
                string filename = row[CmDownloadConst.FieldLinkName].ToString();
                if (filename.Equals(CmDownloadConst.VolStatusVFilename))
                    volStatusVFound = true;
                if (filename.Equals(CmDownloadConst.AggrStatusVFilename))
                    aggrStatusVFound = true;
                string link = row[CmDownloadConst.FieldDataLink].ToString();
                // Additonally get aggr status and vol status
                if (filename.Equals(CmDownloadConst.AggrStatusFilename))
                {
                    if (!aggrStatusVFound)
                    {
                        // In Meta mode only the first plain status link is kept; otherwise all of
                        // them are.
                        if (isMeta)
                        {
                            if (aggrStatusLinks.Count == 0)
                                aggrStatusLinks.Add(link);
                        }
                        else
                            aggrStatusLinks.Add(link);
                    }
                    continue;
                }
                if (filename.Equals(CmDownloadConst.VolStatusFilename))
                {
                    if (!volStatusVFound)
                    {
                        if (isMeta)
                        {
                            if (volStatusLinks.Count == 0)
                                volStatusLinks.Add(link);
                        }
                        else
                            volStatusLinks.Add(link);
                    }
                    continue;
                }


                // In Meta mode every key uses index 1, so a repeated file name is skipped and only
                // its first link is kept; i still counts each name that is added.
                if (isMeta)
                {
                    filename = string.Format("1:{0}", filename);
                    if(allUrls.ContainsKey(filename))
                        continue;
                }
                else
                {
                    // Outside Meta mode each row gets its own index, so files sharing a name stay
                    // separate entries, e.g. "1:a", "2:a".
                    filename = string.Format("{0}:{1}", i, filename);
                }
                i++;
                allUrls[filename] = link;
            }

            // Status links are appended after all other files, with their indices continuing:
            // three files and two aggregate links give keys 1 to 3, then "4:" and "5:" for the
            // aggregate links.
            if (!aggrStatusVFound)
            {
                foreach (string aggrStatusLink in aggrStatusLinks)
                {
                    string filename = string.Format("{0}:{1}", i, CmDownloadConst.AggrStatusFilename);
                    allUrls[filename] = aggrStatusLink;
                    i++;
                }
            }
            aggrStatusLinks = null;


            if (!volStatusVFound)
            {
                foreach (string volStatusLink in volStatusLinks)
                {
                    string filename = string.Format("{0}:{1}", i, CmDownloadConst.VolStatusFilename);
                    allUrls[filename] = volStatusLink;
                    i++;
                }
            }
            volStatusLinks = null;

            ConsoleWriter.ConsoleWrite(string.Format("Found {0} {1} files  for {2} from {3} to {4}", i - 1, fileType, hostOrSerial, startDate, endDate), 0, line, logger, true);
            return allUrls;

        }


        /// <summary>
        /// Runs one query; if its status is truncated, splits the range into an earlier and a later
        /// part and queries each one recursively. Example for 10 days from day 0 to day 10: keep is
        /// ceil(10/2) = 5 and change is 10 - 5 - 1 = 4, so the queries cover day 0 to day 5 and day
        /// 6 to day 10. A truncated range of zero whole days returns null.
        /// </summary>
        private DataSet GetRestData(string url, DateTime startDate, DateTime endDate)
        {
            RestUtil rest = new RestUtil(line, logger);
            DataSet filerData = rest.GetRestData(url);
            if (filerData.Tables[CmDownloadConst.ColumnStatus].Rows[0][CmDownloadConst.ColumnStatusCode].ToString().ToUpper().Equals(CmDownloadConst.TruncatedMessage))
            {
                TimeSpan totalDate = endDate - startDate;
                // Counts only whole days, so a range shorter than a day counts as 0.
                double days = totalDate.Days;
                if (days == 0)
                    return null;
                // For a 1-day range both values are 0, so the parts become the start day alone and
                // the end day alone.
                double daysToKeepInSameDates = (days == 1 ? 0 : Math.Ceiling(days / 2));
                double daysTochangeRange = (days == 1 ? 0 : days - daysToKeepInSameDates - 1);
                DateTime dayrangeStartdate = startDate.AddDays(daysToKeepInSameDates);//First days don't touch
                DateTime dayrangeEnddate = endDate.AddDays(-1 * daysTochangeRange);  //last days don't touch

                // The later part's URL takes the new start date; the earlier part's URL replaces
                // everything from "/end_date/" to the end of the URL with the new end date.
                string new_url = Regex.Replace(url, @"/start_date/.*?/", "/start_date/" + dayrangeEnddate.ToString("yyyy-MM-dd") + "/", RegexOptions.IgnoreCase);
                string end_date_url = Regex.Replace(url, @"/end_date/.*?$", "/end_date/" + dayrangeStartdate.ToString("yyyy-MM-dd"), RegexOptions.IgnoreCase);
                // The later part is queried first; if it has content, it replaces the truncated
                // result as the base that the earlier part is merged into.
                DataSet enddateData = GetRestData(new_url, dayrangeEnddate, endDate);
                if (enddateData != null && enddateData.Tables[CmDownloadConst.FieldContent] != null)
                {
                    filerData.Clear();
                    filerData = enddateData; 
                }
                DataSet startdateData = GetRestData(end_date_url, startDate, dayrangeStartdate);
                // If the later part found nothing but the earlier part did, the earlier part alone
                // is returned.
                if (enddateData == null || enddateData.Tables[CmDownloadConst.FieldContent] == null)
                {
                    
                    if (startdateData != null && startdateData.Tables[CmDownloadConst.FieldContent] != null)
                    {
                        filerData.Clear();
                        filerData = startdateData;
                        return filerData;
                    }
                }
                // If both parts found content, the earlier part's rows are appended after the
                // later part's rows.
                if (startdateData != null && startdateData.Tables[CmDownloadConst.FieldContent] != null)
                    AddFilerData(filerData, startdateData);
            }

            return filerData;
        }

        /// <summary>
        /// Copies each content row of set2 into set1, registering its list id first, and each asup
        /// row, so the biz_key of every merged file finds its asup id.
        /// </summary>
        private void AddFilerData(DataSet set1, DataSet set2)
        {
            foreach (DataRow row in set2.Tables[CmDownloadConst.FieldContent].Rows)
            {
                MergeListID(set1, row);
                set1.Tables[CmDownloadConst.FieldContent].Rows.Add(row.ItemArray);
            }
            foreach (DataRow row in set2.Tables["asup"].Rows)
                set1.Tables["asup"].Rows.Add(row["asup_id"], row["biz_key"]);

        }

        /// <summary>
        /// Adds a list row for the content row's list id unless one already exists, with 0 and the
        /// asup id value from the first list row of set1.
        /// </summary>
        private void MergeListID(DataSet set1, DataRow row)
        {
            object listId = set1.Tables[CmDownloadConst.FieldList].Rows[0][CmDownloadConst.ColumnAsupId];
            if (!set1.Tables[CmDownloadConst.FieldList].AsEnumerable().Any(x=> Convert.ToInt32(row[CmDownloadConst.ColumnListId]) == x.Field<Int32>(CmDownloadConst.ColumnListId)))
                set1.Tables[CmDownloadConst.FieldList].Rows.Add(row[CmDownloadConst.ColumnListId], 0, listId);
        }

        /// <summary>
        /// Appends to the dirName field itself, so a second call would nest a further folder. With
        /// several hosts, dirName "out", host "h1" and serial "123" give "out/123" when
        /// Options.dirserial is set, otherwise "out/h1-123".
        /// </summary>
        private void SetDirectory()
        {
            if (multiHosts)
            {
                if (Options.dirserial)
                    dirName = dirName + "/" + serial;
                else
                    dirName += string.Format("/{0}-{1}", hostName, serial);
            }
            if (!Directory.Exists(dirName))
                Directory.CreateDirectory(dirName);
        }

    }
}
