/*
 * Turns configured counters and trend statistics into trend charts. DrawGraph loads the primary
 * and secondary counters and the trend statistics, asks the data reader for axis titles and
 * group-by info keyed by Title, and hands the finished chart list to the drawer in one call.
 * GetGraphCounters assembles a flat list of counter details in a fixed order.
 * GetGraphDetailsByGroup splits that list by ShortInstanceName into one chart per group, keeping
 * only groups that contain a "Trend" instance. Failures are logged rather than passed to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaLor.ALBENO.Charting.Grapher.Types;
using GaldaLor.ALBENO.Charting.Drawer.Interface;
using GaldaLor.ALBENO.Charting.Drawer.Type;
using GaldaLor.ALBENO.Charting.Logger;
using System.Text.RegularExpressions;

namespace GaldaLor.ALBENO.Charting.Grapher
{
    /// <summary>
    /// Grapher class for a complex trend graph
    /// </summary>
    public class ComplexTrendGrapher : BaseGrapher
    {
        /// <summary>
        /// Trend stats enum
        /// </summary>
        private enum TrendStats
        {
            /// <summary>
            /// When these values are passed to SetStatsCounters, their member names become
            /// series-name suffixes such as "C-trend". GetGraphCounterDetailForTrendCounter checks
            /// for the lowercase "-trend" ending, so renaming or recasing a member changes which
            /// series keep the reader's graph type.
            /// </summary>
            trend,
            mean
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="datareader">Instance of data reader</param>
        /// <param name="drawer">Instance of the drawer object</param>
        public ComplexTrendGrapher(DataReadable datareader, Drawable drawer)
        {
            this.datareader = datareader;
            this.drawer = drawer;
        }

        /// <summary>
        /// Draws the complex trend graph
        /// </summary>
        public override void DrawGraph()
        {
            // Any exception from loading, grouping or drawing is caught below and logged with
            // Title and its message; it is not rethrown.
            try
            {
                //Add all primary and Secondary counter details
                ProcessPrimaryAndSecondaryCounterDetails();
                // Gather and add Trend counter details
                ProcessTrendCounterDetails(Enum.GetValues(typeof(TrendStats)));

                GraphAxisTitle graphAxisTitle = datareader.GetAxisTitleForTheGraph(Title);
                List<GroupByInfo> graphGroupByData = datareader.GetGroupByInfo(Title);
                List<GraphDrawDetail> graphDetailList = GetGraphDetail(graphAxisTitle, graphGroupByData);
                //draw graph
                if (graphDetailList != null && graphDetailList.Count > 0)
                {
                    // All groups' charts go to the drawer in one call; a null or empty list only
                    // logs at info level.
                    this.drawer.DrawGraph(graphDetailList);
                }
                else
                {
                    AppLogger.Info(string.Format("No Chart To draw for the Complex Trend Graph graph {0}", Title));
                    return;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Exception(new ApplicationException(string.Format("Failed to generate Complex Trend Graph for {0} : {1}", Title, ex.Message)));
            }
        }

        /// <summary>
        /// The major unit is the date span in days divided by 7, rounded up: a 10-day span gives
        /// 1.43, so 2; a 14-day span gives exactly 2; equal dates give 0.
        /// </summary>
        protected override double GetCategoryMajorUnit(DateTime maxDate, DateTime minDate)
        {
            double category = (maxDate.Subtract(minDate).TotalDays / 7);
            return Math.Ceiling(category);
        }

        /// <summary>
        /// Gets the graph detail for a complex trend graph
        /// </summary>
        /// <param name="graphAxisTitle">Graph axis title</param>
        /// <param name="graphGroupByData">Group By Data</param>
        /// <returns>Graph detail list to draw the trend graph</returns>
        private List<GraphDrawDetail> GetGraphDetail(GraphAxisTitle graphAxisTitle, List<GroupByInfo> graphGroupByData)
        {
            // get group and counter detail set
            List<GraphDrawCounterDetail> graphCounterDetails = GetGraphCounters(graphGroupByData);
            if (graphCounterDetails == null || graphCounterDetails.Count == 0)
            {
                return null;
            }
            // Add the counter details and the graph title
            // make GraphDrawDetail for each group            
            List<GraphDrawDetail> graphDetailList = GetGraphDetailsByGroup(graphCounterDetails, graphAxisTitle);
            return graphDetailList;
        }

        /// <summary>
        /// Builds one chart description per ShortInstanceName group, replacing "%s" in Title with
        /// that short name in both the worksheet name and the chart title. Each group has its own
        /// try block, so a failing group is logged and the rest are still built.
        /// </summary>
        private List<GraphDrawDetail> GetGraphDetailsByGroup(List<GraphDrawCounterDetail> graphCounterDetails, GraphAxisTitle graphAxisTitle)
        {
            //group by the short instance name
            List<IGrouping<string, GraphDrawCounterDetail>> groups = graphCounterDetails.GroupBy(x => x.ShortInstanceName).ToList();
            List<GraphDrawDetail> graphDetailList = new List<GraphDrawDetail>();

            foreach (IEnumerable<GraphDrawCounterDetail> counterDetailsGroup in groups)
            {
                // A group with no detail whose InstanceName is exactly "Trend" (case-sensitive)
                // gets no chart, even if it has primary or secondary series.
                int trendMeanCount = counterDetailsGroup.Where(x => x.InstanceName.Equals("Trend")).Count();
                if (trendMeanCount == 0)
                {
                    continue;
                }

                //get the category min and max date.
                try
                {
                    // The date range covers the whole group, including details beyond the 20 kept
                    // below.
                    Tuple<DateTime, DateTime> maxMinCategory = GetMaxMinDateTuple(counterDetailsGroup.ToList());
                    GraphDrawDetail graphDetail = new GraphDrawDetail();
                    // get the work sheet name
                    string normalizedTitle = this.Title.Replace("%s", counterDetailsGroup.First().ShortInstanceName);
                    graphDetail.WorkSheetName = NormalizedWorkSheetName(normalizedTitle);
                    // Only the first 20 details are drawn. Primary, secondary and then trend
                    // details are appended in that order, so unless the ordering steps rearrange
                    // them, trend series are the first to be cut from a large group.
                    graphDetail.GraphCounterDetails = counterDetailsGroup.Take(20).ToList();
                    graphDetail.ChartTitle = this.Title.Replace("%s", counterDetailsGroup.First().ShortInstanceName);
                    graphDetail.CategoryAxisTitle = "Timestamp";
                    // A reader-supplied axis title is used only when non-empty; otherwise the
                    // grapher's own title is used.
                    graphDetail.PrimaryValueAxisTitle = graphAxisTitle != null && !string.IsNullOrEmpty(graphAxisTitle.PrimaryAxis) ? graphAxisTitle.PrimaryAxis : this.AxisTitle;
                    graphDetail.SecondaryValueAxisTitle = graphAxisTitle != null && !string.IsNullOrEmpty(graphAxisTitle.SecondaryAxis) ? graphAxisTitle.SecondaryAxis : this.SecondValueAxisTitle;
                    graphDetail.CeilMaxValue = 0;
                    graphDetail.CategoryMaxDate = maxMinCategory.Item1;
                    graphDetail.CategoryMinDate = maxMinCategory.Item2;
                    graphDetail.CategoryMajorUnit = GetCategoryMajorUnit(graphDetail.CategoryMaxDate, graphDetail.CategoryMinDate);
                    graphDetail.PrimaryValueAxisFormat = GetPrimaryValueAxisFormat(counterDetailsGroup.ToList());
                    graphDetail.SecondaryValueAxisFormat = GetSecondaryValueAxisFormat(counterDetailsGroup.ToList());
                    graphDetail.IsAnalysis = this.IsAnalysis;
                    graphDetail.LogoImagePath = this.LogoImagePath;
                    graphDetail.GraphType = this.GraphType;
                    graphDetail.IsStorageFileSuffixInUse = StorageFileSuffixInUse;
                    graphDetailList.Add(graphDetail);
                }
                catch (Exception exception)
                {
                    AppLogger.Exception(new ApplicationException(string.Format("Generation of Complex Trend Graph Detail By group for {0} throws error : {1} ", this.Title, exception.Message)));
                }
            }
            return graphDetailList;
        }

        /// <summary>
        /// Series removal runs before trend details are added, so remove-series settings do not
        /// filter trend or mean series. The max-series cap and counter ordering run afterwards and
        /// do apply to them. An empty result becomes null, and any exception is rethrown as an
        /// ApplicationException holding only the original message.
        /// </summary>
        private List<GraphDrawCounterDetail> GetGraphCounters(List<GroupByInfo> graphGroupByData)
        {
            try
            {
                List<GraphDrawCounterDetail> graphCounters = new List<GraphDrawCounterDetail>();
                GatherPrimaryAxisCounterDetails(graphCounters, graphGroupByData);
                GatherSecondaryAxisCounterDetails(graphCounters, graphGroupByData);

                if (IsRemoveSeriesOptionEnabled(graphCounters))
                {
                    graphCounters = RemoveCounters(graphCounters);
                }
                // Add the trend counter details
                GatherTrendCounterDetails(graphCounters);

                if (IsMaxSeriesOptionEnabled(graphCounters))
                {
                    graphCounters = ProcessMaxSeriesOption(graphCounters);
                }
                if (IsCounterOrderMentioned(graphCounters))
                {
                    graphCounters = ProcessCounterOrder(graphCounters);
                }

                if (graphCounters == null || graphCounters.Count == 0)
                {
                    return null;
                }
                return graphCounters;
            }
            catch (Exception exception)
            {
                throw new ApplicationException("Failed to get trend graph counter details " + exception.Message);
            }
        }

        /// <summary>
        /// Gathers the trend counter details from the graph counter details
        /// </summary>
        private void GatherTrendCounterDetails(List<GraphDrawCounterDetail> graphCounters)
        {
            List<GraphDrawCounterDetail> trendCounterDetails;
            // TrendCounterLists is created in SetStatsCounters; if it is still null here the
            // foreach throws and GetGraphCounters wraps the error. Counters whose details come
            // back null are skipped.
            foreach (GraphCounters counter in TrendCounterLists)
            {
                trendCounterDetails = GetGraphCounterDetailForTrendCounter(counter);
                if (trendCounterDetails != null)
                {
                    graphCounters.AddRange(trendCounterDetails);
                }
            }
        }

        /// <summary>
        /// Appends one trend counter per stats value to TrendCounterLists, creating the list on
        /// first use. The series name joins the last element of itemParts to the stat name, so
        /// {"disk", "C"} with trend gives "C-trend", and itemParts must therefore be non-empty.
        /// Each counter has an empty Title, sits on the primary axis and is not normalized to zero;
        /// repeated calls keep appending.
        /// </summary>
        protected override void SetStatsCounters(Array stats, string[] itemParts, string sheetName)
        {
            bool normalizeSeries;
            foreach (object val in stats) //trend and mean
            {
                normalizeSeries = false;
                if (this.TrendCounterLists == null)
                {
                    this.TrendCounterLists = new List<GraphCounters>();
                }

                this.TrendCounterLists.Add(new GraphCounters()
                {
                    Title = string.Empty,
                    SheetName = sheetName,
                    SeriesName = string.Format("{0}-{1}", itemParts[itemParts.Length - 1], val),
                    IsSecondaryAxisCounter = false,
                    NormalizeToZero = normalizeSeries
                });
            }
        }

        /// <summary>
        /// A null result from the reader is passed on. Series ending in "-trend" (case-sensitive)
        /// keep the graph type the reader gave them, while others, such as "C-mean", get this
        /// grapher's GraphType.
        /// </summary>
        private List<GraphDrawCounterDetail> GetGraphCounterDetailForTrendCounter(GraphCounters counter)
        {
            List<GraphDrawCounterDetail> graphCounterDetails = datareader.GetGraphTrendCounterDetail(counter.Title, counter.SheetName,
                counter.SeriesName, counter.NormalizeToZero);
            if (graphCounterDetails == null)
            {
                return null;
            }
            //just for trend data
            if (!Regex.IsMatch(counter.SeriesName, "-trend$"))
            {
                // All serves only to visit every element: the lambda always returns true, so the
                // loop never stops early.
                graphCounterDetails.All(x => { x.GraphType = this.GraphType; return true; });
            }

            return graphCounterDetails;
        }

        /// <summary>
        /// Runs after the primary pass, so secondary-axis details follow primary ones in the list;
        /// counters the reader returns null for are skipped.
        /// </summary>
        private void GatherSecondaryAxisCounterDetails(List<GraphDrawCounterDetail> graphCounters, List<GroupByInfo> graphGroupByData)
        {
            List<GraphDrawCounterDetail> graphCounterList;
            foreach (GraphCounters counter in this.SecondaryCounterLists)
            {
                graphCounterList = GetGraphCounterDetailForCounter(counter, graphGroupByData, true);
                if (graphCounterList != null)
                {
                    graphCounters.AddRange(graphCounterList);
                }
            }
        }

        private void GatherPrimaryAxisCounterDetails(List<GraphDrawCounterDetail> graphCounters, List<GroupByInfo> graphGroupByData)
        {
            List<GraphDrawCounterDetail> graphCounterList;
            foreach (GraphCounters counter in this.PrimaryCounterLists)
            {
                graphCounterList = GetGraphCounterDetailForCounter(counter, graphGroupByData, false);
                if (graphCounterList != null)
                {
                    graphCounters.AddRange(graphCounterList);
                }
            }
        }

        /// <summary>
        /// Fetches one counter's details with the given axis flag and stamps each with this
        /// grapher's GraphType, overriding whatever the reader set.
        /// </summary>
        private List<GraphDrawCounterDetail> GetGraphCounterDetailForCounter(GraphCounters counter, List<GroupByInfo> graphGroupByData, bool isSecondaryCounter)
        {
            List<GraphDrawCounterDetail> graphCounterDetails = this.datareader.GetGraphCounterDetail(counter.Title, counter.SheetName, counter.SeriesName,
                graphGroupByData, isSecondaryCounter);

            if (graphCounterDetails == null)
            {
                return null;
            }
            graphCounterDetails.All(x => { x.GraphType = this.GraphType; return true; });
            return graphCounterDetails;
        }
    }
}
