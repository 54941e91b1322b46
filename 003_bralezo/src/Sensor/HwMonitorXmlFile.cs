/*
 * Supplies sensor readings by reading SensorData.xml from the process's current working directory
 * through HwMonitoredDataFile, rather than by querying hardware. The overload that filters by type
 * reads the whole file, then copies only the entries of the requested type.
 */
using System.IO;

namespace bralezo.Sensor
{
    /// <summary>
    /// Readings taken from the SensorData.xml file that the sensor watcher writes in the working
    /// folder at each scan.
    /// </summary>
    class HwMonitorXmlFile : HwMonitor
    {
        private const string STR_SENSOR_DATA_FILE_NAME = "SensorData.xml";

        public override void GetCurrentMonitoredData(ref HwMonitoredDataCollection pHwMonitoredDataCollection)
        {
            // The path is built from the current directory at each call, so changing that
            // directory changes which file is read.
            new HwMonitoredDataFile(Path.Combine(Directory.GetCurrentDirectory(), STR_SENSOR_DATA_FILE_NAME)).Read(ref pHwMonitoredDataCollection);
        }

        public override void GetCurrentMonitoredData(SENSOR_TYPE sensorType, ref HwMonitoredDataCollection pHwMonitoredDataCollection)
        {
            HwMonitoredDataCollection all = new HwMonitoredDataCollection();
            GetCurrentMonitoredData(ref all);
            // The caller's collection is cleared only after the full read succeeds, so a failed
            // read leaves it untouched.
            pHwMonitoredDataCollection.Clear();
            foreach (HwMonitoredData data in all)
            {
                if (data.Type == sensorType)
                {
                    pHwMonitoredDataCollection.Add(data);
                }
            }
        }
    }
}
