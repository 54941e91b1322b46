/*
 * Finds the hardware-monitor chip, works out which of its fan-control channels run in automatic
 * SmartGuardian mode, and answers fan queries and settings through the m_iteMgr manager. The
 * constructor runs Detect, records a mode flag for each chip channel, and then builds
 * m_fanControlTable, which maps the caller's fan-control index to a chip channel. Every setting
 * and reading method that takes a fan-control index goes through TranslateIT87FanControlIndex, so
 * the constructor must finish before any of them are used. Fan speed reads call Update on the
 * manager before reading its Fans values.
 */
using System;
using System.Linq;
using bralezo.Sensor;
using System.Threading;
using Norrano.EnvironemntControl.Sensor;
using Chip = bralezo.Sensor.Chip;
using IT87XX = bralezo.Sensor.IT87XX;

namespace bralezo
{
    class FanRegulator : FanCooler
    {
        /// <summary>
        /// Indexed by chip channel; true only when that channel's tachometer is enabled and its
        /// output is in SmartGuardian mode.
        /// </summary>
        private bool[] m_fanControlMode;
        /// <summary>
        /// Indexed by the caller's fan-control index, holding the chip channel that index drives;
        /// its length equals m_fanCtrlCount.
        /// </summary>
        private int[] m_fanControlTable;

        public FanRegulator()
        {
            m_supportFanControl = false;
            m_fanCtrlCount = 0;
            this.UsingExtendedTemperature = false;

            try
            {
                Detect();

                if (m_iteMgr == null)
                {
                    //Error：IT87 Monitor Manager Error!
                    throw new System.ArgumentNullException();
                }

                // One flag per chip channel, so a channel whose tachometer is disabled keeps the
                // default false.
                m_fanControlMode = new bool[m_iteMgr.MaxFanControlRegister];
                for (byte i = 0; i < m_iteMgr.MaxFanControlRegister; i++)
                {
                    FanControlOutputModeSelection fanCtrlOutputEnabled = FanControlOutputModeSelection.OnOffMode;
                    bool bFanTachEnabled = false;

                    // The output mode is read only for channels with a working tachometer.
                    m_iteMgr.GetFanTachometerEnableStatus(i, out bFanTachEnabled);
                    if (bFanTachEnabled)
                    {
                        m_iteMgr.GetFanCtrlOutputSelection(i, out fanCtrlOutputEnabled);
                        if (fanCtrlOutputEnabled == FanControlOutputModeSelection.SmartGuardianMode)
                        {
                            m_fanControlMode[i] = true;
                            m_fanCtrlCount++;
                        }
                        else
                        {
                            m_fanControlMode[i] = false;

                        }
                    }
                }
                m_supportFanControl = true;

                m_fanMaxPwmValue = m_iteMgr.MaxPwmValue;

                // With no SmartGuardian channel this array is empty, and CreateIT87FanControlTable
                // then throws ArgumentException, so the constructor fails.
                m_fanControlTable = new int[m_fanCtrlCount];
                CreateIT87FanControlTable(ref m_fanControlMode, ref m_fanControlTable);

            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so any detection or table failure
                // reaches whoever constructs the regulator.
                throw;
            }
        }


        public override void SetProtectValue
            (int fanCtrlIndex, ref SmartGuardianFanConfig fanConfig)
        {
            int controlIndex = 0;

            try
            {
                controlIndex = TranslateIT87FanControlIndex(fanCtrlIndex);
                // Writes the caller's configuration to the chip channel mapped from fanCtrlIndex.
                m_iteMgr.SetFanSmartGuardianConfig
                    (controlIndex, ref fanConfig);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void SetProtectValue
            (int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1,
             ref SmartGuardianFanConfig fanConfigS2)
        {
            int controlIndex = 0;

            try
            {
                controlIndex = TranslateIT87FanControlIndex(fanCtrlIndex);
                // Only fanConfigS1 is written to the chip channel.
                m_iteMgr.SetFanSmartGuardianConfig
                    (controlIndex, ref fanConfigS1);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void SetProtectValue
            (int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1,
             ref SmartGuardianFanConfig fanConfigS2,
             ref SmartGuardianFanConfig fanConfigS3)
        {
            int controlIndex = 0;

            try
            {
                controlIndex = TranslateIT87FanControlIndex(fanCtrlIndex);
                // As in the two-stage overload, fanConfigS1 is the configuration written to the
                // chip.
                m_iteMgr.SetFanSmartGuardianConfig
                    (controlIndex, ref fanConfigS1);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void SetProtectValue
            (int fanCtrlIndex, bool bCalibrateMode,
             ref SmartGuardianFanConfig fanConfigS1,
             ref SmartGuardianFanConfig fanConfigS2,
             ref SmartGuardianFanConfig fanConfigS3)
        {
            int controlIndex = 0;

            try
            {
                controlIndex = TranslateIT87FanControlIndex(fanCtrlIndex);
                // Writes fanConfigS1 to the mapped chip channel.
                m_iteMgr.SetFanSmartGuardianConfig
                    (controlIndex, ref fanConfigS1);
            }
            catch (Exception)
            {
                throw;
            }
        }


        public override void GetProtectValue
            (int fanCtrlIndex, ref SmartGuardianFanConfig fanConfig)
        {
            int controlIndex = 0;

            try
            {
                // The cast has no effect here, because table entries are chip channels 0 to 2.
                controlIndex = (byte)TranslateIT87FanControlIndex(fanCtrlIndex);
                m_iteMgr.GetFanSmartGuardianConfig(
                    controlIndex, ref fanConfig);

            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void GetProtectValue
            (int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1,
             ref SmartGuardianFanConfig fanConfigS2)
        {
            int controlIndex = 0;
            // Starts from a fresh configuration so the chip's current settings are read into it
            // before being split.
            SmartGuardianFanConfig fanSmartGuardianConfig
                = new SmartGuardianFanConfig();

            try
            {
                controlIndex = (byte)TranslateIT87FanControlIndex(fanCtrlIndex);
                m_iteMgr.GetFanSmartGuardianConfig(
                    controlIndex, ref fanSmartGuardianConfig);

                // The full chip configuration is passed to RetrieveProtectValue together with the
                // two output configurations.
                RetrieveProtectValue(ref fanSmartGuardianConfig,
                                     ref fanConfigS1, ref  fanConfigS2);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void GetProtectValue
            (int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1,
             ref SmartGuardianFanConfig fanConfigS2,
             ref SmartGuardianFanConfig fanConfigS3)
        {
            int controlIndex = 0;
            SmartGuardianFanConfig fanSmartGuardianConfig
                = new SmartGuardianFanConfig();

            try
            {
                controlIndex = TranslateIT87FanControlIndex(fanCtrlIndex);
                m_iteMgr.GetFanSmartGuardianConfig(
                    controlIndex, ref fanSmartGuardianConfig);

                // Same as the two-stage read, but RetrieveProtectValueEx receives three output
                // configurations.
                RetrieveProtectValueEx(ref fanSmartGuardianConfig,
                                     ref fanConfigS1, ref  fanConfigS2,
                                     ref fanConfigS3);
            }
            catch (Exception)
            {
                throw;
            }
        }


        public override void GetCpuFanSpeed
            (out float fanSpeed)
        {
            fanSpeed = 0.0f;

            if (!Support)
            {
                throw new System.NotSupportedException();
            }

            try
            {
                m_iteMgr.Update();

                // Fan 0 is read as the CPU fan; unlike GetFanSpeed, there is no retry when the
                // value is missing.
                fanSpeed = (float)m_iteMgr.Fans[0];
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void GetFanSpeed(int fanIndex, out float fanSpeed)
        {
            fanSpeed = 0.0f;

            if (!Support)
            {
                throw new System.NotSupportedException();
            }

            // This checks only the upper bound against the number of fan readings.
            if (fanIndex >= m_iteMgr.Fans.Count())
            {
                throw new System.IndexOutOfRangeException();
            }

            try
            {
                // A reading can be null right after Update, so the method tries up to ten times
                // with one second between tries. If every try gives null, it returns 0 after about
                // ten seconds of blocking.
                for (int i = 0; i < 10; i++)
                {
                    m_iteMgr.Update();
                    if (m_iteMgr.Fans[fanIndex] == null)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    else
                    {
                        fanSpeed = (float)m_iteMgr.Fans[fanIndex];
                        break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void GetFanSpeed(
            int fanIndex, bool bSwitchFanIndex, out float fanSpeed)
        {
            try
            {
                // The bSwitchFanIndex flag is not used here; the same index is passed on.
                GetFanSpeed(fanIndex, out fanSpeed);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void GetDisplayName(int fanIndex, out string displayName)
        {
            displayName = String.Empty;

            if (!Support)
            {
                throw new System.NotSupportedException();
            }

            if (fanIndex >= m_iteMgr.Fans.Count())
            {
                throw new System.IndexOutOfRangeException();
            }
            //CPU
            if (fanIndex == 0)
            {
                displayName = "CPU FAN";
            }
            //System
            else
            {
                displayName = "SYSTEM FAN";
            }
        }

        public override void GetFanControlDisplayName(int fanCtrlIndex, out string displayName)
        {
            int ctrlIndex = 0;
            displayName = String.Empty;

            if (!Support)
            {
                throw new System.NotSupportedException();
            }

            // The name comes from the chip channel, not the caller's index. With the table [2, 1],
            // control index 0 maps to channel 2 and is named "SYSTEM FAN".
            ctrlIndex = TranslateIT87FanControlIndex(fanCtrlIndex);
            //CPU
            if (ctrlIndex == 0)
            {
                displayName = "CPU FAN";
            }
            //System
            else
            {
                displayName = "SYSTEM FAN";
            }
        }

        public override void SetCalibrationPwm(
            int fanCtrlIndex, byte pwmPercentage)
        {
            byte controlIndex = 0;
            SmartGuardianFanConfig fanConfig
                        = new SmartGuardianFanConfig();
            float maxPWM = 0; //Max PWM value of IT8721 is 0xFF
            float temp_TempLimitValueOfFanStart = 0.0f;
            float temp_TempLimitValueOfFanFullSpeed = 0.0f;
            float temp_MinPwmValue = 0.0f;
            float temp_MaxPwmValue = 0.0f;
            float temp_slope = 0.0f;

            // Translation happens outside the try, so an out-of-range index throws before the
            // manager is touched.
            controlIndex = (byte)TranslateIT87FanControlIndex(fanCtrlIndex);

            try
            {
                maxPWM = m_iteMgr.MaxPwmValue;
                // This turns the percentage into a raw PWM value. With a maximum of 255 and 50
                // percent, 50 × 2.55 gives 127.5.
                temp_MinPwmValue = pwmPercentage * (maxPWM / 100.0f);

                // Calibration uses a fixed 50 to 80 degree ramp, going from the requested PWM at
                // 50 degrees up to the maximum PWM at 80 degrees.
                temp_TempLimitValueOfFanStart = 50;
                temp_TempLimitValueOfFanFullSpeed = 80;
                temp_MaxPwmValue = m_iteMgr.MaxPwmValue;

                //temp_MinPwmValue should be less than temp_MaxPwmValue.
                //assertion fail : SmartGuardian_FanConfig->PWMStartValue <= SmartGuardian_FanConfig->PWMClockSelectValue when fan change to manual control mode

                temp_slope = ((float)temp_MaxPwmValue - (float)temp_MinPwmValue) / (temp_TempLimitValueOfFanFullSpeed - temp_TempLimitValueOfFanStart);

                fanConfig.TemperatureLimitValueOfFanOff = 0;
                fanConfig.TemperatureLimitValueOfFanStart = (Byte)(temp_TempLimitValueOfFanStart);
                fanConfig.TemperatureLimitValueOfFanFullSpeed = (Byte)(temp_TempLimitValueOfFanFullSpeed);
                // Floor before the byte cast, so 127.5 is stored as 127.
                fanConfig.StartPWM = (Byte)(Math.Floor(temp_MinPwmValue));
                fanConfig.Slope = (float)(temp_slope);
                fanConfig.DeltaTemperature = 3;
                fanConfig.TargetZoneBoundary = 0;

                m_iteMgr.SetFanSmartGuardianConfig(controlIndex, ref fanConfig);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The body is empty, so this call changes nothing on the chip.
        /// </summary>
        public override void ResetCalibrationPwm()
        {
        }

        public override void SetFanSpeedFixedMode(int fanCtrlIndex, byte pwmPercentage)
        {
            byte controlIndex = 0;
            SmartGuardianFanConfig fanConfig
                        = new SmartGuardianFanConfig();
            float maxPWM = 0;
            float temp_TempLimitValueOfFanStart = 0.0f;
            float temp_TempLimitValueOfFanFullSpeed = 0.0f;
            float temp_MinPwmValue = 0.0f;
            float temp_MaxPwmValue = 0.0f;
            float temp_slope = 0.0f;

            controlIndex = (byte)TranslateIT87FanControlIndex(fanCtrlIndex);

            try
            {
                maxPWM = m_iteMgr.MaxPwmValue; //Max PWM value of IT8721 is 0xFF
                // Same conversion as in SetCalibrationPwm; for example, 50 percent of 255 gives
                // 127.5.
                temp_MinPwmValue = pwmPercentage * (maxPWM / 100.0f);

                // A one-degree window from 70 to 71 degrees makes the computed slope equal to the
                // full PWM range minus the start PWM.
                temp_TempLimitValueOfFanStart = 70;
                temp_TempLimitValueOfFanFullSpeed = 71;
                temp_MaxPwmValue = m_iteMgr.MaxPwmValue;


                //temp_MinPwmValue should be less than temp_MaxPwmValue.
                //assertion fail : SmartGuardian_FanConfig->PWMStartValue <= SmartGuardian_FanConfig->PWMClockSelectValue when fan change to manual control mode

                temp_slope = ((float)temp_MaxPwmValue - (float)temp_MinPwmValue) / (temp_TempLimitValueOfFanFullSpeed - temp_TempLimitValueOfFanStart);

                fanConfig.TemperatureLimitValueOfFanOff = 0;
                fanConfig.TemperatureLimitValueOfFanStart = (Byte)(temp_TempLimitValueOfFanStart);
                fanConfig.TemperatureLimitValueOfFanFullSpeed = (Byte)(temp_TempLimitValueOfFanFullSpeed);
                fanConfig.StartPWM = (Byte)(Math.Floor(temp_MinPwmValue));
                // The computed slope is stored only as a flag: exactly 0 when the start PWM equals
                // the maximum, otherwise 1.
                fanConfig.Slope = (float)(temp_slope == 0 ? 0 : 1); // zero slope will lead fan go to (start) speed about 1 second after change to smart mode

                fanConfig.DeltaTemperature = 3;
                fanConfig.TargetZoneBoundary = 0;

                m_iteMgr.SetFanSmartGuardianConfig(controlIndex, ref fanConfig);
            }
            catch (Exception)
            {
                throw;
            }
        }


        public override Boolean IsRequireSoftwareMonitor(int fanCtrlIndex)
        {
            // Returns true for every index, without checking it against the control table.
            return true;
        }

        private void Detect()
        {
            //Iterate IO port
            for (int i = 0; i < REGISTER_PORTS.Length; i++)
            {
                registerPort = REGISTER_PORTS[i];
                valuePort = VALUE_PORTS[i];

                DetectIT87();
            }
        }

        private void CreateIT87FanControlTable(ref bool[] fanControlMode, ref int[] fanControlTable)
        {
            byte maxSupportFanCount = 0;

            // Both arrays must be non-empty; an empty mode array means the chip reported no
            // fan-control registers.
            if (fanControlMode.Count() == 0)
            {
                throw new System.ArgumentException();
            }

            if (fanControlTable.Count() == 0)
            {
                throw new System.ArgumentException();
            }

            // Only chip channels 0 to 2 are scanned, whatever the length of the mode array.
            maxSupportFanCount = 3;
            int j = 0;
            for (int i = 0; i < maxSupportFanCount; i++)
            {
                if (!fanControlMode[i])
                {
                    // A channel that is not in automatic mode is skipped, except channel 0, whose
                    // slot is filled with chip channel 2. If that fills the table, the scan
                    // stops there.
                    if (i == 0)
                    {
                        // Example with modes [false, true, true] and two slots: i = 0 puts 2 in
                        // slot 0, then i = 1 puts 1 in slot 1, giving [2, 1]. With modes [true,
                        // false, true], the result is [0, 2].
                        fanControlTable[j] = 2; //Use second fan for CPU
                        j++;
                        if (j >= fanControlTable.Count())
                        {
                            return;
                        }
                    }
                    continue;
                }

                // SmartGuardian channels are placed in ascending channel order after any channel 2
                // entry placed for channel 0. The early return keeps j from going past the table.
                fanControlTable[j] = i;
                j++;
                if (j >= fanControlTable.Count())
                {
                    return;
                }
            }
        }

        private int TranslateIT87FanControlIndex(int fanControlIndex)
        {
            int i87FanControllerIndex = 0;
            // The index is checked against both FanControlCount and the table length, and an
            // IndexOutOfRangeException is thrown if it is at or past either limit.
            if (fanControlIndex >= this.FanControlCount)
            {
                throw new System.IndexOutOfRangeException();
            }

            if (fanControlIndex >= m_fanControlTable.Count())
            {
                throw new System.IndexOutOfRangeException();
            }

            // The result is always a chip channel from 0 to 2, because CreateIT87FanControlTable
            // stores only those values.
            i87FanControllerIndex = m_fanControlTable[fanControlIndex];

            return i87FanControllerIndex;
        }
    }
}
