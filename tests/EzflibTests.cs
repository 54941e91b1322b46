/*
 * Drives ezflib's wrappers over the simulated machine's firmware tables. It covers setup items,
 * hardware-monitor records, voltage items, the SmiData.tb file, the BDR board block, language-pack
 * titles and the smart-fan group number. Each test runs in its own WorkingFolder. This matters
 * because the wrappers pick up SmiData.tb and Language packs relative to the current directory, so
 * a file written there changes what later wrappers in the same test see.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ezflib;
using Xunit;

namespace Norrano.Tests
{
    /// <summary>
    /// The firmware tables of the default simulated machine through ezflib's wrappers.
    /// </summary>
    public class EzflibTests : IDisposable
    {
        private readonly WorkingFolder m_folder = new WorkingFolder();

        public void Dispose()
        {
            m_folder.Dispose();
        }

        private static void WriteLanguagePack(string fileName, params string[] entries)
        {
            // Packs are looked up under Language/eng relative to the current directory, so they
            // stay inside the test folder.
            string folder = Path.Combine("Language", "eng");
            Directory.CreateDirectory(folder);
            // The file name is prefixed by OS bitness. For example, EasySetup32.xml becomes
            // x64EasySetup32.xml on a 64-bit system.
            string prefix = Environment.Is64BitOperatingSystem ? "x64" : "x86";
            // All entries are concatenated inside one DeviceStrings root element.
            File.WriteAllText(Path.Combine(folder, prefix + fileName), "<DeviceStrings>" + string.Concat(entries) + "</DeviceStrings>");
        }

        [Fact]
        public void SetupItemIsReadAndWrittenBack()
        {
            EasySetupComWrapper setup = new EasySetupComWrapper();
            List<EasySetupDeviceDescription> items = new List<EasySetupDeviceDescription>();
            setup.GetCurrentValue(ref items);

            // There are four setup items with these application ids, in this order, so items[2] is
            // id 9.
            Assert.Equal(new byte[] { 1, 2, 9, 10 }, items.Select(i => i.Attribute.cApplicationId));
            Assert.Equal("MHz", items[0].SpecialString);
            Assert.Equal("0=Auto,1333=1333,1600=1600,", items[2].UnitString);
            Assert.Equal(800UL, items[2].ValueRanges[0].BaseValue);

            // A new wrapper reads the value back, so the check goes through the firmware data
            // rather than the list already held.
            setup.SetCurrentValue(1, 40);
            EasySetupDeviceDescription ratio = new EasySetupDeviceDescription();
            new EasySetupComWrapper().GetCurrentValue(1, ref ratio);
            Assert.Equal(40UL, ratio.CurrentValue);
            Assert.True(ratio.Attribute.bModified);

            // The list overload writes the same way: 35 replaces the 40 written above.
            setup.SetCurrentValue(new List<EasyCurrentValue> { new EasyCurrentValue { DeviceIndex = 1, CurrentValue = 35 } });
            new EasySetupComWrapper().GetCurrentValue(1, ref ratio);
            Assert.Equal(35UL, ratio.CurrentValue);
        }

        [Fact]
        public void SensorRecordsOfTheHardwareMonitorAreListed()
        {
            EasyHealthComWrapper health = new EasyHealthComWrapper();
            List<EasyHealthDeviceDescription> readings = new List<EasyHealthDeviceDescription>();
            health.GetCurrentValue(ref readings);

            Assert.True(health.Supported);
            // Five records in this order, so readings[1] has uuid 9.
            Assert.Equal(new ushort[] { 1, 9, 16, 20, 21 }, readings.Select(r => r.DeviceUUID));
            EasyHealthDeviceDescription cpuTemperature = readings[1];
            Assert.Equal((byte)EASY_HEALTH_DEVICE_TYPE.Thermal, cpuTemperature.Attribute.Classification);
            // The raw value 450 with resolution 10 divides to 45, the temperature the scaled
            // snapshots in the other tests report.
            Assert.Equal(450u, cpuTemperature.CurrentValue);
            Assert.Equal(10u, cpuTemperature.Resolution);
        }

        [Fact]
        public void VoltageItemIsReadAndWritten()
        {
            EasyVoltageComWrapper voltage = new EasyVoltageComWrapper();
            List<EasyVoltageDeviceDescription> items = new List<EasyVoltageDeviceDescription>();
            voltage.GetCurrentValue(ref items);

            Assert.Equal(2, items.Count);
            Assert.Equal("V", items[0].UnitString);
            // The second voltage item is display-only.
            Assert.True(items[1].Attribute.bShowOnly);

            // The list overload sets 1250 on device 0. The single-item call at the end writes
            // 1200, which nothing reads back.
            voltage.SetCurrentValue(new List<EasyCurrentValue> { new EasyCurrentValue { DeviceIndex = 0, CurrentValue = 1250 } });
            EasyVoltageDeviceDescription vcore = new EasyVoltageDeviceDescription();
            voltage.GetCurrentValue(0, ref vcore);
            Assert.Equal(1250UL, vcore.CurrentValue);
            voltage.SetCurrentValue(0, 1200);
        }

        [Fact]
        public void SmiDataFileIsWrittenAndThenServesTheHeaders()
        {
            EasyTableComWrapper table = new EasyTableComWrapper();
            // A fresh folder has no SmiData.tb until UpdateFile writes one.
            Assert.False(table.FileExists);

            table.UpdateFile();

            Assert.True(table.FileExists);
            Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "SmiData.tb"), table.FilePath);
            // The written file carries the Signature element of the $SMTFAN$ table.
            Assert.Contains("<Signature>$SMTFAN$</Signature>", File.ReadAllText(table.FilePath));
            // No Language folder exists in this test, so language packs are unsupported.
            Assert.False(table.IsLanguagePackSupported());
            // A DeviceCount of 4 agrees with the four setup items listed in the setup test.
            Assert.Equal(4u, new EasySetupComWrapper().DeviceCount);
        }

        [Fact]
        public void EmptySmiDataFileMakesTheWrappersFail()
        {
            // An SmiData.tb with an empty root in the current directory is used in place of the
            // firmware data, and the setup wrapper's constructor then throws ArgumentException.
            File.WriteAllText("SmiData.tb", "<ArrayOfSmiData />");

            Assert.Throws<ArgumentException>(() => new EasySetupComWrapper());
        }

        [Fact]
        public void BoardModelAndBiosVersionComeFromTheBdrBlock()
        {
            string model, biosVersion;
            new BdrStructure().GetMotherboardInfo(out model, out biosVersion);

            Assert.Equal("SIM-Z87", model);
            Assert.Equal("F7", biosVersion);
        }

        [Fact]
        public void TitlesComeFromTheLanguagePackOrAreTheNumber()
        {
            string title;
            // Without a language pack, the title for index 2 is empty.
            new EasySetupComWrapper().GetTitle(2, out title);
            Assert.Equal(string.Empty, title);

            // The pack defines a title for index 2 only.
            WriteLanguagePack("EasySetup32.xml", "<DeviceString Index=\"2\" Name=\"CPU Clock Ratio\" />");
            EasySetupComWrapper setup = new EasySetupComWrapper();

            Assert.True(setup.LanguagePackSupported);
            Assert.True(new EasyTableComWrapper().IsLanguagePackSupported());
            setup.GetTitle(2, out title);
            Assert.Equal("CPU Clock Ratio", title);
            // An index missing from the pack gets its own number as its title.
            setup.GetTitle(9, out title);
            Assert.Equal("9", title);
            // The health wrapper also falls back to the number, since the pack written here is the
            // setup one.
            new EasyHealthComWrapper(false).GetTitle(9, out title);
            Assert.Equal("9", title);
        }

        [Fact]
        public void FanGroupNumberComesFromTheSmartFanTable()
        {
            uint groupNumber;
            new EasySmartFanComWrapper().GetGroupNumber(out groupNumber);

            Assert.Equal(0xA001u, groupNumber);
        }
    }
}
