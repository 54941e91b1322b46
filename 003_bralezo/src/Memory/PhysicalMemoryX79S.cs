using System;
using System.Collections.Generic;
using System.Linq;

namespace bralezo.Memory
{
    /// <summary>
    /// Class definition
    /// </summary>
    class PhysicalMemoryX79S : PhysicalMemory
    {
        #region Private variable defination

        /// <summary>
        /// Memory timing configuration registers for Channel 1
        /// </summary>
        private const UInt32 TC_REG = 0x200;

        /// <summary>
        /// tRCD: Number of DRAM clocks from activate command to read/write command.
        /// </summary>
        private const UInt32 TC_TRCD_OFFSET = 0;
        /// <summary>
        /// On this platform, the base register packs tRCD, tRP, tCL, tWL and tRAS into bits 0 to
        /// 24.
        /// </summary>
        private const UInt32 TC_TRCD_WIDTH = 5;
        private const UInt32 TC_TRCD_MASK = 0x1f;
        private const UInt32 TC_TRCD_D4 = 6;

        /// <summary>
        /// tRPpb: Number of DRAM clocks from Precharge command to activate command to the same bank.
        /// <note>
        /// If this field is programmed to less than 5, Power Training Fail will occur.
        /// </note>
        /// </summary>
        private const UInt32 TC_TRP_OFFSET = 5;
        private const UInt32 TC_TRP_WIDTH = 4;
        /// <summary>
        /// Mask 0x1E0 is 0xF &lt;&lt; 5. The field here is 4 bits, in bits 5 to 8.
        /// </summary>
        private const UInt32 TC_TRP_MASK = 0x1E0;
        private const UInt32 TC_TRP_D4 = 6;

        /// <summary>
        /// tCL: time latency from cmd signal(CS# CAS#高、WE#低）到第一个读数据
        /// </summary>
        private const UInt32 TC_TCL_OFFSET = 9;
        private const UInt32 TC_TCL_WIDTH = 5;
        /// <summary>
        /// Mask 0x3E00 is 0x1F &lt;&lt; 9, which covers bits 9 to 13. tCL is read from the base
        /// register itself.
        /// </summary>
        private const UInt32 TC_TCL_MASK = 0x3E00;
        private const UInt32 TC_TCL_D4 = 9;

        /// <summary>
        /// tWL: CWL
        /// </summary>
        private const UInt32 TC_TWCL_OFFSET = 14;
        private const UInt32 TC_TWCL_WIDTH = 5;
        /// <summary>
        /// Mask 0x7C000 is 0x1F &lt;&lt; 14, which covers bits 14 to 18.
        /// </summary>
        private const UInt32 TC_TWCL_MASK = 0x7C000;
        private const UInt32 TC_TWCL_D4 = 6;

        /// <summary>
        /// tRAS: Number of DRAM clocks from activate command idle to precharge command.
        /// </summary>
        private const UInt32 TC_TRAS_OFFSET = 19;
        private const UInt32 TC_TRAS_WIDTH = 6;
        /// <summary>
        /// Mask 0x1F80000 is 0x3F &lt;&lt; 19, which covers bits 19 to 24.
        /// </summary>
        private const UInt32 TC_TRAS_MASK = 0x1F80000;
        private const UInt32 TC_TRAS_D4 = 20;

        /// <summary>
        /// Main memory timing configuration registers for Channel 1 RANK x   A, tFAW
        /// </summary>
        private const UInt32 TC_RANK_A = 0x204;
        private const UInt32 RANK_A_TRRD_OFFSET = 0;
        private const UInt32 RANK_A_TRRD_WIDTH = 3;
        /// <summary>
        /// Mask 0x7 is a 3-bit field at bit 0, so tRRD can hold at most 7. This matches the
        /// displayed maximum of 0x7.
        /// </summary>
        private const UInt32 RANK_A_TRRD_MASK = 0x7;
        private const UInt32 RANK_A_TRRD_D4 = 4;

        private const UInt32 RANK_A_TRTP_OFFSET = 4;
        private const UInt32 RANK_A_TRTP_WIDTH = 4;
        /// <summary>
        /// Mask 0xF0 is 0xF &lt;&lt; 4, which covers bits 4 to 7.
        /// </summary>
        private const UInt32 RANK_A_TRTP_MASK = 0xF0;
        private const UInt32 RANK_A_TRTP_D4 = 4;

        private const UInt32 RANK_A_TCKE_OFFSET = 8;
        private const UInt32 RANK_A_TCKE_WIDTH = 4;
        /// <summary>
        /// Mask 0xF00 is 0xF &lt;&lt; 8, which covers bits 8 to 11.
        /// </summary>
        private const UInt32 RANK_A_TCKE_MASK = 0xF00;
        private const UInt32 RANK_A_TCKE_D4 = 3;

        /// <summary>
        /// tWTR: Delay from Write data to read cmd to different rank
        /// </summary>
        private const UInt32 RANK_A_TWTR_OFFSET = 12;
        private const UInt32 RANK_A_TWTR_WIDTH = 4;
        /// <summary>
        /// Mask 0xF000 is 0xF &lt;&lt; 12, which covers bits 12 to 15.
        /// </summary>
        private const UInt32 RANK_A_TWTR_MASK = 0xF000;
        private const UInt32 RANK_A_TWTR_D4 = 5;

        /// <summary>
        /// tFAW
        /// </summary>
        private const UInt32 RANK_A_TFAW_OFFSET = 16;
        private const UInt32 RANK_A_TFAW_WIDTH = 6;
        /// <summary>
        /// Mask 0x3F0000 is 0x3F &lt;&lt; 16, a 6-bit field in bits 16 to 21.
        /// </summary>
        private const UInt32 RANK_A_TFAW_MASK = 0x3F0000;
        private const UInt32 RANK_A_TFAW_D4 = 16;

        private const UInt32 RANK_A_TWR_OFFSET = 24;
        private const UInt32 RANK_A_TWR_WIDTH = 5;
        /// <summary>
        /// Mask 0x1F000000 is 0x1F &lt;&lt; 24, which covers bits 24 to 28.
        /// </summary>
        private const UInt32 RANK_A_TWR_MASK = 0x1F000000;
        private const UInt32 RANK_A_TWR_D4 = 5;

        private const UInt32 RANK_A_CMD_OFFSET = 30;
        private const UInt32 RANK_A_CMD_WIDTH = 2;
        /// <summary>
        /// Mask 0xC0000000 covers the top two bits, 30 and 31. The raw field value runs from 0 to 3
        /// and is converted to a displayed rate when read.
        /// </summary>
        private const UInt32 RANK_A_CMD_MASK = 0xC0000000;
        private const UInt32 RANK_A_CMD_D4 = 0;

        /// <summary>
        /// Memory Reference Code (MRC) Timing Configuration registers for Channel 1  RFTP
        /// </summary>
        private const UInt32 TC_RFTP_TRFC_OFFSET = 15;
        private const UInt32 TC_RFTP_TRFC_WIDTH = 10;
        /// <summary>
        /// Mask 0x1FF8000 is 0x3FF &lt;&lt; 15, a 10-bit field in bits 15 to 24.
        /// </summary>
        private const UInt32 TC_RFTP_TRFC_MASK = 0x1FF8000;
        private const UInt32 TC_RFTP_TRFC_D4 = 0xB4;
        #endregion

        #region Public Method defination

        /// <summary>
        /// Constructor difinition
        /// </summary>
        public PhysicalMemoryX79S()
            :base()
        { 
            // This class sets its channel base in the constructor. The ChannelAddress check in the
            // read and write methods therefore relies on this value.
            base.m_mutualChannelAddress = 0xDFF81200;
        }

        

        /// <summary>
        /// Get the memory timing table
        /// </summary>
        /// <param name="pMemoryTimingConfigDatas">pass out memory timing configuration data</param>
        public override void GetTimingTable(ref List<MemoryTimingConfigData> pMemoryTimingConfigDatas)
        {
            try
            {
                RetrieveTimingTable(ref pMemoryTimingConfigDatas);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Set the memory timing table
        /// </summary>
        /// <param name="pMemoryTimingConfigDatas">pass in memory timing configuration data</param>
        public override void SetTimingTable(ref List<MemoryTimingConfigData> pMemoryTimingConfigDatas)
        {
            try
            {
                // Writes here go through UpdateTimingTable, which is defined in this class.
                UpdateTimingTable(ref pMemoryTimingConfigDatas);
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        #endregion

        #region Private Method defination

        /// <summary>
        /// Retrieve the memory timing from the mapped timing registers
        /// </summary>
        /// <param name="pMemoryTimingConfigDatas">pass out memory timing configuration data</param>
        unsafe private void RetrieveTimingTable(ref List<MemoryTimingConfigData> pMemoryTimingConfigDatas)
        {
            UInt32 tempAddress = 0;
            IntPtr pData = IntPtr.Zero;
            UInt64 nativeAddress = 0;

            try
            {

                // A zero channel base stops the method before any mapping, and the list stays
                // unchanged.
                tempAddress = this.ChannelAddress;
                if (tempAddress == 0)
                {
                    throw new InvalidOperationException();
                }

                if (tempAddress > 0)
                {
                    // Maps 0x2FF bytes starting at the channel base. Every offset read below must
                    // fall inside this window.
                    nativeAddress = Interop.gbtlib.NativeYccMethods.MapMemEx((long)tempAddress, 0x2ff);
                    // A failed mapping leaves nativeAddress at 0, so the finally block skips
                    // unmapping.
                    if (nativeAddress == 0)
                    {
                        throw new InvalidOperationException();
                    }
                    //Cast long to char                    
                    UInt32* pBufferBegin = (UInt32*)((char*)(nativeAddress));

                    MemoryTimingConfigData stPhysicalMemeryData1066Mhz = new MemoryTimingConfigData();
                    stPhysicalMemeryData1066Mhz.Channel = MemoryChannel.ChannelMutual;
                    stPhysicalMemeryData1066Mhz.Register = MemoryRegister.tRCD;
                    stPhysicalMemeryData1066Mhz.Hint = string.Format("{0} displayed for this element in the user interface", stPhysicalMemeryData1066Mhz.Register);
                    // tRCD, tRP, tCL, tWL and tRAS are all read from the register at offset 0.
                    stPhysicalMemeryData1066Mhz.CurrentValue = (int)UpdateMRC((UInt32)(*pBufferBegin), TC_TRCD_OFFSET, TC_TRCD_MASK);
                    // On this platform, the timing entries are offered as editable. The command
                    // rate further down is the exception.
                    stPhysicalMemeryData1066Mhz.IsEditable = true;
                    stPhysicalMemeryData1066Mhz.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 4, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(stPhysicalMemeryData1066Mhz);

                    MemoryTimingConfigData stPhysicalMemeryData1332Mhz = new MemoryTimingConfigData();
                    stPhysicalMemeryData1332Mhz.Channel = MemoryChannel.ChannelMutual;
                    stPhysicalMemeryData1332Mhz.Register = MemoryRegister.tRP;
                    stPhysicalMemeryData1332Mhz.Hint = string.Format("{0} displayed for this element in the user interface", stPhysicalMemeryData1332Mhz.Register);
                    stPhysicalMemeryData1332Mhz.CurrentValue = (int)UpdateMRC((UInt32)(*pBufferBegin), TC_TRP_OFFSET, TC_TRP_MASK);
                    stPhysicalMemeryData1332Mhz.IsEditable = true;
                    stPhysicalMemeryData1332Mhz.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 4, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(stPhysicalMemeryData1332Mhz);

                    MemoryTimingConfigData stPhysicalMemeryData1664Mhz = new MemoryTimingConfigData();
                    stPhysicalMemeryData1664Mhz.Channel = MemoryChannel.ChannelMutual;
                    stPhysicalMemeryData1664Mhz.Register = MemoryRegister.tCL;
                    stPhysicalMemeryData1664Mhz.Hint = string.Format("{0} displayed for this element in the user interface", stPhysicalMemeryData1664Mhz.Register);
                    stPhysicalMemeryData1664Mhz.CurrentValue = (int)UpdateMRC((UInt32)(*pBufferBegin), TC_TCL_OFFSET, TC_TCL_MASK);
                    stPhysicalMemeryData1664Mhz.IsEditable = true;
                    stPhysicalMemeryData1664Mhz.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 5, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(stPhysicalMemeryData1664Mhz);

                    MemoryTimingConfigData stPhysicalMemeryData1332MhzWCL = new MemoryTimingConfigData();
                    stPhysicalMemeryData1332MhzWCL.Channel = MemoryChannel.ChannelMutual;
                    stPhysicalMemeryData1332MhzWCL.Register = MemoryRegister.tWL;
                    stPhysicalMemeryData1332MhzWCL.Hint = string.Format("{0} displayed for this element in the user interface", stPhysicalMemeryData1332MhzWCL.Register);
                    stPhysicalMemeryData1332MhzWCL.CurrentValue = (int)UpdateMRC((UInt32)(*pBufferBegin), TC_TWCL_OFFSET, TC_TWCL_MASK);
                    stPhysicalMemeryData1332MhzWCL.IsEditable = true;
                    stPhysicalMemeryData1332MhzWCL.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 5, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(stPhysicalMemeryData1332MhzWCL);

                    MemoryTimingConfigData stPhysicalMemeryData1332MhzRAS = new MemoryTimingConfigData();
                    stPhysicalMemeryData1332MhzRAS.Channel = MemoryChannel.ChannelMutual;
                    stPhysicalMemeryData1332MhzRAS.Register = MemoryRegister.tRAS;
                    stPhysicalMemeryData1332MhzRAS.Hint = string.Format("{0} displayed for this element in the user interface", stPhysicalMemeryData1332MhzRAS.Register);
                    stPhysicalMemeryData1332MhzRAS.CurrentValue = (int)UpdateMRC((UInt32)(*pBufferBegin), TC_TRAS_OFFSET, TC_TRAS_MASK);
                    stPhysicalMemeryData1332MhzRAS.IsEditable = true;
                    stPhysicalMemeryData1332MhzRAS.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x3f, BaseValue = 5, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(stPhysicalMemeryData1332MhzRAS);

                    MemoryTimingConfigData stPhysicalMemeryData1600MhzRRD = new MemoryTimingConfigData();
                    stPhysicalMemeryData1600MhzRRD.Channel = MemoryChannel.ChannelMutual;
                    stPhysicalMemeryData1600MhzRRD.Register = MemoryRegister.tRRD;
                    stPhysicalMemeryData1600MhzRRD.Hint = string.Format("{0} displayed for this element in the user interface", stPhysicalMemeryData1600MhzRRD.Register);
                    // The register at 4 bytes in is read again for each field. Each read takes a
                    // fresh value through the pointer.
                    stPhysicalMemeryData1600MhzRRD.CurrentValue = (int)UpdateMRC((UInt32)(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG)))), RANK_A_TRRD_OFFSET, RANK_A_TRRD_MASK);
                    stPhysicalMemeryData1600MhzRRD.IsEditable = true;
                    stPhysicalMemeryData1600MhzRRD.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x7, BaseValue = 3, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(stPhysicalMemeryData1600MhzRRD);

                    MemoryTimingConfigData stPhysicalMemeryData1330MhzWTR = new MemoryTimingConfigData();
                    stPhysicalMemeryData1330MhzWTR.Channel = MemoryChannel.ChannelMutual;
                    stPhysicalMemeryData1330MhzWTR.Register = MemoryRegister.tRTP;
                    stPhysicalMemeryData1330MhzWTR.Hint = string.Format("{0} displayed for this element in the user interface", stPhysicalMemeryData1330MhzWTR.Register);
                    stPhysicalMemeryData1330MhzWTR.CurrentValue = (int)UpdateMRC((UInt32)(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG)))), RANK_A_TRTP_OFFSET, RANK_A_TRTP_MASK);
                    stPhysicalMemeryData1330MhzWTR.IsEditable = true;
                    stPhysicalMemeryData1330MhzWTR.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 3, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(stPhysicalMemeryData1330MhzWTR);

                    MemoryTimingConfigData stPhysicalMemeryData1389ms = new MemoryTimingConfigData();
                    stPhysicalMemeryData1389ms.Channel = MemoryChannel.ChannelMutual;
                    stPhysicalMemeryData1389ms.Register = MemoryRegister.tCKE;
                    stPhysicalMemeryData1389ms.Hint = string.Format("{0} displayed for this element in the user interface", stPhysicalMemeryData1389ms.Register);
                    stPhysicalMemeryData1389ms.CurrentValue = (int)UpdateMRC((UInt32)(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG)))), RANK_A_TCKE_OFFSET, RANK_A_TCKE_MASK);
                    stPhysicalMemeryData1389ms.IsEditable = true;
                    stPhysicalMemeryData1389ms.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 3, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(stPhysicalMemeryData1389ms);

                    MemoryTimingConfigData stPhysicalMemeryData1467ms = new MemoryTimingConfigData();
                    stPhysicalMemeryData1467ms.Channel = MemoryChannel.ChannelMutual;
                    stPhysicalMemeryData1467ms.Register = MemoryRegister.tWTR;
                    stPhysicalMemeryData1467ms.Hint = string.Format("{0} displayed for this element in the user interface", stPhysicalMemeryData1467ms.Register);
                    stPhysicalMemeryData1467ms.CurrentValue = (int)UpdateMRC((UInt32)(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG)))), RANK_A_TWTR_OFFSET, RANK_A_TWTR_MASK);
                    stPhysicalMemeryData1467ms.IsEditable = true;
                    stPhysicalMemeryData1467ms.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 4, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(stPhysicalMemeryData1467ms);

                    MemoryTimingConfigData stPhysicalMemeryData1600MhzFAW = new MemoryTimingConfigData();
                    stPhysicalMemeryData1600MhzFAW.Channel = MemoryChannel.ChannelMutual;
                    stPhysicalMemeryData1600MhzFAW.Register = MemoryRegister.tFAW;
                    stPhysicalMemeryData1600MhzFAW.Hint = string.Format("{0} displayed for this element in the user interface", stPhysicalMemeryData1600MhzFAW.Register);
                    stPhysicalMemeryData1600MhzFAW.CurrentValue = (int)UpdateMRC((UInt32)(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG)))), RANK_A_TFAW_OFFSET, RANK_A_TFAW_MASK);
                    stPhysicalMemeryData1600MhzFAW.IsEditable = true;
                    // The maximum of 0x3F is the largest value the 6-bit tFAW field can hold.
                    stPhysicalMemeryData1600MhzFAW.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x3F, BaseValue = 5, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(stPhysicalMemeryData1600MhzFAW);

                    MemoryTimingConfigData stPhysicalMemeryData2600ms = new MemoryTimingConfigData();
                    stPhysicalMemeryData2600ms.Channel = MemoryChannel.ChannelMutual;
                    stPhysicalMemeryData2600ms.Register = MemoryRegister.tWR;
                    stPhysicalMemeryData2600ms.Hint = string.Format("{0} displayed for this element in the user interface", stPhysicalMemeryData2600ms.Register);
                    stPhysicalMemeryData2600ms.CurrentValue = (int)UpdateMRC((UInt32)(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG)))), RANK_A_TWR_OFFSET, RANK_A_TWR_MASK);
                    stPhysicalMemeryData2600ms.IsEditable = true;
                    stPhysicalMemeryData2600ms.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x1F, BaseValue = 6, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(stPhysicalMemeryData2600ms);

                    MemoryTimingConfigData stPhysicalMemeryData1600CR = new MemoryTimingConfigData();
                    stPhysicalMemeryData1600CR.Channel = MemoryChannel.ChannelMutual;
                    stPhysicalMemeryData1600CR.Register = MemoryRegister.CMD;
                    stPhysicalMemeryData1600CR.Hint = string.Format("{0} displayed for this element in the user interface", stPhysicalMemeryData1600CR.Register);
                    // The raw 2-bit field is converted to the displayed command rate. For example,
                    // 0 is shown as 1, 2 as 2 and 3 as 3.
                    UInt32 cmd = (UInt32)UpdateMRC((UInt32)(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG)))), RANK_A_CMD_OFFSET, RANK_A_CMD_MASK);
                    switch (cmd)
                    {
                                case 0x0:
                                {
                                    stPhysicalMemeryData1600CR.CurrentValue = 1;
                                    break;
                                }           

                                case 0x2:
                                {
                                    stPhysicalMemeryData1600CR.CurrentValue = 2;
                                    break;
                                }           
                                case 0x3:
                                {
                                    stPhysicalMemeryData1600CR.CurrentValue = 3;
                                    break;
                                }

                                // Any other field value, including 1, leaves CurrentValue at its
                                // default.
                                default:
                                {
                                    break;
                                }            
                    }

                    // The command rate is read-only here, and the write method has no case for it.
                    stPhysicalMemeryData1600CR.IsEditable = false;
                    // The range of 1 to 3 matches the values that the conversion above can
                    // produce.
                    stPhysicalMemeryData1600CR.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x3, BaseValue = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(stPhysicalMemeryData1600CR);

                    MemoryTimingConfigData stPhysicalMemeryData1066MhzRFC = new MemoryTimingConfigData();
                    stPhysicalMemeryData1066MhzRFC.Channel = MemoryChannel.ChannelMutual;
                    stPhysicalMemeryData1066MhzRFC.Register = MemoryRegister.tRFC;
                    stPhysicalMemeryData1066MhzRFC.Hint = string.Format("{0} displayed for this element in the user interface", stPhysicalMemeryData1066MhzRFC.Register);
                    // The byte offset used here is the value of TC_TRAS_D4, which is 20 or 0x14
                    // bytes past the base.
                    stPhysicalMemeryData1066MhzRFC.CurrentValue = (int)UpdateMRC((UInt32)(*((UInt32*)((byte*)pBufferBegin + TC_TRAS_D4))), TC_RFTP_TRFC_OFFSET, TC_RFTP_TRFC_MASK);
                    stPhysicalMemeryData1066MhzRFC.IsEditable = true;
                    // The maximum of 0x200 fits within the 10-bit tRFC field, which holds at most
                    // 0x3FF.
                    stPhysicalMemeryData1066MhzRFC.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1 , MaximumValue = 0x200 , BaseValue = 50, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(stPhysicalMemeryData1066MhzRFC);

                }
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                // The window is unmapped on both success and exception, as long as the mapping
                // itself succeeded.
                if (nativeAddress > 0)
                {
                    Interop.gbtlib.NativeYccMethods.UnMapMemEx(nativeAddress);
                }
            }
        }

        /// <summary>
        /// Write the memory timing to the timing registers
        /// </summary>
        /// <param name="pMemoryTimingConfigDatas">pass in memory timing configuration data</param>
        private void UpdateTimingTable(ref List<MemoryTimingConfigData> pMemoryTimingConfigDatas)
        {
            UInt32 tempAddress = 0;

            try
            {
                // Writes use physical addresses built from ChannelAddress. No window is mapped in
                // this method.
                tempAddress = this.ChannelAddress;
                if (tempAddress == 0)
                {
                    throw new System.InvalidOperationException();
                }

                // Entries are written in list order. Many fields share the register at 4 bytes in,
                // so each write has to change only its own field's bits, given by the offset and
                // mask.
                foreach (MemoryTimingConfigData item in pMemoryTimingConfigDatas)
                {
                    // CMD has no case here, so command-rate entries are never written. Any other
                    // register without a case is also skipped.
                    switch (item.Register)
                    {
                        case MemoryRegister.tRCD:
                            WriteMRC(tempAddress, (UInt32)item.CurrentValue, TC_TRCD_OFFSET, TC_TRCD_MASK);
                            break;
                        case MemoryRegister.tRP:
                            WriteMRC(tempAddress, (UInt32)item.CurrentValue, TC_TRP_OFFSET, TC_TRP_MASK);
                            break;
                        case MemoryRegister.tCL:
                            WriteMRC(tempAddress, (UInt32)item.CurrentValue, TC_TCL_OFFSET, TC_TCL_MASK);
                            break;
                        case MemoryRegister.tWL:
                            WriteMRC(tempAddress, (UInt32)item.CurrentValue, TC_TWCL_OFFSET, TC_TWCL_MASK);
                            break;
                        case MemoryRegister.tRAS:
                            WriteMRC(tempAddress, (UInt32)item.CurrentValue, TC_TRAS_OFFSET, TC_TRAS_MASK);
                            break;
                        case MemoryRegister.tRRD:
                            WriteMRC((tempAddress + RANK_A_TRRD_D4), (UInt32)item.CurrentValue, RANK_A_TRRD_OFFSET, RANK_A_TRRD_MASK);
                            break;
                        case MemoryRegister.tRTP:
                            WriteMRC((tempAddress + RANK_A_TRTP_D4), (UInt32)item.CurrentValue, RANK_A_TRTP_OFFSET, RANK_A_TRTP_MASK);
                            break;
                        case MemoryRegister.tCKE:
                            // The tCKE register lies at ChannelAddress + 4, the distance from
                            // TC_REG to TC_RANK_A.
                            WriteMRC((tempAddress + (TC_RANK_A - TC_REG)), (UInt32)item.CurrentValue, RANK_A_TCKE_OFFSET, RANK_A_TCKE_MASK);
                            break;
                        case MemoryRegister.tWTR:
                            WriteMRC((tempAddress + RANK_A_TRTP_D4), (UInt32)item.CurrentValue, RANK_A_TWTR_OFFSET, RANK_A_TWTR_MASK);
                            break;
                        case MemoryRegister.tFAW:
                            WriteMRC((tempAddress + RANK_A_TRTP_D4), (UInt32)item.CurrentValue, RANK_A_TFAW_OFFSET, RANK_A_TFAW_MASK);
                            break;
                        case MemoryRegister.tWR:
                            WriteMRC((tempAddress + RANK_A_TRTP_D4), (UInt32)item.CurrentValue, RANK_A_TWR_OFFSET, RANK_A_TWR_MASK);
                            break;
                        case MemoryRegister.tRFC:
                            WriteMRC((tempAddress + TC_TRAS_D4), (UInt32)item.CurrentValue, TC_RFTP_TRFC_OFFSET, TC_RFTP_TRFC_MASK);
                            break;
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
