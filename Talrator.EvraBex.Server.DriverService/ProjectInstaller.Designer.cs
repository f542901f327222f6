using Talrator.EvraBex.Common.Utilities;

namespace Talrator.EvraBex.Server.DriverService
{
  [System.ComponentModel.RunInstaller(true)]
  public class ProjectInstaller : System.Configuration.Install.Installer
  {
    #region Fields

    private System.ComponentModel.IContainer components;

    private System.ServiceProcess.ServiceProcessInstaller PelcoDriverServiceProcessInstaller;
    private System.ServiceProcess.ServiceInstaller PelcoDriverServiceInstaller;

    #endregion

    #region ProjectInstaller

    public ProjectInstaller()
    {
      InitializeComponent();

      PelcoDriverServiceInstaller.ServiceName = Constants.SERVICE_NAME;
      PelcoDriverServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
      PelcoDriverServiceInstaller.DelayedAutoStart = true;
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

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.PelcoDriverServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
      this.PelcoDriverServiceInstaller = new System.ServiceProcess.ServiceInstaller();
      // 
      // PelcoDriverServiceProcessInstaller
      // 
      this.PelcoDriverServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
      this.PelcoDriverServiceProcessInstaller.Password = null;
      this.PelcoDriverServiceProcessInstaller.Username = null;
      // 
      // PelcoDriverServiceInstaller
      // 
      this.PelcoDriverServiceInstaller.Description = "VideoXpert JCI-P2000 Integration Driver Service";
      this.PelcoDriverServiceInstaller.DisplayName = "VideoXpert JCI-P2000 Integration Driver";
      this.PelcoDriverServiceInstaller.ServiceName = Constants.SERVICE_NAME;
      this.PelcoDriverServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
      // 
      // ProjectInstaller
      // 
      this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.PelcoDriverServiceProcessInstaller,
            this.PelcoDriverServiceInstaller});

    }

    #endregion
  }
}
