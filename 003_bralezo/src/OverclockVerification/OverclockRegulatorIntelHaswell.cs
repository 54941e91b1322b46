/*
 * Raises saved voltage settings on an Intel Haswell platform when the saved frequency or
 * core-ratio settings call for it. AnalyzeConfig runs the base-clock check first and the
 * core-ratio check second, and both change entries of the voltage list in place. The base-clock
 * check lifts the DRAM voltage entry to a floor if the ICC manager flags the saved BCLK or the
 * registry holds a Quick Boost level. The core-ratio check fills a zero CPU Vcore entry if the
 * saved one-core ratio is above the easy-setup table default. It skips this on Z87-series boards.
 */
using System;
using System.Collections.Generic;

using bralezo;
using bralezo.DataStructure;
using bralezo.CPU;
using bralezo.Mainboard;
using bralezo.OverclockVerification;
using bralezo.QuickBoost;
using Microsoft.Win32;
using Norrano.EnvironemntControl.Mainboard;
using Motherboard = bralezo.Mainboard.Motherboard;
using Norrano.WinRegistry;



namespace bralezo.OverclockVerification
{
    internal class OverclockRegulatorIntelHaswell : OverclockRegulatorBase
    {
        #region Defines

        /// <summary>
        /// These application IDs are matched against ApplicationId to pick single entries out of
        /// the lists. The registry subkey and value name locate the stored Quick Boost level.
        /// </summary>
        const UInt32 APPID_CPU_BCLK = 1;
        const UInt32 APPID_CPUVCORE = 0x1100;
        const UInt32 APPID_DRAM_VOLTAGE_AB = 15;
        const String REG_SUBKEY_EASYTUNE = @"SOFTWARE\NORRANO\EasyTune";
        const String REG_QB_CURRENT_LEVEL = "QBCurrentLevel";

        #endregion

        #region Members

        /// <summary>
        /// Set once by InitObjects and never replaced, so every check uses the same ICC manager.
        /// </summary>
        IntelIccHaswell m_iccMgr;
        /// <summary>
        /// Filled at construction. Its Precision turns stored integer BCLK values into
        /// floating-point clocks.
        /// </summary>
        IXTELIO_ICC_BASE_CLOCK_RANGES m_iccclkRanges;

        #endregion

        #region Methods

        public OverclockRegulatorIntelHaswell()
        {
            InitObjects(null);
        }

        public OverclockRegulatorIntelHaswell(IntelIccHaswell oIccManager)
        {
            InitObjects(oIccManager);
        }

        public override void AnalyzeConfig(
            ref List<SaveTunningConfigData> pVoltageConfigDatas,
            ref List<SaveTunningConfigData> pCoreConfigDatas,
            ref List<SaveTunningConfigData> pFrequencyConfigDatas,
            ref List<SaveTunningConfigData> pGraphicConfigDatas)
        {
            // An exception from the base-clock check stops the method before the core-ratio check
            // runs. The catch rethrows it unchanged.
            try
            {
                VerifyBclkFrequency(ref pFrequencyConfigDatas, ref pVoltageConfigDatas);
                VerifyCoreRatio(ref pCoreConfigDatas, ref pVoltageConfigDatas);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Private Methods

        #region Init

        private void InitObjects(IntelIccHaswell oIccManager)
        {
            float v_fltOriginBclk = 0.0f;

            if (oIccManager != null)
            {
                m_iccMgr = oIccManager;
            }
            else
            {
                m_iccMgr = new IntelIccHaswell();
            }

            // Only the clock ranges are kept. The current base clock read here is discarded.
            m_iccMgr.GetCurrentBaseClock(out v_fltOriginBclk, out m_iccclkRanges);
        }

        #endregion

        #region Analyze Configs

        private void VerifyBclkFrequency(ref List<SaveTunningConfigData> pFrequencyConfigDatas, ref List<SaveTunningConfigData> pVoltageConfigDatas)
        {
            bool v_blnChanged = false;

            // An empty list on either side leaves everything unchanged. Only the first element of
            // each list is type-checked, and a wrong type throws ArgumentException.
            if (pFrequencyConfigDatas.Count == 0)
            {
                return;
            }
            if (pVoltageConfigDatas.Count == 0)
            {
                return;
            }

            if (pFrequencyConfigDatas[0].Type != TunningConfigDataType.OC_Frequency)
            {
                throw new ArgumentException();
            }
            if (pVoltageConfigDatas[0].Type != TunningConfigDataType.OC_Voltage)
            {
                throw new ArgumentException();
            }

            v_blnChanged = CheckRequireIncreaseDdrVoltage(ref pFrequencyConfigDatas);
            if (false == v_blnChanged)
            {
                return;
            }

            // Only the first DRAM voltage entry is looked at. Because the element is changed
            // through the loop variable, the edit lands in the caller's list. A value already at
            // or above the floor is kept.
            foreach (var pConfigData in pVoltageConfigDatas)
            {
                if (pConfigData.ApplicationId == APPID_DRAM_VOLTAGE_AB)
                {
                    if (pConfigData.CurrentValue < 160000)
                    {
                        pConfigData.CurrentValue = 160000;  // AB Modifed to 1.6v
                    }
                    break;
                }
            }
        }

        private void VerifyCoreRatio(ref List<SaveTunningConfigData> pCoreConfigDatas, ref List<SaveTunningConfigData> pVoltageConfigDatas)
        {
            SeriesChipsets v_chipsetIndex = SeriesChipsets.Unknow;
            Boolean v_blnIncreaseVIDVoltage = false;

            // Z87-series boards return here, before any list is read.
            Motherboard.GetSeriesChipsets(ref v_chipsetIndex);
            if (SeriesChipsets.Intel_Z87Series == v_chipsetIndex)
            {
                // 1150 系列主板不用处理
                return;
            }

            if (pCoreConfigDatas.Count == 0)
            {
                return;
            }

            // The first core entry is taken as the one-core ratio. No type check is made on it.
            v_blnIncreaseVIDVoltage = CheckCoreOneRatioOverDefaultValue(pCoreConfigDatas[0].CurrentValue);
            if (false == v_blnIncreaseVIDVoltage)
            {
                return;
            }

            foreach (var pConfigData in pVoltageConfigDatas)
            {
                if (pConfigData.ApplicationId == APPID_CPUVCORE)
                {
                    // Only an entry left at zero gets the fixed VID. Any nonzero Vcore the user
                    // saved is kept.
                    if (pConfigData.CurrentValue == 0)
                    {
                        pConfigData.CurrentValue = 1229;  // AA Modifed VID: 1.229v
                    }
                    break;
                }
            }
        }

        /*
        Logic: 调频方面
        条件：只适用于1150平台
        1. 首先判断是否调BCLK，调了BCLK。
        2. DRAM Voltage(CPU参数表 ApplicationID=15)保存值小于1.6，将值更新为1.6。
        */
        public Boolean CheckRequireIncreaseDdrVoltage(ref List<SaveTunningConfigData> pFrequencyConfigDatas)
        {
            Boolean v_blnResult = false;
            float v_originBclk = 0.0f;
            uint v_dwValue = 0;
            QUICK_BOOST_LEVEL v_qbCurrentLev = QUICK_BOOST_LEVEL.Unknow;

            if (null == m_iccMgr)
            {
                // 只有1150平台相关操作
                return v_blnResult;
            }

            // Only the first BCLK entry counts. For example, a CurrentValue of 10000 with
            // Precision 2 gives 100.0. With no BCLK entry, the result depends only on the registry
            // check below.
            foreach (var pConfigData in pFrequencyConfigDatas)
            {
                if (pConfigData.ApplicationId == APPID_CPU_BCLK)
                {
                    v_originBclk = (float)(pConfigData.CurrentValue / System.Math.Pow(10, m_iccclkRanges.Precision));

                    v_blnResult = m_iccMgr.IsRequireIncreaseDdrVoltage(v_originBclk);
                    break;
                }
            }

            // 使用 QB 调频全部要增加电压
            if (false == v_blnResult)
            {
                // Reached whenever the BCLK check did not already decide. A stored level of One,
                // Two or Three forces the increase. Any other value leaves the result false.
                RegistryKeyHandle keyHandle = new RegistryKeyHandle();
                keyHandle.ReadDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE,
                    REG_QB_CURRENT_LEVEL, out v_dwValue);
                v_qbCurrentLev = (QUICK_BOOST_LEVEL)v_dwValue;
                if (v_qbCurrentLev == QUICK_BOOST_LEVEL.One
                    || v_qbCurrentLev == QUICK_BOOST_LEVEL.Two
                    || v_qbCurrentLev == QUICK_BOOST_LEVEL.Three)
                {
                    v_blnResult = true;
                }
            }

            return v_blnResult;
        }

        /// <summary>
        /// Compares strictly. With a table default of 39, a target of 40 returns true and 39
        /// returns false.
        /// </summary>
        private Boolean CheckCoreOneRatioOverDefaultValue(uint target1CRatio)
        {
            Boolean v_blnResult = false;

            EasySetupTable easySetupDataTable = new EasySetupTable();
            List<bralezo.DataStructure.TunningConfigData> v_lstConfigDatas = new List<bralezo.DataStructure.TunningConfigData>();

            try
            {
                easySetupDataTable.GetData(
                    EASY_SETUP_CONTROL_TYPE.TurboRatio,
                    ref v_lstConfigDatas);
                // An empty table, or any exception while reading it, gives false, so no Vcore
                // change follows.
                if (v_lstConfigDatas.Count == 0)
                {
                    return v_blnResult;
                }

                v_blnResult = (target1CRatio > v_lstConfigDatas[0].DefaultValue);
            }
            catch (Exception)
            {
                //由于PE不存在这个表，所以可以忽略所有异常
            }

            return v_blnResult;
        }

        #endregion

        #endregion

        #endregion
    }
}
