/*
 * Reads hardware sensors directly through EasyHealthComWrapper from ezflib and turns each device
 * description into an HwMonitoredData reading. RetrieveCurrentMonitoredData rebuilds the
 * collection on every call, with no cache. It fetches all devices, orders them by DeviceUUID, maps
 * each device's classification to a sensor type and unit, looks up its title and scales its raw
 * value by its resolution. The per-type overload fills m_allDataCollection this way, then copies
 * readings of one type into the caller's collection.
 */
using System;
using System.Collections.Generic;
using ezflib;

namespace bralezo.Sensor
{
    class HwMonitorSmi : HwMonitor
    {
        /// <summary>
        /// Created in the constructor; if creation fails the exception propagates and no instance
        /// is returned.
        /// </summary>
        private EasyHealthComWrapper m_easyHealthMgr;

        /// <summary>
        /// Scratch collection for the per-type overload, rebuilt in full on each call.
        /// </summary>
        private HwMonitoredDataCollection m_allDataCollection = new HwMonitoredDataCollection();
        public HwMonitorSmi()
        {
            try
            {
                m_easyHealthMgr = new EasyHealthComWrapper();
            }
            catch (Exception)
            {
                throw;
            }
        }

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

        /// <summary>
        /// Support is checked before clearing, so on an unsupported system the caller's collection
        /// keeps its previous contents and NotSupportedException is raised.
        /// </summary>
        private void RetrieveCurrentMonitoredData(ref HwMonitoredDataCollection pHwMonitoredDataCollection)
        {
            if (!m_easyHealthMgr.Supported)
            {
                throw new NotSupportedException();
            }

            if (pHwMonitoredDataCollection.Count > 0)
            {
                pHwMonitoredDataCollection.Clear();
            }

            try
            {
                List<EasyHealthDeviceDescription> hwMonitoredDatas = new List<EasyHealthDeviceDescription>();
                m_easyHealthMgr.GetCurrentValue(ref hwMonitoredDatas);
                // Sorting by DeviceUUID gives the readings the same order from call to call.
                if (hwMonitoredDatas.Count > 1)
                {
                    hwMonitoredDatas.Sort((x, y) => x.DeviceUUID.CompareTo(y.DeviceUUID));
                }

                EASY_HEALTH_DEVICE_TYPE deviceType = default(EASY_HEALTH_DEVICE_TYPE);
                HwMonitoredData hwMonitor;
                string pTitle;
                float CurrentValue;
                float Resolution;

                foreach (EasyHealthDeviceDescription item in hwMonitoredDatas)
                {
                    deviceType = default(EASY_HEALTH_DEVICE_TYPE);
                    hwMonitor = new HwMonitoredData();
                    hwMonitor.DetectionTime = System.DateTime.Now;

                    // A classification other than Fan, Thermal or Voltage leaves Type at the
                    // default SENSOR_TYPE value and Unit null, and the reading is still added.
                    deviceType = (EASY_HEALTH_DEVICE_TYPE)item.Attribute.Classification;
                    switch (deviceType)
                    {
                        case EASY_HEALTH_DEVICE_TYPE.Fan:
                            hwMonitor.Type = SENSOR_TYPE.Fan;
                            hwMonitor.Unit = "RPM";
                            break;
                        case EASY_HEALTH_DEVICE_TYPE.Thermal:
                            hwMonitor.Type = SENSOR_TYPE.Temperature;
                            hwMonitor.Unit = "C";
                            break;
                        case EASY_HEALTH_DEVICE_TYPE.Voltage:
                            hwMonitor.Type = SENSOR_TYPE.Voltage;
                            hwMonitor.Unit = "V";
                            break;
                        default:
                            break;
                    }

                    pTitle = string.Empty;
                    m_easyHealthMgr.GetTitle(item.DeviceUUID, out pTitle);
                    hwMonitor.Title = pTitle;

                    // A raw value or resolution of zero or less gives 0 instead of dividing. For
                    // example, a raw value of 450 with resolution 10 gives 45.
                    if (item.CurrentValue > 0 && item.Resolution > 0)
                    {
                        CurrentValue = (float)item.CurrentValue;
                        Resolution = (float)item.Resolution;

                        //
                        //  if temp is negative.
                        //
                        if ((deviceType == EASY_HEALTH_DEVICE_TYPE.Thermal) && (CurrentValue > 1280))
                        {
                            // Example: a thermal raw value of 2450 with resolution 10 becomes
                            // (2450 - 2550) / 10 = -10 C. A raw value of 1280 or less is left as
                            // it is.
                            CurrentValue = CurrentValue - 2550;
                        }

                        hwMonitor.Value = (CurrentValue) / (Resolution);
                    }
                    else
                    {
                        hwMonitor.Value = 0f;
                    }

                    // Every device adds exactly one reading, including devices with an unknown
                    // classification.
                    pHwMonitoredDataCollection.Add(hwMonitor);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Clears the result, then adds references to the fan readings held in the full collection.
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
