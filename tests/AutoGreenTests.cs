/*
 * Exercises the AutoGreen settings kept under HKLM in the 32-bit registry view, the stored logon
 * credentials, the per-user device record, Bluetooth discovery and pairing against the simulated
 * radio, and the control-panel status flags. The facts share one registry tree and one in-process
 * machine file, so state they leave behind, such as the second device paired, lasts for the rest
 * of the run. xUnit runs the facts of one class one after another, but not in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Norrano.AutoGreen;
using Xunit;

namespace Norrano.Tests
{
    /// <summary>
    /// Part 008's settings, credentials, device records and Bluetooth on the simulated radio.
    /// </summary>
    public class AutoGreenTests
    {
        private const string REG_ROOT = @"SOFTWARE\Norrano\AppCenter\ApInfo\CloudStation\AutoGreen";

        /// <summary>
        /// Opens the key read-only and gives null when the tree is absent.
        /// </summary>
        private static RegistryKey Root()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(REG_ROOT);
        }

        [Fact]
        public void SettingsStartWithDefaultsAndAreReadAndWritten()
        {
            // Clears the whole tree so the reads below see defaults; false keeps a missing tree
            // from throwing.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                key.DeleteSubKeyTree(REG_ROOT, false);
            AutoGreenConfig config = new AutoGreenConfig();
            uint scanTime = 0;
            config.ReadDeviceScanTime(ref scanTime);
            // With nothing stored, the scan time reads as 2.
            Assert.Equal(2u, scanTime);
            Assert.True(config.IsEnableRequirePasswordOnWakeup());

            config.WriteDeviceScanTime(1);
            config.ReadDeviceScanTime(ref scanTime);
            // The write of 1 does not stick: the read still gives 2, while 6 is accepted below.
            Assert.Equal(2u, scanTime);
            config.WriteDeviceScanTime(6);
            config.ReadDeviceScanTime(ref scanTime);
            Assert.Equal(6u, scanTime);

            config.EnableRunAfterUserLogon(true);
            Assert.True(config.IsEnableRunAfterUserLogon());
            // This opens RunOnce through the default registry view, unlike Root(); enabling must
            // add an AutoGreen value ending in RunOnceTask.exe, and disabling must remove it.
            using (RegistryKey runOnce = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce"))
                Assert.EndsWith("RunOnceTask.exe", (string)runOnce.GetValue("AutoGreen"));
            config.EnableRunAfterUserLogon(false);
            using (RegistryKey runOnce = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce"))
                Assert.Null(runOnce.GetValue("AutoGreen"));
        }

        [Fact]
        public void LogonCredentialsAreStoredEncrypted()
        {
            AutoGreenConfig config = new AutoGreenConfig();
            config.WriteLogonConfig("owner", "secret password");

            Assert.True(config.IsLogonConfigExist("owner"));
            string password = string.Empty;
            config.ReadLogonConfig("owner", ref password);
            Assert.Equal("secret password", password);
            // The value under the user's name must not contain the plain password, while
            // ReadLogonConfig above still returns it in full.
            using (RegistryKey key = Root().OpenSubKey("WinLogon"))
                Assert.DoesNotContain("secret", (string)key.GetValue("owner"));
        }

        [Fact]
        public void DeviceNamesAndTheirUsersAreKeptAndDeleted()
        {
            AutoGreenConfig config = new AutoGreenConfig();
            // The record is checked by the current Windows user name, though it is written and
            // deleted by device name and address.
            string userName = Environment.UserName;
            config.WriteBluetoothDeviceInfo("Phone A", "00:11:22:33:44:55");
            Assert.True(config.IsBluetoothDeviceInfoExist(userName));
            string name = string.Empty, address = string.Empty;
            config.ReadBluetoothDeviceInfo(ref name, ref address);
            Assert.Equal("Phone A", name);
            Assert.Equal("00:11:22:33:44:55", address);

            config.DeleteBluetoothDeviceInfo("00:11:22:33:44:55");
            Assert.False(config.IsBluetoothDeviceInfoExist(userName));
        }

        [Fact]
        public void BluetoothDevicesAreFoundAndAuthenticated()
        {
            BluetoothDiscoveryBackgroundWorker discovery = new BluetoothDiscoveryBackgroundWorker();
            ManualResetEvent discovered = new ManualResetEvent(false);
            discovery.DiscoveryCompleted += (sender, e) => discovered.Set();
            // Discovery finishes in the background; the test waits up to ten seconds for
            // DiscoveryCompleted and fails if it never fires.
            discovery.Discovery();
            Assert.True(discovered.WaitOne(10000));
            List<BluetoothDeviceInfo> devices = new List<BluetoothDeviceInfo>();
            discovery.GetRemoteDeviceInfos(ref devices);
            // The names follow the order of the Device entries of the machine file, and the second
            // one starts unpaired.
            Assert.Equal(new[] { "Phone A", "Phone B" }, devices.Select(d => d.Name).ToArray());
            Assert.False(devices[1].Authenticated);

            BluetoothControl radio = new BluetoothControl();
            radio.Init();
            BluetoothAuthenticateBackgroundWorker pairing = new BluetoothAuthenticateBackgroundWorker(radio);
            ManualResetEvent paired = new ManualResetEvent(false);
            RunWorkerCompletedEventArgs result = null;
            pairing.AuthenticateCompleted += (sender, e) => { result = e; paired.Set(); };
            // Pairing sets the second device's paired attribute in the machine file, so it stays
            // paired for later facts.
            pairing.AuthenticateDevice(devices[1]);
            Assert.True(paired.WaitOne(10000));
            Assert.Null(result.Error);
            Assert.True(pairing.Result);

            List<BluetoothDeviceInfo> after = new List<BluetoothDeviceInfo>();
            // The radio searches again before its list is read, and the second device must then
            // show as authenticated.
            radio.SearchRemoteDevice();
            radio.GetDeviceInfos(ref after);
            Assert.True(after[1].Authenticated);
            Assert.True(radio.IsDeviceExist("66:77:88:99:AA:BB"));
        }

        [Fact]
        public void ControlPanelStatusIsKeptAndWatched()
        {
            ControlPanelStatus status = new ControlPanelStatus();
            status.EnableRunningFlag(true);
            Assert.True(status.IsEnableRunningFlag());
            status.EnableRunningFlag(false);
            Assert.False(status.IsEnableRunningFlag());
            Assert.False(status.IsAppRunning());
            string wql;
            status.GetWqlSyntaxForRegisterKeyPath(out wql);
            // The WQL literal doubles each backslash of the key path; the watcher stub turns them
            // back into single ones when it parses KeyPath.
            Assert.Contains(@"CloudStation\\AutoGreen", wql);
        }
    }
}
