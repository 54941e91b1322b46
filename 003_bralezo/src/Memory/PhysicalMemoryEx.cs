/*
 * Extends PhysicalMemory with separate addresses for ChannelA and ChannelB, computed once after
 * the base constructor has cached the basic info and the mutual channel address. Both come from
 * the base's per-channel RetrieveChannelAddress, so each is the read-back base plus 0x4000 or
 * 0x4400, or 0 when that base is zero. The timing table methods are inherited unchanged and still
 * use only the mutual address.
 */
using System;

namespace bralezo.Memory
{
    /// <summary>
    /// 增加时序配置来源类
    /// </summary>
    class PhysicalMemoryEx : PhysicalMemory
    {
        /// <summary>
        /// These private constants repeat the base class values, because private members of
        /// PhysicalMemory are not visible here. A change to a field layout must be made in both
        /// files.
        /// </summary>
        private const uint TC_DBP = 0x4000;

        /// <summary>
        /// tRCD
        /// </summary>
        private const uint DBP_TRCD_OFFSET   = 0;
        private const uint DBP_TRCD_WIDTH    = 4;
        private const uint DBP_TRCD_MASK     = 0x0000000F;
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
        private const uint DBP_TRAS_MASK     = 0x00FF0000;
        private const uint DBP_TRAS_D4       = 0x00140000;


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
        private const uint RAP_TWR_MASK   = 0x1F000000;
        private const uint RAP_TWR_D4     = 0x06000000;

        /// <summary>
        /// Command
        /// </summary>
        private const uint RAP_CMD_OFFSET = 30;
        private const uint RAP_CMD_WIDTH  = 2;
        private const uint RAP_CMD_MASK   = 0xC0000000;
        private const uint RAP_CMD_D4     = 0x80000000;

        /// <summary>
        /// tRFC
        /// </summary>
        private const uint RFTP_TRFC_OFFSET = 16;
        private const uint RFTP_TRFC_WIDTH  = 9;
        /// <summary>
        /// This is the same 9-bit field as in the base, 0x1FF &lt;&lt; 16.
        /// </summary>
        private const uint RFTP_TRFC_MASK   = 0x01FF0000;
        private const uint RFTP_TRFC_D4     = 0x00B40000;

        /// <summary>
        /// 通道A地址
        /// </summary>
        private uint m_channelAddressA;

        /// <summary>
        /// 通道B地址
        /// </summary>
        private uint m_channelAddressB;

        /// <summary>
        /// base() runs first, so its GBFunc1, WMI and port reads finish before the two per-channel
        /// calls below.
        /// </summary>
        public PhysicalMemoryEx(): base()
        {
            // These zeros are replaced by the out results below.
            m_channelAddressA = 0;
            m_channelAddressB = 0;

            // Each call repeats the write to port 0x0CF8 and the read from 0x0CFC, so A and B come
            // from separate reads of the base.
            RetrieveChannelAddress(MemoryChannel.ChannelA, out m_channelAddressA);
            RetrieveChannelAddress(MemoryChannel.ChannelB, out m_channelAddressB);
        }

        public uint ChannelAddressA
        {
            get
            {
                // The value is 0 when the base read for ChannelA had zero upper 16 bits.
                return m_channelAddressA;
            }
        }

        public uint ChannelAddressB
        {
            get
            {
                // When both reads return the same base, this is 0x400 above ChannelAddressA.
                return m_channelAddressB;
            }
        }
    }
}
