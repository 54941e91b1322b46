/*
 * Checks the environment-control fan and hardware-monitor classes against the simulated board. It
 * covers tachometer setup for a known and an unknown fan group, curve writes and reads, speeds,
 * temperatures and names, fixed duty and calibration PWM, calibration files, fan profiles, and
 * full snapshots from hardware registers and firmware records. The unknown-board case comes from
 * overwriting the group number in the mapped $SMTFAN$ table, which is restored in finally because
 * that memory is shared by all tests. Each test otherwise works in its own WorkingFolder, so
 * calibration and profile files do not carry over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Interop.gbtlib;
using Norrano.EnvironemntControl.CoolingDevice.Fan;
using Norrano.EnvironemntControl.HwMonitor;
using Norrano.EnvironemntControl.Sensor;
using Xunit;

namespace Norrano.Tests
{
    /// <summary>
    /// Part 009's tachometers, fan curves, readings and calibration data on the simulated board
    /// (fan group A001: an IT8620E with a secondary IT8790F and its H2RAM smart fan controller).
    /// </summary>
    public class FanTests : IDisposable
    {
        /// <summary>
        /// The group number here is 32 bits wide, which is why four bytes are mapped.
        /// </summary>
        private const long ADDRESS_SMTFAN_GROUP = 0x7F00200C;
        private readonly WorkingFolder m_folder = new WorkingFolder();

        public void Dispose()
        {
            m_folder.Dispose();
        }

        /// <summary>
        /// Writes the fan group number of the $SMTFAN$ table and gives back the former one.
        /// </summary>
        private static uint SetFanGroup(uint group)
        {
            // MapMemEx returns the mapped address as a ulong, which is converted to IntPtr for the
            // Marshal calls.
            ulong mapped = NativeYccMethods.MapMemEx(ADDRESS_SMTFAN_GROUP, 4);
            // The value is read before writing so the caller can put it back.
            uint former = (uint)System.Runtime.InteropServices.Marshal.ReadInt32(new IntPtr((long)mapped));
            System.Runtime.InteropServices.Marshal.WriteInt32(new IntPtr((long)mapped), (int)group);
            // The mapping is released on every call, so nothing stays mapped between tests.
            NativeYccMethods.UnMapMemEx(mapped);
            return former;
        }

        [Fact]
        public void TachometersOfAKnownFanGroupAreSwitched()
        {
            FanSwitchControl switches = new FanSwitchControl();
            // Tachometer 4 starts off and 5 on. After setup the states are reversed, showing setup
            // sets them from the group rather than keeping them.
            switches.EnableFanTachometer4And5(false, true);

            switches.SetupFanTachometers();

            // The known group 0xA001 gives four fans and three temperature inputs.
            Assert.Equal(0xA001u, switches.HealthNumber);
            Assert.Equal(4, switches.FanCount);
            Assert.Equal(3, switches.TemperatureInputCount);
            bool tachometer4, tachometer5;
            switches.GetFanTachometer4And5EnableStatus(out tachometer4, out tachometer5);
            Assert.True(tachometer4);
            Assert.False(tachometer5);
        }

        [Fact]
        public void TachometersOfAnUnknownBoardFollowTheFirmwareSensorsAndAreRecorded()
        {
            // Group 0 is not a known group, so setup has to count the firmware sensors instead.
            uint former = SetFanGroup(0);
            try
            {
                FanSwitchControl switches = new FanSwitchControl();
                switches.SetupFanTachometers();

                Assert.Equal(2, switches.FanCount);
                Assert.Equal(2, switches.TemperatureInputCount);
                // The counts are read from the 32-bit registry view. They are compared to boxed
                // ints, so they must be stored as integer values.
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\NORRANO\ThermalConsole"))
                {
                    Assert.Equal(2, key.GetValue("FanCount"));
                    Assert.Equal(2, key.GetValue("TemperatureInputCount"));
                    // One voltage input matches the single voltage record the firmware snapshot
                    // reports.
                    Assert.Equal(1, key.GetValue("VoltageInputCount"));
                }
                bool tachometer1, tachometer2, tachometer3;
                switches.GetFanTachometerEnableStatus(out tachometer1, out tachometer2, out tachometer3);
                // With two fans found, the first two tachometers must be enabled.
                Assert.True(tachometer1 && tachometer2);
            }
            finally
            {
                SetFanGroup(former);
            }
        }

        [Fact]
        public void FanCurveIsWrittenAndReadBack()
        {
            FanControl fans = new FanControl();
            // Each field gets a different value, so swapped fields would be caught on read-back.
            SmartGuardianFanConfig curve = new SmartGuardianFanConfig
            {
                TemperatureLimitValueOfFanOff = 25, TemperatureLimitValueOfFanStart = 45, TemperatureLimitValueOfFanFullSpeed = 75,
                StartPWM = 100, Slope = 2.5f, DeltaTemperature = 3, TargetZoneBoundary = 1
            };

            fans.SetProtectValue(4, ref curve);

            SmartGuardianFanConfig read = new SmartGuardianFanConfig();
            fans.GetProtectValue(4, ref read);
            Assert.Equal(45, read.TemperatureLimitValueOfFanStart);
            Assert.Equal(100, read.StartPWM);
            Assert.Equal(2.5f, read.Slope);
            SmartFanConfig config = new SmartFanConfig();
            // The SmartFanConfig overload splits the curve into three entries. The second starts
            // at 75, the full-speed temperature written above.
            fans.GetProtectValue(4, ref config);
            Assert.Equal(3, config.SmartModeConfig.Count);
            Assert.Equal(75, config.SmartModeConfig[1].TemperatureLimitValueOfFanStart);
        }

        [Fact]
        public void FanSpeedsTemperaturesAndNamesAreRead()
        {
            FanControl fans = new FanControl();
            List<float> temperatures = new List<float>(), speeds = new List<float>();
            // One call fills both the temperature list and the speed list.
            fans.GetHardwareMonitorDatas(ref temperatures, ref speeds);

            // Seven fan entries exist, but only the first four speeds are checked, after rounding.
            Assert.Equal(7, fans.FanCount);
            Assert.Equal(new float[] { 1500, 1000, 800, 1500 }, speeds.Take(4).Select(s => (float)Math.Round(s)).ToArray());
            // Temperatures come in this order, so index 2 is the 45 reading named CPU below.
            Assert.Equal(new float[] { 38, 42, 45 }, temperatures.ToArray());
            string name;
            fans.GetFanDisplayName(0, out name);
            Assert.Equal("CPU Fan", name);
            fans.GetTemperatureDisplayName(2, out name);
            Assert.Equal("CPU", name);
            float fan;
            fans.GetFanSpeed(1, out fan);
            Assert.Equal(1000, Math.Round(fan));
        }

        [Fact]
        public void CalibrationPwmAndFixedDutyDriveTheFanControls()
        {
            FanControl fans = new FanControl();

            // A fixed duty of 50 percent shows up as StartPWM 127, which is 255 × 50 / 100 with
            // the remainder dropped.
            fans.SetFanSpeedFixedMode(4, 50);
            SmartGuardianFanConfig read = new SmartGuardianFanConfig();
            fans.GetProtectValue(4, ref read);
            Assert.Equal(127, read.StartPWM);
            Assert.Equal(71, read.TemperatureLimitValueOfFanFullSpeed);

            // A calibration PWM of 20 percent gives 51, which is exactly 255 × 20 / 100.
            fans.SetCalibrationPwm(4, 20);
            fans.GetProtectValue(4, ref read);
            Assert.Equal(51, read.StartPWM);
            // The reset is not read back; only its successful completion is checked.
            fans.ResetCalibrationPwm();
        }

        [Fact]
        public void CalibrationDataIsKeptPerFanControl()
        {
            FanControl fans = new FanControl();
            FanSpeedDataCollection samples = new FanSpeedDataCollection();
            samples.Add(new FanSpeedData { PwmPercetage = 30, RPM = 600 });
            samples.Add(new FanSpeedData { PwmPercetage = 60, RPM = 1200 });

            // The samples are written for control 1 and kept apart from those of other controls.
            fans.WriteCalibrateData(1, ref samples);
            FanSpeedDataCollection read = new FanSpeedDataCollection();
            fans.ReadCalibrateData(1, ref read);

            Assert.True(fans.IsCalibrateFileExist(1));
            Assert.Equal(new float[] { 600, 1200 }, read.Select(s => s.RPM).ToArray());
            // Deleting removes the file, so the existence check turns false.
            fans.DeleteCalibrateData(1);
            Assert.False(fans.IsCalibrateFileExist(1));
            // An index equal to FanControlCount is one past the last control, so valid indices run
            // from 0 to FanControlCount − 1.
            Assert.Throws<IndexOutOfRangeException>(() => fans.IsCalibrateFileExist(fans.FanControlCount));
        }

        [Fact]
        public void FanProfilesAreCreatedAndCompared()
        {
            FanControl fans = new FanControl();
            Assert.False(fans.IsProfileExist());

            // New profiles hold the current settings, so the config just read compares as
            // unchanged.
            fans.CreateNewProfiles();

            Assert.True(fans.IsProfileExist());
            SmartFanConfig current = new SmartFanConfig();
            fans.GetProtectValue(0, ref current);
            Assert.False(fans.IsFanConfigChange4Profile(0, ref current));
            // A change of Mode alone counts as a difference from the profile.
            current.Mode = FanConfigMode.RpmFixedMode;
            Assert.True(fans.IsFanConfigChange4Profile(0, ref current));
            SmartFanConfig restored = new SmartFanConfig();
            fans.ReadFanConfigFromProfile(0, ref restored);
            // The assertion below passes only if this call puts the profile values from restored
            // into current.
            Norrano.EnvironemntControl.DataStructure.CloneData.Copy(current, restored);
            Assert.False(fans.IsFanConfigChange4Profile(0, ref current));
        }

        [Fact]
        public void HardwareMonitorSnapshotGathersEverySensor()
        {
            HardwareMonitorHwRegister monitor = new HardwareMonitorHwRegister();
            HardwareMonitoredDataCollection readings = new HardwareMonitoredDataCollection();
            // One call gathers voltage, temperature, fan, frequency and power readings. The
            // DeviceUUID checks pick out voltage 0 and frequency 256.
            monitor.GetCurrentMonitoredData(ref readings, true, true);

            // 1.2 has no exact binary float form, so it is compared within 0.01.
            Assert.Contains(readings, d => d.Type == SensorTypes.Voltage && d.DeviceUUID == 0x0000 && Math.Abs(d.Value - 1.2f) < 0.01);
            Assert.Contains(readings, d => d.Type == SensorTypes.Temperature && d.Value == 45);
            Assert.Contains(readings, d => d.Type == SensorTypes.Fan && Math.Round(d.Value) == 1500);
            Assert.Contains(readings, d => d.Type == SensorTypes.Frequency && d.DeviceUUID == 256 && d.Value == 3500);
            Assert.Contains(readings, d => d.Type == SensorTypes.Power);

            HardwareMonitoredDataCollection fans = new HardwareMonitoredDataCollection();
            // The filtered overload returns exactly FanCount entries, and every one is a fan.
            monitor.GetCurrentMonitoredData(SensorTypes.Fan, ref fans);
            Assert.Equal(monitor.FanCount, fans.Count);
            Assert.All(fans, d => Assert.Equal(SensorTypes.Fan, d.Type));
        }

        [Fact]
        public void FirmwareSnapshotScalesTheHealthRecords()
        {
            HardwareMonitorSmi monitor = new HardwareMonitorSmi(false);
            HardwareMonitoredDataCollection readings = new HardwareMonitoredDataCollection();
            monitor.GetCurrentMonitoredData(SensorTypes.Temperature, ref readings);

            // Firmware temperatures come already scaled, in record order: 45, then 38.
            Assert.Equal(new float[] { 45, 38 }, readings.Select(d => d.Value).ToArray());
            Assert.Equal(2, monitor.FanCount);
            Assert.Equal(1, monitor.VoltageCount);
        }
    }
}
