#region Using directives

using System.Xml.Linq;

#endregion Using directives

namespace GaldaLor.ALBENO.Charting.Grapher.Interface
{
    /// <summary>
    /// Picks the drawing style a generator uses for its series.
    /// </summary>
    public enum ChartDrawType
    {
#pragma warning disable 1591
        Line,
        AeaStacked
#pragma warning restore 1591
    }

    /// <summary>
    /// Contract every graph generator implements. It carries the chart settings, and DrawGraph
    /// produces the chart from them.
    /// </summary>
    public interface Graphable
    {
        #region Properties

        /// <summary>
        /// Gets or sets the title of the graph
        /// </summary>
        string Title {get; set;}

        /// <summary>
        /// Gets or sets the axis titles of the graph
        /// </summary>
        string AxisTitle {get; set;}

        /// <summary>
        /// Gets or sets the value of the maximum number of series points
        /// </summary>
        string MaxSeries {get; set;}
        
        /// <summary>
        /// Gets or sets the list of series to remove
        /// </summary>
        string RemoveSeries {get; set;}
        
        /// <summary>
        /// Gets or sets the property to group by
        /// </summary>
        string GroupBy {get; set;}
        
        /// <summary>
        /// Gets or sets the type of graph
        /// </summary>
        string GraphType { get; set; }

        /// <summary>
        /// Gets or sets the primary counter attribute
        /// </summary>
        XElement PrimaryCounterDetails { get; set; }

        /// <summary>
        /// Gets or sets the secondary counter attribute
        /// </summary>
        XElement SecondaryCounterDetails { get; set; }

        /// <summary>
        /// Gets or sets the trends to show
        /// </summary>
        XElement TrendInfo { get; set; }

        /// <summary>
        /// Gets or sets any further information needed about the chart type to draw
        /// </summary>
        ChartDrawType ChartTypeToDraw { get; set; }

        /// <summary>
        /// Gets or sets the show / hide disk scrub variable
        /// </summary>
        string DiskScrub { get; set; }

        /// <summary>
        /// Gets or sets the grapher plugin name
        /// </summary>
        string GraphName { get; set; }

        /// <summary>
        /// Gets or sets whether the graph is analysis graph
        /// </summary>
        bool IsAnalysis { get; set; }

        /// <summary>
        /// Gets or sets the logo image path
        /// </summary>
        string LogoImagePath { get; set; }

        /// <summary>
        /// Gets or sets if graphs has any storage file suffix 
        /// </summary>
        bool StorageFileSuffixInUse { get; set; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Generates the graph
        /// </summary>
        void DrawGraph();

        #endregion Methods
    }
}
