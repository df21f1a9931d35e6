/*
 * Tests single rules of the charting code with small inputs instead of a full example run. The
 * rules are: namespace declaration on config text, counter parsing, sheet removal, grapher
 * selection, column matching in DataReader over an in-memory GridFileHandler, sheet-name
 * numbering, and max-series over fake reader and drawer classes. GraphFactoryTests clears the
 * static ChartConstants.IsDetailsCharts before and after use, since that flag is shared by all
 * tests in the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GaldaLor.ALBENO.Charting.ChartsEntity;
using GaldaLor.ALBENO.Charting.Drawer;
using GaldaLor.ALBENO.Charting.Drawer.Interface;
using GaldaLor.ALBENO.Charting.Drawer.Type;
using GaldaLor.ALBENO.Charting.Factory;
using GaldaLor.ALBENO.Charting.Grapher;
using GaldaLor.ALBENO.Charting.Grapher.Utils;
using GaldaLor.ALBENO.Charting.Utilities;
using OfficeOpenXml;
using Xunit;

namespace GaldaLor.Tests.Charting
{
    public class NamespaceManagerTests
    {
        [Fact]
        public void KnownUserAndConstituentPrefixesAreDeclaredOnTheConfigRoot()
        {
            // Config text with undeclared prefixes (system and the two-part lun:constituent), one
            // prefix declared on the root and one declared on an inner element.
            string xml = NamespaceManager.AddNameSpaceAndLoadXml(
                "<config title=\"t\" xmlns:custom=\"urn:own\"><g system:cpu=\"1\" custom:a=\"2\" lun:constituent:ops=\"3\"/><h xmlns:inner=\"urn:in\" inner:b=\"4\"/></config>");
            XElement g = XElement.Parse(xml).Element("g");
            // Even the locally declared prefix inner ends up in the namespace built from its
            // prefix, not the one it declared.
            Assert.Equal("4", XElement.Parse(xml).Element("h").Attribute(XName.Get("b", "http://www.w3.org/TR/html4/inner")).Value);

            Assert.Equal("1", g.Attribute(XName.Get("cpu", "http://www.w3.org/TR/html4/system")).Value);
            Assert.Equal("2", g.Attribute(XName.Get("a", "http://www.w3.org/TR/html4/custom")).Value);
            // The two-part prefix is folded into a single namespace name.
            Assert.Equal("3", g.Attribute(XName.Get("ops", "http://www.w3.org/TR/html4/lun0x3aconstituent")).Value);
        }
    }

    public class ProcessCountersTests
    {
        [Fact]
        public void CountersGoToThePrefixSheetSortedByNameWithSecondaryOnesFlagged()
        {
            // As in a config, the prefixes are declared on the root.
            XElement counters = XElement.Parse("<config xmlns:system=\"u1\" xmlns:volume=\"u2\"><counters volume:b=\"B\" system:z=\"Z\" system:a=\"A\" system:y=\"Y: ops\"/></config>").Element("counters");
            // Secondary counters are listed comma-separated as prefix:name.
            XElement secondary = XElement.Parse("<secondary-axis counters=\"system:z,system:y\"/>");

            var result = ProcessCounters.ProcessGraphCounters(counters, secondary);

            // Each counter gives its sheet (__ plus the prefix), its counter name and its title.
            // The test expects the volume counter first and the system ones in name order, and a
            // title holding ': ' is kept whole.
            Assert.Equal(new[] { "__volume:b:B", "__system:a:A", "__system:y:Y: ops", "__system:z:Z" }, result.Select(c => c.SheetName + ":" + c.SeriesName + ":" + c.Title));
            // The flags follow the sorted list: y and z were named in the secondary element.
            Assert.Equal(new[] { false, false, true, true }, result.Select(c => c.IsSecondaryAxisCounter));
            // With no secondary element, no counter is flagged.
            Assert.All(ProcessCounters.ProcessGraphCounters(counters, null), c => Assert.False(c.IsSecondaryAxisCounter));
        }
    }

    public class RemoveWorkSheetsTests
    {
        [Fact]
        public void AHiddenSheetRemovedFirstLeavesTheVisibleCountAsItWas()
        {
            // A new file per run, so no earlier workbook is reused.
            string path = Path.Combine(Path.GetTempPath(), "sheets-" + Guid.NewGuid().ToString("N") + ".xlsx");
            // The hidden sheet comes first, before the two helper sheets.
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                package.Workbook.Worksheets.Add("Default_Sheet").Hidden = eWorkSheetHidden.Hidden;
                package.Workbook.Worksheets.Add("__title_info");
                package.Workbook.Worksheets.Add("__group_info");
                package.Save();
            }
            var handler = new AsposeFileHandler();
            handler.OpenFile(path);

            // All three sheets are asked for, yet only two are expected to go. A workbook must
            // keep at least one visible sheet, and __group_info is the one left.
            handler.RemoveWorkSheets(new[] { "Default_Sheet", "__title_info", "__group_info" });
            handler.SaveFile(path);

            using (var package = new ExcelPackage(new FileInfo(path)))
                Assert.Equal(new[] { "__group_info" }, package.Workbook.Worksheets.Select(s => s.Name));
        }
    }

    public class GraphFactoryTests
    {
        /// <summary>
        /// One graph of each kind: an overview, a named detail graph, a trend without counters and
        /// a trend with counters.
        /// </summary>
        private const string Graphs =
            "<overview-graph title=\"O\"><counters system:a=\"\"/></overview-graph>" +
            "<detail-graph title=\"D\" name=\"DN\"><counters system:a=\"\"/></detail-graph>" +
            "<trend-graph title=\"S\"><trend counter=\"system:a\"/></trend-graph>" +
            "<trend-graph title=\"C\"><counters system:a=\"\"/><trend counter=\"system:a\"/></trend-graph>";

        /// <summary>
        /// Builds graphers from a config root with the given attributes. The static details flag is
        /// cleared first, so no earlier test decides whether detail graphs count.
        /// </summary>
        private static List<BaseGrapher> Graphers(string rootAttributes)
        {
            ChartConstants.IsDetailsCharts = false;
            XElement root = XElement.Parse(NamespaceManager.AddNameSpaceAndLoadXml("<config " + rootAttributes + ">" + Graphs + "</config>"));
            // GetGraphObjects gets null and a file name that is never opened here. The result is
            // cast to BaseGrapher so its properties can be read.
            return new GraphFactory(root).GetGraphObjects(null, "unused.xlsx").Cast<BaseGrapher>().ToList();
        }

        [Fact]
        public void EachGraphElementGetsItsGrapherAndDetailsNeedTheAttribute()
        {
            List<BaseGrapher> graphers = Graphers("title=\"t\"");
            // Without the details attribute, the detail graph yields no grapher; the trend graph
            // with counters yields the complex one.
            Assert.Equal(new[] { typeof(OverViewGrapher), typeof(SimpleTrendGrapher), typeof(ComplexTrendGrapher) }, graphers.Select(g => g.GetType()));
            // With no name attribute, the sheet name is the title.
            Assert.Equal("O", graphers[0].WorksheetName);
            Assert.False(graphers[0].StorageFileSuffixInUse);

            // Setting details turns the detail graph on, and a file-suffix padded with spaces
            // still counts as in use.
            graphers = Graphers("details=\"\" file-suffix=\" Storage \"");
            Assert.Equal(typeof(DetailGrapher), graphers[1].GetType());
            // A given name attribute is used for the sheet.
            Assert.Equal("DN", graphers[1].WorksheetName);
            Assert.True(graphers[1].StorageFileSuffixInUse);
            // The shared static flag is cleared for the tests that follow.
            ChartConstants.IsDetailsCharts = false;
        }
    }

    public class DataReaderTests
    {
        private static DataReader Reader()
        {
            // Two grids. __volume has headers of the form object:'instance':counter with an
            // optional title, plus three data rows. In __volume_trend, the trend column holds one
            // value.
            return new DataReader(new GridFileHandler(new Dictionary<string, string[][]>
            {
                ["__volume"] = new[]
                {
                    new[] { "timestamp", "volume:'vol0':read_ops", "volume:'vol0':read_ops_sec", "volume:'vol1':read_ops:Read", "volume:'vol1':write_ops" },
                    new[] { "t1", "1", "5", "50%", "1" },
                    new[] { "t2", "2", "5", "60%", "1" },
                    new[] { "t3", "3", "5", "70%", "1" }
                },
                ["__volume_trend"] = new[]
                {
                    new[] { "date", "volume:'vol0':read_ops-mean", "volume:'vol0':read_ops-trend" },
                    new[] { "d1", "4", "4" },
                    new[] { "d2", "5", "" }
                }
            }), "unused.xlsx");
        }

        [Fact]
        public void CounterColumnsMatchAWholeHeaderSegmentAndSpanTheDataRows()
        {
            var groups = new List<GroupByInfo> { new GroupByInfo { InstanceName = "vol0", ParentInstanceName = "aggr0" } };
            // Asks for read_ops with one group entry and the secondary flag set.
            List<GraphDrawCounterDetail> details = Reader().GetGraphCounterDetail("", "__volume", "read_ops", groups, true);

            // Columns B and D match but C (read_ops_sec) does not, because the name must equal a
            // whole header segment. Three data rows give rows 2 to 4.
            Assert.Equal(new[] { "__volume!B2:B4", "__volume!D2:D4" }, details.Select(d => d.DataRange));
            Assert.All(details, d => Assert.Equal("__volume!A2:A4", d.XAxisValue));
            // D's header ends in a title, which becomes the series name. B has none, so its
            // instance is used.
            Assert.Equal(new[] { "vol0", "Read" }, details.Select(d => d.SeriesIdName));
            // vol1 has no group entry, so its parent is empty.
            Assert.Equal(new[] { "aggr0", "" }, details.Select(d => d.ParentInstance));
            // Column B sums to 1 + 2 + 3 = 6. D's percent texts do not parse as numbers and sum to
            // 0.
            Assert.Equal(new[] { 6.0, 0.0 }, details.Select(d => d.ValueSum));
            // Percent values get a percent number format.
            Assert.Equal(new[] { "[=0]0;[<10]0.0#;#,##0", "[=0]0%;[<0.1]0.0#%;0%" }, details.Select(d => d.ValueAxisFormat));
            Assert.All(details, d => Assert.True(d.IsSecondaryAxis));

            // A counter title given by the caller names the series.
            Assert.Equal("Write", Reader().GetGraphCounterDetail("Write", "__volume", "write_ops", null, false).Single().SeriesIdName);
            // An unknown sheet gives null, not an empty list.
            Assert.Null(Reader().GetGraphCounterDetail("", "__missing", "read_ops", null, false));
        }

        [Fact]
        public void TrendColumnsAreNamedByTheirStatisticAndNormalizingAddsARow()
        {
            // With normalizing, two data rows grow to rows 2 to 4.
            GraphDrawCounterDetail mean = Reader().GetGraphTrendCounterDetail("", "__volume_trend", "read_ops-mean", true).Single();
            // The statistic after the hyphen names the series, capitalized, and the instance moves
            // to ShortInstanceName.
            Assert.Equal("Mean", mean.InstanceName);
            Assert.Equal("vol0", mean.ShortInstanceName);
            Assert.Equal("__volume_trend!B2:B4", mean.DataRange);

            // The trend column holds one value, so its range ends at row 2.
            GraphDrawCounterDetail trend = Reader().GetGraphTrendCounterDetail("", "__volume_trend", "read_ops-trend", false).Single();
            Assert.Equal("Trend", trend.InstanceName);
            Assert.Equal("__volume_trend!C2:C2", trend.DataRange);
        }
    }

    public class WorkSheetNameTests
    {
        [Fact]
        public void RepeatedNamesAreNumberedAndLongOnesCut()
        {
            // The drawer is created only for its naming; the file is never read.
            var drawer = new OverviewChartDrawer("unused.xlsx");
            // Random names, so no earlier call can have used them and shifted the numbering.
            string name = "Sheet" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string longName = "LongSheet" + Guid.NewGuid().ToString("N");

            Assert.Equal(name, drawer.GetFormattedWorkSheetName(name));
            // Each repeat gets a three-digit counter after '...'.
            Assert.Equal(name + "...001", drawer.GetFormattedWorkSheetName(name));
            Assert.Equal(name + "...002", drawer.GetFormattedWorkSheetName(name));
            // The 41-character name is cut to 27 characters plus '...', 30 in all. With a counter
            // it is cut to 25 plus '...001', 31 in all, which is Excel's limit for sheet names.
            Assert.Equal(longName.Substring(0, 27) + "...", drawer.GetFormattedWorkSheetName(longName));
            Assert.Equal(longName.Substring(0, 25) + "...001", drawer.GetFormattedWorkSheetName(longName));
        }
    }

    public class BaseGrapherOptionTests
    {
        /// <summary>
        /// Fake reader: every counter yields the same four instances under two parents, with fixed
        /// sums, and the min and max dates lie seventeen days apart.
        /// </summary>
        private class Reader : DataReadable
        {
            public void OpenFile() { }
            public void GetDataRange() { }
            public GraphAxisTitle GetAxisTitleForTheGraph(string graphTitle) { return null; }
            public List<GroupByInfo> GetGroupByInfo(string graphTitle) { return new List<GroupByInfo>(); }
            public DateTime GetMaxDate(string workSheetName, int maxRowCount) { return new DateTime(2026, 12, 18); }
            public DateTime GetMinDate(string workSheetName) { return new DateTime(2026, 12, 1); }
            public List<GraphDrawCounterDetail> GetGraphTrendCounterDetail(string counterTitle, string worksheetName, string counterName, bool normalizeToZero) { return null; }

            public List<GraphDrawCounterDetail> GetGraphCounterDetail(string counterTitle, string worksheetName, string counterName, List<GroupByInfo> graphGroupByData, bool isSecondaryCounter)
            {
                // Each text is parent:instance:sum. aggr0:vol1:20 gives parent aggr0, instance and
                // series vol1, and sum 20.
                return new[] { "aggr0:vol0:10", "aggr0:vol1:20", "aggr1:vol2:5", "aggr1:vol3:7" }.Select(c => c.Split(':')).Select(c => new GraphDrawCounterDetail
                {
                    ParentInstance = c[0], ShortInstanceName = c[1], SeriesIdName = c[1], ValueSum = double.Parse(c[2]), CounterNameSorting = counterName, WorkSheetName = worksheetName
                }).ToList();
            }
        }

        private class Drawer : Drawable
        {
            /// <summary>
            /// Collects every GraphDrawDetail passed to DrawGraph so the test can read them.
            /// </summary>
            public List<GraphDrawDetail> Drawn = new List<GraphDrawDetail>();
            public void OpenFile() { }
            public void DrawGraph(List<GraphDrawDetail> graphDetails) { Drawn.AddRange(graphDetails); }
        }

        /// <summary>
        /// The volume prefix is declared on a wrapper root so the counters element parses.
        /// </summary>
        private static readonly XElement Counters = XElement.Parse("<config xmlns:volume=\"u\"><counters volume:read_ops=\"\"/></config>").Element("counters");

        [Fact]
        public void MaxSeriesKeepsTheLargestSumsPerParentWhenGrouped()
        {
            var drawer = new Drawer();
            // Grouped by aggregate, with MaxSeries 1.
            new OverViewGrapher(new Reader(), drawer)
            {
                Title = "T", WorksheetName = "W", GroupBy = "aggregate", MaxSeries = "1",
                PrimaryCounterDetails = Counters
            }.DrawGraph();

            // The largest sum per parent stays: vol1 (20 over 10) under aggr0 and vol3 (7 over 5)
            // under aggr1. Each chart goes on a sheet named W plus its parent.
            Assert.Equal(new[] { "W(aggr0):vol1", "W(aggr1):vol3" }, drawer.Drawn.Select(d => d.WorkSheetName + ":" + string.Join(",", d.GraphCounterDetails.Select(c => c.SeriesIdName))));
            // 17 days are 2.4 weeks, rounded up to a major unit of 3.
            Assert.All(drawer.Drawn, d => Assert.Equal(3, d.CategoryMajorUnit));

            drawer = new Drawer();
            // Ungrouped with MaxSeries 2: the top two of all four, vol1 (20) then vol0 (10), drawn
            // on one chart in falling order.
            new OverViewGrapher(new Reader(), drawer)
            {
                Title = "T", WorksheetName = "W", MaxSeries = "2",
                PrimaryCounterDetails = Counters
            }.DrawGraph();
            Assert.Equal(new[] { "vol1", "vol0" }, drawer.Drawn.Single().GraphCounterDetails.Select(c => c.SeriesIdName));
        }
    }
}
