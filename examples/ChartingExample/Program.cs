using System;
using GaldaLor.ALBENO.Charting;

namespace ChartingExample
{
    /// <summary>
    /// Draws the charts of a config into a data workbook:
    /// ChartingExample.exe excelPath consoleLogPath processLogPath configXml details logo analysis writeToConsole
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 8)
            {
                Console.WriteLine("Usage: ChartingExample.exe <data.xlsx> <console log> <process log> <config.xml> <details true|false> <logo or \"\"> <analysis true|false> <write to console true|false>");
                return 2;
            }
            Console.WriteLine(ProcessCharts.CreateChart(args[0], args[1], args[2], args[3], bool.Parse(args[4]), args[5], bool.Parse(args[6]), bool.Parse(args[7])));
            return 0;
        }
    }
}
