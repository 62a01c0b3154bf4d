/*
 * Reads processor facts in two ways: from WMI, and through GBFunc2 calls into an imported native
 * library that fill ANSI string buffers. The constructor runs only the WMI query. It keeps the
 * vendor as the Name text, discards the signature and core counts it receives, and sets CpuPort
 * and CodeName to empty strings. The native path makes four GBFunc2 calls in a fixed order, and
 * the second of them passes in the current CpuPort. Both readers return results through out
 * parameters that are set to defaults first.
 */
namespace OcButtonService.Processor
{
    using System;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;

    /// <summary>
    /// A class helps us to get processor informations.
    /// </summary>
    internal class ProcessorSummary
    {
        /// <summary>
        /// Capacity of each StringBuilder handed to GBFunc2 as a buffer the native code writes
        /// into.
        /// </summary>
        private const int VAL_MAX_BUFFER_SIZE = 256;
        private static class NativeMethods
        {
            /// <summary>
            /// Both imports bind to this library, which is located and loaded when one of them is
            /// first called.
            /// </summary>
            public const string ModuleName = "MFCCPU.dll";

            [DllImport(NativeMethods.ModuleName, EntryPoint = "GBFunc", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr GBFunc(
                uint Var1,
                uint Var2,
                StringBuilder Param1,
                byte Param2);

            /// <summary>
            /// Both builders are marshalled as ANSI char pointers, so text the native code writes
            /// into them becomes their content after the call.
            /// </summary>
            [DllImport(NativeMethods.ModuleName, EntryPoint = "GBFunc2", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int GBFunc2(
                int Var1,
                int Var2,
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder Param1,
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder Param2);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessorSummary"/> class.
        /// </summary>
        public ProcessorSummary()
        {
            ProcessorVendors nProcessorVendor;
            uint nProcessorSignature;
            int nNumberOfCores;
            int nNumberOfLogicalProcessors;
            // Only the vendor is used below; the signature and the two counts are dropped.
            RetrieveManuature4Wmi(out nProcessorVendor, out nProcessorSignature, out nNumberOfCores, out nNumberOfLogicalProcessors);

            this.CpuPort = string.Empty;
            // Name holds the enum member name, so it reads "Intel" or "Amd".
            this.Name = nProcessorVendor.ToString();
            this.CodeName = string.Empty;
        }

        /// <summary>
        /// Gets cpu port.
        /// </summary>
        public string CpuPort { get; protected set; }

        /// <summary>
        /// Gets and sets processor name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets and sets code name.
        /// </summary>
        public string CodeName { get; set; }

        private void RetrieveManuature4NativeMethods(out string pPort, out string pVendor, out string pCodeName)
        {
            pPort = string.Empty;
            pVendor = string.Empty;
            pCodeName = string.Empty;

            StringBuilder szPort = new StringBuilder(VAL_MAX_BUFFER_SIZE);
            StringBuilder szVendor = new StringBuilder(VAL_MAX_BUFFER_SIZE);

            NativeMethods.GBFunc2(-1, 0, szPort, szVendor);
            // The port text is taken from the second buffer, not from the one named szPort.
            pPort = szVendor.ToString();

            // Buffers are cleared before each later call so text left from one call does not
            // appear in front of the next result.
            szPort.Clear();
            // This call receives CpuPort as input, and whatever it writes back is ignored.
            szPort.Append(CpuPort);
            szVendor.Clear();
            NativeMethods.GBFunc2(0, 0, szPort, szVendor);

            szPort.Clear();
            szVendor.Clear();
            NativeMethods.GBFunc2(2, 0, szPort, szVendor);
            pCodeName = szVendor.ToString();

            szPort.Clear();
            szVendor.Clear();
            NativeMethods.GBFunc2(31, 0, szPort, szVendor);
            pVendor = szVendor.ToString();
        }

        public static void RetrieveManuature4Wmi(out ProcessorVendors pProcessorVendor, out uint pProcessorSignature, out int pNumberOfCores, out int pNumberOfLogicalProcessors)
        {
            pProcessorVendor = ProcessorVendors.Intel;
            pProcessorSignature = 0;
            pNumberOfCores = 0;
            pNumberOfLogicalProcessors = 0;

            try
            {
                // Any exception in this block lands in the catch, which restores the defaults set
                // above. Examples include a null property Value, no processor instance so that
                // ProcessorId stays empty, or a ProcessorId shorter than 16 characters.
                ManagementClass w_Processor = new ManagementClass("Win32_Processor");
                ManagementObjectCollection processonObjects = w_Processor.GetInstances();

                string _sProcessorId = string.Empty;
                string _sSignature = string.Empty;
                string _sManufacturer = string.Empty;
                string _sCore = string.Empty;
                string _sLogicProcs = string.Empty;
                int _iResult = 0;

                // Only the first processor instance is read; the loop breaks right after disposing
                // it.
                foreach (ManagementObject _objCpu in processonObjects)
                {
                    _sProcessorId = _objCpu.Properties["ProcessorId"].Value.ToString();
                    _sManufacturer = _objCpu.Properties["Manufacturer"].Value.ToString();
                    _sCore = _objCpu.Properties["NumberOfCores"].Value.ToString();
                    _sLogicProcs = _objCpu.Properties["NumberOfLogicalProcessors"].Value.ToString();
                    _objCpu.Dispose();

                    break;
                }
                processonObjects.Dispose();
                w_Processor.Dispose();

                // Characters 8 to 15 of ProcessorId are read as hex. For "BFEBFBFF000906EA" this
                // gives "0x000906EA", which Convert.ToUInt32 turns into 591594.
                _sSignature = "0x" + _sProcessorId.Substring(8, 8);
                pProcessorSignature = System.Convert.ToUInt32(_sSignature, 16);
                // This is a case-sensitive exact match, so any other manufacturer string,
                // including an empty one, is reported as Amd.
                if (string.Compare("GenuineIntel", _sManufacturer) == 0)
                {
                    pProcessorVendor = ProcessorVendors.Intel;
                }
                else
                {
                    pProcessorVendor = ProcessorVendors.Amd;
                }

                // A count that does not parse keeps its default of 0.
                if (int.TryParse(_sCore, out _iResult))
                {
                    pNumberOfCores = _iResult;
                }

                if (int.TryParse(_sLogicProcs, out _iResult))
                {
                    pNumberOfLogicalProcessors = _iResult;
                }
            }
            catch
            {
                pProcessorVendor = ProcessorVendors.Intel;
                pProcessorSignature = 0;
                pNumberOfCores = 0;
                pNumberOfLogicalProcessors = 0;
            }
        }
    }
}
