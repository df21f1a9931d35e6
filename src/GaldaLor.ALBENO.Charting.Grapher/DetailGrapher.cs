/*
 * Builds one chart per counter instance. DrawGraph loads the configured primary and secondary
 * counters, fetches axis titles and group-by info for Title, and passes the resulting drawing
 * details to the drawer in one call. GetGraphCounters gathers primary then secondary details,
 * applies removal, the max-series cap and ordering, then drops zero-sum counters.
 * GetGraphDetailsByGroup groups by InstanceName and filters each group again. Unlike the trend
 * grapher, it adds no trend series, takes the category unit from the row count, and may take the
 * value ceiling from disk scrub processing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaLor.ALBENO.Charting.Grapher.Types;
using GaldaLor.ALBENO.Charting.Drawer.Interface;
using GaldaLor.ALBENO.Charting.Drawer.Type;
using GaldaLor.ALBENO.Charting.Logger;

namespace GaldaLor.ALBENO.Charting.Grapher
{
    /// <summary>
    /// Grapher class for a detail graph
    /// </summary>
    public class DetailGrapher : BaseGrapher
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="datareader">Instance of data reader</param>
        /// <param name="drawer">Instance of the drawer object</param>
        public DetailGrapher(DataReadable datareader, Drawable drawer)
        {
            this.datareader = datareader;
            this.drawer = drawer;
        }

        /// <summary>
        /// draw the graph
        /// </summary>
        public override void DrawGraph()
        {
            // Exceptions from any step are caught below and only logged with Title and the
            // message.
            try
            {
                //Add all primary and Secondary counter details
                ProcessPrimaryAndSecondaryCounterDetails();


                GraphAxisTitle graphAxisTitle = datareader.GetAxisTitleForTheGraph(Title);
                List<GroupByInfo> graphGroupByData = datareader.GetGroupByInfo(Title);
                List<GraphDrawDetail> graphDetailList = GetGraphDetail(graphAxisTitle, graphGroupByData);
                //draw graph
                if (graphDetailList != null && graphDetailList.Count > 0)
                {
                    this.drawer.DrawGraph(graphDetailList);
                }
                else
                {
                    AppLogger.Info(string.Format("No Chart To draw for the Detail Graph graph {0}", Title));
                    return;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Exception(new ApplicationException(string.Format("Failed to generate Detail Graph for {0} : {1}", Title, ex.Message)));
            }
        }

        /// <summary>
        /// Gets the graph detail for a detail graph
        /// </summary>
        /// <param name="graphAxisTitle">Graph axis title</param>
        /// <param name="graphGroupByData">Group By Data</param>
        /// <returns>Graph detail list to draw the detail graph</returns>
        private List<GraphDrawDetail> GetGraphDetail(GraphAxisTitle graphAxisTitle, List<GroupByInfo> graphGroupByData)
        {
            // get group and counter detail set
            List<GraphDrawCounterDetail> graphCounterDetails = GetGraphCounters(graphGroupByData);
            // The count is checked again here because zero-sum removal in GetGraphCounters runs
            // after that method's own empty check.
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
        /// One chart description per InstanceName, with "%s" in Title replaced by that instance
        /// name for worksheet and chart title. Each group has its own try block, so a failure is
        /// logged and the other groups are still built.
        /// </summary>
        private List<GraphDrawDetail> GetGraphDetailsByGroup(List<GraphDrawCounterDetail> graphCounterDetails, GraphAxisTitle graphAxisTitle)
        {
            //group by the instance name
            List<IGrouping<string, GraphDrawCounterDetail>> groups = graphCounterDetails.GroupBy(x => x.InstanceName).ToList();
            List<GraphDrawDetail> graphDetailList = new List<GraphDrawDetail>();
            foreach (IEnumerable<GraphDrawCounterDetail> counterDetailsGroup in groups)
            {
                //get the category min and max date.
                try
                {
                    List<GraphDrawCounterDetail> graphDetailGroup = counterDetailsGroup.ToList();
                    // Zero-sum details survive only in a group that has a secondary-axis detail
                    // and at least one detail with positive ValueSum; otherwise only positive-sum
                    // details remain. With sums {5, 0}, a group holding a secondary series keeps
                    // both, a group without one keeps only the 5, and all-zero sums leave the
                    // group empty.
                    if (graphDetailGroup.Where(q => q.IsSecondaryAxis).Count() <= 0 
                        || graphDetailGroup.FindAll(q => q.ValueSum > 0).Count <= 0)
                    {
                        graphDetailGroup = graphDetailGroup.FindAll(q => q.ValueSum > 0);
                    }
                    // Groups emptied by the filter produce no chart.
                    if (graphDetailGroup.Count == 0)
                    {
                        continue;
                    }

                    // The date range uses the unfiltered group, so dropped zero-sum details still
                    // widen it.
                    Tuple<DateTime, DateTime> maxMinCategory = GetMaxMinDateTuple(counterDetailsGroup.ToList());
                    GraphDrawDetail graphDetail = new GraphDrawDetail();
                    // get the work sheet name
                    string normalizedTitle = this.Title.Replace("%s", graphDetailGroup.First().InstanceName);
                    graphDetail.WorkSheetName = NormalizedWorkSheetName(normalizedTitle);
                    // At most the first 20 remaining details are drawn.
                    graphDetail.GraphCounterDetails = graphDetailGroup.Take(20).ToList();
                    graphDetail.ChartTitle = this.Title.Replace("%s", graphDetailGroup.First().InstanceName);
                    graphDetail.CategoryAxisTitle = "Timestamp";
                    graphDetail.PrimaryValueAxisTitle = graphAxisTitle != null && !string.IsNullOrEmpty(graphAxisTitle.PrimaryAxis) ? graphAxisTitle.PrimaryAxis : this.AxisTitle;
                    graphDetail.SecondaryValueAxisTitle = graphAxisTitle != null && !string.IsNullOrEmpty(graphAxisTitle.SecondaryAxis) ? graphAxisTitle.SecondaryAxis : this.SecondValueAxisTitle;
                    // A non-empty DiskScrub setting makes ProcessDiskScrub supply the value
                    // ceiling from the kept details; otherwise 0 is stored.
                    graphDetail.CeilMaxValue = !string.IsNullOrEmpty(DiskScrub) ? ProcessDiskScrub(graphDetailGroup) : 0;
                    graphDetail.CategoryMaxDate = maxMinCategory.Item1;
                    graphDetail.CategoryMinDate = maxMinCategory.Item2;
                    // Only the first kept detail's MaxRowCount decides the unit.
                    graphDetail.CategoryMajorUnit = GetCategoryMajorUnit(graphDetailGroup.First().MaxRowCount);
                    graphDetail.PrimaryValueAxisFormat = GetPrimaryValueAxisFormat(graphDetailGroup);
                    graphDetail.SecondaryValueAxisFormat = GetSecondaryValueAxisFormat(graphDetailGroup);
                    graphDetail.IsAnalysis = this.IsAnalysis;
                    graphDetail.LogoImagePath = this.LogoImagePath;
                    graphDetail.GraphType = this.GraphType;
                    graphDetail.IsStorageFileSuffixInUse = StorageFileSuffixInUse;
                    graphDetailList.Add(graphDetail);
                }
                catch (Exception exception)
                {
                    AppLogger.Exception(new ApplicationException(string.Format("Generation of Overview Graph Detail By group for {0} throws error : {1} ", this.Title, exception.Message)));
                }
            }
            return graphDetailList;
        }

        /// <summary>
        /// Returns true when every element has ValueSum zero or below; an empty list also gives
        /// true, since 0 equals its count.
        /// </summary>
        private bool AreAllCountersZeroSumCounters(List<GraphDrawCounterDetail> list)
        {
            int count = list.Where(x => x.ValueSum <= 0).Count();
            return count == list.Count;
        }

        /// <summary>
        /// Integer division happens before the result becomes a double, so fractions are dropped:
        /// 100 rows give 98 / 7 = 14, 50 rows give 48 / 7 = 6, and any count from 0 to 8 gives 0.
        /// </summary>
        protected double GetCategoryMajorUnit(int maxRowCount)
        {
            // 2 lines are deducted to account for the heading lines
            return ((maxRowCount - 2) / 7);
        }

        /// <summary>
        /// Removal, the max-series cap and ordering run in that fixed order on
        /// primary-then-secondary details. An empty result returns null before zero-sum removal
        /// runs. Any exception is rethrown as an ApplicationException carrying only the original
        /// message, which DrawGraph logs.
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

                RemoveCountersWithZeroSumValue(graphCounters);
                return graphCounters;
            }
            catch (Exception exception)
            {
                throw new ApplicationException("Failed to get graph counter details " + exception.Message);
            }
        }

        /// <summary>
        /// Runs after the primary pass, so secondary-axis details follow primary ones; null results
        /// are skipped.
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
        /// A null result from the reader is passed on; otherwise every detail is stamped with this
        /// grapher's GraphType, and All is used only to visit each element.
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
