/*
 * Drives the quick boost, overclock and tuning classes in-process and reads their effects back
 * through the classes themselves, the registry and a model-specific register. xUnit builds a new
 * instance for each test, so every test runs in its own WorkingFolder, which Dispose leaves and
 * deletes. RecordedLevel reads the stored quick boost level and is shared by the first two tests.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using bralezo;
using bralezo.QuickBoost;
using Xunit;

namespace Norrano.Tests
{
    /// <summary>
    /// Quick boost (part 003), the quick-boost overclock mode of part 002 and the tuning of part
    /// 010 on the simulated Haswell board.
    /// </summary>
    public class QuickBoostTuneTests : IDisposable
    {
        private readonly WorkingFolder m_folder = new WorkingFolder();

        public void Dispose()
        {
            m_folder.Dispose();
        }

        /// <summary>
        /// The value is read from the 32-bit registry view. If the EasyTune key is missing,
        /// OpenSubKey returns null and the call throws instead of returning a level.
        /// </summary>
        private static uint RecordedLevel()
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\NORRANO\EasyTune"))
                return Convert.ToUInt32(key.GetValue("QBCurrentLevel"));
        }

        [Fact]
        public void QuickBoostLevelIsRecordedAppliedAndEstimated()
        {
            OverclockControl overclock = new OverclockControl();
            QuickBoostControl quickBoost = new QuickBoostControl(overclock);
            Assert.True(quickBoost.IsSupported);

            // SetLevel is checked through CurrentLevel, while SetLevel_RealTime is checked through
            // the registry, so each call is seen from a different side.
            quickBoost.SetLevel(QuickBoostLevels.Level3);
            Assert.Equal(QuickBoostLevels.Level3, quickBoost.CurrentLevel);
            quickBoost.SetLevel_RealTime(QuickBoostLevels.Level5);
            Assert.Equal(5u, RecordedLevel());

            RegQuickBoost registry = new RegQuickBoost(overclock);
            Assert.True(registry.IsEnableQuickBoost());
            string frequency;
            registry.GetFrequency(QuickBoostLevels.Level5, out frequency);
            Assert.EndsWith(" GHz", frequency);
            // Setting Off must also clear the flag that RegQuickBoost reports as enabled.
            quickBoost.SetLevel(QuickBoostLevels.Off);
            Assert.False(registry.IsEnableQuickBoost());
        }

        [Fact]
        public void QuickBoostIsSetToItsOverclockMode()
        {
            // Nothing sets a level beforehand, so Level4 in the registry can only come from
            // ini_OC.
            new ET_LIB.OC_Cls().ini_OC();

            Assert.Equal((uint)QuickBoostLevels.Level4, RecordedLevel());
        }

        [Fact]
        public void TuningToolAnswersThroughItsExitCode()
        {
            // The tool is started by name: Mono finds it on the PATH.
            Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            HW_OBJ.Tune tune = new HW_OBJ.Tune();
            // Both numbers come back from the tool's exit code, as the test name says.
            Assert.Equal(100, tune.Get_FSB());
            Assert.Equal(0, tune.Set_FSB(105));
        }

        [Fact]
        public void TablesLevelsBaseClockAndRatioThroughNewTune()
        {
            HW_OBJ.New_Tune tune = new HW_OBJ.New_Tune();
            // The relative name resolves in this test's fresh folder, so the file must have been
            // created by the New_Tune constructor.
            Assert.True(File.Exists("SmiData.tb"));

            // Three blank entries are filled in through ref; only entries 1 and 2 are checked.
            HWmonitorObj.Fre_Class[] table = Enumerable.Range(0, 3).Select(i => new HWmonitorObj.Fre_Class()).ToArray();
            Assert.True(tune.Set_Fre_Table_EFI(ref table));
            Assert.Equal("System DRAM", table[1].Fre_Name);
            Assert.Equal(1600, table[1].Current_Value);
            Assert.Equal("CPU Ratio", table[2].Fre_Name);
            Assert.Equal(35, table[2].Current_Value);

            tune.Set_QBLV(2);
            Assert.Equal(2, tune.Return_QBLV());
            tune.Set_Ratio(37);
            ulong turboRatioLimit;
            Interop.gbtlib.NativeYccMethods.ReadMSR(0x1AD, out turboRatioLimit);
            // Only the low byte is compared; for example, a register value of 0x25 masks to 37.
            Assert.Equal(37u, (uint)(turboRatioLimit & 0xFF));
        }
    }
}
