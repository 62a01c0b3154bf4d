/*
 * Process entry point: hands one OcButtonService instance to ServiceBase.Run, which blocks while
 * the Service Control Manager drives it.
 */
using System.ServiceProcess;

namespace OcButtonService
{
    static class Program
    {
        /// <summary>
        /// 主進入點。
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] { new OcButtonService() };

            ServiceBase.Run(ServicesToRun);
        }
    }
}
