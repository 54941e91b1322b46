/*
 * Fan settings mapped to XML: the chosen mode, a hardware-monitor switch, the fixed-mode settings,
 * and a list of smart-mode settings stored under a "SmartFanConfig" wrapper element.
 */
using System.Xml.Serialization;
using Norrano.EnvironemntControl.Sensor;

namespace bralezo.Sensor
{
    public class SmartFanConfig
    {
        [XmlElement("Mode")]
        public FanConfigMode Mode { get; set; }
        [XmlElement("SwHardwareMonitor")]
        public bool SwHardwareMonitor { get; set; }
        [XmlElement("FixedModeConfig")]
        public SmartGuardianFanConfig FixedModeConfig { get; set; }
        [XmlArray("SmartFanConfig")]
        public SmartGuardianFanConfigCollection SmartModeConfig { get; set; }
    }
}
