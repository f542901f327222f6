using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;

namespace Talrator.EvraBex.Common.Utilities
{
    public static class Logger
    {
        /// <summary>
        /// Configures log4net from log4net.config in the current directory (the program sets it to
        /// its own folder first) and returns the driver's logger.
        /// </summary>
        public static ILog Create()
        {
            XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetCallingAssembly()), new FileInfo("log4net.config"));
            return LogManager.GetLogger(Assembly.GetCallingAssembly(), Constants.SERVICE_NAME);
        }
    }
}
