namespace Norrano.EnvironemntControl.HwMonitor.SystemAlert
{
    /// <summary>
    /// An alert setting as the control panel shows it: the sensor, its limit and its unit.
    /// </summary>
    public class ControlSystemAlertDataConfigEx : ControlSystemAlertDataConfig
    {
        public ControlSystemAlertDataConfigEx()
        {
            Unit = string.Empty;
        }

        public ushort DeviceUUID { get; set; }

        public bool DisplayItem { get; set; }

        public float CurrentLimitValue { get; set; }

        public string Unit { get; set; }
    }
}
