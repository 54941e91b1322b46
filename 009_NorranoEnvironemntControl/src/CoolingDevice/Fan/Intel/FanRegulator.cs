/*
 * Controls fans through an ITE hardware-monitor chip. Construction finds the chip, marks which fan
 * control registers have an enabled tachometer in SmartGuardian mode, and builds
 * m_fanControlTable, which maps each caller-facing fan control index to a chip control number. The
 * protect-value, calibration, fixed-speed, input-selection and display-name methods pass through
 * TranslateIT87FanControlIndex before they read or write that chip control. Sensor reads call
 * Update on the chip before fetching readings, and FanCount is the SmartGuardian control count
 * plus any enabled tachometers 4 and 5.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Norrano.EnvironemntControl.Sensor;
using Norrano.Utilities;
using Norrano.EnvironemntControl.HwMonitor;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan.Intel
{
    /// <summary>
    /// Construction throws NotSupportedException when no chip is found after the retries.
    /// </summary>
    class FanRegulator : FanCooler
    {
        /// <summary>
        /// Has one entry per fan control register; an entry is true only when that register's
        /// tachometer is enabled and its output is in SmartGuardian mode.
        /// </summary>
        protected bool[] m_fanControlMode;
        /// <summary>
        /// Holds the chip control number for each logical fan control index; its length equals
        /// FanControlCount.
        /// </summary>
        protected int[] m_fanControlTable;
          
        //---------------------------------------------
        public FanRegulator()
        {
            this.IsSupported = false;
            this.FanControlCount = 0;
            this.FanCount = 0;
            this.TemperatureCount = 0;
            this.UsingExtendedTemperature = false;
            // GetProtectValue passes this value of 3 on when it expands a single chip config into
            // a collection.
            this.MaxSlopeCount = 3;
            InitObjects();
        }

        //---------------------------------------------
        public override void SetProtectValue(int fanControlIndex, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs)
        {
            try
            {
                SetProtectValue(fanControlIndex, 0, ref smartGuardianFanConfigs);
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------
        public override void SetProtectValue(int fanControlIndex, int slopeIndex, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs)
        {
            int pfc = 0;
            SmartGuardianFanConfig sfgConfig;

            if (slopeIndex >= smartGuardianFanConfigs.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                pfc = TranslateIT87FanControlIndex(fanControlIndex);
                sfgConfig = smartGuardianFanConfigs[slopeIndex];
                this.m_iteMgr.SetFanSmartGuardianConfig(pfc, ref sfgConfig);
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------
        public override void SetProtectValue(int fanControlIndex, bool bCalibrateMode, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs)
        {
            try
            {
                SetProtectValue(fanControlIndex, 0, bCalibrateMode, ref smartGuardianFanConfigs);
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------
        public override void SetProtectValue(int fanControlIndex, int slopeIndex, bool bCalibrateMode, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs)
        {
            int pfc = 0;
            SmartGuardianFanConfig sfgConfig;

            if (slopeIndex >= smartGuardianFanConfigs.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                pfc = TranslateIT87FanControlIndex(fanControlIndex);
                sfgConfig = smartGuardianFanConfigs[slopeIndex];
                this.m_iteMgr.SetFanSmartGuardianConfig(pfc, ref sfgConfig);
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------
        public override void GetProtectValue(int fanControlIndex, ref SmartGuardianFanConfigCollection pSmartGuardianFanConfigs)
        {
            int pfc = 0;

            SmartGuardianFanConfig sfgConfig = new SmartGuardianFanConfig();

            try
            {
                pfc = TranslateIT87FanControlIndex(fanControlIndex);
                this.m_iteMgr.GetFanSmartGuardianConfig(pfc, ref sfgConfig);
                RetrieveProtectValue(ref sfgConfig, this.MaxSlopeCount, ref pSmartGuardianFanConfigs);
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------
        public override void SetProtectValue(int fanControlIndex, ref SmartGuardianFanConfig smartGuardianFanConfig)
        {
            int pfc = 0;

            try
            {
                pfc = TranslateIT87FanControlIndex(fanControlIndex);
                this.m_iteMgr.SetFanSmartGuardianConfig(pfc, ref smartGuardianFanConfig);
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------
        public override void GetProtectValue(int fanControlIndex, ref SmartGuardianFanConfig pSmartGuardianFanConfig)
        {
            byte pfc = 0;

            try
            {
                pfc = (byte)TranslateIT87FanControlIndex(fanControlIndex);
                this.m_iteMgr.GetFanSmartGuardianConfig(pfc, ref pSmartGuardianFanConfig);
            }
            catch
            {
                throw;
            }
        }


        //---------------------------------------------
        public override void GetCpuFanSpeed(out float fanSpeed)
        {
            fanSpeed = 0.0f;

            if (!this.IsSupported) 
            {
                throw new NotSupportedException();
            }

            try
            {
                List<float> tempertureDatas = new List<float>();
                List<float> voltageDatas = null;
                List<float> fanSpeedDatas = new List<float>();

                voltageDatas = new List<float>();
                this.m_iteMgr.Update();
                this.m_iteMgr.GetHardwareMonitorDatas(ref tempertureDatas, ref fanSpeedDatas, ref voltageDatas);

                if ((int)fanSpeedDatas.Count > 0)
                {
                    fanSpeed = (float)fanSpeedDatas[0];
                }
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------
        public override void GetFanSpeed(int fanIndex, out float fanSpeed)
        {
            fanSpeed = 0.0f;

            if (!this.IsSupported)
            {
                throw new NotSupportedException();
            }

            if (fanIndex >= this.m_iteMgr.FanTachometerCount)
            {
                throw new IndexOutOfRangeException();
            }

            try
            {
                List<float> fanSpeedDatas = new List<float>();

                this.m_iteMgr.Update();
                this.m_iteMgr.GetFanHardwareMonitorDatas(ref fanSpeedDatas);

                if (fanIndex < fanSpeedDatas.Count)
                {
                    fanSpeed = (float)fanSpeedDatas[fanIndex];
                }
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------
        public override void GetFanSpeed(int fanIndex, bool bSwitchFanIndex, out float fanSpeed)
        {
            try
            {
                GetFanSpeed(fanIndex, out fanSpeed);
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------
        public override void GetFanDisplayName(int fanIndex, out string pDisplayName)
        {
            int pfc = 0;

            pDisplayName = string.Empty;

            if (!this.IsSupported)
            {
                throw new NotSupportedException();
            }

            pfc = TranslateIT87FanControlIndex(fanIndex);

            if (pfc == 0)
            {
                // get CPU fan name
                pDisplayName = "CPU Fan";
            }
            else
            {
                pDisplayName = String.Format("System Fan {0}", fanIndex);
            }
        }

        //---------------------------------------------
        public override void GetFanControlDisplayName(int fanControlIndex, out string displayName)
        {
            int pfc = 0;

            displayName = string.Empty;

            if (!this.IsSupported)
            {
                throw new NotSupportedException();
            }

            pfc = TranslateIT87FanControlIndex(fanControlIndex);

            if (pfc == 0)
            {
                // get CPU fan name
                displayName = "CPU Fan";
            }
            else
            {
                displayName = String.Format("System Fan {0}", fanControlIndex);
            }
        }

        //---------------------------------------------
        public override void SetCalibrationPwm(int fanControlIndex, byte pwmPercentage)
        {
            byte pfc = 0;
            SmartGuardianFanConfig sgFanConfig = new SmartGuardianFanConfig();
            float maxPwmValue = 0.0f;
            float fanStart = 0.0f;
            float fanFullSpeed = 0.0f;
            float startPwmValue = 0.0f;
            float currentPwmValue = 0.0f;
            float slopeValue = 0.0f;

            pfc = (byte)TranslateIT87FanControlIndex(fanControlIndex);

            try
            {
                maxPwmValue = this.m_iteMgr.MaxPwmValue;

                // Converts the percentage to a raw duty; Math.Floor below drops any fraction
                // before the byte cast.
                startPwmValue = pwmPercentage * (maxPwmValue / 100);

                fanStart = 50.0f;
                fanFullSpeed = 80.0f;
                currentPwmValue = m_iteMgr.MaxPwmValue;
                slopeValue = (currentPwmValue - startPwmValue) / (fanFullSpeed - fanStart);

                sgFanConfig.TemperatureLimitValueOfFanOff = (byte)0;
                sgFanConfig.TemperatureLimitValueOfFanStart = (byte)fanStart;
                sgFanConfig.TemperatureLimitValueOfFanFullSpeed = (byte)fanFullSpeed;
                sgFanConfig.StartPWM = (byte)Math.Floor(startPwmValue);
                sgFanConfig.Slope = slopeValue;
                sgFanConfig.DeltaTemperature = 3;

                // not mutli-slope support
                sgFanConfig.TargetZoneBoundary = 0;

                this.m_iteMgr.SetFanSmartGuardianConfig(pfc, ref sgFanConfig);
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------
        public override void ResetCalibrationPwm()
        {
        }

        //---------------------------------------------
        public override void SetFanSpeedFixedMode(int fanControlIndex, byte pwmPercentage)
        {
            byte pfc = 0;
            SmartGuardianFanConfig sgFanConfig = new SmartGuardianFanConfig();
            float maxPwmValue = 0.0f;
            float fanStart = 0.0f;
            float fanFullSpeed = 0.0f;
            float startPwmValue = 0.0f;
            float currentPwmValue = 0.0f;
            float slopeValue = 0.0f;

            pfc = (byte)TranslateIT87FanControlIndex(fanControlIndex);

            try
            {
                // fan speed fixed mode
                maxPwmValue = this.m_iteMgr.MaxPwmValue;

                startPwmValue = pwmPercentage * (maxPwmValue / 100);

                fanStart = 70.0f;
                fanFullSpeed = 71.0f;
                currentPwmValue = m_iteMgr.MaxPwmValue;
                slopeValue = (currentPwmValue - startPwmValue) / (fanFullSpeed - fanStart);

                sgFanConfig.TemperatureLimitValueOfFanOff = (byte)0;
                sgFanConfig.TemperatureLimitValueOfFanStart = (byte)fanStart;
                sgFanConfig.TemperatureLimitValueOfFanFullSpeed = (byte)fanFullSpeed;
                sgFanConfig.StartPWM = (byte)Math.Floor(startPwmValue);
                sgFanConfig.Slope = (slopeValue) == 0.0f ? 0 : 1;
                sgFanConfig.DeltaTemperature = 3;

                // not mutli-slope support
                sgFanConfig.TargetZoneBoundary = 0;

                this.m_iteMgr.SetFanSmartGuardianConfig(pfc, ref sgFanConfig);
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------
        public override bool IsRequireSoftwareMonitor(int fanControlIndex)
        {
            return true;
        }

        //---------------------------------------------
        public override void GetTemperature(int temperatureIndex, out float targetTemperature)
        {
            List<float> temertureDatas = new List<float>();
            targetTemperature = 0.0f;

            if (!this.IsSupported)
            {
                throw new NotSupportedException();
            }

            if (temperatureIndex >= this.m_iteMgr.TemperatureCount)
            {
                throw new IndexOutOfRangeException();
            }

            try
            {
                this.m_iteMgr.Update();
                this.m_iteMgr.GetTemperatureHardwareMonitorDatas(ref temertureDatas);

                if (temperatureIndex < temertureDatas.Count)
                {
                    targetTemperature = (float)temertureDatas[temperatureIndex];
                }
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------
        public override void GetTemperatureInputSelection(int fanControlIndex, ref FanTemperatureInput pTemperatureInputSelection)
        {
            int pfc = 0;
            SmartGuardianFanConfig sfgConfig = new SmartGuardianFanConfig();

            try
            {
                pfc = TranslateIT87FanControlIndex(fanControlIndex);
                this.m_iteMgr.GetTemperatureInputSelection(pfc, ref pTemperatureInputSelection);
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------
        public override void GetTemperatureDisplayName(int temperatureIndex, out string pDisplayName)
        {
            if (temperatureIndex == 2)
            {
                pDisplayName = "CPU";
            }
            else if (temperatureIndex == 1)
            {
                pDisplayName = "PCH";
            }
            else
            {
                pDisplayName = "SYSTEM";
            }
        }

        //---------------------------------------------
        public override void GetHardwareMonitorDatas(ref List<Single> pTemperatureDatas, ref List<Single> pFanSpeedDatas)
        {
            if (pTemperatureDatas.Count > 0)
            {
                pTemperatureDatas.Clear();
            }

            try
            {
                if (pTemperatureDatas.Count > 0)
                {
                    pTemperatureDatas.Clear();
                }

                this.m_iteMgr.Update();
                this.m_iteMgr.GetTemperatureHardwareMonitorDatas(ref pTemperatureDatas);
            }
            catch
            {
            }

            try
            {
                if (pFanSpeedDatas.Count > 0)
                {
                    pFanSpeedDatas.Clear();
                }

                this.m_iteMgr.Update();
                this.m_iteMgr.GetFanHardwareMonitorDatas(ref pFanSpeedDatas);
            }
            catch
            {
            }
        }

        //---------------------------------------------
        protected virtual void InitObjects()
        {
            int fcc = 0;

            try
            {
                IT87XXFinder itFinder = new IT87XXFinder();

                // get device , when fail try it 6 times
                for (int i = 0; i < 6; i++)
                {
                    itFinder.Find(true, out this.m_iteMgr);

                    if (this.m_iteMgr != null)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(VAL_MAX_IT87XXFINDER_RETRY_WAITTIME);
                }

                if (this.m_iteMgr == null)
                {
                    throw new NotSupportedException();
                }
                else
                {
                    this.m_fanControlMode = new bool[this.m_iteMgr.FanControlRegisterCount];
                }

                // A register counts as a fan control only when its tachometer is enabled and its
                // output mode is SmartGuardian; a register with a disabled tachometer keeps the
                // default false.
                for (byte i = 0; i < this.m_iteMgr.FanControlRegisterCount; i++)
                {
                    FanControlOutputModeSelection fppm = FanControlOutputModeSelection.OnOffMode;
                    bool ft = false;

                    this.m_iteMgr.GetFanTachometerEnableStatus(i, out ft);

                    if (ft == true)
                    {
                        this.m_iteMgr.GetFanControlOutputModeSelection(i, out fppm);

                        if (fppm == FanControlOutputModeSelection.SmartGuardianMode)
                        {
                            this.m_fanControlMode[i] = true;
                            fcc++;
                        }
                        else
                        {
                            this.m_fanControlMode[i] = false;
                        }
                    }
                }

                this.IsSupported = true;
                this.MaxPwmValue = this.m_iteMgr.MaxPwmValue;

                int temperatureInputCount = 0;

                // Prefers the number of distinct temperature inputs feeding the SmartGuardian
                // controls, and falls back to the chip's own TemperatureCount when that number is
                // 0.
                RetrieveTemperatureCount(ref this.m_fanControlMode, out temperatureInputCount);
                this.TemperatureCount = (temperatureInputCount > 0) ? temperatureInputCount : this.m_iteMgr.TemperatureCount;

                // The table length, FanControlCount and the starting FanCount all equal the
                // SmartGuardian control count; when that count is 0, the table builder throws
                // ArgumentException and construction fails.
                this.m_fanControlTable = new int[fcc];
                this.FanControlCount = fcc;
                this.FanCount = fcc;

                bool fanTac4Enable = false;
                bool fanTac5Enable = false;
                // Tachometers 4 and 5 have no entry in the table, but each adds one to FanCount
                // when enabled; for example, two SmartGuardian controls plus tachometer 4 give
                // FanCount 3 and FanControlCount 2.
                this.m_iteMgr.GetFanTachometer4And5EnableStatus(out fanTac4Enable, out fanTac5Enable);

                if (fanTac4Enable)
                {
                    this.FanCount += 1;
                }

                if (fanTac5Enable)
                {
                    this.FanCount += 1;
                }

                CreateIT87FanControlTable(ref this.m_fanControlMode, ref this.m_fanControlTable);
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------
        protected virtual void CreateIT87FanControlTable(ref bool[] fanControlMode, ref int[] fanControlTable)
        {
            int pfc = 0;
            int table_right = 0;

            if (fanControlMode.Count() == 0)
            {
                throw new ArgumentException();
            }

            if (fanControlTable.Count() == 0)
            {
                throw new ArgumentException();
            }

            pfc = 3;
            table_right = 0;

            for (int i = 0; i < pfc; i++)
            {

                if (fanControlMode[i] == false)
                {
                    if (i == 0)
                    {
                        fanControlTable[table_right] = 2;
                        table_right++;
                    }
                }
                else
                {
                    fanControlTable[table_right] = i;
                    table_right++;

                    if (table_right >= fanControlTable.Count())
                    {
                        break;
                    }
                }
            }
        }

        //---------------------------------------------
        protected virtual int TranslateIT87FanControlIndex(int fanControlIndex)
        {
            int pfc = 0;

            if (fanControlIndex >= this.FanControlCount)
            {
                throw new IndexOutOfRangeException();
            }

            if (fanControlIndex >= m_fanControlTable.Count())
            {
                throw new IndexOutOfRangeException();
            }

            pfc = m_fanControlTable[fanControlIndex];

            return pfc;
        }

        //---------------------------------------------
        void RetrieveTemperatureCount(ref bool[] fanControlMode, out int pTemperatureCount)
        {
            int fccCount = 0;
            IEnumerable<FanTemperatureInput> uniqueInputList = null;
            pTemperatureCount = 0;

            fccCount = fanControlMode.Count();

            if (fccCount == 0)
            {
                return;
            }

            if (m_iteMgr == null)
            {
                return;
            }

            List<FanTemperatureInput> temperatureInputSourceList = new List<FanTemperatureInput>();

            for (int i = 0; i < fccCount; i++)
            {
                if (fanControlMode[i] == true)
                {
                    FanTemperatureInput temperatureInputSource = FanTemperatureInput.Unknown;
                    m_iteMgr.GetTemperatureInputSelection(i, ref temperatureInputSource);

                    if (temperatureInputSource != FanTemperatureInput.Unknown)
                    {
                        temperatureInputSourceList.Add(temperatureInputSource);
                    }
                }
            }

            if (temperatureInputSourceList.Count == 0)
            {
                return;
            }

            uniqueInputList = temperatureInputSourceList.Distinct<FanTemperatureInput>();
            pTemperatureCount = uniqueInputList.Count();
        }
    }
}
