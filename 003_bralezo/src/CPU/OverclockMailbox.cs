namespace bralezo.CPU
{
    /// <summary>
    /// Domains of the overclocking mailbox (MSR 0x150, bits 40-47).
    /// </summary>
    public enum OverclockMainboxDomainID
    {
        IA_CORE = 0,
        GT = 1,
        LLC_RING = 2,
        SYSTEM_AGENT = 3,
        IO_ANALOG = 4,
        IO_DIGITAL = 5
    }

    /// <summary>
    /// How a mailbox voltage target applies: fixed (override) or adaptive.
    /// </summary>
    public enum OverclockMainboxVoltageTargetMode
    {
        Override = 0,
        PcuAdaptive = 1
    }
}
