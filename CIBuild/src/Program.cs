using System.ServiceProcess;
using System.Configuration.Install;

namespace CI.Build
{
    /// <summary>
    /// The build server runs only as a Windows service.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new BuildServerService() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
