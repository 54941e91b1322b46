/*
 * Runs the bralezo layer against the simulated board. It reads sensors from a separately started
 * service, from firmware and from a saved XML file. It saves alert limits, reloads them and renews
 * them from live readings. It drives fan curves, speeds, profiles and calibration through
 * FanControl, then checks tachometer setup, preset curves and registry-held preferences. Firmware
 * initialization needs the program folder as current directory, so InitializeSmiBesideTheProgram
 * switches to it and back. Shared state that a test changes, such as the service process or a
 * CPUID leaf, is undone in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using bralezo;
using bralezo.Sensor;
using Norrano.EnvironemntControl.CoolingDevice.Fan;
using Norrano.EnvironemntControl.HwMonitor.SystemAlert;
using Norrano.EnvironemntControl.Sensor;
using Xunit;
using FanControl = bralezo.FanControl;
using FanSwitchControl = bralezo.FanSwitchControl;
using SmartFanConfig = bralezo.Sensor.SmartFanConfig;

namespace Norrano.Tests
{
    /// <summary>
    /// Part 003's sensors, alerts, fans, presets and preferences on the simulated board.
    /// </summary>
    public class BralezoSensorFanTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own folder, and
        /// relative paths such as Profile land there.
        /// </summary>
        private readonly WorkingFolder m_folder = new WorkingFolder();

        public void Dispose()
        {
            m_folder.Dispose();
        }

        /// <summary>
        /// Starts the sensor-service stand-in and waits until it listens.
        /// </summary>
        private static Process StartSensorService()
        {
            // The executable path is wrapped in quotes so a base directory containing spaces stays
            // one argument to mono. Standard output is redirected so the first line can be
            // awaited.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HwMonitorService.exe") + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            Process service = Process.Start(start);
            // ReadLine blocks until the service prints something; readings asked for earlier could
            // find nothing to connect to. If the process ends without output, ReadLine returns
            // null and the method returns anyway.
            service.StandardOutput.ReadLine();
            return service;
        }

        [Fact]
        public void ReadingsComeFromTheSensorService()
        {
            // Disposing the Process object does not stop the child. Only Kill in the finally block
            // ends it, and it still runs when an assertion fails.
            using (Process service = StartSensorService())
            {
                try
                {
                    HardwareMonitorControl monitor = new HardwareMonitorControl();
                    monitor.Initialize(HW_MONITOR_SOURCE_TYPE.Service);
                    HwMonitoredDataCollection fans = new HwMonitoredDataCollection();
                    monitor.GetCurrentMonitoredData(SENSOR_TYPE.Fan, ref fans);

                    // The service must report exactly these two fans, in this order.
                    Assert.Equal(new[] { "CPU Fan", "System Fan 1" }, fans.Select(f => f.Title).ToArray());
                    Assert.Equal(1500f, fans[0].Value);
                }
                finally
                {
                    service.Kill();
                }
            }
        }

        /// <summary>
        /// Starts the firmware source from the program's folder, where the build puts the health
        /// titles.
        /// </summary>
        private void InitializeSmiBesideTheProgram(HardwareMonitorControl monitor)
        {
            // Initialize runs with the base directory as current directory. Switching back
            // straight afterwards keeps later relative paths, such as SensorData.xml and Profile,
            // inside the test folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            monitor.Initialize(HW_MONITOR_SOURCE_TYPE.SMI);
            Directory.SetCurrentDirectory(m_folder.Path);
        }

        [Fact]
        public void ReadingsComeFromTheFirmwareAndFromTheSavedFile()
        {
            HardwareMonitorControl monitor = new HardwareMonitorControl();
            InitializeSmiBesideTheProgram(monitor);
            HwMonitoredDataCollection readings = new HwMonitoredDataCollection();
            // The overload without a sensor type returns every reading: one voltage, two
            // temperatures and two fans, in the order the next assertion lists.
            monitor.GetCurrentMonitoredData(ref readings);
            Assert.Contains(readings, r => r.Type == SENSOR_TYPE.Temperature && r.Value == 45);
            Assert.Equal(new[] { "CPU Vcore", "CPU", "SYSTEM", "CPU Fan", "System Fan 1" }, readings.Select(r => r.Title));

            // SaveXML writes to the test folder. The XmlFile source below is initialized without a
            // path, and its single voltage matches the one voltage reading saved here.
            monitor.SaveXML(Path.Combine(m_folder.Path, "SensorData.xml"), ref readings);
            string xmlText;
            // ConvertToXmlFormat gives the same data as a string without touching disk. Only its
            // root element is checked.
            monitor.ConvertToXmlFormat(ref readings, out xmlText);
            Assert.Contains("<HwMonitoredData>", xmlText);

            HardwareMonitorControl fromFile = new HardwareMonitorControl();
            fromFile.Initialize(HW_MONITOR_SOURCE_TYPE.XmlFile);
            HwMonitoredDataCollection voltages = new HwMonitoredDataCollection();
            fromFile.GetCurrentMonitoredData(SENSOR_TYPE.Voltage, ref voltages);
            Assert.Single(voltages);
            HwMonitoredDataCollection loaded = new HwMonitoredDataCollection();
            // The counts must match, so the file round trip neither drops nor adds a reading.
            fromFile.LoadXML(Path.Combine(m_folder.Path, "SensorData.xml"), ref loaded);
            Assert.Equal(readings.Count, loaded.Count);
        }

        [Fact]
        public void AlertSettingsAreMadeSavedAndRenewed()
        {
            HardwareMonitorControl monitor = new HardwareMonitorControl();
            // File.Delete does nothing when the file is missing. Removing a leftover file makes
            // LoadAlertDefaultConfig start from defaults.
            File.Delete(monitor.SystemAlertConfigFilePath);
            InitializeSmiBesideTheProgram(monitor);
            int cycle = 0;
            List<SystemAlertDataConfig> fans = new List<SystemAlertDataConfig>(), temperatures = new List<SystemAlertDataConfig>();
            // The defaults hold two fan entries. The first limit, 1500, equals the CPU Fan speed
            // the other tests read.
            monitor.LoadAlertDefaultConfig(ref cycle, ref fans, ref temperatures);
            Assert.Equal(2, fans.Count);
            Assert.Equal(1500f, fans[0].CurrentLimitValue);

            // 900 differs from the live 1500, so the reload and the renew below can be told apart.
            fans[0].CurrentLimitValue = 900;
            // 4 is stored as the cycle detection time, and GetCycleDetectionTime reads it back
            // below.
            monitor.SaveAlertConfig(4, ref fans, ref temperatures);
            List<SystemAlertDataConfig> fansRead = new List<SystemAlertDataConfig>(), temperaturesRead = new List<SystemAlertDataConfig>();
            // Fresh lists ensure the 900 comes from the saved file and not from the objects
            // changed above.
            monitor.LoadAlertConfig(ref cycle, ref fansRead, ref temperaturesRead);
            Assert.Equal(900f, fansRead[0].CurrentLimitValue);
            int savedCycle = 0;
            monitor.GetCycleDetectionTime(ref savedCycle);
            Assert.Equal(4, savedCycle);

            // Renewing replaces the saved limit with current sensor data, so 900 goes back to the
            // live 1500.
            monitor.RenewSensorDataInAlertConfig(ref fansRead, ref temperaturesRead);
            Assert.Equal(1500f, fansRead[0].CurrentLimitValue);
            // The file is removed again so the next run's default load also starts from nothing.
            File.Delete(monitor.SystemAlertConfigFilePath);
        }

        [Fact]
        public void FanCurvesSpeedsAndCalibrationThroughTheOlderFanControl()
        {
            FanControl fans = new FanControl();
            // More than three controls must exist so that indices 4 and 5, used below, are in
            // range.
            Assert.True(fans.FanControlCount > 3);
            SmartGuardianFanConfig curve = new SmartGuardianFanConfig { TemperatureLimitValueOfFanStart = 35, TemperatureLimitValueOfFanFullSpeed = 65, StartPWM = 90, Slope = 3 };
            fans.SetProtectValue(4, ref curve);
            SmartGuardianFanConfig read = new SmartGuardianFanConfig();
            fans.GetProtectValue(4, ref read);
            Assert.Equal(90, read.StartPWM);
            Assert.Equal(3f, read.Slope);

            // The H2RAM fans come first, then the IT8620E's (index 5 is its third, 750 counts).
            string[] names = { "CPU Fan", "CPU OPT", "System Fan 1", "System Fan 4" };
            // The three arrays pair up by position. Each expected string joins name and rounded
            // speed, so a failing assertion shows which fan differs.
            int[] indices = { 0, 1, 2, 5 }, rpms = { 1500, 1000, 800, 900 };
            for (int i = 0; i < indices.Length; i++)
            {
                float speed;
                fans.GetFanSpeed(indices[i], out speed);
                string name;
                fans.GetDisplayName(indices[i], out name);
                // Math.Round drops the fractional part of the measured speed before comparing.
                Assert.Equal(names[i] + " " + rpms[i], name + " " + Math.Round(speed));
            }

            // A fixed duty of 100 percent shows up as StartPWM 255, the full scale.
            fans.SetFanSpeedFixedMode(4, 100);
            fans.GetProtectValue(4, ref read);
            Assert.Equal(255, read.StartPWM);
            // The calibration override is undone straight away. Only the successful completion of
            // both calls is checked.
            fans.SetCalibrationPwm(4, 40);
            fans.ResetCalibrationPwm();
        }

        [Fact]
        public void ASandyBridgeProcessorGetsTheIT8620FansThroughTheOlderRegulator()
        {
            // Single throws unless the simulated machine has exactly one Cpuid element for leaf 1.
            XElement leaf1 = Interop.gbtlib.Machine.Root.Elements("Cpuid").Single(e => (string)e.Attribute("leaf") == "1");
            string signature = (string)leaf1.Attribute("eax");
            // FanControl is built against the changed eax value below. The original is restored in
            // finally because the machine description is shared by all tests.
            leaf1.SetAttributeValue("eax", "0x000206A7");
            try
            {
                FanControl fans = new FanControl();
                float speed;
                string name;
                fans.GetFanSpeed(1, out speed);
                fans.GetDisplayName(1, out name);
                // With this signature, index 1 is the system fan and names come back in upper
                // case, unlike the mixed-case names on the default board.
                Assert.Equal("SYSTEM FAN 1099", name + " " + Math.Round(speed));
                fans.GetDisplayName(0, out name);
                Assert.Equal("CPU FAN", name);
            }
            finally
            {
                leaf1.SetAttributeValue("eax", signature);
            }
        }

        [Fact]
        public void FanProfilesAndCalibrationDataAreKeptInFiles()
        {
            FanControl fans = new FanControl();
            // A fresh test folder holds no profiles until CreateNewProfiles writes them.
            Assert.False(fans.IsProfileExist());
            fans.CreateNewProfiles();
            Assert.True(fans.IsProfileExist());

            SmartFanConfig config = new SmartFanConfig();
            // This is a read-modify-write of profile 0, in which only Mode changes.
            fans.ReadFanConfigFromProfile(0, ref config);
            config.Mode = FanConfigMode.RpmFixedMode;
            fans.WriteFanConfigInProfile(0, ref config);
            SmartFanConfig read = new SmartFanConfig();
            fans.ReadFanConfigFromProfile(0, ref read);
            Assert.Equal(FanConfigMode.RpmFixedMode, read.Mode);
            DateTime written;
            fans.GetProfileLastWriteTime(0, out written);
            // A write time within the last minute shows the profile file was written during this
            // test.
            Assert.True(written > DateTime.Now.AddMinutes(-1));

            FanSpeedDataCollection samples = new FanSpeedDataCollection { new FanSpeedData { PwmPercetage = 50, RPM = 900 } };
            // One sample of 50 percent giving 900 RPM is stored for control 0 and read back.
            fans.WriteCalibrateData(0, ref samples);
            FanSpeedDataCollection readSamples = new FanSpeedDataCollection();
            fans.ReadCalibrateData(0, ref readSamples);
            Assert.Equal(900f, readSamples[0].RPM);
            // The relative path shows calibration data for control 0 lands in
            // Profile/FanCalibrate0.xml under the current directory.
            Assert.True(File.Exists(Path.Combine("Profile", "FanCalibrate0.xml")));
        }

        [Fact]
        public void TachometersAreSetUpFromTheFirmwareFanCount()
        {
            FanSwitchControl switches = new FanSwitchControl();
            // Turning all three off first means only SetupFanTachometers can turn them back on.
            switches.EnableFanTachometerEnableStatus(false, false, false);
            switches.SetupFanTachometers();

            bool t1, t2, t3;
            switches.GetFanTachometerEnableStatus(out t1, out t2, out t3);
            // Only the first two tachometers are asserted; the third is left unchecked.
            Assert.True(t1 && t2);
        }

        [Fact]
        public void PresetCurvesRiseWithTemperature()
        {
            SmartGuardianFanConfig s1 = new SmartGuardianFanConfig(), s2 = new SmartGuardianFanConfig(), s3 = new SmartGuardianFanConfig();
            // The standard profile yields two curves, and the second starts at a higher PWM than
            // the first.
            new FanControlProfileModulator().GetStandardModeProfile(ref s1, ref s2);
            Assert.True(s2.StartPWM > s1.StartPWM);
            SmartGuardianFanConfig silent1 = new SmartGuardianFanConfig(), silent2 = new SmartGuardianFanConfig();
            new FanControlProfileModulator().GetSilentModeProfile(ref silent1, ref silent2);
            // The silent first curve never starts faster than the standard one.
            Assert.True(silent1.StartPWM <= s1.StartPWM);

            // The extended modulator fills three curves. The first turbo curve starts at full
            // scale, 255.
            new FanControlProfileModulatorEx().GetTurboModeProfile(ref s1, ref s2, ref s3);
            Assert.Equal(255, s1.StartPWM);
            new FanControlProfileModulatorEx().GetStandardModeProfile(ref s1, ref s2, ref s3);
            // The standard three-curve start temperatures must rise strictly from the first curve
            // to the third.
            Assert.True(s1.TemperatureLimitValueOfFanStart < s2.TemperatureLimitValueOfFanStart && s2.TemperatureLimitValueOfFanStart < s3.TemperatureLimitValueOfFanStart);
        }

        [Fact]
        public void PreferencesAreKeptInTheRegistry()
        {
            PreferencesControl preferences = new PreferencesControl();
            // The two flags are set to opposite values, so each getter is shown to read its own
            // value.
            preferences.EnableOverclockConfigAlwaysRunAfterReboot(true);
            preferences.EnableFanConfigAlwaysRunAfterReboot(false);
            Assert.True(preferences.IsOverclockConfigAlwaysRunAfterReboot());
            Assert.False(preferences.IsFanConfigAlwaysRunAfterReboot());
            string wql;
            // The query built for the SmartFan option must select the registry value named
            // EnableFanConfig.
            preferences.GetWqlSyntaxForRegisterKeyPath(PreferencesOption.SmartFan, out wql);
            Assert.Contains("ValueName='EnableFanConfig'", wql);
        }

        [Fact]
        public void OverclockProfileIndexIsKeptInTheRegistry()
        {
            XmlProfileIndexRegistry index = new XmlProfileIndexRegistry();
            // The index and file name are stored together and read back as a pair.
            index.SetProfileIndexForOverclock(3, "ocProfile3.xml");
            int profileIndex;
            string fileName;
            index.GetProfileIndexForOverclock(out profileIndex, out fileName);
            Assert.Equal(3, profileIndex);
            Assert.Equal("ocProfile3.xml", fileName);
        }
    }
}
