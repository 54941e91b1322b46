/*
 * Runs mixinit.exe under Mono as a separate process against an edited copy of machine.xml, then
 * checks what it left behind on disk and in the registry. The test first builds the edited machine
 * file and deletes any SMI data file and ThermalConsole registry tree from earlier runs. Only
 * after that does it start the program, pointing it at the copy through an environment variable.
 * It then checks that SmiData.tb carries the setup signature and that the registry holds the board
 * model and a fan count of 2, and removes both files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace Norrano.Tests
{
    /// <summary>
    /// mixinit.exe run as a program, on a copy of the default machine whose board has no known fan
    /// group, so that every step leaves a trace outside the process.
    /// </summary>
    public class MixinitTests
    {
        [Fact]
        public void FirstRunSetUpRefreshesTablesRecordsTheBoardAndSetsUpTachometers()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            XDocument machine = XDocument.Load(Path.Combine(folder, "machine.xml"));
            // Single throws unless exactly one Memory element has this address, so an edited
            // machine.xml fails here rather than silently testing the default board.
            XElement smartFanTable = machine.Root.Elements("Memory").Single(e => (string)e.Attribute("address") == "0x7F002000");
            smartFanTable.Elements("u32").First().Value = "0";
            string machineFile = Path.Combine(Path.GetTempPath(), "norrano-unknown-group.xml");
            machine.Save(machineFile);
            string smiDataFile = Path.Combine(folder, "SmiData.tb");
            // Clearing earlier outputs first means the assertions below can only pass on what this
            // run writes; DeleteSubKeyTree with false does not throw when the key is absent.
            File.Delete(smiDataFile);
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                key.DeleteSubKeyTree(@"SOFTWARE\NORRANO\ThermalConsole", false);

            // The quotes keep a folder path containing spaces as one argument to mono.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "mixinit.exe") + "\"");
            start.UseShellExecute = false;
            start.WorkingDirectory = Path.GetTempPath();
            start.EnvironmentVariables[Interop.gbtlib.Machine.ENV_MACHINE_FILE] = machineFile;
            using (Process process = Process.Start(start))
            {
                // Two minutes at most; if the program hangs, WaitForExit returns false and the
                // test fails.
                Assert.True(process.WaitForExit(120000));
                Assert.Equal(0, process.ExitCode);
            }

            Assert.Contains("<Signature>$EZSETUP</Signature>", File.ReadAllText(smiDataFile));
            File.Delete(smiDataFile);
            File.Delete(machineFile);
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\NORRANO\ThermalConsole"))
            {
                Assert.Equal("SIM-Z87", key.OpenSubKey("Verification").GetValue("MoboModel"));
                Assert.Equal(2, key.GetValue("FanCount"));
            }
        }
    }
}
