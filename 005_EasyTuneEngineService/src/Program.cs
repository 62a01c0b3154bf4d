/*
 * Entry point that hands a single EasyTuneEngineService instance to ServiceBase.Run, which blocks
 * while the Windows service control manager runs it.
 */
using System.ServiceProcess;

namespace EasyTuneEngineService
{
    internal static class Program
    {
        /// <summary>
        /// Įî┤ĪŁüŹķĶĘ┬ģ
        /// </summary>
        private static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new EasyTuneEngineService() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
