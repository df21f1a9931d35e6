using System;
using NLog;

namespace GaldaLor.Framework.Logger
{
    /// <summary>
    /// A named logger handed on to NLog; the application's NLog configuration decides where the
    /// messages go.
    /// </summary>
    public class AppLogger
    {
        private NLog.Logger logger;

        public AppLogger(string name)
        {
            logger = LogManager.GetLogger(name);
        }

        public void Debug(string message)
        {
            logger.Debug(message);
        }

        public void Error(Exception exception)
        {
            logger.Error(exception);
        }
    }
}
