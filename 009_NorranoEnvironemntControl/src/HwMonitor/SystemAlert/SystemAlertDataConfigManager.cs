/*
 * Keeps the alert settings for frequency, voltage, fan and temperature sensors in one XML profile
 * and hands them to callers as lists of SystemAlertDataConfig. The constructor works out the
 * profile path under the working directory and creates a hidden Profile folder if it is missing.
 * Loading reads the file when it exists; otherwise it builds default entries from a fresh hardware
 * reading, numbers them and writes a new file. Saving writes all four lists back. The cycle
 * detection time is read on its own, and the file is regenerated when its XML does not parse.
 */
using System;
using System.IO;
using System.Collections.Generic;
using GSystemManagement = Norrano.SystemManagement;

namespace Norrano.EnvironemntControl.HwMonitor.SystemAlert
{
    public class SystemAlertDataConfigManager
    {
        #region Members
        /// <summary>
        /// Default cycle detection time, used when no profile exists or when defaults are rebuilt.
        /// </summary>
        protected const Int32 VAL_MAX_CYCLE_DETECTION = 3;
        /// <summary>
        /// Fan defaults: new fan entries start at a limit of 1500 and may range from 600 to 10000
        /// in steps of 100.
        /// </summary>
        protected const Int32 VAL_FAN_DEFAULT_LIMIT = 1500;
        protected const Int32 VAL_FAN_DEFAULT_STEP = 100;
        protected const Int32 VAL_FAN_MAX_LIMIT = 10000;
        protected const Int32 VAL_FAN_MIN_LIMIT = 600;
        /// <summary>
        /// Temperature defaults: new entries start at 40 and may range from 0 to 100 in steps of 1.
        /// </summary>
        protected const Int32 VAL_TEMPERATURE_DEFAULT_LIMIT = 40;
        protected const Int32 VAL_TEMPERATURE_DEFAULT_STEP = 1;
        protected const Int32 VAL_TEMPERATURE_MAX_LIMIT = 100;
        protected const Int32 VAL_TEMPERATURE_MIN_LIMIT = 0;
        private const String STR_PROFILE_FOLDER_NAME = "Profile";
        private const String STR_SYSTEMALERT_PROFILE_EXTENSION_NAME = "xml";
        private const String STR_SYSTEMALERT_PROFILE_PREFIX_NAME = "SystemAlertConfig";
        /// <summary>
        /// Created on first need as a HardwareMonitorHwRegister and kept for later calls by both
        /// RenewSensorDataInAlertConfig and the default builder.
        /// </summary>
        private HardwareMonitor m_hardwareMonitorMgr;
        #endregion 

        #region Constructor
        /// <summary>
        /// Working out the path can create the hidden Profile folder, so construction already
        /// touches the file system.
        /// </summary>
        public SystemAlertDataConfigManager()
        {
            String fileName = String.Empty;
            RetrieveProfileFilePath(out fileName);
            SystemAlertConfigFilePath = fileName;
        }
        #endregion

        #region Properties
        public String SystemAlertConfigFilePath { get; set; }
        #endregion

        #region Virtual Methods
        /// <summary>
        /// Overwrites each fan and temperature config's CurrentLimitValue with the live reading
        /// that has the same type and DeviceUUID. Configs without a matching reading keep their
        /// value, and if two readings share a UUID, the last one wins.
        /// </summary>
        public virtual void RenewSensorDataInAlertConfig(ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            HardwareMonitoredDataCollection hwmonitoringdatalist = new HardwareMonitoredDataCollection();

            try
            {
                if (m_hardwareMonitorMgr == null) m_hardwareMonitorMgr = new HardwareMonitorHwRegister();
                m_hardwareMonitorMgr.GetCurrentMonitoredData(ref hwmonitoringdatalist, false, false);

                // Every config is compared with every reading, so the work grows with the number
                // of configs times the number of readings.
                foreach (SystemAlertDataConfig fanSensorData in pFanAlertConfigs)
                {
                    foreach (HardwareMonitoredData entry in hwmonitoringdatalist)
                    {
                        if (entry.Type != SensorTypes.Fan) continue;
                        if (fanSensorData.DeviceUUID == entry.DeviceUUID)
                            fanSensorData.CurrentLimitValue = entry.Value;
                    }
                }

                foreach (SystemAlertDataConfig temperatureSensorData in pTemperatureAlertConfigs)
                {
                    foreach (HardwareMonitoredData entry in hwmonitoringdatalist)
                    {
                        if (entry.Type != SensorTypes.Temperature) continue;
                        if (temperatureSensorData.DeviceUUID == entry.DeviceUUID)
                            temperatureSensorData.CurrentLimitValue = entry.Value;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Goes through UpdateAlertConfigFile, which turns a negative cycle time into 0 and writes
        /// nothing unless all four lists hold entries.
        /// </summary>
        public virtual void SaveAlertConfig(Int32 cycleDetectionTime, ref List<SystemAlertDataConfig> pFrequencyAlertConfigs, ref List<SystemAlertDataConfig> pVoltageAlertConfigs, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            try
            {
                UpdateAlertConfigFile(cycleDetectionTime, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Yields 3 when no profile file exists; a profile that fails to parse is rebuilt and also
        /// yields 3.
        /// </summary>
        public virtual void GetCycleDetectionTime(ref Int32 cycleDetectionTime)
        {
            try
            {
                RetrieveCycleDetectionTime(ref cycleDetectionTime);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Fills only the fan and temperature lists; frequency and voltage entries are read into
        /// temporary lists that are then dropped.
        /// </summary>
        public virtual void LoadAlertConfig(ref Int32 cycleDetectionTime, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            try
            {
                LoadAlertDefaultConfig(ref cycleDetectionTime, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the profile when it exists and builds defaults only when it does not, the same way
        /// as the five-list overload.
        /// </summary>
        public virtual void LoadAlertDefaultConfig(ref Int32 cycleDetectionTime, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            List<SystemAlertDataConfig> frequencyAlertConfigs = new List<SystemAlertDataConfig>();
            List<SystemAlertDataConfig> voltageAlertConfigs = new List<SystemAlertDataConfig>();

            try
            {
                RetrieveAlertConfigFromFile(ref cycleDetectionTime, ref frequencyAlertConfigs, ref voltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
            }
            catch
            {
                throw;
            }
        }

        public virtual void LoadAlertConfig(ref Int32 cycleDetectionTime, ref List<SystemAlertDataConfig> pFrequencyAlertConfigs, ref List<SystemAlertDataConfig> pVoltageAlertConfigs, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            try
            {
                RetrieveAlertConfigFromFile(ref cycleDetectionTime, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes the profile and rebuilds it from current readings; the new entries go into local
        /// lists and are not returned to the caller.
        /// </summary>
        public virtual void CreateAlertConfig()
        {
            String filePath = String.Empty;
            Int32 cycleDetectionTime = 0;
            List<SystemAlertDataConfig> pFrequencyAlertConfigs = new List<SystemAlertDataConfig>();
            List<SystemAlertDataConfig> pVoltageAlertConfigs = new List<SystemAlertDataConfig>();
            List<SystemAlertDataConfig> pFanAlertConfigs = new List<SystemAlertDataConfig>();
            List<SystemAlertDataConfig> pTemperatureAlertConfigs = new List<SystemAlertDataConfig>();

            filePath = SystemAlertConfigFilePath;

            // With an empty path the delete is skipped, and the rebuild below then throws
            // ArgumentException.
            if (filePath.Length > 0)
            {
                if (File.Exists(filePath) == true)
                    File.Delete(filePath);
            }

            RetrieveAlertConfigFromFile(ref cycleDetectionTime, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
        }
        #endregion _ Virtual Methods _

        #region Private Methods
        void RetrieveCycleDetectionTime(ref Int32 cycleDetectionTime)
        {
            String fileName = String.Empty;

            try
            {
                // Set before the existence check, so a missing file leaves 3 in the caller's
                // variable.
                cycleDetectionTime = VAL_MAX_CYCLE_DETECTION;
                fileName = SystemAlertConfigFilePath;

                if (File.Exists(fileName) == true)
                {
                    ReadCycleDetectionTimeFromFile(fileName, ref cycleDetectionTime);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The existence check alone chooses the branch: an existing file is read as it is, and a
        /// missing one is replaced by defaults built from current hardware readings.
        /// </summary>
        void RetrieveAlertConfigFromFile(ref Int32 cycleDetection, ref List<SystemAlertDataConfig> pFrequencyAlertConfigs, ref List<SystemAlertDataConfig> pVoltageAlertConfigs, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            String fileName = String.Empty;

            try
            {
                fileName = SystemAlertConfigFilePath;

                if (File.Exists(fileName) == true)
                {
                    ReadAlertProbeConfigFromFile(fileName, ref cycleDetection, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
                }
                else
                {
                    CreateDefaultAlertProbeConfigFile(fileName, ref cycleDetection, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
                }
            }
            catch
            {
                throw;
            }
        }

        void CreateDefaultAlertProbeConfigFile(String xmlFilePath, ref Int32 cycleDection, ref List<SystemAlertDataConfig> pFrequencyAlertConfigs, ref List<SystemAlertDataConfig> pVoltageAlertConfigs, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            // The lists are cleared so the caller receives only the freshly built defaults, even
            // if the lists held entries before.
            if (xmlFilePath.Length == 0)
                throw new ArgumentException();

            if (pFrequencyAlertConfigs.Count > 0)
                pFrequencyAlertConfigs.Clear();

            if (pVoltageAlertConfigs.Count > 0)
                pVoltageAlertConfigs.Clear();

            if (pFanAlertConfigs.Count > 0)
                pFanAlertConfigs.Clear();

            if (pTemperatureAlertConfigs.Count > 0)
                pTemperatureAlertConfigs.Clear();

            try
            {
                SystemAlertDataConfigFile xmlFileStream = new SystemAlertDataConfigFile(xmlFilePath);
                HardwareMonitoredDataCollection monitoredDataList = new HardwareMonitoredDataCollection();

                cycleDection = VAL_MAX_CYCLE_DETECTION;

                // Removed before writing, so the new file does not carry over old content.
                if (xmlFileStream.Exists == true)
                    xmlFileStream.Delete();

                if (m_hardwareMonitorMgr == null) m_hardwareMonitorMgr = new HardwareMonitorHwRegister();
                // Each reading becomes one config entry copied from its title, UUID, value, unit
                // and type; the switch then replaces the value with a default for that type.
                m_hardwareMonitorMgr.GetCurrentMonitoredData(ref monitoredDataList);

                foreach (HardwareMonitoredData entry in monitoredDataList)
                {
                    SystemAlertDataConfig configEntry = new SystemAlertDataConfig();

                     configEntry.Title = entry.Title;
                     configEntry.DeviceUUID = entry.DeviceUUID;
                     configEntry.CurrentLimitValue = entry.Value;
                     configEntry.Unit = entry.Unit;
                     configEntry.DisplayItem = true;
                     configEntry.Type = entry.Type;

                    switch (entry.Type)
                    {
                        // Frequency and voltage entries are read-only, with a limit of 0 and an
                        // all-zero range, so they carry no editable threshold.
                        case SensorTypes.Frequency:
                            configEntry.EnableAudio = false;
                            configEntry.CurrentLimitValue = 0.0F;
                            configEntry.ReadOnly = true;
                            configEntry.LimitValueRange.MaximumValue = 0;
                            configEntry.LimitValueRange.BaseValue = 0;
                            configEntry.LimitValueRange.Increment = 0;
                            configEntry.LimitValueRange.Precision = 0;
                            pFrequencyAlertConfigs.Add(configEntry);
                            break;
                        case SensorTypes.Voltage:
                            configEntry.EnableAudio = false;
                            configEntry.CurrentLimitValue = 0.0F;
                            configEntry.ReadOnly = true;
                            configEntry.LimitValueRange.MaximumValue = 0;
                            configEntry.LimitValueRange.BaseValue = 0;
                            configEntry.LimitValueRange.Increment = 0;
                            configEntry.LimitValueRange.Precision = 0;
                            pVoltageAlertConfigs.Add(configEntry);
                            break;
                        // Fan and temperature entries are editable and get their limit, range and
                        // step from the constants above.
                        case SensorTypes.Fan:
                            configEntry.EnableAudio = false;
                            configEntry.CurrentLimitValue = (Single)VAL_FAN_DEFAULT_LIMIT;
                            configEntry.ReadOnly = false;
                            configEntry.LimitValueRange.MaximumValue = VAL_FAN_MAX_LIMIT;
                            configEntry.LimitValueRange.BaseValue = VAL_FAN_MIN_LIMIT;
                            configEntry.LimitValueRange.Increment = VAL_FAN_DEFAULT_STEP;
                            configEntry.LimitValueRange.Precision = 1;
                            pFanAlertConfigs.Add(configEntry);
                            break;
                        case SensorTypes.Temperature:
                            configEntry.EnableAudio = false;
                            configEntry.CurrentLimitValue = (Single)VAL_TEMPERATURE_DEFAULT_LIMIT;
                            configEntry.ReadOnly = false;
                            configEntry.LimitValueRange.MaximumValue = VAL_TEMPERATURE_MAX_LIMIT;
                            configEntry.LimitValueRange.BaseValue = VAL_TEMPERATURE_MIN_LIMIT;
                            configEntry.LimitValueRange.Increment = VAL_TEMPERATURE_DEFAULT_STEP;
                            configEntry.LimitValueRange.Precision = 1;
                            pTemperatureAlertConfigs.Add(configEntry);
                            break;
                        // Readings of any other type produce no config entry.
                        default:
                            break;
                    }
                }

                {
                    // Numbering runs across all lists in the order frequency, voltage,
                    // temperature, fan, which differs from the argument order of fan before
                    // temperature. With 2, 3, 4 and 2 entries, the numbers are 0–1, 2–4, 5–8 and
                    // 9–10.
                    Int32 sequenceNumber = 0;

                    foreach (SystemAlertDataConfig entry in pFrequencyAlertConfigs)
                    {
                        entry.SequenceNumber = sequenceNumber++;
                    }

                    foreach (SystemAlertDataConfig entry in pVoltageAlertConfigs)
                    {
                        entry.SequenceNumber = sequenceNumber++;
                    }

                    foreach (SystemAlertDataConfig entry in pTemperatureAlertConfigs)
                    {
                        entry.SequenceNumber = sequenceNumber++;
                    }

                    foreach (SystemAlertDataConfig entry in pFanAlertConfigs)
                    {
                        entry.SequenceNumber = sequenceNumber++;
                    }

                    // Writes the cycle time and all four lists into the new file.
                    xmlFileStream.Write(cycleDection, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
                }
            }
            catch
            {
                throw;
            }
        }

        void ReadCycleDetectionTimeFromFile(String xmlFilePath, ref Int32 cycleDetectionTime)
        {
            // Reset to 0 before the checks, so if the method throws, the caller's variable still
            // holds 0.
            cycleDetectionTime = 0;

            if (xmlFilePath.Length == 0)
                throw new ArgumentException();

            SystemAlertDataConfigFile xmlFileStream = new SystemAlertDataConfigFile(xmlFilePath);

            if (xmlFileStream.Exists == false)
                throw new FileNotFoundException();

            try
            {
                xmlFileStream.Read(ref cycleDetectionTime);
            }
            catch (System.Xml.XmlException ex)
            {
                // A profile that does not parse is deleted and rebuilt from current readings, and
                // the rebuild sets cycleDetectionTime back to 3. Other exceptions pass through
                // unchanged.
                Console.WriteLine("[{0}] Error: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);

                if (xmlFileStream.Exists == true)
                {
                    xmlFileStream.Delete();

                    List<SystemAlertDataConfig> pFrequencyAlertConfigs = new List<SystemAlertDataConfig>();
                    List<SystemAlertDataConfig> pVoltageAlertConfigs = new List<SystemAlertDataConfig>();
                    List<SystemAlertDataConfig> pFanAlertConfigs = new List<SystemAlertDataConfig>();
                    List<SystemAlertDataConfig> pTemperatureAlertConfigs = new List<SystemAlertDataConfig>();

                    CreateDefaultAlertProbeConfigFile(xmlFilePath, ref cycleDetectionTime, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
                }
            }
            catch
            {
                throw;
            }
        }

        void ReadAlertProbeConfigFromFile(String xmlFilePath, ref Int32 cycleDetectionTime, ref List<SystemAlertDataConfig> pFrequencyAlertConfigs, ref List<SystemAlertDataConfig> pVoltageAlertConfigs, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            if (xmlFilePath.Length == 0)
                throw new ArgumentException();

            // The lists are cleared first, so the file contents replace what the caller passed in
            // rather than adding to it.
            if (pFrequencyAlertConfigs.Count > 0)
                pFrequencyAlertConfigs.Clear();

            if (pVoltageAlertConfigs.Count > 0)
                pVoltageAlertConfigs.Clear();

            if (pFanAlertConfigs.Count > 0)
                pFanAlertConfigs.Clear();

            if (pTemperatureAlertConfigs.Count > 0)
                pTemperatureAlertConfigs.Clear();

            try
            {
                SystemAlertDataConfigFile xmlFileStream = new SystemAlertDataConfigFile(xmlFilePath);

                if (xmlFileStream.Exists == false)
                {
                    throw new FileNotFoundException();
                }

                // Fills the cycle time and the four lists from the XML file.
                xmlFileStream.Read(ref cycleDetectionTime, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
            }
            catch
            {
                throw;
            }
        }

        void UpdateAlertConfigFile(Int32 cycleDetection, ref List<SystemAlertDataConfig> pFrequencyAlertConfigs, ref List<SystemAlertDataConfig> pVoltageAlertConfigs, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            String filePath = String.Empty;

            // A negative cycle time is stored as 0.
            if (cycleDetection < 0)
                cycleDetection = 0;

            // If any list is empty, nothing is written. For example, when the defaults were built
            // with no voltage readings, the voltage list is empty and every save is skipped.
            if (pFrequencyAlertConfigs.Count == 0 || pVoltageAlertConfigs.Count == 0 || pFanAlertConfigs.Count == 0 || pTemperatureAlertConfigs.Count == 0)
                return;
            
            try
            {
                filePath = SystemAlertConfigFilePath;
                // Overwrites the profile at SystemAlertConfigFilePath with the given cycle time
                // and lists.
                SystemAlertDataConfigFile xmlFileStream = new SystemAlertDataConfigFile(filePath);

                xmlFileStream.Write(cycleDetection, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
            }
            catch
            {
                throw;
            }
        }

        void RetrieveProfileFilePath(out String pProfileFilePath)
        {
            String profilePath = String.Empty;
            String fullPathToDir = String.Empty;
            String fileName = String.Empty;

            pProfileFilePath = String.Empty;

            // The result has the form <base>\Profile\SystemAlertConfig.xml, where <base> comes
            // from GetCurrentDirectory(true).
            profilePath = GSystemManagement.WorkingDirectory.GetCurrentDirectory(true);
            fullPathToDir = Path.Combine(profilePath, STR_PROFILE_FOLDER_NAME);

            // The folder is created only when it is missing and is then marked hidden; an existing
            // folder keeps its attributes.
            if (!Directory.Exists(fullPathToDir))
            {
                DirectoryInfo di = Directory.CreateDirectory(fullPathToDir);
                di.Attributes = System.IO.FileAttributes.Directory | System.IO.FileAttributes.Hidden;

                Console.WriteLine("The directory was created successfully at {0}.", Directory.GetCreationTime(fullPathToDir));
            }

            fileName = String.Format("{0}.{1}", STR_SYSTEMALERT_PROFILE_PREFIX_NAME, STR_SYSTEMALERT_PROFILE_EXTENSION_NAME);
            pProfileFilePath = Path.Combine(fullPathToDir, fileName);
        }

        /// <summary>
        /// Returns the same folder path as RetrieveProfileFilePath but does not create the folder.
        /// </summary>
        void RetrieveProfileDirectoryPath(out String pProfilePath)
        {
            String profilePath = String.Empty;

            pProfilePath = String.Empty;

            profilePath = GSystemManagement.WorkingDirectory.GetCurrentDirectory(true);
            pProfilePath = Path.Combine(profilePath, STR_PROFILE_FOLDER_NAME);
        }
        #endregion
    }
}
