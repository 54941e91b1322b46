/*
 * Regulates motherboard fans through an ITE manager (m_iteMgr) and, on some health groups, an
 * additional H2Ram manager, and presents both as one flat index space. Construction settles the
 * board's health group, detecting it when MHID_Unknown is passed. It then locates the hardware
 * managers and builds per-group tables that map virtual fan-control, tachometer and temperature
 * indices to physical ones, and finally replaces the fan counts with fixed per-group values. When
 * H2RamFlag is set, the lowest virtual indices address the H2Ram side and the rest are shifted
 * down by the H2Ram count before being mapped onto the ITE chip. Setters build or forward
 * SmartGuardian configurations along these paths, readers call Update on a manager before
 * collecting its data, and display names come from fixed naming schemes chosen per group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Norrano.EnvironemntControl.Sensor;
using Norrano.EnvironemntControl.CoolingDevice;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan.Intel
{
    /// <summary>
    /// Fan regulator whose behaviour is selected by the health group stored in HealthNumber. Each
    /// hardware-facing entry point sends a virtual index either to the H2Ram manager or, through a
    /// virtual-to-physical table, to the ITE manager. All tables and counts are built once during
    /// construction and are not rebuilt by any public method.
    /// </summary>
    internal class FanRegulatorEx2 : FanRegulatorEx
    {
        private const int VAL_MAX_EC_FANCONTROL = (int)3;       // max fan control of EC
        
        /// <summary>
        /// One flag per virtual fan-control index, built by InitFanControlSupportTable from
        /// FanControlCount and from which managers were found; a false entry marks a control whose
        /// backing manager is absent.
        /// </summary>
        private List<bool> m_fanControlEnableTable;
        /// <summary>
        /// Created on demand by the constructor or InitObjects; it supplies the detected group
        /// number and decides whether a group is accepted at all.
        /// </summary>
        private MotherboardHealthIdentifier m_mbHealthIdentifier;
        /// <summary>
        /// Maps a virtual tachometer index, counted after any H2Ram tachometers, to a physical
        /// index into the ITE manager's fan-speed list. It is filled per health group by
        /// InitFanTachometerTable, which throws if the result would be empty.
        /// </summary>
        protected VirtualToPhysicalIndexTable m_virtual2PhysicalFanTachometerTable;

        #region Constructor
        /// <summary>
        /// Detection and every initialisation step run inside the chained constructor, so an
        /// unsupported board or a missing ITE chip surfaces here as NotSupportedException.
        /// </summary>
        public FanRegulatorEx2()
            :this(MotherboardHealthIdentification.MHID_Unknown)
        {
            // Auto retrieve the health number.
        }

        /// <summary>
        /// Settles the health group first and then hands it to InitObjects, which rejects
        /// unsupported groups and builds all managers and tables. InitObjects calls virtual Init
        /// methods, so a derived override runs before the derived constructor body has executed.
        /// </summary>
        public FanRegulatorEx2(MotherboardHealthIdentification healthid):base()
        {
            MotherboardHealthIdentification tempHealth = MotherboardHealthIdentification.MHID_Unknown;


            // Only MHID_Unknown triggers detection; any other value is taken as given and is still
            // checked by InitObjects.
            if (healthid == MotherboardHealthIdentification.MHID_Unknown)
            {
                if (m_mbHealthIdentifier == null)
                    m_mbHealthIdentifier = new MotherboardHealthIdentifier();

                // Whatever group is reported here, including one that is still unknown, is passed
                // on unchanged, so a failed detection ends in the NotSupportedException thrown by
                // InitObjects.
                m_mbHealthIdentifier.GetGroupNumber(out tempHealth);
            }
            else
            {
                tempHealth = healthid;
            }

            // Running this last keeps the constructor's result tied to a single health value,
            // which InitObjects stores in HealthNumber before any table is built.
            InitObjects(tempHealth);
            
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Written only by InitObjects before the Init methods run, so every table builder and
        /// every later call sees the same group. It selects display-name schemes, the F001
        /// temperature-input overload and the A003 patches.
        /// </summary>
        public MotherboardHealthIdentification HealthNumber
        {
            get;
            protected set;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Writes the SmartGuardian curve for one virtual fan control. On the H2Ram side the whole
        /// collection is handed over and slopeIndex plays no part; on the ITE side only the entry
        /// at slopeIndex is written. For example, on B001 without H2Ram, fanControlIndex 2 is
        /// mapped through the table 0,1,4,2,3 to physical control 4.
        /// </summary>
        public override void SetProtectValue(
                                                int fanControlIndex, 
                                                int slopeIndex, 
                                                ref SmartGuardianFanConfigCollection smartGuardianFanConfigs
                                            )
        {
            int setIndex = 0;
            int iteVirIdx = 0;

            // Only the upper bounds are checked; negative indices pass these guards and reach the
            // table lookup or the collection indexer.
            if (fanControlIndex >= FanControlCount)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            // An empty collection is rejected before slopeIndex is compared, so a Count of zero
            // always yields ArgumentOutOfRangeException even when slopeIndex is zero.
            if (smartGuardianFanConfigs.Count == 0)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            if (slopeIndex >= smartGuardianFanConfigs.Count)
            {
                throw new System.ArgumentOutOfRangeException();
            }

            try
            {
                // With H2Ram present the virtual space starts with the H2Ram fan-control
                // registers, followed by the ITE controls listed in the mapping table.
                if (H2RamFlag)
                {
                    if (fanControlIndex < m_h2ramMgr.FanControlRegisterCount)
                    {
                        setIndex = fanControlIndex;
                        m_h2ramMgr.SetFanSmartGuardianConfig(setIndex, ref smartGuardianFanConfigs);
                    }
                    else
                    {
                        // Removes the H2Ram block so the remaining offset indexes the ITE mapping
                        // table; with 3 H2Ram registers, fanControlIndex 5 becomes table slot 2.
                        iteVirIdx = fanControlIndex - m_h2ramMgr.FanControlRegisterCount;
                        setIndex = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(iteVirIdx);
                        WriteProtectValue2it8620(setIndex, slopeIndex, ref smartGuardianFanConfigs);
                    }

                }
                else
                {
                    setIndex = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                    WriteProtectValue2it8620(setIndex, slopeIndex, ref smartGuardianFanConfigs);
                }
            }
            catch
            {
                // Rethrows the original exception unchanged, so hardware failures reach the caller
                // with their stack trace intact; the same pattern repeats in the methods below.
                throw;
            }
 
        }

        /// <summary>
        /// Same routing as the collection overload, but in calibrate mode an H2Ram control gets
        /// ResetCalibrationPwm instead of a new curve. The ITE path ignores bCalibrateMode
        /// entirely, and neither the collection size nor slopeIndex is validated here.
        /// </summary>
        public override void SetProtectValue(
                                                int fanControlIndex, 
                                                int slopeIndex,
                                                bool bCalibrateMode, 
                                                ref SmartGuardianFanConfigCollection smartGuardianFanConfigs
                                            )
        {
            int setIndex = 0;
            int iteVirIdx = 0;

            if (fanControlIndex >= FanControlCount)
            {
                throw new System.ArgumentOutOfRangeException();
            }

            try
            {
                if (H2RamFlag)
                {
                    if (fanControlIndex < m_h2ramMgr.FanControlRegisterCount)
                    {
                        setIndex = fanControlIndex;

                        if (bCalibrateMode)
                        {                            
                            // ResetCalibrationPwm takes no index, so on the H2Ram side calibrate
                            // mode is reset as a whole regardless of which H2Ram control was
                            // addressed.
                            m_h2ramMgr.ResetCalibrationPwm();                            
                        }
                        else
                        {
                            m_h2ramMgr.SetFanSmartGuardianConfig(setIndex, ref smartGuardianFanConfigs);
                        }
                    }
                    else
                    {
                        iteVirIdx = fanControlIndex - m_h2ramMgr.FanControlRegisterCount;
                        setIndex = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(iteVirIdx);
                        WriteProtectValue2it8620(setIndex, slopeIndex, ref smartGuardianFanConfigs);
                    }

                }
                else
                {
                    setIndex = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                    WriteProtectValue2it8620(setIndex, slopeIndex, ref smartGuardianFanConfigs);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Variant for a single configuration. The H2Ram manager only accepts collections, so the
        /// entry is wrapped in a new one-element collection; on the ITE side it is written directly
        /// after the index is mapped.
        /// </summary>
        public override void SetProtectValue(
                                                int fanControlIndex, 
                                                ref SmartGuardianFanConfig smartGuardianFanConfig
                                            )
        {
            int protestIndex = 0;
            int iteVirIdx = 0;

            if (fanControlIndex >= FanControlCount)
            {
                throw new System.ArgumentOutOfRangeException();
            }

            try
            {
                if (H2RamFlag)
                {
                    if (fanControlIndex < m_h2ramMgr.FanControlRegisterCount)
                    {
                        protestIndex = fanControlIndex;
                        // A fresh collection is built on every call, so the H2Ram manager receives
                        // exactly this one configuration at position zero.
                        SmartGuardianFanConfigCollection smartGuardianFanConfigCollection = new SmartGuardianFanConfigCollection();
                        smartGuardianFanConfigCollection.Add(smartGuardianFanConfig);
                        m_h2ramMgr.SetFanSmartGuardianConfig(protestIndex, ref smartGuardianFanConfigCollection);
                    }
                    else
                    {
                        iteVirIdx = fanControlIndex - m_h2ramMgr.FanControlRegisterCount;
                        protestIndex = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(iteVirIdx);
                        WriteProtectValue2it8620(protestIndex, ref smartGuardianFanConfig);
                    }

                }
                else
                {
                    protestIndex = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                    WriteProtectValue2it8620(protestIndex, ref smartGuardianFanConfig);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads one fan's speed, leaving 0 when the physical index lies beyond the list returned
        /// by the manager. The tachometer space starts with the H2Ram tachometers, read from the
        /// IT8790 manager when one exists, and continues with the ITE tachometers mapped through
        /// m_virtual2PhysicalFanTachometerTable. Update is called on the chosen manager right
        /// before its data is read.
        /// </summary>
        public override void GetFanSpeed(int fanIndex, out float fanSpeed)
        {
            int phyIndex;
            int iteVirIdx = 0;

            try
            {
                // Set before any hardware access so every path that skips the assignment below
                // still returns a defined value of 0.
                fanSpeed = 0.0f;
                List<float> fanSpeeds = new List<float>();
                if (H2RamFlag)
                {
                    if (fanIndex < m_h2ramMgr.FanTachometerCount)
                    {
                        // The IT8790 manager is created in InitFanObjects only when an H2Ram
                        // manager was found; when it is missing, the H2Ram manager is read
                        // directly.
                        if (m_ite879xMgr != null)
                        {
                            m_ite879xMgr.Update();
                            m_ite879xMgr.GetFanHardwareMonitorDatas(ref fanSpeeds);
                        }
                        else
                        {
                            m_h2ramMgr.Update();
                            m_h2ramMgr.GetFanHardwareMonitorDatas(ref fanSpeeds);
                        }
                        

                        if (fanIndex < fanSpeeds.Count)
                        {
                            fanSpeed = fanSpeeds[fanIndex];
                        }
                    }
                    else
                    {
                        // Example: with 3 H2Ram tachometers on A001, fanIndex 5 gives offset 2,
                        // and the table 0,1,2,3 maps that to physical tachometer 2.
                        iteVirIdx = fanIndex - m_h2ramMgr.FanTachometerCount;

                        phyIndex = m_virtual2PhysicalFanTachometerTable.Virtual2PhysicalIndex(iteVirIdx);

                        m_iteMgr.Update();
                        m_iteMgr.GetFanHardwareMonitorDatas(ref fanSpeeds);

                        // The bound check guards against a table entry that exceeds the manager's
                        // list, such as the 5 used by E004; the speed then stays 0 instead of
                        // throwing.
                        if (phyIndex < fanSpeeds.Count)
                        {
                            fanSpeed = fanSpeeds[phyIndex];
                        }
                    }
                }
                else
                {
                    // Without H2Ram the whole virtual space belongs to the ITE chip, so fanIndex
                    // goes straight into the tachometer table.
                    m_iteMgr.Update();
                    m_iteMgr.GetFanHardwareMonitorDatas(ref fanSpeeds);
                    phyIndex = m_virtual2PhysicalFanTachometerTable.Virtual2PhysicalIndex(fanIndex);
                    if (phyIndex < fanSpeeds.Count)
                    {
                        fanSpeed = fanSpeeds[phyIndex];
                    }

                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// bSwitchFanIndex is not consulted; the call behaves exactly like the two-argument
        /// overload.
        /// </summary>
        public override void GetFanSpeed(int fanIndex, bool bSwitchFanIndex, out float fanSpeed)
        {
            GetFanSpeed(fanIndex, out fanSpeed);
        }

        /// <summary>
        /// Requires a supported regulator but does not range-check fanIndex; the naming scheme is
        /// picked from HealthNumber, and groups without a scheme in RetrieveFanDisplayName return
        /// an empty string.
        /// </summary>
        public override void GetFanDisplayName(int fanIndex, out string pDisplayName)
        {
            pDisplayName = string.Empty;

            if (!IsSupported)
            {
                throw new System.NotSupportedException();
            }

            RetrieveFanDisplayName(HealthNumber, fanIndex, out pDisplayName);
        }

        /// <summary>
        /// Unlike GetFanDisplayName, this checks fanControlIndex against FanControlCount before
        /// naming it; groups that no scheme covers still yield an empty string.
        /// </summary>
        public override void GetFanControlDisplayName(int fanControlIndex, out string pDisplayName)
        {
            pDisplayName = string.Empty;

            if (!IsSupported)
            {
                throw new System.NotSupportedException();
            }

            if (fanControlIndex >= FanControlCount)
            {
                throw new System.ArgumentOutOfRangeException();
            }

            RetrieveFanControlDisplayName(HealthNumber, fanControlIndex, out pDisplayName);
        }

        /// <summary>
        /// Programs a calibration curve that starts at the requested duty at 50 degrees and climbs
        /// linearly to full duty at 80 degrees. Example: with MaxPwmValue 200 and pwmPercentage 40,
        /// StartPWM is 80 and Slope is (200 - 80) / 30 = 4. The H2Ram side receives only StartPWM;
        /// the ITE side receives the whole configuration. fanControlIndex is not range-checked
        /// here.
        /// </summary>
        public override void SetCalibrationPwm(int fanControlIndex, byte pwmPercentage)
        {
            int iteIndex = 0;
            SmartGuardianFanConfig sgfConfig = new SmartGuardianFanConfig();
            float MaxPwmValue = 0;
            float StartTemperature = 0.0f;
            float FullTemperature = 0.0f;
            float StartPwmValue = 0.0f;
            float FullPwmValue = 0.0f;
            float Slope = 0.0f;

            try
            {
                MaxPwmValue = m_iteMgr.MaxPwmValue;
                // Scales the percentage into the ITE chip's PWM range; Math.Floor below then
                // truncates a fractional result, so 33 percent of 200 gives 66.
                StartPwmValue = pwmPercentage * (MaxPwmValue / 100.0f);
                StartTemperature = 50.0f;
                FullTemperature = 80.0f;
                FullPwmValue = m_iteMgr.MaxPwmValue;
                // The slope is the PWM rise per degree across the 30-degree band between start and
                // full-speed temperature.
                Slope = (FullPwmValue - StartPwmValue)/(FullTemperature - StartTemperature);
                sgfConfig.TemperatureLimitValueOfFanOff    = 0;
                sgfConfig.TemperatureLimitValueOfFanStart  = (byte)StartTemperature;
                sgfConfig.TemperatureLimitValueOfFanFullSpeed = (byte)FullTemperature;
                sgfConfig.StartPWM = (byte)System.Math.Floor(StartPwmValue);
                sgfConfig.Slope = Slope;
                sgfConfig.DeltaTemperature = 3;
                sgfConfig.TargetZoneBoundary = 0;

                // MaxPwmValue is always read from the ITE manager, so even an H2Ram control's
                // StartPWM is scaled to the ITE range.
                if (H2RamFlag)
                {
                    if (fanControlIndex < m_h2ramMgr.FanControlRegisterCount)
                    {
                        // No index is passed, so the calibration duty applies to the H2Ram side as
                        // a whole, not just to the addressed control.
                        m_h2ramMgr.SetCalibrationPwm(sgfConfig.StartPWM);
                    }
                    else
                    {
                        // Same offset-then-map step used by SetProtectValue: the H2Ram register
                        // count is subtracted before the mapping table is consulted.
                        iteIndex = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex - m_h2ramMgr.FanControlRegisterCount);
                        m_iteMgr.SetFanSmartGuardianConfig(iteIndex, ref sgfConfig);
                    }

                }
                else
                {
                    iteIndex = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                    m_iteMgr.SetFanSmartGuardianConfig(iteIndex, ref sgfConfig);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Approximates a fixed duty by programming a curve that starts at the requested PWM at 70
        /// degrees and reaches full speed at 71 degrees. The H2Ram side receives only the PWM value
        /// through an integer overload; the ITE side receives the whole configuration.
        /// fanControlIndex is not range-checked.
        /// </summary>
        public override void SetFanSpeedFixedMode(int fanControlIndex, byte pwmPercentage)
        {
            int iteIndex = 0;
            SmartGuardianFanConfig sgfConfig = new SmartGuardianFanConfig();
            float MaxPwmValue = 0;
            float StartTemperature = 0.0f;
            float FullTemperature = 0.0f;
            float StartPwmValue = 0.0f;
            float FullPwmValue = 0.0f;
            float Slope = 0.0f;

            try
            {
                MaxPwmValue = m_iteMgr.MaxPwmValue;
                // Same percentage-to-PWM scaling as SetCalibrationPwm; 50 percent of 200 yields a
                // StartPWM of 100.
                StartPwmValue = pwmPercentage * (MaxPwmValue / 100.0f);
                StartTemperature = 70.0f;// Keep this setting to avoid protected by hardware.
                FullTemperature = 71.0f;
                FullPwmValue = m_iteMgr.MaxPwmValue;
                Slope = (FullPwmValue - StartPwmValue) / (FullTemperature - StartTemperature);
                sgfConfig.TemperatureLimitValueOfFanOff = 0;
                sgfConfig.TemperatureLimitValueOfFanStart = (byte)StartTemperature;
                sgfConfig.TemperatureLimitValueOfFanFullSpeed = (byte)FullTemperature;
                sgfConfig.StartPWM = (byte)System.Math.Floor(StartPwmValue);
                // The computed slope is reduced to a flag: at 100 percent StartPWM equals
                // FullPwmValue, so the slope is 0 and 0 is stored; any lower percentage stores 1.
                sgfConfig.Slope = (Slope == 0) ? 0 : 1;
                sgfConfig.DeltaTemperature = 3;
                sgfConfig.TargetZoneBoundary = 0;

                if (H2RamFlag)
                {
                    if (fanControlIndex < m_h2ramMgr.FanControlRegisterCount)
                    {
                        // The integer overload carries only the start PWM, so the temperature
                        // limits and slope built above are not used on the H2Ram side.
                        m_h2ramMgr.SetFanSmartGuardianConfig(fanControlIndex, (int)sgfConfig.StartPWM);
                    }
                    else
                    {
                        iteIndex = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex - m_h2ramMgr.FanControlRegisterCount);
                        m_iteMgr.SetFanSmartGuardianConfig(iteIndex, ref sgfConfig);
                    }

                }
                else
                {
                    iteIndex = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);
                    m_iteMgr.SetFanSmartGuardianConfig(iteIndex, ref sgfConfig);
                }
            }
            catch
            {
                throw;
            }
 
        }

        /// <summary>
        /// Reports which temperature source drives one fan control. H2Ram controls ask the H2Ram
        /// manager. ITE controls are mapped through the table and queried with the extra true
        /// argument on F001. Only the ITE results reached through the H2Ram branch are then passed
        /// through PatchTemperatureInputSelection.
        /// </summary>
        public override void GetTemperatureInputSelection(
                                                            int fanControlIndex, 
                                                            ref FanTemperatureInput pTemperatureInputSelection
                                                         )
        {
            int iteIndex = 0;
            // Preset so the caller sees Unknown if one of the guards below throws.
            pTemperatureInputSelection = FanTemperatureInput.Unknown;

            if (!IsSupported)
            {
                throw new System.NotSupportedException();
            }

            if (fanControlIndex >= FanControlCount)
            {
                throw new System.ArgumentOutOfRangeException();
            }

            try
            {
                if (H2RamFlag)
                {
                    if (fanControlIndex < m_h2ramMgr.FanControlRegisterCount)
                    {
                        m_h2ramMgr.GetTemperatureInputSelection(fanControlIndex, ref pTemperatureInputSelection);
                    }
                    else
                    {
                        iteIndex = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex - m_h2ramMgr.FanControlRegisterCount);
                        var healthNumber = HealthNumber;

                        // F001 is the only group that uses the three-argument overload of
                        // GetTemperatureInputSelection.
                        if (healthNumber == MotherboardHealthIdentification.MHID_F001)
                        {
                            m_iteMgr.GetTemperatureInputSelection(iteIndex, true, ref pTemperatureInputSelection);
                        }
                        else
                        {
                            m_iteMgr.GetTemperatureInputSelection(iteIndex, ref pTemperatureInputSelection);
                        }

                        // The value is both source and destination, so the patch rewrites it in
                        // place; for A003 a reported SYSTEM becomes SYSTEM2 and every other value
                        // is left as it is.
                        PatchTemperatureInputSelection(HealthNumber, pTemperatureInputSelection, ref pTemperatureInputSelection);
                    }

                }
                else
                {
                    // This branch has no patch step, so values reported by the ITE manager are
                    // returned as given.
                    iteIndex = m_virtual2PhysicalFanControlTable.Virtual2PhysicalIndex(fanControlIndex);

                    var healthNumber = HealthNumber;

                    if (healthNumber == MotherboardHealthIdentification.MHID_F001)
                    {
                        m_iteMgr.GetTemperatureInputSelection(iteIndex, true, ref pTemperatureInputSelection);
                    }
                    else
                    {
                        m_iteMgr.GetTemperatureInputSelection(iteIndex, ref pTemperatureInputSelection);
                    }
                    
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Refills both caller lists with current temperatures and fan speeds. Any exception raised
        /// by either retrieval is caught and discarded, so after a failure the lists may be empty,
        /// partially filled, or hold temperatures without speeds.
        /// </summary>
        public override void GetHardwareMonitorDatas(
                                                        ref List<float> pTemperatureDatas,
                                                        ref List<float> pFanSpeedDatas
                                                    )
        {
            if (!IsSupported)
            {
                throw new System.NotSupportedException();
            }
            
            try
            {
                // Temperatures are gathered first; if that step throws, the fan-speed list is not
                // touched at all.
                RetrieveTemperatureHardwareMonitorDatas(ref pTemperatureDatas);
                RetrieveFanHardwareMonitorDatas(ref pFanSpeedDatas);
            }
            catch
            { 
                
            }
        }
        #endregion
        #region Private/Protected Methods

        /// <summary>
        /// Locates the hardware managers and derives initial counts from them. A001-A003, E008 and
        /// E009 also search for the H2Ram manager, while every other group searches only for the
        /// ITE chip. A missing ITE manager makes the whole regulator unsupported. The counts set
        /// here are later replaced by InitFanRelativeVariables for every group that method lists.
        /// </summary>
        protected void InitFanObjects(MotherboardHealthIdentification healthNumber)
        {
            // Returns at once if an ITE manager already exists, so repeated calls neither search
            // again nor add to FanCount a second time.
            if (m_iteMgr != null)
            {
                return;
            }

            try
            {
                
                IT87XXFinder iteFinder = new IT87XXFinder();
                bool find2it8620e = false;
                bool find2h2ram = false;
                int iCnt = 0;
                
                // The A and E008/E009 groups share identical settings in two separate case blocks;
                // every other group skips the H2Ram search entirely.
                switch (healthNumber)
                {
                    case MotherboardHealthIdentification.MHID_A001:
                    case MotherboardHealthIdentification.MHID_A002:
                    case MotherboardHealthIdentification.MHID_A003:
                        find2it8620e = true;
                        find2h2ram = true;
                        break;

                    case MotherboardHealthIdentification.MHID_E008:
                    case MotherboardHealthIdentification.MHID_E009:
                        find2it8620e = true;
                        find2h2ram = true;
                        break;

                    default:
                        find2it8620e = true;
                        find2h2ram = false;
                        break;
                }

                if (find2it8620e)
                {
                    // Up to six attempts, sleeping after each failed one, including the last; the
                    // worst case adds six waits of VAL_MAX_IT87XXFINDER_RETRY_WAITTIME.
                    for (iCnt = 0; iCnt < 6; iCnt++)
                    {
                        iteFinder.Find(true, out m_iteMgr);
                        if (m_iteMgr != null)
                        {
                            break;
                        }

                        System.Threading.Thread.Sleep(VAL_MAX_IT87XXFINDER_RETRY_WAITTIME);
                    }
                }

                if (find2h2ram)
                {
                    for (iCnt = 0; iCnt < 2; iCnt++)
                    {
                        // Up to two attempts for the H2Ram manager. Failing to find it is not an
                        // error: H2RamFlag simply stays unset and all indices go to the ITE chip.
                        iteFinder.Find(out m_h2ramMgr);
                        if (m_h2ramMgr != null)
                        {
                            break;
                        }

                        System.Threading.Thread.Sleep(VAL_MAX_IT87XXFINDER_RETRY_WAITTIME);
                    }
                }

                // Only the ITE manager is mandatory; without it construction stops here with
                // NotSupportedException.
                if (m_iteMgr == null)
                {
                    throw new System.NotSupportedException();
                }

                if (m_h2ramMgr != null)
                {
                    // The IT8790 manager is built from the H2Ram manager's chip, addresses and
                    // version. The readers prefer it over the H2Ram manager for fan speeds and
                    // temperatures.
                    m_ite879xMgr = new IT8790(m_h2ramMgr.chip, m_h2ramMgr.BaseAddress, m_h2ramMgr.GpioAddress, m_h2ramMgr.Version);
                }

                // Detected counts: ITE control registers plus H2Ram control registers, and ITE
                // tachometers plus three H2Ram fans; these are provisional until
                // InitFanRelativeVariables runs.
                FanControlCount = m_iteMgr.ActualFanControlRegisterCount;    // Init fan control count
                IsSupported = true;
                MaxPwmValue = m_iteMgr.MaxPwmValue;
                FanCount += m_iteMgr.FanTachometerCount;

                // H2RamFlag is set only here and only when the H2Ram manager was found, which
                // switches every public method into the split index space.
                if (m_h2ramMgr != null)
                {
                    FanControlCount += m_h2ramMgr.FanControlRegisterCount;
                    H2RamFlag = true;
                    FanCount += 3;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Overwrites FanControlCount and FanCount with fixed values per group, replacing what
        /// InitFanObjects derived from the hardware. For the H2Ram-capable groups each control
        /// count equals the mapping-table length plus three: A001 has 4 table entries and a count
        /// of 7, A003 has 2 and a count of 5. A group not listed here keeps the detected counts.
        /// </summary>
        protected virtual void InitFanRelativeVariables(MotherboardHealthIdentification healthid)
        {
            switch (healthid)
            {
                case MotherboardHealthIdentification.MHID_A001:
                    {
                        FanControlCount = 7;
                        FanCount = 7;
                    }
                    break;

                case MotherboardHealthIdentification.MHID_A002:
                    {
                        FanControlCount = 6;
                        FanCount = 6;
                    }
                    break;

                case MotherboardHealthIdentification.MHID_A003:
                    {
                        FanControlCount = 5;
                        FanCount = 5;
                    }
                    break;

                case MotherboardHealthIdentification.MHID_B001:
                case MotherboardHealthIdentification.MHID_B002:
                case MotherboardHealthIdentification.MHID_B003:
                    {
                        FanControlCount = 5;
                        FanCount = 5;
                    }
                    break;

                case MotherboardHealthIdentification.MHID_C001:
                    {
                        FanControlCount = 4;
                        FanCount = 4;
                    }
                    break;

                case MotherboardHealthIdentification.MHID_C002:
                    {
                        FanControlCount = 3;
                        FanCount = 3;
                    }
                    break;

                case MotherboardHealthIdentification.MHID_C003:
                    {
                        FanControlCount = 2;
                        FanCount = 2;
                    }
                    break;

                case MotherboardHealthIdentification.MHID_F001:
                    FanControlCount = 4;            
                    FanCount = 4;
                    break;
                // D001 reports one more fan than controls; RetrieveFanHardwareMonitorDatas4IT8728F
                // appends the raw reading at physical slot 3 to supply that fourth fan.
                case MotherboardHealthIdentification.MHID_D001:
                    FanControlCount = 3;            
                    FanCount = 4;
                    break;
                case MotherboardHealthIdentification.MHID_E001:
                    FanControlCount = 2;
                    FanCount = 2;
                    break;
                case MotherboardHealthIdentification.MHID_E002:
                case MotherboardHealthIdentification.MHID_E003:
                    FanControlCount = 3;
                    FanCount = 3;
                    break;
                case MotherboardHealthIdentification.MHID_E004:
                    FanControlCount = 4;
                    FanCount = 4;
                    break;
                case MotherboardHealthIdentification.MHID_E005:
                case MotherboardHealthIdentification.MHID_E006:
                case MotherboardHealthIdentification.MHID_E007:
                    FanControlCount = 5;
                    FanCount = 5;
                    break;
                case MotherboardHealthIdentification.MHID_E008:
                    FanControlCount = 7;
                    FanCount = 7;
                    break;
                case MotherboardHealthIdentification.MHID_E009:
                    FanControlCount = 6;
                    FanCount = 6;
                    break;
            }
        }

        /// <summary>
        /// Rebuilds m_fanControlEnableTable with one true entry per FanControlCount and then
        /// disables the controls whose manager is missing. For A001-A003, slots 0 to 2 depend on
        /// the H2Ram manager and slots 3 onward depend on the ITE manager; every other group
        /// disables all slots when the ITE manager is missing.
        /// </summary>
        protected virtual void InitFanControlSupportTable(MotherboardHealthIdentification healthid)
        {
            if (m_fanControlEnableTable == null)
            {
                m_fanControlEnableTable = new List<bool>();
            }
            if (m_fanControlEnableTable.Count > 0)
            {
                m_fanControlEnableTable.Clear();
            }

            // With no controls the table is left empty; the switch below indexes fixed slots and
            // would otherwise address entries that do not exist.
            if (FanControlCount == 0)
            {
                return;
            }

            Int32 iCnt;

            for (iCnt = 0; iCnt < FanControlCount; iCnt++ )
            {
                m_fanControlEnableTable.Add(true);
            }


            switch (healthid)
            {
                case MotherboardHealthIdentification.MHID_A001:
                case MotherboardHealthIdentification.MHID_A002:
                case MotherboardHealthIdentification.MHID_A003:
                    // Assumes the first three virtual controls belong to the H2Ram side, matching
                    // the three-register H2Ram block that InitFanObjects adds.
                    if (m_h2ramMgr == null)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            m_fanControlEnableTable[i] = false;
                        }
                    }
                    if (m_iteMgr == null)
                    {
                        for (int i = 3; i < m_fanControlEnableTable.Count; i++)
                        {
                            m_fanControlEnableTable[i] = false;
                        }
                    }
                    break;

                // Groups without an H2Ram block map every control to the ITE chip, so only the ITE
                // manager's presence matters.
                default:
                    if (m_iteMgr == null)
                    {
                        for (int i = 0; i < m_fanControlEnableTable.Count; i++)
                        {
                            m_fanControlEnableTable[i] = false;
                        }
                    }
                    break;
            }

            
        }

        /// <summary>
        /// Fills m_virtual2PhysicalFanControlTable with the physical ITE control index for each
        /// virtual ITE slot, in the order the group exposes them. Gaps and reordering are
        /// deliberate per group: B001-B003 expose physical 4 as the third control. A group with no
        /// entries leaves the table empty, which raises NotSupportedException.
        /// </summary>
        protected virtual void InitFanMappingTable(MotherboardHealthIdentification healthid)
        {
            if (m_virtual2PhysicalFanControlTable == null)
            {
                m_virtual2PhysicalFanControlTable = new VirtualToPhysicalIndexTable();
            }

            if (m_virtual2PhysicalFanControlTable.Count > 0)
            {
                m_virtual2PhysicalFanControlTable.Clear();
            }

            switch (healthid)
            {
                case MotherboardHealthIdentification.MHID_A001:
                    {
                        m_virtual2PhysicalFanControlTable.Add(0);
                        m_virtual2PhysicalFanControlTable.Add(1);
                        m_virtual2PhysicalFanControlTable.Add(2);
                        m_virtual2PhysicalFanControlTable.Add(3);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_A002:
                    {
                        m_virtual2PhysicalFanControlTable.Add(0);
                        m_virtual2PhysicalFanControlTable.Add(1);
                        m_virtual2PhysicalFanControlTable.Add(2);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_A003:
                    {
                        m_virtual2PhysicalFanControlTable.Add(0);
                        m_virtual2PhysicalFanControlTable.Add(1);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_B001:
                case MotherboardHealthIdentification.MHID_B002:
                case MotherboardHealthIdentification.MHID_B003:
                    {
                        m_virtual2PhysicalFanControlTable.Add(0);
                        m_virtual2PhysicalFanControlTable.Add(1);
                        m_virtual2PhysicalFanControlTable.Add(4);
                        m_virtual2PhysicalFanControlTable.Add(2);
                        m_virtual2PhysicalFanControlTable.Add(3);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_C001:
                    {
                        m_virtual2PhysicalFanControlTable.Add(0);
                        m_virtual2PhysicalFanControlTable.Add(1);
                        m_virtual2PhysicalFanControlTable.Add(2);
                        m_virtual2PhysicalFanControlTable.Add(3);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_C002:
                    m_virtual2PhysicalFanControlTable.Add(0);
                    m_virtual2PhysicalFanControlTable.Add(1);
                    m_virtual2PhysicalFanControlTable.Add(2);
                    break;

                case MotherboardHealthIdentification.MHID_C003:
                    m_virtual2PhysicalFanControlTable.Add(0);
                    m_virtual2PhysicalFanControlTable.Add(1);
                    break;

                // On F001 the first slot depends on how the chip's two system outputs are
                // configured; the remaining slots 4, 2 and 3 are fixed.
                case MotherboardHealthIdentification.MHID_F001:
                    FanControlOutputModeSelection sys1OutMode = FanControlOutputModeSelection.SmartGuardianMode;
                    FanControlOutputModeSelection sys2OutMode = FanControlOutputModeSelection.SmartGuardianMode;
                    FanControlOutputModeSelection cpuOutMode = FanControlOutputModeSelection.SmartGuardianMode;
                    // Without an ITE manager both modes keep their SmartGuardian defaults, which
                    // lands in the final else branch and selects physical 1.
                    if (m_iteMgr != null)
                    {
                        m_iteMgr.GetFanControlOutputModeSelection(out sys1OutMode, out sys2OutMode, out cpuOutMode);
                    }
                    
                    // Physical 0 is used only when system output 1 is in SmartGuardian mode and
                    // output 2 is in duty mode; every other combination selects physical 1.
                    if (sys1OutMode == FanControlOutputModeSelection.SmartGuardianMode && 
                        sys2OutMode == FanControlOutputModeSelection.DutyMode)
                    {
                        m_virtual2PhysicalFanControlTable.Add(0);
                    }
                    else if (sys1OutMode == FanControlOutputModeSelection.DutyMode &&
                        sys2OutMode == FanControlOutputModeSelection.SmartGuardianMode)
                    {
                        m_virtual2PhysicalFanControlTable.Add(1);
                    }
                    else
                    {
                        m_virtual2PhysicalFanControlTable.Add(1);
                    }

                    m_virtual2PhysicalFanControlTable.Add(4);
                    m_virtual2PhysicalFanControlTable.Add(2);
                    m_virtual2PhysicalFanControlTable.Add(3);
                    break;
                case MotherboardHealthIdentification.MHID_D001:
                    m_virtual2PhysicalFanControlTable.Add(0);
                    m_virtual2PhysicalFanControlTable.Add(1);
                    m_virtual2PhysicalFanControlTable.Add(2);
                    
                    break;

                case MotherboardHealthIdentification.MHID_E001:
                    m_virtual2PhysicalFanControlTable.Add(0);
                    m_virtual2PhysicalFanControlTable.Add(1);
                    break;

                case MotherboardHealthIdentification.MHID_E002:
                case MotherboardHealthIdentification.MHID_E003:
                    m_virtual2PhysicalFanControlTable.Add(0);
                    m_virtual2PhysicalFanControlTable.Add(1);
                    m_virtual2PhysicalFanControlTable.Add(2);
                    break;

                case MotherboardHealthIdentification.MHID_E004:
                    m_virtual2PhysicalFanControlTable.Add(0);
                    m_virtual2PhysicalFanControlTable.Add(1);
                    m_virtual2PhysicalFanControlTable.Add(2);
                    m_virtual2PhysicalFanControlTable.Add(4);
                    break;

                case MotherboardHealthIdentification.MHID_E005:
                case MotherboardHealthIdentification.MHID_E006:
                case MotherboardHealthIdentification.MHID_E007:
                    m_virtual2PhysicalFanControlTable.Add(0);
                    m_virtual2PhysicalFanControlTable.Add(1);
                    m_virtual2PhysicalFanControlTable.Add(3);
                    m_virtual2PhysicalFanControlTable.Add(2);
                    m_virtual2PhysicalFanControlTable.Add(4);
                    break;

                case MotherboardHealthIdentification.MHID_E008:
                    m_virtual2PhysicalFanControlTable.Add(0);
                    m_virtual2PhysicalFanControlTable.Add(1);
                    m_virtual2PhysicalFanControlTable.Add(2);
                    m_virtual2PhysicalFanControlTable.Add(3);
                    break;

                case MotherboardHealthIdentification.MHID_E009:
                    m_virtual2PhysicalFanControlTable.Add(0);
                    m_virtual2PhysicalFanControlTable.Add(1);
                    m_virtual2PhysicalFanControlTable.Add(2);
                    break;
            }

            // Any group outside the switch, or any case that added nothing, ends construction with
            // NotSupportedException.
            if (m_virtual2PhysicalFanControlTable.Count == 0)
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Fills the tachometer table that GetFanSpeed and the fan-speed readers use to reorder the
        /// ITE speed list. It mostly mirrors the control table, with exceptions: F001 always starts
        /// at physical 1, E004 reads physical 5 last, and E005-E007 use 0,3,1,2,4 where the control
        /// table uses 0,1,3,2,4. An empty result throws NotSupportedException.
        /// </summary>
        protected virtual void InitFanTachometerTable(MotherboardHealthIdentification healthid)
        {
            if (m_virtual2PhysicalFanTachometerTable == null)
            {
                m_virtual2PhysicalFanTachometerTable = new VirtualToPhysicalIndexTable();
            }

            if (m_virtual2PhysicalFanTachometerTable.Count > 0)
            {
                m_virtual2PhysicalFanTachometerTable.Clear();
            }

            switch (healthid)
            {
                case MotherboardHealthIdentification.MHID_A001:
                    {
                        m_virtual2PhysicalFanTachometerTable.Add(0);
                        m_virtual2PhysicalFanTachometerTable.Add(1);
                        m_virtual2PhysicalFanTachometerTable.Add(2);
                        m_virtual2PhysicalFanTachometerTable.Add(3);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_A002:
                    {
                        m_virtual2PhysicalFanTachometerTable.Add(0);
                        m_virtual2PhysicalFanTachometerTable.Add(1);
                        m_virtual2PhysicalFanTachometerTable.Add(2);                        
                    }
                    break;

                case MotherboardHealthIdentification.MHID_A003:
                    {
                        m_virtual2PhysicalFanTachometerTable.Add(0);
                        m_virtual2PhysicalFanTachometerTable.Add(1);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_B001:
                case MotherboardHealthIdentification.MHID_B002:
                case MotherboardHealthIdentification.MHID_B003:
                    {
                        m_virtual2PhysicalFanTachometerTable.Add(0);
                        m_virtual2PhysicalFanTachometerTable.Add(1);
                        m_virtual2PhysicalFanTachometerTable.Add(4);
                        m_virtual2PhysicalFanTachometerTable.Add(2);
                        m_virtual2PhysicalFanTachometerTable.Add(3);                        
                    }
                    break;

                case MotherboardHealthIdentification.MHID_C001:
                    {
                        m_virtual2PhysicalFanTachometerTable.Add(0);
                        m_virtual2PhysicalFanTachometerTable.Add(1);
                        m_virtual2PhysicalFanTachometerTable.Add(2);
                        m_virtual2PhysicalFanTachometerTable.Add(3);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_C002:
                    m_virtual2PhysicalFanTachometerTable.Add(0);
                    m_virtual2PhysicalFanTachometerTable.Add(1);
                    m_virtual2PhysicalFanTachometerTable.Add(2);
                    break;

                case MotherboardHealthIdentification.MHID_C003:
                    m_virtual2PhysicalFanTachometerTable.Add(0);
                    m_virtual2PhysicalFanTachometerTable.Add(1);
                    break;

                // Unlike the control table, F001's tachometer order does not depend on the output
                // modes; it always starts with physical tachometer 1.
                case MotherboardHealthIdentification.MHID_F001:
                    m_virtual2PhysicalFanTachometerTable.Add(1);
                    m_virtual2PhysicalFanTachometerTable.Add(4);
                    m_virtual2PhysicalFanTachometerTable.Add(2);
                    m_virtual2PhysicalFanTachometerTable.Add(3);
                    break;
                case MotherboardHealthIdentification.MHID_D001:
                    m_virtual2PhysicalFanTachometerTable.Add(0);
                    m_virtual2PhysicalFanTachometerTable.Add(1);
                    m_virtual2PhysicalFanTachometerTable.Add(2);
                    
                    break;

                case MotherboardHealthIdentification.MHID_E001:
                    m_virtual2PhysicalFanTachometerTable.Add(0);
                    m_virtual2PhysicalFanTachometerTable.Add(1);
                    break;

                case MotherboardHealthIdentification.MHID_E002:
                case MotherboardHealthIdentification.MHID_E003:
                case MotherboardHealthIdentification.MHID_E009:
                    m_virtual2PhysicalFanTachometerTable.Add(0);
                    m_virtual2PhysicalFanTachometerTable.Add(1);
                    m_virtual2PhysicalFanTachometerTable.Add(2);
                    break;

                case MotherboardHealthIdentification.MHID_E004:
                    m_virtual2PhysicalFanTachometerTable.Add(0);
                    m_virtual2PhysicalFanTachometerTable.Add(1);
                    m_virtual2PhysicalFanTachometerTable.Add(2);
                    m_virtual2PhysicalFanTachometerTable.Add(5);
                    break;

                // Example: given ITE speeds p0 to p4, this order makes the readers return p0, p3,
                // p1, p2, p4.
                case MotherboardHealthIdentification.MHID_E005:
                case MotherboardHealthIdentification.MHID_E006:
                case MotherboardHealthIdentification.MHID_E007:
                    m_virtual2PhysicalFanTachometerTable.Add(0);
                    m_virtual2PhysicalFanTachometerTable.Add(3);
                    m_virtual2PhysicalFanTachometerTable.Add(1);
                    m_virtual2PhysicalFanTachometerTable.Add(2);
                    m_virtual2PhysicalFanTachometerTable.Add(4);
                    break;

                case MotherboardHealthIdentification.MHID_E008:
                    m_virtual2PhysicalFanTachometerTable.Add(0);
                    m_virtual2PhysicalFanTachometerTable.Add(1);
                    m_virtual2PhysicalFanTachometerTable.Add(2);
                    m_virtual2PhysicalFanTachometerTable.Add(3);
                    break;
            }

            if (m_virtual2PhysicalFanTachometerTable.Count == 0)
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Lists the temperature sources per group and sets TemperatureCount to the list length. An
        /// Unknown entry at position 1 acts as a marker: the temperature readers skip the hardware
        /// reading at that position. Groups not listed throw NotSupportedException, which aborts
        /// construction.
        /// </summary>
        protected virtual void InitTemperatureMappingTable(MotherboardHealthIdentification healthid)
        {
            if (m_temperatureInputTable == null)
            {
                m_temperatureInputTable = new List<FanTemperatureInput>();
            }

            if (m_temperatureInputTable.Count > 0)
            {
                m_temperatureInputTable.Clear();
            }


            switch (healthid)
            {
                case MotherboardHealthIdentification.MHID_A001:
                case MotherboardHealthIdentification.MHID_A002:
                case MotherboardHealthIdentification.MHID_B001:
                case MotherboardHealthIdentification.MHID_B002:
                    {
                        m_temperatureInputTable.Add(FanTemperatureInput.SYSTEM);
                        m_temperatureInputTable.Add(FanTemperatureInput.PCH);
                        m_temperatureInputTable.Add(FanTemperatureInput.CPU);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_A003:
                    {
                        // A003, E008 and E009 expose four sources, with SYSTEM2 first and SYSTEM
                        // last; PatchTemperatureInputSelection renames SYSTEM to SYSTEM2 for A003
                        // to stay consistent with this order.
                        m_temperatureInputTable.Add(FanTemperatureInput.SYSTEM2);
                        m_temperatureInputTable.Add(FanTemperatureInput.PCH);
                        m_temperatureInputTable.Add(FanTemperatureInput.CPU);
                        m_temperatureInputTable.Add(FanTemperatureInput.SYSTEM);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_B003:
                case MotherboardHealthIdentification.MHID_C001:
                case MotherboardHealthIdentification.MHID_C002:
                case MotherboardHealthIdentification.MHID_C003:                
                    {
                        m_temperatureInputTable.Add(FanTemperatureInput.SYSTEM);
                        // Unknown in slot 1 removes the second hardware reading from the
                        // temperature output, so these groups report two values: readings 0 and 2.
                        m_temperatureInputTable.Add(FanTemperatureInput.Unknown);
                        m_temperatureInputTable.Add(FanTemperatureInput.CPU);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_D001:
                    {
                        m_temperatureInputTable.Add(FanTemperatureInput.SYSTEM);
                        m_temperatureInputTable.Add(FanTemperatureInput.Unknown);
                        m_temperatureInputTable.Add(FanTemperatureInput.CPU);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_F001:
                    {
                        m_temperatureInputTable.Add(FanTemperatureInput.SYSTEM);
                        m_temperatureInputTable.Add(FanTemperatureInput.Unknown);
                        m_temperatureInputTable.Add(FanTemperatureInput.CPU);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_E001:
                case MotherboardHealthIdentification.MHID_E002:
                case MotherboardHealthIdentification.MHID_E003:
                case MotherboardHealthIdentification.MHID_E004:
                case MotherboardHealthIdentification.MHID_E005:
                    {
                        m_temperatureInputTable.Add(FanTemperatureInput.SYSTEM);
                        m_temperatureInputTable.Add(FanTemperatureInput.Unknown);
                        m_temperatureInputTable.Add(FanTemperatureInput.CPU);
                    }
                    break;
                case MotherboardHealthIdentification.MHID_E006:
                case MotherboardHealthIdentification.MHID_E007:
                    {
                        m_temperatureInputTable.Add(FanTemperatureInput.SYSTEM);
                        m_temperatureInputTable.Add(FanTemperatureInput.PCH);
                        m_temperatureInputTable.Add(FanTemperatureInput.CPU);
                    }
                    break;
                case MotherboardHealthIdentification.MHID_E008:
                case MotherboardHealthIdentification.MHID_E009:
                    {
                        m_temperatureInputTable.Add(FanTemperatureInput.SYSTEM2);
                        m_temperatureInputTable.Add(FanTemperatureInput.PCH);
                        m_temperatureInputTable.Add(FanTemperatureInput.CPU);
                        m_temperatureInputTable.Add(FanTemperatureInput.SYSTEM);
                    }
                    break;
                default:
                    {
                        throw new System.NotSupportedException();
                    }
            }

            // TemperatureCount counts every entry, including an Unknown placeholder, so it can
            // exceed the number of values the readers return; for C001 it is 3 while the readers
            // return 2.
            TemperatureCount = (int)m_temperatureInputTable.Count;
        }

        /// <summary>
        /// Chooses a fan naming scheme by group. A and B groups use the CPU/CPU OPT scheme;
        /// C001-C003 and F001 use the scheme without a CPU OPT fan; D001 uses the IT8728 fan list.
        /// Any other group, including every E group, leaves the name empty.
        /// </summary>
        protected virtual void RetrieveFanDisplayName(MotherboardHealthIdentification healthid, int fanControlIndex, out string pDdisplayName)
        {
            pDdisplayName = string.Empty;

            switch (healthid)
            {
                case MotherboardHealthIdentification.MHID_A001:
                case MotherboardHealthIdentification.MHID_A002:
                case MotherboardHealthIdentification.MHID_A003:
                case MotherboardHealthIdentification.MHID_B001:
                case MotherboardHealthIdentification.MHID_B002:
                case MotherboardHealthIdentification.MHID_B003:
                    {
                        RetrieveFanControlDisplayName(fanControlIndex, out pDdisplayName);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_C001:
                case MotherboardHealthIdentification.MHID_C002:
                case MotherboardHealthIdentification.MHID_C003:
                case MotherboardHealthIdentification.MHID_F001:
                    {
                        RetrieveFanControlDisplayName4NonProcessorOption(fanControlIndex, out pDdisplayName);
                    }
                    break;
                case MotherboardHealthIdentification.MHID_D001:
                    {
                        RetrieveFanDisplayName4It8728(fanControlIndex, out pDdisplayName);
                    }
                    break;
            }
        }

        /// <summary>
        /// Fixed names for D001 fans: 0 is CPU Fan, 1 to 3 are System Fan 1 to 3, 4 is CPU OPT, and
        /// any other index, including a negative one, becomes Unknown Fan.
        /// </summary>
        protected virtual void RetrieveFanDisplayName4It8728(int fanlIndex, out string pDisplayName)
        {
            pDisplayName = string.Empty;

            switch (fanlIndex)
            {
                case 0:
                    {
                        pDisplayName = "CPU Fan";
                    }
                    break;
                case 1:
                case 2:
                case 3:
                    {
                        pDisplayName = string.Format("System Fan {0}", fanlIndex);
                    }
                    break;
                case 4:
                    {
                        pDisplayName = "CPU OPT";
                    }
                    break;
                default:
                    {
                        pDisplayName = "Unknown Fan";
                    }
                    break;

            }
        }

        /// <summary>
        /// Chooses a control naming scheme by group; it covers more groups than
        /// RetrieveFanDisplayName, since all E groups are included here. Groups that appear in no
        /// case return an empty string.
        /// </summary>
        protected virtual void RetrieveFanControlDisplayName(MotherboardHealthIdentification healthid, int fanControlIndex, out string pDdisplayName)
        {
            pDdisplayName = string.Empty;

            switch(healthid)
            {
                case MotherboardHealthIdentification.MHID_A001:
                case MotherboardHealthIdentification.MHID_A002:
                case MotherboardHealthIdentification.MHID_A003:
                case MotherboardHealthIdentification.MHID_B001:
                case MotherboardHealthIdentification.MHID_B002:
                case MotherboardHealthIdentification.MHID_B003:
                case MotherboardHealthIdentification.MHID_E005:
                case MotherboardHealthIdentification.MHID_E006:
                case MotherboardHealthIdentification.MHID_E007:
                case MotherboardHealthIdentification.MHID_E008:
                case MotherboardHealthIdentification.MHID_E009:
                    {
                        RetrieveFanControlDisplayName(fanControlIndex, out pDdisplayName);
                    }
                    break;

                case MotherboardHealthIdentification.MHID_C001:
                case MotherboardHealthIdentification.MHID_C002:
                case MotherboardHealthIdentification.MHID_C003:
                case MotherboardHealthIdentification.MHID_E001:
                case MotherboardHealthIdentification.MHID_E002:
                case MotherboardHealthIdentification.MHID_E003:
                case MotherboardHealthIdentification.MHID_E004:
                case MotherboardHealthIdentification.MHID_F001:
                    {
                        RetrieveFanControlDisplayName4NonProcessorOption(fanControlIndex, out pDdisplayName);
                    }
                    break;
                case MotherboardHealthIdentification.MHID_D001:
                    {
                        RetrieveFanControlDisplayName4It8728(fanControlIndex, out pDdisplayName);
                    }
                    break;
            }
        }

        /// <summary>
        /// Scheme with a CPU OPT control at index 1. System fans are therefore numbered one lower
        /// than their index.
        /// </summary>
        protected virtual void RetrieveFanControlDisplayName(int fanControlIndex, out string pDisplayName)
        {
            Int32 sysOffset = 0;
            pDisplayName = string.Empty;

            switch (fanControlIndex)
            {
                case 0:
                    {
                        pDisplayName = "CPU Fan";
                    }
                    break;
                case 1:
                    {
                        pDisplayName = "CPU OPT";
                    }
                    break;
                default:
                    {
                        // Example: index 2 becomes System Fan 1 and index 6 becomes System Fan 5;
                        // a negative index falls through here as well and yields a negative
                        // number.
                        sysOffset = fanControlIndex - 1;
                        pDisplayName = string.Format("System Fan {0}", sysOffset);
                    }
                    break;

            }
        }

        /// <summary>
        /// Scheme without a CPU OPT control: index 0 is CPU Fan and any other index n becomes
        /// System Fan n, so index 3 reads System Fan 3.
        /// </summary>
        protected virtual void RetrieveFanControlDisplayName4NonProcessorOption(int fanControlIndex, out string pDdisplayName)
        {
            Int32 sysOffset = 0;
            pDdisplayName = string.Empty;
            switch (fanControlIndex)
            {
                case 0:
                    {
                        pDdisplayName = "CPU Fan";
                    }
                    break;
                default:
                    {
                        sysOffset = fanControlIndex;
                        pDdisplayName = string.Format("System Fan {0}", sysOffset);
                    }
                    break;

            }
        }

        /// <summary>
        /// D001 control names, where some controls drive two fans depending on FanCount. Index 0
        /// reads CPU Fan &amp; OPT only when FanCount is 5, and index 2 reads System Fan 2 &amp; 3
        /// once FanCount is at least 4. With D001's FanCount of 4 these give CPU Fan and System Fan
        /// 2 &amp; 3.
        /// </summary>
        protected virtual void RetrieveFanControlDisplayName4It8728(int fanControlIndex, out string pDdisplayName)
        {
            pDdisplayName = string.Empty;

            switch (fanControlIndex)
            {
                case 0:
                    {
                        pDdisplayName = FanCount != 5 ? pDdisplayName = "CPU Fan" : "CPU Fan & OPT";
                    }
                    break;
                case 1:
                    {
                        pDdisplayName = "System Fan 1";
                    }
                    break;
                case 2:
                    {
                        pDdisplayName = FanCount < 4 ? "System Fan 2" : "System Fan 2 & 3";
                    }
                    break;
                default:
                    {
                        pDdisplayName = "System Fan";
                    }
                    break;
            }

            return;
        }

        /// <summary>
        /// Rebuilds the caller's temperature list from hardware. Without H2Ram it returns one
        /// reading per temperature-table slot, skipping slot 1 when that slot is Unknown. With
        /// H2Ram it takes the ITE readings except the last one and then appends readings from the
        /// IT8790 or H2Ram manager: two for A003, one for other groups.
        /// </summary>
        protected override void RetrieveTemperatureHardwareMonitorDatas(ref List<float> pTemperatureDatas)
        {
            if (!IsSupported)
            {
                throw new System.NotSupportedException();
            }

            // The list is cleared up front, so any exception below leaves the caller holding only
            // the values added before the failure.
            if (pTemperatureDatas.Count > 0)
            {
                pTemperatureDatas.Clear();
            }

            try
            {
                List<float> iteTemperatureDatas = new List<float>();
                int i;               
                
                if (H2RamFlag)
                {
                    m_iteMgr.Update();
                    m_iteMgr.GetTemperatureHardwareMonitorDatas(ref iteTemperatureDatas);
                    // Stops one short of the ITE list length, so the last ITE reading is never
                    // copied on H2Ram boards; the loop also reads m_temperatureInputTable at the
                    // same index.
                    for (i = 0; i < iteTemperatureDatas.Count - 1; i++)
                    {                        
                        if (!(i == 1 && m_temperatureInputTable[i] == FanTemperatureInput.Unknown))
                        {
                            pTemperatureDatas.Add(iteTemperatureDatas[i]);
                        }
                    }
                    // The same list object is passed to the second manager, and the indices picked
                    // below are read from whatever it holds after that call.
                    if (m_ite879xMgr != null)
                    {
                        m_ite879xMgr.Update();
                        m_ite879xMgr.GetTemperatureHardwareMonitorDatas(ref iteTemperatureDatas);
                    }
                    else
                    {
                        m_h2ramMgr.Update();
                        m_h2ramMgr.GetTemperatureHardwareMonitorDatas(ref iteTemperatureDatas);
                    }
                    

                    var healthNumber = HealthNumber;

                    // On A003 two H2Ram-side readings are appended, taken from positions 0 and 1
                    // of the IT8790 data or positions 0 and 2 of the H2Ram data; other groups
                    // append only position 0.
                    if (healthNumber == MotherboardHealthIdentification.MHID_A003)
                    {
                        if (iteTemperatureDatas.Count > 0)
                        {
                            if (m_ite879xMgr != null)
                            {
                                pTemperatureDatas.Add(iteTemperatureDatas[0]);
                                pTemperatureDatas.Add(iteTemperatureDatas[1]);
                            }
                            else
                            {
                                pTemperatureDatas.Add(iteTemperatureDatas[0]);
                                pTemperatureDatas.Add(iteTemperatureDatas[2]);
                            }
                        }
                    }
                    else
                    { 
                        // When the second manager returns no data, nothing is appended and the
                        // list contains only the ITE readings.
                        if(iteTemperatureDatas.Count > 0)
                        {
                            pTemperatureDatas.Add(iteTemperatureDatas[0]);
                        }
                    }
                }
                else
                {                    
                    m_iteMgr.Update();
                    m_iteMgr.GetTemperatureHardwareMonitorDatas(ref iteTemperatureDatas);
                    
                    // Driven by the table length rather than the hardware list, so each table slot
                    // expects a reading at the same index; for C001 this yields readings 0 and 2.
                    for (i = 0; i < m_temperatureInputTable.Count; i++)
                    {                        
                        if (!(i == 1 && m_temperatureInputTable[i] == FanTemperatureInput.Unknown))
                        {
                            pTemperatureDatas.Add(iteTemperatureDatas[i]);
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
        /// Same result as the non-H2Ram branch of RetrieveTemperatureHardwareMonitorDatas, but
        /// without the IsSupported guard and without any H2Ram handling.
        /// </summary>
        protected virtual void RetrieveTemperatureHardwareMonitorDatasEx(ref List<float> pTemperatureDatas)
        {
            if (pTemperatureDatas.Count > 0)
            {
                pTemperatureDatas.Clear();
            }
            List<float> iteTemperatureDatas = new List<float>();

            m_iteMgr.Update();
            m_iteMgr.GetTemperatureHardwareMonitorDatas(ref iteTemperatureDatas);

            for (int i = 0; i < m_temperatureInputTable.Count; i++)
            {
                if (!(i == 1 && m_temperatureInputTable[i] == FanTemperatureInput.Unknown))
                {
                    pTemperatureDatas.Add(iteTemperatureDatas[i]);
                }
            }
        }

        /// <summary>
        /// Rebuilds the caller's fan-speed list in virtual order. With H2Ram the H2Ram fans come
        /// first, taken from the IT8790 manager, limited to the H2Ram tachometer count, or else all
        /// H2Ram readings; the ITE speeds follow, reordered by the tachometer table. Without H2Ram
        /// the work is delegated by ITE chip type.
        /// </summary>
        protected override void RetrieveFanHardwareMonitorDatas(ref List<float> pFanSpeeds)
        {
            Int32 phyIndex = 0;
            float fanSpeed = 0.0f;
            if (pFanSpeeds.Count > 0)
            {
                pFanSpeeds.Clear();
            }
            try
            {                
                List<float> fanSpeeds = new List<float>();

                if (H2RamFlag)
                {
                    // Only the first FanTachometerCount IT8790 readings are taken, so the H2Ram
                    // block in the output matches the offset that GetFanSpeed subtracts.
                    if (m_ite879xMgr != null)
                    {
                        m_ite879xMgr.Update();
                        m_ite879xMgr.GetFanHardwareMonitorDatas(ref fanSpeeds);
                        for (int i = 0; i < m_h2ramMgr.FanTachometerCount; i++)
                        {
                            pFanSpeeds.Add(fanSpeeds[i]);
                        }
                    }
                    else
                    {
                        m_h2ramMgr.Update();
                        m_h2ramMgr.GetFanHardwareMonitorDatas(ref fanSpeeds);
                        for (int i = 0; i < fanSpeeds.Count; i++)
                        {
                            pFanSpeeds.Add(fanSpeeds[i]);
                        }
                    }

                    // The list filled above is passed to the ITE manager again, and each
                    // tachometer-table entry is then read from it by physical index, with no bound
                    // check, unlike GetFanSpeed.
                    m_iteMgr.Update();
                    m_iteMgr.GetFanHardwareMonitorDatas(ref fanSpeeds);
                    for ( int i = 0; i <  m_virtual2PhysicalFanTachometerTable.Count; i++)
                    {
                        phyIndex = m_virtual2PhysicalFanTachometerTable.Virtual2PhysicalIndex(i);
                        fanSpeed = fanSpeeds[phyIndex];
                        pFanSpeeds.Add(fanSpeed);
                    }
                }
                else
                {
                    // IT8728F boards need the extra fans appended after the mapped ones; every
                    // other chip uses the plain table-driven reader.
                    if (m_iteMgr.chip == Chip.IT8728F)
                    {
                        RetrieveFanHardwareMonitorDatas4IT8728F(ref pFanSpeeds);
                    }
                    else
                    {
                        RetrieveFanHardwareMonitorDatas4IT8620E(ref pFanSpeeds);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the mapped tachometer readings and then, when FanCount exceeds 3, appends the
        /// raw readings from physical slot 3 up to FanCount - 1. On D001 the table gives slots 0, 1
        /// and 2 and FanCount 4 adds slot 3, for four values in total.
        /// </summary>
        protected void RetrieveFanHardwareMonitorDatas4IT8728F(ref List<float> pFanSpeeds)
        {
            Int32 phyIndex = 0;
            float fanSpeed = 0.0f;
            if (pFanSpeeds.Count > 0)
            {
                pFanSpeeds.Clear();
            }
            try
            {
                List<float> fanSpeeds = new List<float>();

                m_iteMgr.Update();
                m_iteMgr.GetFanHardwareMonitorDatas(ref fanSpeeds);

                // An empty hardware list leaves the output empty instead of failing on the table
                // lookups.
                if (fanSpeeds.Count == 0)
                {
                    return;
                }

                for (int i = 0; i < m_virtual2PhysicalFanTachometerTable.Count; i++)
                {
                    phyIndex = m_virtual2PhysicalFanTachometerTable.Virtual2PhysicalIndex(i);
                    fanSpeed = fanSpeeds[phyIndex];
                    pFanSpeeds.Add(fanSpeed);
                }

                // The appended slots are taken by raw physical index, not through the table, so
                // they follow the mapped entries in the output.
                if (m_iteMgr.chip == Chip.IT8728F && FanCount > 3)
                {
                    for (int i = 3; i < FanCount; i++)
                    {
                        fanSpeed = fanSpeeds[i];
                        pFanSpeeds.Add(fanSpeed);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns exactly one speed per tachometer-table entry, in table order, or an empty list
        /// when the ITE manager reports no speeds.
        /// </summary>
        protected void RetrieveFanHardwareMonitorDatas4IT8620E(ref List<float> pFanSpeeds)
        {
            Int32 phyIndex = 0;
            float fanSpeed = 0.0f;
            if (pFanSpeeds.Count > 0)
            {
                pFanSpeeds.Clear();
            }
            try
            {
                List<float> fanSpeeds = new List<float>();

                m_iteMgr.Update();
                m_iteMgr.GetFanHardwareMonitorDatas(ref fanSpeeds);

                if (fanSpeeds.Count == 0)
                {
                    return;
                }

                for (int i = 0; i < m_virtual2PhysicalFanTachometerTable.Count; i++)
                {
                    phyIndex = m_virtual2PhysicalFanTachometerTable.Virtual2PhysicalIndex(i);
                    fanSpeed = fanSpeeds[phyIndex];
                    pFanSpeeds.Add(fanSpeed);
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Validates the group and then builds state in a fixed order. Managers come first, because
        /// the F001 mapping queries the ITE manager's output modes. The control, tachometer and
        /// temperature tables follow, and the per-group counts come last so they replace the
        /// detected ones. Any step may throw NotSupportedException, which aborts construction.
        /// </summary>
        void InitObjects(MotherboardHealthIdentification healthNumber)
        {
            if (m_mbHealthIdentifier == null)
            {
                m_mbHealthIdentifier = new MotherboardHealthIdentifier();
            }

            // An unsupported group is rejected before HealthNumber is set or any hardware is
            // searched.
            if (!m_mbHealthIdentifier.IsSupport(healthNumber))
            {
                throw new System.NotSupportedException();
            }

            // Set healthid status
            HealthNumber = healthNumber;

            // HealthNumber is passed to every step instead of the raw argument, so all steps see
            // the stored value.
            InitFanObjects(HealthNumber);
            InitFanMappingTable(HealthNumber);
            InitFanTachometerTable(HealthNumber);
            InitTemperatureMappingTable(HealthNumber);
            InitFanRelativeVariables(HealthNumber);
        }

        /// <summary>
        /// Only A003 rewrites the value, turning SYSTEM into SYSTEM2 to match the order in its
        /// temperature table; for every other group, and for any other input on A003, the source is
        /// copied unchanged.
        /// </summary>
        void PatchTemperatureInputSelection(
                                            MotherboardHealthIdentification healthNumber, 
                                            FanTemperatureInput sourceInputSelection,
                                            ref FanTemperatureInput destinationInputSelection
                                            )
        {
            switch (healthNumber)
            {
                case MotherboardHealthIdentification.MHID_A003:

                    if (sourceInputSelection == FanTemperatureInput.SYSTEM)
                    {
                        destinationInputSelection = FanTemperatureInput.SYSTEM2;
                    }
                    else
                    {
                        destinationInputSelection = sourceInputSelection;
                    }
   
                    break;
                default:
                    destinationInputSelection = sourceInputSelection;
                    break;
            }
        }

        /// <summary>
        /// Copies the source to the destination for every group; no group-specific rewrite is
        /// applied.
        /// </summary>
        void PatchTemperatureInputSelection4H2Ram(
                                    MotherboardHealthIdentification healthNumber, 
                                    FanTemperatureInput sourceInputSelection, 
                                    ref FanTemperatureInput destinationInputSelection
                                    )
        {
            destinationInputSelection = sourceInputSelection;
        }

        /// <summary>
        /// Expects a physical ITE control index that the callers have already mapped. It selects
        /// the entry at slopeIndex, which only the first SetProtectValue overload range-checks.
        /// When UsingExtendedTemperature is set, the entry is converted by
        /// RetrieveProtectValueForExtendedTemperature into a fresh configuration, and that
        /// converted copy is written.
        /// </summary>
        void WriteProtectValue2it8620(int fanControlIndex, int slopeIndex, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs)
        {
            SmartGuardianFanConfig setValue;
            SmartGuardianFanConfig tempValue;
            int iteIndex = 0;

            try
            {
                iteIndex = fanControlIndex;

                // In extended-temperature mode the chip receives tempValue, the converted
                // configuration, rather than the caller's entry.
                if (UsingExtendedTemperature)
                {                    
                    tempValue = new SmartGuardianFanConfig();
                    setValue = smartGuardianFanConfigs[slopeIndex];
                    RetrieveProtectValueForExtendedTemperature(ref setValue, ref tempValue);
                    m_iteMgr.SetFanSmartGuardianConfig(iteIndex, ref tempValue);
                }
                else
                {
                    setValue = smartGuardianFanConfigs[slopeIndex];
                    m_iteMgr.SetFanSmartGuardianConfig(iteIndex, ref setValue);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Single-configuration counterpart used by the third SetProtectValue overload: the same
        /// physical-index expectation and the same extended-temperature conversion before the
        /// write.
        /// </summary>
        void WriteProtectValue2it8620(int fanControlIndex,  ref SmartGuardianFanConfig smartGuardianFanConfig)
        {
            int iteIndex = 0;

            try
            {
                iteIndex = fanControlIndex;

                if (UsingExtendedTemperature)
                {                    
                    SmartGuardianFanConfig tempValue = new SmartGuardianFanConfig();
                    RetrieveProtectValueForExtendedTemperature(ref smartGuardianFanConfig, ref tempValue);
                    m_iteMgr.SetFanSmartGuardianConfig(iteIndex, ref tempValue);
                }
                else
                {
                    m_iteMgr.SetFanSmartGuardianConfig(iteIndex, ref smartGuardianFanConfig);
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
