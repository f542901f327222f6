using System;
using log4net;

namespace Talrator.EvraBex.Common.Utilities
{
    /// <summary>
    /// LogHelper writing to a log4net logger, and to the console as well when asked (console mode).
    /// </summary>
    public class LogHelperLog4Net : LogHelper
    {
        private ILog _log;
        private bool _logToConsole;

        public LogHelperLog4Net(ILog log, bool logToConsole)
        {
            _log = log;
            _logToConsole = logToConsole;
        }

        protected override void Write(LogLevel level, string message)
        {
            switch (level)
            {
                case LogLevel.Diagnostic: _log.Debug(message); break;
                case LogLevel.Info: _log.Info(message); break;
                case LogLevel.Warning: _log.Warn(message); break;
                default: _log.Error(message); break;
            }
            if (_logToConsole)
            {
                Console.WriteLine("{0:HH:mm:ss.fff} {1}: {2}", DateTime.Now, level, message);
            }
        }

        /// <summary>
        /// Writes out what the appenders still hold. The logger stays usable, since the service
        /// calls Start again after a failed start has stopped everything.
        /// </summary>
        public void StopLogging()
        {
            LogManager.Flush(5000);
        }
    }
}
