/*
 * Reads and writes a DWORD flag named DelayOnStart under the service's registry key in
 * LocalMachine. The constructor resolves the key path from a product name through
 * RegistryServiceKeyPath.Get. Both accessors do nothing, or return false, when the key is absent.
 */
using Microsoft.Win32;
using Gigabyte.WinRegistry;

namespace OcButtonService.Utilities
{
    internal class ServicePreferences
    {
        private const string REG_SUBKEY_DEFAULT_ROOT_FOLDER = "OcButtonService";
        private const string REG_VALUE_NAME_DELAY_ON_START = "DelayOnStart";
        private RegistryKeyHandle m_registryKeyManager = null;

        public ServicePreferences()
        {
            this.InitObjects(ServicePreferences.REG_SUBKEY_DEFAULT_ROOT_FOLDER);
        }

        public string ProductName { get; protected set; }

        public RegistryHive BaseKey { get; protected set; }

        public string Subkey { get; protected set; }

        /// <summary>
        /// Writes 1 for enabled and 0 for disabled. The subkey must already exist, because this
        /// method never creates it.
        /// </summary>
        public void EnableDelayOnStart(bool bEnableDelay)
        {
            uint valueData = 0;

            if (this.m_registryKeyManager == null)
            {
                return;
            }

            if (!this.m_registryKeyManager.IsSubkeyExist(this.BaseKey, this.Subkey))
            {
                return;
            }

            if(bEnableDelay)
            {
                valueData = 1;
            }
            else
            {
                valueData = 0;
            }

            this.m_registryKeyManager.WriteDwordValue(
                BaseKey, Subkey,    // Key path.
                ServicePreferences.REG_VALUE_NAME_DELAY_ON_START,          // Value name.
                valueData           // Value data.
                );
        }

        public bool IsEnableDelayOnStart()
        {
            bool bRet = false;
            uint valueData = 0;

            if (this.m_registryKeyManager == null)
            {
                return bRet;
            }

            if (!this.m_registryKeyManager.IsSubkeyExist(this.BaseKey, this.Subkey))
            {
                return bRet;
            }

            // A missing value name reads as disabled.
            if (!this.m_registryKeyManager.IsValueNameExist(this.BaseKey, this.Subkey, ServicePreferences.REG_VALUE_NAME_DELAY_ON_START))
            {
                return bRet;
            }

            this.m_registryKeyManager.ReadDwordValue(
                BaseKey, Subkey,                                      // Key path.
                ServicePreferences.REG_VALUE_NAME_DELAY_ON_START,     // Value name.
                out valueData                                         // Value data.
                );
            
            // Only a stored value of exactly 1 counts as enabled; 2, for example, reads as false.
            bRet = (valueData == 1) ? true : false;

            return bRet;
        }

        private void InitObjects(string productName)
        {
            try
            {
                if(m_registryKeyManager == null)
                {
                    m_registryKeyManager = new RegistryKeyHandle();
                }
                this.BaseKey = RegistryHive.LocalMachine;

                this.ProductName = productName;
                string Subkey = null;

                // This local Subkey shadows the property of the same name and is copied into it on
                // the next line.
                RegistryServiceKeyPath.Get(productName, out Subkey);
                this.Subkey = Subkey;

                if(!m_registryKeyManager.IsSubkeyExist(this.BaseKey, Subkey))
                {
                    return;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
