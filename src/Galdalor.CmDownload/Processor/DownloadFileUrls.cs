/*
 * Builds the REST URLs for one list of lookup values and runs them through SearchASUP on the
 * framework's thread manager. In command mode the URLs request the named command sections in
 * chunks of CommandDiffDays. Otherwise there is one meta URL per value covering MetaDiffDays
 * before the end date, followed by stats URLs in chunks of StatsDiffDays. Dates are copied from
 * Options when an instance is created, and the directory name doubles as the key for the shared
 * download counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galdalor.CmDownload.Constants;
using Galdalor.CmDownload.Utilities;
using GaldaLor.Framework.Threading;
using GaldaLor.Framework.Threading.Types;


namespace Galdalor.CmDownload.Processor
{
    public class DownloadFileUrls
    {
        bool multiHosts;
        /// <summary>
        /// Copied from Options at construction, so Options.SetAllOptions must have run first.
        /// </summary>
        private DateTime startDate = Options.StartDate;
        private DateTime endDate = Options.EndDate;
        private string param = string.Empty;
        private string host = string.Empty;
        private string field = string.Empty;
        private string dirName = string.Empty;
        private string logDir = String.Empty;
        private CmLogger logger;


        /// <summary>
        /// param is a comma-separated list of values for the REST field named by field; each value
        /// gets its own URLs.
        /// </summary>
        public DownloadFileUrls(string field, string param,bool multi,string host, string dirName,CmLogger logger)
        {
            this.param = param;
            this.field = field;
            this.host = host;
            this.multiHosts = multi;
            this.dirName = dirName;
            this.logger = logger;
            // The counter key is the plain directory name, which is the same key FilerInfo reads
            // after the downloads.
            logDir = dirName;
        }

        public void InitiateDownload()
        {
            try
            {
                List<string> allUrls = null;
                if (Options.dwnldCommand)
                    allUrls = GetCommandFilesUrl();
                else
                    allUrls = GetStatsUrl();

                // Each URL is one work item. Exceptions raised inside this try are written to the
                // console and the log, not rethrown to FilerInfo.
                ThreadManager<string, bool> tm = new ThreadManager<string, bool>(CmDownloadConst.SearchAsupMaxThread, allUrls.Count, allUrls.ToArray(), CreateDelegate(allUrls), true);
                tm.StartThreads();
                tm.WaitAllThread();

            }
            catch (Exception e)
            {
                Console.Write(e.Message);
                logger.Write(e.Message);
            }

        }

        private ThreadAction<string, bool>[] CreateDelegate(List<string> allUrls)
        {
            // Builds one delegate per URL, each bound to a new SearchASUP, so instance fields of
            // SearchASUP are never shared between URLs.
            ThreadAction<string, bool>[] delegates = new ThreadAction<string, bool>[allUrls.Count];
            for (int i = 0; i < allUrls.Count; i++)
            {
                SearchASUP searchAsup = new SearchASUP(multiHosts, dirName, logDir, logger);

                delegates[i] = new ThreadAction<string, bool>(searchAsup.SearchAndDownloadFile);
            }
            return delegates;
            
        }


        private List<string> GetStatsUrl()
        {
            // Meta URLs come first in the list, followed by all the stats URLs.
            var urls=GetMetaFileUrl();
            urls.AddRange(GetStatsFileUrl());
            
            return urls;
        }
       
        private List<string> GetCommandFilesUrl()
        {
            string cmds = Options.command;
            // Names are upper-cased before matching, so aggr-status also pulls in AGGR-STATUS-V.
            // The whole upper-cased list is then sent as one section argument.
            List<string> commandNames = cmds.ToUpper().Split(',').ToList();
            if (commandNames.Contains(Constants.CmDownloadConst.AggrStatusFilename))
                commandNames.Add(Constants.CmDownloadConst.AggrStatusVFilename);
            if (commandNames.Contains(Constants.CmDownloadConst.VolStatusFilename))
                commandNames.Add(Constants.CmDownloadConst.VolStatusVFilename);
            cmds = String.Join(",", commandNames);
            List<string> urls = new List<string>();
            foreach (string sno in param.Split(','))
            {
                // Walks back from the end date in CommandDiffDays chunks until it reaches the
                // start date. With 8 weeks (56 days), the first chunk is end-28 to end and the
                // second is start to end-28; then end equals start and the loop stops. With 1 week
                // there is one chunk, start to end. With 0 weeks the loop never runs and no
                // command URL is made.
                for (DateTime end = endDate, start = startDate, chunkStart = startDate; end > start; end = chunkStart)
                {
                    if ((end - start).TotalDays < CmDownloadConst.CommandDiffDays)
                        chunkStart = start;
                    else 
                        chunkStart = end.AddDays(-CmDownloadConst.CommandDiffDays);
                    string commandurl = string.Format(Constants.CmDownloadConst.CommandUrl, field, sno, cmds, chunkStart.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"));
                    // The /Command suffix is added after formatting, outside the placeholders;
                    // meta and stats URLs get /Meta and /Stats the same way.
                    commandurl = commandurl + "/Command";
                    urls.Add(commandurl);
                }
            }
            return urls;
        }
        
        private List<string> GetMetaFileUrl()
        {
            string files = CmDownloadConst.MetaFiles;
            // The chosen start date is ignored here, so even 0 weeks yields one meta URL per
            // value.
            DateTime startDateLocal = endDate.AddDays(-CmDownloadConst.MetaDiffDays);
            List<string> urls = new List<string>();
            string[] filersOrSerialNo = param.Split(',');
            foreach (string sno in filersOrSerialNo)
            {
                string commandurl = string.Format(Constants.CmDownloadConst.MetaUrl, field, sno, files, startDateLocal.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd"));
                commandurl = commandurl + "/Meta";

                urls.Add(commandurl);
            }
            return urls;
        }
        
        private List<string> GetStatsFileUrl()
        {

            List<string> urls = new List<string>();
            string[] filersOrSerialNo = param.Split(',');
            for (int i = 0; i < filersOrSerialNo.Count(); i++)
            {
                // Same backward chunking as the command URLs but in StatsDiffDays pieces. 3 weeks
                // (21 days) gives end-14 to end, then start to end-14, a 7-day last chunk.
                for (DateTime end = endDate, start = startDate, chunkStart = startDate; end > start; end = chunkStart)
                {
                    if ((end - start).TotalDays < CmDownloadConst.StatsDiffDays)
                        chunkStart = start;
                    else 
                        chunkStart = end.AddDays(-CmDownloadConst.StatsDiffDays);
                    string commandurl = string.Format(Constants.CmDownloadConst.StatsUrl, field, filersOrSerialNo[i], CmDownloadConst.StatsSectionName, chunkStart.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"));
                    commandurl = commandurl + "/Stats";
                    urls.Add(commandurl);
                }
            }
            return urls;
        }

    }
}
