/*
 * Process entry point for the service executable. It hands one UplinkService to the Service
 * Control Manager, and ServiceBase.Run blocks until that service stops.
 */
using System.ServiceProcess;
using Weltador.Cloud.Uplink.Interface;

namespace Weltador.Cloud.Uplink.Service
{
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
                new UplinkService() 
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
