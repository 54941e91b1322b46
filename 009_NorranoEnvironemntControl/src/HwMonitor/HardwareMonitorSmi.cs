/*
 * Builds the same kind of HardwareMonitoredDataCollection as the register-based monitor, but from
 * the device list of an ezflib EasyHealthComWrapper. Construction creates the wrapper, marks the
 * monitor supported, and derives the fan, voltage and temperature counts by taking one full
 * reading and splitting it by sensor type. Each read clears the caller's collection, sorts the
 * devices by UUID, and turns fan, thermal and voltage devices into entries with scaled values. It
 * then appends frequency data and, if asked, processor energy data. Failures during reading are
 * swallowed silently, leaving whatever entries were added before them.
 */
using System;
using System.Collections.Generic;
//-----------------------------------------------------------------------------------
using ezflib;
//-----------------------------------------------------------------------------------
namespace Norrano.EnvironemntControl.HwMonitor
{
    internal class HardwareMonitorSmi : HardwareMonitor
    {
        /// <summary>
        /// Source of every device reading and title, and of the Supported flag checked before each
        /// read.
        /// </summary>
        private EasyHealthComWrapper m_easyHealthMgr;
        /// <summary>
        /// Scratch snapshot refreshed on each sensor-type query.
        /// </summary>
        private HardwareMonitoredDataCollection m_allDataCollection;

        //-------------------------------------------------------------------------------------
        public HardwareMonitorSmi()
            : this(true)
        { }
        /// <summary>
        /// Any exception from setup is swallowed here, so construction does not fail; when the
        /// exception came from InitObjects, Supported has already been set to false.
        /// </summary>
        public HardwareMonitorSmi(bool bEnableMultiLanguage)
        {
            try
            {
                this.EnableMultiLanguage = bEnableMultiLanguage;
                InitObjects(bEnableMultiLanguage);
            }
            catch
            {
            }
        }
        //-------------------------------------------------------------------------------------
        public override void GetCurrentMonitoredData(ref HardwareMonitoredDataCollection pHwMonitoredDatas)
        {
            try
            {
                RetrieveCurrentMonitoredData(ref pHwMonitoredDatas);
            }
            catch
            {
                throw;
            }
        }
        public override void GetCurrentMonitoredData(ref HardwareMonitoredDataCollection pHwMonitoredDatas, bool bFrequencyDatas)
        {
            try
            {
                RetrieveCurrentMonitoredData(ref pHwMonitoredDatas, bFrequencyDatas, false);
            }
            catch
            {
                throw;
            }
        }
        public override void GetCurrentMonitoredData(ref HardwareMonitoredDataCollection pHwMonitoredDatas, bool bFrequencyDatas, bool bProcessorEnergyDatas)
        {
            try
            {
                RetrieveCurrentMonitoredData(ref pHwMonitoredDatas, bFrequencyDatas, bProcessorEnergyDatas);
            }
            catch
            {
                throw;
            }
        }
        public override void GetCurrentMonitoredData(SensorTypes sensorType, ref HardwareMonitoredDataCollection pHwMonitoredDatas)
        {
            try
            {
                // Takes a full snapshot, with frequency and without energy, into the shared
                // collection, then passes it with sensorType and the caller's collection to the
                // three-argument RetrieveCurrentMonitoredData overload.
                RetrieveCurrentMonitoredData(ref m_allDataCollection);
                RetrieveCurrentMonitoredData(sensorType, ref m_allDataCollection, ref pHwMonitoredDatas);
            }
            catch
            {
                throw;
            }
        }
        public override bool IsSubzeroTemperatureDeviceUUID(ushort targetDeviceUUID)
        {
            // This backend never reports a UUID as a below-zero temperature sensor.
            return false;
        }
        //-------------------------------------------------------------------------------------
        private void InitObjects(bool bEnableMultiLanguage)
        {
            try
            {
                this.EnableMultiLanguage = bEnableMultiLanguage;
                if (m_easyHealthMgr == null)
                    m_easyHealthMgr = new EasyHealthComWrapper(bEnableMultiLanguage);
                if (m_allDataCollection == null)
                    m_allDataCollection = new HardwareMonitoredDataCollection();

                // Supported becomes true once the wrapper exists; the catch below resets it if
                // counting the sensors fails.
                this.Supported = true;
                InitMemberVariables();
            }
            catch
            {
                this.Supported = false;
                throw;
            }
        }
        private void InitMemberVariables()
        {
            try
            {
                // One real reading feeds all three counts, so only devices that the type switch
                // keeps are counted. The same output collection is passed to each call and its
                // Count is read right after.
                HardwareMonitoredDataCollection allData = new HardwareMonitoredDataCollection();
                HardwareMonitoredDataCollection oDataCollection = new HardwareMonitoredDataCollection();
                //-------------------------------------------------------------
                RetrieveCurrentMonitoredData(ref allData);
                //
                RetrieveCurrentMonitoredData(SensorTypes.Fan, ref allData, ref oDataCollection);
                this.FanCount = oDataCollection.Count;
                RetrieveCurrentMonitoredData(SensorTypes.Voltage, ref allData, ref oDataCollection);
                this.VoltageCount = oDataCollection.Count;
                RetrieveCurrentMonitoredData(SensorTypes.Temperature, ref allData, ref oDataCollection);
                this.TemperatureCount = oDataCollection.Count;
            }
            catch
            {
                this.Supported = false;
                throw;
            }
        }
        //-------------------------------------------------------------------------------------
        private void RetrieveCurrentMonitoredData(ref HardwareMonitoredDataCollection pHwMonitoredDatas)
        {
            // Unlike the register-based monitor, the single-collection read here includes
            // frequency but leaves out processor energy data.
            RetrieveCurrentMonitoredData(ref pHwMonitoredDatas, true, false);
        }
        private void RetrieveCurrentMonitoredData(ref HardwareMonitoredDataCollection pHwMonitoredDatas, bool bFrequencyDatas, bool bProcessorEnergyDatas)
        {
            // A null collection throws here and the exception reaches the caller.
            if (pHwMonitoredDatas.Count > 0)
                pHwMonitoredDatas.Clear();
            //-------------------------------------
            if (m_easyHealthMgr == null)
                return;
            if (m_easyHealthMgr.Supported == false)
                return;
            //-------------------------------------
            try
            {
                List<EasyHealthDeviceDescription> deviceDescriptions = new List<EasyHealthDeviceDescription>();
                // Devices are then sorted by ascending DeviceUUID, so entries come out in UUID
                // order rather than in the wrapper's order; lists of zero or one item are left as
                // they are.
                m_easyHealthMgr.GetCurrentValue(ref deviceDescriptions);
                // We must sort list by UUID value.
                if (deviceDescriptions.Count > 1)
                    deviceDescriptions.Sort(delegate(EasyHealthDeviceDescription x, EasyHealthDeviceDescription y) { return x.DeviceUUID.CompareTo(y.DeviceUUID); });
                //
                foreach (EasyHealthDeviceDescription arrDeviceDescription in deviceDescriptions)
                {
                    EASY_HEALTH_DEVICE_TYPE deviceType = 0;
                    HardwareMonitoredData data = new HardwareMonitoredData();
                    // Each entry takes its own DateTime.Now, so timestamps within one call can
                    // differ slightly.
                    data.DetectionTime = DateTime.Now;
                    //------------------------------
                    deviceType = (EASY_HEALTH_DEVICE_TYPE)arrDeviceDescription.Attribute.Classification;
                    // Only fan, thermal and voltage classifications become entries; continue skips
                    // any other device entirely, without a title lookup.
                    switch (deviceType)
                    {
                        case EASY_HEALTH_DEVICE_TYPE.Fan:
                            data.Type = SensorTypes.Fan;
                            data.Unit = "RPM";
                            break;
                        case EASY_HEALTH_DEVICE_TYPE.Thermal:
                            data.Type = SensorTypes.Temperature;
                            data.Unit = "℃";
                            break;
                        case EASY_HEALTH_DEVICE_TYPE.Voltage:
                            data.Type = SensorTypes.Voltage;
                            data.Unit = "V";
                            break;
                        default:
                            continue;
                    }
                    //--------------------------
                    string strTitle = string.Empty;
                    m_easyHealthMgr.GetTitle(arrDeviceDescription.DeviceUUID, out strTitle);
                    data.Title      = strTitle;
                    data.DeviceUUID = arrDeviceDescription.DeviceUUID;
                    //--------------------------
                    if ((arrDeviceDescription.CurrentValue > 0) && (arrDeviceDescription.Resolution > 0))
                    {
                        // Only a positive raw value with a positive resolution is scaled; anything
                        // else reports 0. Thermal raw values above 1280 are lowered by 2550 first:
                        // raw 2500 with resolution 10 gives (2500 - 2550) / 10 = -5 ℃, while raw
                        // 450 gives 45 ℃. Values are not rounded.
                        float fCurValue = (float)arrDeviceDescription.CurrentValue;
                        float fResolution = (float)arrDeviceDescription.Resolution;
                        if ((deviceType == EASY_HEALTH_DEVICE_TYPE.Thermal) && (fCurValue > 1280))
                            fCurValue -= 2550;
                        data.Value      = fCurValue / fResolution;
                    }
                    else
                        data.Value      = 0;
                    //
                    pHwMonitoredDatas.Add(data);
                }
                //
            }
            catch
            {
            }
            //-------------------------------------
            if (bFrequencyDatas == true)
            try
            {
                // Frequency data is appended after all device entries, and any failure while
                // reading it is ignored.
                HardwareMonitoredDataCollection allFreqDatas = new HardwareMonitoredDataCollection();
                RetrieveCurrentFrequency(ref allFreqDatas);
                foreach (HardwareMonitoredData freqItem in allFreqDatas)
                    pHwMonitoredDatas.Add(freqItem);
            }
            catch
            {
            }
            //-------------------------------------
            if (bProcessorEnergyDatas == false)
                return;
            try
            {
                // Energy data comes last and is read only when requested.
                HardwareMonitoredDataCollection allEnergyDatas = new HardwareMonitoredDataCollection();
                RetrieveCurrentEnergy(ref allEnergyDatas);
                foreach (HardwareMonitoredData energyItem in allEnergyDatas)
                    pHwMonitoredDatas.Add(energyItem);
            }
            catch
            {
            }
        }
        //-------------------------------------------------------------------------------------
    }
}
