/*
 * Picks one fan-cooler implementation at construction from the processor's CPUID vendor and, for
 * Intel parts, the processor signature, then forwards every fan query, speed, PWM and
 * protect-value call to it. Each profile and calibration method builds a fresh FanControlProfileEx
 * or FanControlCalibrateFile, sets its FanControlCount from the cooler, and uses it for one
 * operation, so no file helper is kept between calls. Before writing, profile creation reads three
 * protect-value segments and the software-monitor flag for the index from the cooler, so the
 * cooler must be able to answer for that index first.
 */
using System;
using bralezo.Sensor;
using bralezo.CPU;
using Norrano.EnvironemntControl.Sensor;
using SmartFanConfig = bralezo.Sensor.SmartFanConfig;
using Norrano.EnvironemntControl.CoolingDevice.Fan;
using Norrano.EnvironemntControl.Processor.Intel;

namespace bralezo
{
    /// <summary>
    /// Fan control lib's entrance
    /// </summary>
    public class FanControl
    {
        /// <summary>
        /// Every member delegates to this cooler; every branch of the constructor assigns it, and
        /// nothing else in this class assigns it, so after construction it is never null.
        /// </summary>
        private FanCooler m_fanMgr = null;

        /// <summary>
        /// Opcode is opened only around the CPUID query and closed before any cooler is created, so
        /// the regulator constructors below run with it closed. Intel processors with a signature
        /// at or above 0x000306C0 get FanRegulatorEx; older Intel parts and every other vendor get
        /// FanRegulator.
        /// </summary>
        public FanControl()
        {
            Opcode.Open();

            CPUID cpuid = new CPUID(0);

            Opcode.Close();

            if (cpuid.Vendor == Vendor.Intel)
            {
                IntelCPU intelCPU = new IntelCPU();

                if (intelCPU.ProcessorSignature >= 0x000306C0)
                {
                    m_fanMgr = new FanRegulatorEx();
                }
                else
                {
                    m_fanMgr = new FanRegulator();
                }

                // Only the Intel path sets extended temperature to false here; the non-Intel path
                // does not set it.
                m_fanMgr.UsingExtendedTemperature = false;
            }
            else
            {
                m_fanMgr = new FanRegulator();
            }
        }

        /// <summary>
        /// The profile and calibrate-file helpers below are sized with this value on every call.
        /// </summary>
        public int FanControlCount
        {
            get
            {
                return m_fanMgr.FanControlCount;
            }
        }

        /// <summary>
        /// This is the full-scale value that ConvertPwm2Percetage and ConvertPercetage2Pwm divide
        /// into one-percent steps.
        /// </summary>
        public int MaxPwmValue
        {
            get
            {
                return m_fanMgr.MaxPwmValue;
            }
        }

        public bool Support
        {
            get
            {
                return m_fanMgr.Support;
            }
        }

        /// <summary>
        /// Read-write pass-through; setting it after construction replaces the false that the
        /// constructor sets on Intel systems.
        /// </summary>
        public bool UsingExtendedTemperature
        {
            get
            {
                return m_fanMgr.UsingExtendedTemperature;
            }
            set
            {
                m_fanMgr.UsingExtendedTemperature = value;
            }
        }

        /// <summary>
        /// Each overload passes its configs by ref straight to the cooler, and the catch rethrows
        /// with a bare throw, so exceptions reach the caller unchanged with their stack trace.
        /// </summary>
        public void SetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfig)
        {
            try
            {
                m_fanMgr.SetProtectValue(fanCtrlIndex, ref fanConfig);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The number of configs passed decides which cooler overload runs; here two segments are
        /// set.
        /// </summary>
        public void SetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2)
        {
            try
            {
                m_fanMgr.SetProtectValue(fanCtrlIndex, ref fanConfigS1, ref fanConfigS2);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Three-segment form, matching the three configs that profile creation reads back.
        /// </summary>
        public void SetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3)
        {
            try
            {
                m_fanMgr.SetProtectValue(fanCtrlIndex, ref fanConfigS1, ref fanConfigS2, ref fanConfigS3);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// bCalibrateMode is forwarded untouched, and the cooler decides its effect.
        /// </summary>
        public void SetProtectValue(int fanCtrlIndex, bool bCalibrateMode, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3)
        {
            try
            {
                m_fanMgr.SetProtectValue(fanCtrlIndex, bCalibrateMode, ref fanConfigS1, ref fanConfigS2, ref fanConfigS3);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Results come back through the ref arguments, so the caller's own variables are filled in
        /// place.
        /// </summary>
        public void GetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2)
        {
            try
            {
                m_fanMgr.GetProtectValue(fanCtrlIndex, ref fanConfigS1, ref fanConfigS2);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void GetProtectValue(int fanControlIndex, ref SmartGuardianFanConfig pSmartGuardianFanConfig)
        {
            try
            {
                m_fanMgr.GetProtectValue(fanControlIndex, ref pSmartGuardianFanConfig);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void GetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3)
        {
            try
            {
                m_fanMgr.GetProtectValue(fanCtrlIndex, ref fanConfigS1, ref fanConfigS2, ref fanConfigS3);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The CPU fan has its own entry point that takes no index.
        /// </summary>
        public void GetCpuFanSpeed(out float fanSpeed)
        {
            try
            {
                m_fanMgr.GetCpuFanSpeed(out fanSpeed);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void GetFanSpeed(int fanIndex, out float fanSpeed)
        {
            try
            {
                m_fanMgr.GetFanSpeed(fanIndex, out fanSpeed);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// bSwitchFanIndex is forwarded unchanged; any remapping of fanIndex is done by the cooler.
        /// </summary>
        public void GetFanSpeed(int fanIndex, bool bSwitchFanIndex, out float fanSpeed)
        {
            try
            {
                m_fanMgr.GetFanSpeed(fanIndex, bSwitchFanIndex, out fanSpeed);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The name comes back through the out parameter; the index is passed as given.
        /// </summary>
        public void GetDisplayName(int fanIndex, out string displayName)
        {
            try
            {
                m_fanMgr.GetDisplayName(fanIndex, out displayName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void GetFanControlDisplayName(int fanCtrlIndex, out string displayName)
        {
            try
            {
                m_fanMgr.GetFanControlDisplayName(fanCtrlIndex, out displayName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void SetCalibrationPwm(int fanCtrlIndex, byte pwmPercentage)
        {
            try
            {
                m_fanMgr.SetCalibrationPwm(fanCtrlIndex, pwmPercentage);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void ResetCalibrationPwm()
        {
            try
            {
                m_fanMgr.ResetCalibrationPwm();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void SetFanSpeedFixedMode(int fanCtrlIndex, byte pwmPercentage)
        {
            try
            {
                m_fanMgr.SetFanSpeedFixedMode(fanCtrlIndex, pwmPercentage);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Both conversions are computed in FanCooler against MaxPwmValue and floored. For example,
        /// with a maximum of 255, a duty cycle of 128 becomes 50 percent.
        /// </summary>
        public void ConvertPwm2Percetage(int dutyCycle, out int dutyCyclePercetage)
        {
            try
            {
                m_fanMgr.ConvertPwm2Percetage(dutyCycle, out dutyCyclePercetage);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Because this direction floors too, 50 percent becomes 127 at a maximum of 255, so a
        /// round trip from 128 can lose a step.
        /// </summary>
        public void ConvertPercetage2Pwm(int dutyCyclePercetage, out int dutyCycle)
        {
            try
            {
                m_fanMgr.ConvertPercetage2Pwm(dutyCyclePercetage, out dutyCycle);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The no-argument form asks the profile helper about every fan control it was sized for,
        /// while the indexed form below asks about one.
        /// </summary>
        public bool IsProfileExist()
        {
            FanControlProfileEx fanCtrlPf = new FanControlProfileEx();

            fanCtrlPf.FanControlCount = this.FanControlCount;

            return fanCtrlPf.IsProfileExist();
        }

        public bool IsProfileExist(int fanControlIndex)
        {
            FanControlProfileEx fanCtrlPf = new FanControlProfileEx();

            fanCtrlPf.FanControlCount = this.FanControlCount;

            return fanCtrlPf.IsProfileExist(fanControlIndex);
        }

        /// <summary>
        /// The count is checked after the helper is set up but before any hardware read, so a
        /// machine with no fan controls gets an ArgumentException and no profile is written.
        /// </summary>
        public void CreateNewProfiles()
        {
            FanControlProfileEx fanCtrlPf = new FanControlProfileEx();
            fanCtrlPf.FanControlCount = this.FanControlCount;

            if (FanControlCount == 0)
            {
                throw new ArgumentException();
            }

            // Each control is read from the cooler and written to its profile before the next one,
            // so an exception partway through leaves the earlier profiles written and the later
            // ones not.
            for (byte fanControlIndex = 0; fanControlIndex < FanControlCount; fanControlIndex++)
            {
                bool swHardwareMonitor = false;

                SmartGuardianFanConfig pSmartGuardianFanConfig = new SmartGuardianFanConfig();
                SmartGuardianFanConfig pSmartGuardianFanConfig2 = new SmartGuardianFanConfig();
                SmartGuardianFanConfig pSmartGuardianFanConfig3 = new SmartGuardianFanConfig();

                // Three segments are always read, whichever cooler was chosen, and saved together
                // with the software-monitor flag for the same index.
                m_fanMgr.GetProtectValue(fanControlIndex, ref pSmartGuardianFanConfig, ref pSmartGuardianFanConfig2, ref pSmartGuardianFanConfig3);

                swHardwareMonitor = m_fanMgr.IsRequireSoftwareMonitor(fanControlIndex);

                fanCtrlPf.CreateNewProfile(fanControlIndex, swHardwareMonitor, ref pSmartGuardianFanConfig, ref pSmartGuardianFanConfig2, ref pSmartGuardianFanConfig3);
            }
        }

        /// <summary>
        /// Same steps as one pass of the CreateNewProfiles loop; it still throws ArgumentException
        /// when the count is zero, whatever the index.
        /// </summary>
        public void CreateNewProfile(int fanControlIndex)
        {
            FanControlProfileEx fanCtrlPf = new FanControlProfileEx();
            fanCtrlPf.FanControlCount = this.FanControlCount;

            if (FanControlCount == 0)
            {
                throw new ArgumentException();
            }

            bool swHardwareMonitor = false;

            SmartGuardianFanConfig pSmartGuardianFanConfig = new SmartGuardianFanConfig();
            SmartGuardianFanConfig pSmartGuardianFanConfig2 = new SmartGuardianFanConfig();
            SmartGuardianFanConfig pSmartGuardianFanConfig3 = new SmartGuardianFanConfig();

            m_fanMgr.GetProtectValue(fanControlIndex, ref pSmartGuardianFanConfig, ref pSmartGuardianFanConfig2, ref pSmartGuardianFanConfig3);

            swHardwareMonitor = m_fanMgr.IsRequireSoftwareMonitor(fanControlIndex);

            fanCtrlPf.CreateNewProfile(fanControlIndex, swHardwareMonitor, ref pSmartGuardianFanConfig, ref pSmartGuardianFanConfig2, ref pSmartGuardianFanConfig3);
        }

        /// <summary>
        /// The timestamp comes from the profile helper through the out parameter, and the cooler is
        /// not consulted.
        /// </summary>
        public void GetProfileLastWriteTime(int fanControlIndex, out DateTime lastWriteTime)
        {
            FanControlProfileEx fanCtrlPf = new FanControlProfileEx();

            fanCtrlPf.FanControlCount = this.FanControlCount;

            fanCtrlPf.GetLastWriteTime(fanControlIndex, out lastWriteTime);
        }

        /// <summary>
        /// Reads into the SmartFanConfig aliased above from bralezo.Sensor, not the
        /// SmartGuardianFanConfig used by the protect-value calls.
        /// </summary>
        public void ReadFanConfigFromProfile(int fanControlIndex, ref SmartFanConfig pFanConfig)
        {
            FanControlProfileEx fanCtrlPf = new FanControlProfileEx();

            fanCtrlPf.FanControlCount = this.FanControlCount;
            fanCtrlPf.ReadFanConfig(fanControlIndex, ref pFanConfig);
        }

        public void WriteFanConfigInProfile(int fanControlIndex, ref SmartFanConfig pFanConfig)
        {
            // SwHardwareMonitor is overwritten from the cooler before saving, so any value the
            // caller set is ignored, and through ref the caller sees the cooler's value
            // afterwards.
            pFanConfig.SwHardwareMonitor = m_fanMgr.IsRequireSoftwareMonitor(fanControlIndex);

            FanControlProfileEx fanCtrlPf = new FanControlProfileEx();
            fanCtrlPf.FanControlCount = this.FanControlCount;
            fanCtrlPf.WriteFanConfig(fanControlIndex, ref pFanConfig);
        }

        /// <summary>
        /// The calibrate-file checks follow the same pattern as the profile checks: a fresh helper
        /// sized with FanControlCount.
        /// </summary>
        public bool IsCalibrateFileExist()
        {
            FanControlCalibrateFile fanCtrlCbrFile = new FanControlCalibrateFile();
            fanCtrlCbrFile.FanControlCount = this.FanControlCount;

            return fanCtrlCbrFile.IsCalibrateFileExist();
        }

        public bool IsCalibrateFileExist(int fanControlIndex)
        {
            FanControlCalibrateFile fanCtrlCbrFile = new FanControlCalibrateFile();

            fanCtrlCbrFile.FanControlCount = this.FanControlCount;

            return fanCtrlCbrFile.IsCalibrateFileExist(fanControlIndex);
        }

        /// <summary>
        /// Any failure in the try block, including one while setting the count, deletes that
        /// index's calibrate file if it exists and is reported as a FileNotFoundException. The
        /// original exception is not kept, so an unreadable file is removed and the caller sees it
        /// as missing.
        /// </summary>
        public void ReadCalibrateData(int fanControlIndex, ref FanSpeedDataCollection pFanSpeedDatas)
        {
            FanControlCalibrateFile fanCtrlCbrFile = new FanControlCalibrateFile();

            try
            {
                fanCtrlCbrFile.FanControlCount = this.FanControlCount;

                fanCtrlCbrFile.ReadCalibrateData(fanControlIndex, ref pFanSpeedDatas);
            }
            catch (Exception)
            {
                // Existence is checked first, so a delete is only attempted on a file that is
                // present.
                if (fanCtrlCbrFile.IsCalibrateFileExist(fanControlIndex))
                {
                    fanCtrlCbrFile.DeleteCalibrateData(fanControlIndex);
                }

                throw new System.IO.FileNotFoundException();
            }
        }

        /// <summary>
        /// Unlike the read path, a failed write here is not caught and nothing is deleted.
        /// </summary>
        public void WriteCalibrateData(int fanControlIndex, ref FanSpeedDataCollection pFanSpeedDatas)
        {
            FanControlCalibrateFile fanCtrlCbrFile = new FanControlCalibrateFile();

            fanCtrlCbrFile.FanControlCount = this.FanControlCount;

            fanCtrlCbrFile.WriteCalibrateData(fanControlIndex, ref pFanSpeedDatas);
        }

        public void DeleteCalibrateData(int fanControlIndex)
        {
            FanControlCalibrateFile fanCtrlCbrFile = new FanControlCalibrateFile();

            fanCtrlCbrFile.FanControlCount = this.FanControlCount;

            fanCtrlCbrFile.DeleteCalibrateData(fanControlIndex);
        }
    }
}
