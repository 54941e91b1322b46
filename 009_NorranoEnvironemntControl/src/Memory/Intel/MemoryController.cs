/*
 * Computes the memory clock frequency for the Intel code name given in the constructor. For
 * Haswell and Skylake it reads a 32-bit register through memory-mapped I/O at MCHBAR plus a
 * per-generation offset. For HaswellE it reads one PCI configuration dword. From the chosen
 * register it decodes a reference clock (100 or 133) and a ratio, multiplies them, and rounds the
 * result to the nearest standard DDR rate. Any failed step yields 0 rather than an exception.
 */
using System;

using Norrano.EnvironemntControl.BusProtocol;
using Norrano.EnvironemntControl.Processor.Intel;
using Interop.gbtlib;
using Norrano.Utilities;

namespace Norrano.EnvironemntControl.Memory.Intel
{
    class MemoryController
    {
        public MemoryController() : this(IntelCodeName.Unknown) { }
        public MemoryController(IntelCodeName targetCodeName)
        {
            this.CodeName = targetCodeName;
        }

        /// <summary>
        /// Selects which register layout is decoded. Unknown, or any code name not handled below,
        /// yields a frequency of 0.
        /// </summary>
        public IntelCodeName CodeName { get; set; }

        /// <summary>
        /// First computes the raw frequency from registers, then normalizes it. For example,
        /// reference 133 with ratio 8 and odd bit 0 gives 2128, reported as 2133.
        /// </summary>
        public void GetClock(out float pClockFrequency)
        {
            float qclkReference = 0;
            float memoryClockFrequency = 0;
            pClockFrequency = 0;

            RetrieveClockFrequency(out qclkReference, out memoryClockFrequency);
            CalculateClockFrequency(qclkReference, memoryClockFrequency, out pClockFrequency);
        }

        /// <summary>
        /// Produces the same normalized frequency as GetClock, divided by 100. For example, 2133
        /// becomes 21.33.
        /// </summary>
        public void GetRatio(out float pRatio)
        {
            float mcRatio = 0;
            float qclkReference = 0;
            float memoryClockFrequency = 0;
            
            pRatio = 0;

            RetrieveClockFrequency(out qclkReference, out memoryClockFrequency);
            CalculateClockFrequency(qclkReference, memoryClockFrequency, out mcRatio);

            pRatio = (float)mcRatio / (float)100;
        }

        /// <summary>
        /// Chooses the register source and formula by code name. It returns both outputs as 0
        /// unless a non-zero frequency was computed.
        /// </summary>
        private void RetrieveClockFrequency(out float pQclkReference, out float pClockFrequency)
        {
            //Datasheet Volume 2 - Processor Core MMIO Registers(QCLK Reference of 133.33 MHz assumed for latency values. 
            //IA_Core_ClkNADataSheet_DG_QCLKRatio[0:5]_NANDataSheet - Memory Controller QCLK Ratio
            //Need to Avoid Unknown warning of memory type.
            UInt32 ia_core_ClkNADataSheet_DG_QCLKRatio = 0x5E00;
            UInt32 mcStatus = 0x5E04;
            UInt32 qclkPeroid = 0;
            
            float mcRatio = 0;
            float qclkReference = 0;
            float qclkOddRatio = 0;

            float clockFrequency = 0;

            pQclkReference = 0;
            pClockFrequency = 0;

            if (this.CodeName == IntelCodeName.Unknown)
            {
                return;
            }

            // Haswell and Skylake share one decoder and formula and differ only in the MMIO offset
            // from MCHBAR. HaswellE uses its own PCI register and a plain product.
            switch (this.CodeName)
            {
                case IntelCodeName.Haswell:
                    qclkPeroid = ia_core_ClkNADataSheet_DG_QCLKRatio;
                    RetrieveMemoryConfigFromMmio(qclkPeroid, out mcRatio, out qclkReference, out qclkOddRatio);
                    CalculateClockFrequency(mcRatio, qclkReference, qclkOddRatio, out clockFrequency);
                    break;

                case IntelCodeName.Skylake:
                    qclkPeroid = mcStatus;
                    RetrieveMemoryConfigFromMmio(qclkPeroid, out mcRatio, out qclkReference, out qclkOddRatio);
                    CalculateClockFrequency(mcRatio, qclkReference, qclkOddRatio, out clockFrequency);
                    break;

                case IntelCodeName.HaswellE:
                    RetrieveMemoryConfigFromMmio4HaswellE(out mcRatio, out qclkReference);
                    CalculateClockFrequency4HaswellE(mcRatio, qclkReference, out clockFrequency);
                    break;
            }

            // Even if a reference clock was decoded, a zero frequency makes both outputs 0.
            if (clockFrequency == 0)
            {
                return;
            }

            pQclkReference = qclkReference;
            pClockFrequency = clockFrequency;
        }

        /// <summary>
        /// Reads a single dword at MCHBAR plus mmioOffset and splits it into the reference clock,
        /// the ratio and the odd-ratio bit. Each early return leaves the outputs that were not yet
        /// assigned at 0.
        /// </summary>
        private void RetrieveMemoryConfigFromMmio(UInt32 mmioOffset, out float pMemoryControllerRatio, out float pQclkReference, out float pQclkOddRatio)
        {
            UInt32 readAddress = 0;
            UInt32 mchbar = 0;
            UInt32 mchbarAddress = 0;
            UInt32 mmioAddress = 0;

            UInt64 processorMemoryRatios = 0;

            long memoryControllerRatio = 0;
            long memoryOddRatio = 0;
            long qclkOddRatio;
            
            float qclkReference = 0;

            ulong pMappedMmio = 0;

            pMemoryControllerRatio = 0;
            pQclkReference = 0;
            pQclkOddRatio = 0;

            try
            {
                // Uses the PCI configuration address/data port pair, 0xCF8 then 0xCFC.
                readAddress = PciFunctionAddress.ToAddress(0x00, 0x00, 0x00, 0x48); //CPU_SC0_MC_MCHBAR_PCU
                NativeYccMethods.gb_outpd(0xCF8, readAddress);
                mchbar = NativeYccMethods.gb_inpd(0xCFC);

                if (mchbar == 0)
                {
                    return;
                }

                // Clears bit 0, which HostMemoryMappedConfiguration reads from this same dword as
                // the enable flag, leaving the base address.
                mchbarAddress = (mchbar & 0xFFFFFFFE);
                mmioAddress = (mchbarAddress + mmioOffset);

                // Maps 512 bytes at the MMIO address. A returned 0 is treated as a failed mapping.
                pMappedMmio = NativeYccMethods.MapMemEx(mmioAddress, 512);

                if (pMappedMmio == 0)
                {
                    return;
                }

                unsafe
                {
                    //IA_Core_ClkNADataSheet_DG_QCLKRatio
                    //0:4 QclkRatio
                    //8 QdRatio
                    //Processor ODRation = QclkRatio + QdRatio

                    //MC_STATUS
                    //0:3 qclkRatio
                    //8 qclkDdi2x

                    UInt32* pReadValue = (uint*)pMappedMmio;
                    // Only the first dword of the mapping is read. The mapping is released before
                    // any decoding.
                    processorMemoryRatios = *pReadValue;
                }

                NativeYccMethods.UnMapMemEx(pMappedMmio);

                // This field picks the reference clock: 1 gives 100, 0 gives 133, and any other
                // value aborts with every output at 0.
                memoryControllerRatio = BitHelper.GetBits((long)processorMemoryRatios, 5, 4);

                switch (memoryControllerRatio)
                {
                    case 1:
                        qclkReference = 100;
                        break;

                    case 0:
                        qclkReference = 133;
                        break;

                    default: break;
                }

                if (qclkReference == 0)
                {
                    return;
                }

                pQclkReference = qclkReference;

                // A zero ratio returns with the reference already set. CalculateClockFrequency
                // then rejects the zero ratio.
                memoryOddRatio = BitHelper.GetBits((long)processorMemoryRatios, 1, 4);

                if (memoryOddRatio == 0)
                {
                    return;
                }

                pMemoryControllerRatio = memoryOddRatio;

                // This one-bit field is added to twice the ratio in the clock formula.
                qclkOddRatio = BitHelper.GetBits((long)processorMemoryRatios, 9, 1);
                pQclkOddRatio = qclkOddRatio;
            }
            catch
            {
                // Any exception, including one from the mapping or the register read, zeroes all
                // three outputs.
                pMemoryControllerRatio = 0;
                pQclkReference = 0;
                pQclkOddRatio = 0;
            }
        }

        /// <summary>
        /// Computes (2 × ratio + oddBit) × reference, returning 0 if the reference or ratio is 0 or
        /// the product is not positive.
        /// </summary>
        private void CalculateClockFrequency(float mcRatio, float qclkReference, float qclkOddRatio, out float pClockFrequency)
        {
            float clockFrequency = 0;
            pClockFrequency = 0;

            if (qclkReference == 0)
            {
                return;
            }

            if (mcRatio == 0)
            {
                return;
            }
            
            try
            {
                // For example, ratio 6, odd bit 1 and reference 100 give (12 + 1) × 100 = 1300.
                clockFrequency = (float)(((float)2.0 * mcRatio + qclkOddRatio) * qclkReference);

                if (clockFrequency <= 0)
                {
                    return;
                }

                pClockFrequency = clockFrequency;
            }
            catch
            {
                pClockFrequency = 0;
            }
        }

        /// <summary>
        /// Snaps frequencies built on the 133 reference to nominal rates. With reference 100 the
        /// value passes through unrounded.
        /// </summary>
        private void CalculateClockFrequency(float qclkReference, float sourceClockFrequency, out float pNewClockFrequency)
        {
            int sourceFrequency;
            pNewClockFrequency = 0;

            //Circuit Design for Backward compatibility!!!
            if (qclkReference == 0)
            {
                return;
            }

            if (sourceClockFrequency == 0)
            {
                return;
            }

            if (qclkReference == 100)
            {
                pNewClockFrequency = sourceClockFrequency;
                return;
            }

            // Convert.ToInt32 rounds to the nearest integer, with ties going to the even value.
            // 2127.6 becomes 2128.
            sourceFrequency = Convert.ToInt32(sourceClockFrequency);

            // Each case is a multiple of 133 that maps to its nominal rate. For example, 12 × 133
            // = 1596 is reported as 1600.
            switch (sourceFrequency)
            {
                case 1330:
                    pNewClockFrequency = 1333;
                    return;

                case 1596:
                    pNewClockFrequency = 1600;
                    return;

                case 1862:
                    pNewClockFrequency = 1866;
                    return;

                case 2128:
                    pNewClockFrequency = 2133;
                    return;

                case 2394:
                    pNewClockFrequency = 2400;
                    return;

                case 2660:
                    pNewClockFrequency = 2666;
                    return;

                // Values outside the table are returned as their rounded integer. For example,
                // 1064 stays 1064.
                default:
                    pNewClockFrequency = sourceFrequency;
                    return;
            }
        }

        /// <summary>
        /// For HaswellE, the reference-clock selector and the ratio both come from one PCI
        /// configuration dword rather than from MMIO.
        /// </summary>
        private void RetrieveMemoryConfigFromMmio4HaswellE(out float pMemoryControllerRatio, out float pQclkReference)
        {
            UInt32 readAddress = 0;
            UInt32 mchbar = 0;
            long memoryControllerRatio = 0;
            float qclkReference = 0;
            pMemoryControllerRatio = 0;
            pQclkReference = 0;

            try
            {
                readAddress = PciFunctionAddress.ToAddress(0xFF, 0x1E, 0x1, 0x98); //SOCKET_0_TOP_DEV_30_FUNC_1_U_D98_PCI_CFG_REG
                NativeYccMethods.gb_outpd(0xCF8, readAddress);
                mchbar = NativeYccMethods.gb_inpd(0xCFC);
                //10.1.2.6 MCATTRS.FREQ_HP
                //2'b00 Freq Hairpin is set to 133
                //2'b01 Freq Hairpin is set to 100
                memoryControllerRatio = BitHelper.GetBits((long)mchbar, 9, 4);
                switch (memoryControllerRatio)
                {
                    case 1:
                        qclkReference = 100;
                        break;

                    case 0:
                        qclkReference = 133;
                        break;

                    default: break;
                }

                if (qclkReference == 0)
                {
                    return;
                }

                pQclkReference = qclkReference;

                // A zero ratio returns with only the reference set.
                // CalculateClockFrequency4HaswellE then rejects it.
                memoryControllerRatio = BitHelper.GetBits((long)mchbar, 1, 6); //CPU_SC0_MC_MCHBAR_PCU CLK_RATIO
                if (memoryControllerRatio == 0)
                {
                    return;
                }

                pMemoryControllerRatio = memoryControllerRatio;
            }
            catch
            {
                pMemoryControllerRatio = 0;
                pQclkReference = 0;
            }
        }

        /// <summary>
        /// Computes ratio × reference with no doubling and no odd bit. For example, 16 × 133 =
        /// 2128, which the later normalization reports as 2133.
        /// </summary>
        private void CalculateClockFrequency4HaswellE(float mcRatio, float qclkReference, out float pClockFrequency)
        {
            float clockFrequency = 0;
            pClockFrequency = 0;

            if (qclkReference == 0)
            {
                return;
            }

            if (mcRatio == 0)
            {
                return;
            }

            try
            {
                clockFrequency = (float)(mcRatio * qclkReference);

                if (clockFrequency <= 0)
                {
                    return;
                }

                pClockFrequency = clockFrequency;
            }
            catch
            {
                pClockFrequency = 0;
            }
        }
    }
}
