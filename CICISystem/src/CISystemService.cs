/*
 * Runs the CI server as a Windows service. On start it starts the shared CISystemCore singleton
 * and then opens a WCF ServiceHost for CISystemWCF. On stop it closes the host and stops the core.
 * The service name is a public static field so the installer registers the same name that
 * ServiceBase runs under.
 */
using System;
using System.ServiceModel;
using System.ComponentModel;
using System.ServiceProcess;

using log4net;

namespace CI.CISystem
{
    public class CISystemService : ServiceBase
    {
        private ServiceHost serviceHost = null;
        public static string serviceName = "CISystem";
        public static string serviceDescription = "easyCIS server";
        private IContainer components = null;

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().Module.Assembly.GetName().Name);

        public CISystemService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // The core is started before the host opens, so it is running before any WCF
                // endpoint accepts calls.
                CISystemCore.Instance.Start();
                
                serviceHost = new ServiceHost(typeof(CISystemWCF) );
                serviceHost.Open();
            }
            catch (Exception ex)
            {
                // The error is logged at fatal level and rethrown, so the service control manager
                // sees the start fail.
                if (log.IsFatalEnabled) log.Fatal("Failed to start service", ex);
                throw ex;
            }
        }

        protected override void OnStop()
        {
            serviceHost.Close();
            CISystemCore.Instance.Stop();
            serviceHost.Abort();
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
            this.ServiceName = serviceName;
        }
    }
}
