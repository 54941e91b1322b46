/*
 * Identifies an Intel processor at construction and exposes power readings from its energy
 * counters. The constructor opens the Opcode interface, reads the processor signature, maps it to
 * a code name, closes the interface and stores both results. Mapping the name also writes it as a
 * string under the 32-bit view of HKEY_LOCAL_MACHINE. Power readings keep the last counter value
 * and time per domain in an instance dictionary, so each GetEnergyConsumption call measures power
 * since the previous call on the same object. GetTitle supplies a display name for each domain.
 */
namespace Norrano.EnvironemntControl.Processor.Intel{
    using System;
    using System.Collections.Generic;
    using Microsoft.Win32;
    using bralezo;
    using Interop.gbtlib;

    public class IntelCPU : GenericCPU
    {
        const string REG_EASYTUNE_KEY = @"SOFTWARE\Norrano\EasyTune";
        const string REG_CPU_NAME = "CPU_NAME";
        /// <summary>
        /// Any exception from the registry write during the code-name lookup propagates out of the
        /// constructor.
        /// </summary>
        public IntelCPU()
        {
            IntelCodeName pDieCodeName = IntelCodeName.Unknown;
            uint processorSignature = 0;
            //Retrieve Die Name and ProcessorSignature
            Opcode.Open();
            RetrieveProcessorSignature(out processorSignature);
            this.ProcessorSignature = processorSignature;
            RetrieveCodeName(processorSignature , out pDieCodeName);
            this.DieCodeName = pDieCodeName;
            Opcode.Close();
        }

        public IntelCodeName DieCodeName { get; set; }
        /// <summary>
        /// The code name is the enum member's name, such as "IvyBridgeE" or "Unknown".
        /// </summary>
        public override string CodeName { get { return DieCodeName.ToString(); } }
        public uint FlexRatio { get; set; }

        /// <summary>
        /// Clearing the low 4 bits (the stepping field of the CPUID leaf 1 signature) lets every
        /// stepping of a model match. Example: 0x306A9 becomes 0x306A0 and maps to IvyBridge. Every
        /// branch, Unknown included, also records the chosen name in the registry.
        /// </summary>
        protected void RetrieveCodeName(uint processorSignature, out IntelCodeName pDieCodeName)
        {
            uint processorSignatureExtended = 0;
            pDieCodeName = IntelCodeName.Unknown;
            processorSignatureExtended = processorSignature & 0xFFFFFFF0;
            if (processorSignatureExtended == 0x206A0)
            {
                pDieCodeName = IntelCodeName.SandyBridge;
                UpdateSTRRegistry(REG_EASYTUNE_KEY, REG_CPU_NAME, "SandyBridge");
            }
            else if (processorSignatureExtended == 0x306A0)
            {
                pDieCodeName = IntelCodeName.IvyBridge;
                UpdateSTRRegistry(REG_EASYTUNE_KEY, REG_CPU_NAME, "IvyBridge");
            }
            else if (processorSignatureExtended == 0x206D0)
            {
                pDieCodeName = IntelCodeName.SandyBridgeE;
                UpdateSTRRegistry(REG_EASYTUNE_KEY, REG_CPU_NAME, "SandyBridgeE");
            }
            else if (processorSignatureExtended == 0x306E0)
            {
                pDieCodeName = IntelCodeName.IvyBridgeE;
                UpdateSTRRegistry(REG_EASYTUNE_KEY, REG_CPU_NAME, "IvyBridgeE");
            }
            else if (processorSignatureExtended == 0x306C0)
            {
                pDieCodeName = IntelCodeName.Haswell;
                UpdateSTRRegistry(REG_EASYTUNE_KEY, REG_CPU_NAME, "Haswell");
            }
            else
            {
                pDieCodeName = IntelCodeName.Unknown;
                UpdateSTRRegistry(REG_EASYTUNE_KEY, REG_CPU_NAME, "Unknown");
            }
        }

        /// <summary>
        /// Same mapping as the overload above, but this one reads the signature itself through
        /// CPUID leaf 1. If that call fails, the result stays Unknown and the registry is not
        /// touched.
        /// </summary>
        protected void RetrieveCodeName(out IntelCodeName pDieCodeName)
        {
            uint rawProcessorSig;
            uint ebx;
            uint ecx;
            uint edx;
            ulong mask = 0x01;
            uint processorSignatureExtended = 0;

            pDieCodeName = IntelCodeName.Unknown;
            if (!Opcode.CpuidTx(1, 0, out rawProcessorSig, out ebx, out ecx, out edx, mask))
            {
                return;
            }
            
            processorSignatureExtended = rawProcessorSig & 0xFFFFFFF0;
            if (processorSignatureExtended == 0x206A0)
            {
                pDieCodeName = IntelCodeName.SandyBridge;
                UpdateSTRRegistry(REG_EASYTUNE_KEY, REG_CPU_NAME, "SandyBridge");
            }
            else if (processorSignatureExtended == 0x306A0)
            {
                pDieCodeName = IntelCodeName.IvyBridge;
                UpdateSTRRegistry(REG_EASYTUNE_KEY, REG_CPU_NAME, "IvyBridge");
            }
            else if (processorSignatureExtended == 0x206D0)
            {
                pDieCodeName = IntelCodeName.SandyBridgeE;
                UpdateSTRRegistry(REG_EASYTUNE_KEY, REG_CPU_NAME, "SandyBridgeE");
            }
            else if (processorSignatureExtended == 0x306E0)
            {
                pDieCodeName = IntelCodeName.IvyBridgeE;
                UpdateSTRRegistry(REG_EASYTUNE_KEY, REG_CPU_NAME, "IvyBridgeE");
            }
            else if (processorSignatureExtended == 0x306C0)
            {
                pDieCodeName = IntelCodeName.Haswell;
                UpdateSTRRegistry(REG_EASYTUNE_KEY, REG_CPU_NAME, "Haswell");
            }
            else
            {
                pDieCodeName = IntelCodeName.Unknown;
                UpdateSTRRegistry(REG_EASYTUNE_KEY, REG_CPU_NAME, "Unknown");
            }
        }
        #region Energy
        /// <summary>
        /// Bits 12:8 of this register give the energy status unit as a power of two.
        /// </summary>
        const uint MSR_RAPL_POWER_UNIT = 0x606;
        /// <summary>
        /// The array index serves both as the sensor type, via a cast, and as the index into
        /// STR_ENERGY_TITLES, so the enum, this array and the titles must stay in the same order.
        /// </summary>
        static readonly uint[] MSR_ENERGY_STATUS = { 0x611, 0x619, 0x639, 0x641 };
        static readonly string[] STR_ENERGY_TITLES = { "CPU Package", "CPU DRAM", "CPU Cores", "CPU Graphics" };
        /// <summary>
        /// Holds the last counter value and timestamp for each domain. It is instance state, so
        /// separate IntelCPU objects measure independently.
        /// </summary>
        readonly Dictionary<IntelEnergySensorTypes, KeyValuePair<ulong, DateTime>> m_energySamples = new Dictionary<IntelEnergySensorTypes, KeyValuePair<ulong, DateTime>>();

        /// <summary>
        /// True when the processor reports its energy units (MSR_RAPL_POWER_UNIT).
        /// </summary>
        public bool SupportPowerEnergyStatus
        {
            get
            {
                ulong unit;
                // The success flag of the read is the answer; the unit value itself is discarded.
                return NativeYccMethods.ReadMSR(MSR_RAPL_POWER_UNIT, out unit);
            }
        }

        /// <summary>
        /// The power of each energy domain the processor counts: the energy counted since the last
        /// call divided by the time between the calls, in watts (0 at the first call).
        /// </summary>
        public void GetEnergyConsumption(ref List<IntelEnergyConsumption> pEnergyDatas)
        {
            ulong unit;
            pEnergyDatas.Clear();
            if (!NativeYccMethods.ReadMSR(MSR_RAPL_POWER_UNIT, out unit)) return;
            // Example: a unit field of 14 gives 1/16384 J per count, about 61 microjoules.
            double joulesPerCount = 1.0 / (1UL << (int)((unit >> 8) & 0x1F));

            for (int i = 0; i < MSR_ENERGY_STATUS.Length; i++)
            {
                ulong counter;
                // A domain whose counter cannot be read gets no item and keeps its previous
                // sample.
                if (!NativeYccMethods.ReadMSR(MSR_ENERGY_STATUS[i], out counter)) continue;
                // The counter is 32 bits wide; masking drops anything above.
                counter &= 0xFFFFFFFF;

                IntelEnergyConsumption item = new IntelEnergyConsumption();
                item.Type = (IntelEnergySensorTypes)i;
                item.DetectTime = DateTime.Now;
                KeyValuePair<ulong, DateTime> previous;
                // The time check skips the first sample and avoids a zero or negative interval; in
                // those cases EnergyConsumed keeps its default.
                if (m_energySamples.TryGetValue(item.Type, out previous) && item.DetectTime > previous.Value)
                {
                    // Subtracting in 32 bits absorbs a counter wrap: a previous value of
                    // 0xFFFFFFF0 and a current value of 0x10 give 0x20, i.e. 32 counts.
                    ulong counted = unchecked((uint)(counter - previous.Key));
                    item.EnergyConsumed = counted * joulesPerCount / (item.DetectTime - previous.Value).TotalSeconds;
                }
                // The sample is stored even when no power was computed, so the next call has a
                // baseline.
                m_energySamples[item.Type] = new KeyValuePair<ulong, DateTime>(counter, item.DetectTime);
                pEnergyDatas.Add(item);
            }
        }

        /// <summary>
        /// A type outside the four array entries throws IndexOutOfRangeException.
        /// </summary>
        public void GetTitle(IntelEnergySensorTypes type, ref string pTitle)
        {
            pTitle = STR_ENERGY_TITLES[(int)type];
        }
        #endregion

        /// <summary>
        /// An empty keyName returns before any registry access. Otherwise the key is opened in the
        /// 32-bit view of HKEY_LOCAL_MACHINE, created if absent, and the value is written as a
        /// string.
        /// </summary>
        private void UpdateSTRRegistry(string subKey, string keyName, string strValue)
        {
            if (keyName.Length == 0)
            {//no key name
                return;
            }

            try
            {
                RegistryKey pRootKay = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey pSubKey = pRootKay.CreateSubKey(subKey);

                pSubKey.SetValue(keyName, strValue, RegistryValueKind.String);
            }
            catch (Exception) { 
                throw; 
            }
        }
    }
}
