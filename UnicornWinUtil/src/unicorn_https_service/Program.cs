/*
 * Runs UnicornHttpsService under the Windows service control manager until it stops.
 */
using System.ServiceProcess;

namespace unicorn_https_service
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new UnicornHttpsService());
        }
    }
}
