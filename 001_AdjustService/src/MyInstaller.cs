/*
 * Registers the service as gadjservice under LocalSystem with automatic start; Main adds an
 * instance to a TransactedInstaller for the /i and /u switches.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

namespace AdjustService 
{
    [RunInstaller(true)]
    public class MyInstaller : Installer
    {
        public MyInstaller()
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            ServiceInstaller serviceInstaller = new ServiceInstaller();

            processInstaller.Account = ServiceAccount.LocalSystem;
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            serviceInstaller.ServiceName = "gadjservice";
            serviceInstaller.DisplayName = "Contoso AdjService";
            

            // Both are needed: the process installer supplies the account, and the service
            // installer supplies the name and start mode.
            Installers.Add(serviceInstaller);
            Installers.Add(processInstaller);
        }
    }
} // namespace AdjustService
