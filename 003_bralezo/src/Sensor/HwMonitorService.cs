/*
 * Gets hardware readings from a monitor server on the local machine and keeps them as a
 * short-lived cache. RetrieveCurrentMonitoredData reuses a non-empty collection if its first
 * reading is under 4 seconds old. Otherwise it clears the collection and refills it through
 * HwMonitorNetClient and HwMonitoredDataFile.ConvertXmlToCollection. The per-type overload
 * refreshes the instance's m_allDataCollection cache the same way, then copies readings of the
 * requested type into the caller's collection.
 */
using System;
using System.Linq;

namespace bralezo.Sensor
{
    class HwMonitorService : HwMonitor
    {
        /// <summary>
        /// Cache behind the per-type overload; its age decides whether a call goes to the server.
        /// </summary>
        private HwMonitoredDataCollection m_allDataCollection = new HwMonitoredDataCollection();

        /// <summary>
        /// Here the caller's own collection is the cache, so passing the same collection within 4
        /// seconds returns without contacting the server.
        /// </summary>
        public override void GetCurrentMonitoredData(ref HwMonitoredDataCollection pHwMonitoredDataCollection)
        {
            try
            {
                RetrieveCurrentMonitoredData(ref pHwMonitoredDataCollection);

            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void GetCurrentMonitoredData(SENSOR_TYPE sensorType, ref HwMonitoredDataCollection pHwMonitoredDataCollection)
        {
            try
            {
                RetrieveCurrentMonitoredData(ref m_allDataCollection);
                // A SENSOR_TYPE outside the three cases leaves the caller's collection unchanged.
                switch (sensorType)
                {
                    case SENSOR_TYPE.Fan:
                        RetrieveCurrentFanSpeedMonitoredData(ref m_allDataCollection, ref pHwMonitoredDataCollection);
                        break;
                    case SENSOR_TYPE.Temperature:
                        RetrieveCurrentTemperatureMonitoredData(ref m_allDataCollection, ref pHwMonitoredDataCollection);
                        break;
                    case SENSOR_TYPE.Voltage:
                        RetrieveCurrentVoltageMonitoredData(ref m_allDataCollection, ref pHwMonitoredDataCollection);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void RetrieveCurrentMonitoredData(ref HwMonitoredDataCollection pHwMonitoredDataCollection)
        {
            DateTime currentTime = DateTime.Now;
            TimeSpan checkTime = new TimeSpan();
            string strBuffer = string.Empty;
            // Only the first item's DetectionTime, taken from the server's XML, is compared with
            // DateTime.Now. For example, a reading stamped 3 seconds ago returns the collection as
            // is; at 5 seconds the collection is cleared and fetched again. An empty collection
            // always triggers a fetch.
            if (pHwMonitoredDataCollection.Count > 0)
            {
                foreach (var item in pHwMonitoredDataCollection)
                {
                    checkTime = currentTime - item.DetectionTime;
                    break;
                }

                if (checkTime.TotalSeconds < 4)
                {
                    return;
                }
                else
                {
                    pHwMonitoredDataCollection.Clear();
                }
            }

            {    //
                 //get data from core server
                 //
                try
                {
                    HwMonitorNetClient netClient = new HwMonitorNetClient();
                    netClient.Connect("127.0.0.1");
                    netClient.ReadData(ref strBuffer);
                    netClient.Disconnect();

                    //
                    //convert to collection
                    //
                    HwMonitoredDataFile file = new HwMonitoredDataFile();
                    file.ConvertXmlToCollection(strBuffer, ref pHwMonitoredDataCollection);

                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Copies references, not new objects, so items in the result are the same instances as in
        /// the cache. The result is cleared first, so it only ever holds readings of one type.
        /// </summary>
        private void RetrieveCurrentFanSpeedMonitoredData(ref HwMonitoredDataCollection pAllHwMonitoredDataCollection,
            ref HwMonitoredDataCollection pHwMonitoredDataCollection)
        {
            if (pHwMonitoredDataCollection.Count > 0)
            {
                pHwMonitoredDataCollection.Clear();
            }

            try
            {
                foreach (HwMonitoredData item in pAllHwMonitoredDataCollection)
                {
                    if (item.Type == SENSOR_TYPE.Fan)
                    {
                        pHwMonitoredDataCollection.Add(item);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same selection as the fan filter, applied to voltage readings.
        /// </summary>
        private void RetrieveCurrentVoltageMonitoredData(ref HwMonitoredDataCollection pAllHwMonitoredDataCollection,
           ref HwMonitoredDataCollection pHwMonitoredDataCollection)
        {
            if (pHwMonitoredDataCollection.Count > 0)
            {
                pHwMonitoredDataCollection.Clear();
            }

            try
            {
                foreach (HwMonitoredData item in pAllHwMonitoredDataCollection)
                {
                    if (item.Type == SENSOR_TYPE.Voltage)
                    {
                        pHwMonitoredDataCollection.Add(item);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void RetrieveCurrentTemperatureMonitoredData(ref HwMonitoredDataCollection pAllHwMonitoredDataCollection,
           ref HwMonitoredDataCollection pHwMonitoredDataCollection)
        {
            if (pHwMonitoredDataCollection.Count > 0)
            {
                pHwMonitoredDataCollection.Clear();
            }

            try
            {
                foreach (HwMonitoredData item in pAllHwMonitoredDataCollection)
                {
                    if (item.Type == SENSOR_TYPE.Temperature)
                    {
                        pHwMonitoredDataCollection.Add(item);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
