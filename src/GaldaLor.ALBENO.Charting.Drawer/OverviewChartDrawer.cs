/*
 * Makes overview charts scatter plots connected by lines without markers. The one exception is
 * secondary-axis series, which become line series when the base class's IsStoragePrefixUsed is
 * set.
 */
using Aspose.Cells.Charts;
using GaldaLor.ALBENO.Charting.Drawer.Type;

namespace GaldaLor.ALBENO.Charting.Drawer
{
    public class OverviewChartDrawer : ChartDrawer
    {
        public OverviewChartDrawer(string outputFilePath) : base(outputFilePath) { }

        protected override ChartType GetSecondaryAxisGraphType()
        {
            if (IsStoragePrefixUsed)
            {
                return ChartType.Line;
            }
            return ChartType.ScatterConnectedByLinesWithoutDataMarker;
        }

        protected override ChartType GetPrimaryAxisGraphType()
        {
            return ChartType.ScatterConnectedByLinesWithoutDataMarker;
        }

        protected override ChartType GetChartType()
        {
            return ChartType.ScatterConnectedByLinesWithoutDataMarker;
        }
    }
}
