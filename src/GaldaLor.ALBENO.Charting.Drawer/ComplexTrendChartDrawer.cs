/*
 * Draws charts that mix counter series with trend lines. A counter whose InstanceName is "Trend"
 * becomes a dashed blue line, secondary-axis counters keep the base handling, and all others take
 * the primary-axis path. Unlike the base drawer, it sets the chart's category data from the first
 * counter's X-axis range and formats with ComplexTrendChartFormater.
 */
using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaLor.ALBENO.Charting.Drawer.Type;
using Aspose.Cells.Charts;
using GaldaLor.ALBENO.Charting.Drawer.Interface;

namespace GaldaLor.ALBENO.Charting.Drawer
{
	public class ComplexTrendChartDrawer : ChartDrawer
	{
		public ComplexTrendChartDrawer(string outputFilePath) : base(outputFilePath)
		{
		}

		protected override void DrawCountersInChart(Chart chart, List<GraphDrawCounterDetail> counterDetails)
		{
            foreach (var counterDetail in counterDetails)
            {
                int nSeriesIndex = AddRangeToChart(chart, counterDetail);

				// The secondary axis is checked first, so a trend counter flagged for the
				// secondary axis is drawn as a secondary series.
				if(counterDetail.IsSecondaryAxis)
				{
					DrawSecondaryAxis(chart, nSeriesIndex, counterDetail);
				}
				else if(IsTrendChartDetail(counterDetail))
				{
					DrawTrendData(chart, nSeriesIndex, counterDetail);
				}
				else
				{
					DrawPrimaryAxis(chart, nSeriesIndex, counterDetail);
				}

                AddLegendForTheCounter(chart, nSeriesIndex, counterDetail.SeriesIdName);
			}
		}

		protected override void AddCategoryDataIfRequired(Chart chart, string range)
		{
			// Sets one category range shared by every series; DrawCounterGraph passes the first
			// counter's X-axis range.
			chart.NSeries.CategoryData = range;
		}

		private void DrawTrendData(Chart chart, int nSeriesIndex, GraphDrawCounterDetail counterDetail)
		{
			chart.NSeries[nSeriesIndex].Type = Aspose.Cells.Charts.ChartType.Line;
			chart.NSeries[nSeriesIndex].Name = counterDetail.SeriesIdName;
			chart.NSeries[nSeriesIndex].Line.Color = Color.Blue;
			chart.NSeries[nSeriesIndex].Line.Style = Aspose.Cells.Drawing.LineType.Dash;
			chart.NSeries[nSeriesIndex].Line.Weight = Aspose.Cells.Drawing.WeightType.SingleLine;
		}

		private bool IsTrendChartDetail(GraphDrawCounterDetail detail)
		{
			// An exact, case-sensitive match on "Trend".
			return detail.InstanceName.Equals("Trend");
		}

		protected override void FormatChart(GraphDrawDetail drawDetails, Chart chart)
		{
			new ComplexTrendChartFormater().FormatChart(chart, drawDetails);
		}
	}
}
