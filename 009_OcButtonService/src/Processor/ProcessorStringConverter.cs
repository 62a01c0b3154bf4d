namespace OcButtonService.Processor
{
    using System;

    /// <summary>
    /// A class that converts string value to processor codename or something else.
    /// </summary>
    internal static class ProcessorStringConverter
    {
        /// <summary>
        /// Convert to processor vendor.
        /// </summary>
        /// <param name="sourceText">Vendor text.</param>
        /// <returns>Processor vendor.</returns>
        public static ProcessorVendors ToVendor(string sourceText)
        {
            // Intel is the fallback: null, empty, whitespace-only text or text naming neither
            // maker all give Intel.
            ProcessorVendors ret = ProcessorVendors.Intel;

            if (string.IsNullOrEmpty(sourceText))
            {
                return ret;
            }

            if (string.IsNullOrWhiteSpace(sourceText))
            {
                return ret;
            }

            // Intel is tested first, so text containing both "intel" and "amd" maps to Intel.
            if (sourceText.IndexOf("intel", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                ret = ProcessorVendors.Intel;
            }
            else if (sourceText.IndexOf("amd", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                ret = ProcessorVendors.Amd;
            }

            return ret;
        }
    }
}
