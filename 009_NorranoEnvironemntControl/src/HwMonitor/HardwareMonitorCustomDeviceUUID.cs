/*
 * Custom sensor identifiers whose high byte, 0x01 or 0x05, equals the Frequency or Power start in
 * HardwareMonitorDeviceUuid4BeginDefinitions.
 */
namespace Norrano.EnvironemntControl.HwMonitor
{
    enum HardwareMonitorCustomDeviceUUID : int
    {
        CpuFrequecny = 0x0100,
        CpuBclk = 0x0101,
        CpuMultipilier = 0x0102,
        MemFrequecny = 0x0103,

        CpuEnergyPackage = 0x0500,
        CpuEnergyDram = 0x0501,
        CpuEnergyCores = 0x0502,
        CpuEnergyGraphics = 0x0503
    }
}
