/*
 * Abstract base for hardware monitors. Subclasses implement the readers and share helpers that
 * fill a HardwareMonitoredDataCollection with CPU, BCLK, multiplier and memory frequency readings,
 * and with Intel energy readings. The helpers share one processor object, created on first use by
 * InitCpuObject and kept in m_cpuInfo. Memory frequency follows a fixed chain:
 * RetrieveMemoryFrequency gets the ratio through RetrieveMemoryRatio (memory controller first,
 * then the setup table), caches it in MemoryRatio, and multiplies it by BCLK in
 * CalculateMemoryFrequency. Errors while reading CPU frequencies reach the caller, while errors in
 * the memory-frequency and Intel energy steps are swallowed.
 */
using System;
using System.Collections.Generic;

using Norrano.EnvironemntControl.EasyFunctions;
using Norrano.EnvironemntControl.Processor;
using Norrano.EnvironemntControl.Processor.Amd;
using Norrano.EnvironemntControl.Processor.Intel;
using Norrano.EnvironemntControl.Memory.Intel;
using Norrano.EnvironemntControl.DataStructure;

namespace Norrano.EnvironemntControl.HwMonitor
{
    internal abstract partial class HardwareMonitor
    {
        /// <summary>
        /// Titles given to the frequency readings that RetrieveCurrentFrequency builds.
        /// </summary>
        protected const string STR_TITLE_CPU_FREQUENCY = "CPU";
        protected const string STR_TITLE_BCLK_FREQUENCY = "BCLK";
        protected const string STR_TITLE_MULTIPILIER = "Multipilier";
        protected const string STR_TITLE_MEMORY_FREQUENCY = "DDR";
        /// <summary>
        /// Shared vendor-specific processor object, filled in by InitCpuObject. It stays null when
        /// the vendor is neither Intel nor AMD.
        /// </summary>
        protected GenericCPU m_cpuInfo = null;
        /// <summary>
        /// Created only when the memory ratio falls back to the setup table, then reused.
        /// </summary>
        protected EasySetupTable m_ezSetupTableMgr;

        public abstract void GetCurrentMonitoredData(ref HardwareMonitoredDataCollection pHwMonitoredDatas);
        public abstract void GetCurrentMonitoredData(
                            ref HardwareMonitoredDataCollection pHwMonitoredDatas,
                            bool bFrequencyDatas);
        public abstract void GetCurrentMonitoredData(
                            ref HardwareMonitoredDataCollection pHwMonitoredDatas,
                            bool bFrequencyDatas, bool bProcessorEnergyDatas);
        public abstract void GetCurrentMonitoredData(
                            SensorTypes sensorType,
                            ref HardwareMonitoredDataCollection pHwMonitoredDatas);
        public abstract bool IsSubzeroTemperatureDeviceUUID(ushort targetDeviceUUID);

        #region [accessor]
        public bool Supported { get; protected set; }
        public bool EnableMultiLanguage { get; protected set; }
        
        public int FanCount { get; protected set; }
        public int VoltageCount { get; protected set; }
        public int TemperatureCount { get; protected set; }

        /// <summary>
        /// Zero means no usable ratio is known yet. RetrieveMemoryFrequency looks it up again on
        /// every call until a nonzero ratio is stored.
        /// </summary>
        public float MemoryRatio { get; protected set; }
        #endregion

        /// <summary>
        /// Does nothing once the reference is set. Otherwise a GenericCPU is built just to read the
        /// vendor, and an IntelCPU or AmdCPU is stored. Other vendors leave the reference null.
        /// </summary>
        protected void InitCpuObject(ref GenericCPU pProcessorManager)
        {
            if (pProcessorManager != null) return;

            GenericCPU cpuInfo = new GenericCPU();
            switch (cpuInfo.Vendor)
            {
                case ProcessorVendors.Intel:
                    pProcessorManager = new IntelCPU();
                    break;

                case ProcessorVendors.AMD:
                    pProcessorManager = new AmdCPU();
                    break;

                default:
                    break;
            }
        }

        protected void RetrieveCurrentFrequency(ref HardwareMonitoredDataCollection pHwMonitoredDatas)
        {
            // Clears the output first, so it holds only this call's readings.
            if (pHwMonitoredDatas.Count > 0) pHwMonitoredDatas.Clear();

            string cpuFrequency, bclkFrequency, multipilier;
            DateTime detectTime;

            // CPU frequency, BCLK frequency and multipilier
            try
            {
                InitCpuObject(ref m_cpuInfo);
                m_cpuInfo.GetCurrentFrequency(out cpuFrequency, out bclkFrequency, out multipilier);

                // One timestamp is shared by all four readings, including the later memory
                // reading.
                detectTime = DateTime.Now;

                HardwareMonitoredData hwMonitoredData = new HardwareMonitoredData();
                hwMonitoredData.Title = STR_TITLE_CPU_FREQUENCY;
                // Fixed device IDs: 256 for CPU, 257 for BCLK and 258 for the multiplier. The
                // memory reading below uses 259.
                hwMonitoredData.DeviceUUID = 256;
                hwMonitoredData.DisplayItem = true;
                hwMonitoredData.DetectionTime = detectTime;
                hwMonitoredData.Type = SensorTypes.Frequency;
                float fTempValue = 0;
                string strTemp = string.Empty;
                // The conversion yields a number for Value and a unit string for Unit from the
                // frequency text.
                ConvertBaseDataType.ToSingle(cpuFrequency, out fTempValue, out strTemp);
                hwMonitoredData.Value = fTempValue;
                hwMonitoredData.Unit = strTemp;

                HardwareMonitoredData hwMonitoredData4Bclk = new HardwareMonitoredData();
                hwMonitoredData4Bclk.Title = STR_TITLE_BCLK_FREQUENCY;
                hwMonitoredData4Bclk.DeviceUUID = 257;
                hwMonitoredData4Bclk.DisplayItem = true;
                hwMonitoredData4Bclk.DetectionTime = detectTime;
                hwMonitoredData4Bclk.Type = SensorTypes.Frequency;
                fTempValue = 0;
                strTemp = string.Empty;
                ConvertBaseDataType.ToSingle(bclkFrequency, out fTempValue, out strTemp);
                hwMonitoredData4Bclk.Value = fTempValue;
                hwMonitoredData4Bclk.Unit = strTemp;

                HardwareMonitoredData hwMonitoredData4Multipilier = new HardwareMonitoredData();
                hwMonitoredData4Multipilier.Title = STR_TITLE_MULTIPILIER;
                hwMonitoredData4Multipilier.DeviceUUID = 258;
                hwMonitoredData4Multipilier.DisplayItem = true;
                hwMonitoredData4Multipilier.DetectionTime = detectTime;
                hwMonitoredData4Multipilier.Type = SensorTypes.Frequency;
                fTempValue = 0;
                strTemp = string.Empty;
                ConvertBaseDataType.ToSingle(multipilier, out fTempValue, out strTemp);
                hwMonitoredData4Multipilier.Value = fTempValue;
                hwMonitoredData4Multipilier.Unit = strTemp;

                // All three readings are added only after each is built, so an exception above
                // leaves the collection empty.
                pHwMonitoredDatas.Add(hwMonitoredData);
                pHwMonitoredDatas.Add(hwMonitoredData4Bclk);
                pHwMonitoredDatas.Add(hwMonitoredData4Multipilier);
            }
            catch
            {
                throw;
            }

            // memory frequency
            try
            {
                string memoryFrequency = string.Empty;
                // Memory frequency is derived from the BCLK text. The empty catch below means a
                // failure just omits this reading and keeps the three CPU readings.
                RetrieveMemoryFrequency(bclkFrequency, ref memoryFrequency);

                HardwareMonitoredData hwMonitoredData = new HardwareMonitoredData();
                hwMonitoredData.Title = STR_TITLE_MEMORY_FREQUENCY;
                hwMonitoredData.DeviceUUID = 259;
                hwMonitoredData.DisplayItem = true;
                hwMonitoredData.DetectionTime = detectTime;
                hwMonitoredData.Type = SensorTypes.Frequency;
                float fTempValue = 0;
                string strTemp = string.Empty;
                ConvertBaseDataType.ToSingle(memoryFrequency, out fTempValue, out strTemp);
                hwMonitoredData.Value = fTempValue;
                hwMonitoredData.Unit = strTemp;

                pHwMonitoredDatas.Add(hwMonitoredData);
            }
            catch
            {
            }
        }

        protected void RetrieveCurrentFrequency(out string cpuFrequency, out string bclkFrequency, out string multipilier)
        {
            // Outputs start empty so they hold a value even though errors are rethrown.
            cpuFrequency = bclkFrequency = multipilier = string.Empty;
            try
            {
                InitCpuObject(ref m_cpuInfo);
                m_cpuInfo.GetCurrentFrequency(out cpuFrequency, out bclkFrequency, out multipilier);
            }
            catch
            {
                throw;
            }
        }

        protected void RetrieveCurrentMonitoredData(
                                SensorTypes type,
                                ref HardwareMonitoredDataCollection pAllHwMonitoredDatas,
                                ref HardwareMonitoredDataCollection pHwMonitoredDatas)
        {
            // Clears the output, then copies into it only the readings whose Type matches. An
            // empty source gives an empty result.
            if (pHwMonitoredDatas.Count > 0) pHwMonitoredDatas.Clear();
            if (pAllHwMonitoredDatas.Count == 0) return;

            try
            {
                foreach (HardwareMonitoredData hwMonitoredData in pAllHwMonitoredDatas)
                {
                    if (hwMonitoredData.Type == type)
                        pHwMonitoredDatas.Add(hwMonitoredData);
                }
            }
            catch
            {
                throw;
            }
        }
        protected void RetrieveMemoryFrequency(string bclkFrequency, ref string pMemoryFrequency)
        {
            float fMemoryFrequency = 0;
            float fMemoryRatio = 0;

            // Returned as-is when the BCLK text is empty.
            pMemoryFrequency = "0.00 MHZ";
            if (bclkFrequency.Length == 0) return;

            try
            {
                fMemoryRatio = MemoryRatio;

                // A zero ratio is treated as not yet known. The looked-up value is stored even if
                // it is zero, so a failed lookup is tried again next call.
                if (fMemoryRatio == 0)
                {
                    RetrieveMemoryRatio(ref fMemoryRatio);
                    MemoryRatio = fMemoryRatio;
                }

                CalculateMemoryFrequency(bclkFrequency, fMemoryRatio, ref fMemoryFrequency);
                // A fixed en-US culture keeps the decimal separator a period, whatever the
                // machine's culture is.
                System.Globalization.CultureInfo enus = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                // If the BCLK text converts to 100 and the ratio is 26.67, the product 2667 is
                // formatted as "2667 MHZ".
                pMemoryFrequency = string.Format(enus, "{0} MHZ", fMemoryFrequency);
            }
            catch
            {
                throw;
            }
        }
        protected void CalculateMemoryFrequency(string bclkFrequency, float memoryRatio, ref float pMemoryFrequency)
        {
            pMemoryFrequency = 0;
            if (bclkFrequency.Length == 0) return;
            // An empty BCLK string or a zero ratio leaves the result at 0.
            if (memoryRatio == 0) return;
            
            try
            {
                string strTemp = string.Empty;
                float fTemp = 0;
                ConvertBaseDataType.ToSingle(bclkFrequency, out fTemp, out strTemp);
                // Text that converts to 0 also gives a memory frequency of 0.
                if (fTemp == 0) return;

                float fMemoryFrequency = fTemp * memoryRatio;
                // Rounded to two decimal places. For example, 99.8 × 8 = 798.4 stays 798.4.
                pMemoryFrequency = Convert.ToSingle(Math.Round(fMemoryFrequency, 2));
            }
            catch
            {
                throw;
            }
        }
        protected void RetrieveMemoryRatio(ref float pMemoryRatio)
        {
            try
            {
                InitCpuObject(ref m_cpuInfo);

                // Only Intel tries the memory controller. AMD and unknown vendors start at 0, and
                // any 0 falls through to the setup table.
                switch (m_cpuInfo.Vendor)
                {
                    case ProcessorVendors.Intel:
                        RetrieveMemoryRatioFromMmio(out pMemoryRatio);
                        break;

                    case ProcessorVendors.AMD:
                    default:
                        pMemoryRatio = 0;
                        break;
                }

                if(pMemoryRatio == 0)
                    RetrieveMemoryRatioFromEasySetupTable(ref pMemoryRatio);
            }
            catch
            {
                throw;
            }
        }

        private void RetrieveMemoryRatioFromMmio(out float pMemoryRatio)
        {
            pMemoryRatio = 0;
            try
            {
                InitCpuObject(ref m_cpuInfo);
                // Unknown vendors leave m_cpuInfo null, so the ratio stays 0.
                if (m_cpuInfo == null) return;

                IntelCPU intelCPU = m_cpuInfo as IntelCPU;
                MemoryController memoryController = new MemoryController(intelCPU.DieCodeName);
                // Any exception from the controller becomes ratio 0, which makes
                // RetrieveMemoryRatio use the setup table.
                memoryController.GetRatio(out pMemoryRatio);
            }
            catch
            {
                pMemoryRatio = 0;
            }
        }
        protected void RetrieveMemoryRatioFromEasySetupTable(ref float pMemoryRatio)
        {
            // Reset before the lookup. Unlike the controller path, errors here are rethrown to the
            // caller.
            pMemoryRatio = 0;
            try
            {
                if (m_ezSetupTableMgr == null)
                    m_ezSetupTableMgr = new EasySetupTable();

                m_ezSetupTableMgr.GetMemoryRatio(out pMemoryRatio);
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Chooses the energy reader by vendor. For other vendors the collection is left untouched,
        /// not cleared.
        /// </summary>
        protected void RetrieveCurrentEnergy(
                                        ref HardwareMonitoredDataCollection pHwMonitoredDatas)
        {
            InitCpuObject(ref m_cpuInfo);

            switch (m_cpuInfo.Vendor)
            {
                case ProcessorVendors.Intel:
                    RetrieveCurrentEnergy4Intel(ref pHwMonitoredDatas);
                    break;

                case ProcessorVendors.AMD:
                    RetrieveCurrentEnergy4Amd(ref pHwMonitoredDatas);
                    break;

                default:
                    break;
            }
        }

        protected void RetrieveCurrentEnergy4Intel(
                                ref HardwareMonitoredDataCollection pHwMonitoredDatas)
        {
            string sensorTitle = string.Empty;
            // Starting ID. RetrieveCustomDeviceUUID overwrites it for each item.
            HardwareMonitorCustomDeviceUUID deviceUUID = 
                                    HardwareMonitorCustomDeviceUUID.CpuEnergyPackage;

            // A null collection is ignored. Otherwise it is cleared, so the early returns below
            // leave it empty.
            if (pHwMonitoredDatas == null) return;
            if (pHwMonitoredDatas.Count > 0) pHwMonitoredDatas.Clear();

            try
            {
                InitCpuObject(ref m_cpuInfo);
                if (m_cpuInfo == null) return;

                IntelCPU intelCPU = m_cpuInfo as IntelCPU;
                List<IntelEnergyConsumption> intelEnergyDatas = new List<IntelEnergyConsumption>();

                // When the CPU does not report power and energy status, no readings are produced.
                if (!intelCPU.SupportPowerEnergyStatus) return;

                intelCPU.GetEnergyConsumption(ref intelEnergyDatas);

                foreach (IntelEnergyConsumption item in intelEnergyDatas)
                {
                    intelCPU.GetTitle(item.Type, ref sensorTitle);
                    // Energy items with no title are skipped and get no reading.
                    if (string.IsNullOrEmpty(sensorTitle)) continue;

                    RetrieveCustomDeviceUUID(item.Type, ref deviceUUID);
                    
                    HardwareMonitoredData hwMonitoredData = new HardwareMonitoredData();
                    hwMonitoredData.Title = sensorTitle;
                    hwMonitoredData.DeviceUUID = (ushort)deviceUUID;
                    hwMonitoredData.DisplayItem = true;
                    hwMonitoredData.DetectionTime = item.DetectTime;
                    hwMonitoredData.Type = SensorTypes.Power;
                    // Rounded to two decimals and labelled in watts. For example, 12.3456 becomes
                    // 12.35.
                    hwMonitoredData.Value = Convert.ToSingle(Math.Round(item.EnergyConsumed, 2));
                    hwMonitoredData.Unit = "W";
                    pHwMonitoredDatas.Add(hwMonitoredData);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps an Intel energy sensor type to its custom device ID. Unrecognised types fall back
        /// to the package ID, so two readings can share that ID.
        /// </summary>
        protected void RetrieveCustomDeviceUUID(
                                                IntelEnergySensorTypes type,
                                                ref HardwareMonitorCustomDeviceUUID pTargetDeviceUUID)
        {
            switch (type)
            {
                case IntelEnergySensorTypes.CpuPackage:
                    pTargetDeviceUUID = HardwareMonitorCustomDeviceUUID.CpuEnergyPackage;
                    break;

                case IntelEnergySensorTypes.CpuDRAM:
                    pTargetDeviceUUID = HardwareMonitorCustomDeviceUUID.CpuEnergyDram;
                    break;

                case IntelEnergySensorTypes.CpuCores:
                    pTargetDeviceUUID = HardwareMonitorCustomDeviceUUID.CpuEnergyCores;
                    break;

                case IntelEnergySensorTypes.CpuGraphics:
                    pTargetDeviceUUID = HardwareMonitorCustomDeviceUUID.CpuEnergyGraphics;
                    break;

                default:
                    pTargetDeviceUUID = HardwareMonitorCustomDeviceUUID.CpuEnergyPackage;
                    break;
            }
        }
    }
}
