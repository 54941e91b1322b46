/*
 * Reads and writes DRAM timing fields packed into three 32-bit words of a timing block. The
 * channel base is set to a fixed value in the constructor. GetTimingTable maps 0x2ff bytes at
 * ChannelAddress and pulls each field through UpdateMRC from the word at byte 0, 4 or 20 of the
 * window. It translates the two-bit command-rate code and appends entries, all editable except
 * CMD, to the caller's list, then unmaps in a finally block. SetTimingTable sends each recognised
 * entry's CurrentValue to WriteMRC at the channel address plus the matching byte offset. A zero
 * ChannelAddress makes either path throw InvalidOperationException.
 */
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
        /// tRCD is five bits at bit 0 (mask 0x1F) of the first word. tRCD, tRP, tCL, tWL and tRAS
        /// are packed back to back in this word from bit 0 up to bit 24, and a MASK is always ((1
        /// &lt;&lt; WIDTH) - 1) &lt;&lt; OFFSET.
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
        /// <summary>
        /// Four bits at bit 5: 0xF &lt;&lt; 5 = 0x1E0, so tRP ends at bit 8 and tCL starts at bit
        /// 9.
        /// </summary>
        private const UInt32 TC_TRP_WIDTH = 4;
        private const UInt32 TC_TRP_MASK = 0x1E0;
        private const UInt32 TC_TRP_D4 = 6;

        /// <summary>
        /// tCL: time latency from cmd signal(CS# CAS#高、WE#低）到第一个读数据
        /// </summary>
        private const UInt32 TC_TCL_OFFSET = 9;
        /// <summary>
        /// 0x1F &lt;&lt; 9 = 0x3E00, covering bits 9 to 13 of the first word.
        /// </summary>
        private const UInt32 TC_TCL_WIDTH = 5;
        private const UInt32 TC_TCL_MASK = 0x3E00;
        private const UInt32 TC_TCL_D4 = 9;

        /// <summary>
        /// tWL: CWL
        /// </summary>
        private const UInt32 TC_TWCL_OFFSET = 14;
        /// <summary>
        /// 0x1F &lt;&lt; 14 = 0x7C000, covering bits 14 to 18; both paths use this field for the
        /// tWL entry.
        /// </summary>
        private const UInt32 TC_TWCL_WIDTH = 5;
        private const UInt32 TC_TWCL_MASK = 0x7C000;
        private const UInt32 TC_TWCL_D4 = 6;

        /// <summary>
        /// tRAS: Number of DRAM clocks from activate command idle to precharge command.
        /// </summary>
        private const UInt32 TC_TRAS_OFFSET = 19;
        /// <summary>
        /// 0x3F &lt;&lt; 19 = 0x1F80000, covering bits 19 to 24. TC_TRAS_D4 (20) is also used below
        /// as the byte offset of the word that holds tRFC.
        /// </summary>
        private const UInt32 TC_TRAS_WIDTH = 6;
        private const UInt32 TC_TRAS_MASK = 0x1F80000;
        private const UInt32 TC_TRAS_D4 = 20;

        /// <summary>
        /// Main memory timing configuration registers for Channel 1 RANK x   A, tFAW
        /// </summary>
        private const UInt32 TC_RANK_A = 0x204;
        /// <summary>
        /// TC_RANK_A is 0x204 - 0x200 = 4 bytes into the window. tRRD is three bits at bit 0 (mask
        /// 0x7), so bit 3 belongs to no field defined here.
        /// </summary>
        private const UInt32 RANK_A_TRRD_OFFSET = 0;
        private const UInt32 RANK_A_TRRD_WIDTH = 3;
        private const UInt32 RANK_A_TRRD_MASK = 0x7;
        private const UInt32 RANK_A_TRRD_D4 = 4;

        /// <summary>
        /// RANK_A_TRTP_D4 equals 4, the same number as TC_RANK_A - TC_REG. UpdateTimingTable uses
        /// it as the byte offset for tRTP, tWTR, tFAW and tWR. The field itself is 0xF &lt;&lt; 4 =
        /// 0xF0, covering bits 4 to 7.
        /// </summary>
        private const UInt32 RANK_A_TRTP_OFFSET = 4;
        private const UInt32 RANK_A_TRTP_WIDTH = 4;
        private const UInt32 RANK_A_TRTP_MASK = 0xF0;
        private const UInt32 RANK_A_TRTP_D4 = 4;

        /// <summary>
        /// 0xF &lt;&lt; 8 = 0xF00, covering bits 8 to 11 of the TC_RANK_A word.
        /// </summary>
        private const UInt32 RANK_A_TCKE_OFFSET = 8;
        private const UInt32 RANK_A_TCKE_WIDTH = 4;
        private const UInt32 RANK_A_TCKE_MASK = 0xF00;
        private const UInt32 RANK_A_TCKE_D4 = 3;

        /// <summary>
        /// tWTR: Delay from Write data to read cmd to different rank
        /// </summary>
        private const UInt32 RANK_A_TWTR_OFFSET = 12;
        /// <summary>
        /// 0xF &lt;&lt; 12 = 0xF000, covering bits 12 to 15.
        /// </summary>
        private const UInt32 RANK_A_TWTR_WIDTH = 4;
        private const UInt32 RANK_A_TWTR_MASK = 0xF000;
        private const UInt32 RANK_A_TWTR_D4 = 5;

        /// <summary>
        /// tFAW
        /// </summary>
        private const UInt32 RANK_A_TFAW_OFFSET = 16;
        /// <summary>
        /// 0x3F &lt;&lt; 16 = 0x3F0000, covering bits 16 to 21; the read path's range tops out at
        /// 0x3F to match.
        /// </summary>
        private const UInt32 RANK_A_TFAW_WIDTH = 6;
        private const UInt32 RANK_A_TFAW_MASK = 0x3F0000;
        private const UInt32 RANK_A_TFAW_D4 = 16;

        /// <summary>
        /// 0x1F &lt;&lt; 24 = 0x1F000000, covering bits 24 to 28.
        /// </summary>
        private const UInt32 RANK_A_TWR_OFFSET = 24;
        private const UInt32 RANK_A_TWR_WIDTH = 5;
        private const UInt32 RANK_A_TWR_MASK = 0x1F000000;
        private const UInt32 RANK_A_TWR_D4 = 5;

        /// <summary>
        /// The two-bit code in bits 30 and 31 (0x3 &lt;&lt; 30 = 0xC0000000) is read for the CMD
        /// entry and translated by a switch before being stored.
        /// </summary>
        private const UInt32 RANK_A_CMD_OFFSET = 30;
        private const UInt32 RANK_A_CMD_WIDTH = 2;
        private const UInt32 RANK_A_CMD_MASK = 0xC0000000;
        private const UInt32 RANK_A_CMD_D4 = 0;

        /// <summary>
        /// Memory Reference Code (MRC) Timing Configuration registers for Channel 1  RFTP
        /// </summary>
        private const UInt32 TC_RFTP_TRFC_OFFSET = 15;
        private const UInt32 TC_RFTP_TRFC_WIDTH = 10;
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
            // Sets the inherited mutual channel address to a fixed physical base, so a
            // default-constructed instance has a nonzero base for the zero checks in both paths.
            base.m_mutualChannelAddress = 0xDFF81200;
        }

        

        /// <summary>
        /// Get the memory timing table
        /// </summary>
        /// <param name="pMemoryTimingConfigDatas">pass out memory timing configuration data</param>
        public override void GetTimingTable(ref List<MemoryTimingConfigData> pMemoryTimingConfigDatas)
        {
            // Delegates to RetrieveTimingTable; the bare throw; passes any exception to the caller
            // with its original stack trace.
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
            // Delegates to UpdateTimingTable, passing any exception on unchanged.
            try
            {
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
            // nativeAddress stays 0 until MapMemEx succeeds, and the finally block checks it
            // before unmapping.
            UInt64 nativeAddress = 0;

            try
            {

                // A zero channel address is rejected before any mapping is attempted.
                tempAddress = this.ChannelAddress;
                if (tempAddress == 0)
                {
                    throw new InvalidOperationException();
                }

                if (tempAddress > 0)
                {
                    // Maps 0x2ff bytes from the channel base; every word read here lies within the
                    // first 24 bytes. A zero result is reported as InvalidOperationException.
                    nativeAddress = Interop.gbtlib.NativeYccMethods.MapMemEx((long)tempAddress, 0x2ff);
                    if (nativeAddress == 0)
                    {
                        throw new InvalidOperationException();
                    }
                    //Cast long to char                    
                    UInt32* pBufferBegin = (UInt32*)((char*)(nativeAddress));

                    // Thirteen entries are appended in a fixed order: tRCD, tRP, tCL, tWL, tRAS,
                    // tRRD, tRTP, tCKE, tWTR, tFAW, tWR, CMD, tRFC. Each one is ChannelMutual. The
                    // list is added to and not cleared, so a second call with the same list
                    // duplicates every register.
                    MemoryTimingConfigData tRCDTiming = new MemoryTimingConfigData();
                    tRCDTiming.Channel = MemoryChannel.ChannelMutual;
                    tRCDTiming.Register = MemoryRegister.tRCD;
                    tRCDTiming.Hint = string.Format("{0} displayed for this element in the user interface", tRCDTiming.Register);
                    // tRCD, tRP, tCL, tWL and tRAS are all taken from the first word of the window
                    // and differ only in offset and mask.
                    tRCDTiming.CurrentValue = (int)UpdateMRC(*pBufferBegin, TC_TRCD_OFFSET, TC_TRCD_MASK);
                    tRCDTiming.IsEditable = true;
                    tRCDTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 4, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tRCDTiming);

                    MemoryTimingConfigData tRPTiming = new MemoryTimingConfigData();
                    tRPTiming.Channel = MemoryChannel.ChannelMutual;
                    tRPTiming.Register = MemoryRegister.tRP;
                    tRPTiming.Hint = string.Format("{0} displayed for this element in the user interface", tRPTiming.Register);
                    tRPTiming.CurrentValue = (int)UpdateMRC(*pBufferBegin, TC_TRP_OFFSET, TC_TRP_MASK);
                    tRPTiming.IsEditable = true;
                    tRPTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 4, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tRPTiming);

                    MemoryTimingConfigData tCLTiming = new MemoryTimingConfigData();
                    tCLTiming.Channel = MemoryChannel.ChannelMutual;
                    tCLTiming.Register = MemoryRegister.tCL;
                    tCLTiming.Hint = string.Format("{0} displayed for this element in the user interface", tCLTiming.Register);
                    tCLTiming.CurrentValue = (int)UpdateMRC(*pBufferBegin, TC_TCL_OFFSET, TC_TCL_MASK);
                    tCLTiming.IsEditable = true;
                    tCLTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 5, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tCLTiming);

                    MemoryTimingConfigData tWLTiming = new MemoryTimingConfigData();
                    tWLTiming.Channel = MemoryChannel.ChannelMutual;
                    tWLTiming.Register = MemoryRegister.tWL;
                    tWLTiming.Hint = string.Format("{0} displayed for this element in the user interface", tWLTiming.Register);
                    tWLTiming.CurrentValue = (int)UpdateMRC(*pBufferBegin, TC_TWCL_OFFSET, TC_TWCL_MASK);
                    tWLTiming.IsEditable = true;
                    tWLTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 5, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tWLTiming);

                    MemoryTimingConfigData tRASTiming = new MemoryTimingConfigData();
                    tRASTiming.Channel = MemoryChannel.ChannelMutual;
                    tRASTiming.Register = MemoryRegister.tRAS;
                    tRASTiming.Hint = string.Format("{0} displayed for this element in the user interface", tRASTiming.Register);
                    tRASTiming.CurrentValue = (int)UpdateMRC(*pBufferBegin, TC_TRAS_OFFSET, TC_TRAS_MASK);
                    tRASTiming.IsEditable = true;
                    tRASTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x3f, BaseValue = 5, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tRASTiming);

                    MemoryTimingConfigData tRRDTiming = new MemoryTimingConfigData();
                    tRRDTiming.Channel = MemoryChannel.ChannelMutual;
                    tRRDTiming.Register = MemoryRegister.tRRD;
                    tRRDTiming.Hint = string.Format("{0} displayed for this element in the user interface", tRRDTiming.Register);
                    // The cast to byte* makes the added 4 count bytes rather than 4-byte words,
                    // landing on the TC_RANK_A word. tRRD, tRTP, tCKE, tWTR, tFAW, tWR and the CMD
                    // code all come from this one word.
                    tRRDTiming.CurrentValue = (int)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG))), RANK_A_TRRD_OFFSET, RANK_A_TRRD_MASK);
                    tRRDTiming.IsEditable = true;
                    tRRDTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x7, BaseValue = 3, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tRRDTiming);

                    MemoryTimingConfigData tRTPTiming = new MemoryTimingConfigData();
                    tRTPTiming.Channel = MemoryChannel.ChannelMutual;
                    tRTPTiming.Register = MemoryRegister.tRTP;
                    tRTPTiming.Hint = string.Format("{0} displayed for this element in the user interface", tRTPTiming.Register);
                    tRTPTiming.CurrentValue = (int)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG))), RANK_A_TRTP_OFFSET, RANK_A_TRTP_MASK);
                    tRTPTiming.IsEditable = true;
                    tRTPTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 3, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tRTPTiming);

                    MemoryTimingConfigData tCKETiming = new MemoryTimingConfigData();
                    tCKETiming.Channel = MemoryChannel.ChannelMutual;
                    tCKETiming.Register = MemoryRegister.tCKE;
                    tCKETiming.Hint = string.Format("{0} displayed for this element in the user interface", tCKETiming.Register);
                    tCKETiming.CurrentValue = (int)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG))), RANK_A_TCKE_OFFSET, RANK_A_TCKE_MASK);
                    tCKETiming.IsEditable = true;
                    tCKETiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 3, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tCKETiming);

                    MemoryTimingConfigData tWTRTiming = new MemoryTimingConfigData();
                    tWTRTiming.Channel = MemoryChannel.ChannelMutual;
                    tWTRTiming.Register = MemoryRegister.tWTR;
                    tWTRTiming.Hint = string.Format("{0} displayed for this element in the user interface", tWTRTiming.Register);
                    tWTRTiming.CurrentValue = (int)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG))), RANK_A_TWTR_OFFSET, RANK_A_TWTR_MASK);
                    tWTRTiming.IsEditable = true;
                    tWTRTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 4, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tWTRTiming);

                    MemoryTimingConfigData tFAWTiming = new MemoryTimingConfigData();
                    tFAWTiming.Channel = MemoryChannel.ChannelMutual;
                    tFAWTiming.Register = MemoryRegister.tFAW;
                    tFAWTiming.Hint = string.Format("{0} displayed for this element in the user interface", tFAWTiming.Register);
                    tFAWTiming.CurrentValue = (int)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG))), RANK_A_TFAW_OFFSET, RANK_A_TFAW_MASK);
                    tFAWTiming.IsEditable = true;
                    // The maximum of 0x3F is the largest value the 6-bit tFAW field can hold.
                    tFAWTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x3F, BaseValue = 5, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tFAWTiming);

                    MemoryTimingConfigData tWRTiming = new MemoryTimingConfigData();
                    tWRTiming.Channel = MemoryChannel.ChannelMutual;
                    tWRTiming.Register = MemoryRegister.tWR;
                    tWRTiming.Hint = string.Format("{0} displayed for this element in the user interface", tWRTiming.Register);
                    tWRTiming.CurrentValue = (int)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG))), RANK_A_TWR_OFFSET, RANK_A_TWR_MASK);
                    tWRTiming.IsEditable = true;
                    tWRTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x1F, BaseValue = 6, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tWRTiming);

                    MemoryTimingConfigData cmdTiming = new MemoryTimingConfigData();
                    cmdTiming.Channel = MemoryChannel.ChannelMutual;
                    cmdTiming.Register = MemoryRegister.CMD;
                    cmdTiming.Hint = string.Format("{0} displayed for this element in the user interface", cmdTiming.Register);
                    // Reads the raw two-bit code, which the switch maps 0 to 1, 2 to 2 and 3 to 3.
                    // A code of 1 matches no case, so CurrentValue keeps whatever
                    // MemoryTimingConfigData was constructed with.
                    UInt32 cmd = (UInt32)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG))), RANK_A_CMD_OFFSET, RANK_A_CMD_MASK);
                    switch (cmd)
                    {
                                case 0x0:
                                {
                                    cmdTiming.CurrentValue = 1;
                                    break;
                                }           

                                case 0x2:
                                {
                                    cmdTiming.CurrentValue = 2;
                                    break;
                                }           
                                case 0x3:
                                {
                                    cmdTiming.CurrentValue = 3;
                                    break;
                                }

                                default:
                                {
                                    break;
                                }            
                    }

                    // CMD is the only entry marked not editable, and UpdateTimingTable has no case
                    // for it, so a CMD entry passed back is skipped.
                    cmdTiming.IsEditable = false;
                    cmdTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x3, BaseValue = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(cmdTiming);

                    MemoryTimingConfigData tRFCTiming = new MemoryTimingConfigData();
                    tRFCTiming.Channel = MemoryChannel.ChannelMutual;
                    tRFCTiming.Register = MemoryRegister.tRFC;
                    tRFCTiming.Hint = string.Format("{0} displayed for this element in the user interface", tRFCTiming.Register);
                    // tRFC is read from the word at byte 20 (TC_TRAS_D4) of the window, bits 15 to
                    // 24; that 10-bit field holds raw values 0 to 1023.
                    tRFCTiming.CurrentValue = (int)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + TC_TRAS_D4)), TC_RFTP_TRFC_OFFSET, TC_RFTP_TRFC_MASK);
                    tRFCTiming.IsEditable = true;
                    tRFCTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1 , MaximumValue = 0x200 , BaseValue = 50, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tRFCTiming);

                }
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                // This runs on success and after any exception raised once the mapping exists, so
                // the view is released whenever MapMemEx returned nonzero.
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
                // Writes map nothing here: WriteMRC gets the channel address plus a byte offset,
                // and a zero address is rejected first.
                tempAddress = this.ChannelAddress;
                if (tempAddress == 0)
                {
                    throw new System.InvalidOperationException();
                }

                // Entries are written in list order. CMD and any other register without a case are
                // skipped silently, and a duplicated register is written once per occurrence.
                foreach (MemoryTimingConfigData item in pMemoryTimingConfigDatas)
                {
                    switch (item.Register)
                    {
                        case MemoryRegister.tRCD:
                            // First-word fields go to the bare channel address; CurrentValue is
                            // cast to UInt32, so a negative value reaches WriteMRC as a large
                            // unsigned number.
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
                            // RANK_A_TRRD_D4 is 4, so this writes base + 4, the TC_RANK_A word
                            // that tRRD is read from.
                            WriteMRC((tempAddress + RANK_A_TRRD_D4), (UInt32)item.CurrentValue, RANK_A_TRRD_OFFSET, RANK_A_TRRD_MASK);
                            break;
                        case MemoryRegister.tRTP:
                            // RANK_A_TRTP_D4 (4) is the byte offset here and for tWTR, tFAW and
                            // tWR, so all four reach the same TC_RANK_A word at base + 4.
                            WriteMRC((tempAddress + RANK_A_TRTP_D4), (UInt32)item.CurrentValue, RANK_A_TRTP_OFFSET, RANK_A_TRTP_MASK);
                            break;
                        case MemoryRegister.tCKE:
                            // tCKE computes the same offset directly as 0x204 - 0x200 = 4.
                            WriteMRC((tempAddress + (TC_RANK_A - TC_REG)), (UInt32)item.CurrentValue, RANK_A_TCKE_OFFSET, RANK_A_TCKE_MASK);
                            break;
                        case MemoryRegister.tWTR:
                            WriteMRC((tempAddress + RANK_A_TRTP_D4), (UInt32)item.CurrentValue, RANK_A_TWTR_OFFSET, RANK_A_TWTR_MASK);
                            break;
                        case MemoryRegister.tFAW:
                            // tFAW is written to bits 16 to 21 of base + 4 with mask 0x3F0000.
                            WriteMRC((tempAddress + RANK_A_TRTP_D4), (UInt32)item.CurrentValue, RANK_A_TFAW_OFFSET, RANK_A_TFAW_MASK);
                            break;
                        case MemoryRegister.tWR:
                            WriteMRC((tempAddress + RANK_A_TRTP_D4), (UInt32)item.CurrentValue, RANK_A_TWR_OFFSET, RANK_A_TWR_MASK);
                            break;
                        case MemoryRegister.tRFC:
                            // tRFC is written at base + 20 (TC_TRAS_D4) with the 10-bit mask
                            // 0x1FF8000, the same word and bits RetrieveTimingTable reads it from.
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
