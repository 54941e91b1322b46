/*
 * Chooses a memory timing backend by processor. The constructor reads the vendor through CPUID
 * and, for Intel parts, picks a PhysicalMemory variant by die code name. The get and set methods
 * then pass the caller's list straight to that backend and rethrow anything it raises.
 */
using System;
using System.Collections.Generic;

using bralezo.Memory;
using bralezo.CPU;
using Norrano.EnvironemntControl.Processor.Intel;

namespace bralezo
{
    public class MemoryTimingControl
    {
        /// <summary>
        /// Holds whichever of the three types the constructor picked; the timing methods use only
        /// this field.
        /// </summary>
        private PhysicalMemory m_memMgr;
        private IntelCPU m_intelCpuMgr;

        public MemoryTimingControl()
        {
            // The CPUID object is created between Opcode.Open and Opcode.Close, so its read
            // happens while Opcode is open.
            Opcode.Open();
            bralezo.CPU.CPUID cpuIdMgr = new bralezo.CPU.CPUID(0);
            Opcode.Close();

            // m_memMgr is assigned only for an Intel vendor with one of the five code names below;
            // in every other case it stays null.
            if (cpuIdMgr.Vendor == Vendor.Intel)
            {
                m_intelCpuMgr = new IntelCPU();

                if (m_intelCpuMgr.DieCodeName == IntelCodeName.SandyBridge || 
                    m_intelCpuMgr.DieCodeName == IntelCodeName.IvyBridge)
                    m_memMgr = new PhysicalMemory();
                else if (m_intelCpuMgr.DieCodeName == IntelCodeName.SandyBridgeE ||
                         m_intelCpuMgr.DieCodeName == IntelCodeName.IvyBridgeE)
                    m_memMgr = new PhysicalMemoryX79S();
                else if (m_intelCpuMgr.DieCodeName == IntelCodeName.Haswell)
                    m_memMgr = new PhysicalMemoryHaswell();
            }
        }

        public void GetMemoryTiming(ref List<MemoryTimingConfigData> pMemoryTimingConfigDatas)
        {
            try
            {
                m_memMgr.GetTimingTable(ref pMemoryTimingConfigDatas);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void SetMemoryTiming(ref List<MemoryTimingConfigData> pMemoryTimingConfigDatas)
        {
            try
            {
                m_memMgr.SetTimingTable(ref pMemoryTimingConfigDatas);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
