using System;
using System.Linq;

namespace ezflib
{
    /// <summary>
    /// "EasySmartFan" COM Wrapper。
    /// 這個類別為管理 EasySmartFan 功能的 COM 物件，
    /// 實作的介面為 IEasySmartFan。
    /// 公開的函式皆在介面 IEasySmartFan 定義，請參考該介面原型宣告。
    /// 5/19/2010: Changed property "Supported" from function.
    /// </summary>
    public class EasySmartFanComWrapper : IEasySmartFan
    {
        /// <summary>
        /// EasySmartFan 功能檔頭解析。
        /// </summary>
        private EasySmartFanHeader m_headerParser;

        /// <summary>
        /// EasySmartFan 管理處理。
        /// </summary>
        private EasySmartFanData m_pEasySmartFanDataMgr;



        #region Public Routines
        /// <summary>
        /// Initializes a new instance of the EasySmartFanComWrapper class.
        /// </summary>
        public EasySmartFanComWrapper()
        {
            try
            {
                // 建立物件
                m_headerParser = new EasySmartFanHeader();

                // 初始化
                bool retVal = false;

                // A false result returns quietly, but InitObject throws instead of returning
                // false, so in practice an unsupported version surfaces as an exception.
                retVal = InitObject(ref m_headerParser);
                if (!retVal) return;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 查詢 EasySmartFan 功能支援狀態。
        /// </summary>
        public bool Supported 
        { 
            get
            {
                // Reflects the header read at construction; it is not re-queried.
                return m_headerParser.Supported;
            }
        }

        /// <summary>
        /// 查詢裝置數量。
        /// </summary>
        public uint DeviceCount
        {
            get
            {
                // Device count comes from the header's descriptor count, not from the data
                // manager.
                return m_headerParser.DeviceDescriptorCount;
            }
        }

        /// <summary>
        /// 查詢風扇轉速調整資訊。
        /// </summary>
        /// <param name="ulDeviceIndex">使用者給定的裝置索引。</param>
        /// <param name="pVal">當函式成功執行後，風扇轉速調整資訊會儲存於此參數。</param>
        public void GetCurrentValue(ulong ulDeviceIndex, ref EasySmartDeviceDescription pVal)
        {
            try
            {
                // Index validation is left to the data manager; the exception message is printed
                // and then rethrown unchanged.
                m_pEasySmartFanDataMgr.GetCurrentValue(ulDeviceIndex, ref pVal);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);

                throw;
            }
        }

        /// <summary>
        /// 更新風扇轉速調整資訊。
        /// </summary>
        /// <param name="ulDeviceIndex">使用者給定的裝置索引。</param>
        /// <param name="pVal">使用者給定的風扇轉速調整資訊。</param>
        public void SetCurrentValue(ulong ulDeviceIndex, ref EasySmartDeviceDescription pVal)
        {
            try
            {
                m_pEasySmartFanDataMgr.SetCurrentValue(ulDeviceIndex, ref pVal);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);

                throw;
            }
        }

        /// <summary>
        /// Fan records carry no language-pack title: the title is the application id in decimal.
        /// </summary>
        public void GetTitle(ushort applicationID, ref string pVal)
        {
            pVal = applicationID.ToString();
        }

        /// <summary>
        /// The board's fan group number, from the table header.
        /// </summary>
        public void GetGroupNumber(out uint pGroupNumber)
        {
            m_pEasySmartFanDataMgr.GetGroupNumber(out pGroupNumber);
        }
        #endregion

        #region Private Routines
        /// <summary>
        /// Initializes new instance of associated resources.
        /// </summary>
        /// <param name="headerParser">
        /// [IN] EASY功能檔頭解析物件。
        /// </param>
        /// <exception cref="Exception" />
        private bool InitObject(ref EasySmartFanHeader headerParser)
        {
            bool retVal = false;

            // 取得功能版本資訊
            EASY_FUNCTION_VERSION version = new EASY_FUNCTION_VERSION();
            // Zeroed first so that, if GetVersion leaves it untouched, the version reads as 0.0
            // and fails the check below.
            version.majorVersion = 0;
            version.minorVersion = 0;
            headerParser.GetVersion(out version);

            try
            {
                // 根據功能版本初始化
                if (version.majorVersion == 0x2 && version.minorVersion == 0x0)
                {
                    // Only version 2.0 gets a data manager; any other version, including 0.0,
                    // leads to NotSupportedException.
                    m_pEasySmartFanDataMgr = new EasySmartFanData();
                    retVal = true;
                }

                if (!retVal) { throw new NotSupportedException(); }
            }
            catch (Exception)
            {
                throw;
            }

            return retVal;
        }
        #endregion
    }
}
