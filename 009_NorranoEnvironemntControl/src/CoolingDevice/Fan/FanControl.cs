/*
 * Chooses one fan regulator when constructed and routes every reading, curve and calibration call
 * to it through the Regulator property, which throws NotSupportedException when none could be
 * built. Curves move between the regulator and SmartFanConfig objects: GetProtectValue turns the
 * hardware stages into a smart configuration that CreateNewProfile and WriteFanConfigInProfile
 * store, and IsFanConfigChange4Profile compares a stored profile with the caller's configuration.
 * Profile and calibration files are named by fan control index and located through FilePath under
 * the working directory at call time. The calibration-in-progress flag lives in the registry, not
 * in this object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Norrano.EnvironemntControl.CoolingDevice.Fan.Amd;
using Norrano.EnvironemntControl.CoolingDevice.Fan.Intel;
using Norrano.EnvironemntControl.DataStructure;
using Norrano.EnvironemntControl.Processor;
using Norrano.EnvironemntControl.Sensor;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    /// <summary>
    /// The fan controls, fans and temperature inputs of the board, through the regulator that fits
    /// it: for Intel, FanRegulatorEx2 on a board of a known fan group, otherwise FanRegulatorEx
    /// (Haswell on) or FanRegulator; for AMD, AmdFanRegulator on a known group, otherwise
    /// AmdGeneralFanRegulator. Fan profiles (Profile\FanConfig{n}.xml) and calibration data
    /// (Profile\FanCalibrate{n}.xml) are kept in the working folder. Without a regulator every
    /// count is 0.
    /// </summary>
    public class FanControl : IFanControl, IFanCalibrate, IFanHardwareMonitor, IFanProfile, IFanCalibrateFile
    {
        #region Constants
        private const string STR_PROFILE_FOLDER_NAME = "Profile";
        private const string STR_PROFILE_FILE_NAME = "FanConfig{0}.xml";
        private const string STR_CALIBRATE_FILE_NAME = "FanCalibrate{0}.xml";
        /// <summary>
        /// When FanRegulatorEx2 is not used, a processor signature at or above this value picks
        /// FanRegulatorEx, and a lower one picks FanRegulator.
        /// </summary>
        private const uint VAL_MIN_SIGNATURE_HASWELL = 0x000306C0;
        /// <summary>
        /// The fixed-mode curve a profile keeps beside the smart curve.
        /// </summary>
        private const byte VAL_FIXED_MODE_TEMPERATURE_START = 70;
        #endregion

        /// <summary>
        /// Null when no regulator could be built; it is set only in the constructor.
        /// </summary>
        private readonly FanCooler m_fanMgr;

        public FanControl()
        {
            GenericCPU processor = new GenericCPU();
            ProcessorVendor = processor.Vendor;
            // A NotSupportedException from detection or from any regulator constructor leaves
            // m_fanMgr null. The exception is FanRegulatorEx2, whose failure is caught inside so
            // the Intel fallback still runs.
            try
            {
                // Every vendor other than Intel takes the AMD path.
                if (ProcessorVendor == ProcessorVendors.Intel)
                {
                    MotherboardHealthIdentification group;
                    new MotherboardHealthIdentifier().GetGroupNumber(out group);
                    if (group != MotherboardHealthIdentification.MHID_Unknown)
                    {
                        try
                        {
                            m_fanMgr = new FanRegulatorEx2(group);
                            // Set only after the regulator is built, so HealthNumber stays 0 when
                            // no known group is found or when FanRegulatorEx2 fails.
                            HealthNumber = (uint)group;
                        }
                        catch (NotSupportedException)
                        {
                        }
                    }
                    // Reached when no known group exists or when FanRegulatorEx2 refused the
                    // group.
                    if (m_fanMgr == null)
                        m_fanMgr = (processor.ProcessorSignature >= VAL_MIN_SIGNATURE_HASWELL) ? (FanCooler)new FanRegulatorEx() : new FanRegulator();
                }
                else
                {
                    AmdMotherboardHealthIdentification group;
                    new AmdMotherboardHealthIdentifier().GetGroupNumber(out group);
                    if (group != AmdMotherboardHealthIdentification.MHID_Unknown)
                    {
                        // An AmdFanRegulator failure falls through to the outer catch, with no
                        // retry through AmdGeneralFanRegulator.
                        m_fanMgr = new AmdFanRegulator(group);
                        HealthNumber = (uint)group;
                    }
                    else
                    {
                        m_fanMgr = new AmdGeneralFanRegulator();
                    }
                }
            }
            catch (NotSupportedException)
            {
                m_fanMgr = null;
            }
        }

        #region Properties
        public ProcessorVendors ProcessorVendor { get; private set; }
        public uint HealthNumber { get; private set; }
        /// <summary>
        /// The count properties read 0 without a regulator instead of throwing, so loops bounded by
        /// them run zero times.
        /// </summary>
        public int FanCount { get { return m_fanMgr == null ? 0 : m_fanMgr.FanCount; } }
        public int TemperatureCount { get { return m_fanMgr == null ? 0 : m_fanMgr.TemperatureCount; } }
        public int FanControlCount { get { return m_fanMgr == null ? 0 : m_fanMgr.FanControlCount; } }
        public int MaxPwmValue { get { return m_fanMgr == null ? 0 : m_fanMgr.MaxPwmValue; } }
        #endregion

        #region Readings
        /// <summary>
        /// Both lists are cleared first, so without a regulator the caller gets two empty lists;
        /// neither list may be null.
        /// </summary>
        public void GetHardwareMonitorDatas(ref List<float> pTemperatureDatas, ref List<float> pFanSpeedDatas)
        {
            pTemperatureDatas.Clear();
            pFanSpeedDatas.Clear();
            if (m_fanMgr != null)
                m_fanMgr.GetHardwareMonitorDatas(ref pTemperatureDatas, ref pFanSpeedDatas);
        }

        /// <summary>
        /// This method and the other reading methods throw NotSupportedException when there is no
        /// regulator.
        /// </summary>
        public void GetTemperatureDisplayName(int temperatureIndex, out string displayName)
        {
            Regulator.GetTemperatureDisplayName(temperatureIndex, out displayName);
        }

        public void GetFanDisplayName(int fanIndex, out string displayName)
        {
            Regulator.GetFanDisplayName(fanIndex, out displayName);
        }

        public void GetCpuFanSpeed(out float fanSpeed)
        {
            Regulator.GetCpuFanSpeed(out fanSpeed);
        }

        public void GetFanSpeed(int fanIndex, out float fanSpeed)
        {
            Regulator.GetFanSpeed(fanIndex, out fanSpeed);
        }

        public void GetFanSpeed(int fanIndex, bool bSwitchFanIndex, out float fanSpeed)
        {
            Regulator.GetFanSpeed(fanIndex, bSwitchFanIndex, out fanSpeed);
        }

        /// <summary>
        /// Gives the same name as GetFanDisplayName.
        /// </summary>
        public void GetDisplayName(int fanIndex, out string displayName)
        {
            GetFanDisplayName(fanIndex, out displayName);
        }

        public void GetFanControlDisplayName(int fanCtrlIndex, out string displayName)
        {
            Regulator.GetFanControlDisplayName(fanCtrlIndex, out displayName);
        }
        #endregion

        #region Fan curves
        /// <summary>
        /// A fixed-mode configuration writes its fixed curve, a smart one its slope stages.
        /// </summary>
        public void SetProtectValue(int fanCtrlIndex, ref SmartFanConfig newFanConfig)
        {
            // Properties cannot be passed by ref, hence the locals; if the regulator reassigns
            // them, the new value is not stored back into newFanConfig.
            if (newFanConfig.Mode == FanConfigMode.RpmFixedMode)
            {
                SmartGuardianFanConfig fixedConfig = newFanConfig.FixedModeConfig;
                Regulator.SetProtectValue(fanCtrlIndex, ref fixedConfig);
                return;
            }
            SmartGuardianFanConfigCollection configs = newFanConfig.SmartModeConfig;
            Regulator.SetProtectValue(fanCtrlIndex, ref configs);
        }

        /// <summary>
        /// Uses the smart curve whatever the configuration's mode is.
        /// </summary>
        public void SetProtectValue(int fanCtrlIndex, ref SmartFanConfig newFanConfig, int slopeIndex)
        {
            SmartGuardianFanConfigCollection configs = newFanConfig.SmartModeConfig;
            Regulator.SetProtectValue(fanCtrlIndex, slopeIndex, ref configs);
        }

        public void SetProtectValue(int fanCtrlIndex, Boolean bCalibrateMode, ref SmartFanConfig newFanConfig)
        {
            SmartGuardianFanConfigCollection configs = newFanConfig.SmartModeConfig;
            Regulator.SetProtectValue(fanCtrlIndex, bCalibrateMode, ref configs);
        }

        public void SetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfig)
        {
            Regulator.SetProtectValue(fanCtrlIndex, ref fanConfig);
        }

        /// <summary>
        /// The control's curve as a smart configuration, with the fixed curve that goes with it
        /// (starting at 70 ℃ and full speed from 71 ℃, at the first stage's start PWM).
        /// </summary>
        public void GetProtectValue(int fanCtrlIndex, ref SmartFanConfig pSmartFanConfig)
        {
            SmartGuardianFanConfigCollection configs = new SmartGuardianFanConfigCollection();
            // Throws before anything below runs when there is no regulator, which is why m_fanMgr
            // can be used directly further down.
            Regulator.GetProtectValue(fanCtrlIndex, ref configs);
            if (pSmartFanConfig == null) pSmartFanConfig = new SmartFanConfig();

            // With no stages, the fixed curve takes its PWM, delta and boundary values from a
            // default SmartGuardianFanConfig.
            SmartGuardianFanConfig first = configs.Count > 0 ? configs[0] : new SmartGuardianFanConfig();
            pSmartFanConfig.SmartModeConfig = configs;
            pSmartFanConfig.FixedModeConfig = new SmartGuardianFanConfig
            {
                TemperatureLimitValueOfFanStart = VAL_FIXED_MODE_TEMPERATURE_START,
                TemperatureLimitValueOfFanFullSpeed = VAL_FIXED_MODE_TEMPERATURE_START + 1,
                StartPWM = first.StartPWM,
                DeltaTemperature = first.DeltaTemperature,
                TargetZoneBoundary = first.TargetZoneBoundary
            };
            // The mode is always reported as smart, even after a fixed curve was written.
            pSmartFanConfig.Mode = FanConfigMode.SmartFanMode;
            pSmartFanConfig.SwHardwareMonitor = m_fanMgr.IsRequireSoftwareMonitor(fanCtrlIndex);
            FanTemperatureInput input = FanTemperatureInput.Unknown;
            m_fanMgr.GetTemperatureInputSelection(fanCtrlIndex, ref input);
            pSmartFanConfig.TemperatureInput = input;
            string title;
            m_fanMgr.GetFanControlDisplayName(fanCtrlIndex, out title);
            pSmartFanConfig.Title = title;
        }

        public void GetProtectValue(int fanCtrlIndex, ref List<SmartGuardianFanConfig> pSmartGuardianFanConfigs)
        {
            SmartGuardianFanConfigCollection configs = new SmartGuardianFanConfigCollection();
            Regulator.GetProtectValue(fanCtrlIndex, ref configs);
            // The caller's list is emptied and then refilled, so it must not be null.
            pSmartGuardianFanConfigs.Clear();
            pSmartGuardianFanConfigs.AddRange(configs);
        }

        public void GetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig pSmartGuardianFanConfig)
        {
            Regulator.GetProtectValue(fanCtrlIndex, ref pSmartGuardianFanConfig);
        }
        #endregion

        #region Calibration
        /// <summary>
        /// The percentage is passed to the regulator unchecked.
        /// </summary>
        public void SetCalibrationPwm(int fanCtrlIndex, byte pwmPercentage)
        {
            Regulator.SetCalibrationPwm(fanCtrlIndex, pwmPercentage);
        }

        public void ResetCalibrationPwm()
        {
            Regulator.ResetCalibrationPwm();
        }

        public void SetFanSpeedFixedMode(int fanCtrlIndex, byte pwmPercentage)
        {
            Regulator.SetFanSpeedFixedMode(fanCtrlIndex, pwmPercentage);
        }

        public void ConvertPwm2Percetage(int dutyCycle, out int dutyCyclePercetage)
        {
            // Math.Round rounds halves to even, so 12.5 becomes 12 and 13.5 becomes 14.
            dutyCyclePercetage = (int)Math.Round(ConvertSmartFanConfig.ToPercetage(MaxPwmValue, dutyCycle));
        }

        public void ConvertPercetage2Pwm(int dutyCyclePercetage, out int dutyCycle)
        {
            // Uses the same rounding as above; both conversions read MaxPwmValue, which is 0
            // without a regulator.
            dutyCycle = (int)Math.Round(ConvertSmartFanConfig.ToPwm(MaxPwmValue, dutyCyclePercetage));
        }

        /// <summary>
        /// Whether a calibration is under way: the DWORD Calibrate_Status (1 or 0) under HKLM
        /// SOFTWARE\NORRANO\ThermalConsole.
        /// </summary>
        public void EnableCalibrateStatus(Boolean bEnable)
        {
            // Written through FanRelatedWinRegistry, so the flag outlives this object and any
            // instance reads the same value.
            new FanRelatedWinRegistry().WriteCalibrateStatus(bEnable ? 1u : 0u);
        }

        public Boolean IsEnableCalibrateStatus()
        {
            // Any stored value other than 1 reads as false.
            return new FanRelatedWinRegistry().ReadCalibrateStatus() == 1;
        }
        #endregion

        #region Profiles
        public Boolean IsProfileExist()
        {
            // With no fan controls there are no profiles, and a single missing file makes the
            // whole check false.
            if (FanControlCount == 0) return false;
            for (int i = 0; i < FanControlCount; i++)
                if (!IsProfileExist(i)) return false;
            return true;
        }

        public Boolean IsProfileExist(int fanControlIndex)
        {
            return File.Exists(FilePath(STR_PROFILE_FILE_NAME, fanControlIndex));
        }

        /// <summary>
        /// True when the profile's mode, software monitoring, fixed curve or smart curve differ
        /// from currentFanConfig.
        /// </summary>
        public Boolean IsFanConfigChange4Profile(int fanControlIndex, ref SmartFanConfig currentFanConfig)
        {
            SmartFanConfig profile = new SmartFanConfig();
            ReadFanConfigFromProfile(fanControlIndex, ref profile);
            // Title and TemperatureInput are not compared, so a change to them alone returns
            // false.
            return profile.Mode != currentFanConfig.Mode
                || profile.SwHardwareMonitor != currentFanConfig.SwHardwareMonitor
                || !CompareData.CompareDataConfig(profile.FixedModeConfig, currentFanConfig.FixedModeConfig)
                || !CompareData.CompareDataConfig(profile.SmartModeConfig, currentFanConfig.SmartModeConfig);
        }

        public void CreateNewProfiles()
        {
            // With no controls there is nothing to write, so ArgumentException is thrown.
            if (FanControlCount == 0) throw new ArgumentException();
            for (int i = 0; i < FanControlCount; i++)
                CreateNewProfile(i);
        }

        /// <summary>
        /// Writes the control's current curve as its profile.
        /// </summary>
        public void CreateNewProfile(int fanControlIndex)
        {
            SmartFanConfig config = new SmartFanConfig();
            // The profile takes the hardware's current curve, which GetProtectValue marks as smart
            // mode.
            GetProtectValue(fanControlIndex, ref config);
            WriteFanConfigInProfile(fanControlIndex, ref config);
        }

        public void GetProfileLastWriteTime(int fanControlIndex, out DateTime lastWriteTime)
        {
            string filePath = FilePath(STR_PROFILE_FILE_NAME, fanControlIndex);
            // Checked first because File.GetLastWriteTime does not throw for a missing file.
            if (!File.Exists(filePath)) throw new FileNotFoundException();
            lastWriteTime = File.GetLastWriteTime(filePath);
        }

        public void ReadFanConfigFromProfile(int fanControlIndex, ref SmartFanConfig pFanConfig)
        {
            // Profile paths accept any index; only the calibration-file methods check the range.
            new SmartFanConfigFile(FilePath(STR_PROFILE_FILE_NAME, fanControlIndex)).Read(ref pFanConfig);
        }

        /// <summary>
        /// The software-monitoring flag is the regulator's, whatever pFanConfig says.
        /// </summary>
        public void WriteFanConfigInProfile(int fanControlIndex, ref SmartFanConfig pFanConfig)
        {
            // The flag is set on pFanConfig itself, so the caller's object keeps it after the
            // call.
            pFanConfig.SwHardwareMonitor = Regulator.IsRequireSoftwareMonitor(fanControlIndex);
            new SmartFanConfigFile(FilePath(STR_PROFILE_FILE_NAME, fanControlIndex)).Write(ref pFanConfig);
        }
        #endregion

        #region Calibration files
        public Boolean IsCalibrateFileExist()
        {
            if (FanControlCount == 0) return false;
            // Same rule as IsProfileExist: every control needs its own file.
            for (int i = 0; i < FanControlCount; i++)
                if (!IsCalibrateFileExist(i)) return false;
            return true;
        }

        public Boolean IsCalibrateFileExist(int fanControlIndex)
        {
            return CalibrateFile(fanControlIndex).FileExist;
        }

        /// <summary>
        /// A file that cannot be read is deleted, and FileNotFoundException thrown.
        /// </summary>
        public void ReadCalibrateData(int fanControlIndex, ref FanSpeedDataCollection pFanSpeedDatas)
        {
            // The range check in CalibrateFile runs before the try, so a bad index still throws
            // IndexOutOfRangeException rather than deleting anything.
            FanSpeedDataFile file = CalibrateFile(fanControlIndex);
            try
            {
                // Any exception, not only a missing file, counts as unreadable.
                file.Read(ref pFanSpeedDatas);
            }
            catch
            {
                file.Delete();
                throw new FileNotFoundException();
            }
        }

        public void WriteCalibrateData(int fanControlIndex, ref FanSpeedDataCollection pFanSpeedDatas)
        {
            // An empty collection is rejected before any file is touched.
            if (pFanSpeedDatas.Count == 0) throw new ArgumentException();
            FanSpeedDataFile file = CalibrateFile(fanControlIndex);
            file.Write(ref pFanSpeedDatas);
            // Hidden is added to the attributes the file already has once it has been written.
            File.SetAttributes(file.FilePath, File.GetAttributes(file.FilePath) | FileAttributes.Hidden);
        }

        public void DeleteCalibrateData(int fanControlIndex)
        {
            // Also range-checked through CalibrateFile.
            CalibrateFile(fanControlIndex).Delete();
        }
        #endregion

        #region Helpers
        private FanCooler Regulator
        {
            get
            {
                if (m_fanMgr == null) throw new NotSupportedException();
                return m_fanMgr;
            }
        }

        private FanSpeedDataFile CalibrateFile(int fanControlIndex)
        {
            // Valid indexes run from 0 to FanControlCount - 1, so 0 and 1 with two controls.
            // Without a regulator the count is 0, so every index throws here rather than
            // NotSupportedException.
            if (fanControlIndex < 0 || fanControlIndex >= FanControlCount) throw new IndexOutOfRangeException();
            return new FanSpeedDataFile(FilePath(STR_CALIBRATE_FILE_NAME, fanControlIndex));
        }

        private static string FilePath(string fileNameFormat, int fanControlIndex)
        {
            // Uses the working directory at call time, so the files move if it changes, for
            // example through WorkingDirectory.Change2ExeDirectory.
            string folder = Path.Combine(Directory.GetCurrentDirectory(), STR_PROFILE_FOLDER_NAME);
            // Runs on every lookup, even for existence checks; it does nothing when the folder
            // already exists.
            Directory.CreateDirectory(folder);
            // For example, index 1 gives Profile\FanConfig1.xml or Profile\FanCalibrate1.xml.
            return Path.Combine(folder, string.Format(fileNameFormat, fanControlIndex));
        }
        #endregion
    }
}
