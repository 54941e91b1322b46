/*
 * Sensor kinds 1 to 6 in HardwareMonitorDeviceUuid4BeginDefinitions order, without
 * SubzeroTemperature.
 */
namespace Norrano.EnvironemntControl.HwMonitor
{
    public enum SensorTypes
    {
        None = 0,
        Voltage = 1,
        Frequency = 2,
        Temperature = 3,
        Fan = 4,
        Control = 5,
        Power = 6
    }
}
