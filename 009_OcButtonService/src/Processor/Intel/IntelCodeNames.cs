/*
 * Names the Intel processor codenames the service tells apart, with Unknown first so it is the
 * enum's default value zero.
 */
namespace OcButtonService.Processor.Intel
{
    /// <summary>
    /// Intel processor codenames.
    /// </summary>
    internal enum IntelCodeNames
    {
        Unknown,

        Silvermont,

        SandyBridge,

        IvyBridge,

        SandyBridgeE,

        IvyBridgeE,

        Haswell,

        Broadwell,

        HaswellE,

        Skylake
    }
}
