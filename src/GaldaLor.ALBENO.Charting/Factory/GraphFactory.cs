namespace GaldaLor.ALBENO.Charting.Factory
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using GaldaLor.ALBENO.Charting.ChartsEntity;
    using GaldaLor.ALBENO.Charting.Drawer;
    using GaldaLor.ALBENO.Charting.Drawer.Interface;
    using GaldaLor.ALBENO.Charting.Grapher;
    using GaldaLor.ALBENO.Charting.Grapher.Interface;
    using GaldaLor.ALBENO.Charting.Logger;

    /// <summary>
    /// Class which Produces the Grapher Objects based on Configurations and respective Drawing Objects.
    /// </summary>
    public class GraphFactory
    {
        /// <summary>
        /// Keeps hold of Root Node of Config Xml
        /// </summary>
        private XElement xmlRootNode;
        /// <summary>
        /// To Determine whether to use Storage field or nor.
        /// </summary>
        private bool storageFileSuffixInUse;

        /// <summary>
        /// Instance of OverviewChartDrawer made singleton, which draws Overview charts in the Graph.
        /// </summary>
        private Drawable overViewDrawer;

        /// <summary>
        /// Instance of DetailChartDrawer made singleton, which draws Detail charts in the Graph.
        /// </summary>
        private Drawable detailDrawer;

        /// <summary>
        /// Instance of SimpleTrendChartDrawer made singleton, which draws Trend charts in the Graph.
        /// </summary>
        private Drawable simpleTrendDrawer;

        /// <summary>
        /// Instance of ComplexTrendChartDrawer made singleton, which draws Trend charts in the Graph.
        /// </summary>
        private Drawable complexTrendDrawer;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphFactory"/> class.
        /// </summary>
        /// <param name="xmlRootNode">root node for config file</param>
        public GraphFactory(XElement xmlRootNode)
        {
            this.xmlRootNode = xmlRootNode;
        }

        /// <summary>
        /// Responsible to Produce Objects of Grapher Classes to draw the Chart.
        /// </summary>
        /// <param name="dataReader">Instance of DataReader which decides which File type to consider</param>
        /// <param name="datafilePath">datafilePath externalized to work to instantiate.</param>
        /// <returns> List of Graphable objects</returns>
        public List<Graphable> GetGraphObjects(DataReadable dataReader, string datafilePath)
        {
            // The suffix counts only when it is the word storage, in any case, with optional
            // surrounding whitespace; an absent attribute leaves the flag false.
            this.storageFileSuffixInUse = this.xmlRootNode.Attribute("file-suffix") != null && Regex.IsMatch(this.xmlRootNode.Attribute("file-suffix").Value, @"^\s*storage\s*$", RegexOptions.IgnoreCase);
            // A true value from the caller is never overridden; the config can only switch detail
            // charts on, not off.
            if (!ChartConstants.IsDetailsCharts)
            {
                // Any details attribute, even an empty one, renders as name="value" and so
                // switches detail charts on; only a missing attribute leaves it off.
                ChartConstants.IsDetailsCharts = !string.IsNullOrEmpty(Convert.ToString(this.xmlRootNode.Attribute("details")));
            }

            List<Graphable> objects = new List<Graphable>();
            // Descendants walks the whole tree, so graph elements nested at any depth are picked
            // up, in document order.
            IEnumerable<XElement> children = this.xmlRootNode.Descendants();
            foreach (XElement item in children)
            {
                // Matching is on the local name only, so the namespace prefix on a graph element
                // does not matter.
                if (item.Name.LocalName.Equals(ChartConstants.OverViewGraph))
                {
                    Drawable overViewDrawer = this.GetOverViewCharter(datafilePath);
                    objects.Add(this.FormOverViewGraphObject(item, dataReader, overViewDrawer));
                }
                else if (item.Name.LocalName.Equals(ChartConstants.DetailGraph) && ChartConstants.IsDetailsCharts == true)
                {
                    Drawable detailDrawer = this.GetDetailCharter(datafilePath);
                    objects.Add(this.FormDetailGraphObject(item, dataReader, detailDrawer));
                }
                else if (item.Name.LocalName.Equals(ChartConstants.TrendGraph))
                {
                    // A trend graph without a counters child goes to the simple trend path; with
                    // one it goes to the complex path.
                    if (item.Element("counters") == null)
                    {
                        Drawable simpleTrendDrawer = this.GetSimpleTrendCharter(datafilePath);
                        objects.Add(this.FormTrendGraphObject(item, dataReader, simpleTrendDrawer));
                    }
                    else
                    {
                        Drawable complexTrendDrawer = this.GetComplexTrendCharter(datafilePath);
                        objects.Add(this.FormComplexTrendGraphObject(item, dataReader, complexTrendDrawer));
                    }
                }
            }

            return objects;
        }

        /// <summary>
        /// Forms a ComplexTrendChart Graph object if the Graph item is of Trend type
        /// </summary>
        /// <param name="item">XElement instance which may be of trend-graph.</param>
        /// <param name="dataReader">Instance of the ReaderClass to read from dataFile.</param>
        /// <param name="graphDrawer">DataDrawer class instance</param>
        /// <returns>Instance of ComplexTrendGrapher</returns>
        private Graphable FormComplexTrendGraphObject(XElement item, DataReadable dataReader, Drawable graphDrawer)
        {
            // If neither name nor title is present, reading the title attribute for WorksheetName
            // throws a NullReferenceException; one of the two is required on every graph element.
            Graphable trendGraph = new ComplexTrendGrapher(dataReader, graphDrawer)
            {
                Title = item.Attribute("title") == null ? string.Empty : item.Attribute("title").Value,
                WorksheetName = item.Attribute("name") == null ? (item.Attribute("title").Value) : item.Attribute("name").Value,
                AxisTitle = item.Attribute("axis-title") == null ? string.Empty : item.Attribute("axis-title").Value,
                SecondValueAxisTitle = item.Element("secondary-axis") == null ? string.Empty : this.GetSecondaryValueAxisTitle(item.Element("secondary-axis").Attributes()),
                GroupBy = item.Attribute("group-by") == null ? string.Empty : item.Attribute("group-by").Value,
                MaxSeries = item.Attribute("max-series") == null ? string.Empty : item.Attribute("max-series").Value,
                RemoveSeries = item.Attribute("remove-series") == null ? string.Empty : item.Attribute("remove-series").Value,
                PrimaryCounterDetails = item.Element("counters") == null ? null : item.Element("counters"),
                SecondaryCounterDetails = item.Element("secondary-axis") == null ? null : item.Element("secondary-axis"),
                TrendInfo = item.Element("trend") == null ? null : item.Element("trend"),
                GraphName = ChartConstants.DetailGraph,
                GraphType = item.Attribute("graph-type") == null ? string.Empty : item.Attribute("graph-type").Value,
                CounterOrder = item.Element("counter-order") == null ? null : this.ProcessCountersOrder(item.Element("counter-order").Attributes()),
                CriticalCounter = item.Attribute("critical-counter") == null ? string.Empty : item.Attribute("critical-counter").Value,
                IsAnalysis = ChartConstants.IsAnalysisCharts,
                LogoImagePath = ChartConstants.LogoImagePath,
                StorageFileSuffixInUse = this.storageFileSuffixInUse
            };

            return trendGraph;
        }

        /// <summary>
        /// Function creates a complex trend drawer object based on input file path
        /// </summary>
        /// <param name="datafilePath"> input file path </param>
        /// <returns> Complex trend drawer object</returns>
        private Drawable GetComplexTrendCharter(string datafilePath)
        {
            // One drawer per kind is created lazily and shared by every graph of that kind for
            // this factory; the path from the first call is the one kept.
            if (this.complexTrendDrawer == null)
            {
                this.complexTrendDrawer = new ComplexTrendChartDrawer(datafilePath);
            }

            return this.complexTrendDrawer;
        }

        /// <summary>
        /// Function creates a simple trend drawer object based on input file path
        /// </summary>
        /// <param name="datafilePath"> input file path </param>
        /// <returns> Simple trend drawer object</returns>
        private Drawable GetSimpleTrendCharter(string datafilePath)
        {
            if (this.simpleTrendDrawer == null)
            {
                this.simpleTrendDrawer = new SimpleTrendChartDrawer(datafilePath);
            }

            return this.simpleTrendDrawer;
        }

        /// <summary>
        /// Forms a TrendGrapher object if the Graph item is of Trend type
        /// </summary>
        /// <param name="item">XElement instance which may be of trend-graph.</param>
        /// <param name="dataReader">Instance of the ReaderClass to read from dataFile.</param>
        /// <param name="graphDrawer">DataDrawer class instance</param>
        /// <returns>Instance of TrendGrapher</returns>
        private Graphable FormTrendGraphObject(XElement item, DataReadable dataReader, Drawable graphDrawer)
        {
            Graphable trendGraph = new SimpleTrendGrapher(dataReader, graphDrawer)
            {
                Title = item.Attribute("title") == null ? string.Empty : item.Attribute("title").Value,
                WorksheetName = item.Attribute("name") == null ? (item.Attribute("title").Value) : item.Attribute("name").Value,
                AxisTitle = item.Attribute("axis-title") == null ? string.Empty : item.Attribute("axis-title").Value,
                SecondValueAxisTitle = item.Element("secondary-axis") == null ? string.Empty : this.GetSecondaryValueAxisTitle(item.Element("secondary-axis").Attributes()),
                GroupBy = item.Attribute("group-by") == null ? string.Empty : item.Attribute("group-by").Value,
                MaxSeries = item.Attribute("max-series") == null ? string.Empty : item.Attribute("max-series").Value,
                RemoveSeries = item.Attribute("remove-series") == null ? string.Empty : item.Attribute("remove-series").Value,
                TrendInfo = item.Element("trend") == null ? null : item.Element("trend"),
                GraphName = ChartConstants.DetailGraph,
                GraphType = item.Attribute("graph-type") == null ? string.Empty : item.Attribute("graph-type").Value,
                CounterOrder = item.Element("counter-order") == null ? null : this.ProcessCountersOrder(item.Element("counter-order").Attributes()),
                CriticalCounter = item.Attribute("critical-counter") == null ? string.Empty : item.Attribute("critical-counter").Value,
                StorageFileSuffixInUse = this.storageFileSuffixInUse,
                LogoImagePath = ChartConstants.LogoImagePath,
                IsAnalysis = ChartConstants.IsAnalysisCharts
            };

            return trendGraph;
        }

        /// <summary>
        /// Function creates a detail drawer object based on input file path
        /// </summary>
        /// <param name="datafilePath"> input file path </param>
        /// <returns> Detail drawer object</returns>
        private Drawable GetDetailCharter(string datafilePath)
        {
            if (this.detailDrawer == null)
            {
                this.detailDrawer = new DetailChartDrawer(datafilePath);
            }

            return this.detailDrawer;
        }

        /// <summary>
        /// Function creates a overview drawer object based on input file path
        /// </summary>
        /// <param name="datafilePath"> input file path </param>
        /// <returns> Overview drawer object</returns>
        private Drawable GetOverViewCharter(string datafilePath)
        {
            if (this.overViewDrawer == null)
            {
                this.overViewDrawer = new OverviewChartDrawer(datafilePath);
            }

            return this.overViewDrawer;
        }

        /// <summary>
        /// Forms a DetailGrapher object if the Graph item is of Detail type
        /// </summary>
        /// <param name="item">XElement instance which may be of detail-graph.</param>
        /// <param name="dataReader">Instance of the ReaderClass to read from dataFile.</param>
        /// <param name="graphDrawer">DataDrawer class instance</param>
        /// <returns>Instance of DetailGrapher</returns>
        private Graphable FormDetailGraphObject(XElement item, DataReadable dataReader, Drawable graphDrawer)
        {
            Graphable detailGraph = new DetailGrapher(dataReader, graphDrawer)
            {
                Title = item.Attribute("title") == null ? string.Empty : item.Attribute("title").Value,
                WorksheetName = item.Attribute("name") == null ? (item.Attribute("title").Value) : item.Attribute("name").Value,
                AxisTitle = item.Attribute("axis-title") == null ? string.Empty : item.Attribute("axis-title").Value,
                SecondValueAxisTitle = item.Element("secondary-axis") == null ? string.Empty : this.GetSecondaryValueAxisTitle(item.Element("secondary-axis").Attributes()),
                GroupBy = item.Attribute("group-by") == null ? string.Empty : item.Attribute("group-by").Value,
                MaxSeries = item.Attribute("max-series") == null ? string.Empty : item.Attribute("max-series").Value,
                RemoveSeries = item.Attribute("remove-series") == null ? string.Empty : item.Attribute("remove-series").Value,
                PrimaryCounterDetails = item.Element("counters") == null ? null : item.Element("counters"),
                SecondaryCounterDetails = item.Element("secondary-axis") == null ? null : item.Element("secondary-axis"),
                GraphName = ChartConstants.DetailGraph,
                GraphType = item.Attribute("graph-type") == null ? string.Empty : item.Attribute("graph-type").Value,
                CounterOrder = item.Element("counter-order") == null ? null : this.ProcessCountersOrder(item.Element("counter-order").Attributes()),
                CriticalCounter = item.Attribute("critical-counter") == null ? string.Empty : item.Attribute("critical-counter").Value,
                StorageFileSuffixInUse = this.storageFileSuffixInUse,
                LogoImagePath = ChartConstants.LogoImagePath,
                IsAnalysis = ChartConstants.IsAnalysisCharts
            };

            return detailGraph;
        }

        /// <summary>
        /// Forms a OverViewGrapher object if the Graph item is of OverView type
        /// </summary>
        /// <param name="item">XElement instance which may be of Overview-graph.</param>
        /// <param name="dataReader">Instance of the ReaderClass to read from dataFile.</param>
        /// <param name="graphDrawer">DataDrawer class instance</param>
        /// <returns>Instance of OverViewGrapher</returns>
        private Graphable FormOverViewGraphObject(XElement item, DataReadable dataReader, Drawable graphDrawer)
        {
            Graphable overViewGraph = new OverViewGrapher(dataReader, graphDrawer)
            {
                Title = item.Attribute("title") == null ? string.Empty : item.Attribute("title").Value,
                WorksheetName = item.Attribute("name") == null ? (item.Attribute("title").Value) : item.Attribute("name").Value,
                AxisTitle = item.Attribute("axis-title") == null ? string.Empty : item.Attribute("axis-title").Value,
                SecondValueAxisTitle = item.Element("secondary-axis") == null ? string.Empty : this.GetSecondaryValueAxisTitle(item.Element("secondary-axis").Attributes()),
                GroupBy = item.Attribute("group-by") == null ? string.Empty : item.Attribute("group-by").Value,
                MaxSeries = item.Attribute("max-series") == null ? string.Empty : item.Attribute("max-series").Value,
                RemoveSeries = item.Attribute("remove-series") == null ? string.Empty : item.Attribute("remove-series").Value,
                PrimaryCounterDetails = item.Element("counters") == null ? null : item.Element("counters"),
                SecondaryCounterDetails = item.Element("secondary-axis") == null ? null : item.Element("secondary-axis"),
                DiskScrub = item.Attribute("disk-scrub") == null ? null : item.Attribute("disk-scrub").Value,
                GraphName = ChartConstants.OverViewGraph,
                GraphType = item.Attribute("graph-type") == null ? string.Empty : item.Attribute("graph-type").Value,
                CounterOrder = item.Element("counter-order") == null ? null : this.ProcessCountersOrder(item.Element("counter-order").Attributes()),
                CriticalCounter = item.Attribute("critical-counter") == null ? string.Empty : item.Attribute("critical-counter").Value,
                StorageFileSuffixInUse = this.storageFileSuffixInUse,
                LogoImagePath = ChartConstants.LogoImagePath,
                IsAnalysis = ChartConstants.IsAnalysisCharts
            };
            return overViewGraph;
        }

        /// <summary>
        /// Method to extract counterOrder which has comma seperated strings
        /// </summary>
        /// <param name="trendAttribute">The family of attributes that comes with each trend or graph</param>
        /// <returns>An array of strings which indicates counter order</returns>
        private IList<string> ProcessCountersOrder(IEnumerable<XAttribute> trendAttribute)
        {
            // Only the last attribute on the counter-order element survives, because each pass
            // replaces the list; for example a="x,y" b="z" gives just ["z"]. Values are split on
            // commas without trimming, and no attributes gives an empty list.
            List<string> counterOrderArray = new List<string>();
            foreach (XAttribute item in trendAttribute)
            {
                string[] result = item.Value.Split(',');
                counterOrderArray = result.ToList();
            }
            
            return counterOrderArray;
        }

        /// <summary>
        /// Method to extract secondary value axis title
        /// </summary>
        /// <param name="secondary">The family of attributes that comes with secondary value axis</param>
        /// <returns>Secondary value axis title string</returns>
        public string GetSecondaryValueAxisTitle(IEnumerable<XAttribute> secondary)
        {
            // Returns the first attribute whose local name is title, whatever its namespace; with
            // none, an empty string.
            foreach (XAttribute item in secondary)
            {
                if (item.Name.LocalName.Equals("title"))
                {
                    return item.Value;
                }
            }

            return string.Empty;
        }
    }
}
