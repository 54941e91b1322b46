/*
 * Reads and writes the DRAM timing fields of a Haswell memory controller as MemoryConfigEx entries
 * for the user interface. Reading maps the controller's register block at the channel address and
 * pulls each timing out of its register with a fixed offset and mask. For each timing it appends
 * an entry with a fixed range, its choices as texts and the index of the current value. Writing
 * walks the entries and puts each Value back into the same field, addressing each register by its
 * distance from TC_REG. Both paths treat a channel address of zero as an error and throw
 * InvalidOperationException.
 */
using System.Collections.ObjectModel;
using System;
using Interop.gbtlib;
using System.Collections.Specialized;

namespace bralezo.Memory
{   
    /// <summary>
    /// A plain timing entry: which channel and register it is, its value, and its range from
    /// Minimum to Maximum stepped by Increament; it has no choice texts.
    /// </summary>
    public class MemoryConfig 
    {
        #region Properties

        public MemoryChannel Channel { get; set; }
        public MemoryRegister Register { get; set; }
        public int CurrentIndex { get; set; }
        public uint Value { get; set; }
        public uint Maximum { get; set; }
        public uint Minimum { get; set; }
        public uint Increament { get; set; }

        #endregion

        public MemoryConfig()
        {

        }
    }

    
    public class MemoryConfigCollection : ObservableCollection<MemoryConfig>
    {
        public MemoryConfigCollection()
        {

        }
    }

    
    public class MemoryConfigCollectionEx : ObservableCollection<MemoryConfigEx>
    {
        public void UpdateCollection()
        {
            // ObservableCollection reports only adds, removes and moves, not changes inside an
            // item, so a Reset notice makes bound views read every entry again after entries were
            // changed in place.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }  
    
    /// <summary>
    /// Each group of timing constants gives a field's lowest bit (OFFSET), its bit count (WIDTH)
    /// and its MASK, which is WIDTH ones shifted up by OFFSET; for example TC_TRAS is 6 bits at bit
    /// 10, and 0x3F &lt;&lt; 10 = 0xFC00. Register addresses count from TC_REG, the start of the
    /// mapped block: TC_RANK_A is 4 bytes in, TC_RANK_B 8, CR_CMD_RATE 16, TC_RANK_D 20 and TC_RFTP
    /// 0x298, which is 664.
    /// </summary>
    class PhysicalMemoryExHaswell : PhysicalMemory
    {
        //--Haswell memory timing constants
        //   TC_REG: Dram controller 0 timing config register
        private const uint TC_REG = 0x4C00;
        //   TC_TRCD
        private const uint TC_TRCD_OFFSET = 0, TC_TRCD_WIDTH = 5, TC_TRCD_MASK = 0x1F, TC_TRCD_D4 = 6;
        //   TC_TRP
        private const uint TC_TRP_OFFSET = 5, TC_TRP_WIDTH = 5, TC_TRP_MASK = 0x3E0, TC_TRP_D4 = 6;
        //   TC_TRAS
        private const uint TC_TRAS_OFFSET = 10, TC_TRAS_WIDTH = 6, TC_TRAS_MASK = 0xFC00, TC_TRAS_D4 = 20;
        //   TC_TRTP
        private const uint TC_TRTP_OFFSET = 16, TC_TRTP_WIDTH = 4, TC_TRTP_MASK = 0xF0000, TC_TRTP_D4 = 4;
        //   TC_TWTP
        private const uint TC_TWTP_OFFSET = 20, TC_TWTP_WIDTH = 6, TC_TWTP_MASK = 0x3F00000, TC_TWTP_D4 = 4;
        //   TC_TRRD
        private const uint TC_TRRD_OFFSET = 26, TC_TRRD_WIDTH = 4, TC_TRRD_MASK = 0x3C000000, TC_TRRD_D4 = 4;

        //   TC_REG: Dram controller 0 timing config rank0 register
        private const uint TC_RANK_A = 0x4C04;
        //   TC_FAW
        private const uint RANK_A_TFAW_OFFSET = 4, RANK_A_TFAW_WIDTH = 8, RANK_A_TFAW_MASK = 0xFF0, RANK_A_TFAW_D4 = 16;

        //    TC_REG: Dram controlled 0 timing config rank1 register
        private const uint TC_RANK_B = 0x4C08;
        //   TC_TWR
        private const uint RANK_B_TWR_OFFSET = 0, RANK_B_TWR_WIDTH = 6, RANK_B_TWR_MASK = 0x3F, RANK_B_TWR_D4 = 5;
        //   TC_WTR
        private const uint RANK_B_TWTR_OFFSET = 17, RANK_B_TWTR_WIDTH = 4, RANK_B_TWTR_MASK = 0x001E0000, RANK_B_TWTR_D4 = 5;

        //   CR_CMD_RATE: Dram controller 0 Command Clock rate register
        private const uint CR_CMD_RATE = 0x4C10;
        // Enable Command Rate Timing
        private const uint CR_CMD_RATE_ENABLE_CMD_RATE_OFFSET = 0, CR_CMD_RATE_ENABLE_CMD_RATE_WIDTH = 1, CR_CMD_RATE_ENABLE_CMD_RATE_MASK = 0x00000001, CR_CMD_RATE_ENABLE_CMD_RATE_D4 = 0;
        // Command Rate Timing
        private const uint CR_CMD_RATE_CMD_RATE_OFFSET = 1, CR_CMD_RATE_CMD_RATE_WIDTH = 3, CR_CMD_RATE_CMD_RATE_MASK = 0x0000000E, CR_CMD_RATE_CMD_RATE_D4 = 4;

        //   TC_REG: Dram controller 0 timing config rank3 register
        private const uint TC_RANK_D = 0x4C14;
        //   TC_TCL
        private const uint RANK_D_TCL_OFFSET = 0, RANK_D_TCL_WIDTH = 5, RANK_D_TCL_MASK = 0x1F, RANK_D_TCL_D4 = 6;
        //   TC_TWCL
        private const uint RANK_D_TWCL_OFFSET = 5, RANK_D_TWCL_WIDTH = 5, RANK_D_TWCL_MASK = 0x3E0, RANK_D_TWCL_D4 = 6;

        //   TC_REG: Dram controller 0 Refresh Timing Parameter Register
        private const uint TC_RFTP = 0x4E98;
        //   TC_TRFC
        private const uint TC_RFTP_TRFC_OFFSET = 16, TC_RFTP_TRFC_WIDTH = 9, TC_RFTP_TRFC_MASK = 0x1FF0000, TC_RFTP_TRFC_D4 = 0xB4;

        /// <summary>
        /// Receives the address RetrieveChannelAddress gives in the constructor; the read and write
        /// paths take theirs from ChannelAddress.
        /// </summary>
        uint m_Address = 0;


        /// <summary>
        /// The base constructor runs first, then the channel address is looked up once; later reads
        /// and writes do not look it up again.
        /// </summary>
        public PhysicalMemoryExHaswell()
            : base()
        {
            m_Address = 0;
            RetrieveChannelAddress(out m_Address);
        }
        
        /// <summary>
        /// Appends the current timings to pMemoryConfigs without clearing it, so a second call adds
        /// a second set. Failures, such as a zero channel address or a failed mapping, reach the
        /// caller as InvalidOperationException.
        /// </summary>
        public void GetTimingTableEx(ref MemoryConfigCollectionEx pMemoryConfigs)
        {
            try
            {
                RetrieveTimingTable(ref pMemoryConfigs);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// Writes each entry's Value, not the value at its CurrentIndex, so Value has to hold the
        /// chosen timing before this is called.
        /// </summary>
        public void SetTimingTableEx(ref MemoryConfigCollectionEx pMemoryConfigs)
        {
            try
            {
                UpdateTimingTable(ref pMemoryConfigs);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Zero means no address; the read path and the write path both throw on it before touching
        /// hardware.
        /// </summary>
        public uint ChannelAddress { get { return m_mutualChannelAddress; } }

        #region Memory Methods
        /// <summary>
        /// The pointers into the mapped block are valid only until the finally block unmaps it, so
        /// every register read happens inside the try.
        /// </summary>
        private unsafe void RetrieveTimingTable(ref MemoryConfigCollectionEx pMemoryConfigs)
        {
            uint channelAddr = 0;
            IntPtr pPage = IntPtr.Zero;
            ulong pMappedMem = 0;

            try
            {
                channelAddr = ChannelAddress;
                // Zero is rejected here, so the channelAddr > 0 test below is always true.
                if (channelAddr == 0)
                {
                    // Internal error, abort!
                    throw new InvalidOperationException();
                }

                if (channelAddr > 0)
                {
                    // 767 bytes from the channel address cover the last register read, TC_RFTP at
                    // offset 664, plus its 4 bytes.
                    pMappedMem = NativeYccMethods.MapMemEx(channelAddr, 767);
                    if (pMappedMem == 0)
                    {
                        // Mapping failed
                        throw new InvalidOperationException();
                    }

                    // Do page offset to get exact address of value, cast to uint* to get pointer                
                    uint* pRegister1 = (uint*)(pMappedMem);
                    // These offsets match the register constants measured from TC_REG: +4 is
                    // TC_RANK_A, +8 TC_RANK_B, +16 CR_CMD_RATE, +20 TC_RANK_D and +664 TC_RFTP.
                    // pRegister1, at +0, is TC_REG itself.
                    uint* pRegister3 = (uint*)(pMappedMem + 4);
                    uint* pRegister4 = (uint*)(pMappedMem + 8);
                    uint* pRegister6 = (uint*)(pMappedMem + 16);
                    uint* pRegister7 = (uint*)(pMappedMem + 20);
                    uint* pRegister42 = (uint*)(pMappedMem + 664);
                    
                    //tCL
                    MemoryConfigEx memoryConfig = new MemoryConfigEx();
                    // Every entry follows the same steps. UpdateMRC takes the field from its
                    // register, the range is fixed here, the choices are built from that range and
                    // CurrentIndex places the value in it. Every entry is marked as shared by both
                    // channels and starts not editable.
                    memoryConfig.Channel = MemoryChannel.ChannelMutual;
                    memoryConfig.Register = MemoryRegister.tCL;
                    memoryConfig.Hint = string.Format("{0} displayed for this element in the user interface", memoryConfig.Register);
                    memoryConfig.Increament = 1;
                    // tCL lives in TC_RANK_D (pRegister7), 5 bits from bit 0.
                    memoryConfig.Value = UpdateMRC(*pRegister7, RANK_D_TCL_OFFSET, RANK_D_TCL_MASK);
                    memoryConfig.Maximum = 15;
                    memoryConfig.Minimum = 5;
                    memoryConfig.Parameters = GenerateParameterCollection(memoryConfig.Register, memoryConfig.Maximum, memoryConfig.Minimum, memoryConfig.Increament);
                    // Parameters run from Minimum upward by Increament, so position 0 is Minimum.
                    // For tCL that is 11 choices, 5 to 15.
                    memoryConfig.CurrentIndex = RetrieveIndexFromRange(memoryConfig.Value, memoryConfig.Maximum, memoryConfig.Minimum);
                    memoryConfig.IsEditable = false;
                    pMemoryConfigs.Add(memoryConfig);       

                    //tRCD
                    memoryConfig = new MemoryConfigEx();
                    memoryConfig.Channel = MemoryChannel.ChannelMutual;
                    memoryConfig.Register = MemoryRegister.tRCD;
                    memoryConfig.Hint = string.Format("{0} displayed for this element in the user interface", memoryConfig.Register);
                    memoryConfig.Increament = 1;
                    // tRCD, tRP, tRAS, tRRD, tWTP and tRTP all share the first register, TC_REG
                    // (pRegister1), each at its own offset and mask.
                    memoryConfig.Value = UpdateMRC(*pRegister1, TC_TRCD_OFFSET, TC_TRCD_MASK);
                    memoryConfig.Maximum = 15;
                    memoryConfig.Minimum = 4;
                    memoryConfig.Parameters = GenerateParameterCollection(memoryConfig.Register, memoryConfig.Maximum, memoryConfig.Minimum, memoryConfig.Increament);
                    memoryConfig.CurrentIndex = RetrieveIndexFromRange(memoryConfig.Value, memoryConfig.Maximum, memoryConfig.Minimum);
                    memoryConfig.IsEditable = false;
                    pMemoryConfigs.Add(memoryConfig);

                    //tRP
                    memoryConfig = new MemoryConfigEx();
                    memoryConfig.Channel = MemoryChannel.ChannelMutual;
                    memoryConfig.Register = MemoryRegister.tRP;
                    memoryConfig.Hint = string.Format("{0} displayed for this element in the user interface", memoryConfig.Register);
                    memoryConfig.Increament = 1;
                    memoryConfig.Value = UpdateMRC(*pRegister1, TC_TRP_OFFSET, TC_TRP_MASK);
                    memoryConfig.Maximum = 15;
                    memoryConfig.Minimum = 4;
                    memoryConfig.Parameters = GenerateParameterCollection(memoryConfig.Register, memoryConfig.Maximum, memoryConfig.Minimum, memoryConfig.Increament);
                    memoryConfig.CurrentIndex = RetrieveIndexFromRange(memoryConfig.Value, memoryConfig.Maximum, memoryConfig.Minimum);
                    memoryConfig.IsEditable = false;
                    pMemoryConfigs.Add(memoryConfig);

                    //tRAS                    
                    memoryConfig = new MemoryConfigEx();
                    memoryConfig.Channel = MemoryChannel.ChannelMutual;
                    memoryConfig.Register = MemoryRegister.tRAS;
                    memoryConfig.Hint = string.Format("{0} displayed for this element in the user interface", memoryConfig.Register);
                    memoryConfig.Increament = 1;
                    // tRAS is 6 bits from bit 10, and its range reaches 63, the largest 6-bit
                    // value.
                    memoryConfig.Value = UpdateMRC(*pRegister1, TC_TRAS_OFFSET, TC_TRAS_MASK);
                    memoryConfig.Maximum = 63;
                    memoryConfig.Minimum = 5;
                    memoryConfig.Parameters = GenerateParameterCollection(memoryConfig.Register, memoryConfig.Maximum, memoryConfig.Minimum, memoryConfig.Increament);
                    memoryConfig.CurrentIndex = RetrieveIndexFromRange(memoryConfig.Value, memoryConfig.Maximum, memoryConfig.Minimum);
                    memoryConfig.IsEditable = false;
                    pMemoryConfigs.Add(memoryConfig);

                    //tRRD                    
                    memoryConfig = new MemoryConfigEx();
                    memoryConfig.Channel = MemoryChannel.ChannelMutual;
                    memoryConfig.Register = MemoryRegister.tRRD;
                    memoryConfig.Hint = string.Format("{0} displayed for this element in the user interface", memoryConfig.Register);
                    memoryConfig.Increament = 1;
                    memoryConfig.Value = UpdateMRC(*pRegister1, TC_TRRD_OFFSET, TC_TRRD_MASK);
                    memoryConfig.Maximum = 15;
                    memoryConfig.Minimum = 3;
                    memoryConfig.Parameters = GenerateParameterCollection(memoryConfig.Register, memoryConfig.Maximum, memoryConfig.Minimum, memoryConfig.Increament);
                    memoryConfig.CurrentIndex = RetrieveIndexFromRange(memoryConfig.Value, memoryConfig.Maximum, memoryConfig.Minimum);
                    memoryConfig.IsEditable = false;
                    pMemoryConfigs.Add(memoryConfig);

                    //tWTR
                    memoryConfig = new MemoryConfigEx();
                    memoryConfig.Channel = MemoryChannel.ChannelMutual;
                    memoryConfig.Register = MemoryRegister.tWTR;
                    memoryConfig.Hint = string.Format("{0} displayed for this element in the user interface", memoryConfig.Register);
                    memoryConfig.Increament = 1;
                    // tWTR and tWR come from TC_RANK_B (pRegister4): tWTR is 4 bits from bit 17
                    // and tWR is 6 bits from bit 0.
                    memoryConfig.Value = UpdateMRC(*pRegister4, RANK_B_TWTR_OFFSET, RANK_B_TWTR_MASK);
                    memoryConfig.Maximum = 15;
                    memoryConfig.Minimum = 4;
                    memoryConfig.Parameters = GenerateParameterCollection(memoryConfig.Register, memoryConfig.Maximum, memoryConfig.Minimum, memoryConfig.Increament);
                    memoryConfig.CurrentIndex = RetrieveIndexFromRange(memoryConfig.Value, memoryConfig.Maximum, memoryConfig.Minimum);
                    memoryConfig.IsEditable = false;
                    pMemoryConfigs.Add(memoryConfig);

                    //tWR
                    memoryConfig = new MemoryConfigEx();
                    memoryConfig.Channel = MemoryChannel.ChannelMutual;
                    memoryConfig.Register = MemoryRegister.tWR;
                    memoryConfig.Hint = string.Format("{0} displayed for this element in the user interface", memoryConfig.Register);
                    memoryConfig.Increament = 1;
                    memoryConfig.Value = UpdateMRC(*pRegister4, RANK_B_TWR_OFFSET, RANK_B_TWR_MASK);
                    memoryConfig.Maximum = 31;
                    memoryConfig.Minimum = 6;
                    memoryConfig.Parameters = GenerateParameterCollection(memoryConfig.Register, memoryConfig.Maximum, memoryConfig.Minimum, memoryConfig.Increament);
                    memoryConfig.CurrentIndex = RetrieveIndexFromRange(memoryConfig.Value, memoryConfig.Maximum, memoryConfig.Minimum);
                    memoryConfig.IsEditable = false;
                    pMemoryConfigs.Add(memoryConfig);

                    //tWTP
                    memoryConfig = new MemoryConfigEx();
                    memoryConfig.Channel = MemoryChannel.ChannelMutual;
                    memoryConfig.Register = MemoryRegister.tWTP;
                    memoryConfig.Hint = string.Format("{0} displayed for this element in the user interface", memoryConfig.Register);
                    memoryConfig.Increament = 1;
                    memoryConfig.Value = UpdateMRC(*pRegister1, TC_TWTP_OFFSET, TC_TWTP_MASK);
                    memoryConfig.Maximum = 64;
                    memoryConfig.Minimum = 5;
                    memoryConfig.Parameters = GenerateParameterCollection(memoryConfig.Register, memoryConfig.Maximum, memoryConfig.Minimum, memoryConfig.Increament);
                    memoryConfig.CurrentIndex = RetrieveIndexFromRange(memoryConfig.Value, memoryConfig.Maximum, memoryConfig.Minimum);
                    memoryConfig.IsEditable = false;
                    pMemoryConfigs.Add(memoryConfig);

                    //tWL
                    memoryConfig = new MemoryConfigEx();
                    memoryConfig.Channel = MemoryChannel.ChannelMutual;
                    memoryConfig.Register = MemoryRegister.tWL;
                    memoryConfig.Hint = string.Format("{0} displayed for this element in the user interface", memoryConfig.Register);
                    memoryConfig.Increament = 1;
                    // tWL shares TC_RANK_D with tCL, 5 bits from bit 5.
                    memoryConfig.Value = UpdateMRC(*pRegister7, RANK_D_TWCL_OFFSET, RANK_D_TWCL_MASK);
                    memoryConfig.Maximum = 15;
                    memoryConfig.Minimum = 5;
                    memoryConfig.Parameters = GenerateParameterCollection(memoryConfig.Register, memoryConfig.Maximum, memoryConfig.Minimum, memoryConfig.Increament);
                    memoryConfig.CurrentIndex = RetrieveIndexFromRange(memoryConfig.Value, memoryConfig.Maximum, memoryConfig.Minimum);
                    memoryConfig.IsEditable = false;
                    pMemoryConfigs.Add(memoryConfig);

                    //tRFC
                    memoryConfig = new MemoryConfigEx();
                    memoryConfig.Channel = MemoryChannel.ChannelMutual;
                    memoryConfig.Register = MemoryRegister.tRFC;
                    memoryConfig.Hint = string.Format("{0} displayed for this element in the user interface", memoryConfig.Register);
                    memoryConfig.Increament = 1;
                    // tRFC is the 9-bit field at bit 16 of TC_RFTP (pRegister42). Its range, 50 to
                    // 512, is the widest here and gives 463 choices.
                    memoryConfig.Value = UpdateMRC(*pRegister42, TC_RFTP_TRFC_OFFSET, TC_RFTP_TRFC_MASK);
                    memoryConfig.Maximum = 512;
                    memoryConfig.Minimum = 50;
                    memoryConfig.Parameters = GenerateParameterCollection(memoryConfig.Register, memoryConfig.Maximum, memoryConfig.Minimum, memoryConfig.Increament);
                    memoryConfig.CurrentIndex = RetrieveIndexFromRange(memoryConfig.Value, memoryConfig.Maximum, memoryConfig.Minimum);
                    memoryConfig.IsEditable = false;
                    pMemoryConfigs.Add(memoryConfig);

                    //tRTP
                    memoryConfig = new MemoryConfigEx();
                    memoryConfig.Channel = MemoryChannel.ChannelMutual;
                    memoryConfig.Register = MemoryRegister.tRTP;
                    memoryConfig.Hint = string.Format("{0} displayed for this element in the user interface", memoryConfig.Register);
                    memoryConfig.Increament = 1;
                    memoryConfig.Value = UpdateMRC(*pRegister1, TC_TRTP_OFFSET, TC_TRTP_MASK);
                    memoryConfig.Maximum = 15;
                    memoryConfig.Minimum = 3;
                    memoryConfig.Parameters = GenerateParameterCollection(memoryConfig.Register, memoryConfig.Maximum, memoryConfig.Minimum, memoryConfig.Increament);
                    memoryConfig.CurrentIndex = RetrieveIndexFromRange(memoryConfig.Value, memoryConfig.Maximum, memoryConfig.Minimum);
                    memoryConfig.IsEditable = false;
                    pMemoryConfigs.Add(memoryConfig);

                    //tFAW
                    memoryConfig = new MemoryConfigEx();
                    memoryConfig.Channel = MemoryChannel.ChannelMutual;
                    memoryConfig.Register = MemoryRegister.tFAW;
                    memoryConfig.Hint = string.Format("{0} displayed for this element in the user interface", memoryConfig.Register);
                    memoryConfig.Increament = 1;
                    // tFAW is 8 bits from bit 4 of TC_RANK_A (pRegister3).
                    memoryConfig.Value = UpdateMRC(*pRegister3, RANK_A_TFAW_OFFSET, RANK_A_TFAW_MASK);
                    memoryConfig.Maximum = 128;
                    memoryConfig.Minimum = 5;
                    memoryConfig.Parameters = GenerateParameterCollection(memoryConfig.Register, memoryConfig.Maximum, memoryConfig.Minimum, memoryConfig.Increament);
                    memoryConfig.CurrentIndex = RetrieveIndexFromRange(memoryConfig.Value, memoryConfig.Maximum, memoryConfig.Minimum);
                    memoryConfig.IsEditable = false;
                    pMemoryConfigs.Add(memoryConfig);

                    //cmd
                    memoryConfig = new MemoryConfigEx();
                    memoryConfig.Channel = MemoryChannel.ChannelMutual;
                    memoryConfig.Register = MemoryRegister.CMD;
                    memoryConfig.Hint = string.Format("{0} displayed for this element in the user interface", memoryConfig.Register);
                    memoryConfig.Increament = 1;
                    // The command rate is 3 bits from bit 1 of CR_CMD_RATE (pRegister6); the
                    // enable bit at bit 0 is not read. Its choices carry a T suffix: 1T, 2T, 3T.
                    memoryConfig.Value = UpdateMRC(*pRegister6, CR_CMD_RATE_CMD_RATE_OFFSET, CR_CMD_RATE_CMD_RATE_MASK);
                    memoryConfig.Maximum = 3;
                    memoryConfig.Minimum = 1;
                    memoryConfig.Parameters = GenerateParameterCollection(memoryConfig.Register, memoryConfig.Maximum, memoryConfig.Minimum, memoryConfig.Increament);
                    memoryConfig.CurrentIndex = RetrieveIndexFromRange(memoryConfig.Value, memoryConfig.Maximum, memoryConfig.Minimum);
                    memoryConfig.IsEditable = false;
                    pMemoryConfigs.Add(memoryConfig);
                }
            }
            catch (Exception)
            {               
                // The exception goes on unchanged, and the finally block still runs as it leaves.
                throw;
            }
            finally
            {
                // Only a successful mapping is released; when the address was zero or the mapping
                // failed, there is nothing to unmap.
                if (pMappedMem > 0)
                {
                    NativeYccMethods.UnMapMemEx(pMappedMem);
                }
            }
        }

        /// <summary>
        /// Nothing is mapped here. WriteMRC gets each register's address as addr plus that
        /// register's distance from TC_REG.
        /// </summary>
        private void UpdateTimingTable(ref MemoryConfigCollectionEx pMemoryConfigs)
        {
            uint addr = 0;

            try
            {
                addr = ChannelAddress;
                if (addr == 0)
                {
                    // Internal error, abort!
                    throw new InvalidOperationException();
                }

                // Entries are written in collection order, whatever their IsEditable. Registers
                // with no case below, such as tWR and tCKE, are left as they are.
                foreach (MemoryConfigEx memoryConfig in pMemoryConfigs)
                {
                    switch (memoryConfig.Register)
                    {
                        case MemoryRegister.tCL:
                            // TC_RANK_D is TC_REG + 0x14, so tCL goes to addr + 20 at bits 0 to 4,
                            // the same field it was read from.
                            WriteMRC((addr + (TC_RANK_D - TC_REG)), memoryConfig.Value, RANK_D_TCL_OFFSET, RANK_D_TCL_MASK);
                            break;
                        case MemoryRegister.tRCD:
                            WriteMRC(addr, memoryConfig.Value, TC_TRCD_OFFSET, TC_TRCD_MASK);
                            break;
                        case MemoryRegister.tRP:
                            WriteMRC(addr, memoryConfig.Value, TC_TRP_OFFSET, TC_TRP_MASK);
                            break;
                        case MemoryRegister.tRAS:
                            WriteMRC(addr, memoryConfig.Value, TC_TRAS_OFFSET, TC_TRAS_MASK);
                            break;
                        case MemoryRegister.tRRD:
                            WriteMRC(addr, memoryConfig.Value, TC_TRRD_OFFSET, TC_TRRD_MASK);
                            break;
                        case MemoryRegister.tWTP:
                            WriteMRC(addr, memoryConfig.Value, TC_TWTP_OFFSET, TC_TWTP_MASK);
                            break;
                        case MemoryRegister.tWTR:
                            // tWTR goes to addr + 8, which is TC_RANK_B, at bits 17 to 20.
                            WriteMRC((addr + (TC_RANK_B - TC_REG)), memoryConfig.Value, RANK_B_TWTR_OFFSET, RANK_B_TWTR_MASK);
                            break;
                        case MemoryRegister.tWL:
                            WriteMRC((addr + (TC_RANK_D - TC_REG)), memoryConfig.Value, RANK_D_TWCL_OFFSET, RANK_D_TWCL_MASK);
                            break;
                        case MemoryRegister.tRTP:
                            WriteMRC(addr, memoryConfig.Value, TC_TRTP_OFFSET, TC_TRTP_MASK);
                            break;
                        case MemoryRegister.tFAW:
                            // tFAW goes to addr + 4, which is TC_RANK_A, at bits 4 to 11.
                            WriteMRC((addr + (TC_RANK_A - TC_REG)), memoryConfig.Value, RANK_A_TFAW_OFFSET, RANK_A_TFAW_MASK);
                            break;
                        case MemoryRegister.CMD:
                            // The command rate goes to addr + 16 at bits 1 to 3, leaving the
                            // enable bit's position out of the mask.
                            WriteMRC((addr + (CR_CMD_RATE - TC_REG)), memoryConfig.Value, CR_CMD_RATE_CMD_RATE_OFFSET, CR_CMD_RATE_CMD_RATE_MASK);
                            break;
                        case MemoryRegister.tRFC:
                            // TC_RFTP - TC_REG is 0x298, so tRFC is written at addr + 664.
                            WriteMRC((addr + (TC_RFTP - TC_REG)), memoryConfig.Value, TC_RFTP_TRFC_OFFSET, TC_RFTP_TRFC_MASK);
                            break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Builds the choice texts from minimumValue up to maximumValue by increamentValue;
        /// memoryReg only decides whether a suffix is added.
        /// </summary>
        private ParameterCollection GenerateParameterCollection(MemoryRegister memoryReg, uint maximumValue, uint minimumValue, uint increamentValue)
        {
            ParameterCollection collection = new ParameterCollection();
            // A zero step would never pass maximumValue, so it is rejected.
            if (increamentValue == 0)
            {
                throw new ArgumentException();
            }
            if (memoryReg != MemoryRegister.CMD)
            {
                for (uint i = minimumValue; i <= maximumValue; i = i + increamentValue)
                {
                    collection.Add(i.ToString());
                }
            }
            else
            {
                // Command rate choices read as clock counts: 1 to 3 by 1 gives 1T, 2T and 3T.
                for (uint i = minimumValue; i <= maximumValue; i = i + increamentValue)
                {
                    collection.Add(i.ToString() + "T");
                }

            }
            return collection;
        }
        #endregion
    }


    
}
