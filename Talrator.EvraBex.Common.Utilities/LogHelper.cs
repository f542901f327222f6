using System;

namespace Talrator.EvraBex.Common.Utilities
{
    /// <summary>
    /// Logging front used by every part. Messages are composite format strings; a message with no
    /// arguments is written as it is.
    /// </summary>
    public abstract class LogHelper
    {
        public void LogDiagnostic(string format, params object[] args)
        {
            Write(LogLevel.Diagnostic, Format(format, args));
        }

        public void LogInfo(string format, params object[] args)
        {
            Write(LogLevel.Info, Format(format, args));
        }

        public void LogWarning(string format, params object[] args)
        {
            Write(LogLevel.Warning, Format(format, args));
        }

        public void LogError(string format, params object[] args)
        {
            Write(LogLevel.Error, Format(format, args));
        }

        protected enum LogLevel { Diagnostic, Info, Warning, Error };

        protected abstract void Write(LogLevel level, string message);

        private static string Format(string format, object[] args)
        {
            return (args == null || args.Length == 0) ? format : String.Format(format, args);
        }
    }
}
