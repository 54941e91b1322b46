/*
 * Settings for one fan control, saved by SmartFanConfigFile. With no constructor, Title,
 * FixedModeConfig and SmartModeConfig start null, TemperatureInput starts as Unknown and Mode as
 * SmartFanMode.
 */
using System;
using Norrano.Xml;

namespace Norrano.EnvironemntControl.Sensor
{
    public class SmartFanConfig
    {
        public string Title { get; set; }

        public FanTemperatureInput TemperatureInput { get; set; }

        public FanConfigMode Mode { get; set; }

        public Boolean SwHardwareMonitor { get; set; }

        public SmartGuardianFanConfig FixedModeConfig { get; set; }

        public SmartGuardianFanConfigCollection SmartModeConfig { get; set; }
    }
}
