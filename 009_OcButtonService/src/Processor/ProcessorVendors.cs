namespace OcButtonService.Processor
{
    /// <summary>
    /// Processor vendors.
    /// </summary>
    internal enum ProcessorVendors
    {
        /// <summary>
        /// First member, so default(ProcessorVendors) is Intel.
        /// </summary>
        Intel,

        Amd
    }
}
