/*
 * Adapts the base ChartDrawer hooks for detail charts. Stacked-area series are smoothed and set
 * the chart style; line and secondary-axis series get medium-weight lines. Primary and secondary
 * series share one category range, and overall formatting goes to DetailChartFormater.
 */
using Aspose.Cells.Charts;
using GaldaLor.ALBENO.Charting.Drawer.Type;
using Aspose.Cells.Drawing;

namespace GaldaLor.ALBENO.Charting.Drawer
{
    public class DetailChartDrawer : ChartDrawer
    {
        public DetailChartDrawer(string outputFilePath) : base(outputFilePath) {}

        protected override void FormatAreaStackedChart(Aspose.Cells.Charts.Chart chart, int nSeriesIndex, GraphDrawCounterDetail counterDetail)
        {
            chart.NSeries[nSeriesIndex].Type = ChartType.AreaStacked;
            chart.NSeries[nSeriesIndex].Smooth = true;
            // Sets the style on the whole chart each time a stacked series is formatted, not on
            // the one series.
            chart.Style = 26;
        }

        protected override void FormatLineChart(Aspose.Cells.Charts.Chart chart, int nSeriesIndex, GraphDrawCounterDetail counterDetail)
        {
            chart.NSeries[nSeriesIndex].Type = ChartType.Line;
            chart.NSeries[nSeriesIndex].Line.Weight = WeightType.MediumLine;
        }

        /// <summary>
        /// Series sent here go to the second value axis as visible medium lines.
        /// </summary>
        protected override void DrawSecondaryAxis(Aspose.Cells.Charts.Chart chart, int nSeriesIndex, GraphDrawCounterDetail counterDetail)
        {
            chart.NSeries[nSeriesIndex].Type = ChartType.Line;
            chart.NSeries[nSeriesIndex].PlotOnSecondAxis = true;
            chart.NSeries[nSeriesIndex].Line.IsVisible = true;
            chart.NSeries[nSeriesIndex].Line.Weight = WeightType.MediumLine;
        }

        protected override void AddCategoryDataIfRequired(Aspose.Cells.Charts.Chart chart, string range)
        {
            // Sets both category collections to the same range so that series on the secondary
            // axis line up with the primary X values.
            chart.NSeries.CategoryData = range;
            chart.NSeries.SecondCategoryData = range;
        }

        protected override void FormatChart(GraphDrawDetail drawDetails, Aspose.Cells.Charts.Chart chart)
        {
            DetailChartFormater formater = new DetailChartFormater();
            formater.FormatChart(chart, drawDetails);
        }
    }
}
