/*
 * Starts the process as a Windows service by passing one SolraNix instance to ServiceBase.Run.
 */
using PelvoNo;

using System.Collections.Concurrent;
using System.ServiceProcess;
using System.Configuration.Install;

using log4net;

namespace Helpers
{
    static class ServiceStarter
    {
        static void Main()
        {
            // Run the service instead of installing it if invoked w/o parameters
            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] { new SolraNix.SolraNix() };
            // Blocks until the service stops and expects to be launched by the service control
            // manager.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
