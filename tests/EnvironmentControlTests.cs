/*
 * Exercises the hardware-monitoring library end to end: a history log written and decoded again,
 * sensor readings saved to XML and loaded back, a board baseline kept in the 32-bit LocalMachine
 * registry, board identity, memory clock and ratio, control of the recording service,
 * overclock-panel attribute packing, small unit and file-name helpers, and alert settings. Each
 * test builds its own objects and compares them with fixed expected values. The only shared state
 * is a temporary working folder, so relative file names used by the library land in a place that
 * is thrown away after the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;
using Norrano.EnvironemntControl.DataStructure;
using Norrano.EnvironemntControl.EasyFunctions;
using Norrano.EnvironemntControl.HwMonitor;
using Norrano.EnvironemntControl.HwMonitor.Log;
using Norrano.EnvironemntControl.HwMonitor.SystemAlert;
using Norrano.EnvironemntControl.Mainboard;
using Norrano.EnvironemntControl.Memory.Intel;
using Norrano.EnvironemntControl.OCPanel;
using Norrano.EnvironemntControl.Processor.Intel;
using Xunit;

namespace Norrano.Tests
{
    /// <summary>
    /// Part 009's logs, readings files, board identity, memory clock, services and helpers.
    /// </summary>
    public class EnvironmentControlTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test runs with its own
        /// fresh temporary folder as the current directory.
        /// </summary>
        private readonly WorkingFolder m_folder = new WorkingFolder();

        /// <summary>
        /// xUnit calls this after each test; it restores the former current directory and deletes
        /// the temporary folder with everything the test wrote into it.
        /// </summary>
        public void Dispose()
        {
            m_folder.Dispose();
        }

        /// <summary>
        /// The two readings differ in type, DeviceUUID, title, value and unit, and the tests
        /// compare results in this order, so a swap or a lost field is detected.
        /// </summary>
        private static HardwareMonitoredDataCollection Readings()
        {
            HardwareMonitoredDataCollection readings = new HardwareMonitoredDataCollection();
            // 45.5 and 31.25 are exact in binary floating point, so exact float equality still
            // holds after a save and load.
            readings.Add(new HardwareMonitoredData { Type = SensorTypes.Temperature, DeviceUUID = 0x0200, Title = "CPU", Value = 45.5f, Unit = "℃" });
            readings.Add(new HardwareMonitoredData { Type = SensorTypes.Power, DeviceUUID = 0x0500, Title = "CPU Package", Value = 31.25f, Unit = "W" });
            return readings;
        }

        [Fact]
        public void HistoryLogIsWrittenAndReadBack()
        {
            LogRecordEx log = new LogRecordEx();
            // Clears any earlier log before writing, since the assertions below expect exactly the
            // two readings just logged.
            log.DeleteFile();
            HardwareMonitoredDataCollection readings = Readings();
            log.Log(ref readings);

            LogRecordDecoder decoder;
            new FindLogRecordDecoder().Find(DateTime.Now, out decoder);
            HardwareMonitoredDataCollection logged = new HardwareMonitoredDataCollection();
            decoder.GetHardwareMonitorDatas(DateTime.Now, ref logged);
            // Deleted again so that no log file is left for later runs of this test.
            log.DeleteFile();

            // Comparing sequences checks order as well as values, so both the reading order and
            // each reading's Type must come back unchanged.
            Assert.Equal(new[] { 45.5f, 31.25f }, logged.Select(d => d.Value));
            Assert.Equal(new[] { SensorTypes.Temperature, SensorTypes.Power }, logged.Select(d => d.Type).ToArray());
        }

        [Fact]
        public void ReadingsAreSavedAndLoadedAsXml()
        {
            HardwareMonitorFile file = new HardwareMonitorFile();
            HardwareMonitoredDataCollection readings = Readings();
            // A relative name, so the file is written inside the temporary working folder.
            file.SaveXML("SensorData.xml", ref readings);

            HardwareMonitoredDataCollection loaded = new HardwareMonitoredDataCollection();
            file.LoadXML("SensorData.xml", ref loaded);
            string xmlText;
            // The text is produced from the original readings rather than the loaded ones, so this
            // checks the conversion on its own.
            file.ConvertToXmlFormat(ref readings, out xmlText);

            Assert.Equal(new ushort[] { 0x0200, 0x0500 }, loaded.Select(d => d.DeviceUUID));
            Assert.Contains("<Title>CPU Package</Title>", xmlText);
            HardwareMonitoredDataCollection empty = new HardwareMonitoredDataCollection();
            // Saving an empty collection is expected to throw rather than write an empty file.
            Assert.Throws<ArgumentException>(() => file.SaveXML("Empty.xml", ref empty));
        }

        [Fact]
        public void HardwareBaselineIsKeptInTheRegistry()
        {
            // Passing false means a missing subkey does not throw, so the test always starts
            // without a baseline; writing under LocalMachine needs elevated rights.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                key.DeleteSubKeyTree(@"SOFTWARE\NORRANO\TestConsole", false);
            MotherboardVerification verification = new MotherboardVerification("TestConsole");
            Assert.False(verification.IsHardwareRegInfoExist());

            verification.CreateHardwareRegInfo();

            Assert.True(verification.IsHardwareRegInfoExist());
            Assert.False(verification.IsModelDifferent());
            // Opened writable so the stored model can be changed by hand, which makes the stored
            // baseline differ from the board as it is read.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\NORRANO\TestConsole\Verification", true))
            {
                Assert.Equal("SIM-Z87", key.GetValue("MoboModel"));
                key.SetValue("MoboModel", "OTHER");
            }
            Assert.True(verification.IsModelDifferent());
            verification.ReviseModel();
            Assert.False(verification.IsModelDifferent());
        }

        [Fact]
        public void BoardIdentityAndItsXml()
        {
            Motherboard board = new Motherboard();
            Assert.Equal("SIM-Z87", board.Model);
            Assert.Equal(SeriesChipsets.Intel_Z87Series, board.Chipset);

            string xmlText = string.Empty;
            // Only Model and BiosVersion are filled in; the round trip checks that BiosVersion
            // comes back as the value the board reported.
            MotherboardInfoConverter.ToXml(new MotherboardInfo { Model = board.Model, BiosVersion = board.BiosVersion }, ref xmlText);
            MotherboardInfo info = new MotherboardInfo();
            MotherboardInfoConverter.ToObject(xmlText, ref info);
            Assert.Equal("F7", info.BiosVersion);
        }

        [Fact]
        public void MemoryClockComesFromTheMemoryController()
        {
            float clock;
            // With a code name the controller reports 1600; with none it is expected to give 0
            // rather than throw.
            new MemoryController(IntelCodeName.Haswell).GetClock(out clock);
            Assert.Equal(1600f, clock);

            new MemoryController().GetClock(out clock);
            Assert.Equal(0f, clock);
        }

        /// <summary>
        /// The control over a service that is not on the machine, as EasyTuneService names its own.
        /// </summary>
        private class MissingService : HardwareMonitorRecordServiceControl
        {
            /// <summary>
            /// Hands a service name that is not installed to the base control, so its install check
            /// fails.
            /// </summary>
            public MissingService() : base("MissingService")
            {
            }
        }

        [Fact]
        public void RecordServiceIsControlled()
        {
            // The default control must find the real service installed, and the test needs rights
            // to start, pause and stop it; each Status is expected to be in its target state as
            // soon as the call returns.
            HardwareMonitorRecordServiceControl service = new HardwareMonitorRecordServiceControl();
            Assert.True(service.IsInstall());

            service.Start();
            Assert.Equal(ServiceControllerStatus.Running, service.Status);
            service.Pause();
            Assert.Equal(ServiceControllerStatus.Paused, service.Status);
            service.Continue();
            Assert.Equal(ServiceControllerStatus.Running, service.Status);
            service.Stop();
            Assert.Equal(ServiceControllerStatus.Stopped, service.Status);

            // A service that is not installed is neither started nor stopped, and nothing is thrown.
            MissingService missing = new MissingService();
            Assert.False(missing.IsInstall());
            missing.Start();
            missing.Stop();
        }

        [Fact]
        public void MemoryRatioComesFromTheSetupTable()
        {
            float ratio;
            new EasySetupTable().GetMemoryRatio(out ratio);
            // The expected ratio comes from the setup table as the library reads it.
            Assert.Equal(16f, ratio);
        }

        [Fact]
        public void OverclockPanelAttributeRoundTrips()
        {
            // Both flags are true in every pass, so the check shows the type bits and the flag
            // bits in the packed value do not overwrite each other.
            foreach (OCPanelControlType type in new[] { OCPanelControlType.Frequency, OCPanelControlType.Voltage, OCPanelControlType.Others })
            {
                uint attribute;
                OCPanelConvert.ToAttribute(true, type, true, out attribute);
                bool readOnly, refresh;
                OCPanelControlType decoded;
                OCPanelConvert.ToType(attribute, out readOnly, out decoded, out refresh);
                Assert.Equal(type, decoded);
                Assert.True(readOnly && refresh);
            }
        }

        [Fact]
        public void DataHelpersConvertUnitsPwmAndFileNames()
        {
            // 50 × 9 / 5 + 32 = 122, and (122 − 32) × 5 / 9 = 50; the last argument compares to
            // one decimal place.
            Assert.Equal(122.0, TemperatureConvert.ToFahrenheit(50), 1);
            Assert.Equal(50.0, TemperatureConvert.ToCelsius(122), 1);
            // A duty of 127.5 out of a 255 maximum is 127.5 / 255 × 100 = 50 percent.
            Assert.Equal(50f, ConvertSmartFanConfig.ToPercetage(255, 127.5f), 1);
            // The number after the prefix gives the index, 12 here; a non-numeric part such as "A"
            // gives −1.
            Assert.Equal(12, ConfigDataIndex.GetFanFileIndex("FanConfig12.xml"));
            Assert.Equal(-1, ConfigDataIndex.GetFanFileIndex("FanConfigA.xml"));
        }
        [Fact]
        public void AlertSettingsDefaultSaveLoadAndRenew()
        {
            SystemAlertDataConfigManager alerts = new SystemAlertDataConfigManager();
            // Pointing the path into the empty folder before any load means every value read first
            // is a default.
            alerts.SystemAlertConfigFilePath = Path.Combine(m_folder.Path, "SystemAlertConfig.xml");
            int cycle = 0;
            alerts.GetCycleDetectionTime(ref cycle);
            Assert.Equal(3, cycle);

            List<SystemAlertDataConfig> frequencies = new List<SystemAlertDataConfig>(), voltages = new List<SystemAlertDataConfig>();
            List<SystemAlertDataConfig> fans = new List<SystemAlertDataConfig>(), temperatures = new List<SystemAlertDataConfig>();
            // With no saved file the default lists are loaded, with seven fan entries.
            alerts.LoadAlertConfig(ref cycle, ref frequencies, ref voltages, ref fans, ref temperatures);
            Assert.Equal(7, fans.Count);
            Assert.NotEmpty(temperatures);

            temperatures[0].CurrentLimitValue = 77;
            alerts.SaveAlertConfig(5, ref frequencies, ref voltages, ref fans, ref temperatures);
            List<SystemAlertDataConfig> fansRead = new List<SystemAlertDataConfig>(), temperaturesRead = new List<SystemAlertDataConfig>();
            // This shorter overload fills only the cycle, fans and temperatures, so it shows that
            // the cycle of 5 and the limit of 77 were saved.
            alerts.LoadAlertConfig(ref cycle, ref fansRead, ref temperaturesRead);
            Assert.Equal(5, cycle);
            Assert.Equal(77f, temperaturesRead[0].CurrentLimitValue);

            // Renewing sensor data replaces the saved limit of 77 with 38, so it does not keep the
            // user's edited value.
            alerts.RenewSensorDataInAlertConfig(ref fansRead, ref temperaturesRead);
            Assert.Equal(38f, temperaturesRead[0].CurrentLimitValue);
        }
    }
}
