/*
 * Sends application messages through NLog to two log files. SetUpLoggingConfiguration stores both
 * paths and builds one file target and one rule per path, each named after the file name without
 * its extension. Debug and Exception write only to the process log. Info echoes to the console
 * when enabled and writes to both logs. Setup must run first: the logging methods find their
 * loggers by names derived from the stored paths, and those paths start empty.
 */
namespace GaldaLor.ALBENO.Charting.Logger
{
    using System;
    using System.IO;
    using NLog;
    using NLog.Targets;
    using NLog.Config;

    public static class AppLogger
    {
        static string ConsoleLogPath = string.Empty;
        static string ProcessLogPath = string.Empty;
        static bool WriteToConsole = false;

        public static void SetUpLoggingConfiguration(string consoleLogPath, string processLogPath, bool writeToConsole)
        {
            LoggingConfiguration config = new LoggingConfiguration();
            ConsoleLogPath = consoleLogPath;
            ProcessLogPath = processLogPath;
            WriteToConsole = writeToConsole;

            AddTargetForEachLogFile(consoleLogPath, config, LogLevel.Info); 
            AddTargetForEachLogFile(processLogPath, config, LogLevel.Debug);

            // Activate the configuration
            LogManager.Configuration = config;
        }

        private static void AddTargetForEachLogFile(string fileName, LoggingConfiguration config, LogLevel level)
        {
            var name = GetSourceName(fileName);
            var fileTarget = new FileTarget { FileName = fileName, Layout = "${date:format=ddd, dd-MMM-yy HH.mm.ss K}|${level}|${callsite:fileName=true:includeSourcePath=false} - ${message}${newline}${exception}${stacktrace:format=DetailedFlat}" };
            config.AddTarget(name, fileTarget);
            // The rule matches only loggers whose name equals this base name, at the given level
            // or above. For example, "logs/run.txt" becomes "run". If both paths share a base
            // name, both rules match the same loggers.
            var rule = new LoggingRule(name, level, fileTarget);
            config.LoggingRules.Add(rule); 
        }

        public static void Debug(string message)
        {
            Logger logger = LogManager.GetLogger(GetSourceName(ProcessLogPath));
            logger.Debug(message);
        }

        public static void Info(string message)
        {
            if (WriteToConsole)
                Console.WriteLine(message);
            
            Logger logger = LogManager.GetLogger(GetSourceName(ConsoleLogPath));
            logger.Info(message);

            // A second logger call is needed because each rule matches only its own file's logger
            // name.
            logger = LogManager.GetLogger(GetSourceName(ProcessLogPath));
            logger.Info(message);
        }

        public static void Exception(System.Exception ex)
        {
            Logger logger = LogManager.GetLogger(GetSourceName(ProcessLogPath));
            logger.Error(ex);
        }

        private static string GetSourceName(string filename)
        {
            return System.IO.Path.GetFileNameWithoutExtension(filename);
        }
    }
}
