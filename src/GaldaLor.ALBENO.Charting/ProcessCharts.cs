namespace GaldaLor.ALBENO.Charting
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;
    using GaldaLor.ALBENO.Charting.ChartsEntity;
    using GaldaLor.ALBENO.Charting.Logger;

    /// <summary>
    /// Driver Class containing Entry Point to start chart Creation.
    /// </summary>
    public class ProcessCharts
    {
        /// <summary>
        /// Method to be used to create chart.
        /// </summary>
        /// <param name="excelPath">ExcelPath which may contain Data to Create Charts.</param>
        /// <param name="consoleLogPath">Path to the Console Log file</param>
        /// <param name="processLogPath">Path to the Process Log file</param>
        /// <param name="xml">Configuration File which Needs to considered while creating charts.The XML should declare namespaces</param>
        /// <param name="details">Parameter to determine whether the charts for overview,detail and trends should be drawn in a single sheet or should the charts be drawn in 3 separate sheets respectively</param>
        /// <param name="logo">Path to the image that needs to be displayed on the chart workbook</param>
        /// <param name="analysis">Parameter to indicate if the charts are drawn for analysis purpose</param>
        /// <param name="writeToConsole">Parameter to determine whether to write logs to console or not</param>
        /// <returns>A status string indicating whether the process successfully drew the charts in the given output bin path.</returns>
        public static string CreateChart(string excelPath,string consoleLogPath, string processLogPath, string xml, bool details, string logo, bool analysis, bool writeToConsole)
        {
            try
            { 
                // These settings are static and read later by the factory, so they must be set
                // before the XML is processed.
                ChartConstants.IsDetailsCharts = details;
                ChartConstants.IsAnalysisCharts = analysis;
                // Logging is configured before any Debug call so that the argument dump below
                // reaches the log files.
                AppLogger.SetUpLoggingConfiguration(consoleLogPath, processLogPath, writeToConsole);

                AppLogger.Debug("Reading Arguments..");
                AppLogger.Debug(string.Format("Excel file to refer : {0}", excelPath));
                AppLogger.Debug(string.Format("Xml file to refer : {0}", xml));
                AppLogger.Debug(string.Format("Details Charts : {0}", details));
                AppLogger.Debug(string.Format("Analysis Charts : {0}", analysis));
                AppLogger.Debug(string.Format("Logo : {0}", logo));

                if (!string.IsNullOrEmpty(logo))
                {
                    // The extension check ignores case and is anchored at the end, so a path with a
                    // trailing space is rejected.
                    Regex regex = new Regex(@"(.*?)\.(jpg|jpeg|png|gif|bmp)$", RegexOptions.IgnoreCase);
                    // A logo that fails the pattern or does not exist is dropped silently rather
                    // than failing the run. An empty logo argument clears the path of an earlier
                    // call.
                    ChartConstants.LogoImagePath = (regex.IsMatch(logo) && File.Exists(logo)) ? logo : string.Empty;
                }   
                else
                    ChartConstants.LogoImagePath = string.Empty;
                
                ChartXMLProcessing processXML = new ChartXMLProcessing();
                processXML.AccessDataFileDrawCharts(excelPath, xml);

                string message = string.Format("Chart generated successfully. Output Path: '{0}'", excelPath);
                AppLogger.Info(message);
                AppLogger.Debug(message);

                return message;
            }
            catch (Exception exception)
            {
                AppLogger.Exception(exception);
                // The exception is logged and then rethrown with its stack trace intact, so
                // callers still see the failure.
                throw;
            }
        }
    }
}
