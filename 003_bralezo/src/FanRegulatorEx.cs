/*
 * Routes fan control and fan readings to one of two managers: the ITE manager (m_iteMgr) and, when
 * a device with the IT8790F chip ID is found, an H2RAM manager. The constructor probes the port
 * pairs, requires the ITE manager, and counts the usable controls. When H2RAM is present, its
 * control registers take the lowest control indices and the ITE controls follow them. Control
 * methods therefore check the index against FanControlCount and then, while H2RamFlag is set,
 * subtract the H2RAM register count to get an ITE-local index. Fan-speed reads split their indices
 * by the H2RAM Fans count instead.
 */
using System;
using System.Linq;
using bralezo.Sensor;
using Norrano.EnvironemntControl.Sensor;
using Chip = bralezo.Sensor.Chip;
using IT87XX = bralezo.Sensor.IT87XX;

namespace bralezo
{
    /// <summary>
    /// Shares one index space between the two managers. For example, with 2 H2RAM control
    /// registers, control indices 0 and 1 go to the H2RAM manager and control index 4 maps to ITE
    /// control 2. Without H2RAM, every index passes to the ITE manager unchanged.
    /// </summary>
    internal class FanRegulatorEx : FanCooler
    {
        /// <summary>
        /// Set to true only by the constructor, and only after an H2RAM manager exists. Exposed as
        /// H2RamFlag, which every routing branch checks.
        /// </summary>
        private bool m_h2ramEnable;
        /// <summary>
        /// Assigned only by DetectIT87xxH2RAM and otherwise stays null. It is therefore used only
        /// inside branches guarded by H2RamFlag.
        /// </summary>
        private IT87XXH2R m_h2ramMgr;

        /// <summary>
        /// Order matters here. Detect must run first, because the counting loop needs the ITE
        /// manager, and the H2RAM register count is added only after that loop.
        /// </summary>
        public FanRegulatorEx()
        {
            // These defaults stay in place until detection and counting both succeed.
            m_supportFanControl = false;
            m_h2ramEnable = false;
            m_fanCtrlCount = 0;
            UsingExtendedTemperature = false;

            try
            {
                Detect();

                // An H2RAM device on its own is not enough: without an ITE manager the constructor
                // throws ArgumentNullException.
                if (m_iteMgr == null) throw new ArgumentNullException();

                // Counts only ITE controls whose tachometer is enabled and whose output mode reads
                // back as SmartGuardianMode. For example, if two of three registers have their
                // tachometer on but only one of them is in that mode, the count is 1.
                for (Byte i = 0; i < m_iteMgr.MaxFanControlRegister; ++i)
                {
                    FanControlOutputModeSelection mode = FanControlOutputModeSelection.OnOffMode;
                    Boolean isEnabled = false;

                    m_iteMgr.GetFanTachometerEnableStatus(i, out isEnabled);

                    if (isEnabled)
                    {
                        m_iteMgr.GetFanCtrlOutputSelection(i, out mode);

                        if (FanControlOutputModeSelection.SmartGuardianMode == mode)
                            ++m_fanCtrlCount;
                    }
                }

                // Support is marked only after the loop finishes without throwing. The ITE maximum
                // PWM value is cached at the same point.
                m_supportFanControl = true;
                m_fanMaxPwmValue = m_iteMgr.MaxPwmValue;

                // H2Ram Driver
                if (m_h2ramMgr != null)
                {
                    // After this line, m_fanCtrlCount equals the ITE SmartGuardian controls plus
                    // every H2RAM control register.
                    m_fanCtrlCount += m_h2ramMgr.MaxFanControlRegister;
                    m_h2ramEnable = true;
                }
            }
            catch (Exception )
            {
                // Rethrows the exception unchanged. The same catch pattern appears in the methods
                // below.
                throw;
            }
        }

        public Boolean H2RamFlag
        {
            get { return m_h2ramEnable; }
        }

        /// <summary>
        /// Writes a single config. For an index owned by H2RAM it returns without writing anything.
        /// For an ITE index it writes fanConfig itself, or, when UsingExtendedTemperature is set, a
        /// converted copy built in spSmartGuardianFanConfig.
        /// </summary>
        public override void SetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfig)
        {
            Int32 index = 0;

            // The bound is the combined control count, so this one check covers both managers.
            if (fanCtrlIndex >= FanControlCount) throw new ArgumentOutOfRangeException();

            SmartGuardianFanConfig spSmartGuardianFanConfig = new SmartGuardianFanConfig();

            try
            {
                index = fanCtrlIndex;

                if (H2RamFlag)
                {
                    if (fanCtrlIndex < m_h2ramMgr.MaxFanControlRegister)
                    {
                        return;
                    }

                    // Converts to ITE-local numbering. For example, with 2 H2RAM registers, index
                    // 3 becomes ITE index 1.
                    index = fanCtrlIndex - m_h2ramMgr.MaxFanControlRegister;

                    if (UsingExtendedTemperature)
                    {
                        // In extended-temperature mode, the chip receives the converted copy
                        // rather than fanConfig.
                        RetrieveProtectValueForExtendedTemperature(ref fanConfig, ref spSmartGuardianFanConfig);
                        m_iteMgr.SetFanSmartGuardianConfig(index, ref spSmartGuardianFanConfig);
                    }
                    else
                    {
                        m_iteMgr.SetFanSmartGuardianConfig(index, ref fanConfig);
                    }
                }
                else
                {
                    if (UsingExtendedTemperature)
                    {
                        RetrieveProtectValueForExtendedTemperature(ref fanConfig, ref spSmartGuardianFanConfig);
                        m_iteMgr.SetFanSmartGuardianConfig(index, ref spSmartGuardianFanConfig);
                    }
                    else
                    {
                        m_iteMgr.SetFanSmartGuardianConfig(index, ref fanConfig);
                    }
                }
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// H2RAM controls receive both configs. ITE controls receive only fanConfigS1, exactly as
        /// given, because this overload does no extended-temperature conversion.
        /// </summary>
        public override void SetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2)
        {
            Int32 index = 0;

            if (fanCtrlIndex >= FanControlCount) throw new ArgumentOutOfRangeException();

            try
            {
                index = fanCtrlIndex;

                if (H2RamFlag)
                {
                    if (fanCtrlIndex < m_h2ramMgr.MaxFanControlRegister)
                    {
                        m_h2ramMgr.SetFanSmartGuardianConfig(index, ref fanConfigS1, ref fanConfigS2);
                    }
                    else
                    {
                        index = fanCtrlIndex - m_h2ramMgr.MaxFanControlRegister;
                        m_iteMgr.SetFanSmartGuardianConfig(index, ref fanConfigS1);
                    }
                }
                else
                {
                    m_iteMgr.SetFanSmartGuardianConfig(index, ref fanConfigS1);
                }
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// H2RAM controls receive all three configs. ITE controls receive only fanConfigS1,
        /// converted first when UsingExtendedTemperature is set; fanConfigS2 and fanConfigS3 are
        /// not used on the ITE path.
        /// </summary>
        public override void SetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3)
        {
            Int32 index = 0;

            if (fanCtrlIndex >= FanControlCount) throw new ArgumentOutOfRangeException();

            SmartGuardianFanConfig spSmartGuardianFanConfig = new SmartGuardianFanConfig();

            try
            {
                index = fanCtrlIndex;

                if (H2RamFlag)
                {
                    if (fanCtrlIndex < m_h2ramMgr.MaxFanControlRegister)
                    {
                        m_h2ramMgr.SetFanSmartGuardianConfig(index, ref fanConfigS1, ref fanConfigS2, ref fanConfigS3);
                    }
                    else
                    {
                        index = fanCtrlIndex - m_h2ramMgr.MaxFanControlRegister;

                        if (UsingExtendedTemperature)
                        {
                            RetrieveProtectValueForExtendedTemperature(ref fanConfigS1, ref spSmartGuardianFanConfig);
                            m_iteMgr.SetFanSmartGuardianConfig(index, ref spSmartGuardianFanConfig);
                        }
                        else
                        {
                            m_iteMgr.SetFanSmartGuardianConfig(index, ref fanConfigS1);
                        }
                    }
                }
                else
                {
                    if (UsingExtendedTemperature)
                    {
                        RetrieveProtectValueForExtendedTemperature(ref fanConfigS1, ref spSmartGuardianFanConfig);
                        m_iteMgr.SetFanSmartGuardianConfig(index, ref spSmartGuardianFanConfig);
                    }
                    else
                    {
                        m_iteMgr.SetFanSmartGuardianConfig(index, ref fanConfigS1);
                    }
                }
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Behaves like the three-config overload, with one difference for H2RAM controls: when
        /// bCalibrateMode is true, H2RAM calibration is reset instead of the configs being written.
        /// ITE controls ignore bCalibrateMode.
        /// </summary>
        public override void SetProtectValue(int fanCtrlIndex, Boolean bCalibrateMode, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3)
        {
            Int32 index = 0;

            if (fanCtrlIndex >= FanControlCount) throw new ArgumentOutOfRangeException();

            SmartGuardianFanConfig spSmartGuardianFanConfig = new SmartGuardianFanConfig();

            try
            {
                index = fanCtrlIndex;

                if (H2RamFlag)
                {
                    if (fanCtrlIndex < m_h2ramMgr.MaxFanControlRegister)
                    {
                        if (bCalibrateMode)
                        {
                            // The reset call takes no control index.
                            m_h2ramMgr.ResetCalibrationPwm();
                        }
                        else
                        {
                            m_h2ramMgr.SetFanSmartGuardianConfig(index, ref fanConfigS1, ref fanConfigS2, ref fanConfigS3);
                        }
                    }
                    else
                    {
                        index = fanCtrlIndex - m_h2ramMgr.MaxFanControlRegister;

                        if (UsingExtendedTemperature)
                        {
                            RetrieveProtectValueForExtendedTemperature(ref fanConfigS1, ref spSmartGuardianFanConfig);
                            m_iteMgr.SetFanSmartGuardianConfig(index, ref spSmartGuardianFanConfig);
                        }
                        else
                        {
                            m_iteMgr.SetFanSmartGuardianConfig(index, ref fanConfigS1);
                        }
                    }
                }
                else
                {
                    if (UsingExtendedTemperature)
                    {
                        RetrieveProtectValueForExtendedTemperature(ref fanConfigS1, ref spSmartGuardianFanConfig);
                        m_iteMgr.SetFanSmartGuardianConfig(index, ref spSmartGuardianFanConfig);
                    }
                    else
                    {
                        m_iteMgr.SetFanSmartGuardianConfig(index, ref fanConfigS1);
                    }
                }
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Reads are ITE-only in this overload. An index owned by H2RAM throws
        /// NotSupportedException, which the catch block rethrows.
        /// </summary>
        public override void GetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfig)
        {
            Int32 index = 0;

            if (fanCtrlIndex >= FanControlCount) throw new ArgumentOutOfRangeException();

            try
            {
                index = fanCtrlIndex;

                if (H2RamFlag)
                {
                    if (fanCtrlIndex < m_h2ramMgr.MaxFanControlRegister)
                    {
                        throw new NotSupportedException();
                    }
                    else
                    {
                        index = fanCtrlIndex - m_h2ramMgr.MaxFanControlRegister;
                        m_iteMgr.GetFanSmartGuardianConfig(index, ref fanConfig);
                    }
                }
                else
                {
                    m_iteMgr.GetFanSmartGuardianConfig(index, ref fanConfig);
                }
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// H2RAM controls fill fanConfigS1 and fanConfigS2 directly. ITE controls read one hardware
        /// config into a local, and RetrieveProtectValue then produces both outputs from it.
        /// </summary>
        public override void GetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2)
        {
            Int32 index = 0;
            Boolean needRetrieve = false;

            SmartGuardianFanConfig fanConfig = new SmartGuardianFanConfig();

            if (fanCtrlIndex >= FanControlCount) throw new ArgumentOutOfRangeException();

            try
            {
                index = fanCtrlIndex;

                if (H2RamFlag)
                {
                    if (fanCtrlIndex < m_h2ramMgr.MaxFanControlRegister)
                    {
                        m_h2ramMgr.GetFanSmartGuardianConfig(index, ref fanConfigS1, ref fanConfigS2);
                    }
                    else
                    {
                        index = fanCtrlIndex - m_h2ramMgr.MaxFanControlRegister;
                        m_iteMgr.GetFanSmartGuardianConfig(index, ref fanConfig);
                        needRetrieve = true;
                    }
                }
                else
                {
                    m_iteMgr.GetFanSmartGuardianConfig(index, ref fanConfig);
                    needRetrieve = true;
                }

                // Set only on ITE paths; on the H2RAM path the outputs are already filled.
                if (needRetrieve)
                {
                    RetrieveProtectValue(ref fanConfig, ref fanConfigS1, ref fanConfigS2);
                }
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Same routing as the two-output overload, but the ITE config is expanded into three
        /// outputs by RetrieveProtectValueEx.
        /// </summary>
        public override void GetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3)
        {
            Int32 index = 0;
            Boolean needRetrieve = false;

            SmartGuardianFanConfig fanConfig = new SmartGuardianFanConfig();

            if (fanCtrlIndex >= FanControlCount) throw new ArgumentOutOfRangeException();

            try
            {
                index = fanCtrlIndex;

                if (H2RamFlag)
                {
                    index = fanCtrlIndex;

                    if (fanCtrlIndex < m_h2ramMgr.MaxFanControlRegister)
                    {
                        m_h2ramMgr.GetFanSmartGuardianConfig(index, ref fanConfigS1, ref fanConfigS2, ref fanConfigS3);
                    }
                    else
                    {
                        index = fanCtrlIndex - m_h2ramMgr.MaxFanControlRegister;
                        m_iteMgr.GetFanSmartGuardianConfig(index, ref fanConfig);
                        needRetrieve = true;
                    }
                }
                else
                {
                    m_iteMgr.GetFanSmartGuardianConfig(index, ref fanConfig);
                    needRetrieve = true;
                }

                if (needRetrieve)
                {
                    RetrieveProtectValueEx(ref fanConfig, ref fanConfigS1, ref fanConfigS2, ref fanConfigS3);
                }
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Always reports 0. Per-fan speeds come from GetFanSpeed instead.
        /// </summary>
        public override void GetCpuFanSpeed(out float fanSpeed)
        {
            try
            {
                fanSpeed = 0;
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Fan indices are split by the H2RAM Fans count, not by its control register count; both
        /// wrappers read their fans when they are made. For example, with 3 H2RAM fans, fan index 5
        /// reads ITE fan 2.
        /// </summary>
        public override void GetFanSpeed(int fanIndex, out float fanSpeed)
        {
            Int32 index = 0;

            try
            {
                fanSpeed = 0;
                index = fanIndex;

                if (H2RamFlag)
                {
                    // The split uses Fans.Count() (LINQ), which can differ from the
                    // control-register split used by the control methods.
                    if (index < m_h2ramMgr.Fans.Count())
                    {
                        // The manager's readings are refreshed on every call, before a single
                        // entry is read.
                        m_h2ramMgr.Update();
                        // A null fan entry is reported as speed 0.
                        if (m_h2ramMgr.Fans[index] != null)
                            fanSpeed = (float)m_h2ramMgr.Fans[index];
                        else
                            fanSpeed = 0;
                    }
                    else
                    {
                        index -= m_h2ramMgr.Fans.Count();
                        m_iteMgr.Update();
                        if (m_iteMgr.Fans[index] != null)
                            fanSpeed = (float)m_iteMgr.Fans[index];
                        else
                            fanSpeed = 0;
                    }
                }
                else
                {
                    // Without H2RAM, the index goes straight into the ITE fan list.
                    m_iteMgr.Update();
                    if (m_iteMgr.Fans[index] != null)
                        fanSpeed = (float)m_iteMgr.Fans[index];
                    else
                        fanSpeed = 0;
                }
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Optionally remaps the index before delegating to GetFanSpeed. With H2RAM, switching maps
        /// fan 5 to 6. Without H2RAM, it maps 0 to 4 and 2 to 3, leaving other indices alone. The
        /// mapping is one-way, so with switching on, indices 0 and 4 both read fan 4.
        /// </summary>
        public override void GetFanSpeed(int fanIndex, Boolean bSwitchFanIndex, out float fanSpeed)
        {
            Int32 index = 0;

            try
            {
                index = fanIndex;

                if (H2RamFlag)
                {
                    if (bSwitchFanIndex && (fanIndex == 5)) index = 6;

                    GetFanSpeed(index, out fanSpeed);
                }
                else
                {
                    if (bSwitchFanIndex)
                    {
                        if (fanIndex == 0)
                        {
                            index = 4;
                        }
                        else if (fanIndex == 2)
                        {
                            index = 3;
                        }

                        GetFanSpeed(index, out fanSpeed);
                    }
                    else
                    {
                        GetFanSpeed(index, out fanSpeed);
                    }
                }
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Throws NotSupportedException when Support is false. With H2RAM, only H2RAM fans 0 to 2
        /// get names, and any further H2RAM index stays empty. Indices past the H2RAM fans become
        /// "System Fan " plus index minus 1; for example, index 4 gives "System Fan 3". Without
        /// H2RAM, indices 0 and 4 get CPU names and the rest use index minus 1; for example, index
        /// 3 gives "SYSTEM FAN 2".
        /// </summary>
        public override void GetDisplayName(int fanIndex, out string displayName)
        {
            Int32 index = 0;
            Int32 fanNum = 0;

            displayName = String.Empty;

            if (Support == false) throw new NotSupportedException();

            index = fanIndex;

            if (H2RamFlag)
            {
                if (index < m_h2ramMgr.Fans.Count())
                {
                    if (index == 0)
                        displayName = "CPU Fan";
                    else if (index == 1)
                        displayName = "CPU OPT";
                    else if (index == 2)
                        displayName = "System Fan 1";
                }
                else
                {
                    fanNum = index - 1;
                    displayName = "System Fan " + fanNum.ToString();
                }
            }
            else
            {
                if (index == 0)
                    displayName = "CPU FAN";
                else if (index == 4)
                    displayName = "CPU OPT";
                else
                {
                    fanNum = index - 1;
                    displayName = "SYSTEM FAN " + fanNum.ToString();
                }
            }
        }

        /// <summary>
        /// Names a control rather than a fan. It requires Support to be true and the index to be
        /// below FanControlCount.
        /// </summary>
        public override void GetFanControlDisplayName(int fanCtrlIndex, out string displayName)
        {
            Int32 index = 0;

            displayName = String.Empty;

            if (Support == false) throw new NotSupportedException();

            if (fanCtrlIndex >= FanControlCount) throw new ArgumentOutOfRangeException();

            index = fanCtrlIndex;

            if (H2RamFlag)
            {
                 // With H2RAM, indices 0 to 5 have fixed names. Index 5 asks the ITE chip about
                 // tachometers 4 and 5, and only the first returned flag decides whether the
                 // combined label is used.
                 if (index == 0)
                    displayName = "CPU FAN";
                else if (index == 1)
                    displayName = "CPU OPT";
                else if (index == 2)
                    displayName = "SYSTEM FAN 1";
                else if (index == 3)
                    displayName = "SYSTEM FAN 2";
                else if (index == 4)
                    displayName = "SYSTEM FAN 3";
                else if (index == 5)
                {
                    Boolean fan45Enable = false;
                    Boolean fan5Enable = false;

                    m_iteMgr.GetFanTachometer4And5EnableStatus(out fan45Enable, out fan5Enable);
                    displayName = fan45Enable == true ? "SYSTEM FAN 4 & 5":"SYSTEM FAN 4";
                }
                else displayName = "SYSTEM FAN";
            }
            else
            {
                // Without H2RAM, the labels depend on MaxActualFanControlRegister. With 5
                // registers, control 0 covers both CPU headers. With 4 or 5 registers, control 2
                // covers system fans 2 and 3.
                if (fanCtrlIndex == 0)
                {
                    if (m_iteMgr.MaxActualFanControlRegister == 5)
                    {
                        displayName = "CPU FAN & OPT";
                    }
                    else
                    {
                        displayName = "CPU FAN";
                    }
                }
                else if (fanCtrlIndex == 1)
                {
                    displayName = "SYSTEM FAN 1";
                }
                else if (fanCtrlIndex == 2)
                {
                    if ((m_iteMgr.MaxActualFanControlRegister == 5) || (m_iteMgr.MaxActualFanControlRegister == 4))
                    {
                        displayName = "SYSTEM FAN 2 & 3";
                    }
                    else if (m_iteMgr.MaxActualFanControlRegister == 3)
                    {
                        displayName = "SYSTEM FAN 2";
                    }
                    else
                    {
                        displayName = "SYSTEM FAN";
                    }
                }
                else
                {
                    displayName = "SYSTEM FAN";
                }
            }
        }
         /// <summary>
         /// Builds a curve that starts at pwmPercentage of MaxPwmValue at 50 degrees and rises
         /// linearly to full PWM at 80 degrees. For example, MaxPwmValue 200 and 40 percent give
         /// startPwm 80 and slope (200 - 80) / 30 = 4. H2RAM controls receive only the floored
         /// start PWM through SetCalibrationPwm; ITE controls receive the whole config.
         /// </summary>
         public override void SetCalibrationPwm(int fanCtrlIndex, Byte pwmPercentage)
        {
            Int32 index = 0;
            SmartGuardianFanConfig fanConfig = new SmartGuardianFanConfig();

            float tpwm = 0;
            float t1 = 0;
            float t2 = 0;
            float startPwm = 0;
            float maxPwm = 0;
            float slope = 0;

            try
            {

                //PWM
                tpwm = m_iteMgr.MaxPwmValue;
                // Percentages above 100 give a start above MaxPwmValue and a negative slope.
                // Math.Floor later drops any fraction before the byte cast.
                startPwm = pwmPercentage * (tpwm / 100);

                t1 = 50;
                t2 = 80;

                maxPwm = m_iteMgr.MaxPwmValue;

                // Calculate PWM Duty
                slope = (maxPwm - startPwm) / (t2 - t1);

                // *	Weighted PWM value for smart fan
                fanConfig.TemperatureLimitValueOfFanOff = 0;
                fanConfig.TemperatureLimitValueOfFanStart = (byte)t1;
                fanConfig.TemperatureLimitValueOfFanFullSpeed = (byte)t2;
                fanConfig.StartPWM = (byte)Math.Floor(startPwm);
                // *	Increment fan speed slope(pwm/degree)
                fanConfig.Slope = slope;
                fanConfig.DeltaTemperature = 3;
                fanConfig.TargetZoneBoundary = 0;

                index = fanCtrlIndex;

                if (H2RamFlag)
                {
                    if (fanCtrlIndex < m_h2ramMgr.MaxFanControlRegister)
                    {
                        m_h2ramMgr.SetCalibrationPwm(fanConfig.StartPWM);
                    }
                    else
                    {
                        index = fanCtrlIndex - m_h2ramMgr.MaxFanControlRegister;
                        m_iteMgr.SetFanSmartGuardianConfig(index, ref fanConfig);
                    }
                }
                else
                {
                    m_iteMgr.SetFanSmartGuardianConfig(index, ref fanConfig);
                }
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Without H2RAM this does nothing; only the H2RAM manager is reset.
        /// </summary>
        public override void ResetCalibrationPwm()
        {
            try
            {
                if (H2RamFlag)
                {
                    m_h2ramMgr.ResetCalibrationPwm();
                }
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Writes a curve whose start and full-speed thresholds sit one degree apart, at 70 and 71.
        /// The stored slope is 1 whenever startPwm differs from the maximum and 0 when it equals
        /// it. For example, with MaxPwmValue 200, 40 percent gives start 80 and a raw slope of 120,
        /// stored as 1, while 100 percent gives start 200 and slope 0. H2RAM controls receive only
        /// the start PWM, as an int.
        /// </summary>
        public override void SetFanSpeedFixedMode(int fanCtrlIndex, Byte pwmPercentage)
        {
            Int32 index = 0;
            SmartGuardianFanConfig fanConfig = new SmartGuardianFanConfig();

            float tpwm = 0;
            float t1 = 0;
            float t2 = 0;
            float startPwm = 0;
            float maxPwm = 0;
            float slope = 0;

            try
            {

                //PWM
                tpwm = m_iteMgr.MaxPwmValue;
                startPwm = pwmPercentage * (tpwm / 100);

                t1 = 70;
                t2 = 71;

                maxPwm = m_iteMgr.MaxPwmValue;

                // Calculate PWM Duty
                slope = (maxPwm - startPwm) / (t2 - t1);

                // *	Weighted PWM value for smart fan
                fanConfig.TemperatureLimitValueOfFanOff = 0;
                fanConfig.TemperatureLimitValueOfFanStart = (byte)t1;
                fanConfig.TemperatureLimitValueOfFanFullSpeed = (byte)t2;
                fanConfig.StartPWM = (byte)Math.Floor(startPwm);
                // *	Increment fan speed slope(pwm/degree)
                fanConfig.Slope = (slope == 0) ? 0 : 1;
                fanConfig.DeltaTemperature = 3;
                fanConfig.TargetZoneBoundary = 0;

                index = fanCtrlIndex;

                if (H2RamFlag)
                {
                    if (fanCtrlIndex < m_h2ramMgr.MaxFanControlRegister)
                    {
                        m_h2ramMgr.SetFanSmartGuardianConfig(index, (int)fanConfig.StartPWM);
                    }
                    else
                    {
                        index = fanCtrlIndex - m_h2ramMgr.MaxFanControlRegister;
                        m_iteMgr.SetFanSmartGuardianConfig(index, ref fanConfig);
                    }
                }
                else
                {
                    m_iteMgr.SetFanSmartGuardianConfig(index, ref fanConfig);
                }
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Returns false only for controls handled by H2RAM. Every ITE control, and every index
        /// when H2RAM is absent, returns true. No bound check is done here.
        /// </summary>
        public override bool IsRequireSoftwareMonitor(int fanCtrlIndex)
        {
            Boolean require = false;

            if (H2RamFlag)
            {
                if (fanCtrlIndex < m_h2ramMgr.MaxFanControlRegister)
                {
                    require = false;
                }
                else
                {
                    require = true;
                }
            }
            else
            {
                require = true;
            }

            return require;
        }

        /// <summary>
        /// Tries each register/value port pair in order. The shared port fields are set first
        /// because the probe methods read them. The H2RAM probe runs for a pair only when
        /// DetectIT87 returns false.
        /// </summary>
        private void Detect()
        {
            for (int i = 0; i < REGISTER_PORTS.Length; ++i)
            {
                registerPort = REGISTER_PORTS[i];
                valuePort = VALUE_PORTS[i];

                if (DetectIT87() == false)
                {
                    DetectIT87xxH2RAM();
                }
            }
        }

        /// <summary>
        /// Accepts a device only on the 4E port and only if its chip ID is IT8790F. It then
        /// validates the base addresses read from two logical devices and a repeated byte from
        /// logical device 0x0F, and creates m_h2ramMgr only if all three checks pass.
        /// </summary>
        private bool DetectIT87xxH2RAM()
        {
            Boolean result = false;

            // H2Ram Driver Detect.
            UInt16 fanC0SpValue1 = 0x0000;
            UInt16 fanC0SpValue2 = 0x0000;

            UInt16 fanC1SpValue1 = 0x0000;
            UInt16 fanC1SpValue2 = 0x0000;

            UInt16 fanPwmC0Value = 0x0000;
            UInt16 fanPwmC1Value = 0x0000;

            Byte fanPwmControlVersion = 0x00;

            if (registerPort != Constants.TEST_REGISTER_PORT_4E) return result;

            // IT87Enter must run before the chip ID read.
            IT87Enter();

            UInt16 chipId = ReadWord(CHIP_ID_REGISTER);
            Chip chip = (chipId == Constants._IT8790F) ? bralezo.Sensor.Chip.IT8790F : bralezo.Sensor.Chip.Unknown;
            if (chip == bralezo.Sensor.Chip.Unknown)
            {
                // An unknown ID of 0 or 0xffff returns without calling IT87Exit; any other unknown
                // ID calls IT87Exit before returning false.
                switch (chipId)
                {
                    case 0:
                    case 0xffff:
                        return result;
                    default:
                        IT87Exit();
                        return result;
                }
            }

            Select(IT87_ENVIRONMENT_CONTROLLER_LDN);
            // Each base address is read twice, 1 ms apart, so that unequal reads can be rejected
            // below.
            fanC0SpValue1 = ReadWord(BASE_ADDRESS_REGISTER);
            System.Threading.Thread.Sleep(1);
            fanC0SpValue2 = ReadWord(BASE_ADDRESS_REGISTER);
            // Only the low nibble of the version register is kept.
            fanPwmControlVersion = (Byte)(ReadByte(IT87_CHIP_VERSION_REGISTER) & 0x0F);

            Select(IT87_GPIO_LDN);
            fanC1SpValue1 = ReadWord(BASE_ADDRESS_REGISTER + 2);
            System.Threading.Thread.Sleep(1);
            fanC1SpValue2 = ReadWord(BASE_ADDRESS_REGISTER + 2);

            Select(0x0F); // Only for H2RAM
            // Register 0xF6 is read twice with the same 1 ms pause; the two values must match.
            fanPwmC0Value = ReadByte(0xF6);
            System.Threading.Thread.Sleep(1);
            fanPwmC1Value = ReadByte(0xF6);

            // All hardware reads finish before validation, so IT87Exit runs even when validation
            // later fails.
            IT87Exit();

            // An address passes only if both reads match, it is at least 0x100, and none of the
            // 0xF007 bits is set, which means it is a multiple of 8 below 0x1000. For example,
            // 0x0290 passes and 0x0293 fails.
            if ((fanC0SpValue1 != fanC0SpValue2) ||
                (fanC0SpValue1 < 0x100) ||
                (fanC0SpValue1 & 0xF007) != 0)
            {
                return result;
            }

            if ((fanC1SpValue1 != fanC1SpValue2) ||
                (fanC1SpValue1 < 0x100) ||
                (fanC1SpValue1 & 0xF007) != 0)
            {
                return result;
            }

            if (fanPwmC0Value != fanPwmC1Value)
            {
                return result;
            }

            // Only the first read of each pair is passed on, since both reads are equal at this
            // point.
            m_h2ramMgr = new IT87XXH2R(chip, (UInt16)fanC0SpValue1, (UInt16)fanC1SpValue1, (UInt16)fanPwmC0Value, fanPwmControlVersion);
            result = true;

            return result;
        }
    }
}
