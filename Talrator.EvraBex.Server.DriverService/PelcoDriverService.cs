using System.ServiceProcess;
using System.Threading;
using Talrator.EvraBex.Common.Utilities;
using log4net;
using System;
using Talrator.EvraBex.Server.SDKDriver;
using System.Reflection;

namespace Talrator.EvraBex.Server.DriverService
{
  /// <summary>
  /// Service wrapper that retries driver startup in the background so the service control manager
  /// is not kept waiting.
  /// </summary>
  public class PelcoDriverService : ServiceBase
  {
    #region Fields

    public static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private PelcoDriverServiceHelper _serviceProcess;
    public Thread _startThread;

    #endregion

    #region PelcoDriverService

    public PelcoDriverService()
    {
      InitializeComponent();

      this.ServiceName = Constants.SERVICE_NAME;
      _serviceProcess = new PelcoDriverServiceHelper(Logger, false);
    }
    #endregion

    #region OnStart

    protected override void OnStart(string[] args)
    {
      Logger.Debug("Starting PelcoDriverService Service");

      // Startup runs on its own thread because OnStart must return quickly; a blocking retry loop
      // here would make service start time out.
      _startThread = new Thread(StartProcess);
      _startThread.Name = "Pelco Driver Start Thread";
      _startThread.Start();
    }

    private void StartProcess()
    {
      try
      {
        // Retries every 5 seconds until Start reports success, with no limit on attempts.
        while (!_serviceProcess.Start())
        {
          Thread.Sleep(5000);
        }
      }
      catch (ThreadAbortException)
      {
        Logger.Debug("Stopping Init Process");
      }
      catch (Exception e)
      {
        // Any other exception ends the retry loop for good; the service stays running without a
        // started driver.
        Logger.ErrorFormat("Start Process Exception: {0}", e.ToString());
      }
    }

    #endregion

    #region OnStop

    protected override void OnStop()
    {
      Logger.Debug("Stopping PelcoDriverService Service");
      // The start thread is ended first, so a retry loop still waiting cannot call Start again
      // after Stop.
      if (_startThread != null && _startThread.IsAlive)
      {
        _startThread.Abort();
        _startThread.Join();
      }
      _serviceProcess.Stop();
    }

    #endregion

    #region Dispose

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null)) 
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    #region System Generated

    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      ServiceName = "PelcoDriverService";
    }

    #endregion
  }
}
