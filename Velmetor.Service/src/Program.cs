/*
 * Hands a single MainClient to the Service Control Manager; ServiceBase.Run blocks until the
 * service stops.
 */
namespace Velmetor.Service
{
    using System;
    using System.ServiceProcess;

    internal static class Program
    {
        [LoaderOptimization(LoaderOptimization.MultiDomainHost)]
        private static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[] { new MainClient() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
