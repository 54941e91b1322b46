/*
 * Finds whether the host memory-mapped base is enabled and where it is. It reads two configuration
 * dwords at offsets 0x48 and 0x4C through the 0xCF8/0xCFC PCI configuration address/data ports.
 * The results are fixed once in the constructor and exposed read-only.
 */
using System;
using System.Text;

using Norrano.EnvironemntControl.BusProtocol;
using Interop.gbtlib;
using Norrano.Utilities;

namespace Norrano.EnvironemntControl.Memory
{
    class HostMemoryMappedConfiguration
    {
        public HostMemoryMappedConfiguration()
        {
            UInt32 mchbarAddress = 0;
            bool isEnableMchbar = false;

            // Runs once. Any exception during the reads leaves the properties false and 0.
            RetrieveHostMemoryMappedBaseAddress(out isEnableMchbar, out mchbarAddress);
            
            IsEnableMCHBAR = isEnableMchbar;
            HostMemoryMappedBaseAddress = mchbarAddress;
        }

        public bool IsEnableMCHBAR { get; private set; }
        public UInt32 HostMemoryMappedBaseAddress { get; private set; }

        private void RetrieveHostMemoryMappedBaseAddress(out bool pMchbarEnable, out UInt32 pHostMemoryMappedBaseAddress)
        {
            UInt32 pciAddress = 0;
            UInt32 readAddress = 0;
            UInt32 mchbarEnable = 0;
            UInt32 mchbar = 0;

            pMchbarEnable = false;
            pHostMemoryMappedBaseAddress = 0;

            try
            {
                pciAddress = PciFunctionAddress.ToAddress(0x00, 0x00, 0x00, 0x48); //P:U-Setup\Value\IntelPS\MC_MCHBAREN
                NativeYccMethods.gb_outpd(0xCF8, pciAddress);
                mchbarEnable = NativeYccMethods.gb_inpd(0xCFC);

                readAddress = PciFunctionAddress.ToAddress(0x00, 0x00, 0x00, 0x4C); //P:U-Setup\Value\IntelPS\MC_MCHBAR
                NativeYccMethods.gb_outpd(0xCF8, readAddress);
                mchbar = NativeYccMethods.gb_inpd(0xCFC);

                // The enable flag is bit 0 of the 0x48 dword.
                pMchbarEnable = BitWiseHelper.IsBitSet(mchbarEnable, 0);
                
                // The 0x4C dword forms the high half and the 0x48 dword the low half. A
                // BitHelper.GetBits field is extracted from that 64-bit value, and the low four
                // bytes of the result become the base address.
                UInt64 tempRegisterValue = ((UInt64)mchbar << 32 | mchbarEnable);
                UInt64 mcBaseAddress64Bits = BitHelper.GetBits(tempRegisterValue, 16, 24);
                byte[] mcBaseAddress32BitsArray = BitConverter.GetBytes(mcBaseAddress64Bits);
                pHostMemoryMappedBaseAddress = BitConverter.ToUInt32(mcBaseAddress32BitsArray, 0);
            }
            catch
            {
                pMchbarEnable = false;
                pHostMemoryMappedBaseAddress = 0;
            }
        }
    }
}
