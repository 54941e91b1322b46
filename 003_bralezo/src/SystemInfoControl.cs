/*
 * Collects system information for display by copying values from a CPU object, a motherboard
 * object, memory helpers and an overclock control into caller-supplied structures or strings. The
 * CPU object and the overclock control are created at construction (the control can be passed in
 * so one instance is shared), while the motherboard object is created lazily on first use. Memory
 * figures come from a fresh helper object on each call, and the DDR speed is derived from two
 * tunable parameters read through the overclock control.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

using ezflib;

using bralezo.DataStructure;
using bralezo.Memory;
using bralezo.Mainboard;
using bralezo.CPU;
using Norrano.EnvironemntControl.Processor;





namespace bralezo
{
    public class SystemInfoControl
    {
        /// <summary>
        /// Created in InitObject and never replaced, so every processor query reads the same
        /// instance.
        /// </summary>
        private GenericCPU m_cpuInfo;
        /// <summary>
        /// Null until a motherboard query needs it; InitObject sets it back to null.
        /// </summary>
        private Motherboard m_motherboardInfo;
        /// <summary>
        /// Set by InitObject, so normally non-null; GetDDRCurrentFrequency still creates one if it
        /// is null.
        /// </summary>
        private OverclockControl m_overclockMgr;

        /// <summary>
        /// With no manager given, InitObject creates a private OverclockControl.
        /// </summary>
        public SystemInfoControl()
        {
            InitObject(null);
        }

        public SystemInfoControl(OverclockControl oOverclockManager)
        {
            InitObject(oOverclockManager);
        }

        /// <summary>
        /// Fields are copied one by one; if a getter throws midway, the fields already copied keep
        /// their new values when the exception propagates.
        /// </summary>
        public void GetProcessorInfo(ref ProcessorInfo pProcessorInfo)
        {
            try
            {
                pProcessorInfo.Name = m_cpuInfo.Name;
                pProcessorInfo.CodeName = m_cpuInfo.CodeName;
                pProcessorInfo.TDP = m_cpuInfo.TDP;
                pProcessorInfo.Socket = m_cpuInfo.Socket;
                pProcessorInfo.Technology = m_cpuInfo.Technology;
                pProcessorInfo.CoreVoltage = m_cpuInfo.CoreVoltage;
                pProcessorInfo.Specification = m_cpuInfo.Specification;
                pProcessorInfo.Family = m_cpuInfo.Family;
                pProcessorInfo.Model = m_cpuInfo.Model;
                pProcessorInfo.Stepping = m_cpuInfo.Stepping;
                pProcessorInfo.ExtFamily = m_cpuInfo.ExtFamily;
                pProcessorInfo.ExtModel = m_cpuInfo.ExtModel;
                pProcessorInfo.Revision = m_cpuInfo.Revision;
                pProcessorInfo.Instrcutions = m_cpuInfo.Instrcutions;
                pProcessorInfo.L1DataCache = m_cpuInfo.L1DataCache;
                pProcessorInfo.L1Trace = m_cpuInfo.L1Trace;
                pProcessorInfo.L2Cache = m_cpuInfo.L2Cache;
                pProcessorInfo.L3Cache = m_cpuInfo.L3Cache;
                pProcessorInfo.CoreCount = m_cpuInfo.CoreCount;
                pProcessorInfo.ThreadCount = m_cpuInfo.ThreadCount;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Delegates directly to the CPU object; the three strings are formatted there.
        /// </summary>
        public void GetProcessorCurrentFrequency(out String cpuFrequency, out String bclkFrequency, out String multipilier)
        {
            try
            {
                m_cpuInfo.GetCurrentFrequency(out cpuFrequency, out bclkFrequency, out multipilier);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public void GetDDRCurrentFrequency(out String DDR)
        {
            if (m_overclockMgr == null)
            {
                m_overclockMgr = new OverclockControl();
            }
            try
            {
                // Zero marks that no memory multiplier entry has been found yet.
                float MemoryNativeMuti = 0f;
                List<TunningConfigData> readValueList = new List<TunningConfigData>();

                m_overclockMgr.GetData(OVERCLOCK_CONTROL_TYPE.Frequency, ref readValueList);

                Opcode.Open();
                CPUID cpuid = new CPUID(0);               
                Opcode.Close();

                ulong MemoryMuti = 0;

                uint M_MHZ = 0;
                // Only two tunables are used; if either appears more than once, the last
                // occurrence wins.
                foreach (TunningConfigData configData in readValueList)
                {
                    switch (configData.ApplicationId)
                    {
                        case TUNABLE_PARAMETERS.TUNABLE_Memory_Multiplier:
                            {
                                // The stored value is scaled by the first value range's Precision,
                                // so the entry needs at least one range; e.g. CurrentValue 100
                                // with Precision 1 gives 100.
                                MemoryNativeMuti = configData.CurrentValue / configData.ValueRanges[0].Precision;
                                break;
                            }
                        case TUNABLE_PARAMETERS.TUNABLE_Memory_Speed:
                            {
                                MemoryMuti = configData.CurrentValue;
                                break;
                            }
                    }
                }

      

                    // With no multiplier found the factor defaults to 100, which the division by
                    // 100 below cancels, leaving the memory speed value as it is.
                    if (MemoryNativeMuti == 0f)
                    {
                        MemoryNativeMuti = 100f;
                    }
                    // The cast truncates any fraction; e.g. factor 100 and speed 1600 give 1600
                    // MHz, and factor 133 with speed 1600 gives 133 * 1600 / 100 = 2128 MHz.
                    M_MHZ = (uint)(MemoryNativeMuti * MemoryMuti /100f);   
  
                    DDR = M_MHZ.ToString() + " MHz";
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// A new PhysicalMemory is built on each call, so no memory data is cached here.
        /// </summary>
        public void GetMemoryInfos(ref MemoryInfoCollection pMemoryCollection)
        {
            try
            {
                PhysicalMemory physicalMemory = new PhysicalMemory();
                physicalMemory.GetMemoryInfo(ref pMemoryCollection);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Both values pass by ref, so the caller's values remain wherever the helper does not
        /// assign them.
        /// </summary>
        public void GetXMPInfos(ref int XMP_Mode, ref int Memory_Speed)
        {
            try
            {
                PhysicalMemory physicalMemory = new PhysicalMemory();
                physicalMemory.GetXMPInfo(ref XMP_Mode, ref Memory_Speed);
            }
            catch (Exception ex)
            {
                throw;
            }
        }


        /// <summary>
        /// The motherboard object is created on first use and then reused by later calls.
        /// </summary>
        public void GetMotherboardInfo(ref MotherboardInfo pMotherboardInfo)
        {
            if (m_motherboardInfo == null)
            {
                m_motherboardInfo = new Motherboard();
            }

            try
            {
                pMotherboardInfo.Model = m_motherboardInfo.Model;
                pMotherboardInfo.BiosVersion = m_motherboardInfo.BiosVersion;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Empty text counts as not zero. Only the part before the first space is parsed, so "0
        /// MHz" and "0" both give true and "3600 MHz" gives false; text that does not parse,
        /// including text starting with a space, makes float.Parse throw.
        /// </summary>
        public bool IsFrequencyTextZero(string frequencyText)
        {
            bool result = false;
            if (frequencyText.Length == 0)
            {
                return result;
            }

            // A clone is changed so the current culture itself is left as it is.
            CultureInfo customCulture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            customCulture.NumberFormat.CurrencyDecimalSeparator = ".";

            string[] temp = frequencyText.Split(' ');
            float frequency = 0;
            // Without a space Split returns the whole text, so both branches parse the same
            // string.
            if (temp.Count() == 1)
            {
                frequency = float.Parse(frequencyText, NumberStyles.Any, customCulture);
            }
            else
            {
                frequency = float.Parse(temp[0], NumberStyles.Any, customCulture);
            }

            result = (frequency == 0 ? true : false);
            return result;
        }

        /// <summary>
        /// Uses the same lazily created motherboard object as GetMotherboardInfo.
        /// </summary>
        public bool IsSupportAutoTuning()
        {
            if (m_motherboardInfo == null)
            {
                m_motherboardInfo = new Motherboard();
            }

            return m_motherboardInfo.IsSupportAutoTuning();
        }


        #region Private Methods

        /// <summary>
        /// Shared by both constructors; the motherboard object is left for lazy creation.
        /// </summary>
        private void InitObject(OverclockControl oOverclockManager)
        {
            if (oOverclockManager != null)
            {
                m_overclockMgr = oOverclockManager;
            }
            else
            {
                m_overclockMgr = new OverclockControl();
            }
            m_cpuInfo = new GenericCPU();
            m_motherboardInfo = null;
        }

        #endregion
    }
}
