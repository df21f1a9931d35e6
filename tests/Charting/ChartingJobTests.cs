/*
 * Runs the charting example end to end with configs made of different graph elements and checks
 * the workbook it writes through ChartInfo: sheet order, series ranges, axis titles and maxima,
 * plus the console and process logs. Two helpers build the config text: the SystemOverview
 * constant, and Overview, which fills one overview-graph element from a name, raw options,
 * counters and child elements. SeriesNames cuts the series name out of ChartInfo's text form. Most
 * tests read only the result. The analysis test also reopens the workbook with EPPlus to check
 * named ranges and the flag cell.
 */
using System.IO;
using System.Linq;
using OfficeOpenXml;
using Xunit;

namespace GaldaLor.Tests.Charting
{
    /// <summary>
    /// Each job is a run of the charting example on examples/ChartingExample/data.xlsx, whose
    /// __volume sheet holds read and write ops of vol0 (the largest), vol1, vol2 (all zero) and the
    /// digits-only instance 123, and whose __group_info puts vol0 under aggr0, vol1 and vol2 under aggr1.
    /// </summary>
    public class ChartingJobTests
    {
        /// <summary>
        /// Overview graph named System with two system counters. total_ops is also listed under
        /// secondary-axis, so the tests expect it as the second series, on the secondary axis.
        /// </summary>
        private const string SystemOverview =
            "<overview-graph title=\"System Overview\" name=\"System\" axis-title=\"Percent\">" +
            "<counters system:cpu_busy=\"CPU busy\" system:total_ops=\"Total ops\"/>" +
            "<secondary-axis title=\"Operations\" counters=\"system:total_ops\"/></overview-graph>";

        /// <summary>
        /// Builds one overview-graph element and uses name as both title and name. Options go raw
        /// into the start tag, and children follow the counters element. Overview("TopRead",
        /// "max-series=\"1\"") gives title and name TopRead, the max-series attribute and the
        /// default counter volume:read_ops with an empty title.
        /// </summary>
        private static string Overview(string name, string options, string counters = "volume:read_ops=\"\"", string children = "")
        {
            return string.Format("<overview-graph title=\"{0}\" name=\"{0}\" {1}><counters {2}/>{3}</overview-graph>", name, options, counters, children);
        }

        [Fact]
        public void OverviewDrawsEachMatchingColumnWithSecondaryCountersOnTheSecondAxis()
        {
            // Three graphs: the System overview, a graph whose only counter matches no column, and
            // a detail graph that stays undrawn because the run has no details flag.
            var run = new ChartingExampleRun(SystemOverview + Overview("Missing", "", "system:no_such_counter=\"Nothing\"") +
                "<detail-graph title=\"Volume %s Ops\"><counters volume:read_ops=\"Read\"/></detail-graph>");

            Assert.Equal(0, run.ExitCode);
            // Charts are looked up by sheet name, which is the name attribute and not the title.
            ChartInfo chart = run.Charts()["System"];
            Assert.True(chart.OnChartSheet);
            Assert.Equal("System Overview", chart.Title);
            // Each entry reads chart type, then ':' and the series name, then '=' and the data
            // range; the secondary counter's type carries '/2'. Rows 2 to 169 are the 168 data
            // rows of __system.
            Assert.Equal(new[] { "scatterChart:CPU busy=__system!B2:B169", "scatterChart/2:Total ops=__system!C2:C169" }, chart.Series());
            // The axis titles come from __title_info.
            Assert.Equal("CPU busy (%)", chart.ValueAxisTitle("l"));
            // The right axis ("r") belongs to total ops, the secondary-axis counter.
            Assert.Equal("Operations per second", chart.ValueAxisTitle("r"));

            // The helper sheets are removed; without the details flag no detail chart is drawn; a
            // graph whose counters match no column draws nothing and the others still come.
            Assert.Equal(new[] { "__system", "__volume", "__system_trend", "__volume_trend", "System" }, run.SheetNames());
            // The console log leaves out the Debug entries that the process log keeps; both carry
            // the per-chart progress line.
            string console = File.ReadAllText(run.ConsoleLog);
            Assert.Contains("No Chart To draw for the overview graph Missing", console);
            Assert.Contains("Creating chart : System Overview ... done", console);
            Assert.DoesNotContain("|Debug|", console);
            string process = File.ReadAllText(run.ProcessLog);
            Assert.Contains("|Debug|", process);
            Assert.Contains("Reading Arguments..", process);
            Assert.Contains("Creating chart : System Overview ... done", process);
        }

        [Fact]
        public void OverviewOptionsChangeWhatIsDrawn()
        {
            // Seven overview graphs, each showing one option. NotCritical is expected to draw
            // nothing, so only six chart sheets follow the four data sheets.
            var run = new ChartingExampleRun(
                Overview("AllReads", "") +
                Overview("ReadsKept", "remove-series=\"true\"") +
                Overview("TopRead", "max-series=\"1\"") +
                Overview("WritesFirst", "remove-series=\"true\"", "volume:read_ops=\"Read\" volume:write_ops=\"Write\"", "<counter-order order=\"volume:write_ops,volume:read_ops\"/>") +
                Overview("NotCritical", "critical-counter=\"no_such\"", "system:latency=\"Latency\"") +
                Overview("Scrubbed", "disk-scrub=\"true\" critical-counter=\"latency\"", "system:latency=\"Latency\"") +
                Overview("Plain", "", "system:latency=\"Latency\""));
            var charts = run.Charts();

            // The chart sheets follow the config's order.
            Assert.Equal(new[] { "AllReads", "ReadsKept", "TopRead", "WritesFirst", "Scrubbed", "Plain" }, run.SheetNames().Skip(4));
            // The digits-only instance 123 is never drawn; remove-series drops the all-zero vol2.
            Assert.Equal(new[] { "vol0", "vol1", "vol2" }, SeriesNames(charts["AllReads"]));
            Assert.Equal(new[] { "vol0", "vol1" }, SeriesNames(charts["ReadsKept"]));
            // max-series="1" keeps only vol0, the instance with the largest read ops.
            Assert.Equal(new[] { "vol0" }, SeriesNames(charts["TopRead"]));
            // counter-order puts write columns before read ones. With two counters, each series
            // name is the counter title followed by the instance in brackets.
            Assert.Equal(new[] { "Write['vol0']", "Write['vol1']", "Read['vol0']", "Read['vol1']" }, SeriesNames(charts["WritesFirst"]));
            // critical-counter names a counter the graph lacks, so no chart is made. Plain has the
            // same counter and no such attribute, and it is drawn.
            Assert.False(charts.ContainsKey("NotCritical"));
            // disk-scrub: 1.2 times the largest latency from row 20 on (11.82), rounded up to the
            // computed major unit of 5.
            Assert.Equal("15", charts["Scrubbed"].ValueAxisMaximum("l"));
            // Without disk-scrub, no maximum is set on the left axis.
            Assert.Null(charts["Plain"].ValueAxisMaximum("l"));
        }

        private static string[] SeriesNames(ChartInfo chart)
        {
            // Takes the text between the first ':' and the first '='.
            // "lineChart:Read=__volume!B2:B169" gives "Read".
            return chart.Series().Select(s => s.Substring(s.IndexOf(':') + 1, s.IndexOf('=') - s.IndexOf(':') - 1)).ToArray();
        }

        [Fact]
        public void GroupByDrawsOneChartPerParentInstance()
        {
            // group-by="aggregate" splits the volumes by their aggregate from __group_info, with
            // one chart per aggregate.
            var run = new ChartingExampleRun("<overview-graph title=\"Volume Ops by Aggregate\" name=\"ByAggregate\" group-by=\"aggregate\"><counters volume:read_ops=\"\" volume:write_ops=\"\"/></overview-graph>");
            var charts = run.Charts();

            // Chart names are the name attribute with the parent instance in parentheses; keys are
            // sorted before comparing.
            Assert.Equal(new[] { "ByAggregate(aggr0)", "ByAggregate(aggr1)" }, charts.Keys.OrderBy(k => k));
            // The title gets the parent appended in the same way.
            Assert.Equal("Volume Ops by Aggregate(aggr0)", charts["ByAggregate(aggr0)"].Title);
            // Series of one name get the instance appended once.
            Assert.Equal(new[] { "scatterChart:vol0['vol0']=__volume!B2:B169", "scatterChart:vol0['vol0']=__volume!E2:E169" }, charts["ByAggregate(aggr0)"].Series());
            // aggr1 holds vol1 and vol2, which gives four ranges. The all-zero vol2 stays because
            // remove-series is not set.
            Assert.Equal(new[] { "__volume!C2:C169", "__volume!D2:D169", "__volume!F2:F169", "__volume!G2:G169" },
                charts["ByAggregate(aggr1)"].Series().Select(s => s.Substring(s.IndexOf('=') + 1)));
        }

        [Fact]
        public void DetailsDrawOneChartPerInstanceByFlagOrAttribute()
        {
            // One detail graph with two counters; %s in the title is filled with each instance.
            const string detail = "<detail-graph title=\"Volume %s Ops\"><counters volume:read_ops=\"Read\" volume:write_ops=\"Write\"/></detail-graph>";
            // The same config runs twice, once with the run's details option and once with
            // details="yes" on the config root. Both must give the same charts.
            foreach (var run in new[] { new ChartingExampleRun(detail, details: true), new ChartingExampleRun(detail, configAttributes: " details=\"yes\"") })
            {
                var charts = run.Charts();
                // vol2 holds only zeros, so its chart is left out.
                Assert.Equal(new[] { "Volume123Ops", "Volumevol0Ops", "Volumevol1Ops" }, charts.Keys.OrderBy(k => k));
                // Chart sheet names drop the spaces of the filled title, so "Volume vol0 Ops"
                // becomes Volumevol0Ops. Unlike overviews, detail charts include the digits-only
                // instance 123.
                Assert.Equal("Volume vol0 Ops", charts["Volumevol0Ops"].Title);
                // Detail charts are line charts named by counter title, with read from column B
                // and write from column E.
                Assert.Equal(new[] { "lineChart:Read=__volume!B2:B169", "lineChart:Write=__volume!E2:E169" }, charts["Volumevol0Ops"].Series());
            }
        }

        [Fact]
        public void TrendWithoutCountersDrawsTheSimpleTrendChart()
        {
            // There is no counters element, only a trend counter, so the simple trend chart is
            // drawn from __system_trend.
            var run = new ChartingExampleRun("<trend-graph title=\"CPU Trend\" name=\"CPUTrend\" axis-title=\"Percent\"><trend counter=\"system:cpu_busy\"/></trend-graph>");
            ChartInfo chart = run.Charts()["CPUTrend"];

            Assert.Equal("CPU Trend", chart.Title);
            // Mean, Min and Range cover rows 2 to 16, and Trend stops one row earlier. Min and
            // Range are area series.
            Assert.Equal(new[]
            {
                "lineChart:Mean=__system_trend!B2:B16", "lineChart:Trend=__system_trend!E2:E15",
                "areaChart:Min=__system_trend!C2:C16", "areaChart:Range=__system_trend!D2:D16"
            }, chart.Series());
            // The overview's left axis title came from __title_info, but the trend takes
            // axis-title as it stands.
            Assert.Equal("Percent", chart.ValueAxisTitle("l"));
        }

        [Fact]
        public void TrendWithCountersDrawsOneComplexTrendChartPerInstance()
        {
            // Counters plus a trend counter make one complex trend chart for each volume.
            var run = new ChartingExampleRun("<trend-graph title=\"Volume %s Read Trend\"><counters volume:read_ops=\"Read\"/><trend counter=\"volume:read_ops\"/></trend-graph>");
            var charts = run.Charts();

            // vol2 has no trend data, so it gets no chart.
            Assert.Equal(new[] { "Volumevol0ReadTrend", "Volumevol1ReadTrend" }, charts.Keys.OrderBy(k => k));
            // Each chart mixes the raw read column of __volume with the trend and mean columns of
            // __volume_trend, which both end at row 15.
            Assert.Equal(new[]
            {
                "lineChart:Read=__volume!B2:B169", "lineChart:Trend=__volume_trend!B2:B15", "lineChart:Mean=__volume_trend!C2:C15"
            }, charts["Volumevol0ReadTrend"].Series());
        }

        [Fact]
        public void AnalysisPointsSeriesAtNamedRangesSwitchedByATrueCell()
        {
            // analysis: true makes the series point at named ranges on the data sheet, which a
            // cell can switch on and off.
            var run = new ChartingExampleRun(SystemOverview, analysis: true);
            ChartInfo chart = run.Charts()["System"];

            // With analysis, the chart is not on a chart sheet of its own.
            Assert.False(chart.OnChartSheet);
            Assert.Equal(new[] { "scatterChart:CPU busy=__system!system_cpu_busy", "scatterChart/2:Total ops=__system!system_total_ops" }, chart.Series());
            // The workbook is reopened with EPPlus to read the names and cells behind the series.
            using (var package = new ExcelPackage(new FileInfo(run.Workbook)))
            {
                ExcelWorksheet data = package.Workbook.Worksheets["__system"];
                // 168 data rows end at row 169: the flag cell is 4 rows below, the blank row 3.
                Assert.Equal("IF(__system!$B$173,__system!$B$2:$B$169,__system!$B$172:$B$172)", data.Names["system_cpu_busy"].Formula);
                // The flag starts TRUE, so the IF picks the data rows. Set to FALSE, it picks the
                // blank row B172 and the series shows nothing.
                Assert.Equal(true, data.Cells["B173"].Value);
            }
        }

        [Fact]
        public void ALogoIsInsertedOnlyWhenItIsAnExistingImage()
        {
            // Fixed names in the temp folder; each run overwrites both files with text that is no
            // image.
            string garbage = Path.Combine(Path.GetTempPath(), "charting-garbage-logo");
            File.WriteAllText(garbage + ".png", "not an image");
            File.WriteAllText(garbage + ".txt", "not an image");

            // The example's own logo lets the chart finish.
            Assert.Contains("System Overview ... done", new ChartingExampleRun(SystemOverview, logo: Path.Combine(ChartingExampleRun.ExampleFolder, "logo.png")).Output);
            // Reading a .png that is no image fails the chart: the logo was taken.
            Assert.Contains("System Overview ... failed", new ChartingExampleRun(SystemOverview, logo: garbage + ".png").Output);
            // Another extension is dropped, so nothing reads it.
            Assert.Contains("System Overview ... done", new ChartingExampleRun(SystemOverview, logo: garbage + ".txt").Output);
        }

        [Fact]
        public void ABadConfigPathIsLoggedAndRethrown()
        {
            // An empty graph list, with a config path in a folder that does not exist.
            var run = new ChartingExampleRun("", configPath: "/nonexistent/config.xml");

            // The run ends with a nonzero code, names the exception in its output and writes an
            // Error entry to the process log.
            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("DirectoryNotFoundException", run.Output);
            Assert.Contains("|Error|", File.ReadAllText(run.ProcessLog));
        }
    }
}
