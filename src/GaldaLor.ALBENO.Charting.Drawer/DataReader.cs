/*
 * Reads a worksheet through an IFileHandler and turns matching header columns into
 * GraphDrawCounterDetail records that the chart drawers consume. The constructor opens the input
 * file at once. The handler keeps a current worksheet, so each public read first selects a sheet
 * and later calls read from it. For every data column whose row-0 header matches the counter, the
 * reader builds sheet-qualified range strings, an axis number format, sums, maxima and instance
 * names. Axis titles and group-by data load lazily into static dictionaries that every DataReader
 * instance shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaLor.ALBENO.Charting.Drawer.Interface;
using GaldaLor.ALBENO.Charting.Drawer.Type;
using System.Text.RegularExpressions;

namespace GaldaLor.ALBENO.Charting.Drawer
{
    public class DataReader : DataReadable
    {
        /// <summary>
        /// Holds the current-sheet state that all reads go through; every method below relies on
        /// it.
        /// </summary>
        private IFileHandler fileHandler;
        private string inputFilePath;
        /// <summary>
        /// Static, so the first instance to ask fills it and later instances reuse it, even when
        /// they use a different handler or file. A null result from the source leaves it null, and
        /// the next call loads it again.
        /// </summary>
        static Dictionary<string, GraphAxisTitle> graphTitleInfo;
        static Dictionary<string, List<GroupByInfo>> groupByInfo;

        public DataReader(IFileHandler fileHandler, string inputFilePath)
        {
            this.fileHandler = fileHandler;
            this.inputFilePath = inputFilePath;
            OpenFile();
        }

        /// <summary>
        /// Returns null when the title is unknown or the source gave no dictionary. Callers must
        /// handle null.
        /// </summary>
        public GraphAxisTitle GetAxisTitleForTheGraph(string graphTitle)
        {
            if (graphTitleInfo == null)
            {
                graphTitleInfo = fileHandler.GetGraphAxisTitlesFromSource();
            }

            if (graphTitleInfo != null && graphTitleInfo.ContainsKey(graphTitle))
            {
                return graphTitleInfo[graphTitle];
            }
            return null;
        }

        /// <summary>
        /// Same lazy, shared caching as the axis titles. It returns null for an unknown title, and
        /// GetParentInstance treats null as having no group.
        /// </summary>
        public List<GroupByInfo> GetGroupByInfo(string graphTitle)
        {
            if (groupByInfo == null)
            {
                groupByInfo = fileHandler.GetGroupByInfoFromSource();
            }

            if (groupByInfo != null && groupByInfo.ContainsKey(graphTitle))
            {
                return groupByInfo[graphTitle];
            }
            return null;
        }
        
        /// <summary>
        /// Returns null if the sheet can't be selected, and an empty list if no header matches.
        /// Column 0 is skipped; every series takes its X values from column A.
        /// </summary>
        public List<GraphDrawCounterDetail> GetGraphCounterDetail(string counterTitle, string workSheetName,
                                                                  string counterName, List<GroupByInfo> graphGroupByData,
                                                                  bool isSecondaryCounter)
        {
            bool isSheetSet = fileHandler.SetWorkSheet(workSheetName);
            if (!isSheetSet)
            {
                return null;
            }
            int maxRowCount = fileHandler.GetRowCount();
            int columnCount = fileHandler.GetColumnCount();
            List<GraphDrawCounterDetail> graphCounters = new List<GraphDrawCounterDetail>();

            for (int columnIndex = 1; columnIndex < columnCount; columnIndex++)
            {
                string cellData = fileHandler.GetDataValue(0, columnIndex);

                // counterName is inserted into the pattern unescaped, so it is read as regex. The
                // match is case-insensitive and must sit between ':' and ':' or the end. For
                // example, "'sda':Reads:Total" matches "reads", but "'sda':ReadsPerSec" does not.
                if (Regex.IsMatch(cellData, string.Format(":{0}(:|$)", counterName), RegexOptions.IgnoreCase))
                {
                    graphCounters.Add(CreateGraphCounterDetailInstance(cellData, columnIndex, maxRowCount,
                                                                       counterTitle, workSheetName, counterName,
                                                                       graphGroupByData, isSecondaryCounter));
                }
            }
            return graphCounters;
        }

        public List<GraphDrawCounterDetail> GetGraphTrendCounterDetail(string counterTitle, string workSheetName,
                                                                  string counterName, bool normalizeToZero)
        {
            bool isSheetSet = fileHandler.SetWorkSheet(workSheetName);
            if (!isSheetSet)
            {
                return null;
            }
            int maxRowCount = fileHandler.GetRowCount();
            int columnCount = fileHandler.GetColumnCount();
            List<GraphDrawCounterDetail> graphCounters = new List<GraphDrawCounterDetail>();

            for (int columnIndex = 1; columnIndex < columnCount; columnIndex++)
            {
                string cellData = fileHandler.GetDataValue(0, columnIndex);

                // Unlike the regex in GetGraphCounterDetail, this is a plain, case-sensitive
                // substring test.
                if (cellData.Contains(counterName))
                {
                    graphCounters.Add(CreateTrendGraphCounterDetailInstance(cellData, columnIndex, maxRowCount,
                                                                       counterTitle, workSheetName, counterName,
                                                                       normalizeToZero));
                }
            }
            return graphCounters;
        }

        private GraphDrawCounterDetail CreateTrendGraphCounterDetailInstance(string data, int columnIndex, int rowCount,
                                                                        string counterTitle, string workSheetName,
                                                                        string counterName, bool normalizeToZero)
        {
            // The series id is the last '-' part of the counter name, lowercased and then
            // title-cased, so "disk-MEAN" becomes "Mean". SimpleTrendChartDrawer picks series by
            // exactly these words: Mean, Min, Range, Trend and Stdev.
            string instance = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(counterName.Split('-').Last().ToLower());

            GraphDrawCounterDetail graph = new GraphDrawCounterDetail();
            string columnName = fileHandler.GetColumnNameByIndex(columnIndex);
            // The length is per column, not sheet-wide. If the handler reports 10, the range is
            // "Sheet!C2:C11", or "C2:C12" when normalizeToZero adds one more row. The X range
            // below still uses the sheet-wide count.
            int maxRowCount = fileHandler.GetRowCountByColumnIndex(columnIndex) + 1;
            maxRowCount = normalizeToZero ? maxRowCount + 1 : maxRowCount;
            graph.DataRange = string.Format("{0}!{1}2:{1}{2}", workSheetName, columnName, maxRowCount);
            string instanceName = GetInstanceNameFromData(data);
            graph.CounterNameSorting = GetCounterNameSorting(data);
            // Passing null group data makes the parent instance always empty for trend series.
            graph.ParentInstance = GetParentInstance(instance, null);
            graph.InstanceName = instance;
            graph.ShortInstanceName = instanceName;
            graph.XAxisValue = string.Format("{0}!A2:A{1}", workSheetName, rowCount + 1);
            graph.IsSecondaryAxis = false;
            graph.ValueAxisFormat = GetValueAxisFormat(columnName, maxRowCount);
            graph.SeriesIdName = instance;
            graph.ValueSum = GetValueSum(columnName, maxRowCount);
            graph.WorkSheetName = workSheetName;
            graph.MaxRowCount = maxRowCount;
            graph.SeriesMaxAfterColumn20 = GetMaxSeriesValueFromRow20(maxRowCount, workSheetName, columnName);
            return graph;
        }

        private void RemoveGraphCountersWithOnlyDigitInstanceName(List<GraphDrawCounterDetail> graphCounters)
        {
            graphCounters.RemoveAll(e => Regex.IsMatch(e.InstanceName, @"^'\d+'$"));
        }

        private GraphDrawCounterDetail CreateGraphCounterDetailInstance(string data, int columnIndex, int maxRowCount,
                                                                        string counterTitle, string workSheetName,
                                                                        string counterName, List<GroupByInfo> graphGroupByData,
                                                                        bool isSecondaryCounter)
        {
            GraphDrawCounterDetail graph = new GraphDrawCounterDetail();
            string columnName = fileHandler.GetColumnNameByIndex(columnIndex);
            // Data starts on row 2 below the header row, so the last row is count + 1. For
            // example, 100 rows in column B give "Sheet!B2:B101", and MaxRowCount becomes 101.
            graph.DataRange = string.Format("{0}!{1}2:{1}{2}", workSheetName, columnName, maxRowCount + 1);
            string instanceName = GetInstanceNameFromData(data);
            graph.CounterNameSorting = GetCounterNameSorting(data);
            graph.ParentInstance = GetParentInstance(instanceName, graphGroupByData);
            graph.InstanceName = instanceName;
            // Falls back to the quoted instance name unless the header has the longer colon form
            // handled by GetSeriesIDFromData.
            graph.ShortInstanceName = GetSeriesIDFromData(data, instanceName);
            graph.SeriesIdName = string.IsNullOrEmpty(counterTitle) ? GetSeriesIDFromData(data, graph.InstanceName) : counterTitle;
            graph.XAxisValue = string.Format("{0}!A2:A{1}", workSheetName, maxRowCount + 1);
            graph.IsSecondaryAxis = isSecondaryCounter;
            graph.ValueAxisFormat = GetValueAxisFormat(columnName, maxRowCount + 1);
            graph.ValueSum = GetValueSum(columnName, maxRowCount + 1);
            graph.WorkSheetName = workSheetName;
            graph.MaxRowCount = maxRowCount + 1;
            graph.SeriesMaxAfterColumn20 = GetMaxSeriesValueFromRow20(graph.MaxRowCount, workSheetName, columnName); 
            return graph;
        }

        private double GetMaxSeriesValueFromRow20(int maxRowCount, string workSheetName, string columnName)
        {
            // Ranges that end at or before row 20 have nothing to scan, so 0 is returned.
            if (maxRowCount <= 20)
            {
                return 0;
            }

            // For maxRowCount 101 in column B, firstCell is "B103", two rows past the data, and
            // the range is "B20:B101".
            string firstCell = columnName + (maxRowCount + 2);
            string range = string.Format("{0}20:{0}{1}", columnName, maxRowCount);
            return fileHandler.GetMaxRangeValue(firstCell, range);
        }

        private string GetCounterNameSorting(string data)
        {
            // Removes every quoted segment that a colon follows, so "'sda':Reads:Total" sorts as
            // "Reads:Total".
            string sortingName = Regex.Replace(data, @"'.*?':", "");
            return sortingName;
        }

        private string GetParentInstance(string instanceName, List<GroupByInfo> graphGroupByData)
        {
            if (graphGroupByData == null)
            {
                return string.Empty;
            }

            foreach (var groupInfo in graphGroupByData)
            {
                // The comparison is ordinal and case-sensitive, and the first matching entry wins.
                if (groupInfo.InstanceName.Equals(instanceName))
                {
                    return groupInfo.ParentInstanceName;
                }
            }
            return string.Empty;
        }

        private double GetValueSum(string columnName, int maxRowCount)
        {
            return fileHandler.GetColumnValueSum(columnName, maxRowCount);
        }

        private string GetValueAxisFormat(string columnName, int maxRowCount)
        {
            string axisFormat = string.Empty;
            // Only the first non-empty cell from row 2 onward decides the format. A column with no
            // values gives an empty format.
            for (int rowIndex = 2; rowIndex <= maxRowCount; rowIndex++)
            {
                string data = fileHandler.GetDataValueByColumnName(columnName, rowIndex);
                if (!string.IsNullOrEmpty(data))
                {
                    axisFormat = GetAxisFormat(data);
                    break;
                }
            }
            return axisFormat;
        }

        private string GetAxisFormat(string data)
        {
            // Any '%' in the sample cell selects a percent format.
            if (data.Contains("%"))
            {
                // Excel conditional format: zero shows as "0%", values below 0.1 (10%) get up to
                // two decimals, and all others show whole percents.
                return "[=0]0%;[<0.1]0.0#%;0%";
            }
            // Zero shows as "0", values below 10 get up to two decimals, and larger ones get
            // thousands separators.
            return "[=0]0;[<10]0.0#;#,##0";
        }

        // Instance names are of format 'name' or if special 'alphanumericstuff':'name'
        private string GetInstanceNameFromData(string data)
        {
            // Only the content of the first quoted pair is kept, so "'cpu0':Idle" gives "cpu0" and
            // a header with no quotes gives an empty string.
            MatchCollection matches = Regex.Matches(data, @".*?'(.*?)'");
            string instanceName = string.Empty;
            if (matches.Count > 0)
            {
                instanceName = matches[0].Groups[1].Value;
            }
            return instanceName;
        }

        // Series name is same the Instance name followed by ":" followed by non-white space.
        // ':'.*? and ':'[^\s]+ cant be written like this since there are instanceNames with empty instances
        private string GetSeriesIDFromData(string data, string instanceName)
        {
            // Needs a ":'...':" segment followed by two colon-separated runs with no spaces.
            // "Host:'sda':Reads:Total" matches and yields "Total". "'sda':Reads:Total" has no ":'"
            // and so keeps the instance name.
            if (Regex.IsMatch(data, @"^.*?:'.*?':[^\s]+?:[^\s]+$"))
            {
                return GetInstanceNameForSpecial(data);
            }
            return instanceName;
        }

        private string GetInstanceNameForSpecial(string data)
        {
            // Returns the text after the last colon, or the whole string when it has no colon.
            string[] splitData = data.Split(':');
            return splitData[splitData.Length - 1];
        }

        /// <summary>
        /// Also called by the constructor; the handler must have a file open before any sheet read.
        /// </summary>
        public void OpenFile()
        {
            fileHandler.OpenFile(inputFilePath);
        }

        public DateTime GetMaxDate(string workSheetName, int maxRowCount)
        {
            // Selects the sheet first because the handler's date reads act on the sheet chosen
            // last.
            fileHandler.SetWorkSheet(workSheetName);
            return fileHandler.GetMaxDate(maxRowCount);
        }

        public DateTime GetMinDate(string workSheetName)
        {
            fileHandler.SetWorkSheet(workSheetName);
            return fileHandler.GetMinDate();
        }

        public void GetDataRange()
        {
        }
    }
}
