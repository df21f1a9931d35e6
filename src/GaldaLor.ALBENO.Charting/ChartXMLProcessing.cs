namespace GaldaLor.ALBENO.Charting
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;
    using GaldaLor.ALBENO.Charting.ChartsEntity;
    using GaldaLor.ALBENO.Charting.Drawer;
    using GaldaLor.ALBENO.Charting.Drawer.Interface;
    using GaldaLor.ALBENO.Charting.Factory;
    using GaldaLor.ALBENO.Charting.Grapher.Interface;
    using GaldaLor.ALBENO.Charting.Logger;
    using GaldaLor.ALBENO.Charting.Utilities;

    /// <summary>
    /// Class which access the Data File and various levels to create the Respective charts.
    /// </summary>
    public class ChartXMLProcessing
    {
        /// <summary>
        /// Contains the list of worksheets to be removed
        /// </summary>
        private string[] removeWorkSheetNames = new[] { ChartConstants.DefaultSheet, ChartConstants.TitleInfo, ChartConstants.GroupBySheetName };

        /// <summary>
        /// Method to Access DataFile and Draw charts based on GraphDetails file present
        /// </summary>
        /// <param name="datafilePath">File which need to analyze and draw charts</param>
        /// <param name="graphDetails">Configuration which decides what chart to be Created based on File</param>
        public void AccessDataFileDrawCharts(string datafilePath, string graphDetails)
        {
            IFileHandler fileHandler = new AsposeFileHandler();
            DataReadable dataReader = new DataReader(fileHandler, datafilePath);
            XElement rootNode = GetALBENOXmlRootNode(graphDetails);

            GraphFactory graphFactory = new GraphFactory(rootNode);
            List<Graphable> graphObjects = graphFactory.GetGraphObjects(dataReader, datafilePath);
            // The factory returns graphers in document order, and each drawn sheet is added at the
            // end, so the chart sheets follow the config's order.
            foreach (Graphable grapher in graphObjects)
            {
                grapher.DrawGraph();
            }

            // Helper sheets are removed only after every grapher has drawn, since drawers may
            // still read the group-by and title-info sheets while charting.
            fileHandler.RemoveWorkSheets(removeWorkSheetNames);
            fileHandler.SaveFile(datafilePath);
        }

        /// <summary>
        /// Constructs Root Node for writing the Charts
        /// </summary>
        /// <param name="graphDetails"> Configuration file from which Root Node will be constructed</param>
        /// <returns></returns>
        private static XElement GetALBENOXmlRootNode(string graphDetails)
        {
            XElement rootNode = null;
            using (StreamReader reader = new StreamReader(graphDetails))
            {
                // Prefixes must be declared before parsing, otherwise XElement.Load rejects
                // prefixed names that the config uses without a declaration.
                string xmlRawStr = NamespaceManager.AddNameSpaceAndLoadXml(reader.ReadToEnd());
                // DTDs are refused and no resolver is set, so the config cannot pull in external
                // entities or expand entity definitions while loading.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlRawStr), settings))
                {
                    rootNode = XElement.Load(xmlReader);
                }
            }

            return rootNode;
        }
    }
}
