namespace OcButtonService.Processor.Intel
{
    using System;

    /// <summary>
    /// A class that converts string value to processor codename or something else.
    /// </summary>
    internal static class IntelStringConverter
    {
        /// <summary>
        /// Convert to processor codename.
        /// </summary>
        /// <param name="sourceText">Codename text.</param>
        /// <returns>Processor codename.</returns>
        public static IntelCodeNames ToCodeName(string sourceText)
        {
            // Text that matches no known codename, or is null or blank, stays Unknown.
            IntelCodeNames ret = IntelCodeNames.Unknown;

            if (string.IsNullOrEmpty(sourceText))
            {
                return ret;
            }

            if (string.IsNullOrWhiteSpace(sourceText))
            {
                return ret;
            }

            // Skylake needs an exact case-insensitive match, while Haswell-E only needs the text
            // to start with "haswell-e".
            if (string.Compare(sourceText, "skylake", true) == 0)
            {
                ret = IntelCodeNames.Skylake;
            }
            else if (sourceText.IndexOf("haswell-e", StringComparison.OrdinalIgnoreCase) == 0)
            {
                ret = IntelCodeNames.HaswellE;
            }

            return ret;
        }
    }
}
