/*
 * Runs the built ChartingExample.exe under Mono on a private copy of the example workbook and
 * records what it printed, its exit code and the saved result. The constructor writes the config,
 * starts the process and blocks until it ends, so SheetNames and Charts only make sense
 * afterwards; each reopens the saved file through EPPlus. ChartInfo reduces one chart's XML to
 * plain strings (title, series, value-axis title and maximum) that tests can compare directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using GaldaLor.Tests.CmDownload;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using Xunit;

namespace GaldaLor.Tests.Charting
{
    /// <summary>
    /// One run of the charting example in its own process (the drawers keep one workbook per
    /// process) on a copy of examples/ChartingExample/data.xlsx, with a config of the test's own.
    /// </summary>
    public class ChartingExampleRun
    {
        public static readonly string ExampleFolder = Path.Combine(AsupServiceFixture.RepositoryRoot, "examples", "ChartingExample");

        /// <summary>
        /// A fresh GUID per run gives each run its own folder, so runs never share a workbook or
        /// log.
        /// </summary>
        public string Folder = Path.Combine(Path.GetTempPath(), "charting-" + Guid.NewGuid().ToString("N"));
        public string Workbook, ConsoleLog, ProcessLog, Output;
        public int ExitCode;

        public ChartingExampleRun(string graphs, bool details = false, string logo = "", bool analysis = false, string configAttributes = "", string configPath = null)
        {
            Directory.CreateDirectory(Folder);
            Workbook = Path.Combine(Folder, "data.xlsx");
            ConsoleLog = Path.Combine(Folder, "console.log");
            ProcessLog = Path.Combine(Folder, "process.log");
            File.Copy(Path.Combine(ExampleFolder, "data.xlsx"), Workbook);
            // A given configPath is used as it stands, and graphs and configAttributes are then
            // ignored.
            if (configPath == null)
            {
                configPath = Path.Combine(Folder, "config.xml");
                // configAttributes follows title="test" directly, so it needs its own leading
                // space; graphs "<graph/>" with no attributes gives <config
                // title="test"><graph/></config>.
                File.WriteAllText(configPath, string.Format("<config title=\"test\"{0}>{1}</config>", configAttributes, graphs));
            }
            // The bools pass as "True" or "False", and the logo is quoted so an empty logo still
            // fills its argument position.
            var start = new ProcessStartInfo("mono", string.Join(" ", new[]
            {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChartingExample.exe"), Workbook, ConsoleLog, ProcessLog, configPath,
                details.ToString(), "\"" + logo + "\"", analysis.ToString(), "true"
            }))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Asks Mono to resolve file paths regardless of case and separator style.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Standard error is drained in the background while standard output is read, so
                // neither pipe can fill and stall the child.
                var error = process.StandardError.ReadToEndAsync();
                Output = process.StandardOutput.ReadToEnd() + error.Result;
                // The wait is capped at 120000 ms, two minutes, and the test fails if the process
                // is still running.
                Assert.True(process.WaitForExit(120000), "the example did not end");
                ExitCode = process.ExitCode;
            }
        }

        public string[] SheetNames()
        {
            using (var package = new ExcelPackage(new FileInfo(Workbook)))
                return package.Workbook.Worksheets.Select(s => s.Name).ToArray();
        }

        /// <summary>
        /// The charts of the saved workbook by sheet name, read from their XML.
        /// </summary>
        public Dictionary<string, ChartInfo> Charts()
        {
            var charts = new Dictionary<string, ChartInfo>();
            using (var package = new ExcelPackage(new FileInfo(Workbook)))
            {
                foreach (ExcelWorksheet sheet in package.Workbook.Worksheets)
                {
                    // A chart sheet holds its chart directly; on a worksheet only the first chart
                    // drawing is kept, so a sheet with several charts reports just one.
                    ExcelChart chart = sheet is ExcelChartsheet ? ((ExcelChartsheet)sheet).Chart : sheet.Drawings.OfType<ExcelChart>().FirstOrDefault();
                    if (chart != null)
                        charts[sheet.Name] = new ChartInfo(chart.ChartXml, sheet is ExcelChartsheet);
                }
            }
            return charts;
        }
    }

    public class ChartInfo
    {
        private XmlNamespaceManager ns;
        private XmlDocument xml;

        public ChartInfo(XmlDocument xml, bool onChartSheet)
        {
            this.xml = xml;
            OnChartSheet = onChartSheet;
            ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("c", "http://schemas.openxmlformats.org/drawingml/2006/chart");
            ns.AddNamespace("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
        }

        public bool OnChartSheet { get; private set; }

        public string Title
        {
            get { return Text("/c:chartSpace/c:chart/c:title"); }
        }

        /// <summary>
        /// Each series as "group:name=values", the group being the chart type element
        /// (lineChart, areaChart, scatterChart) with "/2" when it is on the second axis.
        /// </summary>
        public string[] Series()
        {
            var series = new List<string>();
            XmlNodeList groups = xml.SelectNodes("//c:plotArea/*[c:ser]", ns);
            // The second axId of the first group is its value axis; any later group using a
            // different value axis is marked "/2". A chart without series leaves groups[0] null,
            // and this line throws.
            string firstAxis = groups[0].SelectNodes("c:axId", ns)[1].Attributes["val"].Value;
            foreach (XmlNode group in groups)
            {
                string name = group.LocalName + (group.SelectNodes("c:axId", ns)[1].Attributes["val"].Value == firstAxis ? "" : "/2");
                foreach (XmlNode ser in group.SelectNodes("c:ser", ns))
                    series.Add(string.Format("{0}:{1}={2}", name, ser.SelectSingleNode("c:tx/c:v", ns).InnerText,
                        ser.SelectSingleNode("c:val/c:numRef/c:f|c:yVal/c:numRef/c:f", ns).InnerText));
            }
            return series.ToArray();
        }

        /// <summary>
        /// The value axis on that side ("l" or "r"): its title and maximum.
        /// </summary>
        public string ValueAxisTitle(string side)
        {
            return Text(string.Format("//c:valAx[c:axPos/@val='{0}']/c:title", side));
        }

        public string ValueAxisMaximum(string side)
        {
            // Null means no fixed maximum, so the axis scales itself.
            XmlNode max = xml.SelectSingleNode(string.Format("//c:valAx[c:axPos/@val='{0}']/c:scaling/c:max/@val", side), ns);
            return max == null ? null : max.Value;
        }

        private string Text(string path)
        {
            XmlNode node = xml.SelectSingleNode(path, ns);
            // All a:t runs below the node are joined, so a title split into several runs reads as
            // one string; a title with no a:t run yields an empty string, not null.
            return node == null ? null : string.Concat(node.SelectNodes(".//a:t", ns).Cast<XmlNode>().Select(t => t.InnerText));
        }
    }
}
