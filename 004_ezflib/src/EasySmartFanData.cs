using System;
using System.Linq;

using System.IO;

namespace ezflib
{
    /// <summary>
    /// Low Level API 類別：EasySmartFan 功能底層資料處理。
    /// 讀取 EasySmartFan 資訊。
    /// 由 EasySmartFanComWrapper 類別使用。
    /// 5/19/2010: Changed property "Supported" from function.
    /// </summary>
    internal class EasySmartFanData : EasyDataBase
    {
        /// <summary>
        /// EasySmartFan 的命令代碼
        /// </summary>
        private const uint CMD_INDEX_EZSMARTFAN        = 0x64;
        /// <summary>
        /// EasySmartFan 識別字串
        /// </summary>
        private const string STR_EZSMARTFAN_SIGNATURE       = "$SMTFAN$";
        /// <summary>
        /// EasySmartFan 識別字串欄位長度
        /// </summary>
        private const int MAX_LEN_EZSMARTFAN_SIGNATURE      = 8;

        public EasySmartFanData() 
        {
            // 初始化檔頭解析器
            m_headerParser = new EasySmartFanHeader();
            // When unsupported, the buffer and address stay unset, so later reads must not assume
            // they exist.
            if (!m_headerParser.Supported) { return; }

            // 根據資料表大小配置緩衝區
            m_dataBuffer = new byte[m_headerParser.Length];
            System.Array.Clear(m_dataBuffer, 0, m_dataBuffer.Length);

            // 取得資料表實體位址
            m_bufferPhysicalAddress = m_headerParser.BufferPhysicalAddress;
        }

        /// <summary>
        /// Reads the record at ulDeviceIndex: 16 bytes from offset 32 + 16 × index holding the
        /// string token (8 bytes), the current value and the default value (4 bytes each).
        /// </summary>
        public void GetCurrentValue(ulong ulDeviceIndex, ref EasySmartDeviceDescription pVal)
        {
            if (ulDeviceIndex >= m_headerParser.DeviceDescriptorCount) { throw new IndexOutOfRangeException(); }
            RetrieveTable();

            int position = 32 + 16 * (int)ulDeviceIndex;
            pVal.StringTokenId = BitConverter.ToUInt64(m_dataBuffer, position);
            pVal.CurrentValue = BitConverter.ToUInt32(m_dataBuffer, position + 8);
            pVal.DefaultValue = BitConverter.ToUInt32(m_dataBuffer, position + 12);
        }

        /// <summary>
        /// Writes the record's current value into the table, then asks the firmware to take it up.
        /// </summary>
        public void SetCurrentValue(ulong ulDeviceIndex, ref EasySmartDeviceDescription pVal)
        {
            if (ulDeviceIndex >= m_headerParser.DeviceDescriptorCount) { throw new IndexOutOfRangeException(); }

            ulong mappedLinearAddr = Interop.gbtlib.NativeYccMethods.MapMemEx(m_bufferPhysicalAddress, (ulong)m_headerParser.Length);
            if (mappedLinearAddr == 0) { return; }
            System.Runtime.InteropServices.Marshal.WriteInt32(new IntPtr((long)mappedLinearAddr), 32 + 16 * (int)ulDeviceIndex + 8, (int)pVal.CurrentValue);
            Interop.gbtlib.NativeYccMethods.UnMapMemEx(mappedLinearAddr);

            UpdateAttribute(CMD_INDEX_EZSMARTFAN, m_headerParser.SwSmiPort);
        }

        /// <summary>
        /// The fan group number: bytes 12 to 15 of the table header.
        /// </summary>
        public void GetGroupNumber(out uint pGroupNumber)
        {
            RetrieveTable();
            pGroupNumber = BitConverter.ToUInt32(m_dataBuffer, 12);
        }

        private void RetrieveTable()
        {
            if (!m_headerParser.Supported) { throw new NotSupportedException(); }
            if (!RetrieveDataBuffer()) { throw new InvalidOperationException(); }
        }

        #region Private Utilities
        /// <summary>
        /// 從Checksum 資料緩衝區解析出 Checksum 值。
        /// </summary>
        /// <param name="dataBuffer">更新 Checksum 值緩衝區。</param>
        /// <param name="pVal">當函式成功執行後，Checksum 會儲存於此參數。</param>
        /// <returns>若成功，則傳回 true，否則傳回 false。</returns>
        private bool RetrieceChecksumFromDataBuffer(ref byte[] dataBuffer, out byte pVal) 
        {
            bool retVal     = false;
            byte checksum   = 0;
            pVal            = 0;

            // Buffers under 0x20 bytes are rejected with false before any read.
            if (dataBuffer.Length == 0) { return retVal; }
            if (dataBuffer.Length < 0x20) { return retVal; }

            MemoryStream memStream = new MemoryStream(dataBuffer);
            BinaryReader binReader = new BinaryReader(memStream);
            try 
            {
                // EasySmartFan 識別字串
                string recvSignature = STR_EZSMARTFAN_SIGNATURE;
				string retSignature = string.Empty;

                // 讀取 signature
                retSignature = (new string(binReader.ReadChars(MAX_LEN_EZSMARTFAN_SIGNATURE))).TrimEnd('\0');
                // An all-null signature field counts as success with checksum 0, so an unfilled
                // table is not treated as an error.
                if (retSignature.Length == 0) { retVal = true; return retVal; }

                // 比對 signature 是否一致
                if (retSignature.CompareTo(recvSignature) != 0) { return retVal; }

                // 略過不需要的資訊
                binReader.ReadBytes(3);
                // 取得 CPU individual Checksum
                checksum = binReader.ReadByte();

                retVal = true;
                pVal = checksum;
            }
            catch (EndOfStreamException eose) 
            {
                // A short read returns false with checksum 0 rather than throwing.
                Console.WriteLine("{0} caught and ignored. Using default values.", eose.GetType().Name);
            }
            catch (IOException ioex) 
            {
                Console.WriteLine(ioex.Message);
			
                throw;		 
            }
            finally 
            {
                binReader.Close();
                memStream.Close();
            }

            return retVal;
        }
        #endregion
    }
}
