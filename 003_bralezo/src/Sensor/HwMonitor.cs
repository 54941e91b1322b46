/*
 * Common base for sensor sources that fill a collection with all readings or with one sensor type.
 */
namespace bralezo.Sensor
{
    abstract class HwMonitor
    {
        public abstract void GetCurrentMonitoredData(ref HwMonitoredDataCollection pHwMonitoredDataCollection);
        public abstract void GetCurrentMonitoredData(SENSOR_TYPE sensorType, ref HwMonitoredDataCollection pHwMonitoredDataCollection);
    }
}
