using System;
using System.Xml.Serialization;
using Norrano.Xml;

using Norrano.EnvironemntControl.CoolingDevice.Fan.Intel;
using Norrano.EnvironemntControl.CoolingDevice.Fan.Amd;


namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    /// <summary>
    /// Passes each call to a vendor-specific regulator chosen once at construction. Every member
    /// has a neutral result when no regulator exists: the default name, 0, false, or no action.
    /// </summary>
    public class FanSwitchControl : IFanSwitchControl
    {
        #region Const
        /// <summary>
        /// The default product name, also used when a null or empty name is given.
        /// </summary>
        private const string REG_SUBKEY_DEFAULT_ROOT_FOLDER = "ThermalConsole";
        #endregion

        /// <summary>
        /// The fan switch manager
        /// </summary>
        private IFanSwitchControl m_fanSwitchMgr;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public FanSwitchControl()
            : this(REG_SUBKEY_DEFAULT_ROOT_FOLDER)
        {
        }

        /// <summary>
        /// Constructor with product name
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        public FanSwitchControl(string productName)
        {
            string name = productName;

            if (string.IsNullOrEmpty(productName))
                name = REG_SUBKEY_DEFAULT_ROOT_FOLDER;

            // The regulator is created here, so the WMI processor query runs once for each
            // FanSwitchControl instance.
            InitObjects(name);
        }

        /// <summary>
        /// Gets the name of the product.
        /// </summary>
        /// <value>The name of the product.</value>
        public string ProductName
        {
            get
            {
                if (m_fanSwitchMgr == null)
                    return REG_SUBKEY_DEFAULT_ROOT_FOLDER;

                return m_fanSwitchMgr.ProductName;
            }
        }

        /// <summary>
        /// Gets the fan count for the chipset
        /// </summary>
        /// <value>The fan counter.</value>
        public int FanCount
        {
            get
            {
                if (m_fanSwitchMgr == null)
                    return 0;

                return m_fanSwitchMgr.FanCount;
            }
        }

        public int TemperatureInputCount
        {
            get
            {
                if (m_fanSwitchMgr == null)
                    return 0;

                return m_fanSwitchMgr.TemperatureInputCount;
            }
        }

        /// <summary>
        /// Gets the health number.
        /// </summary>
        /// <value>The health number.</value>
        public uint HealthNumber
        {
            get
            {
                if (m_fanSwitchMgr == null)
                    return 0;

                return m_fanSwitchMgr.HealthNumber;
            }
        }


        /// <summary>
        /// 取得Fan 內部tachometer的Enable狀態
        /// </summary>
        /// <param name="fanTac1Enable">if set to <c>true</c> [fan tac1 enable].</param>
        /// <param name="fanTac2Enable">if set to <c>true</c> [fan tac2 enable].</param>
        /// <param name="fanTac3Enable">if set to <c>true</c> [fan tac3 enable].</param>
        public void GetFanTachometerEnableStatus(out bool fanTac1Enable, out bool fanTac2Enable, out bool fanTac3Enable)
        {
            // The outputs are cleared first so that callers read false for every tachometer when
            // there is no regulator.
            fanTac1Enable = false;
            fanTac2Enable = false;
            fanTac3Enable = false;

            if (m_fanSwitchMgr == null)
                return;

            m_fanSwitchMgr.GetFanTachometerEnableStatus(out fanTac1Enable, out fanTac2Enable, out fanTac3Enable);
        }        

        /// <summary>
        /// 啟用Fan內部的Tachometer
        /// </summary>
        /// <param name="fanTac1Enable">if set to <c>true</c> [fan tac1 enable].</param>
        /// <param name="fanTac2Enable">if set to <c>true</c> [fan tac2 enable].</param>
        /// <param name="fanTac3Enable">if set to <c>true</c> [fan tac3 enable].</param>
        public void EnableFanTachometerEnableStatus(bool fanTac1Enable, bool fanTac2Enable, bool fanTac3Enable)
        {
            if (m_fanSwitchMgr == null)
                return;

            m_fanSwitchMgr.EnableFanTachometerEnableStatus(fanTac1Enable, fanTac2Enable, fanTac3Enable);
        }

        /// <summary>
        /// 取得外部 Tachometer3 & Tachometer4的狀態
        /// </summary>
        /// <param name="fanTac4Enable">if set to <c>true</c> [fan tac4 enable].</param>
        /// <param name="fanTac5Enable">if set to <c>true</c> [fan tac5 enable].</param>
        public void GetFanTachometer4And5EnableStatus(out bool fanTac4Enable, out bool fanTac5Enable)
        {
            fanTac4Enable = false;
            fanTac5Enable = false;

            if (m_fanSwitchMgr == null)
                return;

            m_fanSwitchMgr.GetFanTachometer4And5EnableStatus(out fanTac4Enable, out fanTac5Enable);
        }

        /// <summary>
        /// 啟用外部Tachometer3 & Tachometer4
        /// </summary>
        /// <param name="fanTac4Enable">if set to <c>true</c> [fan tac4 enable].</param>
        /// <param name="fanTac5Enable">if set to <c>true</c> [fan tac5 enable].</param>
        public void EnableFanTachometer4And5(bool fanTac4Enable, bool fanTac5Enable)
        {
            if (m_fanSwitchMgr == null)
                return;

            m_fanSwitchMgr.EnableFanTachometer4And5(fanTac4Enable, fanTac5Enable);
        }

        /// <summary>
        /// Setup the fan tachometers in secondary system
        /// </summary>
        public void SetupFanTachometers()
        {
            if (m_fanSwitchMgr == null)
                return;

            m_fanSwitchMgr.SetupFanTachometers();
        }

        /// <summary>
        /// 啟用Fan的FSPI2作為Secondary使用
        /// </summary>
        public void EnableFSPI4SecondaryEnvironmentController()
        {
            if (m_fanSwitchMgr == null)
                return;

            m_fanSwitchMgr.EnableFSPI4SecondaryEnvironmentController();
        }

        /// <summary>
        /// 啟用Fan外部的SmartFanControl，Enable or Disable
        /// </summary>
        /// <param name="bEnable">if set to <c>true</c> [b enable].</param>
        public void EnableSmartFanControl4Secondary(bool bEnable)
        {
            if (m_fanSwitchMgr == null)
                return;

            m_fanSwitchMgr.EnableSmartFanControl4Secondary(bEnable);
        }

        /// <summary>
        /// 初始化物件
        /// </summary>
        private void InitObjects(string productName)
        {
            //if it already existed, then return;
            if (m_fanSwitchMgr != null)
                return;

            #region Get cpu platform manufacturer
            
            //get cpu platform, then initializes the object
            string platform;
            
            // If the WMI query fails or finds no processor, platform stays empty and the AMD
            // regulator is used.
            RetrieveProcessorManufacturerByWmi(out platform);

            // Only a case-insensitive match on "GenuineIntel" selects the Intel regulator. Every
            // other manufacturer string falls through to AmdFanSwitchRegulator.
            if (string.Compare(platform, "GenuineIntel", true) == 0)
                m_fanSwitchMgr = new FanSwitchRegulator(productName);
            else
                m_fanSwitchMgr = new AmdFanSwitchRegulator(productName);

            #endregion
        }

        /// <summary>
        /// Retrieve the processor manufacturer by WMI
        /// </summary>
        /// <param name="pManufacturer">the manufacturer</param>
        protected void RetrieveProcessorManufacturerByWmi(out string pManufacturer)
        {
            pManufacturer = string.Empty;

            try
            {
                // Only the first Win32_Processor instance is read. Every socket is taken to have
                // the same vendor.
                System.Management.ManagementClass searcher = new System.Management.ManagementClass("Win32_Processor");

                System.Management.ManagementObjectCollection collection = searcher.GetInstances();

                foreach (System.Management.ManagementObject product in collection)
                {
                    pManufacturer = product.Properties["Manufacturer"].Value.ToString();
                    break;
                }
            }
            catch (Exception ef)
            {
                // Errors are only written to the console. The caller sees them only as an empty
                // manufacturer string.
                Console.WriteLine(ef.Message);
            }
        }
    }
}
