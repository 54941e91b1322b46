/*
 * Gathers fan speeds, board temperatures, below-zero temperature sensors and voltages from
 * vendor-specific register readers into one HardwareMonitoredDataCollection, then appends
 * frequency and processor energy readings when asked. Construction picks the readers from the fan
 * manager's processor vendor and health number, and derives the Supported flag and the fan,
 * voltage and temperature counts from them. Every public read funnels into one private overload
 * that clears the caller's collection and refills it in a fixed order: fans, temperatures,
 * below-zero temperatures, voltages, then frequency and energy. Each group is read in its own try
 * block, so a failing reader is written to the console and the remaining groups are still
 * collected.
 */
using System;
using System.Collections.Generic;
//-----------------------------------------------------------------------------------
using Norrano.EnvironemntControl.CoolingDevice.Fan;
using Norrano.EnvironemntControl.Processor;
using Norrano.EnvironemntControl.HwMonitor;
using Norrano.EnvironemntControl.HwMonitor.Amd.Voltage;
using Norrano.EnvironemntControl.HwMonitor.Intel.Voltage;
using Norrano.EnvironemntControl.HwMonitor.Intel.Temperature;
using Norrano.EnvironemntControl.Sensor;
//-----------------------------------------------------------------------------------
namespace Norrano.EnvironemntControl.HwMonitor
{
    internal class HardwareMonitorHwRegister : HardwareMonitor
    {
        /// <summary>
        /// Supplies fan speeds and regular temperatures together, plus the vendor, health number
        /// and fan and temperature counts; either passed in by the caller or created during
        /// construction.
        /// </summary>
        private FanControl                      m_fanMgr;               // For RPM & Temperature
        /// <summary>
        /// Snapshot reused by the sensor-type overload of GetCurrentMonitoredData; it stays null
        /// after construction when the vendor is neither Intel nor AMD, so that overload creates it
        /// on first use.
        /// </summary>
        private HardwareMonitoredDataCollection m_allHardwareMonitorDatas;
        /// <summary>
        /// Holds a VoltageDetector on Intel and an AmdVoltageDetector on AMD, and stays null for
        /// other vendors.
        /// </summary>
        private VoltageMeter                    m_voltageDetector;
        /// <summary>
        /// Created only on Intel; on AMD and other vendors it stays null and no below-zero
        /// temperatures are reported.
        /// </summary>
        private SubzeroTemperatureDetect        m_subzeroTemperatuerDetector;
        //-------------------------------------------------------------------------------------
        public HardwareMonitorHwRegister()
            : this(true)
        {}
        /// <summary>
        /// Chains to the full constructor with no fan manager, so one is created internally; the
        /// parameterless constructor above passes true.
        /// </summary>
        public HardwareMonitorHwRegister(bool bEnableMultiLanguage)
            : this(bEnableMultiLanguage, null)
        {}
        public HardwareMonitorHwRegister(bool bEnableMultiLanguage, FanControl oFanManager)
        {
            // InitObjects catches and prints its own exceptions, so a failed hardware setup does
            // not reach the caller; the object keeps whatever Supported flag and counts were set
            // before the failure.
            try
            {
                this.EnableMultiLanguage = bEnableMultiLanguage;
                InitObjects(bEnableMultiLanguage, oFanManager);
            }
            catch 
            {
                throw;
            }
        }
        //-------------------------------------------------------------------------------------
        public override void GetCurrentMonitoredData(ref HardwareMonitoredDataCollection pHwMonitoredDatas)
        {
            try
            {
                // The single-collection read always includes both frequency and processor energy
                // data.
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
                // Processor energy data is left out here; only the three-argument overload can
                // request it.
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
                // Null when the vendor is neither Intel nor AMD, because only the vendor
                // initialisers create it.
                if (m_allHardwareMonitorDatas == null)
                    m_allHardwareMonitorDatas = new HardwareMonitoredDataCollection();
                // Takes a full snapshot, frequency and energy included, into the shared
                // collection, then hands it with sensorType and the caller's collection to the
                // three-argument RetrieveCurrentMonitoredData overload, so every call performs a
                // complete hardware read.
                RetrieveCurrentMonitoredData(ref m_allHardwareMonitorDatas);
                RetrieveCurrentMonitoredData(sensorType, ref m_allHardwareMonitorDatas, ref pHwMonitoredDatas);
            }
            catch
            {
                throw;
            }
        }
        public override bool IsSubzeroTemperatureDeviceUUID(ushort targetDeviceUUID)
        {
            bool bResult = false;
            ushort usStd = 0;
            ushort usEnd = 0;
            usStd = 0x0210;     // Base: 0x0210; Offset: 0x00
            usEnd = 0x0300;     // Base: 0x0210; Offset: 0xF0   For AMD SoC: TA, TB
            // The range is inclusive: 0x0210 and 0x0300 both return true, while 0x0201 returns
            // false. The below-zero sensors are numbered from 0x0210 by the retrieval code below.
            if ((targetDeviceUUID >= usStd) && (targetDeviceUUID <= usEnd))
                bResult = true;
            return bResult;
        }
        //-------------------------------------------------------------------------------------
        protected void RetrieveProcessorPackageTemperature(ref float pPackageTemperature)
        {
            // Writes 0.0f without reading any hardware.
            pPackageTemperature = 0.0f;
        }

        //-------------------------------------------------------------------------------------
        private void InitObjects(bool bEnableMultiLanguage, FanControl oFanManager)
        {
            try
            {
                // The readers are reset before the vendor switch, so only the branch taken below
                // recreates them; Supported and the counts stay false and zero until
                // InitMemberVariables sets them.
                m_allHardwareMonitorDatas = null;
                m_voltageDetector = null;
                m_subzeroTemperatuerDetector = null;

                this.Supported          = false;
                this.FanCount           = 0;
                this.VoltageCount       = 0;
                this.TemperatureCount   = 0;

                // A supplied fan manager always wins; otherwise an existing one is kept and only a
                // missing one is built.
                if (oFanManager != null)
                    m_fanMgr = oFanManager;
                else if (m_fanMgr == null)
                    m_fanMgr = new FanControl();

                // Vendors other than Intel and AMD get no voltage or below-zero reader, so only
                // fan data and the frequency and energy data can be reported for them.
                switch (m_fanMgr.ProcessorVendor)
                {
                    case ProcessorVendors.Intel:
                        InitIntelObjects(m_fanMgr.HealthNumber);
                        break;
                    case ProcessorVendors.AMD:
                        InitAmdObjects(m_fanMgr.HealthNumber);
                        break;
                    default:
                        break;
                }
                InitMemberVariables();
            }
            catch (Exception ex)
            {
                // The exception is only printed and construction carries on; if the failure came
                // before InitMemberVariables, Supported stays false and the counts stay zero.
                Console.WriteLine(ex);
            }
        }
        private void InitIntelObjects(uint healthNumber)
        {
            try
            {
                MotherboardHealthIdentification mhid = MotherboardHealthIdentification.MHID_Unknown;
                // A health number of 0 keeps MHID_Unknown; any other value is cast straight to the
                // enum, including values with no named member.
                if (healthNumber != 0)
                    mhid = (MotherboardHealthIdentification)healthNumber;
                //---------Voltage-----------
                if (m_voltageDetector == null)
                    m_voltageDetector = new VoltageDetector(mhid);
                //---------Subzero Temperature------------
                if (m_subzeroTemperatuerDetector == null)
                    m_subzeroTemperatuerDetector = new SubzeroTemperatureDetect(mhid);
                //---------All Monitored Datas------------
                if (m_allHardwareMonitorDatas == null)
                    m_allHardwareMonitorDatas = new HardwareMonitoredDataCollection();
            }
            catch
            {
                throw;
            }
        }
        private void InitAmdObjects(uint healthNumber)
        {
            try
            {
                AmdMotherboardHealthIdentification mhid = AmdMotherboardHealthIdentification.MHID_Unknown;
                // Same mapping as the Intel path, but into the AMD enum; no below-zero detector is
                // created for AMD.
                if (healthNumber != 0)
                    mhid = (AmdMotherboardHealthIdentification)healthNumber;
                //---------Voltage-----------
                if (m_voltageDetector == null)
                    m_voltageDetector = new AmdVoltageDetector(mhid);
                //---------All Monitored Datas------------
                if (m_allHardwareMonitorDatas == null)
                    m_allHardwareMonitorDatas = new HardwareMonitoredDataCollection();
            }
            catch
            {
                throw;
            }
        }
        private void InitMemberVariables()
        {
            if (m_fanMgr != null)
            {
                // Supported depends only on the fan manager being present, not on the voltage
                // reader.
                this.Supported          = true;
                this.FanCount           = m_fanMgr.FanCount;
                this.TemperatureCount   = m_fanMgr.TemperatureCount;
                //
                if (m_subzeroTemperatuerDetector != null)
                {
                    // Below-zero sensors add to the fan manager's temperatures: for example, 3
                    // regular sensors plus 2 below-zero sensors give a TemperatureCount of 5.
                    if (m_subzeroTemperatuerDetector.Supported)
                        this.TemperatureCount += m_subzeroTemperatuerDetector.Count;
                }
            }
            // VoltageCount stays zero when no voltage reader exists, as for vendors other than
            // Intel and AMD.
            if (m_voltageDetector != null)
                this.VoltageCount = m_voltageDetector.VoltageCount;
        }
        //-------------------------------------------------------------------------------------
        private void RetrieveCurrentMonitoredData(ref HardwareMonitoredDataCollection pHwMonitoredDatas)
        {
            try
            {
                RetrieveCurrentMonitoredData(ref pHwMonitoredDatas, true, true);
            }
            catch
            {
                throw;
            }
        }
        private void RetrieveCurrentMonitoredData(ref HardwareMonitoredDataCollection pHwMonitoredDatas, bool bFrequencyDatas, bool bProcessorEnergyDatas)
        {
            // A null collection throws here, outside any try block, and the exception reaches the
            // caller; a non-empty collection is emptied so that only readings from this call
            // remain.
            if (pHwMonitoredDatas.Count > 0)
                pHwMonitoredDatas.Clear();

            //--------------------------------------------
            string strTitle = string.Empty;
            // The time is taken once, so every fan, temperature and voltage entry from one call
            // shares the same DetectionTime.
            DateTime dtCurrTime = DateTime.Now;
            //--------------------------------------------
            try
            {
                List<float> arrValueFanTemperature = new List<float>();
                List<float> arrValueFanSpeed = new List<float>();
                // Without a fan manager both lists stay empty and the fan and temperature loops do
                // nothing.
                if (m_fanMgr != null)
                    m_fanMgr.GetHardwareMonitorDatas(ref arrValueFanTemperature, ref arrValueFanSpeed);
                ushort usUuidOffset = 0;
                // Fans are numbered 0x0300 plus the index, and readings past FanControlCount are
                // dropped: with 4 speeds and a FanControlCount of 2, only 0x0300 and 0x0301 are
                // added. Speeds go through Math.Round's default to-even rule, so 1500.5 becomes
                // 1500 and 1501.5 becomes 1502.
                for (int i = 0; i < arrValueFanSpeed.Count; i++)
                {
                    usUuidOffset = 0x0300;
                    usUuidOffset += Convert.ToUInt16(i);
                    strTitle = string.Empty;
                    if (i >= m_fanMgr.FanControlCount)
                        break;
                    //
                    m_fanMgr.GetFanDisplayName(i, out strTitle);
                    //
                    pHwMonitoredDatas.Add(new HardwareMonitoredData
                    {
                        DeviceUUID      = usUuidOffset,
                        Value           = Convert.ToSingle(Math.Round(arrValueFanSpeed[i])),
                        Unit            = "RPM",
                        DetectionTime   = dtCurrTime,
                        Type            = SensorTypes.Fan,
                        Title           = strTitle,
                    });
                }

                strTitle = string.Empty;
                // Regular temperatures are numbered 0x0200 plus the index and stop at the fan
                // manager's TemperatureCount.
                for (int i = 0; i < arrValueFanTemperature.Count; i++)
                {
                    usUuidOffset = 0x0200;
                    usUuidOffset += Convert.ToUInt16(i);
                    if (i >= m_fanMgr.TemperatureCount)
                        break;
                    // Needed for boards with 2 fan headers (AC758 G2),
                    //      because the temperature is 3 sensors and fan is 2 headers for environment control. (temperature:3, speed:2)
                    //      So if temperature sets 2 sensors, we need to skip to set value into second of array of temperature.
                    if ((i == 1) && (m_fanMgr.TemperatureCount == 2) && (arrValueFanTemperature.Count == 3))
                        i = 2;
                    // Trace with a TemperatureCount of 2 and 3 readings: i=0 adds 0x0200 with
                    // reading 0; i=1 keeps UUID 0x0201, which was computed before the jump, but
                    // takes its title and value from index 2; the loop then moves i to 3 and ends,
                    // so reading 1 is never reported.
                    m_fanMgr.GetTemperatureDisplayName(i, out strTitle);
                    pHwMonitoredDatas.Add(new HardwareMonitoredData
                    {
                        DeviceUUID      = usUuidOffset,
                        Value           = Convert.ToSingle(Math.Round(arrValueFanTemperature[i])),
                        Unit            = "℃",
                        DetectionTime   = dtCurrTime,
                        Type            = SensorTypes.Temperature,
                        Title           = strTitle,
                    });
                }
                #region -----Subzero Temperature-----
                {
                    // The below-zero detector reports into the same list that held the regular
                    // temperatures, which have already been added by this point. Its entries are
                    // numbered 0x0210 plus the index, the range IsSubzeroTemperatureDeviceUUID
                    // accepts, and no count caps them.
                    if (m_subzeroTemperatuerDetector != null)
                    {
                        if (m_subzeroTemperatuerDetector.Supported)
                        {
                            m_subzeroTemperatuerDetector.GetHardwareMonitorDatas(ref arrValueFanTemperature);
                            for (int i = 0; i < arrValueFanTemperature.Count; i++)
                            {
                                usUuidOffset = 0x0210;
                                usUuidOffset += Convert.ToUInt16(i);
                                m_subzeroTemperatuerDetector.GetDisplayName(i, out strTitle);
                                //
                                pHwMonitoredDatas.Add(new HardwareMonitoredData
                                {
                                    DeviceUUID          = usUuidOffset,
                                    Value               = Convert.ToSingle(Math.Round(arrValueFanTemperature[i])),
                                    Unit                = "℃",
                                    DetectionTime       = dtCurrTime,
                                    Type                = SensorTypes.Temperature,
                                    Title               = strTitle,
                                });
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // A failure in the fan and temperature groups ends only those groups; entries
                // added before the exception stay, and voltages are still read.
                Console.WriteLine(ex);
            }
            //----------------------------------------------------------------------------
            try
            {
                List<float> arrVoltageFloats = new List<float>();
                if (m_voltageDetector != null)
                    m_voltageDetector.GetHardwareMonitorDatas(ref arrVoltageFloats);
                // Voltages are numbered from 0x0000 and capped at the reader's VoltageCount;
                // unlike fans and temperatures, they keep their unrounded values.
                for (int i = 0; i < arrVoltageFloats.Count; i++)
                {
                    ushort usUuidOffset = 0x0000;
                    usUuidOffset += Convert.ToUInt16(i);
                    if (i >= m_voltageDetector.VoltageCount)
                        break;
                    m_voltageDetector.GetDisplayName(i, out strTitle);
                    pHwMonitoredDatas.Add(new HardwareMonitoredData
                    {
                        DeviceUUID      = usUuidOffset,
                        Value           = arrVoltageFloats[i],
                        Unit            = "V",
                        DetectionTime   = dtCurrTime,
                        Type            = SensorTypes.Voltage,
                        Title           = strTitle,
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            //----------------------------------------------------------------------------
            if (bFrequencyDatas == true)
            try
            {
                // The flag above guards this whole try statement. Readings from
                // RetrieveCurrentFrequency are gathered in a separate collection and appended
                // after the voltages.
                HardwareMonitoredDataCollection allFrequencyRetrievalObjects = new HardwareMonitoredDataCollection();
                RetrieveCurrentFrequency(ref allFrequencyRetrievalObjects);
                foreach (HardwareMonitoredData freqItem in allFrequencyRetrievalObjects)
                    pHwMonitoredDatas.Add(freqItem);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            //----------------------------------------------------------------------------
            if (bProcessorEnergyDatas == false)
                return;
            try
            {
                // Energy readings come last and are collected only when bProcessorEnergyDatas is
                // true; a failure here leaves all earlier entries in place.
                HardwareMonitoredDataCollection allProcessorEnergyDatas = new HardwareMonitoredDataCollection();
                RetrieveCurrentEnergy(ref allProcessorEnergyDatas);
                foreach (HardwareMonitoredData energyItem in allProcessorEnergyDatas)
                    pHwMonitoredDatas.Add(energyItem);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        //-------------------------------------------------------------------------------------
    }
}
