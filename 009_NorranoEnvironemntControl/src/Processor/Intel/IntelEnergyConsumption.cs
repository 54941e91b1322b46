using System;

namespace Norrano.EnvironemntControl.Processor.Intel
{
    /// <summary>
    /// The power of one energy domain at a detection time, in watts.
    /// </summary>
    public class IntelEnergyConsumption
    {
        public IntelEnergySensorTypes Type { get; set; }
        public DateTime DetectTime { get; set; }
        public double EnergyConsumed { get; set; }
    }
}
