/*
 * Fan config modes; SmartFanMode is 0, so a new SmartFanConfig starts in it.
 */
namespace Norrano.EnvironemntControl.Sensor
{
    public enum FanConfigMode
    {
        SmartFanMode,
        RpmFixedMode
    }
}
