namespace bralezo.Memory
{
    /// <summary>
    /// Memory timings.
    /// </summary>
    public enum MemoryRegister
    {
        tCL, tRCD, tRP, tRAS, tRRD, tWTR, tWR, tWTP, tWL, tRFC, tRTP, tFAW, CMD, tCKE
    }

    /// <summary>
    /// Memory channels; ChannelMutual is a timing both channels share.
    /// </summary>
    public enum MemoryChannel
    {
        ChannelA, ChannelB, ChannelMutual
    }
}
