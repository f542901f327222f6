/*
 * Entry point: points the working directory at the executable's folder, creates the log, then runs
 * the driver interactively until Enter (under a debugger or with "-console") or under the service
 * host.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using log4net;
using Talrator.EvraBex.Common.Utilities;
using System.ServiceProcess;

namespace Talrator.EvraBex.Server.DriverService
{
  static class Program
  {
    #region Fields
    private static ILog Log;
    #endregion

    #region Main

    private static string AssemblyDirectory
    {
      get
      {
        var uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
        return Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
      }
    }

    static void Main(string[] args)
    {
      // Set before the log is created so relative paths resolve beside the executable.
      Environment.CurrentDirectory = AssemblyDirectory;

      Log = Logger.Create();

      Log.Info("\n-------- Starting JCIP2000/Pelco Integration Driver v" + Assembly.GetExecutingAssembly().GetName().Version + "-----------");

      if (Debugger.IsAttached || (args.Length > 0 && args[0] == "-console"))
      {
        PelcoDriverServiceHelper service = new PelcoDriverServiceHelper(Log, true);

        // Called once; a false result is not retried here.
        service.Start();

        Console.WriteLine("Press Enter to exit...");
        Console.ReadLine();

        service.Stop();
      }
      else
      {
        ServiceBase.Run(new PelcoDriverService());
      }
    }

    #endregion
  }
}
