/*
 * Stores two-segment fan curves as one .xml profile file per fan control, in a Profile folder
 * under the process's current directory. Every public operation resolves its file through
 * RetrieveProfileFilePath, which builds FanConfig{index}.xml and creates the folder on the way,
 * then hands the path to SmartGuardianFanConfigFile for reading or writing. CreateNewProfiles
 * turns each incoming config into a pair: the original, plus a flat second segment starting at the
 * PWM the first slope reaches. It writes pair n to index n. ReadFanConfig maps the first stored
 * entry to S1 and the second to S2, matching the order WriteFanConfig adds them. FanControlCount
 * must be set before the existence checks or CreateNewProfiles, which throw when it is zero.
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
using SmartGuardianFanConfigFile = bralezo.Sensor.SmartGuardianFanConfigFile;


namespace bralezo
{
    /// <summary>
    /// Holds no state besides FanControlCount; every call rebuilds its path from
    /// Directory.GetCurrentDirectory, so changing the process's working directory changes which
    /// profile files are seen.
    /// </summary>
    class FanControlProfile
    {
        #region Constant

        /// <summary>
        /// Together these give Profile/FanConfig{index}.xml under the current directory;
        /// FanControlProfileEx uses the same three values, so both classes resolve an index to the
        /// same file.
        /// </summary>
        private const string STR_PROFILE_FOLDER_NAME = "Profile";
        private const string STR_FAN_PROFILE_EXTENSION_NAME = "xml";
        private const string STR_FAN_PROFILE_PREFIX_NAME = "FanConfig";
        /// <summary>
        /// ReadFanConfig needs at least this many stored entries and copies no more than this many.
        /// </summary>
        private const int MAX_SLOPE_COUNT = 2;

        #endregion

        #region Public Properties
        /// <summary>
        /// Upper bound for the index checks in IsProfileExist; zero makes those checks throw
        /// IndexOutOfRangeException and makes CreateNewProfiles throw ArgumentOutOfRangeException.
        /// </summary>
        public int FanControlCount { get; set; }
        #endregion

        #region Public Methods
         /// <summary>
         /// Reports true only when every index from 0 to FanControlCount - 1 has a file, stopping
         /// at the first gap: with a count of 3 and FanConfig1.xml missing, index 2 is never
         /// checked and the result is false.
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
         /// Rejects a zero count or an index at or above FanControlCount before resolving the path,
         /// and resolving it creates the Profile folder if absent, even though only existence is
         /// being tested.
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

		 public void CreateNewProfiles(ref SmartGuardianFanConfigCollection fanConfigs) 
         {

            int startOfFanConfigIndex = 0;
            // These two objects are refilled for each incoming config and handed to WriteFanConfig
            // on every iteration, rather than a fresh pair per fan control.
            SmartGuardianFanConfig oCurrFanConfig = new SmartGuardianFanConfig();
            SmartGuardianFanConfig oCreateFanConfig = new SmartGuardianFanConfig();

            if (FanControlCount == 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            // An empty collection throws before any file is touched; a failure on a later entry
            // leaves the earlier indices already passed to WriteFanConfig.
            if (fanConfigs.Count == 0)
            {
                throw new ArgumentException();
            }

            try
            {
                double y2;

                foreach (SmartGuardianFanConfig oFanConfig in fanConfigs)
                {
                    oCurrFanConfig.TemperatureLimitValueOfFanOff = oFanConfig.TemperatureLimitValueOfFanOff;
                    oCurrFanConfig.TemperatureLimitValueOfFanStart = oFanConfig.TemperatureLimitValueOfFanStart;
                    oCurrFanConfig.TemperatureLimitValueOfFanFullSpeed = oFanConfig.TemperatureLimitValueOfFanFullSpeed;
                    oCurrFanConfig.StartPWM = oFanConfig.StartPWM;
                    oCurrFanConfig.Slope = oFanConfig.Slope;
                    oCurrFanConfig.DeltaTemperature = oFanConfig.DeltaTemperature;
                    oCurrFanConfig.TargetZoneBoundary = oFanConfig.TargetZoneBoundary;

                    oCreateFanConfig.TemperatureLimitValueOfFanOff = oFanConfig.TemperatureLimitValueOfFanOff;
                    // The second segment both starts and ends at the first segment's full-speed
                    // temperature, and with Slope 0 its PWM stays at the level computed into
                    // StartPWM below.
                    oCreateFanConfig.TemperatureLimitValueOfFanStart = oFanConfig.TemperatureLimitValueOfFanFullSpeed;             // For the second slope
                    oCreateFanConfig.TemperatureLimitValueOfFanFullSpeed = oFanConfig.TemperatureLimitValueOfFanFullSpeed;
                    oCreateFanConfig.Slope = 0;
                    oCreateFanConfig.DeltaTemperature = oFanConfig.DeltaTemperature;
                    oCreateFanConfig.TargetZoneBoundary = oFanConfig.TargetZoneBoundary;

                    // Calculate Pwm for second temperatuere zone
                    y2 = oFanConfig.Slope * (oFanConfig.TemperatureLimitValueOfFanFullSpeed - oFanConfig.TemperatureLimitValueOfFanStart)
                                               + oFanConfig.StartPWM;

                    // The second segment's StartPWM is the PWM the first slope reaches at full
                    // speed: Slope 1.7 from 20 to 50 with StartPWM 89 gives 1.7 * 30 + 89 = 140;
                    // results above 255 are clamped before rounding (halves to even) so the byte
                    // cast stays in range.
                    oCreateFanConfig.StartPWM = (byte)Math.Round(Math.Min(y2, byte.MaxValue));

                    WriteFanConfig(startOfFanConfigIndex, ref oCurrFanConfig, ref oCreateFanConfig);

                    // The file index is the config's position in the collection and is not
                    // compared with FanControlCount.
                    startOfFanConfigIndex = startOfFanConfigIndex + 1;
                }
            }
            catch (Exception)
            {
                // throw; passes the exception on unchanged with its original stack trace.
                throw;
            }    

         }

        /// <summary>
        /// Skips the FanControlCount checks; a missing file throws FileNotFoundException instead of
        /// returning the placeholder time File.GetLastWriteTime gives for absent paths, and the
        /// returned time is local time.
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
        /// Stores S1 then S2 as a two-entry collection; ReadFanConfig relies on this order to map
        /// the first entry back to S1 and the second to S2. fanControlIndex is not range-checked.
        /// </summary>
        public void WriteFanConfig(int fanControlIndex, ref SmartGuardianFanConfig fanConfigS1, 
																		ref SmartGuardianFanConfig fanConfigS2) 
        {
			
            SmartGuardianFanConfigCollection oFanConfigs = new SmartGuardianFanConfigCollection(); 
            string strProfilePath = string.Empty;

            try
            {

                oFanConfigs.Add(fanConfigS1);
                oFanConfigs.Add(fanConfigS2);

                // Write fanconfig to profile
                RetrieveProfileFilePath(fanControlIndex, out strProfilePath);
                SmartGuardianFanConfigFile fanConfigFile = new SmartGuardianFanConfigFile(strProfilePath);
                fanConfigFile.Write(ref oFanConfigs);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Copies field by field into the caller's existing objects rather than replacing them.
        /// </summary>
        public void ReadFanConfig(int fanControlIndex, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2)
        {
            SmartGuardianFanConfigCollection oFanConfigs = new SmartGuardianFanConfigCollection();
            string strProfilePath = string.Empty;
            int slopeCount = 0;

            try
            {

                // Read fanconfig from profile
                RetrieveProfileFilePath(fanControlIndex, out strProfilePath);
                SmartGuardianFanConfigFile fanConfigFile = new SmartGuardianFanConfigFile(strProfilePath);
                fanConfigFile.Read(ref oFanConfigs);

                // With fewer than two stored entries it returns silently, leaving both arguments
                // as passed in, so callers cannot tell a short file from a successful read.
                if (oFanConfigs.Count < MAX_SLOPE_COUNT)
                {
                    return;
                }

                foreach (SmartGuardianFanConfig oFanConfig in oFanConfigs)
                {
                    // slopeCount is the entry's position: 0 fills S1, 1 fills S2.
                    if (slopeCount == 0)
                    {
                        fanConfigS1.TemperatureLimitValueOfFanOff = oFanConfig.TemperatureLimitValueOfFanOff;
                        fanConfigS1.TemperatureLimitValueOfFanStart = oFanConfig.TemperatureLimitValueOfFanStart;
                        fanConfigS1.TemperatureLimitValueOfFanFullSpeed = oFanConfig.TemperatureLimitValueOfFanFullSpeed;
                        fanConfigS1.StartPWM = oFanConfig.StartPWM;
                        fanConfigS1.Slope = oFanConfig.Slope;
                        fanConfigS1.DeltaTemperature = oFanConfig.DeltaTemperature;
                        fanConfigS1.TargetZoneBoundary = oFanConfig.TargetZoneBoundary;
                    }
                    else if (slopeCount == 1)
                    {
                        fanConfigS2.TemperatureLimitValueOfFanOff = oFanConfig.TemperatureLimitValueOfFanOff;
                        fanConfigS2.TemperatureLimitValueOfFanStart = oFanConfig.TemperatureLimitValueOfFanStart;
                        fanConfigS2.TemperatureLimitValueOfFanFullSpeed = oFanConfig.TemperatureLimitValueOfFanFullSpeed;
                        fanConfigS2.StartPWM = oFanConfig.StartPWM;
                        fanConfigS2.Slope = oFanConfig.Slope;
                        fanConfigS2.DeltaTemperature = oFanConfig.DeltaTemperature;
                        fanConfigS2.TargetZoneBoundary = oFanConfig.TargetZoneBoundary;
                    }

                    slopeCount = slopeCount + 1;

                    // Entries after the second are ignored.
                    if (slopeCount >= MAX_SLOPE_COUNT)
                    {
                        break;
                    }
                }              
            }
            catch (Exception)
            {
                throw;
            }

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Index 2 resolves to &lt;current directory&gt;/Profile/FanConfig2.xml with the platform's
        /// separator; the Profile folder is created here when missing, so every caller that builds
        /// a path has that side effect.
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
        /// Returns the same folder path but, unlike RetrieveProfileFilePath, does not create it.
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
