/*
 * Fills the inherited SMI port, support flag and table physical address for the $EZSETUP function,
 * then reads that function's header into m_ezsHeader. Each constructor gets the three values in
 * one of two ways. Either it runs live queries in a fixed order (the port first, then the support
 * status and the address on that port), or it copies them from the entry that matches the
 * signature in the file read by m_smiDataParser. On the query path a failed step returns at once,
 * so the header is never read. Exceptions from any step are rethrown unchanged to the caller.
 */
using System;

namespace ezflib
{
    /// <summary>
    /// EasySetup 底層資料處理
    /// 讀取資料表標頭檔
    /// 4/30/2010: Created
    /// </summary>
    internal class EasySetupHeader : EasyFunctionHeader
    {
        /// <summary>
        /// EasySetup 識別字串
        /// </summary>
        private const string STR_EZSETUP_SIGNATURE      = "$EZSETUP";
        /// <summary>
        /// EasySetup 的命令代碼
        /// </summary>
        private const uint CMD_INDEX_EZSETUP            = 0x65;
        /// <summary>
        /// 建構子
        /// </summary>
        /// <exception cref="Exception" />
        public EasySetupHeader() 
        {
            bool retVal = false;
            try 
            {
                // This constructor uses the file whenever it exists, so the caller has no way to
                // force the live queries.
                if (!m_smiDataParser.FileExists)
                {
                    // 查詢 smi port 
                    retVal = RetrieveSmiPort(ref m_smiPort);
                    // The support and address queries both need this port, so a failure here ends
                    // the constructor with m_ezsHeader unread.
                    if (!retVal) return ;
                    // 查詢 EasySetup 支援狀態與 smi port
                    retVal = RetrieveSupportStatus(CMD_INDEX_EZSETUP, m_smiPort, out m_supported);
                    if (!retVal) return;
                    // 查詢檔頭實體位址
                    retVal = RetrieceAttribute(CMD_INDEX_EZSETUP, m_smiPort, out m_bufferPhysicalAddress);
                    if (!retVal) return;
                }
                else
                {
                    SmiDataCollection col = new SmiDataCollection();
                    SmiData dp = new SmiData();
                    m_smiDataParser.Read(ref col);
                    // The result of the signature lookup is not checked. The fields are copied
                    // from dp as it stands, and the header is read afterwards in either case.
                    RetrieveSmiData(STR_EZSETUP_SIGNATURE, ref col, ref dp);
                    m_smiPort = dp.Port;
                    m_supported = dp.Supported;
                    m_bufferPhysicalAddress = dp.BufferPhysicalAddress;
                }
                // 取得檔頭資訊
                retVal =RetrieveHeaderInfo(CMD_INDEX_EZSETUP, m_smiPort, m_bufferPhysicalAddress, STR_EZSETUP_SIGNATURE, out m_ezsHeader);
                if (!retVal) return;
            } 
            catch (Exception) 
            {
                // A bare throw keeps the original stack trace for the caller.
                throw;		
            }
        }

        public EasySetupHeader(bool bSmiDataFile)
        {
            bool retVal = false;
            try 
            {
                // This is the same as !bSmiDataFile || !FileExists. Passing false forces live
                // queries even when the file exists. Passing true uses the file only if it exists;
                // for example, true with no file still queries the port.
                if ( (!bSmiDataFile) || (bSmiDataFile && !m_smiDataParser.FileExists))
                {
                    // 查詢 smi port 
                    retVal = RetrieveSmiPort(ref m_smiPort);
                    if (!retVal) return ;
                    // 查詢 EasySetup 支援狀態與 smi port
                    retVal = RetrieveSupportStatus(CMD_INDEX_EZSETUP, m_smiPort, out m_supported);
                    if (!retVal) return;
                    // 查詢檔頭實體位址
                    retVal = RetrieceAttribute(CMD_INDEX_EZSETUP, m_smiPort, out m_bufferPhysicalAddress);
                    if (!retVal) return;
                }
                else
                {
                    SmiDataCollection col = new SmiDataCollection();
                    SmiData dp = new SmiData();
                    m_smiDataParser.Read(ref col);
                    RetrieveSmiData(STR_EZSETUP_SIGNATURE, ref col, ref dp);
                    m_smiPort = dp.Port;
                    m_supported = dp.Supported;
                    m_bufferPhysicalAddress = dp.BufferPhysicalAddress;
                }
                // 取得檔頭資訊
                retVal =RetrieveHeaderInfo(CMD_INDEX_EZSETUP, m_smiPort, m_bufferPhysicalAddress, STR_EZSETUP_SIGNATURE, out m_ezsHeader);
                if (!retVal) return;
            } 
            catch (Exception) 
            {
                throw;		
            }

        }

        /// <summary>
        /// The caller's smiPort replaces the RetrieveSmiPort query, but only on the query path.
        /// When the file is used, the port read from the file is kept instead.
        /// </summary>
        public EasySetupHeader(bool bSmiDataFile, int smiPort) 
        {
            bool retVal = false;
            try 
            {
                if ( (!bSmiDataFile) || (bSmiDataFile && !m_smiDataParser.FileExists))
                {
                    // 設定 smi port 
                    m_smiPort = smiPort;
                    // 查詢 EasySetup 支援狀態與 smi port
                    retVal = RetrieveSupportStatus(CMD_INDEX_EZSETUP, m_smiPort, out m_supported);
                    if (!retVal) return;
                    // 查詢檔頭實體位址
                    retVal = RetrieceAttribute(CMD_INDEX_EZSETUP, m_smiPort, out m_bufferPhysicalAddress);
                    if (!retVal) return;
                }
                else
                {
                    // The file branch is the same as in the other constructors, so the smiPort
                    // argument has no effect here.
                    SmiDataCollection col = new SmiDataCollection();
                    SmiData dp = new SmiData();
                    m_smiDataParser.Read(ref col);
                    RetrieveSmiData(STR_EZSETUP_SIGNATURE, ref col, ref dp);
                    m_smiPort = dp.Port;
                    m_supported = dp.Supported;
                    m_bufferPhysicalAddress = dp.BufferPhysicalAddress;
                }
                // 取得檔頭資訊
                retVal = RetrieveHeaderInfo(CMD_INDEX_EZSETUP, m_smiPort, m_bufferPhysicalAddress, STR_EZSETUP_SIGNATURE, out m_ezsHeader);
                if (!retVal) return;
            } 
            catch (Exception) 
            {
                throw;		
            }

        }
    }
}
