/*
 * Groups the major, minor and service pack major version numbers.
 */
using System;

namespace brataTec
{
    public struct WindowsNTOSInfo
    {
        public uint dwMajorVersion;
        public uint dwMinorVersion;
        /// <summary>
        /// Only 16 bits wide, unlike the two version fields.
        /// </summary>
        public UInt16 wServicePackMajor;
    }
}
