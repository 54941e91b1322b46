namespace Norrano.EnvironemntControl.Processor.Amd
{
    /// <summary>
    /// An AMD processor: what GenericCPU reads.
    /// </summary>
    public class AmdCPU : GenericCPU
    {
    }
}
