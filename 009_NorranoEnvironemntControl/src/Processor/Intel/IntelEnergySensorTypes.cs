/*
 * Energy domains numbered 0 to 3, matching the low byte of the CpuEnergy identifiers.
 */
namespace Norrano.EnvironemntControl.Processor.Intel
{
    public enum IntelEnergySensorTypes
    {
        CpuPackage = 0,
        CpuDRAM,
        CpuCores,
        CpuGraphics
    }
}
