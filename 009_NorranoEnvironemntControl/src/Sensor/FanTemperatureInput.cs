/*
 * Temperature sources with explicit values 1 to 4; Unknown is 0.
 */
namespace Norrano.EnvironemntControl.Sensor
{
    public enum FanTemperatureInput
    {
        Unknown = 0,
        SYSTEM = 1,
        CPU = 2,
        PCH = 3,
        SYSTEM2 = 4
    }
}
