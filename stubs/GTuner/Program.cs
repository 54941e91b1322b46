// Stand-in for the GTuner.exe tuning tool, over the simulated machine; it answers through its exit
// code. GetF 1: the base clock in MHz (CPUID leaf 0x16); SetFF n: 0 when n is a base clock the
// board takes (90 to 115 MHz), else 1; GetEV: the core voltage in hundredths of a volt (IA32_PERF_STATUS bits
// 32-47); SupEV and GetETV: 1, the voltage tuner is there; SetEV: 0; anything else: -1.
using System;
using Interop.gbtlib;

namespace GTuner
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "GetF":
                    uint eax, ebx, ecx, edx;
                    bralezo.Opcode.CpuidTx(0x16, 0, out eax, out ebx, out ecx, out edx, 1);
                    return (int)ecx;
                case "SetFF":
                    int frequency;
                    return (args.Length > 1 && int.TryParse(args[1], out frequency) && frequency >= 90 && frequency <= 115) ? 0 : 1;
                case "GetEV":
                    ulong perfStatus;
                    NativeYccMethods.ReadMSR(0x198, out perfStatus);
                    return (int)(((perfStatus >> 32) & 0xFFFF) * 100 / 8192);
                case "SupEV":
                case "GetETV":
                    return 1;
                case "SetEV":
                    return 0;
                default:
                    return -1;
            }
        }
    }
}
