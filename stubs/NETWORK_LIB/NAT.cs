// Stand-in for the firewall and router commands of the home-cloud server: the firewall rules and
// the router's port maps are kept in this process as they are given; nothing reaches the real
// firewall, the router or the registration service. The local addresses and the owner list are
// read from this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace NETWORK_LIB
{
    public class NAT
    {
        /// <summary>Firewall rules: "PRO path", "TCP port", "UDP port".</summary>
        internal static readonly List<string> Firewall_Rules = new List<string>();
        /// <summary>Router port maps: "protocol ext ip:port enabled description".</summary>
        internal static readonly List<string> Port_Maps = new List<string>();

        public string L_Web_port = "";

        /// <summary>This machine's IPv4 addresses.</summary>
        public List<string> Local_IP_array = Dns.GetHostAddresses(Dns.GetHostName())
            .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
            .Select(a => a.ToString()).Distinct().ToList();

        /// <summary>The registration service is not rebuilt: nothing is sent.</summary>
        public void Send_Reg_message()
        {
        }

        /// <summary>The multi-string value Key_name under the HOMECLOUD key (32-bit view), or none.</summary>
        public string[] Get_OEM_Key(string Key_name)
        {
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .OpenSubKey(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOMECLOUD");
            string[] values = key == null ? null : key.GetValue(Key_name) as string[];
            return values ?? new string[0];
        }

        public void Delete_Firewall_Pro()
        {
            lock (Firewall_Rules) Firewall_Rules.RemoveAll(r => r.StartsWith("PRO "));
        }

        public void Set_Firewall_Pro(string Pro_name)
        {
            Add_Rule("PRO " + Pro_name);
        }

        public void Delete_Firewall(int port)
        {
            lock (Firewall_Rules) Firewall_Rules.RemoveAll(r => r == "TCP " + port || r == "UDP " + port);
        }

        public void Set_Firewall(int port)
        {
            Add_Rule("TCP " + port);
        }

        public void Set_Firewall_UDP(int port)
        {
            Add_Rule("UDP " + port);
        }

        public void Delete_All_Map()
        {
            lock (Port_Maps) Port_Maps.Clear();
        }

        public void Set_Route_Port_map(int Ext_port, string Protocol, int Int_port, string Int_IP, bool Enabled, string Description)
        {
            lock (Port_Maps) Port_Maps.Add(Protocol + " " + Ext_port + " " + Int_IP + ":" + Int_port + " " + Enabled + " " + Description);
        }

        /// <summary>The port maps that hold Filter ("" gives all).</summary>
        public List<string> Get_Route_Port_map(string Filter)
        {
            lock (Port_Maps) return Port_Maps.Where(m => m.Contains(Filter)).ToList();
        }

        private static void Add_Rule(string rule)
        {
            lock (Firewall_Rules) Firewall_Rules.Add(rule);
        }
    }
}
