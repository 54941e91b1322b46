/*
 * Runs as a background hardware monitor. The constructor snapshots each fan's protect values,
 * loads per-fan profiles and alert limits, deletes any stale sensor XML, starts two 5-second
 * polling timers, registers Ctrl+Alt+1..5 hotkeys and starts a WMI watcher. The alert-config tick
 * reloads limits when the config file's write time changes and starts the alert timer at the scan
 * interval. If the interval is 0, it instead deletes the XML and restores the snapshot. Each alert
 * tick reads sensors, saves them to the XML, sets a protect tier per fan from the CPU and SYSTEM
 * temperatures, and shows taskbar warnings. When the watched close status turns 1, the snapshot is
 * restored, timers stop, the registry flag is cleared and the app shuts down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using bralezo;
using bralezo.DataStructure;
using bralezo.Sensor;
using Norrano.WinRegistry;
using Norrano.EnvironemntControl.HwMonitor.SystemAlert;
using SmartGuardianFanConfig = Norrano.EnvironemntControl.Sensor.SmartGuardianFanConfig;
using FanConfigMode = Norrano.EnvironemntControl.Sensor.FanConfigMode;

namespace SensorDetector
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Seconds between checks of the alert config file and the fan profiles.
        /// </summary>
        private const int VAL_FILE_PARSER_INTERVAL = 5;
        private const string REG_SUBKEY_EASYTUNE = "SOFTWARE\\NORRANO\\EasyTune";
        private const string REG_FAN_CALIBRATE_STATUS = "Calibrate_Status";
        private const string REG_APP_CENTER_KEY = "SOFTWARE\\NORRANO\\EasyTune";
        private const string REG_CLOSE_NAME = "CloseStatus";
        /// <summary>
        /// Values compared against the calibrate and close status DWORDs, and written back to the
        /// close value.
        /// </summary>
        private const int STOP_FLAG = 0;
        private const int START_FLAG = 1;

        private HardwareMonitorControl m_hwmMgr;
        private DateTime m_alertConfigFileLastWriteTime;
        private int m_scanInterval;
        private WarningTaskbarNotifier m_taskbarNotifier;
        private KeyboardHook m_hookKeyboard;
        private FanControl m_fanMgr;
        /// <summary>
        /// Indexed by fan control index. Entry 0 is driven by the CPU temperature, and entries 1
        /// onward by the SYSTEM temperature.
        /// </summary>
        private List<SmartFanConfig> m_smartFanConfigs;
        /// <summary>
        /// Parallel to m_smartFanConfigs. It is compared element by element with fresh write times
        /// to detect edited profiles.
        /// </summary>
        private List<DateTime> m_smartFanConfigFileLastWriteTimeArray;
        /// <summary>
        /// Holds one entry per fan whose profile had SwHardwareMonitor set, in fan order rather
        /// than by fan index. ResetIte8728FanConfigs pairs the entries back up by walking the fans
        /// in the same order.
        /// </summary>
        private List<SmartGuardianFanConfig> m_defaultSmartFanConfigs;
        private ManagementEventWatcher m_closeWatcher;
        /// <summary>
        /// Starts at 0 and is later set from CloseInfo and by HandleCloseChangeEvent.
        /// </summary>
        private uint m_close;

        private string XML_SENSOR_DATA_FILE_NAME = "SensorData.xml";
        private DispatcherTimer m_fileParserDispatcherTimer = new DispatcherTimer();
        private string m_sensorDataFilePath = string.Empty;
        private DispatcherTimer m_alertDispatcherTimer = new DispatcherTimer();
        private List<SystemAlertDataConfig> m_fanAlertProbeConfigs = new List<SystemAlertDataConfig>();
        private List<SystemAlertDataConfig> m_temperatureAlertProbeConfigs = new List<SystemAlertDataConfig>();
        private DispatcherTimer m_fanConfigFileParserDispatcherTimer = new DispatcherTimer();
        private DispatcherTimer m_fanControlDispatcherTimer = new DispatcherTimer();
        private DispatcherTimer m_CPUfanDispatcherTimer = new DispatcherTimer();
        private DispatcherTimer m_SYSfanDispatcherTimer = new DispatcherTimer();
        private DispatcherTimer m_SYS1fanDispatcherTimer = new DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();

            // Notifier timings are in milliseconds: 1 s to open, 10 s shown, 1 s to hide.
            m_taskbarNotifier = new WarningTaskbarNotifier();
            m_taskbarNotifier.OpeningMilliseconds = 1000;
            m_taskbarNotifier.StayOpenMilliseconds = 10000;
            m_taskbarNotifier.HidingMilliseconds = 1000;

            FanSwitchControl fanSwitchControl;
            // Tachometer setup failures are ignored, so the window still starts without them.
            try
            {
                fanSwitchControl = new FanSwitchControl();
                fanSwitchControl.SetupFanTachometers();
            }
            catch (Exception)
            {
            }

            m_fanMgr = new FanControl();
            // Extended temperature stays on while this app drives the fans. ResetIte8728FanConfigs
            // turns it off before restoring values.
            m_fanMgr.UsingExtendedTemperature = true;
            // A missing profile is created first, so the profile reads below have data to return.
            if (!m_fanMgr.IsProfileExist())
            {
                m_fanMgr.CreateNewProfiles();
            }

            m_defaultSmartFanConfigs = new List<SmartGuardianFanConfig>();
            // Runs before any SetProtectValue call, so the snapshot holds the values in effect
            // before this app changes them. With no fan controls it throws, and nothing catches
            // it, so construction fails.
            BackupIte8728FanConfigs();

            // Because the catch rethrows, a failure loading fan profiles or their write times
            // aborts construction. Configs are read before their write times so both lists cover
            // the same fans.
            try
            {
                m_smartFanConfigs = new List<SmartFanConfig>();
                RetrieveAllOfFanConfig(ref m_smartFanConfigs);
                m_smartFanConfigFileLastWriteTimeArray = new List<DateTime>();
                RetrieveAllOfFanConfigFileLastWriteTime(ref m_smartFanConfigFileLastWriteTimeArray);
            }
            catch (Exception)
            {
                throw;
            }

            // Failures here are swallowed, which can leave m_scanInterval at 0 and the alert lists
            // empty. If the write time is never read, m_alertConfigFileLastWriteTime stays at its
            // default, so the first file-parser tick sees a difference and reloads the config.
            try
            {
                m_hwmMgr = new HardwareMonitorControl();
                m_hwmMgr.Initialize(HW_MONITOR_SOURCE_TYPE.SMI);
                m_hwmMgr.LoadAlertConfig(ref m_scanInterval, ref m_fanAlertProbeConfigs, ref m_temperatureAlertProbeConfigs);
                RetrieveAlertConfigFileLastWriteTime(out m_alertConfigFileLastWriteTime);
            }
            catch (Exception)
            {
            }

            // The sensor XML lives in the current directory, and any file left from an earlier run
            // is removed before monitoring starts.
            string currentDirectory = Directory.GetCurrentDirectory();
            string fileName = XML_SENSOR_DATA_FILE_NAME;
            m_sensorDataFilePath = Path.Combine(currentDirectory, fileName);
            if (File.Exists(m_sensorDataFilePath))
            {
                File.Delete(m_sensorDataFilePath);
            }

            m_fanConfigFileParserDispatcherTimer.Tick += new EventHandler(FanConfigFileParserDispatcherTimer_Tick);
            m_fanConfigFileParserDispatcherTimer.Interval = new TimeSpan(0, 0, VAL_FILE_PARSER_INTERVAL);
            m_fanConfigFileParserDispatcherTimer.Start();

            m_fileParserDispatcherTimer.Tick += new EventHandler(FileParserDispatcherTimer_Tick);
            m_fileParserDispatcherTimer.Interval = new TimeSpan(0, 0, VAL_FILE_PARSER_INTERVAL);
            m_fileParserDispatcherTimer.Start();

            // The alert timer only gets its handler and interval here;
            // FileParserDispatcherTimer_Tick is what starts it. With a scan interval of 0, the
            // interval keeps its default.
            m_alertDispatcherTimer.Tick += new EventHandler(AlertDispatcherTimer_Tick);
            if (m_scanInterval > 0)
            {
                m_alertDispatcherTimer.Interval = new TimeSpan(0, 0, m_scanInterval);
            }

            m_hookKeyboard = new KeyboardHook();
            m_hookKeyboard.KeyPressed += new EventHandler<KeyPressedEventArgs>(Hook_KeyPressed);
            // Ctrl+Alt+1 to Ctrl+Alt+5 map to overclock profiles 1 to 5 in Hook_KeyPressed.
            m_hookKeyboard.RegisterHotKey(ModifierKeys.Alt | ModifierKeys.Control, System.Windows.Forms.Keys.D1);
            m_hookKeyboard.RegisterHotKey(ModifierKeys.Alt | ModifierKeys.Control, System.Windows.Forms.Keys.D2);
            m_hookKeyboard.RegisterHotKey(ModifierKeys.Alt | ModifierKeys.Control, System.Windows.Forms.Keys.D3);
            m_hookKeyboard.RegisterHotKey(ModifierKeys.Alt | ModifierKeys.Control, System.Windows.Forms.Keys.D4);
            m_hookKeyboard.RegisterHotKey(ModifierKeys.Alt | ModifierKeys.Control, System.Windows.Forms.Keys.D5);

            // m_close has not been assigned yet, so this writes 0 (STOP_FLAG) to the close value
            // before the status is read and watched. Registry errors are not caught here and abort
            // construction.
            WriteDwordValue(REG_APP_CENTER_KEY, REG_CLOSE_NAME, m_close);
            // The current status is read before the watcher starts, so m_close has a value before
            // any change event arrives.
            InitCloseResource();
            InitCloseNotification();
        }

        public string SensorDataFilePath
        {
            get { return m_sensorDataFilePath; }
        }

        public int ScanInterval
        {
            get { return m_scanInterval; }
            set { m_scanInterval = value; }
        }

        public WarningTaskbarNotifier TaskbarNotifier
        {
            get { return m_taskbarNotifier; }
        }

        public uint CloseStatus
        {
            get { return m_close; }
            set { m_close = value; }
        }

        /// <summary>
        /// Repeats the modifier and key-range checks itself and ignores anything outside
        /// Ctrl+Alt+1..5.
        /// </summary>
        private void Hook_KeyPressed(object sender, KeyPressedEventArgs e)
        {
            ModifierKeys hotKeyModifier = ModifierKeys.Alt | ModifierKeys.Control;
            bool needReboot = false;
            int profileIndex = 0;

            if (e.Modifier != hotKeyModifier)
            {
                return;
            }
            if (e.Key < System.Windows.Forms.Keys.D1 || e.Key > System.Windows.Forms.Keys.D5)
            {
                return;
            }

            try
            {
                // Converts the digit key to a profile number by subtracting D0; for example,
                // Ctrl+Alt+3 gives 3 - 0 = profile 3.
                profileIndex = (int)e.Key - (int)System.Windows.Forms.Keys.D0;
                OverclockControl overclockControl = new OverclockControl();
                overclockControl.SetDataFromProfile(profileIndex, out needReboot);
                // Asks about a reboot only when applying the profile reports that one is needed,
                // and reboots only on Yes. Any exception is swallowed.
                if (!needReboot)
                {
                    return;
                }
                if (MessageBox.Show("Reboot system?", "Easy Tune", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                ComputerControl computerControl = new ComputerControl();
                computerControl.Reboot();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Two stages run in order. The first reloads the alert config if its file changed. The
        /// second starts the alert timer, or shuts monitoring down when the interval is 0.
        /// </summary>
        private void FileParserDispatcherTimer_Tick(object sender, EventArgs e)
        {
            DateTime lastWriteTime;
            int scanInterval = 0;

            try
            {
                // The local copy holds the current interval, so if the config file is missing and
                // the first block throws, the second block still runs with the existing interval.
                scanInterval = ScanInterval;
                RetrieveAlertConfigFileLastWriteTime(out lastWriteTime);
                if (lastWriteTime != m_alertConfigFileLastWriteTime)
                {
                    // The alert timer is stopped during a reload, so no tick uses half-updated
                    // probe lists.
                    if (m_alertDispatcherTimer.IsEnabled)
                    {
                        m_alertDispatcherTimer.Stop();
                    }
                    m_alertConfigFileLastWriteTime = lastWriteTime;
                    m_hwmMgr.LoadAlertConfig(ref scanInterval, ref m_fanAlertProbeConfigs, ref m_temperatureAlertProbeConfigs);
                    // A reloaded interval of 0 leaves the timer's old interval in place; the
                    // second block then treats 0 as monitoring off.
                    if (scanInterval > 0)
                    {
                        m_alertDispatcherTimer.Interval = new TimeSpan(0, 0, scanInterval);
                    }
                    ScanInterval = scanInterval;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // An interval of 0 removes the sensor XML and restores the snapshot of fan values.
                // The timer is not restarted, so if the reload above stopped it, it stays stopped.
                if (scanInterval == 0)
                {
                    if (File.Exists(SensorDataFilePath))
                    {
                        File.Delete(SensorDataFilePath);
                    }
                    ResetIte8728FanConfigs();
                    return;
                }
                if (scanInterval != ScanInterval)
                {
                    m_alertDispatcherTimer.Interval = new TimeSpan(0, 0, scanInterval);
                    ScanInterval = scanInterval;
                }
                m_alertDispatcherTimer.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs three stages in order: read and save sensors, adjust fan tiers, build alerts. A
        /// failure in any stage ends the tick without touching the notifier.
        /// </summary>
        private void AlertDispatcherTimer_Tick(object sender, EventArgs e)
        {
            HwMonitoredDataCollection hwMonitoredDatas = new HwMonitoredDataCollection();
            NotifyObjectCollection notifyObjects = new NotifyObjectCollection();

            try
            {
                m_hwmMgr.GetCurrentMonitoredData(ref hwMonitoredDatas);
                SaveSensorDataToXmlFile(ref hwMonitoredDatas);
            }
            catch (Exception)
            {
                return;
            }

            try
            {
                RetrieveSmartFan(ref hwMonitoredDatas);
            }
            catch (Exception)
            {
                return;
            }

            try
            {
                // This throws when either probe list or the readings are empty, so with no fan or
                // temperature alert configs the notifier is never updated.
                RetrieveReportCollection(ref m_fanAlertProbeConfigs, ref m_temperatureAlertProbeConfigs, ref hwMonitoredDatas, ref notifyObjects);
            }
            catch (Exception)
            {
                return;
            }

            // With no alerts the notifier is emptied and hidden. Otherwise it is shown if needed
            // and refilled with copies of this tick's messages.
            if (notifyObjects.Count == 0)
            {
                m_taskbarNotifier.NotifyContent.Clear();
                ((Window)m_taskbarNotifier).Hide();
                return;
            }

            if (m_taskbarNotifier.Visibility == Visibility.Hidden || m_taskbarNotifier.Visibility == Visibility.Collapsed)
            {
                ((Window)m_taskbarNotifier).Show();
            }
            m_taskbarNotifier.NotifyContent.Clear();
            foreach (NotifyObject notifyObject in notifyObjects)
            {
                m_taskbarNotifier.NotifyContent.Add(new NotifyObject(notifyObject.Message, notifyObject.Title));
            }
            m_taskbarNotifier.Notify();
        }

        /// <summary>
        /// Reloads the smart fan profiles when any profile's write time differs from the stored
        /// baseline. It then ensures the CPU fan timer runs at the scan interval.
        /// </summary>
        private void FanConfigFileParserDispatcherTimer_Tick(object sender, EventArgs e)
        {
            List<DateTime> lastWriteTimeArray = new List<DateTime>();
            int scanInterval = 0;
            bool changed = false;

            // An empty baseline means the constructor never recorded write times, so there is
            // nothing to compare against.
            if (m_smartFanConfigFileLastWriteTimeArray.Count == 0)
            {
                return;
            }

            try
            {
                scanInterval = ScanInterval;
                RetrieveAllOfFanConfigFileLastWriteTime(ref lastWriteTimeArray);
                // If the number of fans reported differs from the baseline, the tick returns
                // early, so neither the reload nor the timer block runs.
                if (lastWriteTimeArray.Count != m_smartFanConfigFileLastWriteTimeArray.Count)
                {
                    return;
                }
                for (int index = 0; index < lastWriteTimeArray.Count; index++)
                {
                    if (lastWriteTimeArray[index] != m_smartFanConfigFileLastWriteTimeArray[index])
                    {
                        changed = true;
                        break;
                    }
                }
                if (changed)
                {
                    if (m_CPUfanDispatcherTimer.IsEnabled)
                    {
                        m_CPUfanDispatcherTimer.Stop();
                    }
                    // The configs are reloaded before the baseline, and both use the same fan
                    // order, so index i still matches fan control i in both lists.
                    RetrieveAllOfFanConfig(ref m_smartFanConfigs);
                    RetrieveAllOfFanConfigFileLastWriteTime(ref m_smartFanConfigFileLastWriteTimeArray);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // The interval is assigned whenever it is still zero, as on the first pass. A scan
                // interval of 0 makes it TimeSpan.Zero again.
                if (scanInterval != ScanInterval || m_CPUfanDispatcherTimer.Interval == TimeSpan.Zero)
                {
                    m_CPUfanDispatcherTimer.Interval = new TimeSpan(0, 0, scanInterval);
                    ScanInterval = scanInterval;
                }
                if (!m_CPUfanDispatcherTimer.IsEnabled)
                {
                    m_CPUfanDispatcherTimer.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops its own timer, and starts it again only when at least one smart fan config is
        /// loaded.
        /// </summary>
        private void FanControlDispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (m_fanControlDispatcherTimer.IsEnabled)
            {
                m_fanControlDispatcherTimer.Stop();
            }
            if (m_smartFanConfigs.Count == 0)
            {
                return;
            }
            if (!m_fanControlDispatcherTimer.IsEnabled)
            {
                m_fanControlDispatcherTimer.Start();
            }
        }

        /// <summary>
        /// Throws FileNotFoundException when the alert config file is missing; each caller swallows
        /// it. The time returned is the file's local last-write time.
        /// </summary>
        private void RetrieveAlertConfigFileLastWriteTime(out DateTime pLastWriteTime)
        {
            if (!File.Exists(m_hwmMgr.SystemAlertConfigFilePath))
            {
                throw new FileNotFoundException();
            }
            pLastWriteTime = File.GetLastWriteTime(m_hwmMgr.SystemAlertConfigFilePath);
        }

        /// <summary>
        /// Rebuilds pNotifyObjects from scratch. For each alert config, only the first reading of
        /// the matching type with the same title is checked. Configs with no matching reading add
        /// nothing.
        /// </summary>
        private void RetrieveReportCollection(ref List<SystemAlertDataConfig> fanAlertProbeConfigs, ref List<SystemAlertDataConfig> temperatureAlertProbeConfigs, ref HwMonitoredDataCollection hwMonitoredDatas, ref NotifyObjectCollection pNotifyObjects)
        {
            if (fanAlertProbeConfigs.Count == 0)
            {
                throw new ArgumentException();
            }
            if (temperatureAlertProbeConfigs.Count == 0)
            {
                throw new ArgumentException();
            }
            if (hwMonitoredDatas.Count == 0)
            {
                throw new ArgumentException();
            }
            if (pNotifyObjects.Count > 0)
            {
                pNotifyObjects.Clear();
            }

            NotifyObject fanNotifyObject;
            foreach (SystemAlertDataConfig fanAlertConfig in fanAlertProbeConfigs)
            {
                foreach (HwMonitoredData hwMonitoredData in hwMonitoredDatas)
                {
                    if (hwMonitoredData.Type == SENSOR_TYPE.Fan && hwMonitoredData.Title == fanAlertConfig.Title)
                    {
                        // A fan alerts when audio is enabled and its reading is at or below the
                        // limit. For example, a limit of 600 with a reading of 550 or 600 gives
                        // "under 600 RPM", while 601 gives nothing.
                        if (!fanAlertConfig.EnableAudio || hwMonitoredData.Value > fanAlertConfig.CurrentLimitValue)
                        {
                            break;
                        }
                        fanNotifyObject = new NotifyObject();
                        fanNotifyObject.Title = fanAlertConfig.Title;
                        fanNotifyObject.Message = string.Format("under {0} RPM", fanAlertConfig.CurrentLimitValue);
                        pNotifyObjects.Add(fanNotifyObject);
                        break;
                    }
                }
            }

            NotifyObject temperatureNotifyObject;
            foreach (SystemAlertDataConfig temperatureAlertConfig in temperatureAlertProbeConfigs)
            {
                foreach (HwMonitoredData hwMonitoredData in hwMonitoredDatas)
                {
                    if (hwMonitoredData.Type == SENSOR_TYPE.Temperature && hwMonitoredData.Title == temperatureAlertConfig.Title)
                    {
                        // A temperature alerts when audio is enabled and its reading is at or
                        // above the limit. For example, a limit of 80 with a reading of 80 gives
                        // "over 80℃", while 79 gives nothing.
                        if (!temperatureAlertConfig.EnableAudio || hwMonitoredData.Value < temperatureAlertConfig.CurrentLimitValue)
                        {
                            break;
                        }
                        temperatureNotifyObject = new NotifyObject();
                        temperatureNotifyObject.Title = temperatureAlertConfig.Title;
                        temperatureNotifyObject.Message = string.Format("over {0}℃", temperatureAlertConfig.CurrentLimitValue);
                        pNotifyObjects.Add(temperatureNotifyObject);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Refuses an empty collection, so an earlier file is not replaced by one with no readings.
        /// </summary>
        private void SaveSensorDataToXmlFile(ref HwMonitoredDataCollection pHwMonitoredDatas)
        {
            string filePath = SensorDataFilePath;
            if (pHwMonitoredDatas.Count == 0)
            {
                throw new ArgumentException();
            }
            m_hwmMgr.SaveXML(filePath, ref pHwMonitoredDatas);
        }

        /// <summary>
        /// Single-fan form of the write-time read. It throws FileNotFoundException when the profile
        /// does not exist.
        /// </summary>
        private void RetrieveFanConfigFileLastWriteTime(int fanControlIndex, out DateTime pLastWriteTime)
        {
            if (!m_fanMgr.IsProfileExist())
            {
                throw new FileNotFoundException();
            }
            m_fanMgr.GetProfileLastWriteTime(fanControlIndex, out pLastWriteTime);
        }

        /// <summary>
        /// Assumes m_smartFanConfigs has one entry per fan control and that each SmartModeConfig
        /// has at least three tiers, since tiers 0 to 2 are indexed directly.
        /// </summary>
        private void RetrieveSmartFan(ref HwMonitoredDataCollection pHwMonitoredDatas)
        {
            if (pHwMonitoredDatas.Count == 0)
            {
                throw new ArgumentException();
            }
            if (m_smartFanConfigs.Count == 0)
            {
                return;
            }

            // While the calibrate status DWORD reads 1 (START_FLAG), no protect values are
            // written.
            uint calibrateStatus = 0u;
            RegistryKeyHandle registryKeyHandle = new RegistryKeyHandle();
            registryKeyHandle.ReadDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_FAN_CALIBRATE_STATUS, out calibrateStatus);
            if (calibrateStatus == START_FLAG)
            {
                return;
            }

            SmartGuardianFanConfig cpuProtectConfig;
            int fanIndex;
            SmartGuardianFanConfig systemProtectConfig;
            foreach (HwMonitoredData hwMonitoredData in pHwMonitoredDatas)
            {
                if (hwMonitoredData.Type == SENSOR_TYPE.Temperature)
                {
                    // The CPU reading drives only fan 0, and only when that profile enables
                    // SwHardwareMonitor and is in SmartFanMode.
                    if (hwMonitoredData.Title == "CPU" && m_smartFanConfigs[0].SwHardwareMonitor && m_smartFanConfigs[0].Mode == FanConfigMode.SmartFanMode)
                    {
                        cpuProtectConfig = new SmartGuardianFanConfig();
                        // A tier is chosen once the temperature is more than 2 degrees below that
                        // tier's start value. For example, with tier starts 40, 55 and 70: a
                        // reading of 69 exceeds 68, giving tier 2; 60 exceeds 53, giving tier 1;
                        // 50 falls to tier 0.
                        if (hwMonitoredData.Value > m_smartFanConfigs[0].SmartModeConfig[2].TemperatureLimitValueOfFanStart - 2)
                        {
                            cpuProtectConfig = m_smartFanConfigs[0].SmartModeConfig[2];
                            m_fanMgr.SetProtectValue(0, ref cpuProtectConfig);
                        }
                        else if (hwMonitoredData.Value > m_smartFanConfigs[0].SmartModeConfig[1].TemperatureLimitValueOfFanStart - 2)
                        {
                            cpuProtectConfig = m_smartFanConfigs[0].SmartModeConfig[1];
                            m_fanMgr.SetProtectValue(0, ref cpuProtectConfig);
                        }
                        else
                        {
                            cpuProtectConfig = m_smartFanConfigs[0].SmartModeConfig[0];
                            m_fanMgr.SetProtectValue(0, ref cpuProtectConfig);
                        }
                    }

                    if (hwMonitoredData.Title == "SYSTEM")
                    {
                        // The SYSTEM reading drives every other fan, index 1 upward, that enables
                        // SwHardwareMonitor and is in SmartFanMode. The same three-tier rule
                        // applies.
                        for (fanIndex = 1; fanIndex < m_fanMgr.FanControlCount; fanIndex++)
                        {
                            if (m_smartFanConfigs[fanIndex].SwHardwareMonitor && m_smartFanConfigs[fanIndex].Mode == FanConfigMode.SmartFanMode)
                            {
                                systemProtectConfig = new SmartGuardianFanConfig();
                                if (hwMonitoredData.Value > m_smartFanConfigs[fanIndex].SmartModeConfig[2].TemperatureLimitValueOfFanStart - 2)
                                {
                                    systemProtectConfig = m_smartFanConfigs[fanIndex].SmartModeConfig[2];
                                    m_fanMgr.SetProtectValue(fanIndex, ref systemProtectConfig);
                                }
                                else if (hwMonitoredData.Value > m_smartFanConfigs[fanIndex].SmartModeConfig[1].TemperatureLimitValueOfFanStart - 2)
                                {
                                    systemProtectConfig = m_smartFanConfigs[fanIndex].SmartModeConfig[1];
                                    m_fanMgr.SetProtectValue(fanIndex, ref systemProtectConfig);
                                }
                                else
                                {
                                    systemProtectConfig = m_smartFanConfigs[fanIndex].SmartModeConfig[0];
                                    m_fanMgr.SetProtectValue(fanIndex, ref systemProtectConfig);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Throws when there are no fan controls. Otherwise the list is cleared and refilled in fan
        /// index order, so position i is fan control i.
        /// </summary>
        private void RetrieveAllOfFanConfig(ref List<SmartFanConfig> pSmartFanConfigs)
        {
            if (m_fanMgr.FanControlCount == 0)
            {
                throw new InvalidOperationException();
            }
            if (pSmartFanConfigs.Count > 0)
            {
                pSmartFanConfigs.Clear();
            }
            for (int fanIndex = 0; fanIndex < m_fanMgr.FanControlCount; fanIndex++)
            {
                SmartFanConfig smartFanConfig = new SmartFanConfig();
                m_fanMgr.ReadFanConfigFromProfile(fanIndex, ref smartFanConfig);
                pSmartFanConfigs.Add(smartFanConfig);
            }
        }

        /// <summary>
        /// Throws when there are no fan controls or the profile is missing. The list is refilled in
        /// fan index order, parallel to m_smartFanConfigs.
        /// </summary>
        private void RetrieveAllOfFanConfigFileLastWriteTime(ref List<DateTime> pLastWriteTimeArray)
        {
            if (m_fanMgr.FanControlCount == 0)
            {
                throw new InvalidOperationException();
            }
            if (!m_fanMgr.IsProfileExist())
            {
                throw new FileNotFoundException();
            }
            if (pLastWriteTimeArray.Count > 0)
            {
                pLastWriteTimeArray.Clear();
            }
            for (int fanIndex = 0; fanIndex < m_fanMgr.FanControlCount; fanIndex++)
            {
                DateTime lastWriteTime;
                m_fanMgr.GetProfileLastWriteTime(fanIndex, out lastWriteTime);
                pLastWriteTimeArray.Add(lastWriteTime);
            }
        }

        /// <summary>
        /// Captures the current protect value of each fan whose profile enables SwHardwareMonitor,
        /// appended in fan order. A fan whose read fails is left out.
        /// </summary>
        private void BackupIte8728FanConfigs()
        {
            if (m_fanMgr.FanControlCount == 0)
            {
                throw new InvalidOperationException();
            }
            if (m_defaultSmartFanConfigs.Count > 0)
            {
                m_defaultSmartFanConfigs.Clear();
            }
            for (int fanIndex = 0; fanIndex < m_fanMgr.FanControlCount; fanIndex++)
            {
                SmartFanConfig smartFanConfig = new SmartFanConfig();
                m_fanMgr.ReadFanConfigFromProfile(fanIndex, ref smartFanConfig);
                if (smartFanConfig.SwHardwareMonitor)
                {
                    try
                    {
                        SmartGuardianFanConfig protectConfig = new SmartGuardianFanConfig();
                        m_fanMgr.GetProtectValue(fanIndex, ref protectConfig);
                        m_defaultSmartFanConfigs.Add(protectConfig);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without fans or a snapshot. Extended temperature is switched off before any
        /// value is written back.
        /// </summary>
        private void ResetIte8728FanConfigs()
        {
            int defaultIndex = 0;

            if (m_fanMgr.FanControlCount == 0)
            {
                return;
            }
            if (m_defaultSmartFanConfigs.Count == 0)
            {
                return;
            }

            m_fanMgr.UsingExtendedTemperature = false;
            for (int fanIndex = 0; fanIndex < m_fanMgr.FanControlCount; fanIndex++)
            {
                SmartFanConfig smartFanConfig = new SmartFanConfig();
                m_fanMgr.ReadFanConfigFromProfile(fanIndex, ref smartFanConfig);
                // Fans are matched to saved entries in order, using the profile flags as they are
                // now. For example, if fans 0 and 2 are flagged, saved entry 0 goes to fan 0 and
                // entry 1 to fan 2. The loop stops when the saved entries run out.
                if (smartFanConfig.SwHardwareMonitor)
                {
                    if (defaultIndex >= m_defaultSmartFanConfigs.Count)
                    {
                        return;
                    }
                    SmartGuardianFanConfig protectConfig = m_defaultSmartFanConfigs[defaultIndex];
                    m_fanMgr.SetProtectValue(fanIndex, ref protectConfig);
                    defaultIndex++;
                }
            }
        }

        /// <summary>
        /// Copies the stored close status into m_close. On failure, m_close keeps its previous
        /// value.
        /// </summary>
        private void InitCloseResource()
        {
            CloseInfo closeInfo = new CloseInfo();
            uint closeStatus = 0u;
            try
            {
                closeInfo.GetCloseStatus(ref closeStatus);
                m_close = closeStatus;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates at most one watcher. The event and shutdown handlers are attached before Start,
        /// so no event is missed. Only ManagementException is caught and reported; other exceptions
        /// propagate.
        /// </summary>
        private void InitCloseNotification()
        {
            CloseInfo closeInfo;
            string wqlSyntax = string.Empty;

            if (m_closeWatcher != null)
            {
                return;
            }

            try
            {
                closeInfo = new CloseInfo();
                closeInfo.GetWqlSyntaxForRegisterKeyPath(ref wqlSyntax);
                WqlEventQuery query = new WqlEventQuery(wqlSyntax);
                m_closeWatcher = new ManagementEventWatcher(query);
                Console.WriteLine("Waiting for an event...");
                m_closeWatcher.EventArrived += new EventArrivedEventHandler(HandleCloseChangeEvent);
                this.Dispatcher.ShutdownStarted += new EventHandler(Dispatcher_ShutdownStarted);
                m_closeWatcher.Start();
            }
            catch (ManagementException ex)
            {
                MessageBox.Show("An error occurred while trying to receive an event: " + ex.Message);
            }
        }

        /// <summary>
        /// ManagementEventWatcher raises this off the UI thread. On status 1 it restores the
        /// snapshot, stops timers, then in the finally block stops watching, resets the registry
        /// flag and queues shutdown.
        /// </summary>
        private void HandleCloseChangeEvent(object sender, EventArrivedEventArgs e)
        {
            CloseInfo closeInfo = new CloseInfo();
            uint closeStatus = 0u;

            try
            {
                try
                {
                    closeInfo.GetCloseStatus(ref closeStatus);
                    if (closeStatus == START_FLAG)
                    {
                        ResetIte8728FanConfigs();
                        if (m_alertDispatcherTimer.IsEnabled)
                        {
                            m_alertDispatcherTimer.Stop();
                        }
                        if (m_fanControlDispatcherTimer.IsEnabled)
                        {
                            m_fanControlDispatcherTimer.Stop();
                        }
                    }
                    m_close = closeStatus;
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // The finally block runs even if reading the status throws; in that case
                // closeStatus stays 0 unless the read had already set it.
                if (closeStatus == START_FLAG)
                {
                    m_closeWatcher.Stop();
                    WriteDwordValue(REG_APP_CENTER_KEY, REG_CLOSE_NAME, STOP_FLAG);
                    // Shutdown is queued onto the application dispatcher instead of being called
                    // from the watcher's thread.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        Application.Current.Shutdown();
                    }));
                }
            }
        }

        /// <summary>
        /// Stops the WMI watcher, which the close path may already have done, and closes the
        /// notifier window only if it was loaded.
        /// </summary>
        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            m_closeWatcher.Stop();
            if (m_taskbarNotifier != null && m_taskbarNotifier.IsLoaded)
            {
                ((Window)m_taskbarNotifier).Close();
            }
        }

        /// <summary>
        /// Empty key or value names are silently ignored. The value is written as a DWORD under
        /// HKLM in the 32-bit registry view, and CreateSubKey opens the key or creates it if
        /// absent.
        /// </summary>
        private void WriteDwordValue(string subKey, string valueName, uint dwordValue)
        {
            if (subKey.Length == 0)
            {
                return;
            }
            if (valueName.Length == 0)
            {
                return;
            }

            RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey key = baseKey.CreateSubKey(subKey);
            key.SetValue(valueName, dwordValue, RegistryValueKind.DWord);
        }
    }
}
