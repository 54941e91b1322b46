// Stand-in for the driver library Interop.gbtlib: the calls the parts make, each answered from the
// simulated machine (Machine.cs) instead of the hardware.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;

namespace Interop.gbtlib
{
    /// <summary>Port, MSR, physical memory and SMI access.</summary>
    public static class NativeYccMethods
    {
        static readonly Dictionary<ulong, KeyValuePair<long, int>> s_maps = new Dictionary<ulong, KeyValuePair<long, int>>();

        public static byte gb_inp(ushort port) { return Machine.InByte(port); }
        public static void gb_outp(ushort port, byte value) { Machine.OutByte(port, value); }
        public static uint gb_inpd(uint port) { return Machine.InDword((ushort)port); }
        public static void gb_outpd(uint port, ulong value) { Machine.OutDword((ushort)port, (uint)value); }

        public static bool ReadMSR(uint index, out ulong value) { return Machine.ReadMsr(index, out value); }
        public static bool WriteMSR(uint index, ref ulong value) { return Machine.WriteMsr(index, value); }

        /// <summary>
        /// Maps simulated physical memory: returns a pointer to unmanaged memory holding a copy of
        /// the bytes; writes through it reach the machine at <see cref="UnMapMemEx"/>.
        /// </summary>
        public static ulong MapMemEx(long physicalAddress, ulong length)
        {
            if (length == 0 || length > int.MaxValue)
                return 0;
            // A mapping covers whole 8-byte words, as the callers read and write words in it.
            byte[] bytes = new byte[(length + 7) & ~7UL];
            Machine.ReadMemory(physicalAddress, bytes);
            IntPtr pointer = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, pointer, bytes.Length);
            lock (s_maps)
                s_maps[(ulong)pointer.ToInt64()] = new KeyValuePair<long, int>(physicalAddress, bytes.Length);
            return (ulong)pointer.ToInt64();
        }

        public static void UnMapMemEx(ulong mappedAddress)
        {
            KeyValuePair<long, int> map;
            lock (s_maps)
            {
                if (!s_maps.TryGetValue(mappedAddress, out map))
                    return;
                s_maps.Remove(mappedAddress);
            }
            byte[] bytes = new byte[map.Value];
            Marshal.Copy(new IntPtr((long)mappedAddress), bytes, 0, bytes.Length);
            Machine.WriteMemory(map.Key, bytes);
            Marshal.FreeHGlobal(new IntPtr((long)mappedAddress));
        }

        /// <summary>
        /// Software SMI: the first Smi entry of the machine file whose in1..in7 attributes match the
        /// registers gives their new values (out1..out7). No entry: the call fails.
        /// </summary>
        public static bool SMICmd(ref uint a1, ref uint a2, ref uint a3, ref uint a4, ref uint a5, ref uint a6, ref uint a7)
        {
            uint[] registers = { a1, a2, a3, a4, a5, a6, a7 };
            XElement answer = Machine.Root.Elements("Smi").FirstOrDefault(e =>
                Enumerable.Range(1, 7).All(i => e.Attribute("in" + i) == null || (uint)Machine.Number(e, "in" + i) == registers[i - 1]));
            if (answer == null)
                return false;
            for (int i = 1; i <= 7; i++)
                if (answer.Attribute("out" + i) != null)
                    registers[i - 1] = (uint)Machine.Number(answer, "out" + i);
            a1 = registers[0]; a2 = registers[1]; a3 = registers[2]; a4 = registers[3];
            a5 = registers[4]; a6 = registers[5]; a7 = registers[6];
            return true;
        }
    }

    /// <summary>Board queries (function 2 model, 16 BIOS version) answered by MbApi entries (none in the default file).</summary>
    public static class NativeMbApi
    {
        public enum _Func_Inquire
        {
            FI_Product_Name = 2,
            FI_BIOS_Version = 16,
        }

        public static int GBFunc(int function, int index, string input, StringBuilder answer)
        {
            return Answer("MbApi", function, index, answer);
        }

        public static int GBFunc(int function, int index, StringBuilder input, StringBuilder answer)
        {
            return Answer("MbApi", function, index, answer);
        }

        internal static int Answer(string name, int function, int index, StringBuilder answer)
        {
            XElement entry = Machine.Root.Elements(name).FirstOrDefault(e => Machine.Number(e, "function") == function
                && (e.Attribute("index") == null || Machine.Number(e, "index") == index));
            if (entry == null)
                return 0;
            answer.Append(entry.Value);
            return 1;
        }
    }

    /// <summary>Memory module queries answered by MemoryApi entries (function, module index).</summary>
    public static class NativeMemoryApi
    {
        public static int GBFunc1(int function, int index, StringBuilder input, IntPtr reserved, StringBuilder answer)
        {
            return NativeMbApi.Answer("MemoryApi", function, index, answer);
        }
    }

    /// <summary>
    /// A graphics card's clocks: a Gpu entry lists, per attribute, the values for selector 1 current,
    /// 2 minimum, 3 maximum, 4 default and 5 step; a change sets the current value (the NVIDIA
    /// interface takes clocks and voltage as offsets from the default).
    /// </summary>
    internal static class GpuStore
    {
        public static XElement Card(string api)
        {
            return Machine.Root.Elements("Gpu").FirstOrDefault(e => (string)e.Attribute("api") == api);
        }

        public static int Get(string api, string name, int selector)
        {
            XElement card = Card(api);
            if (card == null || card.Attribute(name) == null || selector < 1)
                return 0;
            string[] values = ((string)card.Attribute(name)).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return selector <= values.Length ? (int)Machine.Number(values[selector - 1]) : 0;
        }

        /// <summary>
        /// Sets the current value; with bOffset the value is an offset from the default.
        /// </summary>
        public static bool Set(string api, string name, int value, bool bOffset)
        {
            XElement card = Card(api);
            if (card == null || card.Attribute(name) == null)
                return false;
            string[] values = ((string)card.Attribute(name)).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            values[0] = (bOffset ? Machine.Number(values[3]) + value : value).ToString();
            card.SetAttributeValue(name, string.Join(" ", values));
            return true;
        }
    }

    public static class NativeNVAPIMethods
    {
        public static bool InitializeApi(out IntPtr hGPU, out int result)
        {
            bool present = GpuStore.Card("nvidia") != null;
            hGPU = present ? new IntPtr(1) : IntPtr.Zero;
            result = present ? 0 : -1;
            return present;
        }
        public static int GetGpuClock(IntPtr hGPU, int selector) { return GpuStore.Get("nvidia", "core", selector); }
        public static int GetMemoryClock(IntPtr hGPU, int selector) { return GpuStore.Get("nvidia", "memory", selector); }
        public static int GetGpuVoltage(IntPtr hGPU, int selector) { return GpuStore.Get("nvidia", "voltage", selector); }
        public static int GetPowerInfo(IntPtr hGPU, int selector) { return GpuStore.Get("nvidia", "power", selector); }
        public static bool ModifyGpuClock(IntPtr hGPU, int value) { return GpuStore.Set("nvidia", "core", value, true); }
        public static bool ModifyMemClock(IntPtr hGPU, int value) { return GpuStore.Set("nvidia", "memory", value, true); }
        public static bool ModifyGpuVol(IntPtr hGPU, int value) { return GpuStore.Set("nvidia", "voltage", value, true); }
        public static bool SetPowerCap(IntPtr hGPU, int value) { return GpuStore.Set("nvidia", "power", value, false); }
    }

    public static class NativeATIAPIMethods
    {
        public static bool InitializeApi_ATi() { return GpuStore.Card("ati") != null; }
        public static int GetGpuClock_ATi(int selector) { return GpuStore.Get("ati", "core", selector); }
        public static int GetMemoryClock_ATi(int selector) { return GpuStore.Get("ati", "memory", selector); }
        public static bool ModifyGpuClock(int value) { return GpuStore.Set("ati", "core", value, false); }
        public static bool ModifyMemoryClock(int value) { return GpuStore.Set("ati", "memory", value, false); }
    }
}

namespace bralezo
{
    using Interop.gbtlib;

    /// <summary>CPUID access of the driver: leaves answered by Cpuid entries of the machine file.</summary>
    public static class Opcode
    {
        public static bool Open() { return Machine.Root != null; }
        public static void Close() { }

        public static bool CpuidTx(uint leaf, uint subLeaf, out uint eax, out uint ebx, out uint ecx, out uint edx, ulong affinityMask)
        {
            XElement entry = Machine.Root.Elements("Cpuid").FirstOrDefault(e => Machine.Number(e, "leaf") == leaf
                && (e.Attribute("subleaf") == null || Machine.Number(e, "subleaf") == subLeaf));
            eax = ebx = ecx = edx = 0;
            if (entry == null)
                return false;
            eax = (uint)Machine.Number(entry, "eax");
            ebx = (uint)Machine.Number(entry, "ebx");
            ecx = (uint)Machine.Number(entry, "ecx");
            edx = (uint)Machine.Number(entry, "edx");
            return true;
        }
    }
}
