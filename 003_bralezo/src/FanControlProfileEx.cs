/*
 * Stores one profile per fan control in the same Profile/FanConfig{index}.xml files as
 * FanControlProfile. Each profile is a single SmartFanConfig holding a mode, a list of smart-mode
 * slope segments and one fixed-mode config, read and written through SmartFanConfigFile. The
 * CreateNewProfile overloads assemble that object from two or three segments, always in
 * SmartFanMode, derive the fixed-mode entry from the first segment and pass it to WriteFanConfig.
 * Paths come from RetrieveProfileFilePath, which creates the Profile folder under the current
 * directory as a side effect. FanControlCount must be nonzero before the existence checks or
 * profile creation.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Timers;
using System.Runtime.InteropServices;  // For DllImport
using bralezo.Sensor;
using bralezo.ECMethods;
using System.Threading;                // For ParameterizedThreadStart
using Norrano.EnvironemntControl.Sensor;
using SmartFanConfig = bralezo.Sensor.SmartFanConfig;
using SmartFanConfigFile = bralezo.Sensor.SmartFanConfigFile;


namespace bralezo
{
    /// <summary>
    /// Like FanControlProfile, it holds only FanControlCount, and paths are rebuilt from the
    /// current directory on each call.
    /// </summary>
    class FanControlProfileEx
    {
        #region Constant

        /// <summary>
        /// These are the same folder, prefix and extension as in FanControlProfile, so an index
        /// here names the same file that class reads and writes.
        /// </summary>
        private const string STR_PROFILE_FOLDER_NAME = "Profile";
        private const string STR_FAN_PROFILE_EXTENSION_NAME = "xml";
        private const string STR_FAN_PROFILE_PREFIX_NAME = "FanConfig";

        #endregion

        #region Public Properties
        public int FanControlCount { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// True only if every index below FanControlCount has a file; the loop stops at the first
        /// missing one.
        /// </summary>
        public bool IsProfileExist() { 

             bool bProfileExist = false;

             if (FanControlCount == 0)
             {
                 throw new IndexOutOfRangeException();
             }

             for (int fc = 0; fc < FanControlCount; fc++)
             {
                 bProfileExist = IsProfileExist(fc);
             
                 if (bProfileExist == false)
                 {    
                    break;
                 }
             }
             
             return bProfileExist;

         }

         /// <summary>
         /// Throws IndexOutOfRangeException for a zero count or an index at or above
         /// FanControlCount; resolving the path creates the Profile folder if needed.
         /// </summary>
         public bool IsProfileExist(int fanControlIndex)
         {
             
             string strProfilePath = string.Empty;

             if (FanControlCount == 0)
             {
                 throw new IndexOutOfRangeException();
             }

             if (fanControlIndex >= FanControlCount)
             {
                 throw new IndexOutOfRangeException();
             }

             RetrieveProfileFilePath(fanControlIndex, out strProfilePath);

            return File.Exists(strProfilePath);
         }

        /// <summary>
        /// Unlike the three-segment overload, this one never assigns SwHardwareMonitor, so the
        /// written object carries whatever value SmartFanConfig starts with.
        /// </summary>
        public void CreateNewProfile(int fanControlIndex, 
                                     ref SmartGuardianFanConfig fanConfigS1,
                                     ref SmartGuardianFanConfig fanConfigS2) 
        {
			
            if (FanControlCount == 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (fanControlIndex > FanControlCount)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                SmartFanConfig fanConfig = new SmartFanConfig();

                fanConfig.Mode = FanConfigMode.SmartFanMode;
                fanConfig.SmartModeConfig = new SmartGuardianFanConfigCollection();
                fanConfig.FixedModeConfig = new SmartGuardianFanConfig();

                // Segments go into SmartModeConfig in argument order, S1 first.
                fanConfig.SmartModeConfig.Add(fanConfigS1);
                fanConfig.SmartModeConfig.Add(fanConfigS2);

                // The fixed-mode entry uses constant limits of 0, 70 and 71 and borrows StartPWM,
                // DeltaTemperature and TargetZoneBoundary from S1.
                fanConfig.FixedModeConfig.TemperatureLimitValueOfFanOff = 0;
                fanConfig.FixedModeConfig.TemperatureLimitValueOfFanStart = 70;
                fanConfig.FixedModeConfig.TemperatureLimitValueOfFanFullSpeed = 71;
                fanConfig.FixedModeConfig.StartPWM = fanConfigS1.StartPWM;
                // The slope is reduced to a flag: a zero S1 slope stays 0 and any other value,
                // such as 1.7, becomes 1.
                fanConfig.FixedModeConfig.Slope = (fanConfigS1.Slope == 0.0f ? 0 : 1);
                fanConfig.FixedModeConfig.DeltaTemperature = fanConfigS1.DeltaTemperature;
                fanConfig.FixedModeConfig.TargetZoneBoundary = fanConfigS1.TargetZoneBoundary;

                WriteFanConfig(fanControlIndex, ref fanConfig);
            }
            catch (Exception)
            {
                throw;
            }    

        }

        /// <summary>
        /// Shorthand for the five-argument overload with bSwHardwareMonitor set to false.
        /// </summary>
        public void CreateNewProfile(int fanControlIndex,
                                     ref SmartGuardianFanConfig fanConfigS1,
                                     ref SmartGuardianFanConfig fanConfigS2,
                                     ref SmartGuardianFanConfig fanConfigS3) 
        {
            CreateNewProfile(fanControlIndex,
                             false,
                             ref fanConfigS1,
                             ref fanConfigS2,
                             ref fanConfigS3);

        }

        /// <summary>
        /// Builds a three-segment smart-mode profile and records bSwHardwareMonitor on it; throws
        /// ArgumentOutOfRangeException when FanControlCount is zero or fanControlIndex exceeds it.
        /// </summary>
        public void CreateNewProfile(int fanControlIndex,
                                     bool bSwHardwareMonitor,
                                     ref SmartGuardianFanConfig fanConfigS1,
                                     ref SmartGuardianFanConfig fanConfigS2,
                                     ref SmartGuardianFanConfig fanConfigS3) 
        {

            if (FanControlCount == 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (fanControlIndex > FanControlCount)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                SmartFanConfig fanConfig = new SmartFanConfig();

                fanConfig.Mode = FanConfigMode.SmartFanMode;
                fanConfig.SwHardwareMonitor = bSwHardwareMonitor;
                fanConfig.SmartModeConfig = new SmartGuardianFanConfigCollection();
                fanConfig.FixedModeConfig = new SmartGuardianFanConfig();

                fanConfig.SmartModeConfig.Add(fanConfigS1);
                fanConfig.SmartModeConfig.Add(fanConfigS2);
                fanConfig.SmartModeConfig.Add(fanConfigS3);

                // The fixed-mode entry is derived from S1 exactly as in the two-segment overload;
                // S2 and S3 do not affect it.
                fanConfig.FixedModeConfig.TemperatureLimitValueOfFanOff = 0;
                fanConfig.FixedModeConfig.TemperatureLimitValueOfFanStart = 70;
                fanConfig.FixedModeConfig.TemperatureLimitValueOfFanFullSpeed = 71;
                fanConfig.FixedModeConfig.StartPWM = fanConfigS1.StartPWM;
                fanConfig.FixedModeConfig.Slope = (fanConfigS1.Slope == 0.0f ? 0 : 1);
                fanConfig.FixedModeConfig.DeltaTemperature = fanConfigS1.DeltaTemperature;
                fanConfig.FixedModeConfig.TargetZoneBoundary = fanConfigS1.TargetZoneBoundary;

                WriteFanConfig(fanControlIndex, ref fanConfig);
            }
            catch (Exception)
            {
                throw;
            }    

         }

        /// <summary>
        /// No FanControlCount check; a missing file throws FileNotFoundException rather than
        /// yielding File.GetLastWriteTime's placeholder time, and the result is local time.
        /// </summary>
        public void GetLastWriteTime(int fanControlIndex, out DateTime lastWriteTime)
        {
            
            string strProfilePath = string.Empty;

            RetrieveProfileFilePath(fanControlIndex, out strProfilePath);

            if (!File.Exists(strProfilePath))
            {
                throw new FileNotFoundException();
            }

            lastWriteTime = File.GetLastWriteTime(strProfilePath);

        }

        /// <summary>
        /// Hands the whole object to SmartFanConfigFile for the index's file; the index is not
        /// range-checked.
        /// </summary>
        public void WriteFanConfig(int fanControlIndex, ref SmartFanConfig pFanConfig) 
        {

            string strProfilePath = string.Empty;

            try
            {
                // Write fanconfig to profile
                RetrieveProfileFilePath(fanControlIndex, out strProfilePath);
                SmartFanConfigFile fanConfigFile = new SmartFanConfigFile(strProfilePath);
                fanConfigFile.Write(ref pFanConfig);
            }
            catch (Exception)
            {
                // throw; passes failures on unchanged with their original stack trace.
                throw;
            }

        }

        /// <summary>
        /// Fills the caller's object through SmartFanConfigFile.Read, using the same path
        /// WriteFanConfig uses for that index.
        /// </summary>
        public void ReadFanConfig(int fanControlIndex, ref SmartFanConfig pFanConfig)
        {

            string strProfilePath = string.Empty;

            try
            {
                // Read fanconfig from profile
                RetrieveProfileFilePath(fanControlIndex, out strProfilePath);
                SmartFanConfigFile fanConfigFile = new SmartFanConfigFile(strProfilePath);
                fanConfigFile.Read(ref pFanConfig);
            }
            catch (Exception)
            {
                throw;
            }

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resolves index n to &lt;current directory&gt;/Profile/FanConfig{n}.xml with the
        /// platform's separator, and creates the Profile folder when missing.
        /// </summary>
        private void RetrieveProfileFilePath(int fanControlIndex, out string pProfileFilePath)
        {

            string strCurrentDir = string.Empty;
            string strProfilePath = string.Empty;
            string strProfileFileName = string.Empty;

            pProfileFilePath = string.Empty;
            strCurrentDir = Directory.GetCurrentDirectory();
            strProfilePath = Path.Combine(strCurrentDir, STR_PROFILE_FOLDER_NAME);

            if (!Directory.Exists(strProfilePath))
            {
                Directory.CreateDirectory(strProfilePath);
            }
            
            strProfileFileName = string.Format("{0}{1}.{2}", 
                                              STR_FAN_PROFILE_PREFIX_NAME, 
                                              fanControlIndex, 
                                              STR_FAN_PROFILE_EXTENSION_NAME);

            pProfileFilePath = Path.Combine(strProfilePath, strProfileFileName);
            
        }

        /// <summary>
        /// Same folder path, without creating it.
        /// </summary>
        private void RetrieveProfileDirectoryPath(out string pProfilePath) 
        {
            string strCurrentDir = string.Empty;
            
            pProfilePath = string.Empty;
            strCurrentDir = Directory.GetCurrentDirectory();
            pProfilePath = Path.Combine(strCurrentDir, STR_PROFILE_FOLDER_NAME);
        
        }

        #endregion

    }
}
