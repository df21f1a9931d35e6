/*
 * Applies fixed styling to a trend chart in order: white chart area with title and name, a daily
 * time-scale X axis clipped to whole days, a value axis starting at zero with the given titles and
 * format, and a bottom legend. All values come from the GraphDrawDetail passed in.
 */
using System.Drawing;
using Aspose.Cells.Charts;
using Aspose.Cells.Drawing;
using GaldaLor.ALBENO.Charting.Drawer.Type;

namespace GaldaLor.ALBENO.Charting.Drawer
{
    public class SimpleTrendChartFormater
    {
        public void FormatChart(Aspose.Cells.Charts.Chart chart, GraphDrawDetail detail)
        {
            FormatChartArea(chart, detail);
            FormatCategoryAxis(chart, detail);
            FormatValueAxis(chart, detail);
            FormatLegends(chart, detail);
        }

        private void FormatLegends(Aspose.Cells.Charts.Chart chart, GraphDrawDetail detail)
        {
            chart.Legend.Position = LegendPositionType.Bottom;
        }

        private void FormatValueAxis(Aspose.Cells.Charts.Chart chart, GraphDrawDetail detail)
        {
            chart.ValueAxis.Title.Text = detail.PrimaryValueAxisTitle;
            chart.SecondValueAxis.Title.Text = detail.SecondaryValueAxisTitle;
            chart.ValueAxis.MinValue = 0; // Keep the minimum value as 0
            chart.ValueAxis.CategoryType = CategoryType.CategoryScale;
            chart.ValueAxis.IsAutomaticMajorUnit = true;
            // The format below is set after linking; the axis shows PrimaryValueAxisFormat, such
            // as the percent or numeric format DataReader derives.
            chart.ValueAxis.TickLabels.NumberFormatLinked = true;
            chart.ValueAxis.TickLabels.NumberFormat = detail.PrimaryValueAxisFormat;
            chart.ValueAxis.MajorGridLines.Style = LineType.Dash;
            chart.ValueAxis.MajorGridLines.Weight = WeightType.HairLine;
        }

        private void FormatCategoryAxis(Aspose.Cells.Charts.Chart chart, GraphDrawDetail detail)
        {
            chart.CategoryAxis.Title.Text = "Timestamp";
            // Base and major units are both days, so the axis counts CategoryMajorUnit in days per
            // labelled division.
            chart.CategoryAxis.BaseUnitScale = TimeUnit.Days;
            chart.CategoryAxis.MajorUnitScale = TimeUnit.Days;
            chart.CategoryAxis.TickLabels.NumberFormat = "ddd d mmm";
            chart.CategoryAxis.CategoryType = CategoryType.TimeScale; // Xaxis is date/time
            chart.CategoryAxis.MajorUnit = detail.CategoryMajorUnit; // Set the number of divisions required
            // .Date drops the time of day, so the axis runs from midnight of the first day to
            // midnight of the last day.
            chart.CategoryAxis.MinValue = detail.CategoryMinDate.Date;
            chart.CategoryAxis.MaxValue = detail.CategoryMaxDate.Date;
            chart.CategoryAxis.MajorGridLines.Style = LineType.Dash;
            chart.CategoryAxis.MajorGridLines.Weight = WeightType.HairLine;
        }

        private void FormatChartArea(Aspose.Cells.Charts.Chart chart, GraphDrawDetail detail)
        {
            chart.PlotArea.Area.BackgroundColor = Color.White;
            chart.ChartArea.Area.BackgroundColor = Color.White;
            chart.PlotArea.Area.ForegroundColor = Color.White;
            chart.ChartArea.Area.ForegroundColor = Color.White;
            chart.Title.Text = detail.ChartTitle;
            chart.SizeWithWindow = true;
            chart.Name = detail.WorkSheetName;
        }
    }
}
