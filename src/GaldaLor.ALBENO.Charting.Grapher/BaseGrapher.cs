/*
 * Holds the chart options a derived grapher reads, plus shared helpers that turn counter
 * definitions into series and shape them before drawing. ProcessPrimaryAndSecondaryCounterDetails
 * and ProcessTrendCounterDetails fill the protected counter lists from the XML details and trend
 * info. The list helpers reorder, limit, filter and rename GraphDrawCounterDetail series, and
 * several return null rather than an empty list. GetMaxMinDateTuple reads dates through
 * datareader, so that field must be set before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GaldaLor.ALBENO.Charting.Grapher.Interface;
using GaldaLor.ALBENO.Charting.Grapher.Types;
using GaldaLor.ALBENO.Charting.Drawer.Interface;
using GaldaLor.ALBENO.Charting.Grapher.Utils;
using GaldaLor.ALBENO.Charting.Drawer.Type;
using System.Text.RegularExpressions;

namespace GaldaLor.ALBENO.Charting.Grapher
{
    public class BaseGrapher : Graphable
    {
        public string Title { get; set; }

        public string WorksheetName { get; set; }

        public string AxisTitle { get; set; }

        public string MaxSeries { get; set; }

        public string RemoveSeries { get; set; }

        public string GroupBy { get; set; }

        public string GraphType { get; set; }

        public IList<string> CounterOrder { get; set; }

        public string SecondValueAxisTitle { get; set; }

        public String CriticalCounter { get; set; }

        public XElement TrendInfo { get; set; }

        public XElement PrimaryCounterDetails { get; set; }

        public XElement SecondaryCounterDetails { get; set; }

        public XElement TrendCounterDetails { get; set; }

        /// <summary>
        /// Filled by ProcessPrimaryAndSecondaryCounterDetails from one combined list, so each
        /// counter sits in this list or in SecondaryCounterLists, not both.
        /// </summary>
        protected List<GraphCounters> PrimaryCounterLists { get; set; }

        protected List<GraphCounters> SecondaryCounterLists { get; set; }

        protected List<GraphCounters> TrendCounterLists { get; set; }

        public ChartDrawType ChartTypeToDraw { get; set; }

        public String DiskScrub { get; set; }

        public String GraphName { get; set; }

        public Boolean IsAnalysis { get; set; }

        public String LogoImagePath { get; set; }

        public Boolean StorageFileSuffixInUse { get; set; }

        protected DataReadable datareader { get; set; }

        protected Drawable drawer { get; set; }

        protected String excelFilePath { get; set; }


        public virtual void DrawGraph()
        {
            // will overriden by derived classes.
        }

        protected virtual void ProcessPrimaryAndSecondaryCounterDetails()
        {

            try
            {
                // The helper returns primary and secondary counters together, and the
                // IsSecondaryAxisCounter flag is what splits them.
                List<GraphCounters> graphLists = ProcessCounters.ProcessGraphCounters(PrimaryCounterDetails, SecondaryCounterDetails);
                PrimaryCounterLists = graphLists.Where(x => !x.IsSecondaryAxisCounter).ToList();
                SecondaryCounterLists =  graphLists.Where(x => x.IsSecondaryAxisCounter).ToList();
              


            }
            catch (Exception ex)
            {
                // Any failure is rethrown as an ApplicationException that carries only the
                // original message text.
                throw new ApplicationException(string.Format("Failed to fetch and counter info from xml : {0}", ex.Message));
            }
        }

        protected virtual void ProcessTrendCounterDetails(Array stats)
        {
            // Only the first attribute of TrendInfo is used, and First throws if TrendInfo has no
            // attributes.
            IEnumerable<XAttribute> items = TrendInfo.Attributes();

            string itemInfo = items.First().Value;
            string[] itemParts = itemInfo.Split(new char[] { ':' });


            // All parts except the last are joined with the literal text "0x3a", so a value
            // "disk:sda:busy" gives "__disk0x3asda_trend", and a value with no ':' gives
            // "___trend".
            string sheetName = string.Format("__{0}_trend", 
                string.Join("0x3a", itemParts.Take(itemParts.Length - 1)));

            // Matched without regard to case, but the sheet name keeps the original casing, so
            // "CPU_ALL:x" gives "__CPU_ALL_trend".
            if(itemParts[0].ToLower().Equals("cpu_all"))
            {
                sheetName = string.Format("__{0}_trend", itemParts[0]);
            }

            SetStatsCounters(stats, itemParts, sheetName);


        }

        protected virtual void SetStatsCounters(Array stats, string[] itemParts, string sheetName)
        {
            bool isNormalize;    
            
            // Adds one counter per stat, named from the last part of the trend value and the stat,
            // e.g. "busy-Trend". The list is appended to and never cleared, so repeated calls add
            // more entries.
            foreach (var item in stats)
            {                

                isNormalize = false;


                // The list is created inside the loop, so an empty stats array leaves
                // TrendCounterLists null.
                if (TrendCounterLists == null)
                {
                    TrendCounterLists = new List<GraphCounters>();
                }

                // Every stat other than "Trend" (any case) gets NormalizeToZero set, and "Trend"
                // itself does not.
                if (!Regex.IsMatch(item.ToString(), "^Trend$", RegexOptions.IgnoreCase))
                {
                    isNormalize = true;
                }

                TrendCounterLists.Add(new GraphCounters
                {
                    Title = string.Empty,
                    SheetName = sheetName,
                    SeriesName = string.Format("{0}-{1}",
                                                       itemParts[itemParts.Length - 1],
                                                       item),
                    IsSecondaryAxisCounter = false,
                    NormalizeToZero = isNormalize
                });
            }
        }

        protected virtual string GetSecondaryValueAxisFormat(List<GraphDrawCounterDetail> group)
        {
            // The first secondary-axis counter sets the format, and the fixed format below is used
            // when there is none.
            List<GraphDrawCounterDetail> graphCounters = group.Where(x => x.IsSecondaryAxis).ToList();
            if (graphCounters.Count > 0)
            {
              return  graphCounters.First().ValueAxisFormat;
            }
            else
            {
              return "[=0]0;[<10]0.0#;#,##0";
            }
        }

        protected virtual string GetPrimaryValueAxisFormat(List<GraphDrawCounterDetail> group)
        {
            // First throws InvalidOperationException when the group has no primary-axis counter.
            return group.Where(x => !x.IsSecondaryAxis)
                                .First()
                                .ValueAxisFormat;
        }

        protected virtual string NormalizedWorkSheetName(string workSheetName)
        {

            // Removes runs of characters outside letters, digits and a few punctuation marks, e.g.
            // "CPU %: Total" becomes "CPUTotal".
            string sheetName = Regex.Replace(workSheetName, "[^0-9a-zA-Z-_()]+", "");
            
            return sheetName;
        }       

        protected virtual double GetCategoryMajorUnit(DateTime maxDate, DateTime minDate)
        {
            // The span in weeks: 10 days gives about 1.43, which is rounded up to 2, and anything
            // under 7 days returns 0.
            var totalWeek = maxDate.Subtract(minDate).TotalDays/7; //for a week

            if(totalWeek< 1)
            {
              return  0;
            }

            var majorUnit = Math.Ceiling(totalWeek);

            return majorUnit;
        }

        protected virtual void RemoveCountersWithZeroSumValue(List<GraphDrawCounterDetail> graphCounters)
        {
            // Counters with a zero or negative sum are removed only when there is no
            // secondary-axis counter or no counter has a positive sum. With one secondary counter
            // and sums 0 and 5, the zero-sum counter stays.
            if (graphCounters.Where(x => x.IsSecondaryAxis).Count() <= 0
                || graphCounters.FindAll(x => x.ValueSum > 0).Count() <= 0)
            {
                graphCounters.RemoveAll(x => x.ValueSum <= 0);
            }
        }

        protected virtual int GetMaxSeriesValue(string maxSeries)
        {
            // Throws FormatException when MaxSeries is not a whole number.
            return Convert.ToInt32(maxSeries);           
        }

        // managing option for Max Series and Counter Order    
        #region Process Counters based on options

        protected bool IsCounterOrderMentioned(List<GraphDrawCounterDetail> graphCounters)
        {
            // Checks only that the option and list exist, and an empty CounterOrder still passes.
            return (this.CounterOrder != null) && graphCounters != null;
        }

        protected bool IsMaxSeriesOptionEnabled(List<GraphDrawCounterDetail> graphCounters)
        {
            return !String.IsNullOrEmpty(this.MaxSeries) && graphCounters != null;
        }

        protected bool IsRemoveSeriesOptionEnabled(List<GraphDrawCounterDetail> graphCounters)
        {
            return !String.IsNullOrEmpty(this.RemoveSeries) && graphCounters != null;
        }

        protected virtual List<GraphDrawCounterDetail> ProcessCounterOrder(List<GraphDrawCounterDetail> graphCounters)
        {
            // Counters named in CounterOrder come first in that order, and the rest follow in
            // their original order. With order [B, A] and counters [A, C, B], the result is [B, A,
            // C].
            List<GraphDrawCounterDetail> counterOrderList = graphCounters.Where(orItem => (CounterOrder.IndexOf(orItem.CounterNameSorting) >= 0)).OrderBy(orItem => CounterOrder.IndexOf(orItem.CounterNameSorting)).ToList();
            // Except works as a set difference, so repeated counters among the unnamed ones
            // collapse to one.
            IEnumerable<GraphDrawCounterDetail> counterExceptList = graphCounters.Except(counterOrderList).ToList();
            counterOrderList.AddRange(counterExceptList);
            graphCounters = counterOrderList;

            return graphCounters;
        }

        protected virtual List<GraphDrawCounterDetail> ProcessMaxSeriesOption(List<GraphDrawCounterDetail> graphCounters)
        {
            int maxSeriesValue = GetMaxSeriesValue(this.MaxSeries);
            graphCounters = MaxSeriesList(graphCounters, maxSeriesValue);

            return graphCounters;
        }

        protected virtual List<GraphDrawCounterDetail> MaxSeriesList(List<GraphDrawCounterDetail> counterDetails, int maxSeriesValue)
        {
            // When GroupBy is set, the limit applies within each ParentInstance group rather than
            // to the whole list.
            if (!String.IsNullOrEmpty(this.GroupBy))
            {
                List<GraphDrawCounterDetail> list = new List<GraphDrawCounterDetail>();
                var groupResult = counterDetails.GroupBy(c => c.ParentInstance);

                foreach (var x in groupResult)
                {
                    // Keeps the N largest sums in the group, then puts primary counters before
                    // secondary ones. With N = 2 and sums 5, 9 and 1, the counters with 9 and 5
                    // are kept.
                    var showSeriesData = x.OrderByDescending(c => c.ValueSum).Take(maxSeriesValue).OrderBy(e => e.IsSecondaryAxis).ToList();

                    if (showSeriesData.Count > 0)
                    {
                        list.AddRange(showSeriesData);
                    }
                }

                if (list.Count > 0)
                {
                  return list;
                }

                // Null rather than an empty list, so callers must check for null.
                return null;
            }
            else
            {
                var counterList = counterDetails.OrderByDescending(c => c.ValueSum).Take(maxSeriesValue).OrderBy(e => e.IsSecondaryAxis).ToList();
                if (counterList.Count > 0)
                {
                    return counterList;
                }

                return null;
            }
        }

        protected virtual List<GraphDrawCounterDetail> RemoveCounters(List<GraphDrawCounterDetail> counterDetails)
        {
            // Keeps only positive sums, and returns null when none remain.
            List<GraphDrawCounterDetail> graphCounters = counterDetails.Where(x => x.ValueSum > 0).ToList();

            if (graphCounters.Count > 0)
            {
                return graphCounters;
            }

            return null;
        }

        protected virtual List<GraphDrawCounterDetail> ReorderCounterDetailsByAxisType(List<GraphDrawCounterDetail> graphCounters)
        {
            // OrderBy keeps the original order within each axis, and primary (false) sorts before
            // secondary (true).
            return graphCounters.OrderBy(e => e.IsSecondaryAxis).ToList();
        }

        protected virtual void RemoveDuplicacyOfInstanceName(List<GraphDrawCounterDetail> graphCounters)
        {
            // Each name shared by more than one counter gets the short instance appended to every
            // holder, e.g. two "Reads" become "Reads['sda']" and "Reads['sdb']". The change is
            // made in place and in a single pass.
            var duplicacy = graphCounters.Select(e => e.SeriesIdName).Distinct().ToList();

            foreach (string item in duplicacy)
            {
                var dataList = graphCounters.Where(e => e.SeriesIdName.Equals(item)).ToList(); 
              
                if (dataList.Count > 1)
                {
                   
                    foreach (GraphDrawCounterDetail counter in dataList)
                    {
                        counter.SeriesIdName = string.Format("{0}['{1}']", counter.SeriesIdName, counter.ShortInstanceName);
                    }
                }
            }
        }

        protected virtual Tuple<DateTime, DateTime> GetMaxMinDateTuple(List<GraphDrawCounterDetail> list)
        {
            DateTime? minDateTime = null;
            DateTime? maxDateTime = null;

            foreach (GraphDrawCounterDetail counter in list)
            {
                // The maximum date is looked up with the counter's MaxRowCount, while the minimum
                // uses only the sheet name.
                DateTime currentCounterMax = datareader.GetMaxDate(counter.WorkSheetName, counter.MaxRowCount);
                DateTime currentCounterMin = datareader.GetMinDate(counter.WorkSheetName);

                // The first counter seeds both bounds, so the comparisons below never meet a null
                // value.
                if (!maxDateTime.HasValue)
                {
                    maxDateTime = currentCounterMax;
                    minDateTime = currentCounterMin;
                }

                if (currentCounterMax > maxDateTime)
                {
                    maxDateTime = currentCounterMax;
                }

                if (currentCounterMin < minDateTime)
                {
                    minDateTime = currentCounterMin;
                }
            }


            // For an empty list both values stay null, and .Value throws
            // InvalidOperationException.
            return new Tuple<DateTime, DateTime>(maxDateTime.Value, minDateTime.Value);
        }
        #endregion
        protected virtual double ProcessDiskScrub(List<GraphDrawCounterDetail> list)
        {
            // Max throws on an empty list. A column maximum of 50 gives an axis value of 60.
            var diskMax = list.Select(x => x.SeriesMaxAfterColumn20).Max();

            //Added 20% to the max value
            return diskMax * 1.2;
        }

    }
}
