/*
 * Sends NLog output for the ConsoleBase logger to a memory target, calls the unhandled-exception
 * handler directly, and expects an Error line carrying the exception message.
 */
using System;
using System.Linq;
using GaldaLor.Framework.BaseLibraries;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace GaldaLor.Tests.Framework
{
    public class ConsoleBaseTests
    {
        [Fact]
        public void LogsAnUnhandledExceptionThroughItsLogger()
        {
            var memory = new MemoryTarget { Layout = "${logger}|${level}|${exception}" };
            var config = new LoggingConfiguration();
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, memory, typeof(ConsoleBase).FullName);
            // This replaces the process-wide NLog configuration, not just this test's.
            LogManager.Configuration = config;

            var console = new ConsoleBase();
            console.CurrentDomain_UnhandledException(this, new UnhandledExceptionEventArgs(new InvalidOperationException("boom"), false));

            Assert.Contains(memory.Logs.ToArray(), line => line.StartsWith(typeof(ConsoleBase).FullName + "|Error|") && line.Contains("boom"));
        }
    }
}
