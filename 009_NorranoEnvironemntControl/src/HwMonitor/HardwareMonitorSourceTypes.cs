/*
 * Source kinds for hardware monitor readings, with None as 0.
 */
namespace Norrano.EnvironemntControl.HwMonitor
{
    public enum HardwareMonitorSourceTypes
    {
        None = 0,
        HwRegister = 1,
        SMI = 2
    }
}
