/*
 * 16-bit identifier range starts, 0x100 apart, with SubzeroTemperature at 0x0210 inside the
 * Temperature range.
 */
namespace Norrano.EnvironemntControl.HwMonitor
{
    internal enum HardwareMonitorDeviceUuid4BeginDefinitions : ushort
    {
        Voltage = 0x0000,
        Frequency = 0x0100,
        Temperature = 0x0200,
        SubzeroTemperature = 0x0210,
        Fan = 0x0300,
        Control = 0x0400,
        Power = 0x0500 
    }
}
