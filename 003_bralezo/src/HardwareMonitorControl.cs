/*
 * Wraps one hardware-monitoring backend, which Initialize chooses. Keeps a system alert profile of
 * fan and temperature limits in an XML file inside a Profile folder under the working directory.
 * The constructor fixes that path and creates the folder. m_hwMonitorMgr stays null until
 * Initialize runs, so Initialize must come before any sensor read, including loading a profile
 * that does not exist yet. Loading reads the profile if the file exists; otherwise it builds fan
 * and temperature entries from live readings, gives them the default limits below, and writes
 * them. Saving checks both lists and writes them back to the same path.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Xml;

using bralezo.Sensor;
using bralezo.DataStructure;
using Norrano.EnvironemntControl.HwMonitor;
using Norrano.EnvironemntControl.HwMonitor.SystemAlert;

namespace bralezo
{
    public class HardwareMonitorControl
    {
        private const string STR_PROFILE_FOLDER_NAME = "Profile";
        private const string STR_SYSTEMALERT_PROFILE_EXTENSION_NAME = "xml";
        private const string STR_SYSTEMALERT_PROFILE_PREFIX_NAME = "SystemAlertConfig";

        /// <summary>
        /// Cycle detection value used when no profile file exists and written into every newly
        /// created default profile.
        /// </summary>
        private const Int32 VAL_MAX_CYCLE_DETECTION = 3;

        /// <summary>
        /// The fan and temperature constants set the starting limit, step and range of each
        /// generated config, e.g. a fan starts at 1500 RPM within 0 to 10000 in steps of 100.
        /// </summary>
        private const Int32 VAL_FAN_DEFAULT_LIMIT = 1500; // Rpm.
        private const Int32 VAL_FAN_DEFAULT_STEP = 100; // Rpm.
        private const Int32 VAL_FAN_MAX_LIMIT = 10000; // Rpm.
        private const Int32 VAL_FAN_MIN_LIMIT = 0; // Rpm.
        private const Int32 VAL_TEMPERATURE_DEFAULT_LIMIT = 40; // ℃.
        private const Int32 VAL_TEMPERATURE_DEFAULT_STEP = 1; // ℃.
        private const Int32 VAL_TEMPERATURE_MAX_LIMIT = 100; // ℃.
        private const Int32 VAL_TEMPERATURE_MIN_LIMIT = 0; // ℃.

        /// <summary>
        /// Null until Initialize; every member that reads sensors calls through this field.
        /// </summary>
        private HwMonitor m_hwMonitorMgr = null;
        /// <summary>
        /// Set once by the constructor; every profile read and write uses this path.
        /// </summary>
        private String m_systemAlertConfigFilePath = String.Empty;

        /// <summary>
        /// The path is built from the working directory at construction time, so a later change of
        /// directory does not move the profile.
        /// </summary>
        public HardwareMonitorControl()
        {
            String profileFilePath = String.Empty;
            RetrieveProfileFilePath(out profileFilePath);
            m_systemAlertConfigFilePath = profileFilePath;
        }

        public String SystemAlertConfigFilePath
        {
            get { return m_systemAlertConfigFilePath; }
        }

        /// <summary>
        /// Any source type other than Service or XmlFile falls through to HwMonitorSmi.
        /// </summary>
        public void Initialize(HW_MONITOR_SOURCE_TYPE sourceType)
        {
            try
            {
                // Calling Initialize again replaces the backend with a new instance.
                if (sourceType == HW_MONITOR_SOURCE_TYPE.Service)
                    m_hwMonitorMgr = new HwMonitorService();
                else if (sourceType == HW_MONITOR_SOURCE_TYPE.XmlFile)
                    m_hwMonitorMgr = new HwMonitorXmlFile();
                else
                    m_hwMonitorMgr = new HwMonitorSmi();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The sensorType filter is passed straight to the backend, which decides how to apply it.
        /// </summary>
        public void GetCurrentMonitoredData(SENSOR_TYPE sensorType, ref HwMonitoredDataCollection pHwMonitoredDataCollection)
        {
            try
            {
                m_hwMonitorMgr.GetCurrentMonitoredData(sensorType, ref pHwMonitoredDataCollection);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void GetCurrentMonitoredData(ref HwMonitoredDataCollection pHwMonitoredDataCollection)
        {
            try
            {
                m_hwMonitorMgr.GetCurrentMonitoredData(ref pHwMonitoredDataCollection);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies live readings into existing configs by matching Title within the same sensor
        /// type; configs with no matching sensor keep their old CurrentLimitValue, and if two
        /// sensors share a title the last one wins.
        /// </summary>
        public void RenewSensorDataInAlertConfig(ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            // One snapshot serves both loops, so fan and temperature values come from the same
            // read.
            HwMonitoredDataCollection sensorDatas = new HwMonitoredDataCollection();

            try
            {
                m_hwMonitorMgr.GetCurrentMonitoredData(ref sensorDatas);

                // Each config is checked against every sensor, so the work grows with configs
                // times sensors.
                foreach (SystemAlertDataConfig fanAlertConfig in pFanAlertConfigs)
                {
                    foreach (HwMonitoredData sensorData in sensorDatas)
                    {
                        // The type check keeps a temperature sensor from updating a fan config
                        // that happens to share its title.
                        if (sensorData.Type == SENSOR_TYPE.Fan)
                        {
                            if (fanAlertConfig.Title == sensorData.Title)
                                fanAlertConfig.CurrentLimitValue = sensorData.Value;
                        }
                    }
                }

                foreach (SystemAlertDataConfig temperatureAlertConfig in pTemperatureAlertConfigs)
                {
                    foreach (HwMonitoredData sensorData in sensorDatas)
                    {
                        if (sensorData.Type == SENSOR_TYPE.Temperature)
                        {
                            if (temperatureAlertConfig.Title == sensorData.Title)
                                temperatureAlertConfig.CurrentLimitValue = sensorData.Value;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// All checks and the write are done by UpdateAlertConfigFile.
        /// </summary>
        public void SaveAlertConfig(int cycleDetectionTime, ref List<SystemAlertDataConfig> pFanAlertConfigCollection, ref List<SystemAlertDataConfig> pTemperatureAlertConfigCollection)
        {
            try
            {
                UpdateAlertConfigFile(cycleDetectionTime, ref pFanAlertConfigCollection, ref pTemperatureAlertConfigCollection);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Yields 3 when no profile exists; a profile with malformed XML is regenerated first.
        /// </summary>
        public void GetCycleDetectionTime(ref int cycleDetectionTime)
        {
            try
            {
                RetrieveCycleDetectionTime(ref cycleDetectionTime);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fills both lists from the profile, or from live readings with default limits if the file
        /// is missing.
        /// </summary>
        public void LoadAlertConfig(ref Int32 cycleDetectionTime, ref List<SystemAlertDataConfig> pFanAlertConfigCollection, ref List<SystemAlertDataConfig> pTemperatureAlertConfigCollection)
        {
            try
            {
                RetrieveAlertConfigFromFile(ref cycleDetectionTime, ref pFanAlertConfigCollection, ref pTemperatureAlertConfigCollection);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Makes the same call as LoadAlertConfig, so an existing profile is read rather than
        /// replaced by defaults.
        /// </summary>
        public void LoadAlertDefaultConfig(ref Int32 cycleDetectionTime, ref List<SystemAlertDataConfig> pFanAlertConfigCollection, ref List<SystemAlertDataConfig> pTemperatureAlertConfigCollection)
        {
            try
            {
                RetrieveAlertConfigFromFile(ref cycleDetectionTime, ref pFanAlertConfigCollection, ref pTemperatureAlertConfigCollection);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes sensor readings to the path the caller gives; this file is separate from the
        /// alert profile.
        /// </summary>
        public void SaveXML(String xmlFilePath, ref HwMonitoredDataCollection pHwMonitoredDataCollection)
        {
            HwMonitoredDataFile xFile = new HwMonitoredDataFile(xmlFilePath);

            try
            {
                xFile.Write(ref pHwMonitoredDataCollection);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void LoadXML(String xmlFilePath, ref HwMonitoredDataCollection pHwMonitoredDataCollection)
        {
            HwMonitoredDataFile xFile = new HwMonitoredDataFile(xmlFilePath);

            try
            {
                xFile.Read(ref pHwMonitoredDataCollection);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void ConvertToXmlFormat(ref HwMonitoredDataCollection sourceCollection, out string xmlDataBuffer)
        {
            try
            {
                // Built without a path, because the conversion only produces a string buffer.
                HwMonitoredDataFile dataFile = new HwMonitoredDataFile();
                dataFile.ConvertToXmlFormat(ref sourceCollection, out xmlDataBuffer);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the output before checking the file, so a missing profile still yields 3.
        /// </summary>
        private void RetrieveCycleDetectionTime(ref int cycleDetectionTime)
        {
            String profileFile = String.Empty;

            try
            {
                // A default set here may be overwritten: ReadCycleDetectionTimeFromFile first
                // resets the value to 0 and then reads the file.
                cycleDetectionTime = VAL_MAX_CYCLE_DETECTION;
                profileFile = SystemAlertConfigFilePath;

                if ( File.Exists(profileFile) )
                    ReadCycleDetectionTimeFromFile(profileFile, ref cycleDetectionTime);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Chooses between reading the profile and generating one. Generation needs Initialize to
        /// have run, because it reads live sensors.
        /// </summary>
        private void RetrieveAlertConfigFromFile(ref Int32 cycleDetection, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            String profileFile = String.Empty;

            try
            {
                profileFile = SystemAlertConfigFilePath;

                if (File.Exists(profileFile))
                {
                    ReadAlertProbeConfigFromFile(profileFile, ref cycleDetection, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
                }
                else
                {
                    CreateDefaultAlertProbeConfigFile(profileFile, ref cycleDetection, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rebuilds both lists from live readings and writes them as a new profile. An empty path
        /// throws ArgumentException before anything is touched.
        /// </summary>
        private void CreateDefaultAlertProbeConfigFile(String xmlFilePath, ref Int32 cycleDection, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            if (xmlFilePath.Length == 0)
                throw new ArgumentException();

            // The caller's list objects are emptied, so on return they hold only the generated
            // defaults.
            if (pFanAlertConfigs.Count > 0)
                pFanAlertConfigs.Clear();
            if (pTemperatureAlertConfigs.Count > 0)
                pTemperatureAlertConfigs.Clear();

            try
            {
                SystemAlertDataConfigFile xmlFile = new SystemAlertDataConfigFile(xmlFilePath);
                HwMonitoredDataCollection pHwMonitoredDataCollection = new HwMonitoredDataCollection();

                // Set before any sensor read, so the caller gets 3 even when no file ends up
                // written.
                cycleDection = VAL_MAX_CYCLE_DETECTION;

                if ( xmlFile.Exists )
                    xmlFile.Delete();

                m_hwMonitorMgr.GetCurrentMonitoredData(ref pHwMonitoredDataCollection);

                foreach (HwMonitoredData sensorData in pHwMonitoredDataCollection)
                {
                    // Voltage sensors never get an alert config.
                    if (sensorData.Type == SENSOR_TYPE.Voltage)
                        continue;

                    SystemAlertDataConfig alertConfig = new SystemAlertDataConfig();
                    alertConfig.Title = sensorData.Title;
                    // This live reading is kept only for sensor types not handled below; for fans
                    // and temperatures CurrentLimitValue is overwritten with the default alert limit.
                    alertConfig.CurrentLimitValue = sensorData.Value;

                    // A sensor that is neither fan nor temperature gets a config built but added
                    // to neither list, so it is dropped.
                    if (sensorData.Type == SENSOR_TYPE.Fan)
                    {
                        alertConfig.Type = SensorTypes.Fan;
                        alertConfig.EnableAudio = false;
                        alertConfig.CurrentLimitValue = VAL_FAN_DEFAULT_LIMIT;
                        alertConfig.Unit = "RPM";
                        alertConfig.LimitValueRange.MaximumValue = VAL_FAN_MAX_LIMIT;
                        alertConfig.LimitValueRange.BaseValue = VAL_FAN_MIN_LIMIT;
                        alertConfig.LimitValueRange.Increment = VAL_FAN_DEFAULT_STEP;
                        alertConfig.LimitValueRange.Precision = 1;

                        pFanAlertConfigs.Add(alertConfig);
                    }
                    else if (sensorData.Type == SENSOR_TYPE.Temperature) 
                    {
                        alertConfig.Type = SensorTypes.Temperature;
                        alertConfig.EnableAudio = false;
                        alertConfig.CurrentLimitValue = VAL_TEMPERATURE_DEFAULT_LIMIT;
                        alertConfig.Unit = "℃";
                        alertConfig.LimitValueRange.MaximumValue = VAL_TEMPERATURE_MAX_LIMIT;
                        alertConfig.LimitValueRange.BaseValue = VAL_TEMPERATURE_MIN_LIMIT;
                        alertConfig.LimitValueRange.Increment = VAL_TEMPERATURE_DEFAULT_STEP;
                        alertConfig.LimitValueRange.Precision = 1;

                        pTemperatureAlertConfigs.Add(alertConfig);
                    }
                }

                // With no fan and no temperature sensors nothing is written, so the next load
                // finds no file and tries generation again.
                if ( pFanAlertConfigs.Count == 0 && pTemperatureAlertConfigs.Count == 0)
                    return;

                xmlFile.Write(cycleDection, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads only the cycle detection value. Starts from 0, so the result is 0 unless the read
        /// or a regeneration sets it.
        /// </summary>
        private void ReadCycleDetectionTimeFromFile(String xmlFilePath, ref int cycleDetectionTime)
        {
            cycleDetectionTime = 0;

            if (xmlFilePath.Length == 0)
                throw new ArgumentException();

            SystemAlertDataConfigFile xmlFile = new SystemAlertDataConfigFile(xmlFilePath);
            // Callers in this class check File.Exists first, so this throw covers other callers or
            // a file removed in between.
            if (!xmlFile.Exists)
                throw new FileNotFoundException();

            try
            {
                xmlFile.Read(ref cycleDetectionTime);
            }
            catch (XmlException )
            {
                if (xmlFile.Exists)
                {
                    // The broken file is deleted and rebuilt from live readings. Throwaway lists
                    // are used because only the cycle value is returned here; it comes back as 3.
                    xmlFile.Delete();

                    List<SystemAlertDataConfig> pEmptyFanConfig = new List<SystemAlertDataConfig>();
                    List<SystemAlertDataConfig> pEmptyTemperatureConfig = new List<SystemAlertDataConfig>();

                    CreateDefaultAlertProbeConfigFile(xmlFilePath, ref cycleDetectionTime, ref pEmptyFanConfig, ref pEmptyTemperatureConfig);
                }
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the full profile into the caller's lists. An empty path or a missing file throws
        /// rather than falling back to defaults.
        /// </summary>
        private void ReadAlertProbeConfigFromFile(String xmlFilePath, ref int cycleDetectionTime, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            if (xmlFilePath.Length == 0)
                throw new ArgumentException();

            // Both lists are emptied before the read, so entries held before the call do not
            // survive it.
            if (pFanAlertConfigs.Count > 0)
                pFanAlertConfigs.Clear();
            if (pTemperatureAlertConfigs.Count > 0)
                pTemperatureAlertConfigs.Clear();

            try
            {
                SystemAlertDataConfigFile xmlFile = new SystemAlertDataConfigFile(xmlFilePath);
                if (!xmlFile.Exists)
                    throw new FileNotFoundException();

                xmlFile.Read(ref cycleDetectionTime, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rejects a negative cycle value or an empty fan or temperature list with
        /// ArgumentException. A board that reports only one of those sensor kinds therefore cannot
        /// save; a cycle value of 0 is accepted.
        /// </summary>
        private void UpdateAlertConfigFile(int cycleDetection, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            String profileFile = String.Empty;

            if (cycleDetection < 0)
                throw new ArgumentException();
            if (pFanAlertConfigs.Count == 0)
                throw new ArgumentException();
            if (pTemperatureAlertConfigs.Count == 0)
                throw new ArgumentException();

            try
            {
                profileFile = SystemAlertConfigFilePath;

                SystemAlertDataConfigFile xFile = new SystemAlertDataConfigFile(profileFile);
                xFile.Write(cycleDetection, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// For a working directory D this yields D/Profile/SystemAlertConfig.xml, creating
        /// D/Profile if it is absent.
        /// </summary>
        private void RetrieveProfileFilePath(out String pProfileFilePath)
        {
            String applicationPath = String.Empty;
            String profilePath = String.Empty;
            String profileFileName = String.Empty;

            pProfileFilePath = String.Empty;

            applicationPath = Directory.GetCurrentDirectory();
            profilePath = Path.Combine(applicationPath, STR_PROFILE_FOLDER_NAME);

            if (Directory.Exists(profilePath) == false)
                Directory.CreateDirectory(profilePath);

            profileFileName = String.Format("{0}.{1}", STR_SYSTEMALERT_PROFILE_PREFIX_NAME, STR_SYSTEMALERT_PROFILE_EXTENSION_NAME);
            pProfileFilePath = Path.Combine(profilePath, profileFileName);
        }

        /// <summary>
        /// Builds the same folder path as RetrieveProfileFilePath but never creates the folder.
        /// </summary>
        private void RetrieveProfileDirectoryPath(out String pProfilePath)
        {
            String applicationPath = String.Empty;
            pProfilePath = String.Empty;

            applicationPath = Directory.GetCurrentDirectory();
            pProfilePath = Path.Combine(applicationPath, STR_PROFILE_FOLDER_NAME);
        }
    }
}
