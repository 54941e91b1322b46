namespace Norrano.EnvironemntControl.HwMonitor
{
    internal abstract partial class HardwareMonitor
    {
        /// <summary>
        /// AMD processors give no energy readings here: the collection is left empty.
        /// </summary>
        protected void RetrieveCurrentEnergy4Amd(ref HardwareMonitoredDataCollection pHwMonitoredDatas)
        {
            if (pHwMonitoredDatas != null && pHwMonitoredDatas.Count > 0) pHwMonitoredDatas.Clear();
        }
    }
}
