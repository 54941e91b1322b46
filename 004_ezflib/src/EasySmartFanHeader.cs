/*
 * Locates the $SMTFAN$ fan table and reads its header, setting the inherited SMI port, support
 * flag, table physical address and m_ezsHeader. EasySmartFanData and EasySmartFanComWrapper build
 * it with the parameterless constructor. They then read its Supported, Length,
 * BufferPhysicalAddress, DeviceDescriptorCount and SwSmiPort members. The three values come either
 * from live queries in order (the port, then the support status and address on that port) or from
 * the signature's entry in the file read by m_smiDataParser. A failed query ends the constructor
 * before the header is read, and exceptions are rethrown unchanged.
 */
using System;

namespace ezflib
{
    /// <summary>
    /// EasySmartFan 底層資料處理
    /// 讀取資料表標頭檔
    /// 由 EasySmartFanComWrapper 呼叫
    /// 5/19/2010: Changed structure "EasySmartDeviceDescription" data members.
    /// </summary>
    internal class EasySmartFanHeader : EasyFunctionHeader
    {
        /// <summary>
        /// EasySmartFan 識別字串
        /// </summary>
        private const string STR_EZSMARTFAN_SIGNATURE = "$SMTFAN$";
        /// <summary>
        /// EasySmartFan 的命令代碼
        /// </summary>
        private const uint CMD_INDEX_EZSMARTFAN = 0x64;
        public EasySmartFanHeader() 
        {
            bool retVal = false;
            try 
            {
                // With this constructor, which EasySmartFanData and the wrapper use, an existing
                // file always takes the place of the live queries.
                if (!m_smiDataParser.FileExists)
                {
                    // 查詢 smi port 
                    retVal = RetrieveSmiPort(ref m_smiPort);
                    // Every later query is sent on this port, so a failure here leaves support,
                    // address and header unread.
                    if (!retVal) return ;
                    // 查詢 EasySmartFan 支援狀態與 smi port
                    retVal = RetrieveSupportStatus(CMD_INDEX_EZSMARTFAN, m_smiPort, out m_supported);
                    if (!retVal) return;
                    // 查詢檔頭實體位址
                    retVal = RetrieceAttribute(CMD_INDEX_EZSMARTFAN, m_smiPort, out m_bufferPhysicalAddress);
                    if (!retVal) return;
                }
                else
                {
                    SmiDataCollection col = new SmiDataCollection();
                    SmiData dp = new SmiData();
                    m_smiDataParser.Read(ref col);
                    // The result of the lookup is not checked. Port, support flag and address are
                    // copied from dp as it stands, and the header is still read.
                    RetrieveSmiData(STR_EZSMARTFAN_SIGNATURE, ref col, ref dp);
                    m_smiPort = dp.Port;
                    m_supported = dp.Supported;
                    m_bufferPhysicalAddress = dp.BufferPhysicalAddress;
                }
                // 取得檔頭資訊
                retVal = RetrieveHeaderInfo(CMD_INDEX_EZSMARTFAN, m_smiPort, m_bufferPhysicalAddress, STR_EZSMARTFAN_SIGNATURE, out this.m_ezsHeader);
                if (!retVal) return;
            } 
            catch (Exception) 
            {
                // A bare throw keeps the original stack trace, so callers such as EasySmartFanData
                // see the failing step.
                throw;		
            }
        }

        public EasySmartFanHeader(bool bSmiDataFile) 
        {
            bool retVal = false;
            try 
            {
                // This is the same as !bSmiDataFile || !FileExists. For example, false queries the
                // hardware even when the file exists, while true uses the file if present and
                // queries otherwise.
                if ( (!bSmiDataFile) || (bSmiDataFile && !m_smiDataParser.FileExists))
                {
                    // 查詢 smi port 
                    retVal = RetrieveSmiPort(ref m_smiPort);
                    if (!retVal) return ;
                    // 查詢 EasySmartFan 支援狀態與 smi port
                    retVal = RetrieveSupportStatus(CMD_INDEX_EZSMARTFAN, m_smiPort, out m_supported);
                    if (!retVal) return;
                    // 查詢檔頭實體位址
                    retVal = RetrieceAttribute(CMD_INDEX_EZSMARTFAN, m_smiPort, out m_bufferPhysicalAddress);
                    if (!retVal) return;
                }
                else
                {
                    SmiDataCollection col = new SmiDataCollection();
                    SmiData dp = new SmiData();
                    m_smiDataParser.Read(ref col);
                    RetrieveSmiData(STR_EZSMARTFAN_SIGNATURE, ref col, ref dp);
                    m_smiPort = dp.Port;
                    m_supported = dp.Supported;
                    m_bufferPhysicalAddress = dp.BufferPhysicalAddress;
                }
                // 取得檔頭資訊
                retVal = RetrieveHeaderInfo(CMD_INDEX_EZSMARTFAN, m_smiPort, m_bufferPhysicalAddress, STR_EZSMARTFAN_SIGNATURE, out this.m_ezsHeader);
                if (!retVal) return;
            } 
            catch (Exception) 
            {
                throw;		
            }

        }

        /// <summary>
        /// The smiPort argument takes the place of the RetrieveSmiPort call, but only on the query
        /// path. If the file is used, the port stored there overwrites it.
        /// </summary>
        public EasySmartFanHeader(bool bSmiDataFile, int smiPort) 
        {
            bool retVal = false;
            try 
            {
                if ( (!bSmiDataFile) || (bSmiDataFile && !m_smiDataParser.FileExists))
                {
                    // 設定 smi port 
                    m_smiPort = smiPort;
                    // 查詢 EasySmartFan 支援狀態與 smi port
                    retVal = RetrieveSupportStatus(CMD_INDEX_EZSMARTFAN, m_smiPort, out m_supported);
                    if (!retVal) return;
                    // 查詢檔頭實體位址
                    retVal = RetrieceAttribute(CMD_INDEX_EZSMARTFAN, m_smiPort, out m_bufferPhysicalAddress);
                    if (!retVal) return;
                }
                else
                {
                    // The file branch here is the same as in the other constructors, so the
                    // smiPort argument has no effect on it.
                    SmiDataCollection col = new SmiDataCollection();
                    SmiData dp = new SmiData();
                    m_smiDataParser.Read(ref col);
                    RetrieveSmiData(STR_EZSMARTFAN_SIGNATURE, ref col, ref dp);
                    m_smiPort = dp.Port;
                    m_supported = dp.Supported;
                    m_bufferPhysicalAddress = dp.BufferPhysicalAddress;
                }
                // 取得檔頭資訊
                retVal = RetrieveHeaderInfo(CMD_INDEX_EZSMARTFAN, m_smiPort, m_bufferPhysicalAddress, STR_EZSMARTFAN_SIGNATURE, out this.m_ezsHeader);
                if (!retVal) return;
            } 
            catch (Exception) 
            {
                throw;		
            }
        }
    }

}
