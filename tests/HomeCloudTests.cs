/*
 * Starts one home-cloud server as a shared xUnit class fixture and checks what it sets up and
 * serves. This includes the share folder, web port, firewall rules, router port maps, owner file
 * downloads over HTTP, device login and the event log. The fixture clears the stored share folder
 * and web port and binds one owner before constructing HC_CLass. It then waits for the NAT thread,
 * so the rules and maps recorded after start are complete. All tests in the class share that one
 * server and run in sequence, so a test that changes a stored setting puts it back in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using HCLIB;
using Microsoft.Win32;
using NETWORK_LIB;
using Xunit;

namespace Norrano.Tests
{
    /// <summary>
    /// One home-cloud server (part 005) started in a fresh working folder, with no stored share
    /// folder or web port and one bound owner, as after a first install.
    /// </summary>
    public class HomeCloudServer : IDisposable
    {
        public const string HOMECLOUD = @"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOMECLOUD";

        public readonly WorkingFolder Folder = new WorkingFolder();
        public readonly HC_CLass Cloud;
        public readonly List<string> RulesAfterStart;
        public readonly List<string> MapsAfterStart;

        public HomeCloudServer()
        {
            // CreateSubKey opens the key under the 32-bit view, creating it when absent.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(HOMECLOUD))
            {
                // Passing false avoids an exception when the value does not exist.
                key.DeleteValue("SFolder", false);
                key.DeleteValue("Web_Port", false);
                // The owner list is a multi-string holding one device, PHONE1, which the first
                // test relies on for its private folder.
                key.SetValue("Owner", new[] { "PHONE1" }, RegistryValueKind.MultiString);
            }
            Cloud = new HC_CLass();
            // Without this join, the rule and map snapshots below could be taken before the thread
            // finishes.
            Cloud.NAT_Thread.Join();
            // The rules are copied as they stand, so entries added by later tests do not affect
            // the start-up checks.
            RulesAfterStart = new List<string>(NAT.Firewall_Rules);
            MapsAfterStart = Cloud.Network_Obj.Get_Route_Port_map("");
        }

        public string Port
        {
            // The port is read from the registry on every access, with "0" as the default, so a
            // stored change shows at once.
            get { return new MUT().Get_Web_Port(HOMECLOUD, "Web_Port", "0"); }
        }

        public void Dispose()
        {
            Folder.Dispose();
        }
    }

    /// <summary>
    /// Part 005: the server's set-up, its files over HTTP, the device login of part 006, the router
    /// map and the event log.
    /// </summary>
    public class HomeCloudTests : IClassFixture<HomeCloudServer>
    {
        private readonly HomeCloudServer m_server;

        public HomeCloudTests(HomeCloudServer server)
        {
            m_server = server;
        }

        [Fact]
        public void StartSetsUpShareFolderFirewallAndMapAndServesOwnerFiles()
        {
            HC_CLass cloud = m_server.Cloud;
            // Backslashes are turned into '/' before comparing with the test folder path.
            Assert.Equal(Path.Combine(m_server.Folder.Path, "ShareFolder"), cloud.SFolder.Replace('\\', '/'));
            int port = int.Parse(m_server.Port);
            Assert.InRange(port, 8000, 8999);
            string proName = new MUT().Get_Web_Port(HomeCloudServer.HOMECLOUD, "Pro_name", "");
            Assert.False(string.IsNullOrEmpty(proName));

            // Exactly three program rules are expected, in this order, starting with the server's
            // own program name from the registry.
            Assert.Equal(new[] { "PRO " + proName, "PRO ubssrv_oc_only.exe", "PRO grckm.exe" }, m_server.RulesAfterStart.Where(r => r.StartsWith("PRO ")));
            foreach (string rule in new[] { "UDP 1980", "UDP 1900", "TCP 1900", "TCP " + port })
                Assert.Contains(rule, m_server.RulesAfterStart);
            // The first local address must forward the web port to the same port.
            Assert.Contains(m_server.MapsAfterStart, m => m.StartsWith("TCP " + port + " " + cloud.Network_Obj.Local_IP_array[0] + ":" + port));

            Assert.True(Directory.Exists(Path.Combine(cloud.SFolder, "Public")));
            File.WriteAllText(Path.Combine(Path.Combine(cloud.SFolder, "PHONE1"), "photo.txt"), "owner's file");
            // The owner's file is served under /PHONE1/, while a missing file gives a WebException
            // carrying status 404.
            Assert.Equal("owner's file", new WebClient().DownloadString("http://127.0.0.1:" + port + "/PHONE1/photo.txt"));
            WebException missing = Assert.Throws<WebException>(() => new WebClient().DownloadString("http://127.0.0.1:" + port + "/PHONE1/none.txt"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
        }

        [Fact]
        public void LoginOfABoundDeviceCreatesItsPrivateFolder()
        {
            string url = "http://127.0.0.1:" + m_server.Port + "/Login.xml?Type=";
            // A login of type FB from PHONE2 succeeds and creates its folder, while type XX fails
            // and creates none.
            Assert.Contains("Result=\"OK\"", new WebClient().DownloadString(url + "FB&FromDev=PHONE2"));
            Assert.True(Directory.Exists(Path.Combine(m_server.Cloud.SFolder, "PHONE2")));

            Assert.Contains("Result=\"Fail\"", new WebClient().DownloadString(url + "XX&FromDev=PHONE3"));
            Assert.False(Directory.Exists(Path.Combine(m_server.Cloud.SFolder, "PHONE3")));
        }

        [Fact]
        public void RouterMapIsSetPerLocalAddressAndReadBack()
        {
            HC_CLass cloud = m_server.Cloud;
            string port = m_server.Port;
            cloud.Set_MAP();
            cloud.SCAN_ROUTER();
            // After Set_MAP and SCAN_ROUTER, Map_str holds one entry per local address, forwarding
            // the web port to the same port on that address.
            Assert.Equal(cloud.Network_Obj.Local_IP_array.Select(ip => "TCP " + port + " " + ip + ":" + port + " True TCP " + ip + ":" + port), cloud.Map_str);
            Assert.Contains("TCP " + port, NAT.Firewall_Rules);

            // A non-numeric stored port makes Set_MAP throw FormatException. The real port is
            // written back in finally because the server is shared.
            new MUT().Set_Web_Port(HomeCloudServer.HOMECLOUD, "Web_Port", "none");
            try
            {
                Assert.Throws<FormatException>(() => cloud.Set_MAP());
            }
            finally
            {
                new MUT().Set_Web_Port(HomeCloudServer.HOMECLOUD, "Web_Port", port);
            }
        }

        [Fact]
        public void LogIsWrittenAndReadBack()
        {
            HC_CLass cloud = m_server.Cloud;
            // A first read takes in the entries logged so far, so the next read reports only the
            // new message.
            cloud.Get_Event_Log();
            string message = "test entry " + Guid.NewGuid();
            cloud.Write_to_Log(message);

            // Get_Event_Log returns true when it finds the new entry, and false when called again
            // with nothing new logged.
            Assert.True(cloud.Get_Event_Log());
            Assert.Contains(cloud.Event_log_Data, e => e.Eventlog_msg == message);
            Assert.False(cloud.Get_Event_Log());
        }
    }
}
