using System;
using System.Globalization;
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
                string vendor = Encoding.ASCII.GetString(BitConverter.GetBytes(ebx)) + Encoding.ASCII.GetString(BitConverter.GetBytes(edx)) + Encoding.ASCII.GetString(BitConverter.GetBytes(ecx));
                Vendor = (vendor == "AuthenticAMD") ? ProcessorVendors.AMD : ProcessorVendors.Intel;
            }
            uint processorSignature;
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

            float bclk = ecx;
            uint ratio = (uint)((perfStatus >> 8) & 0xFF);
            pCpuFrequency = string.Format(CultureInfo.InvariantCulture, "{0:F2} MHz", bclk * ratio);
            pBclkFrequency = string.Format(CultureInfo.InvariantCulture, "{0:F2} MHz", bclk);
            pMultiplier = string.Format(CultureInfo.InvariantCulture, "{0} x", ratio);
        }

        protected void RetrieveProcessorSignature(out uint pProcessorSignature)
        {
            uint ebx, ecx, edx;
            if (!Opcode.CpuidTx(1, 0, out pProcessorSignature, out ebx, out ecx, out edx, VAL_FIRST_PROCESSOR))
            {
                pProcessorSignature = 0;
            }
        }
    }
}
