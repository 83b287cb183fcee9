/*
 * The entry point hands a single CISystemService to the service control manager.
 */
using System.ServiceProcess;

namespace CI.CISystem
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase [] { new CISystemService() };
            ServiceBase.Run(ServicesToRun);
        }

    }

}
