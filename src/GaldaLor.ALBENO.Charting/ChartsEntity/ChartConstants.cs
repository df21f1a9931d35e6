namespace GaldaLor.ALBENO.Charting.ChartsEntity
{
    using System.Collections.Generic;

    /// <summary>
    /// Includes chart constants such as overview-graph, detail-graph, trend-graph, etc
    /// </summary>
    public class ChartConstants
    {
        /// <summary>
        /// Gets or sets the value of logo path.
        /// </summary>
        public static string LogoImagePath = string.Empty;

        /// <summary>
        /// Decides whether the chart run is for characteristics or not
        /// </summary>
        public static bool IsAnalysisCharts = false;

        /// <summary>
        /// Determines whether the details sheets should be generated or not.
        /// </summary>
        public static bool IsDetailsCharts = false;

        /// <summary>
        /// Determines whether the logs should be printed in the Console or not
        /// </summary>
        public static bool IsWriteToConsole = true;

        /// <summary>
        /// Path of the Console Log file
        /// </summary>
        public static string ConsoleLogPath = string.Empty;

        /// <summary>
        /// Path of the Process Log file
        /// </summary>
        public static string ProcessLogPath = string.Empty;

        /// <summary>
        /// Contains string value of "overview-graph"
        /// </summary>
        public const string OverViewGraph = "overview-graph";

        /// <summary>
        /// Contains string value of "detail-graph"
        /// </summary>
        public const string DetailGraph = "detail-graph";

        /// <summary>
        /// Contains string value of "trend-graph"
        /// </summary>
        public const string TrendGraph = "trend-graph";
        
        /// <summary>
        /// Represents the name of the group by worksheet
        /// </summary>
        public const string GroupBySheetName = "__group_info";

        /// <summary>
        /// Represents the name of the title info worksheet
        /// </summary>
        public const string TitleInfo = "__title_info";

        /// <summary>
        /// Represents the name of the default added sheet by Aspose
        /// </summary>
        public const string DefaultSheet = "Default_Sheet";

        /// <summary>
        /// Represents the list which contains all the workbook sheets
        /// </summary>
        public static List<string> WorkSheetNameAssigned;
    }
}
