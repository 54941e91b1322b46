/*
 * Tests the overclocking, profile, voltage, memory-timing, system-information and QuickBoost
 * classes against the simulated Haswell board, mostly by reading values, writing changes and
 * reading them back. The changes go to the simulated machine and the registry rather than to the
 * test instance, so several tests write a further value after their checks. One test first sets
 * the turbo-limit MSRs directly through NativeYccMethods, and restores them at its end. One test
 * runs the Examples program as a separate process under mono to see what it leaves in the
 * registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using bralezo;
using bralezo.CPU;
using bralezo.DataStructure;
using bralezo.Mainboard;
using bralezo.Memory;
using bralezo.OverclockVerification;
using bralezo.QuickBoost;
using Norrano.EnvironemntControl.Processor.Intel;
using Xunit;

namespace Norrano.Tests
{
    /// <summary>
    /// Part 003's overclocking, profiles, power, memory and system information on the simulated
    /// Haswell board.
    /// </summary>
    public class BralezoOverclockTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of this class for every test and calls Dispose after it, so
        /// each test gets its own WorkingFolder.
        /// </summary>
        private readonly WorkingFolder m_folder = new WorkingFolder();

        public void Dispose()
        {
            m_folder.Dispose();
        }

        /// <summary>
        /// GetData fills the list passed by ref; returning it lets the assertions chain LINQ
        /// straight onto the result.
        /// </summary>
        private static List<TunningConfigData> Read(OverclockControl overclock, OVERCLOCK_CONTROL_TYPE type)
        {
            List<TunningConfigData> items = new List<TunningConfigData>();
            overclock.GetData(type, ref items);
            return items;
        }

        /// <summary>
        /// Copying ApplicationId and Type from an item that was read is what lets SetData match the
        /// save record to that same setting; only the value is new.
        /// </summary>
        private static SaveTunningConfigData Save(TunningConfigData item, uint value)
        {
            return new SaveTunningConfigData { ApplicationId = item.ApplicationId, Type = item.Type, CurrentValue = value, IsEditable = true };
        }

        [Fact]
        public void OverclockItemsAreReadAndAppliedPerType()
        {
            OverclockControl overclock = new OverclockControl();
            // These are the values the simulated board starts with: ratio 35 for item 2, a first
            // graphics item titled Core Clock, and memory frequency 1600 for item 9.
            Assert.Equal(35u, Read(overclock, OVERCLOCK_CONTROL_TYPE.Cores).Single(i => i.ApplicationId == 2).CurrentValue);
            Assert.Equal("Core Clock", Read(overclock, OVERCLOCK_CONTROL_TYPE.Graphic).First().Title);
            Assert.Contains(Read(overclock, OVERCLOCK_CONTROL_TYPE.Frequency), i => i.ApplicationId == 9 && i.CurrentValue == 1600);

            // The core voltage goes through the processor's overclocking mailbox (1/1024 V).
            bool reboot;
            // At 1/1024 V per step, 1250 is about 1.221 V.
            List<SaveTunningConfigData> vcore = Read(overclock, OVERCLOCK_CONTROL_TYPE.Voltage).Where(i => i.ApplicationId == 0x1100).Select(i => Save(i, 1250)).ToList();
            overclock.SetData(OVERCLOCK_CONTROL_TYPE.Voltage, ref vcore, out reboot);
            Assert.Equal(1250u, Read(overclock, OVERCLOCK_CONTROL_TYPE.Voltage).Single(i => i.ApplicationId == 0x1100).CurrentValue);
            // A negative core offset reads back as itself, not as the top of the range.
            List<SaveTunningConfigData> offset = Read(overclock, OVERCLOCK_CONTROL_TYPE.Voltage).Where(i => i.ApplicationId == 0x1101).Select(i => Save(i, unchecked((uint)-10))).ToList();
            // unchecked((uint)-10) is 0xFFFFFFF6, the two's-complement form of -10, so the
            // assertion below casts CurrentValue back to int to compare it.
            overclock.SetData(OVERCLOCK_CONTROL_TYPE.Voltage, ref offset, out reboot);
            Assert.Equal(-10, (int)Read(overclock, OVERCLOCK_CONTROL_TYPE.Voltage).Single(i => i.ApplicationId == 0x1101).CurrentValue);
            // The core voltage and its offset stay editable, whatever the offset.
            Assert.All(Read(overclock, OVERCLOCK_CONTROL_TYPE.Voltage).Where(i => i.ApplicationId == 0x1100 || i.ApplicationId == 0x1101), i => Assert.True(i.IsEditable));
            // The same list is edited in place and applied again, so the core voltage is left at
            // 1229 rather than the 1250 tested above.
            vcore[0].CurrentValue = 1229;
            overclock.SetData(OVERCLOCK_CONTROL_TYPE.Voltage, ref vcore, out reboot);

            // Take(1) changes only the first graphics item, the one titled Core Clock above.
            List<SaveTunningConfigData> graphic = Read(overclock, OVERCLOCK_CONTROL_TYPE.Graphic).Take(1).Select(i => Save(i, 1000)).ToList();
            overclock.SetData(OVERCLOCK_CONTROL_TYPE.Graphic, ref graphic, out reboot);
            Assert.Equal(1000u, Read(overclock, OVERCLOCK_CONTROL_TYPE.Graphic).First().CurrentValue);

            List<SaveTunningConfigData> frequency = Read(overclock, OVERCLOCK_CONTROL_TYPE.Frequency).Where(i => i.ApplicationId == 9).Select(i => Save(i, 1333)).ToList();
            overclock.SetData(OVERCLOCK_CONTROL_TYPE.Frequency, ref frequency, out reboot);
            // SetData reports through reboot that the frequency change needs a restart, yet the
            // read-back below already shows 1333.
            Assert.True(reboot);
            Assert.Contains(Read(overclock, OVERCLOCK_CONTROL_TYPE.Frequency), i => i.ApplicationId == 9 && i.CurrentValue == 1333);
            // 1600 is the frequency asserted at the start of this test.
            frequency[0].CurrentValue = 1600;
            overclock.SetData(OVERCLOCK_CONTROL_TYPE.Frequency, ref frequency, out reboot);
        }

        [Fact]
        public void ProcessorRatioRangeRunsFromTheMinimumOperatingRatioToTheModeMaximum()
        {
            uint ratio = 0;
            CpuRatioRange range = new CpuRatioRange();
            new OverclockControl().GetProcessorRatio(ref ratio, ref range);
            // Joining the current ratio and both range ends into one string makes a failure show
            // all three numbers together.
            Assert.Equal("35 8..64", ratio + " " + range.RatioMin + ".." + range.RatioMax);
        }

        [Fact]
        public void TurboRatioLimitsOfEveryActiveCoreCountAreWritten()
        {
            // 0x1AD holds one ratio byte per active-core count, the lowest byte for one active
            // core; 0x199 is IA32_PERF_CTL.
            const uint MSR_TURBO_RATIO_LIMIT = 0x1AD, MSR_IA32_PERF_CTL = 0x199;
            ulong formerLimits, formerControl, limits = 0x2122232425262727;
            // The former values are kept so that both MSRs can be written back at the end.
            Interop.gbtlib.NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out formerLimits);
            Interop.gbtlib.NativeYccMethods.ReadMSR(MSR_IA32_PERF_CTL, out formerControl);
            // From the lowest byte up, these limits are 0x27 (39) for one and two active cores,
            // then 0x26 down to 0x21 (33) for eight.
            Interop.gbtlib.NativeYccMethods.WriteMSR(MSR_TURBO_RATIO_LIMIT, ref limits);
            OverclockControl overclock = new OverclockControl();

            // One ratio sets the limits for one to four active cores and keeps those for five to eight.
            bool reboot;
            // Ratio 0x28 (40) should replace the low four bytes and leave 0x21 to 0x24 in the high
            // four, giving 0x2122232428282828.
            overclock.SetProcessorRatio(0x28, out reboot);
            Interop.gbtlib.NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out limits);
            Assert.Equal(0x2122232428282828UL, limits);

            // A list of eight limits, one per active core count, sets all eight.
            List<SaveTunningConfigData> cores = Enumerable.Range(0, 8).Select(i => new SaveTunningConfigData { ApplicationId = i + 3, Type = TunningConfigDataType.OC_Cores, CurrentValue = (uint)(0x2B - i), IsEditable = true }).ToList();
            // ApplicationIds 3 to 10 carry 0x2B down to 0x24; the expected 0x2425262728292A2B puts
            // id 3's 0x2B in the lowest byte (one active core) and id 10's 0x24 in the highest
            // (eight).
            overclock.SetData(OVERCLOCK_CONTROL_TYPE.Cores, ref cores, out reboot);
            Interop.gbtlib.NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out limits);
            Assert.Equal(0x2425262728292A2BUL, limits);

            // The list switched the live-ratio word to per-core mode: the board's settings come back.
            ulong mapped = Interop.gbtlib.NativeYccMethods.MapMemEx(0xFED15990, 1);
            // MapMemEx rounds the length of 1 up to one 8-byte word; the 35 written here reaches
            // the simulated memory only when UnMapMemEx copies the buffer back and frees it.
            System.Runtime.InteropServices.Marshal.WriteInt32(new IntPtr((long)mapped), 35);
            Interop.gbtlib.NativeYccMethods.UnMapMemEx(mapped);
            // Puts back the MSR values saved before the test changed them.
            Interop.gbtlib.NativeYccMethods.WriteMSR(MSR_TURBO_RATIO_LIMIT, ref formerLimits);
            Interop.gbtlib.NativeYccMethods.WriteMSR(MSR_IA32_PERF_CTL, ref formerControl);
        }

        [Fact]
        public void OverclockProfilesAreWrittenReadAndApplied()
        {
            OverclockControl overclock = new OverclockControl();
            // The profiles are recreated first; reading profile 2 below must then give graphics
            // items.
            overclock.RecreateProfiles();
            List<TunningConfigData> cores = new List<TunningConfigData>(), frequency = new List<TunningConfigData>(), graphic = new List<TunningConfigData>(), voltage = new List<TunningConfigData>();
            overclock.ReadDataFromProfile(2, ref cores, ref frequency, ref graphic, ref voltage);
            Assert.NotEmpty(graphic);

            List<SaveTunningConfigData> savedCores = cores.Select(i => Save(i, i.CurrentValue)).ToList();
            List<SaveTunningConfigData> savedFrequency = frequency.Select(i => Save(i, i.CurrentValue)).ToList();
            List<SaveTunningConfigData> savedGraphic = graphic.Select(i => Save(i, 950)).ToList();
            List<SaveTunningConfigData> savedVoltage = voltage.Select(i => Save(i, i.CurrentValue)).ToList();
            string filePath;
            // Profile 2 is written with the graphics items set to 950 and every other item kept at
            // the value it had; the file it lands in is named ocProfile2.xml.
            overclock.WriteDataToProfile(2, ref savedCores, ref savedFrequency, ref savedGraphic, ref savedVoltage, out filePath);
            Assert.EndsWith("ocProfile2.xml", filePath);

            bool reboot;
            // Applying profile 2 should make it the current profile and set the graphics clock to
            // 950.
            overclock.SetDataFromProfile(2, out reboot);
            int profileIndex;
            overclock.GetCurrentProfileIndex(out profileIndex);
            Assert.Equal(2, profileIndex);
            Assert.Equal(950u, Read(overclock, OVERCLOCK_CONTROL_TYPE.Graphic).First().CurrentValue);

            overclock.DeleteProfiles();
            // After DeleteProfiles, reading profile 2 throws FileNotFoundException, so the profile
            // file itself is gone rather than emptied.
            Assert.Throws<System.IO.FileNotFoundException>(() => overclock.ReadDataFromProfile(2, ref cores, ref frequency, ref graphic, ref voltage));
            // Profile 3 is created, renewed and examined in this order before it is read back with
            // core items.
            overclock.CreateNewProfile(3);
            overclock.RenewProfile(3);
            overclock.ExamineProfiles();
            overclock.ReadDataFromProfile(3, ref cores, ref frequency, ref graphic, ref voltage);
            Assert.NotEmpty(cores);
        }

        [Fact]
        public void HardwareChangesAreFoundAgainstTheRecordedValues()
        {
            OverclockControl overclock = new OverclockControl();
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(@"SOFTWARE\NORRANO\EasyTune"))
            {
                // The baseline is written under the 32-bit view of HKLM: signature and model as
                // the simulated board reports them, but BIOS F6, so only the BIOS check finds a
                // difference.
                key.SetValue("ProcessorSignature", 0x306C3, RegistryValueKind.DWord);
                key.SetValue("MotherboardModel", "SIM-Z87");
                key.SetValue("MotherboardBiosVersion", "F6");
            }
            Assert.False(overclock.IsModelDifferent());
            Assert.True(overclock.IsBiosDifferent());
            // Clearing the auto-tuning status makes it read back as 0.
            overclock.Clear_AutoTuning_Status();
            Assert.Equal(0u, overclock.Get_AutoTuning_Status());
        }

        [Fact]
        public void TheBaselineRecordedByOneProcessIsThereForTheNext()
        {
            // Passing false makes the delete silent when the key is absent; with the key gone, the
            // values checked below can only come from the child process.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                hklm.DeleteSubKeyTree(@"SOFTWARE\NORRANO\EasyTune", false);
            // Examples.exe is run from the test output folder under mono, with the argument
            // overclock.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Examples.exe") + "\" overclock");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe; the wait is capped at 120 seconds.
                process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000));
                Assert.Equal(0, process.ExitCode);
            }

            // 003 records the baseline, 009 the processor's name, in the same key.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\NORRANO\EasyTune"))
            {
                // The signature was stored as a DWORD, so GetValue returns a boxed int that
                // compares equal to 0x306C3.
                Assert.Equal(0x306C3, key.GetValue("ProcessorSignature"));
                Assert.Equal("Haswell", key.GetValue("CPU_NAME"));
            }
        }

        [Fact]
        public void MemoryVoltageRisesWithABaseClockChange()
        {
            OverclockControl overclock = new OverclockControl();
            List<SaveTunningConfigData> frequency = Read(overclock, OVERCLOCK_CONTROL_TYPE.Frequency).Select(i => Save(i, i.CurrentValue)).ToList();
            // Saving the frequencies exactly as read, with no change, must not call for a higher
            // DDR voltage.
            Assert.False(overclock.IsRequireIncreaseDdrVoltage(ref frequency));

            List<SaveTunningConfigData> voltage = new List<SaveTunningConfigData> { new SaveTunningConfigData { ApplicationId = 15, Type = TunningConfigDataType.OC_Voltage, CurrentValue = 150000, IsEditable = true } };
            List<SaveTunningConfigData> cores = new List<SaveTunningConfigData>(), graphic = new List<SaveTunningConfigData>();
            List<SaveTunningConfigData> raisedClock = new List<SaveTunningConfigData> { new SaveTunningConfigData { ApplicationId = 1, Type = TunningConfigDataType.OC_Frequency, CurrentValue = 10500, IsEditable = true } };
            // Item 15 starts at 150000 while base-clock item 1 is raised to 10500; AnalyzeConfig
            // edits the voltage list in place, and 160000 is the rise of 10000 expected.
            new OverclockRegulatorIntelHaswell().AnalyzeConfig(ref voltage, ref cores, ref raisedClock, ref graphic);
            Assert.Equal(160000u, voltage[0].CurrentValue);
        }

        [Fact]
        public void PowerAndVoltageItemsComeFromTheVoltageTable()
        {
            VoltageControl voltages = new VoltageControl();
            List<TunningConfigData> items = new List<TunningConfigData>();
            voltages.GetData(POWER_CONTROL_TYPE.Voltage, ref items);
            TunningConfigData vcore = items.First(i => i.ApplicationId == 5);
            Assert.Equal("V", vcore.Unit);
            // On the power side, item 15 is read-only, while the core voltage, item 5, is given in
            // volts.
            Assert.False(items.First(i => i.ApplicationId == 15).IsEditable);

            List<SaveTunningConfigData> save = new List<SaveTunningConfigData> { Save(vcore, 1250) };
            voltages.SetData(POWER_CONTROL_TYPE.Voltage, ref save);
            List<TunningConfigData> written = new List<TunningConfigData>();
            voltages.GetData(POWER_CONTROL_TYPE.Voltage, ref written);
            Assert.Equal(1250u, written.First(i => i.ApplicationId == 5).CurrentValue);
            // The list is reused to leave the core voltage at 1200 after the check.
            save[0].CurrentValue = 1200;
            voltages.SetData(POWER_CONTROL_TYPE.Voltage, ref save);
        }

        [Fact]
        public void MemoryTimingsAreRead()
        {
            List<MemoryTimingConfigData> timings = new List<MemoryTimingConfigData>();
            new MemoryTimingControl().GetMemoryTiming(ref timings);
            // The simulated modules report a CAS latency (tCL) of 9.
            Assert.Contains(timings, t => t.Register == MemoryRegister.tCL && t.CurrentValue == 9);

            // Each timing is written to the field it is read from, and leaves the others alone.
            List<MemoryTimingConfigData> changed = timings.Where(t => t.Register == MemoryRegister.tWTR || t.Register == MemoryRegister.tFAW).ToList();
            // Each changed timing goes up by one; the expected 6 and 21 below mean tWTR and tFAW
            // read 5 and 20 before.
            changed.ForEach(t => t.CurrentValue += 1);
            new MemoryTimingControl().SetMemoryTiming(ref changed);
            List<MemoryTimingConfigData> after = new List<MemoryTimingConfigData>();
            new MemoryTimingControl().GetMemoryTiming(ref after);
            // Looks up the single timing of a register in the read-back list.
            Func<MemoryRegister, int> value = r => after.Single(t => t.Register == r).CurrentValue;
            // tWR is not in the changed list; its 10 shows that writing tWTR and tFAW left the
            // field next to them alone.
            Assert.Equal(new[] { 6, 21, 10 }, new[] { value(MemoryRegister.tWTR), value(MemoryRegister.tFAW), value(MemoryRegister.tWR) });
            // Each timing is lowered by one again and written back.
            changed.ForEach(t => t.CurrentValue -= 1);
            new MemoryTimingControl().SetMemoryTiming(ref changed);
        }

        [Fact]
        public void SystemInformationDescribesProcessorMemoryAndBoard()
        {
            SystemInfoControl info = new SystemInfoControl();
            ProcessorInfo processor = new ProcessorInfo();
            info.GetProcessorInfo(ref processor);
            // The name, core count and L3 size are those of the simulated processor.
            Assert.Equal("Simulated Quad-Core Processor @ 3.50GHz", processor.Name);
            Assert.Equal("4", processor.CoreCount);
            Assert.Equal("8192 KB", processor.L3Cache);

            string cpu, bclk, ratio;
            info.GetProcessorCurrentFrequency(out cpu, out bclk, out ratio);
            // The processor frequency is a string with two decimals and its unit.
            Assert.Equal("3500.00 MHz", cpu);
            MemoryInfoCollection modules = new MemoryInfoCollection();
            info.GetMemoryInfos(ref modules);
            // The two modules come back in order, 4096 MB then 8192 MB, each capacity with its
            // unit.
            Assert.Equal("4096 MB 8192 MB", string.Join(" ", modules.Select(m => m.Capacity)));
            int xmpMode = 0, speed = 0;
            info.GetXMPInfos(ref xmpMode, ref speed);
            // The board reports XMP mode 1.
            Assert.Equal(1, xmpMode);
            MotherboardInfo board = new MotherboardInfo();
            info.GetMotherboardInfo(ref board);
            Assert.Equal("SIM-Z87", board.Model);
        }

        [Fact]
        public void QuickBoostBaseClockPresetsDependOnTheProcessor()
        {
            // Haswell gets a K3 base-clock preset of 100, while building the presets for
            // IvyBridgeE throws NotSupportedException.
            Assert.Equal(100, new QuickBoostIntelBclk(IntelCodeName.Haswell).FrequencyK3);
            Assert.Throws<NotSupportedException>(() => new QuickBoostIntelBclk(IntelCodeName.IvyBridgeE));
        }
    }
}
