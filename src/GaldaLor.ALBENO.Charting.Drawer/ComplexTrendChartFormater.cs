/*
 * Applies the trend chart's look: white plot and chart areas, and a day-based time-scale category
 * axis with the number format "ddd d mmm". The value axis starts at zero with gray gridlines.
 * Titles come from the detail, and the legend sits at the bottom.
 */
using Aspose.Cells.Charts;
using GaldaLor.ALBENO.Charting.Drawer.Type;
using System.Drawing;

namespace GaldaLor.ALBENO.Charting.Drawer
{
	class ComplexTrendChartFormater
	{
		public void FormatChart(Chart chart, GraphDrawDetail detail)
		{
			chart.PlotArea.Area.BackgroundColor = System.Drawing.Color.White;
			chart.ChartArea.Area.BackgroundColor = System.Drawing.Color.White;
			chart.PlotArea.Area.ForegroundColor = System.Drawing.Color.White;
			chart.ChartArea.Area.ForegroundColor = System.Drawing.Color.White;

			// X-Axis configuration
			chart.CategoryAxis.Title.Text = detail.CategoryAxisTitle;
			chart.CategoryAxis.IsAutomaticMajorUnit = true;
			// Explicit bounds and major unit are set only for a positive CategoryMajorUnit.
			// Otherwise the axis keeps its own bounds and the automatic major unit turned on just
			// above.
			if(detail.CategoryMajorUnit > 0)
			{
				chart.CategoryAxis.MinValue = detail.CategoryMinDate;
				chart.CategoryAxis.MaxValue = detail.CategoryMaxDate;
				chart.CategoryAxis.MajorUnit = detail.CategoryMajorUnit;
			}
			chart.CategoryAxis.BaseUnitScale = TimeUnit.Days;
			chart.CategoryAxis.MajorUnitScale = TimeUnit.Days;
			chart.CategoryAxis.TickLabels.NumberFormat = "ddd d mmm";
			chart.CategoryAxis.CategoryType = CategoryType.TimeScale;

			// Legends configuration
			chart.SizeWithWindow = true;
			chart.ValueAxis.MinValue = 0;
			chart.Legend.Position = LegendPositionType.Bottom;

			// Primary Axis Configuration
			chart.Title.Text = detail.ChartTitle;
			chart.ValueAxis.Title.Text = detail.PrimaryValueAxisTitle;
			chart.CategoryAxis.MajorGridLines.Color = Color.Gray;
			chart.CategoryAxis.MajorGridLines.IsVisible = true;

			chart.ValueAxis.MajorGridLines.IsVisible = true;
			chart.ValueAxis.MajorGridLines.Color = Color.Gray;
			chart.ValueAxis.TickLabels.NumberFormat = detail.PrimaryValueAxisFormat;
		}
	}
}
