/*
 * Reads and writes a set of DRAM timing fields packed into several 32-bit registers, each found by
 * its byte distance from TC_REG. GetTimingTable maps a 0x2ff-byte window starting at the inherited
 * ChannelAddress. It then reads each field's register word, passes it through UpdateMRC with the
 * field's offset and mask, and appends one MemoryTimingConfigData per timing to the caller's list.
 * A finally block unmaps the window once it has been mapped. SetTimingTable walks a list and, for
 * each register it recognises, hands WriteMRC the channel address plus the same byte distance, the
 * entry's CurrentValue and the field's offset and mask. Both paths throw InvalidOperationException
 * when ChannelAddress is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace bralezo.Memory
{
    /// <summary>
    /// Class definition
    /// </summary>
    class PhysicalMemoryHaswell : PhysicalMemory
    {
        #region Private variable defination

        /// <summary>
        /// Memory timing configuration registers for Channel 1
        /// </summary>
        private const UInt32 TC_REG = 0x4C00;

        /// <summary>
        /// tRCD: Number of DRAM clocks from activate command to read/write command.
        /// </summary>
        private const UInt32 TC_TRCD_OFFSET = 0;
        /// <summary>
        /// Each field below is described by OFFSET (its lowest bit), WIDTH (bit count) and MASK,
        /// where MASK equals ((1 &lt;&lt; WIDTH) - 1) &lt;&lt; OFFSET; for tRCD, 5 bits at bit 0
        /// give 0x1F. Only OFFSET and MASK are passed to UpdateMRC and WriteMRC, so moving a field
        /// means changing both together.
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
        private const UInt32 TC_TRP_OFFSET= 5;
        /// <summary>
        /// 0x1F &lt;&lt; 5 = 0x3E0, so tRP occupies bits 5 to 9 of the same word as tRCD; both are
        /// read from *pBufferBegin and written at the bare channel address with no added offset.
        /// </summary>
        private const UInt32 TC_TRP_WIDTH = 5;
        private const UInt32 TC_TRP_MASK = 0x3E0;
        private const UInt32 TC_TRP_D4 = 6;

        /// <summary>
        /// tRAS: Number of DRAM clocks from activate command idle to precharge command.
        /// </summary>
        private const UInt32 TC_TRAS_OFFSET = 10;
        /// <summary>
        /// Six bits starting at bit 10: 0x3F &lt;&lt; 10 = 0xFC00, covering bits 10 to 15.
        /// </summary>
        private const UInt32 TC_TRAS_WIDTH = 6;
        private const UInt32 TC_TRAS_MASK = 0xFC00;
        private const UInt32 TC_TRAS_D4 = 20;

        /// <summary>
        /// tRTP: Number of DRAM clocks from read command to precharge command.
        /// </summary>
        private const UInt32 TC_TRTP_OFFSET = 16;
        /// <summary>
        /// Four bits at bit 16: 0xF &lt;&lt; 16 = 0xF0000, covering bits 16 to 19.
        /// </summary>
        private const UInt32 TC_TRTP_WIDTH = 4;
        private const UInt32 TC_TRTP_MASK = 0xF0000;
        private const UInt32 TC_TRTP_D4 = 4;

        /// <summary>
        /// tWTP: Number of DRAM clocks from write command to precharge command same bank.
        /// </summary>
        private const UInt32 TC_TWTP_OFFSET = 20;
        /// <summary>
        /// Six bits at bit 20: 0x3F &lt;&lt; 20 = 0x3F00000, covering bits 20 to 25, which ends
        /// just below the tRRD field.
        /// </summary>
        private const UInt32 TC_TWTP_WIDTH = 6;
        private const UInt32 TC_TWTP_MASK = 0x3F00000;
        private const UInt32 TC_TWTP_D4 = 4;

        /// <summary>
        /// tRRD: Number of DRAM clocks from activate to activate to a different bank group.
        /// </summary>
        private const UInt32 TC_TRRD_OFFSET = 26;
        /// <summary>
        /// 0xF &lt;&lt; 26 = 0x3C000000, covering bits 26 to 29; bits 30 and 31 of this word belong
        /// to no field defined here.
        /// </summary>
        private const UInt32 TC_TRRD_WIDTH = 4;
        private const UInt32 TC_TRRD_MASK = 0x3C000000;
        private const UInt32 TC_TRRD_D4 = 4;

        /// <summary>
        /// Main memory timing configuration registers for Channel 1 RANK x   A, tFAW
        /// </summary>
        private const UInt32 TC_RANK_A = 0x4c04;
        /// <summary>
        /// This register sits 0x4C04 - 0x4C00 = 4 bytes after TC_REG, and both paths reach it as
        /// base + (TC_RANK_A - TC_REG). tFAW is 8 bits at bit 4: 0xFF &lt;&lt; 4 = 0xFF0, covering
        /// bits 4 to 11.
        /// </summary>
        private const UInt32 RANK_A_TFAW_OFFSET = 4;
        private const UInt32 RANK_A_TFAW_WIDTH = 8;
        private const UInt32 RANK_A_TFAW_MASK = 0xFF0;
        private const UInt32 RANK_A_TFAW_D4 = 16;

        /// <summary>
        /// Main memory timing configuration registers for Channel 1 RANK x   B
        /// </summary>
        private const UInt32 TC_RANK_B = 0X4c08;
        /// <summary>
        /// The word 8 bytes past TC_REG holds tWR in bits 0 to 5 (mask 0x3F) and tWTR in bits 17 to
        /// 20 (0xF &lt;&lt; 17 = 0x1E0000).
        /// </summary>
        private const UInt32 RANK_B_TWR_OFFSET = 0;
        private const UInt32 RANK_B_TWR_WIDTH = 6;
        private const UInt32 RANK_B_TWR_MASK = 0x3F;
        private const UInt32 RANK_B_TWR_D4 = 5;
        private const UInt32 RANK_B_TWTR_OFFSET = 17;
        private const UInt32 RANK_B_TWTR_WIDTH = 4;
        private const UInt32 RANK_B_TWTR_MASK = 0x1E0000;
        private const UInt32 RANK_B_TWTR_D4 = 5;

        /// <summary>
        /// Main memory timing configuration registers for Channel 1 RANK x   C
        /// </summary>
        private const UInt32 CR_CMD_RATE = 0x4c10;
        /// <summary>
        /// This register is 0x4C10 - 0x4C00 = 0x10 bytes past TC_REG; bit 0 holds the enable flag
        /// described by these constants.
        /// </summary>
        private const UInt32 CR_CMD_RATE_ENABLE_CMD_RATE_OFFSET = 0;
        private const UInt32 CR_CMD_RATE_ENABLE_CMD_RATE_WIDTH = 1;
        private const UInt32 CR_CMD_RATE_ENABLE_CMD_RATE_MASK = 0x1;
        private const UInt32 CR_CMD_RATE_ENABLE_CMD_RATE_D4 = 0;

        /// <summary>
        /// The methods below read and write this three-bit rate field in bits 1 to 3 (0x7 &lt;&lt;
        /// 1 = 0xE), so bit 0 lies outside the mask they pass.
        /// </summary>
        private const UInt32 CR_CMD_RATE_CMD_RATE_OFFSET = 1;
        private const UInt32 CR_CMD_RATE_CMD_RATE_WIDTH = 3;
        private const UInt32 CR_CMD_RATE_CMD_RATE_MASK = 0xe;
        private const UInt32 CR_CMD_RATE_CMD_RATE_D4 = 4;

        /// <summary>
        /// Main memory timing configuration registers for Channel 1 RANK x  D
        /// </summary>
        private const UInt32 TC_RANK_D = 0x4C14;
        /// <summary>
        /// TC_RANK_D is 0x14 bytes past TC_REG; tCL uses bits 0 to 4 (0x1F), and the write CAS
        /// latency field uses bits 5 to 9 (0x1F &lt;&lt; 5 = 0x3E0) and backs the tWL entry.
        /// </summary>
        private const UInt32 RANK_D_TCL_OFFSET = 0;
        private const UInt32 RANK_D_TCL_WIDTH = 5;
        private const UInt32 RANK_D_TCL_MASK = 0x1f;
        private const UInt32 RANK_D_TCL_D4 = 6;
        private const UInt32 RANK_D_TWCL_OFFSET = 5;
        private const UInt32 RANK_D_TWCL_WIDTH = 5;
        private const UInt32 RANK_D_TWCL_MASK = 0x3e0;
        private const UInt32 RANK_D_TWCL_D4 = 6;

        /// <summary>
        /// Memory Reference Code (MRC) Timing Configuration registers for Channel 1  RFTP
        /// </summary>
        private const UInt32 TC_RFTP = 0x4E98;
        /// <summary>
        /// This register lies far from the others, 0x4E98 - 0x4C00 = 0x298 bytes in, so its word
        /// spans bytes 0x298 to 0x29B. That still falls inside the 0x2ff-byte window
        /// RetrieveTimingTable maps. tRFC is 9 bits at bit 16: 0x1FF &lt;&lt; 16 = 0x1FF0000.
        /// </summary>
        private const UInt32 TC_RFTP_TRFC_OFFSET = 16;
        private const UInt32 TC_RFTP_TRFC_WIDTH = 9;
        private const UInt32 TC_RFTP_TRFC_MASK = 0x1FF0000;
        private const UInt32 TC_RFTP_TRFC_D4 = 0xB4;
        #endregion

        #region Public Method defination

        /// <summary>
        /// Constructor difinition
        /// </summary>
        public PhysicalMemoryHaswell() { }
		
		
        /// <summary>
        /// Get the memory timing table
        /// </summary>
        /// <param name="pMemoryTimingConfigDatas">pass out memory timing configuration data</param>
        public override void GetTimingTable(ref List<MemoryTimingConfigData> pMemoryTimingConfigDatas)
        {
            // Delegates to RetrieveTimingTable, which appends to the list it is given; the catch
            // only rethrows with throw; so the caller sees the original exception and its stack
            // trace.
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
            // Delegates to UpdateTimingTable; as in GetTimingTable, the bare throw; passes any
            // exception on unchanged.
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
            // nativeAddress stays 0 until MapMemEx succeeds, and the finally block tests exactly
            // that before unmapping, so an early throw never unmaps anything.
            UInt32 tempAddress = 0;
            IntPtr pData = IntPtr.Zero;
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
                    // Maps 0x2ff bytes from the channel base, enough to cover every register used
                    // here up to RFTP at byte 0x298. A zero result is treated as a failed mapping
                    // and reported as InvalidOperationException.
                    nativeAddress = Interop.gbtlib.NativeYccMethods.MapMemEx((long)tempAddress, 0x2ff);
                    if (nativeAddress == 0)
                    {
                        throw new InvalidOperationException();
                    }
                    //Cast long to char                    
                    UInt32* pBufferBegin = (UInt32*)((char*)(nativeAddress));

                    // Thirteen entries are appended in a fixed order: tCL, tRCD, tRP, tRAS, tRRD,
                    // tWTR, tWR, tWTP, tWL, tRFC, tRTP, tFAW, CMD. Each one is marked
                    // ChannelMutual and not editable. The list is added to and never cleared here,
                    // so calling twice with the same list yields each register twice.
                    MemoryTimingConfigData tCLTiming = new MemoryTimingConfigData();
                    tCLTiming.Channel = MemoryChannel.ChannelMutual;
                    tCLTiming.Register = MemoryRegister.tCL;
                    tCLTiming.Hint = string.Format("{0} displayed for this element in the user interface", tCLTiming.Register);
                    // The pointer is cast to byte* before the distance is added so that the offset
                    // counts bytes; adding 0x14 to the UInt32* itself would move 0x14 words (0x50
                    // bytes). This reads the TC_RANK_D word at byte 0x14.
                    tCLTiming.CurrentValue = (int)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_D - TC_REG))), RANK_D_TCL_OFFSET, RANK_D_TCL_MASK);
                    tCLTiming.IsEditable = false;
                    // The range describes values from BaseValue 5 up to MaximumValue 0xF (15) in
                    // steps of 1; it is stored with the entry, and nothing in this class limits
                    // CurrentValue to it.
                    tCLTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 5, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tCLTiming);

                    MemoryTimingConfigData tRCDTiming = new MemoryTimingConfigData();
                    tRCDTiming.Channel = MemoryChannel.ChannelMutual;
                    tRCDTiming.Register = MemoryRegister.tRCD;
                    tRCDTiming.Hint = string.Format("{0} displayed for this element in the user interface", tRCDTiming.Register);
                    // tRCD, tRP, tRAS, tRRD, tWTP and tRTP all come from the first word of the
                    // window, which is TC_REG itself, and differ only in offset and mask.
                    tRCDTiming.CurrentValue = (int)UpdateMRC(*pBufferBegin, TC_TRCD_OFFSET, TC_TRCD_MASK);
                    tRCDTiming.IsEditable = false;
                    tRCDTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 4, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tRCDTiming);

                    MemoryTimingConfigData tRPTiming = new MemoryTimingConfigData();
                    tRPTiming.Channel = MemoryChannel.ChannelMutual;
                    tRPTiming.Register = MemoryRegister.tRP;
                    tRPTiming.Hint = string.Format("{0} displayed for this element in the user interface", tRPTiming.Register);
                    tRPTiming.CurrentValue = (int)UpdateMRC(*pBufferBegin, TC_TRP_OFFSET, TC_TRP_MASK);
                    tRPTiming.IsEditable = false;
                    tRPTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 4, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tRPTiming);

                    MemoryTimingConfigData tRASTiming = new MemoryTimingConfigData();
                    tRASTiming.Channel = MemoryChannel.ChannelMutual;
                    tRASTiming.Register = MemoryRegister.tRAS;
                    tRASTiming.Hint = string.Format("{0} displayed for this element in the user interface", tRASTiming.Register);
                    tRASTiming.CurrentValue = (int)UpdateMRC(*pBufferBegin, TC_TRAS_OFFSET, TC_TRAS_MASK);
                    tRASTiming.IsEditable = false;
                    tRASTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x3f, BaseValue = 5, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tRASTiming);

                    MemoryTimingConfigData tRRDTiming = new MemoryTimingConfigData();
                    tRRDTiming.Channel = MemoryChannel.ChannelMutual;
                    tRRDTiming.Register = MemoryRegister.tRRD;
                    tRRDTiming.Hint = string.Format("{0} displayed for this element in the user interface", tRRDTiming.Register);
                    tRRDTiming.CurrentValue = (int)UpdateMRC(*pBufferBegin, TC_TRRD_OFFSET, TC_TRRD_MASK);
                    tRRDTiming.IsEditable = false;
                    tRRDTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 3, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tRRDTiming);

                    MemoryTimingConfigData tWTRTiming = new MemoryTimingConfigData();
                    tWTRTiming.Channel = MemoryChannel.ChannelMutual;
                    tWTRTiming.Register = MemoryRegister.tWTR;
                    tWTRTiming.Hint = string.Format("{0} displayed for this element in the user interface", tWTRTiming.Register);
                    // tWTR and tWR both come from the TC_RANK_B word 8 bytes into the window.
                    tWTRTiming.CurrentValue = (int)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_B - TC_REG))), RANK_B_TWTR_OFFSET, RANK_B_TWTR_MASK);
                    tWTRTiming.IsEditable = false;
                    tWTRTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 4, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tWTRTiming);

                    MemoryTimingConfigData tWRTiming = new MemoryTimingConfigData();
                    tWRTiming.Channel = MemoryChannel.ChannelMutual;
                    tWRTiming.Register = MemoryRegister.tWR;
                    tWRTiming.Hint = string.Format("{0} displayed for this element in the user interface", tWRTiming.Register);
                    tWRTiming.CurrentValue = (int)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_B - TC_REG))), RANK_B_TWR_OFFSET, RANK_B_TWR_MASK);
                    tWRTiming.IsEditable = false;
                    tWRTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x1F, BaseValue = 6, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tWRTiming);

                    MemoryTimingConfigData tWTPTiming = new MemoryTimingConfigData();
                    tWTPTiming.Channel = MemoryChannel.ChannelMutual;
                    tWTPTiming.Register = MemoryRegister.tWTP;
                    tWTPTiming.Hint = string.Format("{0} displayed for this element in the user interface", tWTPTiming.Register);
                    tWTPTiming.CurrentValue = (int)UpdateMRC(*pBufferBegin, TC_TWTP_OFFSET, TC_TWTP_MASK);
                    tWTPTiming.IsEditable = false;
                    tWTPTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x40, BaseValue = 4, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tWTPTiming);

                    MemoryTimingConfigData tWLTiming = new MemoryTimingConfigData();
                    tWLTiming.Channel = MemoryChannel.ChannelMutual;
                    tWLTiming.Register = MemoryRegister.tWL;
                    tWLTiming.Hint = string.Format("{0} displayed for this element in the user interface", tWLTiming.Register);
                    // tWL is taken from the write CAS latency field, bits 5 to 9 of the TC_RANK_D
                    // word at byte 0x14.
                    tWLTiming.CurrentValue = (int)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_D - TC_REG))), RANK_D_TWCL_OFFSET, RANK_D_TWCL_MASK);
                    tWLTiming.IsEditable = false;
                    tWLTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 5, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tWLTiming);

                    MemoryTimingConfigData tRFCTiming = new MemoryTimingConfigData();
                    tRFCTiming.Channel = MemoryChannel.ChannelMutual;
                    tRFCTiming.Register = MemoryRegister.tRFC;
                    tRFCTiming.Hint = string.Format("{0} displayed for this element in the user interface", tRFCTiming.Register);
                    // tRFC is read from the word 0x298 bytes into the window; its 9-bit field
                    // holds raw values from 0 to 511.
                    tRFCTiming.CurrentValue = (int)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + (TC_RFTP - TC_REG))), TC_RFTP_TRFC_OFFSET, TC_RFTP_TRFC_MASK);
                    tRFCTiming.IsEditable = false;
                    tRFCTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x200, BaseValue = 50, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tRFCTiming);

                    MemoryTimingConfigData tRTPTiming = new MemoryTimingConfigData();
                    tRTPTiming.Channel = MemoryChannel.ChannelMutual;
                    tRTPTiming.Register = MemoryRegister.tRTP;
                    tRTPTiming.Hint = string.Format("{0} displayed for this element in the user interface", tRTPTiming.Register);
                    tRTPTiming.CurrentValue = (int)UpdateMRC(*pBufferBegin, TC_TRTP_OFFSET, TC_TRTP_MASK);
                    tRTPTiming.IsEditable = false;
                    tRTPTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0xf, BaseValue = 3, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tRTPTiming);

                    MemoryTimingConfigData tFAWTiming = new MemoryTimingConfigData();
                    tFAWTiming.Channel = MemoryChannel.ChannelMutual;
                    tFAWTiming.Register = MemoryRegister.tFAW;
                    tFAWTiming.Hint = string.Format("{0} displayed for this element in the user interface", tFAWTiming.Register);
                    // tFAW comes from bits 4 to 11 of the TC_RANK_A word, 4 bytes into the window.
                    tFAWTiming.CurrentValue = (int)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + (TC_RANK_A - TC_REG))), RANK_A_TFAW_OFFSET, RANK_A_TFAW_MASK);
                    tFAWTiming.IsEditable = false;
                    tFAWTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x80, BaseValue = 5, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(tFAWTiming);


                    MemoryTimingConfigData cmdTiming = new MemoryTimingConfigData();
                    cmdTiming.Channel = MemoryChannel.ChannelMutual;
                    cmdTiming.Register = MemoryRegister.CMD;
                    cmdTiming.Hint = string.Format("{0} displayed for this element in the user interface", cmdTiming.Register);
                    // The raw three-bit rate field from the word at byte 0x10 becomes CurrentValue
                    // with no translation of its code.
                    cmdTiming.CurrentValue = (int)UpdateMRC(*((UInt32*)((byte*)pBufferBegin + (CR_CMD_RATE - TC_REG))), CR_CMD_RATE_CMD_RATE_OFFSET, CR_CMD_RATE_CMD_RATE_MASK);
                    cmdTiming.IsEditable = false;
                    cmdTiming.ValueRanges.Add(new MemoryTimingValueRange { Increment = 1, MaximumValue = 0x4, BaseValue = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(cmdTiming);
                }
            }
            catch (System.Exception)
            {
                // The bare throw; keeps the original exception; the finally block below still runs
                // first.
                throw;
            }
            finally
            {
                // This runs both on success and after any exception raised once the mapping
                // exists, so the view is released whenever MapMemEx returned a nonzero address.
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
                // Unlike the read path, nothing is mapped here: WriteMRC receives the channel
                // address plus each register's byte distance, and a zero address is rejected
                // first.
                tempAddress = this.ChannelAddress;
                if (tempAddress == 0)
                {
                    throw new System.InvalidOperationException();
                }

                // Entries are written in list order. A register that matches no case is skipped
                // without error, and a register listed twice is written once per occurrence.
                foreach(MemoryTimingConfigData item in pMemoryTimingConfigDatas)
                {
                    switch (item.Register)
                    {
                        case MemoryRegister.tCL:
                            // tCL goes to base + 0x14 (TC_RANK_D - TC_REG), the same word
                            // RetrieveTimingTable reads it from. Because CurrentValue is cast to
                            // UInt32, a negative value turns into a large unsigned number before
                            // WriteMRC receives it.
                            WriteMRC((tempAddress + (TC_RANK_D - TC_REG)), (UInt32)item.CurrentValue, RANK_D_TCL_OFFSET, RANK_D_TCL_MASK);
                            break;
                        case MemoryRegister.tRCD:
                            // Fields of the TC_REG word are written at the bare channel address
                            // with no added offset.
                            WriteMRC(tempAddress, (UInt32)item.CurrentValue, TC_TRCD_OFFSET, TC_TRCD_MASK);
                            break;
                        case MemoryRegister.tRP:
                            WriteMRC(tempAddress, (UInt32)item.CurrentValue, TC_TRP_OFFSET, TC_TRP_MASK);
                            break;
                        case MemoryRegister.tRAS:
                            WriteMRC(tempAddress, (UInt32)item.CurrentValue, TC_TRAS_OFFSET, TC_TRAS_MASK);
                            break;
                        case MemoryRegister.tRRD:
                            WriteMRC(tempAddress, (UInt32)item.CurrentValue, TC_TRRD_OFFSET, TC_TRRD_MASK);
                            break;
                        case MemoryRegister.tWTP:
                            WriteMRC(tempAddress, (UInt32)item.CurrentValue, TC_TWTP_OFFSET, TC_TWTP_MASK);
                            break;
                        case MemoryRegister.tWTR:
                            // tWTR targets base + 8 (0x4C08 - 0x4C00) with mask 0x1E0000.
                            WriteMRC((tempAddress + (TC_RANK_B - TC_REG)), (UInt32)item.CurrentValue, RANK_B_TWTR_OFFSET, RANK_B_TWTR_MASK);
                            break;
                        case MemoryRegister.tWL:
                            // tWL is written to bits 5 to 9 of the TC_RANK_D word at base + 0x14,
                            // sharing that word with tCL.
                            WriteMRC((tempAddress + (TC_RANK_D - TC_REG)), (UInt32)item.CurrentValue, RANK_D_TWCL_OFFSET, RANK_D_TWCL_MASK);
                            break;
                        case MemoryRegister.tRTP:
                            WriteMRC(tempAddress, (UInt32)item.CurrentValue, TC_TRTP_OFFSET, TC_TRTP_MASK);
                            break;
                        case MemoryRegister.tFAW:
                            // tFAW targets base + 4 with the 8-bit mask 0xFF0.
                            WriteMRC((tempAddress + (TC_RANK_A - TC_REG)), (UInt32)item.CurrentValue, RANK_A_TFAW_OFFSET, RANK_A_TFAW_MASK);
                            break;
                        case MemoryRegister.CMD:
                            // CMD writes the three-bit field in bits 1 to 3 of base + 0x10; the
                            // enable flag in bit 0 lies outside the mask passed.
                            WriteMRC((tempAddress + (CR_CMD_RATE - TC_REG)), (UInt32)item.CurrentValue, CR_CMD_RATE_CMD_RATE_OFFSET, CR_CMD_RATE_CMD_RATE_MASK);
                            break;
                        case MemoryRegister.tRFC:
                            // tRFC is written at base + 0x298 with the 9-bit mask 0x1FF0000,
                            // mirroring the read path.
                            WriteMRC((tempAddress + (TC_RFTP - TC_REG)), (UInt32)item.CurrentValue, TC_RFTP_TRFC_OFFSET, TC_RFTP_TRFC_MASK);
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
