/*
 * Drives fan and temperature hardware for a FanCooler by combining up to three chip managers: the
 * IT87XX manager in m_iteMgr, an optional ITH2RamSmartFan found by the same finder, and an IT8790
 * built from the H2Ram manager's addresses. The constructor finds the chips, then builds a
 * temperature-input table and a virtual-to-physical fan-control table that later calls rely on.
 * Fan-control and fan indices form one flat range. When H2RamFlag is set, the H2Ram registers take
 * the lowest indices and the rest are offset onto the IT87XX chip; otherwise fan-control indices
 * go straight through the mapping table to the IT87XX chip. Reads call Update on a manager before
 * fetching its list, and display names mostly come from the index, chip type and counts rather
 * than from hardware.
 */
namespace Norrano.EnvironemntControl.CoolingDevice.Fan.Intel
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Norrano.EnvironemntControl.Sensor;

    /// <summary>
    /// Its chip managers and tables are set only during construction; no method in this class
    /// re-runs the chip search or rebuilds the tables afterwards.
    /// </summary>
    internal class FanRegulatorEx : FanCooler
    {
        /// <summary>
        /// Null when the finder found no H2Ram controller after two tries; H2RamFlag is true
        /// exactly when this was found. Its FanControlRegisterCount and FanTachometerCount are the
        /// offsets that split the flat control and fan index ranges.
        /// </summary>
        protected ITH2RamSmartFan m_h2ramMgr;
        /// <summary>
        /// Created only when m_h2ramMgr exists, and when non-null it is read in place of m_h2ramMgr
        /// for the H2Ram temperature and fan values.
        /// </summary>
        protected IT87XX m_ite879xMgr;
        /// <summary>
        /// Holds three entries after construction, one per temperature slot: SYSTEM, then PCH or
        /// Unknown, then CPU. An Unknown at index 1 makes the temperature readers and name lookup
        /// skip or shift past that slot.
        /// </summary>
        protected List<FanTemperatureInput> m_temperatureInputTable;
        /// <summary>
        /// Maps a virtual fan-control index, already offset past any H2Ram registers, to an IT87XX
        /// register index; for example, entry 2 of the five-register IT8620E table is register 4.
        /// </summary>
        protected VirtualToPhysicalIndexTable m_virtual2PhysicalFanControlTable;

        /// <summary>
        /// If InitObjects finds no IT87XX chip it throws NotSupportedException, and construction
        /// fails.
        /// </summary>
        public FanRegulatorEx()
        {
            this.IsSupported = false;
            this.H2RamFlag = false;

            this.FanControlCount = 0;
            this.FanCount = 0;
            this.TemperatureCount = 0;

            this.UsingExtendedTemperature = false;
            // Number of slopes requested from the H2Ram manager, and passed to
            // RetrieveProtectValue, by the collection form of GetProtectValue.
            this.MaxSlopeCount = 3;

            // InitObjects must run first, because InitObjectsInternal reads m_iteMgr's chip type
            // and register count to build the fan table. InitObjectsInternal also replaces the
            // TemperatureCount that InitObjects computed with the registry value or 3.
            InitObjects();
            InitObjectsInternal();
        }

        /// <summary>
        /// True only when the H2Ram manager was found; nearly every method branches on it to decide
        /// which chip owns an index.
        /// </summary>
        public bool H2RamFlag { get; protected set; }

        /// <summary>
        /// Writes the collection through the slope-aware overload with slope index 0.
        /// </summary>
        public override void SetProtectValue(int fanControlIndex, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs)
        {
            try
            {
                this.SetProtectValue(fanControlIndex, 0, ref smartGuardianFanConfigs);
            }
            catch
            {
                // The catch only rethrows, so exceptions reach the caller unchanged; the same
                // pattern recurs throughout the class.
                throw;
            }
        }

        /// <summary>
        /// Validates the upper bound of the control index and of slopeIndex, and requires a
        /// non-empty collection, then routes the write. H2Ram-owned indices receive the whole
        /// collection, while IT87XX-owned indices receive only the entry at slopeIndex.
        /// </summary>
        public override void SetProtectValue(int fanControlIndex, int slopeIndex, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs)
        {
            int fCtrlIndex = 0;
            int iVirtualIndex = 0;


            if (fanControlIndex >= this.FanControlCount)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (smartGuardianFanConfigs.Count == 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (slopeIndex >= smartGuardianFanConfigs.Count)
            {
                throw new ArgumentOutOfRangeException();
            }
            try
            {
                if (this.H2RamFlag)
                {
                    // Indices below the H2Ram register count are used unchanged and go to the
                    // H2Ram manager.
                    if (fanControlIndex < this.m_h2ramMgr.FanControlRegisterCount)
                    {
                        fCtrlIndex = fanControlIndex;
                        this.m_h2ramMgr.SetFanSmartGuardianConfig(fCtrlIndex, ref smartGuardianFanConfigs);
                    }
                    else
                    {
                        // Removes the H2Ram span before mapping: with 3 H2Ram registers, index 4
                        // becomes virtual index 1, and the table then gives the IT87XX register.
                        iVirtualIndex = fanControlIndex - this.m_h2ramMgr.FanControlRegisterCount;
                        fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(iVirtualIndex);
                        WriteProtectValue2it8728(fCtrlIndex, slopeIndex, ref smartGuardianFanConfigs);
                    }
                }
                else
                {
                    // Without H2Ram, the caller's index is already a virtual index for the table.
                    fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                    WriteProtectValue2it8728(fCtrlIndex, slopeIndex, ref smartGuardianFanConfigs);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Forwards to the slope-aware calibration overload with slope index 0.
        /// </summary>
        public override void SetProtectValue(int fanControlIndex, bool bCalibrateMode, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs)
        {
            try
            {
                this.SetProtectValue(fanControlIndex, 0, bCalibrateMode, ref smartGuardianFanConfigs);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Only the fan-control index is validated here; slopeIndex is bounded only by the
        /// collection's own indexer on the IT87XX path.
        /// </summary>
        public override void SetProtectValue(int fanControlIndex, int slopeIndex, bool bCalibrateMode, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs)
        {
            int fCtrlIndex = 0;
            int iVirtualIndex = 0;


            if (fanControlIndex >= this.FanControlCount)
            {
                throw new ArgumentOutOfRangeException();
            }
            try
            {
                if (this.H2RamFlag)
                {
                    if (fanControlIndex < this.m_h2ramMgr.FanControlRegisterCount)
                    {
                        fCtrlIndex = fanControlIndex;
                        // Calibration mode on an H2Ram index resets the H2Ram calibration PWM, a
                        // call that takes no index, instead of writing the collection.
                        // bCalibrateMode has no effect on IT87XX-owned indices.
                        if (bCalibrateMode)
                        {
                            this.m_h2ramMgr.ResetCalibrationPwm();
                        }
                        else
                        {
                            this.m_h2ramMgr.SetFanSmartGuardianConfig(fCtrlIndex, ref smartGuardianFanConfigs);
                        }
                    }
                    else
                    {
                        iVirtualIndex = fanControlIndex - this.m_h2ramMgr.FanControlRegisterCount;
                        fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(iVirtualIndex);
                        WriteProtectValue2it8728(fCtrlIndex, slopeIndex, ref smartGuardianFanConfigs);
                    }
                }
                else
                {
                    fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                    WriteProtectValue2it8728(fCtrlIndex, slopeIndex, ref smartGuardianFanConfigs);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Fills the caller's collection. H2Ram indices ask the H2Ram manager directly, passing
        /// MaxSlopeCount. IT87XX indices read one register config into tmpConfig, which is then
        /// handed to RetrieveProtectValue together with MaxSlopeCount.
        /// </summary>
        public override void GetProtectValue(int fanControlIndex, ref SmartGuardianFanConfigCollection pSmartGuardianFanConfigs)
        {
            int fCtrlIndex = 0;
            int iVirtualIndex = 0;
            bool bUseLocalConfig = false;

            SmartGuardianFanConfig tmpConfig = new SmartGuardianFanConfig();


            if (fanControlIndex >= this.FanControlCount)
            {
                throw new ArgumentOutOfRangeException();
            }
            try
            {
                if (this.H2RamFlag)
                {
                    if (fanControlIndex < this.m_h2ramMgr.FanControlRegisterCount)
                    {
                        fCtrlIndex = fanControlIndex;
                        this.m_h2ramMgr.GetFanSmartGuardianConfig(fCtrlIndex, this.MaxSlopeCount, ref pSmartGuardianFanConfigs);
                    }
                    else
                    {
                        iVirtualIndex = fanControlIndex - this.m_h2ramMgr.FanControlRegisterCount;
                        fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(iVirtualIndex);
                        this.m_iteMgr.GetFanSmartGuardianConfig(fCtrlIndex, ref tmpConfig);
                        // Records that tmpConfig holds the reading and still has to go through
                        // RetrieveProtectValue below.
                        bUseLocalConfig = true;
                    }
                }
                else
                {
                    fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                    this.m_iteMgr.GetFanSmartGuardianConfig(fCtrlIndex, ref tmpConfig);
                    bUseLocalConfig = true;
                }

                // Reached on both IT87XX paths; the H2Ram path has already written the caller's
                // collection.
                if (bUseLocalConfig)
                {
                    RetrieveProtectValue(ref tmpConfig, this.MaxSlopeCount, ref pSmartGuardianFanConfigs);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Single-config write. The H2Ram write used here takes a collection, so the config is
        /// wrapped in a one-item collection. IT87XX indices go through WriteProtectValue2it8620
        /// whichever chip type is present.
        /// </summary>
        public override void SetProtectValue(int fanControlIndex, ref SmartGuardianFanConfig smartGuardianFanConfig)
        {
            int fCtrlIndex = 0;
            int iVirtualIndex = 0;


            if (fanControlIndex >= this.FanControlCount)
            {
                throw new ArgumentOutOfRangeException();
            }
            try
            {
                if (this.H2RamFlag)
                {
                    if (fanControlIndex < this.m_h2ramMgr.FanControlRegisterCount)
                    {
                        fCtrlIndex = fanControlIndex;
                        SmartGuardianFanConfigCollection pConfigs = new SmartGuardianFanConfigCollection();
                        pConfigs.Add(smartGuardianFanConfig);
                        this.m_h2ramMgr.SetFanSmartGuardianConfig(fCtrlIndex, ref pConfigs);
                    }
                    else
                    {
                        iVirtualIndex = fanControlIndex - this.m_h2ramMgr.FanControlRegisterCount;
                        fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(iVirtualIndex);
                        WriteProtectValue2it8620(fCtrlIndex, ref smartGuardianFanConfig);
                    }
                }
                else
                {
                    fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                    WriteProtectValue2it8620(fCtrlIndex, ref smartGuardianFanConfig);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Copies the found config field by field into the caller's object, so the caller must pass
        /// an existing instance, and that instance keeps its identity.
        /// </summary>
        public override void GetProtectValue(int fanControlIndex, ref SmartGuardianFanConfig pSmartGuardianFanConfig)
        {
            int fCtrlIndex = 0;
            int iVirtualIndex = 0;

            SmartGuardianFanConfig smartGuardianFanConfig = null;
            SmartGuardianFanConfigCollection smartGuardianFanConfigs = null;


            if (fanControlIndex >= this.FanControlCount)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Zeroes every field first, so the caller gets all zeros when the H2Ram manager
            // returns no slope.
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
                if (this.H2RamFlag)
                {
                    if (fanControlIndex < this.m_h2ramMgr.FanControlRegisterCount)
                    {
                        fCtrlIndex = fanControlIndex;
                        smartGuardianFanConfigs = new SmartGuardianFanConfigCollection();
                        // Only one slope is requested; its first entry, if any, is the result.
                        this.m_h2ramMgr.GetFanSmartGuardianConfig(fCtrlIndex, 1, ref smartGuardianFanConfigs);
                        if (smartGuardianFanConfigs.Count > 0)
                        {
                            smartGuardianFanConfig = smartGuardianFanConfigs[0];
                        }
                    }
                    else
                    {
                        smartGuardianFanConfig = new SmartGuardianFanConfig();
                        iVirtualIndex = fanControlIndex - this.m_h2ramMgr.FanControlRegisterCount;
                        fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(iVirtualIndex);
                        this.m_iteMgr.GetFanSmartGuardianConfig(fCtrlIndex, ref smartGuardianFanConfig);
                    }
                }
                else
                {
                    fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                    smartGuardianFanConfig = new SmartGuardianFanConfig();
                    this.m_iteMgr.GetFanSmartGuardianConfig(fCtrlIndex, ref smartGuardianFanConfig);
                }

                // Null only on the H2Ram path with an empty collection; the zeroed fields then
                // stand as the result.
                if (smartGuardianFanConfig == null)
                {
                    return;
                }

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
        /// Always reports 0; no hardware is read.
        /// </summary>
        public override void GetCpuFanSpeed(out float fanSpeed)
        {
            try
            {
                fanSpeed = 0;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Dispatches on the IT87XX chip type. IT8620E uses the table-mapped reader; every other
        /// chip uses the IT8728F reader.
        /// </summary>
        public override void GetFanSpeed(int fanIndex, out float fanSpeed)
        {
            try
            {
                switch (this.m_iteMgr.chip)
                {
                    case Chip.IT8620E:
                        RetrieveFanSpeed4it8620(fanIndex, out fanSpeed);
                        break;
                    case Chip.IT8728F:
                    default:
                        RetrieveFanSpeed4it8728(fanIndex, out fanSpeed);
                        break;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// bSwitchFanIndex remaps a few indices before reading, but only for IT8728F and other
        /// non-IT8620E chips; on IT8620E it is ignored.
        /// </summary>
        public override void GetFanSpeed(int fanIndex, bool bSwitchFanIndex, out float fanSpeed)
        {
            int fIndex = 0;


            try
            {
                switch (this.m_iteMgr.chip)
                {
                    case Chip.IT8620E:
                        // This call goes back through the chip switch and ends in
                        // RetrieveFanSpeed4it8620.
                        GetFanSpeed(fanIndex, out fanSpeed);
                        break;
                    case Chip.IT8728F:
                    default:
                        fIndex = fanIndex;

                        if (this.H2RamFlag)
                        {
                            // With H2Ram, only index 5 is remapped, to 6. If the H2Ram tachometer
                            // count were 3, index 6 would read IT87XX entry 3 in
                            // RetrieveFanSpeed4it8728.
                            if (bSwitchFanIndex && (fanIndex == 5))
                            {
                                fIndex = 6;
                            }

                            GetFanSpeed(fIndex, out fanSpeed);
                        }
                        else
                        {
                            // Without H2Ram, index 0 reads tachometer 4 and index 2 reads
                            // tachometer 3; tachometer 4 is the one RetrieveFanDisplayName4it8728
                            // calls CPU OPT.
                            if (bSwitchFanIndex)
                            {
                                if (fanIndex == 0)
                                {
                                    fIndex = 4;
                                }
                                else if (fanIndex == 2)
                                {
                                    fIndex = 3;
                                }

                                GetFanSpeed(fIndex, out fanSpeed);
                            }
                            else
                            {
                                GetFanSpeed(fIndex, out fanSpeed);
                            }
                        }
                        break;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Names come from the index, not from the hardware, and the H2Ram naming scheme takes
        /// priority over the chip type whenever H2RamFlag is set.
        /// </summary>
        public override void GetFanDisplayName(int fanIndex, out string pDisplayName)
        {
            int fIndex = 0;


            pDisplayName = string.Empty;
            if (!this.IsSupported)
            {
                throw new NotSupportedException();
            }
            fIndex = fanIndex;
            if (this.H2RamFlag)
            {
                RetrieveFanDisplayName4H2RamFlag(fIndex, out pDisplayName);
            }
            else
            {
                switch (this.m_iteMgr.chip)
                {
                    case Chip.IT8620E:
                        RetrieveFanDisplayName4it8620(fIndex, out pDisplayName);
                        break;
                    case Chip.IT8728F:
                    default:
                        RetrieveFanDisplayName4it8728(fIndex, out pDisplayName);
                        break;
                }
            }
        }

        /// <summary>
        /// Checks support and the upper bound, then picks a naming scheme the same way
        /// GetFanDisplayName does. Without H2Ram, the names also depend on FanControlCount and
        /// FanCount.
        /// </summary>
        public override void GetFanControlDisplayName(int fanControlIndex, out string pDisplayName)
        {
            int fCtrlIndex = 0;


            pDisplayName = string.Empty;
            if (!this.IsSupported)
            {
                throw new NotSupportedException();
            }
            if (fanControlIndex >= this.FanControlCount)
            {
                throw new ArgumentOutOfRangeException();
            }
            fCtrlIndex = fanControlIndex;
            if (this.H2RamFlag)
            {
                RetrieveFanControlDisplayName4H2RamFlag(fCtrlIndex, out pDisplayName);
            }
            else
            {
                switch (this.m_iteMgr.chip)
                {
                    case Chip.IT8620E:
                        RetrieveFanControlDisplayName4it8620(fanControlIndex, out pDisplayName);
                        break;
                    case Chip.IT8728F:
                    default:
                        RetrieveFanControlDisplayName(fanControlIndex, out pDisplayName);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a temporary curve from 50 to 80 degrees. It starts at the given percentage of the
        /// chip maximum and reaches the maximum at 80. With a maximum of 255 and 50 percent, the
        /// start is 127.5, stored as 127, and the slope is (255 - 127.5) / 30 = 4.25. Neither the
        /// index nor the percentage is range-checked here.
        /// </summary>
        public override void SetCalibrationPwm(int fanControlIndex, byte pwmPercentage)
        {
            int fCtrlIndex = 0;
            int iVirtualIndex = 0;


            SmartGuardianFanConfig calibrationConfig = new SmartGuardianFanConfig();
            float fMaxPWMValue = 0;
            float fPWMTemperature = 0;
            float fTemperature = 0;
            float fStartPWM = 0;
            float fSlopeValue = 0;
            float fSlopePWM = 0;


            try
            {
                fMaxPWMValue = this.m_iteMgr.MaxPwmValue;
                fStartPWM = pwmPercentage * (fMaxPWMValue / 100);

                fPWMTemperature = 50;
                fTemperature = 80;
                fSlopePWM = this.m_iteMgr.MaxPwmValue;
                // The slope uses the unrounded start PWM, so it can differ slightly from one
                // computed from the stored byte.
                fSlopeValue = (fSlopePWM - fStartPWM) / (fTemperature - fPWMTemperature);

                calibrationConfig.TemperatureLimitValueOfFanOff = 0;
                calibrationConfig.TemperatureLimitValueOfFanStart = (byte)fPWMTemperature;
                calibrationConfig.TemperatureLimitValueOfFanFullSpeed = (byte)fTemperature;
                calibrationConfig.StartPWM = (byte)Math.Floor(fStartPWM);
                calibrationConfig.Slope = fSlopeValue;
                calibrationConfig.DeltaTemperature = 3;
                calibrationConfig.TargetZoneBoundary = 0;

                if (this.H2RamFlag)
                {
                    if (fanControlIndex < this.m_h2ramMgr.FanControlRegisterCount)
                    {
                        // The H2Ram call receives only StartPWM; no fan-control index is passed to
                        // it.
                        this.m_h2ramMgr.SetCalibrationPwm(calibrationConfig.StartPWM);
                    }
                    else
                    {
                        iVirtualIndex = fanControlIndex - this.m_h2ramMgr.FanControlRegisterCount;
                        fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(iVirtualIndex);

                        // IT87XX-owned indices get the full calibration curve, written to the
                        // mapped register.
                        this.m_iteMgr.SetFanSmartGuardianConfig(fCtrlIndex, ref calibrationConfig);
                    }
                }
                else
                {
                    fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);

                    this.m_iteMgr.SetFanSmartGuardianConfig(fCtrlIndex, ref calibrationConfig);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Without H2Ram this does nothing; IT87XX calibration configs written by SetCalibrationPwm
        /// are not undone here.
        /// </summary>
        public override void ResetCalibrationPwm()
        {
            try
            {
                if (this.H2RamFlag)
                {
                    this.m_h2ramMgr.ResetCalibrationPwm();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a one-degree band from 70 to 71 degrees, with the start PWM at the requested
        /// percentage. The stored slope is 1.0 unless the computed slope is 0, which happens when
        /// the start equals the maximum, that is, at 100 percent. For example, a maximum of 255 at
        /// 40 percent gives a start of 102 and a computed slope of 153, stored as 1.0.
        /// </summary>
        public override void SetFanSpeedFixedMode(int fanControlIndex, byte pwmPercentage)
        {
            int fCtrlIndex = 0;
            int iVirtualIndex = 0;


            SmartGuardianFanConfig calibrationConfig = new SmartGuardianFanConfig();
            float fMaxPWMValue = 0;
            float fPWMTemperature = 0;
            float fTemperature = 0;
            float fStartPWM = 0;
            float fSlopeValue = 0;
            float fSlopePWM = 0;


            try
            {
                fMaxPWMValue = this.m_iteMgr.MaxPwmValue;
                fStartPWM = pwmPercentage * (fMaxPWMValue / 100);

                fPWMTemperature = 70;
                fTemperature = 71;
                fSlopePWM = this.m_iteMgr.MaxPwmValue;
                fSlopeValue = (fSlopePWM - fStartPWM) / (fTemperature - fPWMTemperature);

                calibrationConfig.TemperatureLimitValueOfFanOff = 0;
                calibrationConfig.TemperatureLimitValueOfFanStart = (byte)fPWMTemperature;
                calibrationConfig.TemperatureLimitValueOfFanFullSpeed = (byte)fTemperature;
                calibrationConfig.StartPWM = (byte)Math.Floor(fStartPWM);
                calibrationConfig.Slope = (fSlopeValue == 0) ? 0 : 1.0f;
                calibrationConfig.DeltaTemperature = 3;
                calibrationConfig.TargetZoneBoundary = 0;
                
                if (this.H2RamFlag)
                {
                    if (fanControlIndex < this.m_h2ramMgr.FanControlRegisterCount)
                    {
                        fCtrlIndex = fanControlIndex;
                        // H2Ram registers take the start PWM as an integer through a separate
                        // overload instead of the full config.
                        this.m_h2ramMgr.SetFanSmartGuardianConfig(fCtrlIndex, (int)calibrationConfig.StartPWM);
                    }
                    else
                    {
                        iVirtualIndex = fanControlIndex - this.m_h2ramMgr.FanControlRegisterCount;
                        fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(iVirtualIndex);
                        // IT87XX-owned indices get the full one-degree config on the mapped
                        // register.
                        this.m_iteMgr.SetFanSmartGuardianConfig(fCtrlIndex, ref calibrationConfig);
                    }
                }
                else
                {
                    fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                    this.m_iteMgr.SetFanSmartGuardianConfig(fCtrlIndex, ref calibrationConfig);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// True for every index not owned by the H2Ram manager, which means all indices when there
        /// is no H2Ram chip.
        /// </summary>
        public override bool IsRequireSoftwareMonitor(int fanControlIndex)
        {
            bool bIsRequireSoftwareMonitor =false;
            if (this.H2RamFlag)
            {
                if (fanControlIndex < this.m_h2ramMgr.FanControlRegisterCount)
                {
                    bIsRequireSoftwareMonitor = false;
                }
                else
                {
                    bIsRequireSoftwareMonitor = true;
                }
            }
            else
            {
                bIsRequireSoftwareMonitor = true;
            }

            return bIsRequireSoftwareMonitor;
        }

        /// <summary>
        /// The bound here is the IT87XX chip's own temperature count, not this.TemperatureCount.
        /// Exceeding it throws IndexOutOfRangeException rather than ArgumentOutOfRangeException.
        /// </summary>
        public override void GetTemperature(int temperatureIndex, out float targetTemperature)
        {
            int temperIndex = 0;


            targetTemperature = 0;
            if (!this.IsSupported)
            {
                throw new NotSupportedException();
            }
            if (temperatureIndex >= this.m_iteMgr.TemperatureCount)
            {
                throw new IndexOutOfRangeException();
            }

            List<float> temperatureDatas = new List<float>();


            try
            {
                if (this.H2RamFlag)
                {
                    // With H2Ram, index 2 comes from the first reading of the IT8790, or of the
                    // H2Ram manager when no IT8790 exists. Other indices read the IT87XX list at
                    // the same position.
                    if (temperatureIndex == 2)
                    {
                        if (m_ite879xMgr != null)
                        {
                            this.m_ite879xMgr.Update();
                            this.m_ite879xMgr.GetTemperatureHardwareMonitorDatas(ref temperatureDatas);
                        }
                        else
                        {
                            this.m_h2ramMgr.Update();
                            this.m_h2ramMgr.GetTemperatureHardwareMonitorDatas(ref temperatureDatas);
                        }
                        
                        // A short or empty reading leaves the temperature at 0 instead of
                        // throwing; the same holds for the two IT87XX reads below.
                        if (temperatureDatas.Count > 0)
                        {
                            targetTemperature = temperatureDatas[0];
                        }
                    }
                    else
                    {
                        temperIndex = temperatureIndex;

                        this.m_iteMgr.Update();
                        this.m_iteMgr.GetTemperatureHardwareMonitorDatas(ref temperatureDatas);

                        if (temperIndex < temperatureDatas.Count)
                        {
                            targetTemperature = temperatureDatas[temperIndex];
                        }
                    }
                }
                else
                {
                    this.m_iteMgr.Update();
                    this.m_iteMgr.GetTemperatureHardwareMonitorDatas(ref temperatureDatas);
                    if (temperatureIndex < temperatureDatas.Count)
                    {
                        targetTemperature = temperatureDatas[temperatureIndex];
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reports which sensor drives a fan control. The output starts as Unknown and keeps that
        /// value when a check throws.
        /// </summary>
        public override void GetTemperatureInputSelection(int fanControlIndex, ref FanTemperatureInput pTemperatureInputSelection)
        {
            int fCtrlIndex = 0;
            int iVirtualIndex = 0;
            int fanIndex = 0;


            pTemperatureInputSelection = FanTemperatureInput.Unknown;
            if (!IsSupported)
            {
                throw new NotSupportedException();
            }
            if (fanControlIndex >= FanControlCount)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                fanIndex = fanControlIndex;

                if (this.H2RamFlag)
                {
                    fanIndex = fanControlIndex;
                    if (fanControlIndex < this.m_h2ramMgr.FanControlRegisterCount)
                    {
                        // H2Ram-owned controls are asked with the caller's index unchanged.
                        this.m_h2ramMgr.GetTemperatureInputSelection(fanIndex, ref pTemperatureInputSelection);
                    }
                    else
                    {
                        iVirtualIndex = fanControlIndex - this.m_h2ramMgr.FanControlRegisterCount;
                        fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(iVirtualIndex);

                        // Controls beyond the H2Ram span are offset and mapped before asking the
                        // IT87XX chip.
                        this.m_iteMgr.GetTemperatureInputSelection(fCtrlIndex, ref pTemperatureInputSelection);
                    }
                }
                else if (this.TemperatureCount == 2)
                {
                    // A two-input board without H2Ram answers from a fixed rule, without asking
                    // the chip: control 0 reads CPU and every other control reads SYSTEM.
                    if (fanIndex == 0)
                    {
                        pTemperatureInputSelection = FanTemperatureInput.CPU;
                    }
                    else
                    {
                        pTemperatureInputSelection = FanTemperatureInput.SYSTEM;
                    }
                }
                else
                {
                    // All other boards map the index through the fan table before asking the
                    // IT87XX chip.
                    fanIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                    this.m_iteMgr.GetTemperatureInputSelection(fanIndex, ref pTemperatureInputSelection);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Bounds the index by TemperatureCount and takes the name from the input table. The
        /// initial text is always replaced, because RetrieveTemperatureDisplayName assigns its
        /// output before any return.
        /// </summary>
        public override void GetTemperatureDisplayName(int temperatureIndex, out string pDisplayName)
        {
            pDisplayName = "Temperature";
            if (!this.IsSupported)
            {
                throw new NotSupportedException();
            }
            if (temperatureIndex >= this.TemperatureCount)
            {
                throw new ArgumentOutOfRangeException();
            }
            RetrieveTemperatureDisplayName(temperatureIndex, out pDisplayName);
        }

        /// <summary>
        /// Fills temperatures, then fan speeds. The empty catch swallows any failure, so the caller
        /// gets no exception, and each list holds whatever was added before the failure.
        /// </summary>
        public override void GetHardwareMonitorDatas(ref List<float> pTemperatureDatas, ref List<float> pFanSpeedDatas)
        {
            if (!this.IsSupported)
            {
                throw new NotSupportedException();
            }
            try
            {
                // If this throws, the fan list below is never refreshed.
                RetrieveTemperatureHardwareMonitorDatas(ref pTemperatureDatas);
                RetrieveFanHardwareMonitorDatas(ref pFanSpeedDatas);
            }
            catch
            {
            }
        }

        protected virtual void RetrieveTemperatureHardwareMonitorDatas(ref List<float> pTemperatureDatas)
        {
            if (!this.IsSupported)
            {
                throw new NotSupportedException();
            }

            if (pTemperatureDatas.Count > 0)
            {
                // The output list is emptied first, so its contents are only the values added
                // below.
                pTemperatureDatas.Clear();
            }
            try
            {
                // 0x80 converted to float is 128.0; readings equal to it count as NAValue in the
                // checks below.
                float NAValue = Convert.ToSingle(0x80);

                float fTempSYS = 0;
                float fTempPCH = 0;
                List<float> temperatureDatas = new List<float>();

                if (this.H2RamFlag)
                {
                    this.m_iteMgr.Update();
                    this.m_iteMgr.GetTemperatureHardwareMonitorDatas(ref temperatureDatas);

                    // The last IT87XX reading is left out, and index 1 is dropped when the table
                    // marks it Unknown. For example, readings [a, b, c] with a three-input table
                    // add a and b; with the two-input table they add only a.
                    for (int i = 0; i < temperatureDatas.Count - 1; i++)
                    {
                        if ((i == 1) && (this.m_temperatureInputTable[i] == FanTemperatureInput.Unknown))
                        {
                            continue;
                        }

                        pTemperatureDatas.Add(temperatureDatas[i]);
                    }

                    // The IT8790 is preferred when it exists; the H2Ram manager is the fallback.
                    if (this.m_ite879xMgr != null)
                    {
                        this.m_ite879xMgr.Update();
                        this.m_ite879xMgr.GetTemperatureHardwareMonitorDatas(ref temperatureDatas);
                    }
                    else
                    {
                        this.m_h2ramMgr.Update();
                        this.m_h2ramMgr.GetTemperatureHardwareMonitorDatas(ref temperatureDatas);
                    }

                    // The H2Ram side contributes a single value, element 0 of the list as it
                    // stands after that read, appended after the IT87XX values.
                    if (temperatureDatas.Count > 0)
                    {
                        pTemperatureDatas.Add(temperatureDatas[0]);
                    }
                }
                else
                {
                    this.m_iteMgr.Update();
                    this.m_iteMgr.GetTemperatureHardwareMonitorDatas(ref temperatureDatas);

                    // With three configured inputs, every IT87XX reading is taken unchanged.
                    if (this.TemperatureCount == 3)
                    {
                        for (int i = 0; i < temperatureDatas.Count; i++)
                        {
                            pTemperatureDatas.Add(temperatureDatas[i]);
                        }
                    }
                    else
                    {
                        // Any other count reads entries 1 and 2, so the IT87XX list must hold at
                        // least three readings.
                        fTempSYS = temperatureDatas[1];
                        fTempPCH = temperatureDatas[2];
                        // When both are real readings, every slot the table marks Unknown is
                        // dropped. With the two-input table [SYSTEM, Unknown, CPU] and readings
                        // [s, x, c], the result is [s, c].
                        if (fTempSYS != NAValue && fTempPCH != NAValue)
                        {
                            for (int i = 0; i < temperatureDatas.Count; i++)
                            {
                                if ((this.m_temperatureInputTable[i] == FanTemperatureInput.Unknown))
                                {
                                    continue;
                                }

                                pTemperatureDatas.Add(temperatureDatas[i]);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < temperatureDatas.Count; i++)
                            {
                                // When either reading is NAValue, an Unknown slot 1 is kept only
                                // if its own reading is real, and it then ends the list. So [s,
                                // 128, c] gives [s, c], while [s, x, 128] gives [s, x].
                                if (i == 1 && (this.m_temperatureInputTable[i] == FanTemperatureInput.Unknown))
                                {
                                    if (temperatureDatas[i] == NAValue)
                                        continue;

                                    pTemperatureDatas.Add(temperatureDatas[i]);
                                    break;
                                }

                                pTemperatureDatas.Add(temperatureDatas[i]);
                            }
                        }
                    }
                }

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns without touching the list when the IT87XX chip has no tachometers, so any
        /// earlier contents remain.
        /// </summary>
        protected virtual void RetrieveFanHardwareMonitorDatas(ref List<float> pFanSpeeds)
        {
            float fFanSpeed = 0;

            if (this.m_iteMgr.FanTachometerCount == 0)
            {
                return;
            }

            // Otherwise the output is rebuilt from empty.
            if (pFanSpeeds.Count > 0)
            {
                pFanSpeeds.Clear();
            }
            try
            {
                List<float> fanStatus = new List<float>();


                // With H2Ram, the list starts with every IT8790 or H2Ram fan reading, followed by
                // the IT87XX readings. This matches the split RetrieveFanSpeed4it8728 uses, where
                // indices below the H2Ram tachometer count are H2Ram fans.
                if (this.H2RamFlag)
                {
                    if (m_ite879xMgr != null)
                    {
                        this.m_ite879xMgr.Update();
                        this.m_ite879xMgr.GetFanHardwareMonitorDatas(ref fanStatus);
                    }
                    else
                    {
                        this.m_h2ramMgr.Update();
                        this.m_h2ramMgr.GetFanHardwareMonitorDatas(ref fanStatus);
                    }

                
                    for (int i = 0; i < fanStatus.Count; i++)
                    {
                        pFanSpeeds.Add(fanStatus[i]);
                    }
                    // fanStatus is reused for the IT87XX read; the loop below takes its values
                    // from the list as it stands after this call.
                    this.m_iteMgr.Update();
                    this.m_iteMgr.GetFanHardwareMonitorDatas(ref fanStatus);
                }
                else
                {
                    this.m_iteMgr.Update();
                    this.m_iteMgr.GetFanHardwareMonitorDatas(ref fanStatus);
                }
                // Takes exactly FanTachometerCount IT87XX entries, so the reading must hold at
                // least that many.
                if (fanStatus.Count > 0)
                {
                    for (int i = 0; i < this.m_iteMgr.FanTachometerCount; i++)
                    {
                        fFanSpeed = fanStatus[i];
                        pFanSpeeds.Add(fFanSpeed);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Names are the enum member names of the table entries. On a two-input table, index 1
        /// shifts to 2, so [SYSTEM, Unknown, CPU] names index 0 SYSTEM and index 1 CPU. An empty
        /// table or an index past its end gives an empty name.
        /// </summary>
        protected virtual void RetrieveTemperatureDisplayName(int temperatureIndex, out string pDisplayName)
        {
            int temperIndex = 0;


            pDisplayName = string.Empty;

            if (this.m_temperatureInputTable.Count == 0)
            {
                return;
            }
            if (temperatureIndex >= this.m_temperatureInputTable.Count)
            {
                return;
            }

            temperIndex = temperatureIndex;
            if ((temperatureIndex == 1) && (this.m_temperatureInputTable[temperatureIndex] == FanTemperatureInput.Unknown))
            {
                temperIndex++;
            }

            pDisplayName = this.m_temperatureInputTable[temperIndex].ToString();
        }


        /// <summary>
        /// Searches for the chips, then derives counts and flags from them. A missing IT87XX chip
        /// throws NotSupportedException, while a missing H2Ram chip only leaves H2RamFlag false.
        /// </summary>
        private void InitObjects()
        {
            bool fanControl = false;

            try
            {
                IT87XXFinder itFinder = new IT87XXFinder();

                // The IT87XX search makes up to six attempts, sleeping
                // VAL_MAX_IT87XXFINDER_RETRY_WAITTIME after each miss; the H2Ram search below
                // makes two.
                for (int i = 0; i < 6; i++)
                {
                    itFinder.Find(true, out this.m_iteMgr);
                    if (this.m_iteMgr != null)
                    {
                        break;
                    }

                    Thread.Sleep(VAL_MAX_IT87XXFINDER_RETRY_WAITTIME);
                }

                for (int i = 0; i < 2; i++)
                {
                    itFinder.Find(out this.m_h2ramMgr);
                    if (this.m_h2ramMgr != null)
                    {
                        break;
                    }

                    Thread.Sleep(VAL_MAX_IT87XXFINDER_RETRY_WAITTIME);
                }

                // Only checked after both searches, so the H2Ram search runs even when no IT87XX
                // chip answered.
                if (this.m_iteMgr == null)
                {
                    throw new NotSupportedException();
                }

                if (this.m_h2ramMgr != null)
                {
                    // This is the only place m_ite879xMgr is set, so it is non-null only when
                    // H2Ram was found.
                    this.m_ite879xMgr = new IT8790(this.m_h2ramMgr.chip, this.m_h2ramMgr.BaseAddress, this.m_h2ramMgr.GpioAddress, this.m_h2ramMgr.Version);
                }

                for (byte i = 0; i < this.m_iteMgr.FanControlRegisterCount; i++)
                {
                    fanControl = false;
                    this.m_iteMgr.GetFanTachometerEnableStatus(i, out fanControl);
                    if (fanControl)
                    {
                        FanControlCount += 1;
                    }
                }

                // From here on, the control count is the chip's actual register count; the H2Ram
                // registers are added to it below.
                FanControlCount = this.m_iteMgr.ActualFanControlRegisterCount;

                this.IsSupported = true;
                this.MaxPwmValue = this.m_iteMgr.MaxPwmValue;
                this.FanCount += this.m_iteMgr.FanTachometerCount;

                // H2Ram adds its control registers, three fans and one temperature to the counts.
                if (this.m_h2ramMgr != null)
                {
                    this.FanControlCount += this.m_h2ramMgr.FanControlRegisterCount;

                    this.H2RamFlag = true;
                    this.FanCount += 3;
                    this.TemperatureCount += 1;
                }

                // TemperatureCount ends at 3 either way, as 1 + 2 with H2Ram or 3 without;
                // InitObjectsInternal then replaces it.
                this.TemperatureCount += (this.m_h2ramMgr != null) ? 2 : 3;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// The temperature input count comes from FanRelatedWinRegistry and becomes
        /// TemperatureCount, and the table and fan mapping are built from it and from the chip.
        /// </summary>
        private void InitObjectsInternal()
        {
            int nTemperatureInputcount = 0;
            FanRelatedWinRegistry fanWinRegistry = new FanRelatedWinRegistry();

            // The read targets a local that starts at 0, so a read that leaves it unchanged also
            // falls back to 3.
            fanWinRegistry.ReadTemperatureInputCount(ref nTemperatureInputcount);

            if (nTemperatureInputcount == 0)
            {
                nTemperatureInputcount = 3;
            }

            this.TemperatureCount = nTemperatureInputcount;

            // The table builder treats every count other than 2 as three inputs, so
            // TemperatureCount can differ from what the table describes.
            InitTemperatureMappingTable(nTemperatureInputcount);
            InitFanMappingTable();
        }

        /// <summary>
        /// The table always has three entries. A two-input count keeps the middle slot as Unknown
        /// so that index 2 stays CPU, which is why several readers special-case index 1.
        /// </summary>
        private void InitTemperatureMappingTable(int nTemperatureInputCount)
        {
            if (this.m_temperatureInputTable == null)
            {
                this.m_temperatureInputTable = new List<FanTemperatureInput>();
            }
            if (this.m_temperatureInputTable.Count > 0)
            {
                this.m_temperatureInputTable.Clear();
            }

            switch (nTemperatureInputCount)
            {
                case 2:
                    this.m_temperatureInputTable.Add(FanTemperatureInput.SYSTEM);
                    this.m_temperatureInputTable.Add(FanTemperatureInput.Unknown);
                    this.m_temperatureInputTable.Add(FanTemperatureInput.CPU);
                    break;
                case 3:
                default:
                    this.m_temperatureInputTable.Add(FanTemperatureInput.SYSTEM);
                    this.m_temperatureInputTable.Add(FanTemperatureInput.PCH);
                    this.m_temperatureInputTable.Add(FanTemperatureInput.CPU);
                    break;
            }
        }

        private void InitFanMappingTable()
        {
            if (this.m_iteMgr == null)
            {
                return;
            }

            // Other chips use the IT8728F table, as the other chip switches in this class do.
            switch (this.m_iteMgr.chip)
            {
                case Chip.IT8620E:
                    InitFanMappingTable4it8620(this.m_iteMgr.ActualFanControlRegisterCount);
                    break;
                case Chip.IT8728F:
                default:
                    InitFanMappingTable4it8728(this.m_iteMgr.ActualFanControlRegisterCount);
                    break;
            }
        }

        /// <summary>
        /// One or two registers map to themselves. Three and any other count, including 0, get the
        /// three entries 0, 1 and 2.
        /// </summary>
        private void InitFanMappingTable4it8728(int actualFanControlRegisterCount)
        {
            if (this.m_virtual2PhysicalFanControlTable == null)
            {
                this.m_virtual2PhysicalFanControlTable = new VirtualToPhysicalIndexTable();
            }
            if (this.m_virtual2PhysicalFanControlTable.Count > 0)
            {
                this.m_virtual2PhysicalFanControlTable.Clear();
            }


            switch (actualFanControlRegisterCount)
            {
                case 1:
                    this.m_virtual2PhysicalFanControlTable.Add(0);
                    break;
                case 2:
                    this.m_virtual2PhysicalFanControlTable.Add(0);
                    this.m_virtual2PhysicalFanControlTable.Add(1);
                    break;
                case 3:
                default:
                    this.m_virtual2PhysicalFanControlTable.Add(0);
                    this.m_virtual2PhysicalFanControlTable.Add(1);
                    this.m_virtual2PhysicalFanControlTable.Add(2);
                    break;

            }
        }

        /// <summary>
        /// Counts 1 to 4 map to themselves. Five and any other count map virtual 0 to 4 onto
        /// registers 0, 1, 4, 2 and 3, so virtual 2 drives register 4 and virtual 3 drives register
        /// 2.
        /// </summary>
        private void InitFanMappingTable4it8620(int actualFanControlRegisterCount)
        {
            if (this.m_virtual2PhysicalFanControlTable == null)
            {
                this.m_virtual2PhysicalFanControlTable = new VirtualToPhysicalIndexTable();
            }
            if (this.m_virtual2PhysicalFanControlTable.Count > 0)
            {
                this.m_virtual2PhysicalFanControlTable.Clear();
            }


            switch (actualFanControlRegisterCount)
            {
                case 1:
                    this.m_virtual2PhysicalFanControlTable.Add(0);
                    break;
                case 2:
                    this.m_virtual2PhysicalFanControlTable.Add(0);
                    this.m_virtual2PhysicalFanControlTable.Add(1);
                    break;
                case 3:
                    this.m_virtual2PhysicalFanControlTable.Add(0);
                    this.m_virtual2PhysicalFanControlTable.Add(1);
                    this.m_virtual2PhysicalFanControlTable.Add(2);
                    break;
                case 4:
                    this.m_virtual2PhysicalFanControlTable.Add(0);
                    this.m_virtual2PhysicalFanControlTable.Add(1);
                    this.m_virtual2PhysicalFanControlTable.Add(2);
                    this.m_virtual2PhysicalFanControlTable.Add(3);
                    break;
                case 5:
                default:
                    this.m_virtual2PhysicalFanControlTable.Add(0);
                    this.m_virtual2PhysicalFanControlTable.Add(1);
                    this.m_virtual2PhysicalFanControlTable.Add(4);
                    this.m_virtual2PhysicalFanControlTable.Add(2);
                    this.m_virtual2PhysicalFanControlTable.Add(3);
                    break;
            }
        }

        /// <summary>
        /// Indices inside the H2Ram tachometer range get fixed names for 0, 1 and 2, and an empty
        /// name above that. Indices beyond the range continue as System Fan (index - 1), so index 3
        /// becomes System Fan 2 and index 5 becomes System Fan 4.
        /// </summary>
        private void RetrieveFanDisplayName4H2RamFlag(int fanIndex, out string pDisplayName)
        {
            int i = 0;


            pDisplayName = string.Empty;

            if (!this.H2RamFlag)
            {
                return;
            }
            
            if (fanIndex < this.m_h2ramMgr.FanTachometerCount)
            {
                if (fanIndex == 0)
                {
                    pDisplayName = "CPU Fan";
                }
                else if (fanIndex == 1)
                {
                    pDisplayName = "CPU OPT";
                }
                else if (fanIndex == 2)
                {
                    pDisplayName = "System Fan 1";
                }
            }
            else
            {
                i = fanIndex - 1;
                pDisplayName = "System Fan " + i.ToString();
            }
        }

        /// <summary>
        /// Returns an empty name under H2Ram. Otherwise index 0 is CPU Fan, index 4 is CPU OPT, and
        /// every other index n is System Fan n; for example, 3 gives System Fan 3.
        /// </summary>
        private void RetrieveFanDisplayName4it8728(int fanIndex, out string pDisplayName)
        {
            int i = 0;


            pDisplayName = string.Empty;

            if (this.H2RamFlag)
            {
                return;
            }

            if (fanIndex == 0)
            {
                pDisplayName = "CPU Fan";
            }
            else if (fanIndex == 4)
            {
                pDisplayName = "CPU OPT";
            }
            else
            {
                i = fanIndex;
                pDisplayName = "System Fan " + i.ToString();
            }
        }

        /// <summary>
        /// With five IT87XX tachometers, index 1 is CPU OPT and higher indices shift down by one,
        /// so index 4 is System Fan 3. Otherwise each index n above 0 is System Fan n.
        /// </summary>
        private void RetrieveFanDisplayName4it8620(int fanIndex, out string pDisplayName)
        {
            int i = 0;


            pDisplayName = string.Empty;

            if (this.H2RamFlag)
            {
                return;
            }

            if (this.m_iteMgr.FanTachometerCount == 5)
            {
                switch (fanIndex)
                {
                    case 0:
                        pDisplayName = "CPU Fan";
                        break;
                    case 1:
                        pDisplayName = "CPU OPT";
                        break;
                    default:
                        i = fanIndex - 1;
                        pDisplayName = string.Format("System Fan {0}", i);
                        break;
                }
            }
            else
            {
                if (fanIndex == 0)
                {
                    pDisplayName = "CPU Fan";
                }
                else
                {
                    i = fanIndex;
                    pDisplayName = string.Format("System Fan {0}", i);
                }
            }
        }

        /// <summary>
        /// Fixed names for controls 0 to 4; control 5 asks the hardware, and anything above 5 is
        /// the plain System Fan.
        /// </summary>
        private void RetrieveFanControlDisplayName4H2RamFlag(int fanControlIndex, out string pDisplayName)
        {
            pDisplayName = string.Empty;
            if (!this.H2RamFlag)
            {
                return;
            }

            if (fanControlIndex == 0)
            {
                pDisplayName = "CPU Fan";
            }
            else if (fanControlIndex == 1)
            {
                pDisplayName = "CPU OPT";
            }
            else if (fanControlIndex == 2)
            {
                pDisplayName = "System Fan 1";
            }
            else if (fanControlIndex == 3)
            {
                pDisplayName = "System Fan 2";
            }
            else if (fanControlIndex == 4)
            {
                pDisplayName = "System Fan 3";
            }
            else if (fanControlIndex == 5)
            {
                // Control 5 names fans 4 and 5 together when the IT87XX chip reports tachometer 4
                // enabled.
                bool bEnableTachometer4 = false;
                bool bEnableTachometer5 = false;

                this.m_iteMgr.GetFanTachometer4And5EnableStatus(out bEnableTachometer4, out bEnableTachometer5);
                pDisplayName = bEnableTachometer4 ? "System Fan 4 & 5" : "System Fan 4";
            }
            else
            {
                pDisplayName = "System Fan";
            }
        }

        /// <summary>
        /// Names depend on FanControlCount and FanCount. Three controls with five fans name control
        /// 0 CPU Fan &amp; OPT, and three controls with four or five fans name control 2 System Fan
        /// 2 &amp; 3. Indices above 2, and index 2 with other than three controls, get the plain
        /// System Fan.
        /// </summary>
        private void RetrieveFanControlDisplayName(int fanControlIndex, out string pDisplayName)
        {
            pDisplayName = string.Empty;
            if (this.H2RamFlag)
            {
                return;
            }

            if (fanControlIndex == 0)
            {
                if (this.FanControlCount == 3 && this.FanCount == 5)
                {
                    pDisplayName = "CPU Fan & OPT";
                }
                else
                {
                    pDisplayName = "CPU Fan";
                }
            }
            else if (fanControlIndex == 1)
            {
                pDisplayName = "SYSTEM Fan 1";
            }
            else if (fanControlIndex == 2)
            {
                if (this.FanControlCount == 3)
                {
                    if (this.FanCount == 5 || this.FanCount == 4)
                    {
                        pDisplayName = "System Fan 2 & 3";
                        return;
                    }
                }

                if (this.FanControlCount == 3)
                {
                    pDisplayName = "System Fan 2";
                }
                else
                {
                    pDisplayName = "System Fan";
                }
            }
            else
            {
                pDisplayName = "System Fan";
            }
        }

        /// <summary>
        /// Same rule as RetrieveFanDisplayName4it8620, but keyed on FanCount instead of the chip's
        /// tachometer count; for example, five fans name control 3 System Fan 2.
        /// </summary>
        private void RetrieveFanControlDisplayName4it8620(int fanControlIndex, out string pDisplayName)
        {
            int i = 0;


            pDisplayName = string.Empty;
            if (this.H2RamFlag)
            {
                return;
            }

            if (this.FanCount == 5)
            {
                switch (fanControlIndex)
                {
                    case 0:
                        pDisplayName = "CPU Fan";
                        break;
                    case 1:
                        pDisplayName = "CPU OPT";
                        break;
                    default:
                        i = fanControlIndex - 1;
                        pDisplayName = string.Format("System Fan {0}", i);
                        break;
                }
            }
            else
            {
                if (fanControlIndex == 0)
                {
                    pDisplayName = "CPU Fan";
                }
                else
                {
                    pDisplayName = string.Format("System Fan {0}", fanControlIndex);
                }
            }
        }

        /// <summary>
        /// H2Ram fan indices below its tachometer count read the IT8790 or H2Ram list. Larger
        /// indices subtract that count and read the IT87XX list at the remainder, without the fan
        /// table; with 3 H2Ram tachometers, index 4 reads IT87XX entry 1.
        /// </summary>
        private void RetrieveFanSpeed4it8728(int fanIndex, out float fanSpeed)
        {
            int fIndex = 0;


            try
            {
                fanSpeed = 0;

                fIndex = fanIndex;
                List<float> fanStatus = new List<float>();


                if (this.H2RamFlag)
                {
                    if (fIndex < this.m_h2ramMgr.FanTachometerCount)
                    {
                        if (this.m_ite879xMgr != null)
                        {
                            this.m_ite879xMgr.Update();
                            this.m_ite879xMgr.GetFanHardwareMonitorDatas(ref fanStatus);
                        }
                        else
                        {
                            this.m_h2ramMgr.Update();
                            this.m_h2ramMgr.GetFanHardwareMonitorDatas(ref fanStatus);
                        }
                    }
                    else
                    {
                        fIndex -= this.m_h2ramMgr.FanTachometerCount;
                        this.m_iteMgr.Update();
                        this.m_iteMgr.GetFanHardwareMonitorDatas(ref fanStatus);
                    }
                }
                else
                {
                    this.m_iteMgr.Update();
                    this.m_iteMgr.GetFanHardwareMonitorDatas(ref fanStatus);
                }
                // Applies to both branches, after fIndex may have been shifted onto the IT87XX
                // list; an index past the list leaves the speed at 0.
                if (fIndex < fanStatus.Count)
                {
                    fanSpeed = fanStatus[fIndex];
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Like RetrieveFanSpeed4it8728, except IT87XX entries are chosen through the fan-control
        /// mapping table, so tachometers follow the same reordering as controls. Without H2Ram and
        /// with the five-entry table, index 2 reads entry 4.
        /// </summary>
        private void RetrieveFanSpeed4it8620(int fanIndex, out float fanSpeed)
        {
            int fCtrlIndex = 0;
            int iVirtualIndex = 0;


            fCtrlIndex = 0;
            iVirtualIndex = 0;

            List<float> fanStatus = new List<float>();
            fanSpeed = 0;
            try
            {
                if (this.H2RamFlag)
                {
                    if (fanIndex < this.m_h2ramMgr.FanTachometerCount)
                    {
                        if (this.m_ite879xMgr != null)
                        {
                            this.m_ite879xMgr.Update();
                            this.m_ite879xMgr.GetFanHardwareMonitorDatas(ref fanStatus);
                        }
                        else
                        {
                            this.m_h2ramMgr.Update();
                            this.m_h2ramMgr.GetFanHardwareMonitorDatas(ref fanStatus);
                        }

                        if (fanIndex < fanStatus.Count)
                        {
                            fanSpeed = fanStatus[fanIndex];
                        }
                    }
                    else
                    {
                        // Removes the H2Ram tachometer span, then maps the remainder through the
                        // control table.
                        iVirtualIndex = fanIndex - this.m_h2ramMgr.FanTachometerCount;
                        fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(iVirtualIndex);

                        this.m_iteMgr.Update();
                        this.m_iteMgr.GetFanHardwareMonitorDatas(ref fanStatus);

                        if (fCtrlIndex < fanStatus.Count)
                        {
                            fanSpeed = fanStatus[fCtrlIndex];
                        }
                    }
                }
                else
                {
                    this.m_iteMgr.Update();
                    this.m_iteMgr.GetFanHardwareMonitorDatas(ref fanStatus);
                    // The mapping happens after the read, but on the same table, so the caller's
                    // index is treated as a virtual control index.
                    fCtrlIndex = this.m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanIndex);
                    if (fCtrlIndex < fanStatus.Count)
                    {
                        fanSpeed = fanStatus[fCtrlIndex];
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes only the entry at slopeIndex. With UsingExtendedTemperature, the entry is passed
        /// through RetrieveProtectValueForExtendedTemperature into a fresh config, and that config
        /// is written. Otherwise the caller's entry goes to the chip itself.
        /// </summary>
        private void WriteProtectValue2it8728(int fanControlIndex, int slopeIndex, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs)
        {
            try
            {
                SmartGuardianFanConfig pSmartGuardianConfig;
                SmartGuardianFanConfig pMSIConfig;

                int fCtrlIndex = fanControlIndex;

                if (this.UsingExtendedTemperature)
                {
                    pMSIConfig = new SmartGuardianFanConfig();
                    pSmartGuardianConfig = smartGuardianFanConfigs[slopeIndex];
                    RetrieveProtectValueForExtendedTemperature(ref pSmartGuardianConfig, ref pMSIConfig);
                    this.m_iteMgr.SetFanSmartGuardianConfig(fCtrlIndex, ref pMSIConfig);
                }
                else
                {
                    pSmartGuardianConfig = smartGuardianFanConfigs[slopeIndex];
                    this.m_iteMgr.SetFanSmartGuardianConfig(fCtrlIndex, ref pSmartGuardianConfig);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Single-config counterpart of WriteProtectValue2it8728, with the same
        /// extended-temperature choice. SetProtectValue calls it for every IT87XX chip type, not
        /// only IT8620E.
        /// </summary>
        private void WriteProtectValue2it8620(int fanControlIndex, ref SmartGuardianFanConfig smartGuardianFanConfig)
        {
            try
            {
                SmartGuardianFanConfig pMSIConfig;

                int fCtrlIndex = fanControlIndex;
                if (this.UsingExtendedTemperature)
                {
                    pMSIConfig = new SmartGuardianFanConfig();
                    RetrieveProtectValueForExtendedTemperature(ref smartGuardianFanConfig, ref pMSIConfig);
                    this.m_iteMgr.SetFanSmartGuardianConfig(fCtrlIndex, ref pMSIConfig);
                }
                else
                {
                    this.m_iteMgr.SetFanSmartGuardianConfig(fCtrlIndex, ref smartGuardianFanConfig);
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
