/*
 * Styles an Aspose.Cells chart in place from a GraphDrawDetail, with a plain category scale on the
 * category axis. FormatChart runs four steps in order. The first, FormatChartArea, turns on
 * automatic value-axis scaling, calls chart.Calculate and lifts any maximum below 0.1. The later
 * value-axis step then adds titles, formats and a zero minimum on top of that computed scale. Both
 * category axes share one tick and label spacing taken from CategoryMajorUnit.
 */
namespace GaldaLor.ALBENO.Charting.Drawer {
  using System.Drawing;
  using System.Linq;

  using Aspose.Cells;
  using Aspose.Cells.Charts;
  using Aspose.Cells.Drawing;

  using GaldaLor.ALBENO.Charting.Drawer.Type;

  public class DetailChartFormater {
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
      chart.ValueAxis.MajorGridLines.Color = Color.Gray;
      chart.ValueAxis.MajorGridLines.Weight = WeightType.SingleLine;
      chart.ValueAxis.Title.TextFont.Name = "Arial";
      chart.ValueAxis.Title.TextFont.Size = 10;
      chart.ValueAxis.TickLabels.NumberFormat = detail.PrimaryValueAxisFormat;

      // Only counter details whose IsSecondaryAxis equals true count; with none, the secondary
      // axis keeps just the automatic scale and visibility set in FormatChartArea, without a
      // title, minimum or number format.
      var secondaryCounters =
        detail.GraphCounterDetails.Where(d => d.IsSecondaryAxis.Equals(true));
      if (secondaryCounters.Count() > 0) {
        chart.SecondValueAxis.MinValue = 0;
        chart.SecondValueAxis.MajorTickMark = TickMarkType.Outside;
        chart.SecondValueAxis.Title.Text = detail.SecondaryValueAxisTitle;
        chart.SecondValueAxis.IsVisible = true;
        chart.SecondValueAxis.TickLabels.NumberFormat = detail.SecondaryValueAxisFormat;
      }
    }

    private void FormatCategoryAxis(Chart chart, GraphDrawDetail detail) {
      chart.CategoryAxis.Title.Text = "Timestamp";
      chart.CategoryAxis.TickLabels.NumberFormat = "ddd d mmm hh:mm";
      chart.CategoryAxis.CategoryType = CategoryType.CategoryScale;
      // CategoryMajorUnit is cast to int, so a fraction is truncated, e.g. 2.7 gives a spacing of
      // 2. A unit under 1 falls back to 1 so every category keeps a tick.
      chart.CategoryAxis.TickMarkSpacing =
        detail.CategoryMajorUnit < 1 ? 1 : (int) detail.CategoryMajorUnit;
      // Labels use the same spacing as tick marks, so every tick carries a label.
      chart.CategoryAxis.TickLabelSpacing =
        detail.CategoryMajorUnit < 1 ? 1 : (int) detail.CategoryMajorUnit;
      chart.CategoryAxis.MajorTickMark = TickMarkType.Outside;
      chart.CategoryAxis.MajorGridLines.IsVisible = true;
      chart.CategoryAxis.MajorGridLines.Color = Color.Gray;
      chart.CategoryAxis.MajorGridLines.Weight = WeightType.SingleLine;
      // The secondary category axis mirrors the primary's label format, scale type and spacing, so
      // both axes step through the categories alike.
      chart.SecondCategoryAxis.TickLabels.NumberFormat = "ddd d mmm hh:mm";
      chart.SecondCategoryAxis.CategoryType = CategoryType.CategoryScale;
      chart.SecondCategoryAxis.MajorTickMark = TickMarkType.Outside;
      chart.SecondCategoryAxis.TickMarkSpacing =
        detail.CategoryMajorUnit < 1 ? 1 : (int) detail.CategoryMajorUnit;
      chart.SecondCategoryAxis.TickLabelSpacing =
        detail.CategoryMajorUnit < 1 ? 1 : (int) detail.CategoryMajorUnit;
    }

    private void FormatAreaStackedCategoryAxis(Chart chart, GraphDrawDetail detail) { }

    private void FormatLineChartCategoryAxis(Chart chart, GraphDrawDetail detail) {
      chart.CategoryAxis.IsAutomaticMajorUnit = true;
      chart.SecondCategoryAxis.IsAutomaticMajorUnit = true;
      chart.CategoryAxis.CategoryType = CategoryType.TimeScale;
      chart.CategoryAxis.BaseUnitScale = TimeUnit.Days;
      chart.CategoryAxis.MajorUnitScale = TimeUnit.Days;

      chart.SecondCategoryAxis.CategoryType = CategoryType.TimeScale;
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

      chart.SecondCategoryAxis.BaseUnitScale = TimeUnit.Days;
      chart.SecondCategoryAxis.MajorUnitScale = TimeUnit.Days;
      chart.SecondCategoryAxis.MajorTickMark = TickMarkType.Outside;
    }

    /// <summary>
    /// Besides the white fill, title and name, this step handles value-axis scaling: it turns on
    /// automatic major unit and maximum for both value axes and sets a zero minimum before
    /// Calculate.
    /// </summary>
    private void FormatChartArea(Chart chart, GraphDrawDetail detail) {
      chart.PlotArea.Area.BackgroundColor = Color.White;
      chart.ChartArea.Area.BackgroundColor = Color.White;
      chart.PlotArea.Area.ForegroundColor = Color.White;
      chart.ChartArea.Area.ForegroundColor = Color.White;
      chart.Name = detail.WorkSheetName;
      chart.Title.Text = detail.ChartTitle;
      chart.SizeWithWindow = true;
      chart.ValueAxis.IsAutomaticMajorUnit = true;
      chart.SecondValueAxis.IsAutomaticMajorUnit = true;
      chart.SecondValueAxis.IsVisible = true;
      chart.ValueAxis.IsAutomaticMaxValue = true;
      chart.SecondValueAxis.IsAutomaticMaxValue = true;
      chart.ValueAxis.MinValue = 0;

      // Calculate computes the automatic scale, so the MaxValue checks below compare against
      // values derived from the current series.
      chart.Calculate();

      // A maximum under 0.1, e.g. 0 for an all-zero series, becomes 0.1 so the axis has a non-zero
      // range; the secondary axis gets the same floor whether or not any counter uses it.
      if ((double) chart.ValueAxis.MaxValue < 0.1) {
        chart.ValueAxis.MaxValue = 0.1;
      }

      if ((double) chart.SecondValueAxis.MaxValue < 0.1) {
        chart.SecondValueAxis.MaxValue = 0.1;
      }
    }
  }
}
