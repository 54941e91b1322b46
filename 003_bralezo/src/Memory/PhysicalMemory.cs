/*
 * Reads DRAM module details and memory-controller timing fields, and writes timing fields back.
 * Construction gets the slot count and type through NativeMemoryApi.GBFunc1 and sums installed
 * capacity through WMI. It also derives a controller base address from a 32-bit value read from
 * I/O port 0x0CFC, and every later timing read or write needs that cached address to be non-zero.
 * Timing reads map a physical window at that address and decode each bit field with UpdateMRC into
 * MemoryTimingConfigData entries. Writes pass each entry to WriteMRC, which does a masked
 * read-modify-write of one 32-bit word. Each group of GBFunc1 queries starts with a selector 0
 * call and ends with a selector 999 call.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Management;

using Interop.gbtlib;

namespace bralezo.Memory
{
    /// <summary>
    /// Public Get and Set methods are thin wrappers over private or protected workers. Protected
    /// members stay open to subclasses, and PhysicalMemoryEx uses the per-channel
    /// RetrieveChannelAddress overload.
    /// </summary>
    class PhysicalMemory
    {
        /// <summary>
        /// TC_DBP and TC_RAP are 4 apart. That is the same spacing as the +4 word that holds the
        /// RAP_ fields in the timing read and write code.
        /// </summary>
        private const uint TC_DBP = 0x4000;

        /// <summary>
        /// tRCD
        /// </summary>
        private const uint DBP_TRCD_OFFSET   = 0;
        private const uint DBP_TRCD_WIDTH    = 4;
        /// <summary>
        /// Each field's MASK equals ((1 &lt;&lt; WIDTH) - 1) &lt;&lt; OFFSET, here 0xF &lt;&lt; 0 =
        /// 0x0000000F. UpdateMRC and WriteMRC take only OFFSET and MASK, so the two must stay
        /// consistent.
        /// </summary>
        private const uint DBP_TRCD_MASK     = 0x0000000F;
        /// <summary>
        /// Each _D4 constant is a value already shifted into its field, so it lies inside that
        /// field's mask. Here it is 6, and for tRP it is 6*0x10 = 0x60.
        /// </summary>
        private const uint DBP_TRCD_D4       = 6;

        /// <summary>
        /// tRP
        /// </summary>
        private const uint DBP_TRP_OFFSET    = 4;
        private const uint DBP_TRP_WIDTH     = 4;
        private const uint DBP_TRP_MASK      = 0x000000F0;
        private const uint DBP_TRP_D4        = 6*0x10;

        /// <summary>
        /// tCAS
        /// </summary>
        private const uint DBP_TCL_OFFSET    = 8;
        private const uint DBP_TCL_WIDTH     = 4;
        private const uint DBP_TCL_MASK      = 0x00000F00;
        /// <summary>
        /// 6 shifted into bits 8 to 11 gives 0x600, which is inside DBP_TCL_MASK.
        /// </summary>
        private const uint DBP_TCL_D4        = 6*0x100;

        /// <summary>
        /// tWCL
        /// </summary>
        private const uint DBP_TWCL_OFFSET   = 12;
        private const uint DBP_TWCL_WIDTH    = 4;
        private const uint DBP_TWCL_MASK     = 0x0000F000;
        private const uint DBP_TWCL_D4       = 6*0x1000;

        /// <summary>
        /// tRAS
        /// </summary>
        private const uint DBP_TRAS_OFFSET   = 16;
        private const uint DBP_TRAS_WIDTH    = 8;
        /// <summary>
        /// This is an 8-bit field, 0xFF &lt;&lt; 16 = 0x00FF0000, so it can hold 0 to 255, well
        /// above the tRAS range maximum of 63 used in the timing table.
        /// </summary>
        private const uint DBP_TRAS_MASK     = 0x00FF0000;
        /// <summary>
        /// 0x00140000 &gt;&gt; 16 = 0x14 = 20 in the tRAS field.
        /// </summary>
        private const uint DBP_TRAS_D4       = 0x00140000;


        /// <summary>
        /// The RAP_ fields live in the word 4 bytes above the DBP word. Reads use ptr + 4 and
        /// writes use channelAddress + 4.
        /// </summary>
        private const uint TC_RAP = 0x4004;
        /// <summary>
        /// tRRD
        /// </summary>
        private const uint RAP_TRRD_OFFSET = 0;
        private const uint RAP_TRRD_WIDTH  = 4;
        private const uint RAP_TRRD_MASK   = 0x0000000F;
        private const uint RAP_TRRD_D4     = 0x00000004;

        /// <summary>
        /// tRTP
        /// </summary>
        private const uint RAP_TRTP_OFFSET = 4;
        private const uint RAP_TRTP_WIDTH  = 4;
        private const uint RAP_TRTP_MASK   = 0x000000F0;
        private const uint RAP_TRTP_D4     = 0x00000040;

        /// <summary>
        /// tCKE
        /// </summary>
        private const uint RAP_TCKE_OFFSET = 8;
        private const uint RAP_TCKE_WIDTH  = 4;
        private const uint RAP_TCKE_MASK   = 0x00000F00;
        private const uint RAP_TCKE_D4     = 0x00000300;
        
        /// <summary>
        /// tWTR
        /// </summary>
        private const uint RAP_TWTR_OFFSET = 12;
        private const uint RAP_TWTR_WIDTH  = 4;
        private const uint RAP_TWTR_MASK   = 0x0000F000;
        private const uint RAP_TWTR_D4     = 0x00004000;

        /// <summary>
        /// tFAW
        /// </summary>
        private const uint RAP_TFAW_OFFSET = 16;
        private const uint RAP_TFAW_WIDTH  = 8;
        private const uint RAP_TFAW_MASK   = 0x00FF0000;
        private const uint RAP_TFAW_D4     = 0x00100000;

        /// <summary>
        /// tWR
        /// </summary>
        private const uint RAP_TWR_OFFSET = 24;
        private const uint RAP_TWR_WIDTH  = 5;
        /// <summary>
        /// This is a 5-bit field, 0x1F &lt;&lt; 24 = 0x1F000000, so it spans bits 24 to 28.
        /// </summary>
        private const uint RAP_TWR_MASK   = 0x1F000000;
        private const uint RAP_TWR_D4     = 0x06000000;

        /// <summary>
        /// Command
        /// </summary>
        private const uint RAP_CMD_OFFSET = 30;
        private const uint RAP_CMD_WIDTH  = 2;
        /// <summary>
        /// This is a 2-bit field at the top of the word, 0x3 &lt;&lt; 30 = 0xC0000000, which
        /// matches the CMD range of 1 to 3 in the timing table.
        /// </summary>
        private const uint RAP_CMD_MASK   = 0xC0000000;
        private const uint RAP_CMD_D4     = 0x80000000;

        /// <summary>
        /// tRFC
        /// </summary>
        private const uint RFTP_TRFC_OFFSET = 16;
        private const uint RFTP_TRFC_WIDTH  = 9;
        /// <summary>
        /// The RFTP field is in a separate word 664 bytes past the channel address. Its 9 bits give
        /// 0x1FF &lt;&lt; 16 = 0x01FF0000, values 0 to 511, which is exactly the tRFC range
        /// maximum.
        /// </summary>
        private const uint RFTP_TRFC_MASK   = 0x01FF0000;
        private const uint RFTP_TRFC_D4     = 0x00B40000;

        /// <summary>
        /// 设备数
        /// </summary>
        protected int  m_dimmCount;

        /// <summary>
        /// 容量
        /// </summary>
        protected long m_capacity;

        /// <summary>
        /// 类型
        /// </summary>
        protected string m_memoryType;

        /// <summary>
        /// 通道地址
        /// </summary>
        protected uint m_mutualChannelAddress;

        /// <summary>
        /// 构造函数
        /// </summary>
        public PhysicalMemory()
        {
            // RetrieveBasicInfo runs first. If it throws, construction fails before any port I/O
            // for the channel address takes place.
            m_dimmCount  = 0;
            m_capacity   = 0;
            m_memoryType = string.Empty;

            // Count, Capacity and MemoryType are fixed here. Later calls read the cached values,
            // so RetrieveMemoryInfo loops over this slot count rather than querying it again.
            RetrieveBasicInfo(out m_dimmCount, out m_capacity, out m_memoryType);

            m_mutualChannelAddress = 0;
            // A result of 0 means the read-back value had zero upper 16 bits.
            // RetrieveTimingTableEx and UpdateTimingTableEx then throw InvalidOperationException.
            RetrieveChannelAddress(out m_mutualChannelAddress);
        }

        /// <summary>
        /// 获取信息
        /// </summary>
        /// <param name="pCollection"></param>
        public void GetMemoryInfo(ref MemoryInfoCollection pCollection)
        {
            // The catch only rethrows, so exceptions from the native calls reach the caller
            // unchanged. Slots added to pCollection before the failure stay in it.
            try
            {
                RetrieveMemoryInfo(ref pCollection);
            }
            catch (System.Exception) { throw; }
        }

        /// <summary>
        /// 获取XMP信息
        /// </summary>
        /// <param name="pXmpMode">模式(0:没有配置 1:XMP Profile1 2:XMP Profile2)</param>
        /// <param name="pMemorySpeed">速率</param>
        public void GetXMPInfo(ref int pXmpMode, ref int pMemorySpeed)
        {
            // The ref arguments are assigned only after all three frequency reads succeed, so on
            // an exception they keep the caller's values.
            try
            {
                RetrieveXMPInfo(ref pXmpMode, ref pMemorySpeed);
            }
            catch (System.Exception) { throw; }
        }

        /// <summary>
        /// 获取时序配置
        /// </summary>
        /// <param name="pMemoryTimingConfigDatas"></param>
        public virtual void GetTimingTable(ref List<MemoryTimingConfigData> pMemoryTimingConfigDatas)
        {
            // This method is virtual so a subclass can supply another source; the base reads only
            // the mutual channel. Entries are appended, so existing list contents are kept.
            try
            {
                RetrieveTimingTableEx(ref pMemoryTimingConfigDatas);
            }
            catch (System.Exception) { throw; }
        }

        /// <summary>
        /// 设置时序配置
        /// </summary>
        /// <param name="pMemoryTimingConfigDatas"></param>
        public virtual void SetTimingTable(ref List<MemoryTimingConfigData> pMemoryTimingConfigDatas)
        {
            try
            {
                // Fields are written one at a time, so an exception part way through leaves
                // earlier fields already changed in hardware.
                UpdateTimingTableEx(ref pMemoryTimingConfigDatas);
            }
            catch (System.Exception) { throw; }
        }

        /// <summary>
        /// 获取设备数
        /// </summary>
        public int Count
        {
            get
            {
                return m_dimmCount;
            }
        }

        /// <summary>
        /// 获取容量
        /// </summary>
        public long Capacity
        {
            get
            {
                // This is the WMI sum of Win32_PhysicalMemory Capacity values, not a GBFunc1
                // result.
                return m_capacity;
            }
        }

        /// <summary>
        /// 获取类型
        /// </summary>
        public string MemoryType
        {
            get
            {
                return m_memoryType;
            }
        }

        /// <summary>
        /// 获取通道地址
        /// </summary>
        public uint ChannelAddress
        {
            get
            {
                // The value is 0 when the port read at construction gave no base address.
                return m_mutualChannelAddress;
            }
        }

       /// <summary>
        /// 获取索引
        /// </summary>
        /// <param name="currentValue">当前值</param>
        /// <param name="maximumValue">最大值</param>
        /// <param name="minimumValue">最小值</param>
        /// <returns></returns>
        protected int RetrieveIndexFromRange(uint currentValue, uint maximumValue, uint minimumValue)
        {
            // Counts steps from minimumValue up to currentValue. With min 4, max 15 and current 7
            // it returns 3, and current 15 returns 11. A current outside the range, such as 20 or
            // 2, is never matched, so the loop stops at max and returns max - min, here 11.
            int returnValue = 0;

            uint startValue = 0;

            // Equal bounds return 0 at once. If max is below min the loop body never runs, which
            // also gives 0.
            if (maximumValue == minimumValue)
            {
                return returnValue;
            }

            startValue = minimumValue;
            returnValue = 0;

            while (startValue < maximumValue)
            {
                if (startValue == currentValue)
                {
                    break;
                }

                startValue++;
                returnValue++;
            }

            return returnValue;
        }

        /// <summary>
        /// 读取MRC
        /// </summary>
        /// <param name="reg">位置</param>
        /// <param name="offset">当前值</param>
        /// <param name="mask">掩码</param>
        /// <returns></returns>
        protected uint UpdateMRC(uint reg, uint offset, uint mask)
        {
            // Extracts a bit field with no memory access: it masks reg and shifts the field down
            // to bit 0. For example, reg 0x00000B66 with the tCL mask 0xF00 and offset 8 gives
            // 0xB00 >> 8 = 11.
            uint returnValue = 0;

            uint itemp       = 0;
            int  shiftOffset = 0;

            itemp  = reg & mask;
            shiftOffset = (int)offset;
            returnValue = itemp >> shiftOffset;

            return returnValue;
        }

        /// <summary>
        /// 写入MRC
        /// </summary>
        /// <param name="channelAddress">通道地址</param>
        /// <param name="reg">待写入值</param>
        /// <param name="offset">待写入位段偏移地址</param>
        /// <param name="mask">待写入位段掩码</param>
        protected unsafe void WriteMRC(uint channelAddress, uint reg, uint offset, uint mask)
        {
            // Maps 8 bytes at channelAddress, reads the 32-bit word, clears the mask bits, ORs in
            // reg << offset and stores the result. For example, word 0x00000B66 with tCL offset 8,
            // mask 0xF00 and reg 9 gives 0x066 | 0x900 = 0x966. reg is shifted but not masked, so
            // callers must keep it within the field width.
            unsafe
            {
                uint* ptr;
                uint wAddress    = 0x00000000;
                uint itemp       = 0x00000000;
                uint shiftValue  = 0x00000000;
                int  shiftOffset = 0x00000000;
                ulong mappingBaseAddress = 0x00000000;

                try
                {
                    // 获取映射地址
                    mappingBaseAddress = NativeYccMethods.MapMemEx((Int64)(channelAddress), 0x08);
                    // MapMemEx reports failure with 0. Throwing here still runs the finally, which
                    // skips unmapping because the address is 0.
                    if (mappingBaseAddress == 0)
                    {
                        throw new InvalidOperationException();
                    }

                    // The read and the store below are one read-modify-write of one word, so other
                    // fields that share the word keep their bits.
                    ptr = (uint*)(mappingBaseAddress);
                    itemp       = *(ptr) & ~mask;
                    shiftOffset = (int)offset;
                    shiftValue  = reg << shiftOffset;
                    wAddress    = itemp | shiftValue;
                    *(ptr)      = wAddress;
                }
                catch (System.Exception)
                {
                    throw;
                }
                finally
                {
                    // 释放映射的地址空间
                    if (mappingBaseAddress > 0)
                    {
                        // The window is unmapped on every path once mapping succeeded, including
                        // when the store throws.
                        NativeYccMethods.UnMapMemEx(mappingBaseAddress);
                    }
                }
            }
        }

        /// <summary>
        /// 获取内存基本信息
        /// </summary>
        /// <param name="dimmCount">设备数量</param>
        /// <param name="memoryCapacity">内存容量</param>
        /// <param name="memoryType">内存类型</param>
        private void RetrieveBasicInfo(out int dimmCount,
                                       out long memoryCapacity,
                                       out string memoryType)
        {
            // temp1 and temp2 are reused buffers that are cleared before each query, and results
            // are read from temp2 only.
            StringBuilder temp1 = new StringBuilder(256);
            StringBuilder temp2 = new StringBuilder(256);

            dimmCount    = 0;
            memoryCapacity = 0;
            memoryType   = string.Empty;

            try
            {
                // This opening selector 0 call precedes every query, and its buffers are not read.
                NativeMemoryApi.GBFunc1(0,   0, temp1, IntPtr.Zero, temp2);

                // 设备数量
                temp1.Clear();
                temp2.Clear();
                NativeMemoryApi.GBFunc1(1,   0, temp1, IntPtr.Zero, temp2);
                // int.Parse throws FormatException if the text is not an integer, and the
                // exception propagates out of the constructor.
                dimmCount = int.Parse(temp2.ToString());

                // 内存类型
                temp1.Clear();
                temp2.Clear();
                // The index argument is 0, the same argument RetrieveMemoryInfo passes for "Slot
                // #0".
                NativeMemoryApi.GBFunc1(2,   0, temp1, IntPtr.Zero, temp2);
                memoryType = temp2.ToString();

                // 总容量
                temp1.Clear();
                temp2.Clear();
                // Selector 999 ends the GBFunc1 sequence here. The capacity that follows comes
                // from WMI instead.
                NativeMemoryApi.GBFunc1(999, 0, temp1, IntPtr.Zero, temp2);
                RetrieveTotalMemorySize(out memoryCapacity);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 获取总内存大小
        /// </summary>
        /// <param name="memoryCapacity">内存容量</param>
        private void RetrieveTotalMemorySize(out long memoryCapacity)
        {
            memoryCapacity = 0;

            try
            {
                // Queries the default local WMI scope. With no instances the total stays 0, and
                // Convert.ToInt64 turns a null Capacity into 0 but throws on non-numeric text.
                ManagementScope        connectserver = new ManagementScope();
                ObjectQuery            queryobject   = new ObjectQuery("SELECT Capacity FROM Win32_PhysicalMemory");
                ManagementObjectSearcher search      = new ManagementObjectSearcher(connectserver, queryobject);
                ManagementObjectCollection moc       = search.Get();
                long itotalSize = 0;
                long itemp      = 0;

                foreach (ManagementObject mo in moc)
                {
                    itemp = Convert.ToInt64(mo["Capacity"]);
                    itotalSize += itemp;
                }

                memoryCapacity = itotalSize;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 获取内存信息
        /// </summary>
        /// <param name="pCollection"></param>
        private void RetrieveMemoryInfo(ref MemoryInfoCollection pCollection)
        {
            int dimmCount = 0;

            // This uses the slot count cached at construction. A count of 0 adds nothing, and only
            // the selector 0 and 999 calls run.
            dimmCount = Count;

            StringBuilder temp1 = new StringBuilder(256);
            StringBuilder temp2 = new StringBuilder(256);

            try
            {
                // This opens the per-slot queries, and the finally makes the matching 999 call
                // even when a query throws.
                NativeMemoryApi.GBFunc1(0,   0, temp1, IntPtr.Zero, temp2);

                for (int i = 0; i < dimmCount; i++)
                {
                    MemoryInfo info = new MemoryInfo();
                    // Titles are zero-based, so the first module is "Slot #0".
                    info.Title       = "Slot #" + i.ToString();

                    // 类型
                    temp1.Clear();
                    temp2.Clear();
                    // The second argument is the slot index. Each field is stored as the raw text
                    // GBFunc1 writes into temp2, without parsing.
                    NativeMemoryApi.GBFunc1(2,   i, temp1, IntPtr.Zero, temp2);
                    info.Type = temp2.ToString();

                    // 容量
                    temp1.Clear();
                    temp2.Clear();
                    NativeMemoryApi.GBFunc1(3,   i, temp1, IntPtr.Zero, temp2);
                    info.Capacity = temp2.ToString();

                    // 最大频率
                    temp1.Clear();
                    temp2.Clear();
                    NativeMemoryApi.GBFunc1(4,   i, temp1, IntPtr.Zero, temp2);
                    info.MaxFrequency = temp2.ToString();

                    // 厂商
                    temp1.Clear();
                    temp2.Clear();
                    NativeMemoryApi.GBFunc1(5,   i, temp1, IntPtr.Zero, temp2);
                    info.Manufacture = temp2.ToString();

                    // 日期(最早的产品生产日期)
                    temp1.Clear();
                    temp2.Clear();
                    NativeMemoryApi.GBFunc1(8,   i, temp1, IntPtr.Zero, temp2);
                    info.Date = temp2.ToString();

                    // Each slot is appended to the caller's collection, which is not cleared
                    // first.
                    pCollection.Add(info);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // This runs after both success and failure, so every selector 0 call here is
                // paired with a 999 call.
                NativeMemoryApi.GBFunc1(999, 0, temp1, IntPtr.Zero, temp2);
            }
        }

        /// <summary>
        /// 获取XMP信息
        /// </summary>
        /// <param name="pXmpMode">模式(0:没有配置 1:XMP Profile1 2:XMP Profile2)</param>
        /// <param name="pMemorySpeed">速率</param>
        private void RetrieveXMPInfo(ref int pXmpMode, ref int pMemorySpeed)
        {
            // Selectors 58, 59 and 60 fill memoryFrequency, xmpProfile1Freq and xmpProfile2Freq
            // from integer text. The reported speed is twice the chosen frequency, capped at 2133.
            int memoryFrequency = 0;
            int xmpProfile1Freq = 0;
            int xmpProfile2Freq = 0;

            StringBuilder temp1 = new StringBuilder(256);
            StringBuilder temp2 = new StringBuilder(256);

            try
            {
                // 初始化
                NativeMemoryApi.GBFunc1(0,  0, temp1, IntPtr.Zero, temp2);
                temp1.Clear();
                temp2.Clear();
                // Selector 1 follows selector 0 here as it does in RetrieveBasicInfo, and its
                // result is not read.
                NativeMemoryApi.GBFunc1(1,  0, temp1, IntPtr.Zero, temp2);

                // !!!暂时只能获取到XMP频率!!!
                temp1.Clear();
                temp2.Clear();
                NativeMemoryApi.GBFunc1(58, 0, temp1, IntPtr.Zero, temp2);
                // Convert.ToInt32 throws on non-numeric text, and the finally still makes the 999
                // call.
                memoryFrequency = Convert.ToInt32(temp2.ToString());

                temp1.Clear();
                temp2.Clear();
                NativeMemoryApi.GBFunc1(59, 0, temp1, IntPtr.Zero, temp2);
                xmpProfile1Freq = Convert.ToInt32(temp2.ToString());

                temp1.Clear();
                temp2.Clear();
                NativeMemoryApi.GBFunc1(60, 0, temp1, IntPtr.Zero, temp2);
                xmpProfile2Freq = Convert.ToInt32(temp2.ToString());

                // When both profiles are set, the higher frequency wins, and a tie goes to profile
                // 2 because the test is strictly greater. For example, 1600 against 1333 gives
                // mode 1 and speed 3200 before the cap.
                if (xmpProfile1Freq > 0 && xmpProfile2Freq > 0)
                {
                    if (xmpProfile1Freq > xmpProfile2Freq)
                    {
                        pXmpMode       = 1;
                        pMemorySpeed = xmpProfile1Freq * 2;
                    }
                    else
                    {
                        pXmpMode       = 2;
                        pMemorySpeed = xmpProfile2Freq * 2;
                    }
                }
                else if (xmpProfile1Freq > 0)
                {
                    pXmpMode       = 1;
                    pMemorySpeed = xmpProfile1Freq * 2;
                }
                else if (xmpProfile2Freq > 0)
                {
                    pXmpMode       = 2;
                    pMemorySpeed = xmpProfile2Freq * 2;
                }
                else
                {
                    // When neither profile is above 0, the mode is 0 and the speed comes from the
                    // current frequency. Negative profile values also land here.
                    pXmpMode       = 0;
                    pMemorySpeed = memoryFrequency * 2;
                }

                // 内存检测时，对48/DDR4-3000在线检测导致时常超过18秒
                // 暂时的解决方法就是限制在线检测频率，防止超时。
                if (pMemorySpeed > 2133)
                {
                    pMemorySpeed = 2133;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // 去除初始化数据
                NativeMemoryApi.GBFunc1(999, 0, temp1, IntPtr.Zero, temp2);
            }
        }

        /// <summary>
        /// 获取时序配置
        /// </summary>
        /// <param name="pMemoryTimingConfigDatas"></param>
        private unsafe void RetrieveTimingTableEx(ref List<MemoryTimingConfigData> pMemoryTimingConfigDatas)
        {
            // Requires a non-zero cached channel address and maps 0x2FF bytes there. It then reads
            // three 32-bit words: offset 0 for the DBP_ fields, offset 4 for the RAP_ fields and
            // offset 664 for tRFC. All three sit inside the window, since 664 + 4 = 668 is at most
            // 767.
            uint channelAddress = 0x00000000;
            ulong mappingBaseAddress = 0x00000000;

            try
            {
                channelAddress = ChannelAddress;
                if (channelAddress == 0)
                {
                    throw new InvalidOperationException();
                }
     
                if (channelAddress > 0)
                {
                    mappingBaseAddress = NativeYccMethods.MapMemEx((Int64)(channelAddress), 0x2FF);
                    if (mappingBaseAddress == 0)
                    {
                        throw new InvalidOperationException();
                    }
       
                    // All reads go through this pointer while the window is mapped. The finally
                    // unmaps it even if building an entry throws.
                    uint* ptr = (uint*)(mappingBaseAddress);

                    MemoryTimingConfigData configData;

                    // tCL
                    configData = new MemoryTimingConfigData();
                    configData.Channel      = MemoryChannel.ChannelMutual;
                    configData.Register     = MemoryRegister.tCL;
                    // Hint is built from the MemoryRegister name, so renaming an enum member
                    // changes the text.
                    configData.Hint         = string.Format("{0} displayed for this element in the user interface", configData.Register);
                    // Decodes bits 8 to 11 of the word at offset 0. For example, word 0x00000B66
                    // gives tCL 11.
                    configData.CurrentValue = (int)(UpdateMRC(*(ptr), DBP_TCL_OFFSET, DBP_TCL_MASK));
                    configData.IsEditable = true;
                    // Each field-backed range maximum fits its field width: 15 for 4-bit fields,
                    // 63 within tRAS and tFAW's 8 bits, 3 for the 2-bit CMD and 511 for the 9-bit
                    // tRFC. In-range values therefore survive WriteMRC's unmasked shift.
                    configData.ValueRanges.Add(new MemoryTimingValueRange() { BaseValue = 4, MaximumValue = 15, Increment = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(configData);

                    // tRCD
                    configData = new MemoryTimingConfigData();
                    configData.Channel      = MemoryChannel.ChannelMutual;
                    configData.Register     = MemoryRegister.tRCD;
                    configData.Hint         = string.Format("{0} displayed for this element in the user interface", configData.Register);
                    configData.CurrentValue = (int)(UpdateMRC(*(ptr), DBP_TRCD_OFFSET, DBP_TRCD_MASK));
                    configData.IsEditable = true;
                    configData.ValueRanges.Add(new MemoryTimingValueRange() { BaseValue = 4, MaximumValue = 15, Increment = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(configData);

                    // tRP
                    configData = new MemoryTimingConfigData();
                    configData.Channel      = MemoryChannel.ChannelMutual;
                    configData.Register     = MemoryRegister.tRP;
                    configData.Hint         = string.Format("{0} displayed for this element in the user interface", configData.Register);
                    configData.CurrentValue = (int)(UpdateMRC(*(ptr), DBP_TRP_OFFSET, DBP_TRP_MASK));
                    configData.IsEditable = true;
                    configData.ValueRanges.Add(new MemoryTimingValueRange() { BaseValue = 4, MaximumValue = 15, Increment = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(configData);

                    // tRAS
                    configData = new MemoryTimingConfigData();
                    configData.Channel      = MemoryChannel.ChannelMutual;
                    configData.Register     = MemoryRegister.tRAS;
                    configData.Hint         = string.Format("{0} displayed for this element in the user interface", configData.Register);
                    configData.CurrentValue = (int)(UpdateMRC(*(ptr), DBP_TRAS_OFFSET, DBP_TRAS_MASK));
                    configData.IsEditable = true;
                    configData.ValueRanges.Add(new MemoryTimingValueRange() { BaseValue = 5, MaximumValue = 63, Increment = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(configData);

                    // tWL
                    configData = new MemoryTimingConfigData();
                    configData.Channel      = MemoryChannel.ChannelMutual;
                    configData.Register     = MemoryRegister.tWL;
                    configData.Hint         = string.Format("{0} displayed for this element in the user interface", configData.Register);
                    // The tWL entry reads the DBP_TWCL field, and UpdateTimingTableEx writes tWL
                    // back to that same field.
                    configData.CurrentValue = (int)(UpdateMRC(*(ptr), DBP_TWCL_OFFSET, DBP_TWCL_MASK));
                    configData.IsEditable = true;
                    configData.ValueRanges.Add(new MemoryTimingValueRange() { BaseValue = 5, MaximumValue = 15, Increment = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(configData);

                    // tRRD
                    configData = new MemoryTimingConfigData();
                    configData.Channel      = MemoryChannel.ChannelMutual;
                    configData.Register     = MemoryRegister.tRRD;
                    configData.Hint         = string.Format("{0} displayed for this element in the user interface", configData.Register);
                    // The arithmetic is done on a ulong byte address, so +4 is the next 32-bit
                    // word, not four words on.
                    configData.CurrentValue = (int)(UpdateMRC(*(uint*)((ulong)ptr+4), RAP_TRRD_OFFSET, RAP_TRRD_MASK));
                    configData.IsEditable = true;
                    configData.ValueRanges.Add(new MemoryTimingValueRange() { BaseValue = 3, MaximumValue = 15, Increment = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(configData);

                    // tWTP
                    configData = new MemoryTimingConfigData();
                    configData.Channel = MemoryChannel.ChannelMutual;
                    configData.Register = MemoryRegister.tWTP;
                    configData.Hint = string.Format("{0} displayed for this element in the user interface", configData.Register);
                    // tWTP is not read from hardware; it is always reported as 10.
                    // UpdateTimingTableEx has no case for it, so edits to it are not written.
                    configData.CurrentValue = 10;
                    configData.IsEditable = true;
                    configData.ValueRanges.Add(new MemoryTimingValueRange() { BaseValue = 5, MaximumValue = 32, Increment = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(configData);

                    // tWTR
                    configData = new MemoryTimingConfigData();
                    configData.Channel = MemoryChannel.ChannelMutual;
                    configData.Register = MemoryRegister.tWTR;
                    configData.Hint = string.Format("{0} displayed for this element in the user interface", configData.Register);
                    configData.CurrentValue = (int)(UpdateMRC(*(uint*)((ulong)ptr + 4), RAP_TWTR_OFFSET, RAP_TWTR_MASK));
                    configData.IsEditable = true;
                    configData.ValueRanges.Add(new MemoryTimingValueRange() { BaseValue = 4, MaximumValue = 15, Increment = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(configData);

                    // tRTP
                    configData = new MemoryTimingConfigData();
                    configData.Channel = MemoryChannel.ChannelMutual;
                    configData.Register = MemoryRegister.tRTP;
                    configData.Hint = string.Format("{0} displayed for this element in the user interface", configData.Register);
                    configData.CurrentValue = (int)(UpdateMRC(*(uint*)((ulong)ptr + 4), RAP_TRTP_OFFSET, RAP_TRTP_MASK));
                    configData.IsEditable = true;
                    configData.ValueRanges.Add(new MemoryTimingValueRange() { BaseValue = 3, MaximumValue = 15, Increment = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(configData);

                    // tFAW
                    configData = new MemoryTimingConfigData();
                    configData.Channel = MemoryChannel.ChannelMutual;
                    configData.Register = MemoryRegister.tFAW;
                    configData.Hint = string.Format("{0} displayed for this element in the user interface", configData.Register);
                    configData.CurrentValue = (int)(UpdateMRC(*(uint*)((ulong)ptr + 4), RAP_TFAW_OFFSET, RAP_TFAW_MASK));
                    configData.IsEditable = true;
                    configData.ValueRanges.Add(new MemoryTimingValueRange() { BaseValue = 4, MaximumValue = 63, Increment = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(configData);

                    // tCMD
                    configData = new MemoryTimingConfigData();
                    configData.Channel      = MemoryChannel.ChannelMutual;
                    configData.Register     = MemoryRegister.CMD;
                    configData.Hint         = string.Format("{0} displayed for this element in the user interface", configData.Register);
                    // CMD occupies bits 30 and 31, so the shift leaves a value from 0 to 3.
                    configData.CurrentValue = (int)(UpdateMRC(*(uint*)((ulong)ptr+4), RAP_CMD_OFFSET, RAP_CMD_MASK));
                    configData.IsEditable = true;
                    configData.ValueRanges.Add(new MemoryTimingValueRange() { BaseValue = 1, MaximumValue = 3, Increment = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(configData);

                    // tRFC
                    configData = new MemoryTimingConfigData();
                    configData.Channel      = MemoryChannel.ChannelMutual;
                    configData.Register     = MemoryRegister.tRFC;
                    configData.Hint         = string.Format("{0} displayed for this element in the user interface", configData.Register);
                    // Reads the word 664 bytes past the channel address, and UpdateTimingTableEx
                    // writes tRFC at channelAddress + 664 to match.
                    configData.CurrentValue = (int)(UpdateMRC(*(uint*)((ulong)ptr+664), RFTP_TRFC_OFFSET, RFTP_TRFC_MASK));
                    configData.IsEditable = true;
                    configData.ValueRanges.Add(new MemoryTimingValueRange() { BaseValue = 50, MaximumValue = 511, Increment = 1, Precision = 1 });
                    pMemoryTimingConfigDatas.Add(configData);     
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // 释放映射的地址空间
                if (mappingBaseAddress > 0)
                {
                    NativeYccMethods.UnMapMemEx(mappingBaseAddress);
                }
            }
        }

        /// <summary>
        /// 设置时序配置
        /// </summary>
        /// <param name="pMemoryTimingConfigDatas"></param>
        protected void UpdateTimingTableEx(ref List<MemoryTimingConfigData> pMemoryTimingConfigDatas)
        {
            // Walks the list in order and writes each recognised register with WriteMRC, which
            // maps and unmaps its own 8-byte window per field. Fields that share a word are
            // updated one at a time, each write seeing the previous one. CurrentValue must be
            // non-negative and within its field, since it is cast straight to uint.
            uint channelAddress = 0x00000000;

            try
            {
                channelAddress = ChannelAddress;
                if (channelAddress == 0)
                {
                    throw new InvalidOperationException();
                }

                // Duplicate entries for one register are all written, so the last one wins.
                foreach (MemoryTimingConfigData configData in pMemoryTimingConfigDatas)
                {
                    switch (configData.Register)
                    {
                        case MemoryRegister.tCL:
                            WriteMRC(channelAddress, (uint)(configData.CurrentValue), DBP_TCL_OFFSET, DBP_TCL_MASK);
                            break;
                        case MemoryRegister.tRCD:
                            WriteMRC(channelAddress, (uint)(configData.CurrentValue), DBP_TRCD_OFFSET, DBP_TRCD_MASK);
                            break;
                        case MemoryRegister.tRP:
                            WriteMRC(channelAddress, (uint)(configData.CurrentValue), DBP_TRP_OFFSET, DBP_TRP_MASK);
                            break;
                        case MemoryRegister.tRAS:
                            WriteMRC(channelAddress, (uint)(configData.CurrentValue), DBP_TRAS_OFFSET, DBP_TRAS_MASK);
                            break;
                        case MemoryRegister.tWL:
                            WriteMRC(channelAddress, (uint)(configData.CurrentValue), DBP_TWCL_OFFSET, DBP_TWCL_MASK);
                            break;
                        case MemoryRegister.tRRD:
                            // RAP_ fields are in the word 4 bytes above the channel address, the
                            // same word RetrieveTimingTableEx reads at ptr + 4.
                            WriteMRC(channelAddress + 4, (uint)(configData.CurrentValue), RAP_TRRD_OFFSET, RAP_TRRD_MASK);
                            break;
                        case MemoryRegister.tWTR:
                            WriteMRC(channelAddress + 4, (uint)(configData.CurrentValue), RAP_TWTR_OFFSET, RAP_TWTR_MASK);
                            break;
                        case MemoryRegister.tRTP:
                            WriteMRC(channelAddress + 4, (uint)(configData.CurrentValue), RAP_TRTP_OFFSET, RAP_TRTP_MASK);
                            break;
                        case MemoryRegister.tFAW:
                            WriteMRC(channelAddress + 4, (uint)(configData.CurrentValue), RAP_TFAW_OFFSET, RAP_TFAW_MASK);
                            break;
                        case MemoryRegister.CMD:
                            WriteMRC(channelAddress + 4, (uint)(configData.CurrentValue), RAP_CMD_OFFSET, RAP_CMD_MASK);
                            break;
                        case MemoryRegister.tRFC:
                            WriteMRC(channelAddress + 664, (uint)(configData.CurrentValue), RFTP_TRFC_OFFSET, RFTP_TRFC_MASK);
                            break;
                        // tWTP and any other unlisted register end up here and are not written.
                        default:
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
        /// 根据给定的结构获取通道基地址
        /// </summary>
        /// <param name="channelAddress">输出: 通道的基地址</param>
        protected void RetrieveChannelAddress(out uint channelAddress)
        {
            // Writes 0x80000000 + 0x48 to I/O port 0x0CF8, reads the 32-bit value from port
            // 0x0CFC, and keeps its upper 16 bits as the base. For example, a read of 0xFED10001
            // gives base 0xFED10000 and address 0xFED14C00.
            uint address1       = 0x00000000;
            uint address2       = 0x00000000;
            channelAddress      = 0x00000000;

            try
            {
                NativeYccMethods.gb_outpd((UInt32)(0x0CF8), (UInt32)(0x80000000 + 0x48));
                address2 = NativeYccMethods.gb_inpd((UInt32)(0x0CFC));

                address1 = address2 & 0xFFFF0000;
                if (address1 == 0)
                {
                    // Returning early keeps channelAddress at 0, which the timing methods treat as
                    // an error.
                    return;
                }

                // 通道基地址 = 映射基地址 + 通道偏移值 + 特定控制器偏移值(4C00)
                channelAddress = address1 + 0x4C00;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 根据给定的信道获取信道基地址
        /// </summary>
        /// <param name="indexChannel">输入: 信道</param>
        /// <param name="channelAddress">输出: 信道基地址</param>
        protected void RetrieveChannelAddress(MemoryChannel indexChannel, out uint channelAddress)
        {
            // Uses the same base read as the parameterless overload, with the offset chosen by
            // channel.
            uint address1       = 0x00000000;
            uint address2       = 0x00000000;
            channelAddress      = 0x00000000;

            try
            {
                NativeYccMethods.gb_outpd((UInt32)(0x0CF8), (UInt32)(0x80000000 + 0x48));
                address2 = NativeYccMethods.gb_inpd((UInt32)(0x0CFC));

                address1 = address2 & 0xFFFF0000;
                if (address1 == 0)
                {
                    return;
                }

                // 通道基地址 = 映射基地址 + 通道偏移值 + 特定控制器偏移值
                if(indexChannel == MemoryChannel.ChannelA)
                {
                    // For example, base 0xFED10000 gives 0xFED14000 for ChannelA.
                    channelAddress = address1 + 0x4000;
                }
                else if(indexChannel == MemoryChannel.ChannelB)
                {
                    channelAddress = address1 + 0x4400;
                }
                else
                {
                    // Any other channel value, including ChannelMutual, gets 0x4C00, the same
                    // result as the parameterless overload.
                    channelAddress = address1 + 0x4C00;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
