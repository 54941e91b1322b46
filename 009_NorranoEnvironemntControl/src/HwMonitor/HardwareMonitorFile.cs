/*
 * Saves a monitored-data collection to an XML file, loads one from such a file, or renders one as
 * XML text, each time creating a fresh HardwareMonitoredDataFile and handing the work to it.
 */
namespace Norrano.EnvironemntControl.HwMonitor
{
    public class HardwareMonitorFile
    {
        public HardwareMonitorFile()
        {
        }

        public void SaveXML(string xmlFilePath, ref HardwareMonitoredDataCollection pHwMonitoredDatas)
        {
            HardwareMonitoredDataFile dataMgr = null;

            try
            {
                dataMgr = new HardwareMonitoredDataFile(xmlFilePath);
                dataMgr.Write(ref pHwMonitoredDatas);
            }
            catch
            {
                // Rethrows unchanged, so any failure inside the helper reaches the caller with its
                // original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Read receives the caller's collection by reference, so whatever it stores in
        /// pHwMonitoredDatas is what the caller sees afterwards.
        /// </summary>
        public void LoadXML(string xmlFilePath, ref HardwareMonitoredDataCollection pHwMonitoredDatas)
        {
            HardwareMonitoredDataFile dataMgr = null;

            try
            {
                dataMgr = new HardwareMonitoredDataFile(xmlFilePath);
                dataMgr.Read(ref pHwMonitoredDatas);
            }
            catch
            {
                throw;
            }
        }

        public void ConvertToXmlFormat(ref HardwareMonitoredDataCollection sourceDatas, out string xmlDataBuffer)
        {
            HardwareMonitoredDataFile hmgfMgr = null;

            try
            {
                hmgfMgr = new HardwareMonitoredDataFile();
                hmgfMgr.ConvertToXmlFormat(ref sourceDatas, out xmlDataBuffer);
            }
            catch
            {
                throw;
            }
        }
    }
}
