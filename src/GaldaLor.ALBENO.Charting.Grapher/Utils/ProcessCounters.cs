#region Using directives

using GaldaLor.ALBENO.Charting.Grapher.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

#endregion Using directives

namespace GaldaLor.ALBENO.Charting.Grapher.Utils
{
    public static class ProcessCounters
    {
        #region Public Methods

        /// <summary>
        /// Process the Graph counter node
        /// </summary>
        /// <param name="counterNode">The parent counter node</param>
        /// <param name="secondaryCounterNode">Xml Node containing the counters for the secondary axis</param>
        public static List<GraphCounters> ProcessGraphCounters(XElement counterNode, XElement secondaryCounterNode)
        {
            List<string> secondaryCounters = GetSecondaryCounterNames(secondaryCounterNode);

            Dictionary<string, List<GraphCounters>> sheets = new Dictionary<string, List<GraphCounters>>();
            foreach (XAttribute node in counterNode.Attributes())
            {
                // The sheet key is every colon-separated piece of the attribute's name, as written
                // before the "=", except the last. A name with no colon gives an empty join, so
                // that counter goes to the sheet "__".
                var graphData = node.ToString().Split('=')[0].Split(':');
                var sheetName = string.Format("__{0}", string.Join(":", graphData.Take(graphData.Length - 1)));
                if (!sheets.ContainsKey(sheetName))
                    sheets[sheetName] = new List<GraphCounters>();

                // Each attribute becomes one series. The local name is the series name and the
                // attribute value is its title.
                sheets[sheetName].Add(
                    new GraphCounters
                    {
                        Title = node.Value,
                        SheetName = sheetName,
                        SeriesName = node.Name.LocalName,
                        IsSecondaryAxisCounter = CheckIfSecondaryCounter(secondaryCounters, string.Format("{0}:{1}", string.Join(":", graphData.Take(graphData.Length - 1)), node.Name.LocalName)),
                        NormalizeToZero = false
                    });
            }

            List<GraphCounters> processedCounters = new List<GraphCounters>();
            // Series are sorted by name within each sheet only. The sheets are then appended one
            // after another, so series from different sheets are never interleaved.
            foreach (string property in sheets.Keys)
            {
                processedCounters.AddRange(sheets[property].OrderBy(x => x.SeriesName).ToList());
            }

            return processedCounters;
        }

        /// <summary>
        /// Check if the given counter belongs to the secondary counter node. This will be used to assign the counter to primary or secondary axis
        /// </summary>
        /// <param name="secondaryCounters">List containing the name of all the secondary counters</param>
        /// <param name="counterName">Name of the counter to be assigned to the Axis</param>
        /// <returns>Returns true if the counter belongs to the secondary counter node</returns>
        private static bool CheckIfSecondaryCounter(List<string> secondaryCounters, string counterName)
        {
            // A null list means no secondary node or attribute was given, so every counter stays
            // on the primary axis.
            if (secondaryCounters == null)
                return false;

            if (secondaryCounters.Contains(counterName))
                return true;

            return false;
        }

        /// <summary>
        /// Extract the secondary counter
        /// </summary>
        /// <param name="secondaryCounterNode">Xml Node containing the counters for the secondary axis</param>
        /// <returns>List containing all the counter names for the secondary axis</returns>
        public static List<string> GetSecondaryCounterNames(XElement secondaryCounterNode)
        {
            // Returns null, not an empty list, when the node or its "counters" attribute is
            // absent. Names are split on commas without trimming, so "a, b" yields " b" with a
            // leading space.
            List<string> secondaryCounters = (secondaryCounterNode != null && secondaryCounterNode.Attribute("counters") != null) ? secondaryCounterNode.Attribute("counters").Value.Split(',').ToList() : null;
            return secondaryCounters;
        }

        #endregion Public Methods
    }
}
