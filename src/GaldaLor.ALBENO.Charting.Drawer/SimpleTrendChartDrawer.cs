/*
 * Draws a statistical trend chart on its own worksheet from series that DataReader tagged by
 * SeriesIdName. Mean becomes a line with Stdev error bars, and Min and Range become stacked areas
 * that form a band. Trend becomes a dashed red line. DrawCounterGraph runs setup in a fixed order:
 * sheet, chart, series, category axis, then formatting. Analysis charts then override the legend
 * and switch ranges to named ranges. Only the first counter whose SeriesIdName matches each exact,
 * case-sensitive keyword is used, and keywords that are missing are skipped, except Stdev when
 * Mean is present.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Aspose.Cells;
using Aspose.Cells.Charts;
using Aspose.Cells.Drawing;
using GaldaLor.ALBENO.Charting.Drawer.Type;

namespace GaldaLor.ALBENO.Charting.Drawer
{
    public class SimpleTrendChartDrawer : ChartDrawer 
    {
        public SimpleTrendChartDrawer(string outputFilePath) : base(outputFilePath) { }


        public override void DrawCounterGraph(GraphDrawDetail drawDetails)
        {
            Worksheet chartWorkSheet = AddChartWorkSheetToExcel(drawDetails.IsAnalysis);
            string workSheetName = GetFormattedWorkSheetName(drawDetails.WorkSheetName);
            SetWorkSheetName(chartWorkSheet, workSheetName);
            FormatWorkSheet(chartWorkSheet);
            Aspose.Cells.Charts.Chart chart = AddChartToWorkSheet(chartWorkSheet);
            chart.SizeWithWindow = true;
            chart.PageSetup.PaperSize = PaperSizeType.PaperA4;
            DrawCountersInChart(chart, drawDetails.GraphCounterDetails);
            // All series share the first counter's X range; an empty counter list makes First
            // throw.
            AddCategoryDataIfRequired(chart, drawDetails.GraphCounterDetails.First().XAxisValue);
            FormatChart(drawDetails, chart);
            // Runs after FormatChart, so the undocked legend replaces the bottom position set by
            // the formatter.
            if (drawDetails.IsAnalysis)
            {
                ChangeRangeToNamedRanges(chart, drawDetails.GraphCounterDetails);
                chart.Legend.Position = LegendPositionType.NotDocked;
                chart.ShowLegend = true;
            }
            if (!string.IsNullOrEmpty(drawDetails.LogoImagePath))
            {
                InsertLogo(chartWorkSheet, drawDetails.LogoImagePath);
            }
        }

        protected override void FormatChart(GraphDrawDetail drawDetails, Aspose.Cells.Charts.Chart chart)
        {
            SimpleTrendChartFormater formater = new SimpleTrendChartFormater();
            formater.FormatChart(chart, drawDetails);
        }

        protected override void AddCategoryDataIfRequired(Aspose.Cells.Charts.Chart chart, string categoryAxisRange)
        {
            chart.NSeries.CategoryData = categoryAxisRange;
        }

        protected override void DrawCountersInChart(Aspose.Cells.Charts.Chart chart, List<GraphDrawCounterDetail> counterDetails)
        {
            // Order matters: Min must be added before Range so that Range stacks on top of it.
            AddMeanGraph(chart, counterDetails);
            AddMinGraph(chart, counterDetails);
            AddRangeChart(chart, counterDetails);
            AddTrendLine(chart, counterDetails);
        }

        private void AddRangeChart(Aspose.Cells.Charts.Chart chart, List<GraphDrawCounterDetail> counterDetails)
        {
            IEnumerable<GraphDrawCounterDetail> counterDetailsFiltered = counterDetails.Where(x => x.SeriesIdName.Equals("Range"));
            if (counterDetailsFiltered.Count() == 0)
            {
                return;
            }
            GraphDrawCounterDetail rangeCounter = counterDetailsFiltered.First();
            int index = chart.NSeries.Add(rangeCounter.DataRange, true);
            chart.NSeries[index].Type = ChartType.AreaStacked;
            chart.NSeries[index].Name = rangeCounter.SeriesIdName;
            // Stacked on the white Min area, this translucent fill shows only the band from Min to
            // Min + Range on the white plot.
            chart.NSeries[index].Area.ForegroundColor = Color.SkyBlue;
            chart.NSeries[index].Area.Transparency = 0.5;
        }

        private void AddTrendLine(Aspose.Cells.Charts.Chart chart, List<GraphDrawCounterDetail> counterDetails)
        {
            IEnumerable<GraphDrawCounterDetail> counterDetailsFiltered = counterDetails.Where(x => x.SeriesIdName.Equals("Trend"));
            if (counterDetailsFiltered.Count() == 0)
            {
                return;
            }
            GraphDrawCounterDetail trendCounter = counterDetailsFiltered.First();
            int index = chart.NSeries.Add(trendCounter.DataRange, true);
            chart.NSeries[index].Name = trendCounter.SeriesIdName;
            chart.NSeries[index].Type = ChartType.Line;
            chart.NSeries[index].Line.Color = Color.Red;
            chart.NSeries[index].Line.Style = LineType.Dash;
            chart.NSeries[index].Line.Weight = WeightType.SingleLine;
        }

        private void AddMinGraph(Aspose.Cells.Charts.Chart chart, List<GraphDrawCounterDetail> counterDetails)
        {
            IEnumerable<GraphDrawCounterDetail> counterDetailsFiltered = counterDetails.Where(x => x.SeriesIdName.Equals("Min"));
            if (counterDetailsFiltered.Count() == 0)
            {
                return;
            }
            GraphDrawCounterDetail minCounter = counterDetailsFiltered.First();
            int index = chart.NSeries.Add(minCounter.DataRange, true);
            chart.NSeries[index].Type = ChartType.AreaStacked;
            chart.NSeries[index].Name = minCounter.SeriesIdName;
            // White fill on a white plot area hides the area below the minimum, which leaves Range
            // to draw the visible band.
            chart.NSeries[index].Area.ForegroundColor = Color.White;
        }

        private void AddMeanGraph(Aspose.Cells.Charts.Chart chart, List<GraphDrawCounterDetail> counterDetails)
        {
            IEnumerable<GraphDrawCounterDetail> counterDetailsFiltered = counterDetails.Where(x => x.SeriesIdName.Equals("Mean"));
            if (counterDetailsFiltered.Count() == 0)
            {
                return;
            }
            GraphDrawCounterDetail meanCounter = counterDetailsFiltered.First();
            int index = chart.NSeries.Add(meanCounter.DataRange, true);
            chart.NSeries[index].Name = meanCounter.SeriesIdName;
            chart.NSeries[index].Type = ChartType.Line;
            chart.NSeries[index].YErrorBar.Type = ErrorBarType.Custom;
            // The Stdev series sets both bar lengths, so each Mean point gets ± one Stdev value.
            // First throws when Mean exists without a Stdev counter.
            chart.NSeries[index].YErrorBar.PlusValue = counterDetails.Where(x => x.SeriesIdName.Equals("Stdev")).First().DataRange;
            chart.NSeries[index].YErrorBar.MinusValue = counterDetails.Where(x => x.SeriesIdName.Equals("Stdev")).First().DataRange;
            chart.NSeries[index].YErrorBar.DisplayType = ErrorBarDisplayType.Both;
            chart.NSeries[index].YErrorBar.IsVisible = true;
            chart.NSeries[index].YErrorBar.IsAuto = true;
            chart.NSeries[index].YErrorBar.ShowMarkerTTop = false;
        }
    }
}
