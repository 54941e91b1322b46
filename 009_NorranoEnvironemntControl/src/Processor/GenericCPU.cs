/*
 * Reads processor identity and state from CPUID and model-specific registers of the first
 * processor and turns the bit fields into display text. The constructor opens the Opcode access,
 * takes the vendor from leaf 0 and the signature from leaf 1, and closes it again. The signature
 * texts are derived from the stored ProcessorSignature; other members query CPUID or the MSRs
 * afresh on each call. CodeName, Socket, Technology and Revision return empty text, and only
 * CodeName can be overridden.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using bralezo;
using Interop.gbtlib;

namespace Norrano.EnvironemntControl.Processor
{
    /// <summary>
    /// The processor as CPUID and its MSRs describe it: maker, signature and current clocks.
    /// </summary>
    public class GenericCPU
    {
        private const uint MSR_IA32_PERF_STATUS = 0x198;
        private const ulong VAL_FIRST_PROCESSOR = 0x01;

        public GenericCPU()
        {
            uint eax, ebx, ecx, edx;
            Opcode.Open();
            if (Opcode.CpuidTx(0, 0, out eax, out ebx, out ecx, out edx, VAL_FIRST_PROCESSOR))
            {
                // The vendor text is the bytes of EBX, EDX and ECX in that order, four ASCII
                // characters each; any other order would garble it.
                string vendor = Encoding.ASCII.GetString(BitConverter.GetBytes(ebx)) + Encoding.ASCII.GetString(BitConverter.GetBytes(edx)) + Encoding.ASCII.GetString(BitConverter.GetBytes(ecx));
                // Any other vendor text maps to ProcessorVendors.Intel. If the CPUID call fails,
                // Vendor keeps its default value.
                Vendor = (vendor == "AuthenticAMD") ? ProcessorVendors.AMD : ProcessorVendors.Intel;
            }
            uint processorSignature;
            // The signature is read before Close, while the Opcode access is still open.
            RetrieveProcessorSignature(out processorSignature);
            ProcessorSignature = processorSignature;
            Opcode.Close();
        }

        public ProcessorVendors Vendor { get; protected set; }

        /// <summary>
        /// CPUID leaf 1 EAX: family, model and stepping.
        /// </summary>
        public uint ProcessorSignature { get; protected set; }

        /// <summary>
        /// The current processor clock, base clock (CPUID leaf 0x16 bus frequency) and ratio
        /// (IA32_PERF_STATUS bits 8 to 15), as "4300.00 MHz", "100.00 MHz" and "43 x".
        /// </summary>
        public void GetCurrentFrequency(out string pCpuFrequency, out string pBclkFrequency, out string pMultiplier)
        {
            uint eax, ebx, ecx, edx;
            ulong perfStatus;
            Opcode.CpuidTx(0x16, 0, out eax, out ebx, out ecx, out edx, VAL_FIRST_PROCESSOR);
            NativeYccMethods.ReadMSR(MSR_IA32_PERF_STATUS, out perfStatus);

            // Leaf 0x16 ECX is taken as the base clock in MHz. Example: with PERF_STATUS 0x2B00
            // the ratio is (0x2B00 >> 8) & 0xFF = 43. Invariant culture keeps a dot as the decimal
            // separator under any locale.
            float bclk = ecx;
            uint ratio = (uint)((perfStatus >> 8) & 0xFF);
            pCpuFrequency = string.Format(CultureInfo.InvariantCulture, "{0:F2} MHz", bclk * ratio);
            pBclkFrequency = string.Format(CultureInfo.InvariantCulture, "{0:F2} MHz", bclk);
            pMultiplier = string.Format(CultureInfo.InvariantCulture, "{0} x", ratio);
        }

        #region Identity texts
        /// <summary>
        /// The brand string (CPUID leaves 0x80000002 to 0x80000004).
        /// </summary>
        public string Name
        {
            get
            {
                StringBuilder brand = new StringBuilder();
                for (uint leaf = 0x80000002; leaf <= 0x80000004; leaf++)
                {
                    uint[] registers = Cpuid(leaf, 0);
                    foreach (uint register in registers)
                        brand.Append(Encoding.ASCII.GetString(BitConverter.GetBytes(register)));
                }
                // The 48 bytes come from three leaves of four registers each, appended EAX to EDX.
                // Trailing NUL padding is cut first, then surrounding spaces.
                return brand.ToString().TrimEnd('\0').Trim();
            }
        }

        public virtual string CodeName { get { return string.Empty; } }
        public string Specification { get { return Name; } }
        public string Socket { get { return string.Empty; } }
        public string Technology { get { return string.Empty; } }
        public string Revision { get { return string.Empty; } }

        /// <summary>
        /// Thermal design power (MSR 0x614 bits 0-14, in the units of MSR 0x606 bits 0-3).
        /// </summary>
        public string TDP
        {
            get
            {
                ulong sku, unit;
                if (!NativeYccMethods.ReadMSR(0x614, out sku) || !NativeYccMethods.ReadMSR(0x606, out unit)) return string.Empty;
                // Example: power field 1000 and unit field 3 give 1000 / 2³ = "125 W"; if either
                // read fails the text is empty.
                return string.Format(CultureInfo.InvariantCulture, "{0} W", (sku & 0x7FFF) / (double)(1 << (int)(unit & 0xF)));
            }
        }

        /// <summary>
        /// Core voltage of IA32_PERF_STATUS bits 32-47, in 1/8192 V.
        /// </summary>
        public string CoreVoltage
        {
            get
            {
                ulong perfStatus;
                NativeYccMethods.ReadMSR(MSR_IA32_PERF_STATUS, out perfStatus);
                // Example: bits 32-47 holding 9830 give 9830 / 8192 ≈ "1.200 V".
                return string.Format(CultureInfo.InvariantCulture, "{0:F3} V", ((perfStatus >> 32) & 0xFFFF) / 8192.0);
            }
        }

        /// <summary>
        /// Example signature 0x000906EA gives Stepping "A", Model "E", Family "6", ExtModel "9E"
        /// (extended model 9 above model E) and ExtFamily "6" (6 plus extended family 0).
        /// </summary>
        public string Family { get { return string.Format("{0:X}", (ProcessorSignature >> 8) & 0xF); } }
        public string Model { get { return string.Format("{0:X}", (ProcessorSignature >> 4) & 0xF); } }
        public string Stepping { get { return string.Format("{0:X}", ProcessorSignature & 0xF); } }
        public string ExtFamily { get { return string.Format("{0:X}", ((ProcessorSignature >> 8) & 0xF) + ((ProcessorSignature >> 20) & 0xFF)); } }
        public string ExtModel { get { return string.Format("{0:X}", (((ProcessorSignature >> 16) & 0xF) << 4) | ((ProcessorSignature >> 4) & 0xF)); } }

        /// <summary>
        /// Instruction sets of CPUID leaf 1 (and 0x80000001 for 64-bit).
        /// </summary>
        public string Instrcutions
        {
            get
            {
                uint[] leaf1 = Cpuid(1, 0);
                uint[] extended = Cpuid(0x80000001, 0);
                // names and present pair up by index, so both arrays must keep the same order and
                // length. EM64T is the only flag taken from leaf 0x80000001 (EDX bit 29).
                string[] names = { "MMX", "SSE", "SSE2", "SSE3", "SSSE3", "SSE4.1", "SSE4.2", "EM64T", "VT-x", "AES", "AVX" };
                bool[] present = { (leaf1[3] & (1u << 23)) != 0, (leaf1[3] & (1u << 25)) != 0, (leaf1[3] & (1u << 26)) != 0,
                    (leaf1[2] & 1u) != 0, (leaf1[2] & (1u << 9)) != 0, (leaf1[2] & (1u << 19)) != 0, (leaf1[2] & (1u << 20)) != 0,
                    (extended[3] & (1u << 29)) != 0, (leaf1[2] & (1u << 5)) != 0, (leaf1[2] & (1u << 25)) != 0, (leaf1[2] & (1u << 28)) != 0 };
                // Only present names are joined, e.g. "MMX, SSE, SSE2" when no other flag is set;
                // with none the text is empty.
                return string.Join(", ", names.Where((name, i) => present[i]));
            }
        }

        /// <summary>
        /// L1Trace asks for type 2, the instruction cache, at level 1.
        /// </summary>
        public string L1DataCache { get { return CacheSize(1, 1); } }
        public string L1Trace { get { return CacheSize(1, 2); } }
        public string L2Cache { get { return CacheSize(2, 3); } }
        public string L3Cache { get { return CacheSize(3, 3); } }

        /// <summary>
        /// Cores of the package (CPUID leaf 4, EAX bits 26-31, plus one).
        /// </summary>
        public string CoreCount { get { return (((Cpuid(4, 0)[0] >> 26) & 0x3F) + 1).ToString(); } }

        /// <summary>
        /// Logical processors of the package (CPUID leaf 1, EBX bits 16-23).
        /// </summary>
        public string ThreadCount { get { return ((Cpuid(1, 0)[1] >> 16) & 0xFF).ToString(); } }

        /// <summary>
        /// Size of the cache of a level and type (1 data, 2 instruction, 3 unified) that CPUID
        /// leaf 4 lists: ways × partitions × line size × sets.
        /// </summary>
        private static string CacheSize(uint level, uint type)
        {
            // Sub-leaves are scanned from 0. A type field of 0 ends the list and at most eight are
            // tried, so no match gives empty text.
            for (uint index = 0; index < 8; index++)
            {
                uint[] cache = Cpuid(4, index);
                if ((cache[0] & 0x1F) == 0) break;
                if ((cache[0] & 0x1F) != type || ((cache[0] >> 5) & 0x7) != level) continue;
                // Each field is stored minus one. Example: 8 ways, 1 partition, 64-byte lines and
                // 64 sets give 8 × 1 × 64 × 64 = 32768 bytes, shown as "32 KB". The first factor
                // is widened to ulong so the product cannot wrap at 32 bits.
                ulong bytes = (ulong)(((cache[1] >> 22) & 0x3FF) + 1) * (((cache[1] >> 12) & 0x3FF) + 1) * ((cache[1] & 0xFFF) + 1) * (cache[2] + 1);
                return string.Format("{0} KB", bytes / 1024);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns EAX, EBX, ECX and EDX at indices 0 to 3, which the members above index by
        /// position.
        /// </summary>
        private static uint[] Cpuid(uint leaf, uint subLeaf)
        {
            uint eax, ebx, ecx, edx;
            Opcode.CpuidTx(leaf, subLeaf, out eax, out ebx, out ecx, out edx, VAL_FIRST_PROCESSOR);
            return new[] { eax, ebx, ecx, edx };
        }
        #endregion

        protected void RetrieveProcessorSignature(out uint pProcessorSignature)
        {
            uint ebx, ecx, edx;
            // A failed CPUID call yields signature 0, so every signature text then reads "0".
            if (!Opcode.CpuidTx(1, 0, out pProcessorSignature, out ebx, out ecx, out edx, VAL_FIRST_PROCESSOR))
            {
                pProcessorSignature = 0;
            }
        }
    }
}
