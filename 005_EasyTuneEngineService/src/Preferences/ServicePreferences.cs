/*
 * Stores one service setting, whether to delay on start, as a DWORD named DelayOnStart under
 * HKEY_LOCAL_MACHINE. The constructor resolves the service's subkey path from the product name
 * through RegistryServiceKeyPath.Get and keeps it in Subkey; nothing on this path creates that
 * subkey. Both public methods first check that the registry handle and the subkey exist, so with a
 * missing subkey a write does nothing and a read returns false.
 */
namespace EasyTuneEngineService.Preferences
{
    using Microsoft.Win32;
    using Gigabyte.WinRegistry;

    internal class ServicePreferences
    {
        // Fields
        // For delay on start
        private const string REG_SUBKEY_DEFAULT_ROOT_FOLDER = "EasyTuneEngineService";
        private const string REG_VALUE_NAME_DELAY_ON_START = "DelayOnStart";

        // Properties
        public string ProductName { get; protected set; }
        public RegistryHive BaseKey { get; protected set; }
        /// <summary>
        /// Filled by InitObjects; it may name a subkey that does not exist, which each public
        /// method checks again.
        /// </summary>
        public string Subkey { get; protected set; }

        // Objects
        // control registry
        private RegistryKeyHandle m_registryKeyManager = null;

        // Public methods
        public ServicePreferences()
        {
            // Exceptions from the registry handle or the path lookup are rethrown, so they surface
            // from this constructor.
            this.InitObjects(REG_SUBKEY_DEFAULT_ROOT_FOLDER);
        }

        // Enable delay on start
        public void EnableDelayOnStart(bool bEnableDelay)
        {
            uint regValue = 0;

            if (this.m_registryKeyManager == null) { return; }
            // The value is only written when the subkey already exists.
            if (!this.m_registryKeyManager.IsSubkeyExist(this.BaseKey, this.Subkey)) { return; }

            // True is stored as 1 and false as 0.
            if (bEnableDelay)
            {
                regValue = 1;
            }
            else
            {
                regValue = 0;
            }
            this.m_registryKeyManager.WriteDwordValue(
                this.BaseKey, this.Subkey,
                REG_VALUE_NAME_DELAY_ON_START, regValue);
        }

        public bool IsEnableDelayOnStart()
        {
            bool blnEnableDelay = false;
            uint regValue = 0;

            if (this.m_registryKeyManager == null) { return blnEnableDelay; }
            if (!this.m_registryKeyManager.IsSubkeyExist(this.BaseKey, this.Subkey)) { return blnEnableDelay; }
            // A missing value counts as disabled, just like a missing subkey.
            if (!this.m_registryKeyManager.IsValueNameExist(this.BaseKey, this.Subkey,
                REG_VALUE_NAME_DELAY_ON_START)) { return blnEnableDelay; }

            this.m_registryKeyManager.ReadDwordValue(
                this.BaseKey, this.Subkey,
                REG_VALUE_NAME_DELAY_ON_START,
                out regValue);
            // Only exactly 1 means enabled, so a stored 2 reads as false.
            blnEnableDelay = (regValue == 1);

            return blnEnableDelay;
        }

        // Private methods
        private void InitObjects(
            string productName)
        {
            try
            {
                // The handle is created only once, even if this method runs again.
                if (this.m_registryKeyManager == null)
                {
                    this.m_registryKeyManager = new RegistryKeyHandle();
                }

                // Save info
                this.BaseKey = RegistryHive.LocalMachine;
                this.ProductName = productName;

                // Get preferences subkey path
                string serviceSubkeyPath = null;
                RegistryServiceKeyPath.Get(productName, out serviceSubkeyPath);
                this.Subkey = serviceSubkeyPath;

                // Check service subkey exist
                if (!this.m_registryKeyManager.IsSubkeyExist(this.BaseKey, serviceSubkeyPath))
                {
                    // A missing subkey only ends the method early; BaseKey, ProductName and Subkey
                    // are already set by then.
                    return;
                }
            }
            catch
            {
                throw;
            }
        }

        private void InitObjectsBak(
            string productName)
        {
            try
            {
                if (this.m_registryKeyManager == null)
                {
                    this.m_registryKeyManager = new RegistryKeyHandle();
                }

                // Save info
                this.BaseKey = RegistryHive.LocalMachine;
                this.ProductName = productName;

                // Get preferences subkey path
                string rootSubkeyPath = null;
                string preferencesSubkeyPath = null;
                RegistryGigabyteKeyPath.Get(
                    productName,
                    true,
                    out rootSubkeyPath,
                    out preferencesSubkeyPath);
                this.Subkey = preferencesSubkeyPath;

                // Check root subkey exist
                if (!this.m_registryKeyManager.IsSubkeyExist(this.BaseKey, rootSubkeyPath))
                {
                    this.m_registryKeyManager.CreateSubKey(this.BaseKey, rootSubkeyPath);
                }
                // Check preferences subkey exist
                if (!this.m_registryKeyManager.IsSubkeyExist(this.BaseKey, preferencesSubkeyPath))
                {
                    this.m_registryKeyManager.CreateSubKey(this.BaseKey, preferencesSubkeyPath);
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
