/*
 * One fan curve entry: three byte temperature limits, a start PWM, a float slope, a delta
 * temperature, a target zone boundary and a fan speed. Both SmartGuardianFanConfig file classes
 * read it back with XmlSerializer.
 */
using Norrano.Xml;

namespace Norrano.EnvironemntControl.Sensor
{
    public class SmartGuardianFanConfig
    {
        #region	Constructors

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor, and any value missing from
        /// the XML keeps the 0 set here.
        /// </summary>
        public SmartGuardianFanConfig()
        {
            this.TemperatureLimitValueOfFanOff = 0;
            this.TemperatureLimitValueOfFanStart = 0;
            this.TemperatureLimitValueOfFanFullSpeed = 0;
            this.StartPWM = 0;
            this.Slope = 0;
            this.DeltaTemperature = 0;
            this.TargetZoneBoundary = 0;
            this.FanSpeed = 0;
        }

        #endregion

        public byte TemperatureLimitValueOfFanOff
        {
            get;
            set;
        }

        public byte TemperatureLimitValueOfFanStart
        {
            get;
            set;
        }

        public byte TemperatureLimitValueOfFanFullSpeed
        {
            get;
            set;
        }

        public byte StartPWM
        {
            get;
            set;
        }

        public float Slope
        {
            get;
            set;
        }

        public byte DeltaTemperature
        {
            get;
            set;
        }

        public byte TargetZoneBoundary
        {
            get;
            set;
        }

        /// <summary>
        /// SmartGuardianFanConfigFile does not write this value, so through that file it comes back
        /// as 0.
        /// </summary>
        public int FanSpeed
        {
            get;
            set;
        }
    }
}
