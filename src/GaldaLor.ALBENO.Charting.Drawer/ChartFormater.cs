/*
 * Styles an Aspose.Cells chart in place from a GraphDrawDetail: white chart and plot areas, a
 * title and name, a Timestamp category axis, zero-based value axes and a bottom legend.
 * FormatChart runs the steps in a fixed order. The value-axis step calls chart.Calculate and reads
 * back the automatic major unit, so the series must already be on the chart. The category axis
 * takes one of two layouts depending on whether GraphType is empty.
 */
namespace GaldaLor.ALBENO.Charting.Drawer {
  using System;
  using System.Drawing;
  using System.Linq;
  using Aspose.Cells;
  using Aspose.Cells.Charts;
  using Aspose.Cells.Drawing;
  using GaldaLor.ALBENO.Charting.Drawer.Type;

  public class ChartFormater {
    public void FormatChart(Chart chart, GraphDrawDetail detail) {
      this.FormatChartArea(chart, detail);
      this.FormatCategoryAxis(chart, detail);
      this.FormatValueAxis(chart, detail);
      this.FormatLegends(chart, detail);
    }

    private void FormatLegends(Chart chart, GraphDrawDetail detail) {
      chart.Legend.Position = LegendPositionType.Bottom;
      chart.Legend.IsAutomaticSize = true;
      chart.Legend.Border.Weight = WeightType.SingleLine;
      chart.Legend.Border.Color = Color.Gray;
    }

    private void FormatValueAxis(Chart chart, GraphDrawDetail detail) {
      chart.ValueAxis.Title.Text = detail.PrimaryValueAxisTitle;
      chart.ValueAxis.MinValue = 0;
      chart.ValueAxis.MajorTickMark = TickMarkType.Outside;
      chart.ValueAxis.MajorGridLines.IsVisible = true;
      chart.ValueAxis.MajorGridLines.Color = Color.LightGray;
      chart.ValueAxis.MajorGridLines.Style = LineType.Dash;
      chart.ValueAxis.MajorGridLines.WeightPt = 0.25;
      chart.ValueAxis.IsAutomaticMajorUnit = true;
      chart.ValueAxis.IsAutomaticMaxValue = true;
      chart.SecondValueAxis.IsAutomaticMajorUnit = true;
      chart.SecondValueAxis.IsVisible = true;
      chart.SecondValueAxis.IsAutomaticMaxValue = true;

      // Calculate computes the automatic scale, so the MajorUnit read next and the MaxValue
      // compared below come from the current series data; the secondary-axis step runs after this
      // for the same reason.
      chart.Calculate();
      var majorUnit = chart.ValueAxis.MajorUnit;
      // A positive CeilMaxValue replaces the automatic maximum with that value rounded up to a
      // whole major unit, e.g. 37 with a unit of 10 gives ceil(3.7) * 10 = 40; zero or a negative
      // value keeps the automatic maximum.
      if (detail.CeilMaxValue > 0) {
        chart.ValueAxis.MaxValue =
          Math.Ceiling(detail.CeilMaxValue / majorUnit) * majorUnit;
      }

      // A maximum below 0.1, as when every value is 0, is raised to 0.1 so the axis keeps a
      // non-zero range.
      if ((double) chart.ValueAxis.MaxValue < 0.1) {
        chart.ValueAxis.MaxValue = 0.1;
      }

      chart.ValueAxis.TickLabels.NumberFormat = detail.PrimaryValueAxisFormat;
      FormatSecondaryValueAxis(chart, detail);
    }

    private static void FormatSecondaryValueAxis(Chart chart, GraphDrawDetail detail) {
      // Only counters whose IsSecondaryAxis equals true count; with none, the secondary axis keeps
      // just the automatic settings made in FormatValueAxis, with no title, minimum or number
      // format.
      var secondaryCounters =
        detail.GraphCounterDetails.Where(d => d.IsSecondaryAxis.Equals(true));
      if (secondaryCounters.Count() > 0) {
        if ((double) chart.SecondValueAxis.MaxValue < 0.1) {
          chart.SecondValueAxis.MaxValue = 0.1;
        }

        chart.SecondValueAxis.MinValue = 0;
        chart.SecondValueAxis.MajorTickMark = TickMarkType.Outside;
        chart.SecondValueAxis.Title.Text = detail.SecondaryValueAxisTitle;
        chart.SecondValueAxis.Title.RotationAngle = 90;
        chart.SecondValueAxis.TickLabels.NumberFormat =
          detail.SecondaryValueAxisFormat;
      }
    }

    private void FormatCategoryAxis(Chart chart, GraphDrawDetail detail) {
      chart.CategoryAxis.Title.Text = "Timestamp";
      // A null or empty GraphType selects the time-scale layout; any other value selects the
      // category-scale layout.
      if (string.IsNullOrEmpty(detail.GraphType)) {
        this.FormatLineChartCategoryAxis(chart, detail);
      } else {
        this.FormatAreaStackedCategoryAxis(chart, detail);
      }
    }

    private void FormatAreaStackedCategoryAxis(Chart chart, GraphDrawDetail detail) {
      chart.CategoryAxis.CategoryType = CategoryType.CategoryScale;
      chart.CategoryAxis.TickLabels.NumberFormat = "ddd d mmm hh:mm";
      // Ticks and labels go every ceil(CategoryMajorUnit / 14) categories, e.g. 30 gives
      // ceil(2.14) = 3; a unit of 0 falls back to every category. Both category axes get the same
      // spacing.
      chart.CategoryAxis.TickMarkSpacing = detail.CategoryMajorUnit == 0
                                             ? 1
                                             : (int) Math.Ceiling(
                                               detail.CategoryMajorUnit / 14);
      chart.CategoryAxis.TickLabelSpacing = detail.CategoryMajorUnit == 0
                                              ? 1
                                              : (int) Math.Ceiling(
                                                detail.CategoryMajorUnit / 14);
      chart.CategoryAxis.MajorTickMark = TickMarkType.Outside;
      chart.CategoryAxis.MajorGridLines.IsVisible = true;
      chart.CategoryAxis.MajorGridLines.Color = Color.LightGray;
      chart.CategoryAxis.MajorGridLines.Style = LineType.Dash;
      chart.CategoryAxis.MajorGridLines.WeightPt = 0.25;

      chart.SecondCategoryAxis.CategoryType = CategoryType.CategoryScale;
      chart.SecondCategoryAxis.TickLabels.NumberFormat = "ddd d mmm hh:mm";
      chart.SecondCategoryAxis.TickMarkSpacing = detail.CategoryMajorUnit == 0
                                                   ? 1
                                                   : (int) Math.Ceiling(
                                                     detail.CategoryMajorUnit / 14);
      chart.SecondCategoryAxis.TickLabelSpacing = detail.CategoryMajorUnit == 0
                                                    ? 1
                                                    : (int) Math.Ceiling(
                                                      detail.CategoryMajorUnit / 14);
    }

    private void FormatLineChartCategoryAxis(Chart chart, GraphDrawDetail detail) {
      chart.CategoryAxis.IsAutomaticMajorUnit = true;
      chart.SecondCategoryAxis.IsAutomaticMajorUnit = true;
      chart.CategoryAxis.BaseUnitScale = TimeUnit.Days;
      chart.CategoryAxis.MajorUnitScale = TimeUnit.Days;

      chart.SecondCategoryAxis.CategoryType = CategoryType.TimeScale;

      // A unit above 1 pins both time axes to the detail's date range and step and adds the month
      // to labels; otherwise the step stays automatic and labels drop the month. The primary axis
      // starts at midnight of CategoryMinDate, while the secondary starts at its exact time.
      if (detail.CategoryMajorUnit > 1) {
        chart.CategoryAxis.TickLabels.NumberFormat = "ddd d mmm hh:mm";
        chart.CategoryAxis.MinValue = detail.CategoryMinDate.Date;
        chart.CategoryAxis.MaxValue = detail.CategoryMaxDate;
        chart.CategoryAxis.MajorUnit = detail.CategoryMajorUnit;

        chart.SecondCategoryAxis.MinValue = detail.CategoryMinDate;
        chart.SecondCategoryAxis.MaxValue = detail.CategoryMaxDate;
        chart.SecondCategoryAxis.MajorUnit = detail.CategoryMajorUnit;
      } else {
        chart.CategoryAxis.IsAutomaticMajorUnit = true;
        chart.SecondCategoryAxis.IsAutomaticMajorUnit = true;

        chart.CategoryAxis.TickLabels.NumberFormat = "ddd d hh:mm";
        chart.SecondCategoryAxis.TickLabels.NumberFormat = "ddd d hh:mm";
      }

      chart.CategoryAxis.MajorTickMark = TickMarkType.Outside;
      chart.CategoryAxis.MajorGridLines.IsVisible = true;
      chart.CategoryAxis.MajorGridLines.Color = Color.LightGray;
      chart.CategoryAxis.MajorGridLines.Style = LineType.Dash;
      chart.CategoryAxis.MajorGridLines.WeightPt = 0.25;

      // Set after the branch so that both branches leave the secondary axis in days, like the
      // primary.
      chart.SecondCategoryAxis.BaseUnitScale = TimeUnit.Days;
      chart.SecondCategoryAxis.MajorUnitScale = TimeUnit.Days;
      chart.SecondCategoryAxis.MajorTickMark = TickMarkType.Outside;
    }

    /// <summary>
    /// The chart and plot areas get white background and foreground, and the chart is named after
    /// the detail's worksheet name.
    /// </summary>
    private void FormatChartArea(Chart chart, GraphDrawDetail detail) {
      chart.PlotArea.Area.BackgroundColor = Color.White;
      chart.ChartArea.Area.BackgroundColor = Color.White;
      chart.PlotArea.Area.ForegroundColor = Color.White;
      chart.ChartArea.Area.ForegroundColor = Color.White;
      chart.Name = detail.WorkSheetName;
      chart.Title.Text = detail.ChartTitle;
      chart.SizeWithWindow = true;
    }
  }
}
