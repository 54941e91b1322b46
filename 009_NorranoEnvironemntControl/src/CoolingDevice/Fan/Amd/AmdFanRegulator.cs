/*
 * Drives fan and temperature control for one motherboard group through the chip manager in
 * m_iteMgr. The constructor resolves the group id, detecting it when none is given, and rejects
 * unsupported groups. It then finds the chip manager with retries, builds the tables that map
 * caller-facing fan-control, tachometer and temperature indices to the chip's own indices, and
 * finally fixes the fan counts for the group. Public calls check the caller's virtual index,
 * translate it through these tables, and then read or write SmartGuardian configs or sensor
 * readings on the manager. Reading methods call Update first so that values are current.
 * Fixed-speed and calibration modes are both written as SmartGuardian curves. Every method assumes
 * the constructor finished, because the tables, counts and m_iteMgr are set only there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrano.EnvironemntControl.Sensor;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan.Amd
{
    internal class AmdFanRegulator : FanCooler
    {
        /// <summary>
        /// Passing MHID_Unknown makes the other constructor detect the group from the motherboard
        /// rather than take it from the caller.
        /// </summary>
        public AmdFanRegulator() : this(AmdMotherboardHealthIdentification.MHID_Unknown)
        { }
        public AmdFanRegulator(AmdMotherboardHealthIdentification healthid)
        {
            // h is the group id actually used. It is detected when the caller passes MHID_Unknown
            // and taken from the caller otherwise. If detection yields an unsupported id,
            // InitObjects throws and construction fails.
            AmdMotherboardHealthIdentification h = AmdMotherboardHealthIdentification.MHID_Unknown;

            if (AmdMotherboardHealthIdentification.MHID_Unknown == healthid)
            {
                // On a freshly built object this field is still null, so the identifier is created
                // here. InitObjects then reuses it for the support check.
                if (null == this.m_mbHealthIdentifier)
                    this.m_mbHealthIdentifier = new AmdMotherboardHealthIdentifier();
                m_mbHealthIdentifier.GetGroupNumber(out h);
            }
            else
                h = healthid;


            // These counters are zeroed before InitObjects runs because InitFanObjects adds the
            // tachometer count to FanCount rather than assigning it.
            this.IsSupported = false;
            this.FanControlCount = 0;
            this.FanCount = 0;

            this.TemperatureCount = 0;
            this.UsingExtendedTemperature = false;
            // MaxSlopeCount is passed to RetrieveProtectValue as the number of slopes to expand
            // when a config is read back into a collection.
            this.MaxSlopeCount = 3;


            // HealthNumber stays MHID_Unknown until InitObjects has checked the group. If that
            // check throws, no object is produced.
            this.HealthNumber = AmdMotherboardHealthIdentification.MHID_Unknown;
            InitObjects(h);
        }

        #region Public Property>Implement of FanCooler
        /// <summary>
        /// HealthNumber holds the group id that InitObjects accepted. The display-name methods use
        /// it to choose a naming scheme.
        /// </summary>
        public  AmdMotherboardHealthIdentification HealthNumber
        {
            get;
            protected set;
        }
        #endregion

        #region Public method>Implement of FanCooler

        /// <summary>
        /// Uses slope entry 0 of the collection.
        /// </summary>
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
            return;
        }

        /// <summary>
        /// fanControlIndex is a virtual index and only its upper bound is checked here. The
        /// collection must be non-empty and slopeIndex must fall inside it. The chosen entry is
        /// then written to the translated physical control.
        /// </summary>
        public override void SetProtectValue(int fanControlIndex, int slopeIndex, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs)
        {
            int t = 0;
            if (fanControlIndex >= FanControlCount)
                throw new ArgumentOutOfRangeException();

            if (smartGuardianFanConfigs.Count == 0)
                throw new ArgumentOutOfRangeException();

            if (slopeIndex >= smartGuardianFanConfigs.Count)
                throw new ArgumentOutOfRangeException();

            try
            {
                // t is the chip's physical control index. WriteProtectValue2it8620 expects an
                // index that has already been translated.
                t = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);

                //truely action
                this.WriteProtectValue2it8620(t, slopeIndex, ref smartGuardianFanConfigs);
            }
            catch
            {
                throw;
            }
            return;
        }


        /// <summary>
        /// Uses slope entry 0 and forwards the calibration flag.
        /// </summary>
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

            return;
        }

        /// <summary>
        /// bCalibrateMode does not change what gets written. Unlike the non-calibration overload,
        /// this one does not check the collection size, so a bad slopeIndex is only rejected by the
        /// collection's indexer inside WriteProtectValue2it8620.
        /// </summary>
        public override void SetProtectValue(int fanControlIndex, int slopeIndex, bool bCalibrateMode, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs)
        {
            int t = 0;
            if (fanControlIndex >= FanControlCount)
                throw new ArgumentOutOfRangeException();

            try
            {
                t = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);

                //truely action
                this.WriteProtectValue2it8620(t, slopeIndex, ref smartGuardianFanConfigs);
            }
            catch
            {
                throw;
            }

            return;
        }

        /// <summary>
        /// Reads the chip's current SmartGuardian config for the translated control and expands it
        /// into the caller's collection through RetrieveProtectValue, using MaxSlopeCount slopes.
        /// </summary>
        public override void GetProtectValue(int fanControlIndex, ref SmartGuardianFanConfigCollection pSmartGuardianFanConfigs)
        {
            int t = 0;
            bool bUseExtendedTemperature = false;
            SmartGuardianFanConfig smartGuardianFanConfig = new SmartGuardianFanConfig();


            if (fanControlIndex >= FanControlCount)
                throw new ArgumentOutOfRangeException();

            try
            {
                t = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);

                #region Getting config of key
                bUseExtendedTemperature = false;
                m_iteMgr.GetFanSmartGuardianConfig(t, ref smartGuardianFanConfig);
                // The flag is set just before the test, so the expansion runs after every
                // successful read.
                bUseExtendedTemperature = true;                
                if (bUseExtendedTemperature)
                {
                    this.RetrieveProtectValue(ref smartGuardianFanConfig, MaxSlopeCount, ref pSmartGuardianFanConfigs);
                }
                #endregion
            }
            catch
            {
                throw;
            }
            return;
        }
     
        /// <summary>
        /// Writes a single config to the translated control. WriteProtectValue2it8620 may first
        /// convert it for extended temperature.
        /// </summary>
        public override void SetProtectValue(int fanControlIndex, ref SmartGuardianFanConfig smartGuardianFanConfig)
        {
            int t = 0;
            if (fanControlIndex >= FanControlCount)
                throw new ArgumentOutOfRangeException();
            try
            {
                t = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);

                //truely action
                this.WriteProtectValue2it8620(t, ref smartGuardianFanConfig);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This method retrieves a fan protect value.
        /// </summary>
        /// <param name="fanControlIndex">[Input/dim=0-based]</param>
        /// <param name="pSmartGuardianFanConfig">[Output/dim=1]</param>
        public override void GetProtectValue(int fanControlIndex, ref SmartGuardianFanConfig pSmartGuardianFanConfig)
        {
            int physical_fanctlidx = 0;
            SmartGuardianFanConfig smartGuardianFanConfig = null;
            if (fanControlIndex >= FanControlCount) throw new ArgumentOutOfRangeException();


            // The caller's object must be non-null, because it is updated field by field rather
            // than replaced. Zeroing it first means the caller sees all-zero fields if the manager
            // hands back no config.
            pSmartGuardianFanConfig.DeltaTemperature = 0;
            pSmartGuardianFanConfig.FanSpeed = 0;
            pSmartGuardianFanConfig.Slope = 0;
            pSmartGuardianFanConfig.StartPWM = 0;
            pSmartGuardianFanConfig.TargetZoneBoundary = 0;
            pSmartGuardianFanConfig.TemperatureLimitValueOfFanFullSpeed = 0;
            pSmartGuardianFanConfig.TemperatureLimitValueOfFanOff = 0;
            pSmartGuardianFanConfig.TemperatureLimitValueOfFanStart = 0;

            try
            {
                physical_fanctlidx = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);


                // A fresh instance is used so the manager fills a private copy. Only afterwards
                // are its values copied into the caller's object.
                smartGuardianFanConfig = new SmartGuardianFanConfig();
                m_iteMgr.GetFanSmartGuardianConfig(physical_fanctlidx, ref smartGuardianFanConfig);
                if (null == smartGuardianFanConfig) return;
                pSmartGuardianFanConfig.DeltaTemperature = smartGuardianFanConfig.DeltaTemperature;
                pSmartGuardianFanConfig.FanSpeed = smartGuardianFanConfig.FanSpeed;
                pSmartGuardianFanConfig.Slope = smartGuardianFanConfig.Slope;
                pSmartGuardianFanConfig.StartPWM = smartGuardianFanConfig.StartPWM;
                pSmartGuardianFanConfig.TargetZoneBoundary = smartGuardianFanConfig.TargetZoneBoundary;
                pSmartGuardianFanConfig.TemperatureLimitValueOfFanFullSpeed = smartGuardianFanConfig.TemperatureLimitValueOfFanFullSpeed;
                pSmartGuardianFanConfig.TemperatureLimitValueOfFanOff = smartGuardianFanConfig.TemperatureLimitValueOfFanOff;
                pSmartGuardianFanConfig.TemperatureLimitValueOfFanStart = smartGuardianFanConfig.TemperatureLimitValueOfFanStart;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Reports 0 without reading the hardware.
        /// </summary>
        public override void GetCpuFanSpeed(out float fanSpeed)
        {            
            try
            {
                fanSpeed = 0.0f;
            }
            catch
            {
                throw;
            }
            return;
        }

        /// <summary>
        /// Update refreshes the manager before the readings are copied. fanIndex is mapped through
        /// the tachometer table. For example, on MHID_B002 with fan 1 in manual mode and fan 3 in
        /// SmartGuardian mode, virtual 0 maps to physical 2, so the value is fanSpeeds[2]. A
        /// physical index beyond the returned readings leaves the result at 0.
        /// </summary>
        public override void GetFanSpeed(int fanIndex, out float fanSpeed)
        {
            int physical_fanTachIdx = 0;

            try
            {
                fanSpeed = 0.0f;

                List<float> fanSpeeds = new List<float>();

                m_iteMgr.Update();
                m_iteMgr.GetFanHardwareMonitorDatas(ref fanSpeeds);

                physical_fanTachIdx = this.m_virtual2PhysicalFanTachometerTable.Virtual2PhysicalIndex(fanIndex);
                if (physical_fanTachIdx < fanSpeeds.Count)
                {
                    fanSpeed = fanSpeeds[physical_fanTachIdx];
                }
            }
            catch
            {
                throw;
            }

            return;
        }

        /// <summary>
        /// bSwitchFanIndex has no effect, so the result is the same as the two-argument overload.
        /// </summary>
        public override void GetFanSpeed(int fanIndex, bool bSwitchFanIndex, out float fanSpeed)
        {
            this.GetFanSpeed(fanIndex, out fanSpeed);
        }

        /// <summary>
        /// This method retrieves a hardware fan's display name.
        /// </summary>
        /// <param name="fanIndex">[Input/dim=0-based]</param>
        /// <param name="pDisplayName">[Output]</param>
        public override void GetFanDisplayName(int fanIndex, out string pDisplayName)
        {
            // fanIndex is not bounds-checked here, so any index gets a name. For example, index 2
            // yields "System Fan 2" for every known group.
            pDisplayName = string.Empty;
            if (!IsSupported) throw new NotSupportedException();
            
            this.RetrieveFanDisplayName(this.HealthNumber, fanIndex, out pDisplayName);
        }

        /// <summary>
        /// This method retrieves a fan control's display name.
        /// </summary>
        /// <param name="fanControlIndex">[Input/dim=0-based]</param>
        /// <param name="pDisplayName">[Output]</param>
        public override void GetFanControlDisplayName(int fanControlIndex, out string pDisplayName)
        {
            pDisplayName = string.Empty;
            if (!IsSupported) throw new NotSupportedException();
            if (fanControlIndex >= FanControlCount) throw new ArgumentOutOfRangeException();

            // The name depends on both the group and the index. Groups outside the three listed
            // ones get an empty string.
            this.RetrieveFanControlDisplayName(this.HealthNumber, fanControlIndex, out pDisplayName);
            return;
        }

        /// <summary>
        /// Builds a curve that starts at 50 °C with the requested duty and reaches full PWM at 80
        /// °C. For example, with a MaxPwmValue of 255 and 40%, startPWM is 102 and the slope is
        /// (255 - 102) / 30 = 5.1 per degree.
        /// </summary>
        public override void SetCalibrationPwm(int fanControlIndex, byte pwmPercentage)
        {
            int sourceFanCtlIdx = 0;
            SmartGuardianFanConfig sgfc = new SmartGuardianFanConfig();

            try
            {
                float PWMMax = 0;
                PWMMax = m_iteMgr.MaxPwmValue;

               // Scales a 0–100 percentage to the chip's PWM range, so 100 maps to MaxPwmValue.
               float startPWM= (float)pwmPercentage * (PWMMax / 100f);

                float aprStart = 50.0f, aprEnd = 80.0f;
               float  aprPWMStart = m_iteMgr.MaxPwmValue, aprPWMEnd = startPWM;
             float   slope = (aprPWMStart - aprPWMEnd) / (aprEnd - aprStart);

                sgfc.TemperatureLimitValueOfFanOff = 0;
                sgfc.TemperatureLimitValueOfFanStart = (byte)(aprStart);
                sgfc.TemperatureLimitValueOfFanFullSpeed = (byte)(aprEnd);
                // Math.Floor truncates the value before the byte cast. For example, 33% of 255 is
                // 84.15, which is stored as 84.
                sgfc.StartPWM =(byte) Math.Floor(startPWM);
                sgfc.Slope = slope;
                // DeltaTemperature 3 and TargetZoneBoundary 0 are fixed for this curve.
                sgfc.DeltaTemperature = 3;
                sgfc.TargetZoneBoundary = 0;
                sourceFanCtlIdx = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                m_iteMgr.SetFanSmartGuardianConfig(sourceFanCtlIdx, ref sgfc);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Does nothing. A calibration curve already written stays in the chip until another config
        /// replaces it.
        /// </summary>
        public override void ResetCalibrationPwm()
        {
        }

        /// <summary>
        /// Sets up a near-constant duty by squeezing the curve into a one-degree span from 70 °C to
        /// 71 °C, starting at the requested PWM.
        /// </summary>
        public override void SetFanSpeedFixedMode(int fanControlIndex, byte pwmPercentage)
        {
            int sourceFanCtlIdx = 0;
            SmartGuardianFanConfig sgfc = new SmartGuardianFanConfig();

            try
            {
                float PWMMax = 0;
                PWMMax = m_iteMgr.MaxPwmValue;

                float startPWM = (float)pwmPercentage * (PWMMax / 100f);

                float aprStart = 70.0f, aprEnd = 71.0f;
                float aprPWMStart = m_iteMgr.MaxPwmValue, aprPWMEnd = startPWM;
                // Because the span is one degree, the computed slope equals MaxPwmValue minus
                // startPWM.
                float slope = (aprPWMStart - aprPWMEnd) / (aprEnd - aprStart);

                sgfc.TemperatureLimitValueOfFanOff = 0;
                sgfc.TemperatureLimitValueOfFanStart = (byte)(aprStart);
                sgfc.TemperatureLimitValueOfFanFullSpeed = (byte)(aprEnd);
                sgfc.StartPWM = (byte)Math.Floor(startPWM);
                // The stored slope is 0 only when the start already equals full PWM, and 1
                // otherwise. For example, with a maximum of 255, 100% gives startPWM 255 and slope
                // 0. 60% gives startPWM 153 and a computed slope of 102, which is stored as 1.
                sgfc.Slope = (slope == 0) ? 0 : 1;
                sgfc.DeltaTemperature = 3;
                sgfc.TargetZoneBoundary = 0;
                sourceFanCtlIdx = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                m_iteMgr.SetFanSmartGuardianConfig(sourceFanCtlIdx, ref sgfc);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true for any index.
        /// </summary>
        public override bool IsRequireSoftwareMonitor(int fanControlIndex)
        {
            return true;
        }

        /// <summary>
        /// The bound comes from the manager's TemperatureCount, not the input table, and the index
        /// is used without mapping into the raw reading list. An index past the returned readings
        /// leaves the result at 0.
        /// </summary>
        public override void GetTemperature(int temperatureIndex, out float targetTemperature)
        {
            targetTemperature = 0.0f;
            if (!IsSupported) throw new NotSupportedException();
            if (temperatureIndex >= m_iteMgr.TemperatureCount) throw new IndexOutOfRangeException();

            List<float> temperatures = new List<float>();
            try
            {
                m_iteMgr.Update();
                m_iteMgr.GetTemperatureHardwareMonitorDatas(ref temperatures);
                if (temperatureIndex < temperatures.Count)
                {
                    targetTemperature = temperatures[temperatureIndex];
                }

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// When TemperatureCount is 2, the answer comes from the index alone: 0 gives CPU and any
        /// other index gives SYSTEM, with no chip read. Otherwise the chip is asked for the
        /// translated control. With the input table this class builds, TemperatureCount is 3, so
        /// the chip branch is taken.
        /// </summary>
        public override void GetTemperatureInputSelection(int fanControlIndex, ref FanTemperatureInput pTemperatureInputSelection)
        {
            int physical_fanctlidx = 0;

            pTemperatureInputSelection = FanTemperatureInput.Unknown;
            if (!IsSupported) throw new NotSupportedException();
            if (fanControlIndex >= FanControlCount) throw new ArgumentOutOfRangeException();

            try
            {
                // The index starts out untranslated and is only mapped to a physical control in
                // the chip branch.
                physical_fanctlidx = fanControlIndex;
                if (2 == TemperatureCount)
                {
                    if(0==physical_fanctlidx)
                        pTemperatureInputSelection = FanTemperatureInput.CPU;
                    else
                        pTemperatureInputSelection = FanTemperatureInput.SYSTEM;
                }
                else
                {
                    physical_fanctlidx = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                    m_iteMgr.GetTemperatureInputSelection(physical_fanctlidx, ref pTemperatureInputSelection);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This method retrieves a temperature's display name with a specified index.
        /// </summary>
        /// <param name="temperatureIndex">[Input/dim=0-based]</param>
        /// <param name="pDisplayName">[Output]</param>
        public override void GetTemperatureDisplayName(int temperatureIndex, out string pDisplayName)
        {
            // RetrieveTemperatureDisplayName assigns the out value itself, so the returned name
            // comes from the input table, or is empty when the index is beyond the table.
            pDisplayName = "Temperature";
            if (!IsSupported) throw new NotSupportedException();
            if (temperatureIndex >= TemperatureCount) throw new ArgumentOutOfRangeException();

            RetrieveTemperatureDisplayName(temperatureIndex, out pDisplayName);
        }

        /// <summary>
        /// Temperatures are filled first, then fan speeds.
        /// </summary>
        public override void GetHardwareMonitorDatas(ref List<float> pTemperatureDatas, ref List<float> pFanSpeedDatas)
        {
            if (!IsSupported) throw new NotSupportedException();

            try
            {                
                RetrieveTemperatureHardwareMonitorDatas(ref pTemperatureDatas);
                RetrieveFanHardwareMonitorDatas(ref pFanSpeedDatas);
            }
            catch
            {
            }
            return;
        }
        #endregion

        #region Protected method

        /// <summary>
        /// Does nothing when a manager already exists. Otherwise it calls Find up to six times,
        /// waiting between failed attempts, and throws NotSupportedException if all six fail. On
        /// success it takes FanControlCount and MaxPwmValue from the manager and raises FanCount by
        /// the tachometer count.
        /// </summary>
        protected void InitFanObjects(AmdMotherboardHealthIdentification healthNumber)
        {
            
            if (null != m_iteMgr)
            {
                return;
            }

            try
            {
                IT87XXFinder finder = new IT87XXFinder();
                bool bRetryInvoked = false;

                // Every case sets bRetryInvoked to true, so the retry loop runs for every group.
                switch (healthNumber)
                {
                    case AmdMotherboardHealthIdentification.MHID_B001:
                    case AmdMotherboardHealthIdentification.MHID_B003:                    
                    case AmdMotherboardHealthIdentification.MHID_B002:
                        bRetryInvoked = true;
                        break;
                    default:
                        bRetryInvoked = true;
                        break;
                }//switch (healthNumber)


                if (bRetryInvoked)
                {
                    for (int retryLoop = 0; retryLoop < 6; retryLoop++)
                    {
                        finder.Find(true, out this.m_iteMgr);
                        if (null != this.m_iteMgr)
                            break;

                        // The wait also follows the sixth failed attempt, just before the throw.
                        System.Threading.Thread.Sleep(VAL_MAX_IT87XXFINDER_RETRY_WAITTIME);

                    }//for (int retryLoop = 0; retryLoop < 6; retryLoop++)
                }//if (bRetryInvoked)

                if (null == m_iteMgr)
                    throw new NotSupportedException();


                FanControlCount = m_iteMgr.ActualFanControlRegisterCount;
                IsSupported = true;
                MaxPwmValue = m_iteMgr.MaxPwmValue;

                // This relies on FanCount having been zeroed in the constructor. For the three
                // known groups, InitFanRelativeVariables later overwrites it.
                FanCount += m_iteMgr.FanTachometerCount;

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sets fixed counts: MHID_B001 gets 3 controls and 3 fans, MHID_B003 and MHID_B002 get 2
        /// of each. Any other id keeps the hardware-derived counts. InitObjects runs this last, so
        /// these values win.
        /// </summary>
        protected virtual void InitFanRelativeVariables(AmdMotherboardHealthIdentification healthid)
        {
            switch (healthid)
            {
                case AmdMotherboardHealthIdentification.MHID_B001:
                    FanControlCount = 3;
                    FanCount = 3;
                    break;
                case AmdMotherboardHealthIdentification.MHID_B003:
                    FanControlCount = 2;
                    FanCount = 2;
                    break;
                case AmdMotherboardHealthIdentification.MHID_B002:
                    FanControlCount = 2;
                    FanCount = 2;
                    break;
            }//switch (healthid)
            return;
        }

        /// <summary>
        /// 初始化 Fan:[AF0~AF2]支援狀態/g_bFaneSupport[AF0~AF2].
        /// </summary>
        /// <param name="healthid"></param>
        protected virtual void InitFanControlSupportTable(AmdMotherboardHealthIdentification healthid)
        {
            if (null == m_fanControlEnableTable)
                m_fanControlEnableTable = new List<bool>();

            if (m_fanControlEnableTable.Count > 0)
                m_fanControlEnableTable.Clear();

            // When FanControlCount is 0, the table is left empty. Otherwise it gets one flag per
            // fan control, each starting as true.
            if (0 == FanControlCount) return;

            for (int index = 0; index < FanControlCount; index++)
            {
                m_fanControlEnableTable.Add(true);
            }

            // Without a chip manager, every control is marked as not enabled.
            if (null == this.m_iteMgr)
            {
                for (int index = 0; index < m_fanControlEnableTable.Count; index++)
                {
                    m_fanControlEnableTable[index] = false;
                }
            }

        }

        /// <summary>
        /// Builds the virtual-to-physical fan-control map. MHID_B001 gets [0,1,2] and MHID_B003
        /// gets [0,1]. For MHID_B002, the first entry depends on the chip's output modes and the
        /// second is always 1. Any other id leaves the table empty, which throws
        /// NotSupportedException.
        /// </summary>
        protected virtual void InitFanMappingTable(AmdMotherboardHealthIdentification healthid)
        {
            if (null == m_virtual2PhysicalFanControlTable)
                m_virtual2PhysicalFanControlTable = new VirtualToPhysicalIndexTable();

            if (m_virtual2PhysicalFanControlTable.Count > 0)
                m_virtual2PhysicalFanControlTable.Clear();

            FanControlOutputModeSelection fan1Sel = FanControlOutputModeSelection.SmartGuardianMode, fan2Sel = FanControlOutputModeSelection.SmartGuardianMode, fan3Sel = FanControlOutputModeSelection.SmartGuardianMode;

            switch (healthid)
            {
                case AmdMotherboardHealthIdentification.MHID_B001:
                    m_virtual2PhysicalFanControlTable.Add(0);
                    m_virtual2PhysicalFanControlTable.Add(1);
                    m_virtual2PhysicalFanControlTable.Add(2);
                    break;
                case AmdMotherboardHealthIdentification.MHID_B003:
                    m_virtual2PhysicalFanControlTable.Add(0);
                    m_virtual2PhysicalFanControlTable.Add(1);
                    break;
                case AmdMotherboardHealthIdentification.MHID_B002:
                    fan1Sel = FanControlOutputModeSelection.SmartGuardianMode;
                    fan2Sel = FanControlOutputModeSelection.SmartGuardianMode;
                    fan3Sel = FanControlOutputModeSelection.SmartGuardianMode;
                    // With no manager, all three selections stay SmartGuardianMode. That matches
                    // neither test, so the map becomes [2,1].
                    if (null != this.m_iteMgr)
                    {
                        this.m_iteMgr.GetFanControlOutputModeSelection(out fan1Sel, out fan2Sel, out fan3Sel);
                    }
                    // Only fan 1 in SmartGuardian mode with fan 3 in manual mode puts physical 0
                    // first. Every other combination puts physical 2 first.
                    if (FanControlOutputModeSelection.SmartGuardianMode == fan1Sel && FanControlOutputModeSelection.ManualMode == fan3Sel)
                        m_virtual2PhysicalFanControlTable.Add(0);
                    else if (FanControlOutputModeSelection.ManualMode == fan1Sel && FanControlOutputModeSelection.SmartGuardianMode == fan3Sel)
                        m_virtual2PhysicalFanControlTable.Add(2);
                    else
                        m_virtual2PhysicalFanControlTable.Add(2);

                    m_virtual2PhysicalFanControlTable.Add(1);
                    break;
            }//switch (healthid)
            if (0 == m_virtual2PhysicalFanControlTable.Count)
                throw new NotSupportedException();

        }

        /// <summary>
        /// Builds the tachometer map with the same layout and selection rules as the fan-control
        /// map. As a result, virtual fan i reads the tachometer paired with virtual control i.
        /// </summary>
        protected virtual void InitFanTachometerTable(AmdMotherboardHealthIdentification healthid)
        {
            if (null == m_virtual2PhysicalFanTachometerTable)
                m_virtual2PhysicalFanTachometerTable = new VirtualToPhysicalIndexTable();

            if (m_virtual2PhysicalFanTachometerTable.Count > 0)
                m_virtual2PhysicalFanTachometerTable.Clear();

            FanControlOutputModeSelection fan1Sel = FanControlOutputModeSelection.SmartGuardianMode, fan2Sel = FanControlOutputModeSelection.SmartGuardianMode, fan3Sel = FanControlOutputModeSelection.SmartGuardianMode;

            switch (healthid)
            {
                case AmdMotherboardHealthIdentification.MHID_B001:
                    m_virtual2PhysicalFanTachometerTable.Add(0);
                    m_virtual2PhysicalFanTachometerTable.Add(1);
                    m_virtual2PhysicalFanTachometerTable.Add(2);
                    break;
                case AmdMotherboardHealthIdentification.MHID_B003:
                    m_virtual2PhysicalFanTachometerTable.Add(0);
                    m_virtual2PhysicalFanTachometerTable.Add(1);
                    break;
                case AmdMotherboardHealthIdentification.MHID_B002:
                    fan1Sel = FanControlOutputModeSelection.SmartGuardianMode;
                    fan2Sel = FanControlOutputModeSelection.SmartGuardianMode;
                    fan3Sel = FanControlOutputModeSelection.SmartGuardianMode;
                    if (null != this.m_iteMgr)
                    {
                        this.m_iteMgr.GetFanControlOutputModeSelection(out fan1Sel, out fan2Sel, out fan3Sel);
                    }
                    if (FanControlOutputModeSelection.SmartGuardianMode == fan1Sel && FanControlOutputModeSelection.ManualMode == fan3Sel)
                        m_virtual2PhysicalFanTachometerTable.Add(0);
                    else if (FanControlOutputModeSelection.ManualMode == fan1Sel && FanControlOutputModeSelection.SmartGuardianMode == fan3Sel)
                        m_virtual2PhysicalFanTachometerTable.Add(2);
                    else
                        m_virtual2PhysicalFanTachometerTable.Add(2);

                    m_virtual2PhysicalFanTachometerTable.Add(1);
                    break;
            }//switch (healthid)

            if (0 == m_virtual2PhysicalFanTachometerTable.Count)
                throw new NotSupportedException();

        }

        /// <summary>
        /// All three groups get the same three entries: SYSTEM, an Unknown placeholder, then CPU.
        /// Any other id throws. TemperatureCount becomes 3.
        /// </summary>
        protected virtual void InitTemperatureMappingTable(AmdMotherboardHealthIdentification healthid)
        {
            if (null == this.m_temperatureInputTable)
                this.m_temperatureInputTable = new List<FanTemperatureInput>();

            if (m_temperatureInputTable.Count > 0)
                m_temperatureInputTable.Clear();



            switch (healthid)
            {
                case AmdMotherboardHealthIdentification.MHID_B001:
                case AmdMotherboardHealthIdentification.MHID_B003:
                    m_temperatureInputTable.Add(FanTemperatureInput.SYSTEM);
                    // The Unknown entry at index 1 is skipped by
                    // RetrieveTemperatureHardwareMonitorDatas and redirected to the next entry by
                    // RetrieveTemperatureDisplayName.
                    m_temperatureInputTable.Add(FanTemperatureInput.Unknown);
                    m_temperatureInputTable.Add(FanTemperatureInput.CPU);
                    break;
                case AmdMotherboardHealthIdentification.MHID_B002:
                    m_temperatureInputTable.Add(FanTemperatureInput.SYSTEM);
                    m_temperatureInputTable.Add(FanTemperatureInput.Unknown);                    
                    m_temperatureInputTable.Add(FanTemperatureInput.CPU);
                    break;
                default:
                    throw new NotSupportedException();
            }//switch (healthid)

            TemperatureCount = m_temperatureInputTable.Count;

        }


        /// <summary>
        /// This method retrieves a hardware fan's display name.
        /// </summary>
        /// <param name="healthid">[Input]</param>
        /// <param name="fanControlIndex">[Input/dim=0-based]</param>
        /// <param name="pDdisplayName">[Output]</param>
        protected virtual void RetrieveFanDisplayName(AmdMotherboardHealthIdentification healthid, int fanControlIndex, out string pDdisplayName)
        {
            pDdisplayName = string.Empty;
            if (AmdMotherboardHealthIdentification.MHID_Unknown == healthid) return;


            switch (healthid)
            {
                case AmdMotherboardHealthIdentification.MHID_B001:
                    this.RetrieveFanControlDisplayName4NonProcessorOption(fanControlIndex, out pDdisplayName);
                    break;
                case AmdMotherboardHealthIdentification.MHID_B003:
                    this.RetrieveFanControlDisplayName4NonProcessorOption(fanControlIndex, out pDdisplayName);
                    break;
                case AmdMotherboardHealthIdentification.MHID_B002:
                    this.RetrieveFanControlDisplayName4NonProcessorOption(fanControlIndex, out pDdisplayName);
                    break;
                default:
                    this.RetrieveFanControlDisplayName4NonProcessorOption(fanControlIndex, out pDdisplayName);
                    break;
            }//switch (healthid)

            return;

        }
        /// <summary>
        /// This method retrieves a fanControl's display name.
        /// </summary>
        /// <param name="healthid">[Input]</param>
        /// <param name="fanControlIndex">[Input/dim=0-based]</param>
        /// <param name="pDdisplayName">[Output]</param>
        protected virtual void RetrieveFanControlDisplayName(AmdMotherboardHealthIdentification healthid, int fanControlIndex, out string pDdisplayName)
        {
            pDdisplayName = string.Empty;
            if (AmdMotherboardHealthIdentification.MHID_Unknown == healthid) return;


            switch (healthid)
            {
                case AmdMotherboardHealthIdentification.MHID_B001:
                    this.RetrieveFanControlDisplayName4NonProcessorOption(fanControlIndex, out pDdisplayName);
                    break;
                case AmdMotherboardHealthIdentification.MHID_B003:
                    this.RetrieveFanControlDisplayName4NonProcessorOption(fanControlIndex, out pDdisplayName);
                    break;
                case AmdMotherboardHealthIdentification.MHID_B002:
                    this.RetrieveFanControlDisplayName4NonProcessorOption(fanControlIndex, out pDdisplayName);
                    break;
            }//switch (healthid)

            return;

        }

        /// <summary>
        /// This method retrieves a fanControl's display name.
        /// </summary>
        /// <param name="fanControlIndex">[Input/dim=0-based]</param>
        /// <param name="pDisplayName">[Output]</param>
        protected virtual void RetrieveFanControlDisplayName(int fanControlIndex, out string pDisplayName)
        {
            int ordinalNumber = 0;

            pDisplayName = string.Empty;
            switch (fanControlIndex)
            {
                case 0:
                    pDisplayName = "CPU Fan";
                    break;
                case 1:
                    pDisplayName = "CPU OPT";
                    break;
                default:
                    ordinalNumber = fanControlIndex - 1;
                    pDisplayName = string.Format("System Fan {0}", ordinalNumber);
                    break;
            }
        }

        /// <summary>
        /// This method retrieves a fanControl's display name based on processor optional.
        /// </summary>
        /// <param name="fanControlIndex">[Input/dim=0-based]</param>
        /// <param name="pDdisplayName">[Output]</param>
        protected virtual void RetrieveFanControlDisplayName4NonProcessorOption(int fanControlIndex, out string pDdisplayName)
        {
            int ordinalNumber = 0;

            pDdisplayName = string.Empty;
            switch (fanControlIndex)
            {
                case 0:
                    pDdisplayName = "CPU Fan";
                    break;
                default:
                    ordinalNumber = fanControlIndex;
                    pDdisplayName = string.Format("System Fan {0}", ordinalNumber);
                    break;
            }
        }

        /// <summary>
        /// Copies raw readings in input-table order, skipping index 1 when it holds the Unknown
        /// placeholder. With the table SYSTEM, Unknown, CPU, the result is [temperatures[0],
        /// temperatures[2]]. The raw list must hold at least as many readings as the table has
        /// entries, or the indexer throws.
        /// </summary>
        protected virtual void RetrieveTemperatureHardwareMonitorDatas(ref List<float> pTemperatureDatas)
        {
            if (!IsSupported) throw new NotSupportedException();

            if(pTemperatureDatas.Count>0)
                pTemperatureDatas.Clear();

            try
            {
                List<float> temperatures = new List<float>();
                m_iteMgr.Update();
                m_iteMgr.GetTemperatureHardwareMonitorDatas(ref temperatures);
                for (int i = 0; i < m_temperatureInputTable.Count; ++i)
                {
                    if (1 == i)
                    {
                        if (FanTemperatureInput.Unknown == m_temperatureInputTable[i])
                            continue;
                    }
                    pTemperatureDatas.Add(temperatures[i]);
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// With no tachometers, it returns before clearing, so the caller's list is left unchanged.
        /// A chip other than the three listed ones leaves the list cleared and empty.
        /// </summary>
        protected virtual void RetrieveFanHardwareMonitorDatas(ref List<float> pFanSpeeds)
        {
            if (m_iteMgr.FanTachometerCount == 0) return;

            if (pFanSpeeds.Count > 0)
                pFanSpeeds.Clear();

            try
            {
                switch (m_iteMgr.chip)
                {
                    case global::Norrano.EnvironemntControl.Sensor.Chip.IT8620E:
                    case global::Norrano.EnvironemntControl.Sensor.Chip.IT8628E:
                        RetrieveFanHardwareMonitorDatas4IT8620E(ref pFanSpeeds);
                        break;
                    case global::Norrano.EnvironemntControl.Sensor.Chip.IT8728F:
                        RetrieveFanHardwareMonitorDatas4IT8728F(ref pFanSpeeds);
                        break;
                }//switch (m_iteMgr.chip)
                
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Adds readings in virtual order through the tachometer map. When FanCount exceeds 3, it
        /// appends raw readings from index 3 onward without mapping. For example, with FanCount 5
        /// and map [0,1,2], the result is speeds[0] through speeds[4]. Each mapped index must be
        /// below the reading count, or the indexer throws. An empty reading list gives an empty
        /// result.
        /// </summary>
        protected void RetrieveFanHardwareMonitorDatas4IT8728F(ref List<float> pFanSpeeds)
        {
            int index = 0;
            float speed = 0f;

            if (pFanSpeeds.Count > 0)
                pFanSpeeds.Clear();

            if (null == m_iteMgr) return;
            if (global::Norrano.EnvironemntControl.Sensor.Chip.IT8728F != m_iteMgr.chip) return;
            try
            {
                List<float> speeds = new List<float>();

                m_iteMgr.Update();
                m_iteMgr.GetFanHardwareMonitorDatas(ref speeds);
                if (0 == speeds.Count) return;


                for (int v = 0; v < m_virtual2PhysicalFanTachometerTable.Count; v++)
                {
                    index = m_virtual2PhysicalFanTachometerTable.Virtual2PhysicalIndex(v);
                    speed = speeds[index];
                    pFanSpeeds.Add(speed);
                }

                if ((global::Norrano.EnvironemntControl.Sensor.Chip.IT8728F == m_iteMgr.chip) && (this.FanCount > 3))
                {
                    for (int tachIdx = 3; tachIdx < this.FanCount; ++tachIdx)
                    {
                        speed = speeds[tachIdx];
                        pFanSpeeds.Add(speed);
                    }
                }//if ((global::Norrano.EnvironemntControl.Sensor.Chip.IT8728F == m_iteMgr.chip) && (3 < this.FanCount))

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Serves both IT8620E and IT8628E, adding only the mapped readings in virtual order. An
        /// empty reading list gives an empty result.
        /// </summary>
        protected void RetrieveFanHardwareMonitorDatas4IT8620E(ref List<float> pFanSpeeds)
        {
            int index = 0;
            float speed = 0f;

            if (pFanSpeeds.Count > 0)
                pFanSpeeds.Clear();

            if (null == m_iteMgr) return;
            if ((global::Norrano.EnvironemntControl.Sensor.Chip.IT8620E != m_iteMgr.chip) && (global::Norrano.EnvironemntControl.Sensor.Chip.IT8628E != m_iteMgr.chip)) return;
            try
            {
                List<float> speeds = new List<float>();

                m_iteMgr.Update();
                m_iteMgr.GetFanHardwareMonitorDatas(ref speeds);
                if (0 == speeds.Count) return;


                for (int v = 0; v < m_virtual2PhysicalFanTachometerTable.Count; v++)
                {
                    index = m_virtual2PhysicalFanTachometerTable.Virtual2PhysicalIndex(v);
                    speed = speeds[index];
                    pFanSpeeds.Add(speed);
                }


            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This method retrieves a display name of specified temperature input.
        /// </summary>
        /// <param name="temperatureIndex">[Input/dim=0-based]</param>
        /// <param name="pDisplayName">[Output]</param>
        protected virtual void RetrieveTemperatureDisplayName(int temperatureIndex, out string pDisplayName)
        {
            int ordinalNumber = 0;
            pDisplayName = string.Empty;

            // An empty table or an index past its end yields an empty name.
            if (0 == m_temperatureInputTable.Count) return;
            if (temperatureIndex >= m_temperatureInputTable.Count) return;

            ordinalNumber = temperatureIndex;
            // Index 1 holding the Unknown placeholder is redirected to entry 2. With the table
            // built here, the names are: 0 gives "SYSTEM", 1 gives "CPU" and 2 gives "CPU",
            // because an enum's ToString returns the member name.
            if ((1 == temperatureIndex) && (FanTemperatureInput.Unknown == m_temperatureInputTable[temperatureIndex]))
                ordinalNumber += 1;
            pDisplayName = m_temperatureInputTable[ordinalNumber].ToString();
            return;
        }


        #endregion

        #region Private field>Implement of FanCooler
        /// <summary>
        /// Temperature inputs in slot order, built by InitTemperatureMappingTable. Its length
        /// becomes TemperatureCount.
        /// </summary>
        private List<FanTemperatureInput> m_temperatureInputTable;
        /// <summary>
        /// Maps a caller's fan-control index to the chip's physical control index.
        /// </summary>
        private VirtualToPhysicalIndexTable m_virtual2PhysicalFanControlTable;
        /// <summary>
        /// Per-control enabled flags, filled by InitFanControlSupportTable.
        /// </summary>
        private List<bool> m_fanControlEnableTable;
        /// <summary>
        /// Detects the group number and checks whether a group is supported.
        /// </summary>
        private AmdMotherboardHealthIdentifier m_mbHealthIdentifier;
        /// <summary>
        /// Maps a caller's fan index to the chip's physical tachometer index.
        /// </summary>
        private VirtualToPhysicalIndexTable m_virtual2PhysicalFanTachometerTable;
        #endregion

        /// <summary>
        /// This method initilizes all of object and variables.
        /// </summary>
        private void InitObjects(AmdMotherboardHealthIdentification healthNumber)
        {
            // The support check runs before any hardware access, so an unsupported group fails
            // without searching for the chip.
            if (null == m_mbHealthIdentifier)
                m_mbHealthIdentifier = new AmdMotherboardHealthIdentifier();

            if (!m_mbHealthIdentifier.IsSupport(healthNumber))
                throw new NotSupportedException();

            this.HealthNumber = healthNumber;
            // The manager must exist before the mapping tables are built, because MHID_B002 asks
            // it for output modes. Counts are set last so that the fixed per-group values override
            // the hardware-derived ones.
            this.InitFanObjects(HealthNumber);
            this.InitFanMappingTable(HealthNumber);
            this.InitFanTachometerTable(HealthNumber);
            this.InitTemperatureMappingTable(HealthNumber);
            this.InitFanRelativeVariables(HealthNumber);
            return;
        }

        /// <summary>
        /// fanControlIndex is already physical, and slopeIndex picks the collection entry. With
        /// extended temperature in use, a converted copy is written and the caller's entry is left
        /// as is. Otherwise the entry is written directly.
        /// </summary>
        private void WriteProtectValue2it8620(int fanControlIndex, int slopeIndex, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs)
        {
            SmartGuardianFanConfig smartGuardianFanConfig,sgfce;
            int actualFanCtlIdx = 0;

            try
            {
                actualFanCtlIdx = fanControlIndex;
                if (UsingExtendedTemperature)
                {
                    sgfce = new SmartGuardianFanConfig();
                    smartGuardianFanConfig = smartGuardianFanConfigs[slopeIndex];
                    RetrieveProtectValueForExtendedTemperature(ref smartGuardianFanConfig, ref sgfce);
                    m_iteMgr.SetFanSmartGuardianConfig(actualFanCtlIdx, ref sgfce);
                }
                else
                {
                    smartGuardianFanConfig = smartGuardianFanConfigs[slopeIndex];
                    m_iteMgr.SetFanSmartGuardianConfig(actualFanCtlIdx, ref smartGuardianFanConfig);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Applies the same rule as the collection overload, but to a single config: a converted
        /// copy is written under extended temperature, otherwise the caller's object is written.
        /// </summary>
        private void WriteProtectValue2it8620(int fanControlIndex, ref SmartGuardianFanConfig smartGuardianFanConfig)
        {
            int actualFanCtlIdx = 0;
            try
            {
                actualFanCtlIdx = fanControlIndex;
                if (UsingExtendedTemperature)
                {
                    SmartGuardianFanConfig sgfce = new SmartGuardianFanConfig();
                    RetrieveProtectValueForExtendedTemperature(ref smartGuardianFanConfig, ref sgfce);
                    m_iteMgr.SetFanSmartGuardianConfig(actualFanCtlIdx, ref sgfce);
                }
                else
                {
                    m_iteMgr.SetFanSmartGuardianConfig(actualFanCtlIdx, ref smartGuardianFanConfig);
                }
            }
            catch
            {
                throw;
            }
        }

    }
}
