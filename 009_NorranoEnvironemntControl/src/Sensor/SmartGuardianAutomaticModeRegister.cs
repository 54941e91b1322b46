/*
 * Seven byte settings of an automatic fan mode, each readable and writable.
 */
namespace Norrano.EnvironemntControl.Sensor
{
    /// <summary>
    /// Parallels the byte fields of SmartGuardianFanConfig, with Control added and TargetZone in
    /// place of TargetZoneBoundary, and no Slope or FanSpeed; it is internal to its assembly.
    /// </summary>
    internal class SmartGuardianAutomaticModeRegister
    {
        public byte TemperatureLimitValueOfOff
        {
            get;
            set;
        }

        public byte TemperatureLimitValueOfFanStart
        {
            get;
            set;
        }

        public byte TemperatureLimitValueOfFullSpeed
        {
            get;
            set;
        }

        public byte StartPwm
        {
            get;
            set;
        }

        public byte Control
        {
            get;
            set;
        }

        public byte DeltaTemperature
        {
            get;
            set;
        }

        public byte TargetZone
        {
            get;
            set;
        }
    }
}
