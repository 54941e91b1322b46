/*
 * Carries one alert setting: the sensor it watches, its current limit and unit, and the range its
 * limit may be tuned over, plus display, order, read-only and sound flags.
 */
using System;
using Norrano.EnvironemntControl.DataStructure;

namespace Norrano.EnvironemntControl.HwMonitor.SystemAlert
{
    public class SystemAlertDataConfig
    {
        public SystemAlertDataConfig()
        {
            this.Title = string.Empty;
            this.Type = SensorTypes.None;
            this.EnableAudio = false;
            this.CurrentLimitValue = 0.0f;
            this.Unit = string.Empty;
            // A new object always has a range object with all fields at 0, so callers can read
            // LimitValueRange without a null check.
            this.LimitValueRange = new TuningValueRange();
            this.LimitValueRange.BaseValue = 0;
            this.LimitValueRange.Increment = 0;
            this.LimitValueRange.MaximumValue = 0;
            this.LimitValueRange.Precision = 0;
        }

        /// <summary>
        /// These are left at their defaults: 0, false, false and 0.
        /// </summary>
        public ushort DeviceUUID { get; set; }

        public bool DisplayItem { get; set; }

        public bool ReadOnly { get; set; }

        public int SequenceNumber { get; set; }

        public string Title
        {
            get;
            set;
        }

        public SensorTypes Type
        {
            get;
            set;
        }

        public bool EnableAudio
        {
            get;
            set;
        }

        public Single CurrentLimitValue
        {
            get;
            set;
        }

        public string Unit
        {
            get;
            set;
        }

        public TuningValueRange LimitValueRange
        {
            get;
            set;
        }
    }
}
