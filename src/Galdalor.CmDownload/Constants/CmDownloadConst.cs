/*
 * Holds the shared settings of the downloader: thread limits, retry count, REST address templates,
 * day spans per request, section names, table and column names of the REST results, and
 * command-line switch names. Two static dictionaries, keyed by download directory, count how many
 * files were queued and how many finished. DownloadAsup updates them under its own lock, and
 * FilerInfo reads them once a directory's downloads are done.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

using Galdalor.CmDownload.Utilities;
namespace Galdalor.CmDownload.Constants
{
    public class CmDownloadConst
    {
        public const int TimeOut = 1000000;
        /// <summary>
        /// Number of attempts FilerInfo.GetFilerInfo makes for the system lookup before it gives
        /// up.
        /// </summary>
        public const int RetryCount = 3;
        /// <summary>
        /// SearchAsupMaxThread is handed to the thread manager for each directory's URL list, and
        /// FilerInfoMaxThread for the list of lookup values.
        /// </summary>
        public const int SearchAsupMaxThread = 2;
        public const int FilerInfoMaxThread = 2;
        public const int DownloadAsupMaxThread = 4;
        public const int MaxWidth = 200;
        public const int MaxHeight = 10000;
        private static string _baseUrl = @"http://rest.asup.example/asup-rest-interface/ASUP_DATA/client_id/YOUR_CLIENT_ID";
        /// <summary>
        /// Per-directory counters. A key is added on its first increment, so readers check
        /// ContainsKey and treat a missing key as zero.
        /// </summary>
        public static Dictionary<string,int> ToDownloadStats = new Dictionary<string, int>();
        public static Dictionary<string,int> DownloadedStats = new Dictionary<string, int>();
        /// <summary>
        /// Placeholders: {0} is the lookup field name, {1} its value, {2} the comma-separated
        /// section names, and {3} and {4} the start and end dates as yyyy-MM-dd.
        /// </summary>
        public static string CommandUrl = _baseUrl + "/{0}/{1}/section_view/{2}/start_date/{3}/end_date/{4}/weekly";
        public static string StatsUrl = _baseUrl + "/{0}/{1}/all/section_view/{2}/start_date/{3}/end_date/{4}";
        public static string MetaUrl = _baseUrl + "/{0}/{1}/all/section_view/{2}/start_date/{3}/end_date/{4}";
        /// <summary>
        /// Takes only the field name and value; it is used for the system lookup before any
        /// download URL is built.
        /// </summary>
        public static string FileInfoUrl = _baseUrl + "/{0}/{1}/system_state/active";
        public static string StartDate = "start_date";
        public static string EndDate = "end_date";
        /// <summary>
        /// Days covered by each command request (and, at StatsDiffDays, by each stats request).
        /// DownloadFileUrls cuts the chosen range into chunks of this size, counted back from the
        /// end date.
        /// </summary>
        public static int CommandDiffDays = 28;
        /// <summary>
        /// Meta requests ignore the chosen weeks and always span this many days before the end
        /// date.
        /// </summary>
        public static int MetaDiffDays = 30;
        public static int StatsDiffDays = 14;
        /// <summary>
        /// Passed as a single comma-separated section argument, so one meta request per value asks
        /// for all of these sections.
        /// </summary>
        public static string MetaFiles = "STORAGE,STORAGE-DISK,SYSCONFIG-R,AGGR-STATUS,AGGR-STATUS-V";
        public static string StatsSectionName = "CM-HOURLY-STATS.gz,CM-STATS-HOURLY-DATA.XML,CM-STATS-HOURLY-INFO.XML";
        /// <summary>
        /// When a requested command list contains AGGR-STATUS or VOL-STATUS, the matching -V name
        /// is appended as well.
        /// </summary>
        public static string AggrStatusFilename = "AGGR-STATUS";
        public static string AggrStatusVFilename = "AGGR-STATUS-V";
        public static string VolStatusFilename = "VOL-STATUS";
        public static string VolStatusVFilename = "VOL-STATUS-V";

        /// <summary>
        /// Table and column names read from the DataSet that the REST lookup returns.
        /// </summary>
        public static string FieldContent = "content";
        public static string FieldList = "list";
        public static string FieldSystem = "system";
        public static string FieldHostName = "hostname";
        public static string FieldSysId = "system_id";
        public static string FieldSysSerialNo = "sys_serial_no";
        public static string FieldLinkName = "name";
        public static string FieldDataLink = "datalink";
        public static string FieldResults = "Results";
        public static string FieldResultsCount = "results_count";

        public static string ColumnListId = "list_Id";
        public static string ColumnAsupId = "asup_Id_0";
        public static string ColumnStatus = "status";
        public static string ColumnStatusCode = "status_code";

        public static string TruncatedMessage = "TRUNCATED";
        public static string LogDirName = @"/log";
        public static string LogFileName = @"\Cmdownload_{0}.log";

        /// <summary>
        /// Switch names looked up in the parsed command line. A switch counts as given when its
        /// lookup is not null.
        /// </summary>
        public static string ParamFiler = "filer"; 
        public static string ParamSerial = "serial";
        public static string ParamDirSerial = "dirserial";
        public static string ParamZip = "zip";
        public static string ParamWeeks = "weeks";
        public static string ParamCommand = "command";
        public static string ParamHelp = "help";
        public static string ParamVersion = "version";
    }
}
