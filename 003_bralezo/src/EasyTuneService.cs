using Norrano.EnvironemntControl.HwMonitor.Log;

namespace bralezo
{
    /// <summary>
    /// The EasyTune Windows service: whether it is installed, its state, and starting it.
    /// </summary>
    public class EasyTuneService : HardwareMonitorRecordServiceControl
    {
        public EasyTuneService() : base("EasyTuneService")
        {
        }
    }
}
