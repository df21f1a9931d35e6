/*
 * Builds overview charts from counters fetched through the data reader and hands them to the
 * drawer. DrawGraph runs the base-class counter processing first, then gathers primary and then
 * secondary series into one list, filters and orders it, and checks that any critical counter is
 * present. The list becomes either one chart or one chart per ParentInstance when grouping is
 * configured. Failures are logged rather than thrown, so a bad graph yields no chart instead of
 * stopping the caller.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GaldaLor.ALBENO.Charting.Drawer.Interface;
using GaldaLor.ALBENO.Charting.Logger;
using GaldaLor.ALBENO.Charting.Drawer.Type;
using GaldaLor.ALBENO.Charting.Grapher.Types;

namespace GaldaLor.ALBENO.Charting.Grapher
{
    public class OverViewGrapher : BaseGrapher
    {
        public OverViewGrapher(DataReadable datareader, Drawable drawer)
        {
            this.datareader = datareader;
            this.drawer = drawer;
        }

        /// <summary>
        /// Entry point: catches every exception and only logs it, and treats a null or empty detail
        /// list as "nothing to draw" by logging at info level and skipping the drawer.
        /// </summary>
        public override void DrawGraph()
        {
            try
            {
                // Runs before the counter lists and the reader are used, because the gathering
                // steps below read PrimaryCounterLists and SecondaryCounterLists.
                ProcessPrimaryAndSecondaryCounterDetails();

                GraphAxisTitle graphAxisTitle = datareader.GetAxisTitleForTheGraph(this.Title);

                List<GroupByInfo> graphGroupByData = datareader.GetGroupByInfo(this.Title);

                List<GraphDrawDetail> Graph = GetGraphDetail(graphAxisTitle, graphGroupByData);

                if (Graph != null && Graph.Count > 0)
                    drawer.DrawGraph(Graph);
                else
                {
                    AppLogger.Info(string.Format("No Chart To draw for the overview graph {0}", this.Title));
                    return;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Exception(new ApplicationException(string.Format("Failed to generate Overview Graph for {0} : {1}", this.Title, ex.Message)));
            }
        }

        /// <summary>
        /// Returns null, so that no chart is drawn, when no counters survive filtering or when a
        /// configured critical counter is absent; otherwise returns the grouped or ungrouped
        /// layout.
        /// </summary>
        private List<GraphDrawDetail> GetGraphDetail(GraphAxisTitle graphAxisTitle, List<GroupByInfo> graphGroupByData)
        {
            List<GraphDrawCounterDetail> graphCounters = GetGraphCounters(graphGroupByData);
            if ((graphCounters == null) || (graphCounters.Count == 0)) return null;

            if (!string.IsNullOrEmpty(CriticalCounter) && CriticalCounterDoesNotExist(graphCounters)) return null;

            List<GraphDrawDetail> GraphDetail;

            // Grouping needs both a GroupBy setting and group data from the reader; if either is
            // missing, all counters go into one chart.
            if (!string.IsNullOrEmpty(GroupBy) && graphGroupByData != null)
                GraphDetail = GetGraphDetailsByGroup(graphCounters, graphAxisTitle);
            else
                GraphDetail = GetGraphDetails(graphCounters, graphAxisTitle);

            return GraphDetail;
        }

        /// <summary>
        /// Matches by substring on CounterNameSorting, so a critical counter "Disk" is found in
        /// "PhysicalDisk Reads"; one match anywhere in the list is enough to keep the graph.
        /// </summary>
        private bool CriticalCounterDoesNotExist(List<GraphDrawCounterDetail> graphCounterDetails)
        {
            string criticalCounter = CriticalCounter;

            int retVal = graphCounterDetails.Where(x => x.CounterNameSorting.IndexOf(criticalCounter) > -1).Count();
            return (retVal == 0);
        }

        /// <summary>
        /// Primary counters are added before secondary ones, so without a counter order they come
        /// first and survive the 20-series cap later. The remove, max-series and ordering steps
        /// then run in that order, each replacing the list.
        /// </summary>
        private List<GraphDrawCounterDetail> GetGraphCounters(List<GroupByInfo> graphGroupByData)
        {
            try
            {
                List<GraphDrawCounterDetail> graphCounters = new List<GraphDrawCounterDetail>();
                GatherPrimaryAxisCounterDetails(graphCounters, graphGroupByData);

                GatherSecondaryAxisCounterDetails(graphCounters, graphGroupByData);

                if (IsRemoveSeriesOptionEnabled(graphCounters))
                    graphCounters = RemoveCounters(graphCounters);

                if (IsMaxSeriesOptionEnabled(graphCounters))
                    graphCounters = ProcessMaxSeriesOption(graphCounters);

                if (IsCounterOrderMentioned(graphCounters))
                    graphCounters = ProcessCounterOrder(graphCounters);

                // The option steps may return null or empty lists, so this is checked only after
                // all of them have run.
                if ((graphCounters == null) || (graphCounters.Count == 0)) return null;

                RemoveDuplicacyOfInstanceName(graphCounters);

                return graphCounters;
            }
            catch (Exception exc)
            {
                // Wraps any failure with only the original message in the text; DrawGraph catches
                // and logs it.
                throw new ApplicationException("Failed to get graph counter details " + exc.Message);
            }
        }

        /// <summary>
        /// Passes true for the secondary flag so the reader can mark these series for the second
        /// value axis; null results from the reader are skipped.
        /// </summary>
        private void GatherSecondaryAxisCounterDetails(List<GraphDrawCounterDetail> graphCounters, List<GroupByInfo> graphGroupByData)
        {
            foreach (var counter in SecondaryCounterLists)
            {
                List<GraphDrawCounterDetail> detail = GetGraphCounterDetailForCounter(counter, graphGroupByData, true);

                if (detail != null )
                    graphCounters.AddRange(detail);
            }
        }

        private void GatherPrimaryAxisCounterDetails(List<GraphDrawCounterDetail> graphCounters, List<GroupByInfo> graphGroupByData)
        {
            foreach (var counter in PrimaryCounterLists)
            {
                List<GraphDrawCounterDetail> detail = GetGraphCounterDetailForCounter(counter, graphGroupByData, false);

                if (detail != null)
                    graphCounters.AddRange(detail);
            }
        }

        /// <summary>
        /// Builds a single chart from all counters. Only the first 20 are drawn, but the date
        /// range, disk-scrub ceiling and axis formats use every counter: with 25 counters, five are
        /// not plotted yet still widen the category axis.
        /// </summary>
        private List<GraphDrawDetail> GetGraphDetails(List<GraphDrawCounterDetail> graphCounterDetails, GraphAxisTitle graphAxisTitle)
        {
            try
            {
                var maxMinDates = GetMaxMinDateTuple(graphCounterDetails);
                GraphDrawDetail graphMasterDetail = new GraphDrawDetail();

                graphMasterDetail.WorkSheetName = NormalizedWorkSheetName(this.WorksheetName);
                graphMasterDetail.GraphCounterDetails = graphCounterDetails.Take(20).ToList();
                graphMasterDetail.ChartTitle = this.Title;
                graphMasterDetail.CategoryAxisTitle = "Timestamp";
                // An axis title from the reader wins when it is non-empty; otherwise the grapher's
                // configured title is used.
                graphMasterDetail.PrimaryValueAxisTitle = (graphAxisTitle != null && !string.IsNullOrEmpty(graphAxisTitle.PrimaryAxis)) ? graphAxisTitle.PrimaryAxis : this.AxisTitle;
                graphMasterDetail.SecondaryValueAxisTitle = (graphAxisTitle != null && !string.IsNullOrEmpty(graphAxisTitle.SecondaryAxis)) ? graphAxisTitle.SecondaryAxis : this.SecondValueAxisTitle;

                // CeilMaxValue stays 0 unless DiskScrub is set.
                graphMasterDetail.CeilMaxValue = (!string.IsNullOrEmpty(this.DiskScrub)) ? ProcessDiskScrub(graphCounterDetails) : 0;

                graphMasterDetail.CategoryMaxDate = maxMinDates.Item1;
                graphMasterDetail.CategoryMinDate = maxMinDates.Item2;
                graphMasterDetail.CategoryMajorUnit = GetCategoryMajorUnit(graphMasterDetail.CategoryMaxDate, graphMasterDetail.CategoryMinDate);

                graphMasterDetail.PrimaryValueAxisFormat = GetPrimaryValueAxisFormat(graphCounterDetails.ToList());
                graphMasterDetail.SecondaryValueAxisFormat = GetSecondaryValueAxisFormat(graphCounterDetails.ToList());

                graphMasterDetail.IsAnalysis = this.IsAnalysis;
                graphMasterDetail.LogoImagePath = this.LogoImagePath;
                graphMasterDetail.GraphType = this.GraphType;
                graphMasterDetail.IsStorageFileSuffixInUse = this.StorageFileSuffixInUse;

                return new List<GraphDrawDetail>() { graphMasterDetail };
            }
            catch (Exception ex)
            {
                // Returning null here makes DrawGraph log "No Chart To draw" instead of drawing.
                AppLogger.Exception(new ApplicationException(string.Format("Generation of Overview Graph Detail for {0} throws error : {1} ", this.Title, ex.Message)));
                return null;
            }
        }

        /// <summary>
        /// Produces one chart per ParentInstance, after dropping counters with no parent. For
        /// WorksheetName "Disk" and parent "Server1", the sheet and title become "Disk(Server1)"
        /// before normalization.
        /// </summary>
        private List<GraphDrawDetail> GetGraphDetailsByGroup(List<GraphDrawCounterDetail> graphCounterDetails, GraphAxisTitle graphAxisTitle)
        {
            graphCounterDetails = graphCounterDetails.Where(x => !string.IsNullOrEmpty(x.ParentInstance)).ToList();

            List<IGrouping<string, GraphDrawCounterDetail>> graphGroupByList = graphCounterDetails.GroupBy(x => x.ParentInstance).ToList();
            List<GraphDrawDetail> graphMasterDetail = new List<GraphDrawDetail>();

            foreach (IGrouping<string, GraphDrawCounterDetail> counterDetailGroup in graphGroupByList)
            {
                // Each group has its own try, so one failing group is logged and skipped while the
                // other groups are still returned; if all fail, the empty list leads DrawGraph to
                // draw nothing.
                try
                {
                    var maxMinDates = GetMaxMinDateTuple(counterDetailGroup.ToList());
                    GraphDrawDetail graphDetail = new GraphDrawDetail();

                    var sheetName = string.IsNullOrEmpty(counterDetailGroup.First().ParentInstance) ? WorksheetName : string.Format("{0}({1})", WorksheetName, counterDetailGroup.First().ParentInstance);

                    graphDetail.WorkSheetName = NormalizedWorkSheetName(sheetName);
                    // The 20-series cap applies per group, not across groups.
                    graphDetail.GraphCounterDetails = counterDetailGroup.Take(20).ToList();
                    graphDetail.ChartTitle = string.IsNullOrEmpty(counterDetailGroup.First().ParentInstance) ? Title : string.Format("{0}({1})", Title, counterDetailGroup.First().ParentInstance);
                    graphDetail.CategoryAxisTitle = "Timestamp";
                    graphDetail.PrimaryValueAxisTitle = (graphAxisTitle != null && !string.IsNullOrEmpty(graphAxisTitle.PrimaryAxis)) ? graphAxisTitle.PrimaryAxis : this.AxisTitle;
                    graphDetail.SecondaryValueAxisTitle = (graphAxisTitle != null && !string.IsNullOrEmpty(graphAxisTitle.SecondaryAxis)) ? graphAxisTitle.SecondaryAxis : this.SecondValueAxisTitle;

                    graphDetail.CeilMaxValue = (!string.IsNullOrEmpty(this.DiskScrub)) ? ProcessDiskScrub(counterDetailGroup.ToList()) : 0;

                    graphDetail.CategoryMaxDate = maxMinDates.Item1;
                    graphDetail.CategoryMinDate = maxMinDates.Item2;
                    graphDetail.CategoryMajorUnit = GetCategoryMajorUnit(graphDetail.CategoryMaxDate, graphDetail.CategoryMinDate);

                    graphDetail.PrimaryValueAxisFormat = GetPrimaryValueAxisFormat(counterDetailGroup.ToList());
                    graphDetail.SecondaryValueAxisFormat = GetSecondaryValueAxisFormat(counterDetailGroup.ToList());


                    graphDetail.IsAnalysis = this.IsAnalysis;
                    graphDetail.LogoImagePath = this.LogoImagePath;
                    graphDetail.GraphType = this.GraphType;
                    graphDetail.IsStorageFileSuffixInUse = this.StorageFileSuffixInUse;

                    graphMasterDetail.Add(graphDetail);
                }
                catch (Exception ex)
                {
                    AppLogger.Exception(new ApplicationException(string.Format("Generation of Overview Graph Detail By group for {0} throws error : {1} ", this.Title, ex.Message)));
                }
            }

            return graphMasterDetail;
        }

        /// <summary>
        /// Fetches one configured counter's series, drops those with digit-only instance names, and
        /// stamps this grapher's GraphType on the rest.
        /// </summary>
        private List<GraphDrawCounterDetail> GetGraphCounterDetailForCounter(GraphCounters counter, List<GroupByInfo> graphGroupByData, bool isSecondaryCounter)
        {
            List<GraphDrawCounterDetail> graphCounters = datareader.GetGraphCounterDetail(counter.Title, counter.SheetName, counter.SeriesName, graphGroupByData, isSecondaryCounter);

            if (graphCounters == null) return null;

            RemoveGraphCountersWithOnlyDigitInstanceName(graphCounters);

            // All stops at the first false, so the lambda must return true to visit every element.
            graphCounters.All(x =>
                {
                    x.GraphType = this.GraphType;
                    return true;
                });

            return graphCounters;
        }

        /// <summary>
        /// Single quotes are stripped before matching, so "'0'" and "12" are removed while "0 C:"
        /// is kept; an empty name does not match \d+ and stays.
        /// </summary>
        private void RemoveGraphCountersWithOnlyDigitInstanceName(List<GraphDrawCounterDetail> graphCounters)
        {
            graphCounters.RemoveAll(e => System.Text.RegularExpressions.Regex.IsMatch(e.ShortInstanceName.Replace("'", ""), @"^\d+$"));
        }
    }
}
