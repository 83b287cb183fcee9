/*
 * Describes how the service is registered with Windows: it runs under LocalSystem, starts
 * automatically, and takes its name and description from CISystemService. Windows restarts it
 * after failures. Both installers are added to Installers, and RunInstaller(true) lets the
 * installation tools find this class and run them.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Verifide.ServiceUtils;

namespace CI.CISystem
{
    [RunInstaller(true)]
    public class CISystemServiceInstaller : Installer 
    {
 	    private System.ServiceProcess.ServiceProcessInstaller processInstaller;
		private Verifide.ServiceUtils.ServiceInstallerEx serviceInstaller;
		private System.ComponentModel.IContainer components = null;

        public CISystemServiceInstaller()
        {
            InitializeComponent();
            processInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            processInstaller.Account = ServiceAccount.LocalSystem;
            
            serviceInstaller = new Verifide.ServiceUtils.ServiceInstallerEx();
            serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            serviceInstaller.ServiceName = CISystemService.serviceName;
            serviceInstaller.Description = CISystemService.serviceDescription;

            // The failure count resets after 4 days, which is 345600 seconds, so the restart
            // actions apply again from the first one.
            serviceInstaller.FailCountResetTime = (int) TimeSpan.FromDays(4).TotalSeconds;
            // Three restart actions are applied in list order, with delays of 60000, 60000 and
            // 180000, that is one, one and three minutes in milliseconds.
            serviceInstaller.FailureActions.Add(new FailureAction(RecoverAction.Restart, 1000*60*1));
            serviceInstaller.FailureActions.Add(new FailureAction(RecoverAction.Restart, 1000 * 60 * 1));
            serviceInstaller.FailureActions.Add(new FailureAction(RecoverAction.Restart, 1000 * 60 * 3));

            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
            
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
