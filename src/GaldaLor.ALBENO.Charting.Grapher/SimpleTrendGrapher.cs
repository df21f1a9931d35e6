/*
 * Draws one trend chart from counters listed in TrendCounterLists. DrawGraph hands every
 * TrendStats value to the base-class trend processing, then reads each counter's trend series
 * through the data reader. It applies the max-series and counter-order options, and yields no
 * chart when nothing remains or when every series sums to zero or less. The category axis uses a
 * weekly major unit.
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
    public class SimpleTrendGrapher : BaseGrapher
    {

        #region Constructor

        public SimpleTrendGrapher(DataReadable datareader, Drawable drawer)
        {
            this.datareader = datareader;
            this.drawer = drawer;
        }
        #endregion

        #region Enums

        /// <summary>
        /// Enum.GetValues returns these in underlying-value order, mean through stdev, and the
        /// whole set is what DrawGraph passes on.
        /// </summary>
        private enum TrendStats { mean, min, range, trend, stdev };

        #endregion

        #region Override Methods

        /// <summary>
        /// Catches and logs every exception; a null or empty list from GetGraphDetail is logged at
        /// info level and nothing is drawn.
        /// </summary>
        public override void DrawGraph()
        {
            try
            {
                ProcessTrendCounterDetails(Enum.GetValues(typeof(TrendStats)));

                GraphAxisTitle graphAxisTitle = datareader.GetAxisTitleForTheGraph(this.Title);

                List<GraphDrawDetail> Graph = GetGraphDetail(graphAxisTitle);

                if (Graph != null && Graph.Count > 0)
                    drawer.DrawGraph(Graph);
                else
                {
                    AppLogger.Info(string.Format("No Chart To draw for the Simple Trend Graph graph {0}", this.Title));
                    return;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Exception(new ApplicationException(string.Format("Failed to generate Simple Trend Graph for {0} : {1}", this.Title, ex.Message)));
            }
        }

        /// <summary>
        /// Converts the date span to weeks and rounds up: 10 days gives 1.43 and so 2, 14 days
        /// gives exactly 2, and equal dates give 0.
        /// </summary>
        protected override double GetCategoryMajorUnit(DateTime maxDate, DateTime minDate)
        {
            var unit = maxDate.Subtract(minDate).TotalDays / 7;
            return Math.Ceiling(unit);
        }

        #endregion

        #region Core

        /// <summary>
        /// Returns null when no counters exist but an empty list when all are zero-sum; DrawGraph's
        /// count check handles both the same way.
        /// </summary>
        private List<GraphDrawDetail> GetGraphDetail(GraphAxisTitle graphAxisTitle)
        {
            List<GraphDrawCounterDetail> graphCounters = GetGraphCounters();

            if ((graphCounters == null) || (graphCounters.Count == 0))
                return null;

            List<GraphDrawDetail> GraphDetail = new List<GraphDrawDetail>();

            GraphDrawDetail mainDetail = GetGraphDetails(graphCounters, graphAxisTitle);
            if (mainDetail != null)
                GraphDetail.Add(mainDetail);

            return GraphDetail;
        }

        /// <summary>
        /// Unlike the overview path, there is no remove-series step or instance-name deduplication
        /// here; only max-series and counter order run, in that order.
        /// </summary>
        private List<GraphDrawCounterDetail> GetGraphCounters()
        {
            List<GraphDrawCounterDetail> graphCounters = new List<GraphDrawCounterDetail>();

            GatherTrendCounterDetails(graphCounters);

            if (IsMaxSeriesOptionEnabled(graphCounters))
                graphCounters = ProcessMaxSeriesOption(graphCounters);

            if (IsCounterOrderMentioned(graphCounters))
                graphCounters = ProcessCounterOrder(graphCounters);

            if ((graphCounters == null) || (graphCounters.Count == 0)) return null;

            return graphCounters;
        }

        /// <summary>
        /// Sums of 0 and -3 give true, while any positive sum gives false. An empty list would also
        /// give true, but callers reach this only with a non-empty list.
        /// </summary>
        private bool AreAllCountersZeroSumCounters(List<GraphDrawCounterDetail> list)
        {
            var count = list.Where(x => x.ValueSum <= 0).Count();
            return count == list.Count();
        }

        private void GatherTrendCounterDetails(List<GraphDrawCounterDetail> graphCounters)
        {
            foreach (var counter in TrendCounterLists)
            {
                List<GraphDrawCounterDetail> detail = GetGraphCounterDetailForCounter(counter);

                if (detail != null)
                    graphCounters.AddRange(detail);
            }
        }

        /// <summary>
        /// NormalizeToZero from the configuration is passed to the reader. Series whose name ends
        /// in "-trend" (case-sensitive) keep the GraphType the reader gave them; every other series
        /// gets this grapher's GraphType.
        /// </summary>
        private List<GraphDrawCounterDetail> GetGraphCounterDetailForCounter(GraphCounters counter)
        {
            List<GraphDrawCounterDetail> graphCounters = datareader.GetGraphTrendCounterDetail(counter.Title, counter.SheetName, counter.SeriesName, counter.NormalizeToZero);

            if (graphCounters == null) return null;

            if (!System.Text.RegularExpressions.Regex.IsMatch(counter.SeriesName, "-trend$"))
            {
                // The lambda returns true so that All visits every element instead of stopping
                // early.
                graphCounters.All(x =>
                {
                    x.GraphType = this.GraphType;
                    return true;
                });
            }

            return graphCounters;
        }

        /// <summary>
        /// Unlike the overview, all counters are drawn with no 20-series cap. CeilMaxValue is fixed
        /// at 0, and the secondary axis format is empty even though a secondary axis title is still
        /// set.
        /// </summary>
        private GraphDrawDetail GetGraphDetails(List<GraphDrawCounterDetail> graphCounterDetails, GraphAxisTitle graphAxisTitle)
        {
            // Returning null here leaves GetGraphDetail with an empty list, so no chart is drawn.
            if (AreAllCountersZeroSumCounters(graphCounterDetails)) return null;

            var maxMinDates = GetMaxMinDateTuple(graphCounterDetails);

            GraphDrawDetail graphMasterDetail = new GraphDrawDetail();
            graphMasterDetail.WorkSheetName = NormalizedWorkSheetName(this.WorksheetName);
            graphMasterDetail.GraphCounterDetails = graphCounterDetails;
            graphMasterDetail.ChartTitle = this.Title;
            graphMasterDetail.CategoryAxisTitle = "Timestamp";
            graphMasterDetail.PrimaryValueAxisTitle = (graphAxisTitle != null && !string.IsNullOrEmpty(graphAxisTitle.PrimaryAxis)) ? graphAxisTitle.PrimaryAxis : this.AxisTitle;
            graphMasterDetail.SecondaryValueAxisTitle = (graphAxisTitle != null && !string.IsNullOrEmpty(graphAxisTitle.SecondaryAxis)) ? graphAxisTitle.SecondaryAxis : this.SecondValueAxisTitle;

            graphMasterDetail.CeilMaxValue = 0;

            graphMasterDetail.CategoryMaxDate = maxMinDates.Item1;
            graphMasterDetail.CategoryMinDate = maxMinDates.Item2;
            graphMasterDetail.CategoryMajorUnit = GetCategoryMajorUnit(graphMasterDetail.CategoryMaxDate, graphMasterDetail.CategoryMinDate);
            graphMasterDetail.PrimaryValueAxisFormat = GetPrimaryValueAxisFormat(graphCounterDetails.ToList());
            graphMasterDetail.SecondaryValueAxisFormat = string.Empty;

            graphMasterDetail.IsAnalysis = this.IsAnalysis;
            graphMasterDetail.LogoImagePath = this.LogoImagePath;
            graphMasterDetail.GraphType = this.GraphType;
            graphMasterDetail.IsStorageFileSuffixInUse = this.StorageFileSuffixInUse;

            return graphMasterDetail;
        }

        #endregion

    }
}
