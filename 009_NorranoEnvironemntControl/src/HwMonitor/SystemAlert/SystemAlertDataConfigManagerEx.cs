/*
 * Reads and writes the system alert configuration, which holds a cycle detection time plus
 * per-sensor alert entries for frequency, voltage, fan, temperature and power. The entries are
 * kept in a file at the base class's SystemAlertConfigFilePath, read and written through
 * SystemAlertDataConfigFile. Every public load goes through RetrieveAlertConfigFromFile: it reads
 * the file when it exists and otherwise builds defaults from a live hardware snapshot and writes
 * them. Saves go through UpdateAlertConfigFile. The HardwareMonitor field is created on first use
 * and reused. Exceptions are rethrown unchanged throughout, so callers see the original errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

using System.Xml;
using System.Xml.XPath;

namespace Norrano.EnvironemntControl.HwMonitor.SystemAlert
{
    public class SystemAlertDataConfigManagerEx : SystemAlertDataConfigManager
    {
        /// <summary>
        /// Created lazily as a HardwareMonitorHwRegister by RenewSensorDataInAlertConfig or
        /// CreateDefaultAlertProbeConfigFile, whichever runs first, then shared by both. The live
        /// readings and the subzero-sensor check therefore come from one monitor instance.
        /// </summary>
        private HardwareMonitor m_hardwareMonitorMgr;

        public SystemAlertDataConfigManagerEx() { }

        /// <summary>
        /// Overwrites CurrentLimitValue on the caller's fan and temperature entries with the
        /// current live reading of the sensor that has the same DeviceUUID. Entries with no
        /// matching reading keep their old value. No file is read or written here.
        /// </summary>
        public override void RenewSensorDataInAlertConfig(ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            HardwareMonitoredDataCollection hardwareMonitorData = new HardwareMonitoredDataCollection();

            try
            {
                if (m_hardwareMonitorMgr == null)
                {
                    m_hardwareMonitorMgr = new HardwareMonitorHwRegister();
                }

                // One snapshot is taken before both loops, so every entry is compared against the
                // same set of readings.
                m_hardwareMonitorMgr.GetCurrentMonitoredData(ref hardwareMonitorData, false, false);

                // Each fan entry scans every reading, so the cost is entries times readings. If
                // two fan readings share a UUID, the later one in the collection wins. A
                // temperature reading never updates a fan entry, even with an equal UUID, because
                // the type is checked first.
                foreach (var item in pFanAlertConfigs)
                {
                    foreach (HardwareMonitoredData data in hardwareMonitorData)
                    {
                        if (data.Type == SensorTypes.Fan)
                        {
                            if (item.DeviceUUID == data.DeviceUUID)
                            {
                                item.CurrentLimitValue = data.Value;
                            }
                        }
                    }
                }

                // Same matching for temperature entries, restricted to temperature readings.
                foreach (var item in pTemperatureAlertConfigs)
                {
                    foreach (HardwareMonitoredData data in hardwareMonitorData)
                    {
                        if (data.Type == SensorTypes.Temperature)
                        {
                            if (item.DeviceUUID == data.DeviceUUID)
                            {
                                item.CurrentLimitValue = data.Value;
                            }
                        }
                    }
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Passes an empty power list. UpdateAlertConfigFile writes only when the frequency,
        /// voltage, fan and temperature lists are all non-empty, so a caller of this overload must
        /// supply those four. Otherwise nothing is saved and no error is raised.
        /// </summary>
        public override void SaveAlertConfig(
            int cycleDetectionTime,
            ref List<SystemAlertDataConfig> pFrequencyAlertConfigs,
            ref List<SystemAlertDataConfig> pVoltageAlertConfigs,
            ref List<SystemAlertDataConfig> pFanAlertConfigs,
            ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            try
            {
                List<SystemAlertDataConfig> pPowerAlertConfigs = new List<SystemAlertDataConfig>();

                UpdateAlertConfigFile(cycleDetectionTime, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs, ref pPowerAlertConfigs);
            }
            catch { throw; }
        }

        /// <summary>
        /// Yields 3 when no configuration file exists, and otherwise the value read from the file.
        /// </summary>
        public override void GetCycleDetectionTime(ref int cycleDetectionTime)
        {
            try
            {
                RetrieveCycleDetectionTime(ref cycleDetectionTime);
            }
            catch { throw; }
        }

        /// <summary>
        /// Forwards to LoadAlertDefaultConfig, which reads the existing file or creates one. Both
        /// overloads take the same path.
        /// </summary>
        public override void LoadAlertConfig(
            ref int cycleDetectionTime,
            ref List<SystemAlertDataConfig> pFanAlertConfigs,
            ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            try
            {
                LoadAlertDefaultConfig(ref cycleDetectionTime, ref pFanAlertConfigs, ref pTemperatureAlertConfigs);
            }
            catch { throw; }
        }

        /// <summary>
        /// Despite its name, this reads the stored file when present, and falls back to generated
        /// defaults only when the file is missing. The frequency, voltage and power results land in
        /// local lists and are discarded, so only the cycle time and the fan and temperature lists
        /// reach the caller. Their previous contents are cleared first.
        /// </summary>
        public override void LoadAlertDefaultConfig(
            ref int cycleDetectionTime,
            ref List<SystemAlertDataConfig> pFanAlertConfigs,
            ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            try
            {
                List<SystemAlertDataConfig> pFrequencyAlertConfigs = new List<SystemAlertDataConfig>();
                List<SystemAlertDataConfig> pVoltageAlertConfigs = new List<SystemAlertDataConfig>();
                List<SystemAlertDataConfig> pPowerAlertConfigs = new List<SystemAlertDataConfig>();

                RetrieveAlertConfigFromFile(ref cycleDetectionTime, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs, ref pPowerAlertConfigs);
            }
            catch { throw; }
        }

        /// <summary>
        /// Same as the six-list load, except the power entries are read into a local list and
        /// discarded.
        /// </summary>
        public override void LoadAlertConfig(
            ref int cycleDetectionTime,
            ref List<SystemAlertDataConfig> pFrequencyAlertConfigs,
            ref List<SystemAlertDataConfig> pVoltageAlertConfigs,
            ref List<SystemAlertDataConfig> pFanAlertConfigs,
            ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            try
            {
                List<SystemAlertDataConfig> pPowerAlertConfigs = new List<SystemAlertDataConfig>();

                RetrieveAlertConfigFromFile(ref cycleDetectionTime, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs, ref pPowerAlertConfigs);

            }
            catch { throw; }
        }

        
        /// <summary>
        /// Forces regeneration: the file is deleted, so RetrieveAlertConfigFromFile finds it
        /// missing and writes fresh defaults built from live hardware. With an empty path the
        /// delete is skipped, File.Exists returns false, and CreateDefaultAlertProbeConfigFile
        /// throws ArgumentException.
        /// </summary>
        public override void CreateAlertConfig()
        {
            string xmlFilePath = string.Empty;
            // The cycle time and the lists are locals, so the generated defaults end up only in
            // the file.
            int cycleDection = 0;
            xmlFilePath = SystemAlertConfigFilePath;

            //Delete File if existed
            if ((xmlFilePath.Length > 0) && File.Exists(xmlFilePath))
            {
                File.Delete(xmlFilePath);
            }
            
            List<SystemAlertDataConfig> pFrequencyAlertConfigs = new List<SystemAlertDataConfig>();
            List<SystemAlertDataConfig> pVoltageAlertConfigs = new List<SystemAlertDataConfig>();
            List<SystemAlertDataConfig> pFanAlertConfigs = new List<SystemAlertDataConfig>();
            List<SystemAlertDataConfig> pTemperatureAlertConfigs = new List<SystemAlertDataConfig>();
            List<SystemAlertDataConfig> pPowerAlertConfigs = new List<SystemAlertDataConfig>();
            
            RetrieveAlertConfigFromFile(ref cycleDection, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs, ref pPowerAlertConfigs);
        }

        /// <summary>
        /// Not an override. Unlike the base-class save, this writes the caller's power entries too.
        /// The same all-non-empty rule for the other four lists applies.
        /// </summary>
        public void SaveAlertConfig(
            int cycleDetectionTime,
            ref List<SystemAlertDataConfig> pFrequencyAlertConfigs,
            ref List<SystemAlertDataConfig> pVoltageAlertConfigs,
            ref List<SystemAlertDataConfig> pFanAlertConfigs,
            ref List<SystemAlertDataConfig> pTemperatureAlertConfigs,
            ref List<SystemAlertDataConfig> pPowerAlertConfigs)
        {
            try
            {
                UpdateAlertConfigFile(cycleDetectionTime, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs, ref pPowerAlertConfigs);
            }
            catch { throw; }
        }

        /// <summary>
        /// Six-list load that also returns power entries. The caller's lists are cleared and
        /// refilled, or filled with new defaults when the file is missing.
        /// </summary>
        public void LoadAlertConfig(
           ref int cycleDetectionTime,
           ref List<SystemAlertDataConfig> pFrequencyAlertConfigs,
           ref List<SystemAlertDataConfig> pVoltageAlertConfigs,
           ref List<SystemAlertDataConfig> pFanAlertConfigs,
           ref List<SystemAlertDataConfig> pTemperatureAlertConfigs,
           ref List<SystemAlertDataConfig> pPowerAlertConfigs)
        {
            try
            {
                RetrieveAlertConfigFromFile(ref cycleDetectionTime, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs, ref pPowerAlertConfigs);
            }
            catch { throw; }
        }

        /// <summary>
        /// Reads only the cycle time. Unlike the full load, it does not create a file when one is
        /// missing.
        /// </summary>
        private void RetrieveCycleDetectionTime(ref int cycleDetectionTime)
        {
            string xmlFilePath = string.Empty;

            try
            {
                // The default of 3 covers a missing file. When the file exists,
                // ReadCycleDetectionTimeFromFile first resets the value to 0 and then reads the
                // stored value.
                cycleDetectionTime = 3;
                xmlFilePath = SystemAlertConfigFilePath;

                if (File.Exists(xmlFilePath))
                {
                    //Read CycleDetection from File.
                    ReadCycleDetectionTimeFromFile(xmlFilePath, ref cycleDetectionTime);
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Existence of the file picks the branch. An existing file is parsed, and a missing one is
        /// generated from the current hardware readings. In both cases the output lists are cleared
        /// before they are filled.
        /// </summary>
        private void RetrieveAlertConfigFromFile(
            ref int cycleDetection,
            ref List<SystemAlertDataConfig> pFrequencyAlertConfigs,
            ref List<SystemAlertDataConfig> pVoltageAlertConfigs,
            ref List<SystemAlertDataConfig> pFanAlertConfigs,
            ref List<SystemAlertDataConfig> pTemperatureAlertConfigs,
            ref List<SystemAlertDataConfig> pPowerAlertConfigs)
        {
            string xmlFilePath = string.Empty;

            try
            {
                xmlFilePath = SystemAlertConfigFilePath;
                
                if (File.Exists(xmlFilePath))
                {
                    //Read SystemAlertConfig from File.
                    ReadAlertProbeConfigFromFile(xmlFilePath, ref cycleDetection, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs, ref pPowerAlertConfigs);
                }
                else
                {
                    //Re-create File with Config Item.
                    CreateDefaultAlertProbeConfigFile(xmlFilePath, ref cycleDetection, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs, ref pPowerAlertConfigs);
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Builds one alert entry per live sensor reading, fills in per-type default limits and
        /// ranges, numbers the entries and writes them with cycle time 3. The results are returned
        /// through the ref parameters as well as stored in the file.
        /// </summary>
        private void CreateDefaultAlertProbeConfigFile(
            string xmlFilePath,
            ref int cycleDection,
            ref List<SystemAlertDataConfig> pFrequencyAlertConfigs,
            ref List<SystemAlertDataConfig> pVoltageAlertConfigs,
            ref List<SystemAlertDataConfig> pFanAlertConfigs,
            ref List<SystemAlertDataConfig> pTemperatureAlertConfigs,
            ref List<SystemAlertDataConfig> pPowerAlertConfigs)
        {
            // An empty path is rejected before the lists are cleared, so the caller's lists are
            // untouched on this error.
            if (xmlFilePath.Length == 0)
            {
                throw new System.ArgumentException();
            }

            // Clearing guarantees the output lists hold only the newly generated entries, never
            // leftovers from the caller.
            if (pFrequencyAlertConfigs.Count > 0)
            {
                pFrequencyAlertConfigs.Clear();
            }

            if (pVoltageAlertConfigs.Count > 0)
            {
                pVoltageAlertConfigs.Clear();
            }

            if (pFanAlertConfigs.Count > 0)
            {
                pFanAlertConfigs.Clear();
            }

            if (pTemperatureAlertConfigs.Count > 0)
            {
                pTemperatureAlertConfigs.Clear();
            }

            if (pPowerAlertConfigs.Count > 0)
            {
                pPowerAlertConfigs.Clear();
            }

            try
            {
                SystemAlertDataConfigFile configFile = new SystemAlertDataConfigFile(xmlFilePath);
                HardwareMonitoredDataCollection hardwareMonitorData = new HardwareMonitoredDataCollection();
                
                // Same default of 3 that RetrieveCycleDetectionTime uses when no file exists.
                cycleDection = 3;

                // Any existing file is removed before the new defaults are written.
                if (configFile.Exists)
                {
                    configFile.Delete();
                }


                if (m_hardwareMonitorMgr == null)
                {
                    m_hardwareMonitorMgr = new HardwareMonitorHwRegister();
                }
                
                // Uses the single-argument overload, unlike the call in
                // RenewSensorDataInAlertConfig.
                m_hardwareMonitorMgr.GetCurrentMonitoredData(ref hardwareMonitorData);

                // Every reading becomes an entry. Readings whose Type matches none of the five
                // cases below are built but never added to a list, so they are dropped.
                foreach (HardwareMonitoredData data in hardwareMonitorData)
                {
                    SystemAlertDataConfig item = new SystemAlertDataConfig();
                    item.Title = data.Title;
                    item.DeviceUUID = data.DeviceUUID;
                    item.CurrentLimitValue = data.Value;
                    item.Unit = data.Unit;
                    item.DisplayItem = true;
                    item.Type = data.Type;

                    switch (data.Type)
                    {
                        // Frequency, power and voltage entries are monitoring-only. They are
                        // read-only and their limit and range are zeroed, which replaces the live
                        // value copied above with 0.
                        case SensorTypes.Frequency:
                            item.EnableAudio = false;
                            item.CurrentLimitValue = 0;
                            item.ReadOnly = true;
                            item.LimitValueRange.MaximumValue = 0;
                            item.LimitValueRange.BaseValue = 0;
                            item.LimitValueRange.Increment = 0;
                            item.LimitValueRange.Precision = 0;
                            pFrequencyAlertConfigs.Add(item);
                            break;

                        case SensorTypes.Power:
                            item.EnableAudio = false;
                            item.CurrentLimitValue = 0;
                            item.ReadOnly = true;
                            item.LimitValueRange.MaximumValue = 0;
                            item.LimitValueRange.BaseValue = 0;
                            item.LimitValueRange.Increment = 0;
                            item.LimitValueRange.Precision = 0;
                            pPowerAlertConfigs.Add(item);
                            break;
                            
                        case SensorTypes.Voltage:
                            item.EnableAudio = false;
                            item.CurrentLimitValue = 0;
                            item.ReadOnly = true;
                            item.LimitValueRange.MaximumValue = 0;
                            item.LimitValueRange.BaseValue = 0;
                            item.LimitValueRange.Increment = 0;
                            item.LimitValueRange.Precision = 0;
                            pVoltageAlertConfigs.Add(item);
                            break;

                        // Fan default limit is 1500. It is editable from base 600 up to 10000 in
                        // steps of 100.
                        case SensorTypes.Fan:
                            item.EnableAudio = false;
                            item.CurrentLimitValue = 1500;
                            item.ReadOnly = false;
                            item.LimitValueRange.MaximumValue = 10000;
                            item.LimitValueRange.BaseValue = 600;
                            item.LimitValueRange.Increment = 100;
                            item.LimitValueRange.Precision = 1;
                            pFanAlertConfigs.Add(item);
                            break;

                        // Temperature default limit is 40, with step 1 for every temperature
                        // sensor.
                        case SensorTypes.Temperature:
                            item.EnableAudio = false;
                            item.CurrentLimitValue = 40;
                            // Ordinary sensors are editable within 0 to 100. Sensors that
                            // IsSubzeroTemperatureDeviceUUID reports get a read-only entry with a
                            // different maximum and base.
                            if (!m_hardwareMonitorMgr.IsSubzeroTemperatureDeviceUUID(item.DeviceUUID))
                            {
                                item.ReadOnly = false;
                                item.LimitValueRange.MaximumValue = 100;
                                item.LimitValueRange.BaseValue = 0;
                            }
                            else
                            {
                                item.ReadOnly = true;
                                item.LimitValueRange.MaximumValue = 200;
                                item.LimitValueRange.BaseValue = 4294967096;
                            }
                            item.LimitValueRange.Increment = 1;
                            item.LimitValueRange.Precision = 1;
                            pTemperatureAlertConfigs.Add(item);
                            break;
                    }
                }
                


                {
                    // Sequence numbers run continuously across the lists in the order frequency,
                    // power, voltage, temperature, fan. For example, 2 frequency, 1 power, 3
                    // voltage, 4 temperature and 2 fan entries get 0–1, 2, 3–5, 6–9 and 10–11.
                    // This order differs from the parameter order passed to Write.
                    int itemSequenceNumber = 0;
                    foreach (SystemAlertDataConfig item in pFrequencyAlertConfigs)
                    {
                        item.SequenceNumber = itemSequenceNumber;
                        itemSequenceNumber++;
                    }

                    foreach (SystemAlertDataConfig item in pPowerAlertConfigs)
                    {
                        item.SequenceNumber = itemSequenceNumber;
                        itemSequenceNumber++;
                    }

                    foreach (SystemAlertDataConfig item in pVoltageAlertConfigs)
                    {
                        item.SequenceNumber = itemSequenceNumber;
                        itemSequenceNumber++;
                    }

                    foreach (SystemAlertDataConfig item in pTemperatureAlertConfigs)
                    {
                        item.SequenceNumber = itemSequenceNumber;
                        itemSequenceNumber++;
                    }

                    foreach (SystemAlertDataConfig item in pFanAlertConfigs)
                    {
                        item.SequenceNumber = itemSequenceNumber;
                        itemSequenceNumber++;
                    }

                    // Writes even when some lists are empty. UpdateAlertConfigFile, by contrast,
                    // refuses to write in that case.
                    configFile.Write(cycleDection, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs, ref pPowerAlertConfigs);
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Reads only the cycle time. An XmlException from a malformed file is caught and logged,
        /// then the file is deleted and rebuilt from live hardware. Any other exception propagates.
        /// </summary>
        private void ReadCycleDetectionTimeFromFile(string xmlFilePath, ref int cycleDetectionTime)
        {
            // The caller's variable is set through ref before the argument checks. If those checks
            // throw, the caller is left holding 0.
            cycleDetectionTime = 0;

            if (xmlFilePath.Length == 0)
            {
                throw new System.ArgumentException();
            }

            SystemAlertDataConfigFile configFile = new SystemAlertDataConfigFile(xmlFilePath);

            if (!configFile.Exists)
            {
                throw new System.IO.FileNotFoundException();
            }

            try
            {
                configFile.Read(ref cycleDetectionTime);
            }
            catch (XmlException ex)
            {
                // Logs the calling method's name and the parse error to the console. The exception
                // is not rethrown.
                System.Console.WriteLine("[{0}] Error: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);

                // CreateDefaultAlertProbeConfigFile sets the ref cycle time to 3, so after a
                // malformed file the caller receives 3. The generated lists are locals and are
                // discarded.
                if (configFile.Exists)
                {
                    configFile.Delete();
                    List<SystemAlertDataConfig> pFrequencyAlertConfigs = new List<SystemAlertDataConfig>();
                    List<SystemAlertDataConfig> pVoltageAlertConfigs = new List<SystemAlertDataConfig>();
                    List<SystemAlertDataConfig> pFanAlertConfigs = new List<SystemAlertDataConfig>();
                    List<SystemAlertDataConfig> pTemperatureAlertConfigs = new List<SystemAlertDataConfig>();
                    List<SystemAlertDataConfig> pPowerAlertConfigs = new List<SystemAlertDataConfig>();

                    //The part of component is not on the alert configuration file.
                    CreateDefaultAlertProbeConfigFile(xmlFilePath, ref cycleDetectionTime, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs, ref pPowerAlertConfigs);
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Parses the full configuration into the caller's lists. An empty path throws
        /// ArgumentException and a missing file throws FileNotFoundException.
        /// </summary>
        private void ReadAlertProbeConfigFromFile(
            string xmlFilePath,
            ref int cycleDetectionTime,
            ref List<SystemAlertDataConfig> pFrequencyAlertConfigs,
            ref List<SystemAlertDataConfig> pVoltageAlertConfigs,
            ref List<SystemAlertDataConfig> pFanAlertConfigs,
            ref List<SystemAlertDataConfig> pTemperatureAlertConfigs,
            ref List<SystemAlertDataConfig> pPowerAlertConfigs)
        {
            if (xmlFilePath.Length == 0)
            {
                throw new System.ArgumentException();
            }

            // Lists are cleared so that reading fills them rather than appending to entries the
            // caller already held.
            if (pFrequencyAlertConfigs.Count > 0)
            {
                pFrequencyAlertConfigs.Clear();
            }

            if (pVoltageAlertConfigs.Count > 0)
            {
                pVoltageAlertConfigs.Clear();
            }

            if (pFanAlertConfigs.Count > 0)
            {
                pFanAlertConfigs.Clear();
            }

            if (pTemperatureAlertConfigs.Count > 0)
            {
                pTemperatureAlertConfigs.Clear();
            }

            if (pPowerAlertConfigs.Count > 0)
            {
                pPowerAlertConfigs.Clear();
            }

            try
            {
                SystemAlertDataConfigFile configFile = new SystemAlertDataConfigFile(xmlFilePath);

                // RetrieveAlertConfigFromFile checks existence before calling. This check still
                // makes a direct call on a missing file throw instead of reading nothing.
                if (!configFile.Exists)
                {
                    throw new System.IO.FileNotFoundException();
                }

                configFile.Read(ref cycleDetectionTime, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs, ref pPowerAlertConfigs);
            }
            catch { throw; }
        }

        /// <summary>
        /// Saves the cycle time and all five lists through SystemAlertDataConfigFile.Write. A
        /// negative cycle time is clamped, and the save is skipped silently when required lists are
        /// empty.
        /// </summary>
        private void UpdateAlertConfigFile(
            int cycleDetection,
            ref List<SystemAlertDataConfig> pFrequencyAlertConfigs,
            ref List<SystemAlertDataConfig> pVoltageAlertConfigs,
            ref List<SystemAlertDataConfig> pFanAlertConfigs,
            ref List<SystemAlertDataConfig> pTemperatureAlertConfigs,
            ref List<SystemAlertDataConfig> pPowerAlertConfigs)
        {
            string xmlFilePath = string.Empty;

            // For example, -5 is stored as 0. Positive values are written unchanged, with no upper
            // bound.
            if (cycleDetection < 0)
            {
                cycleDetection = 0;
            }

            // An empty frequency, voltage, fan or temperature list makes the method return without
            // writing and without an exception. The power list may be empty.
            if ((pFrequencyAlertConfigs.Count == 0) || (pVoltageAlertConfigs.Count == 0) || (pFanAlertConfigs.Count == 0) || (pTemperatureAlertConfigs.Count == 0))
            {
                return;
            }

            try
            {
                xmlFilePath = SystemAlertConfigFilePath;
                SystemAlertDataConfigFile configFile = new SystemAlertDataConfigFile(xmlFilePath);
                configFile.Write(cycleDetection, ref pFrequencyAlertConfigs, ref pVoltageAlertConfigs, ref pFanAlertConfigs, ref pTemperatureAlertConfigs, ref pPowerAlertConfigs);
            }
            catch { throw; }
        }
    }
}
