// Stand-in for the Wi-Fi hosted-network library that SWAP_Control.UserControl1 calls: the network
// adapters, the hosted network's settings and whether it runs are the HostedNetwork entry of the
// simulated machine file. Settings that are set are kept for the life of the process; log lines go
// to the trace listeners.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Interop.gbtlib;

namespace VAP
{
    public class WlanManager
    {
        public bool IsHostedNetworkStarted;
    }

    public class VAP_Class
    {
        public string SSID = "";
        public string PWD = "";
        public string Pub_NIC_Name = "";
        public string Pri_NIC_Name = "";
        public WlanManager wlanmanager = new WlanManager();

        private XElement m_network;

        /// <summary>False when the machine has no hosted-network service.</summary>
        public bool Ini_Control()
        {
            m_network = Machine.Root.Element("HostedNetwork");
            if (m_network == null)
            {
                return false;
            }
            SSID = (string)m_network.Attribute("ssid") ?? "";
            PWD = (string)m_network.Attribute("key") ?? "";
            Pub_NIC_Name = (string)m_network.Attribute("publicAdapter") ?? "";
            Pri_NIC_Name = (string)m_network.Attribute("hotspotAdapter") ?? "";
            wlanmanager.IsHostedNetworkStarted = (string)m_network.Attribute("started") == "true";
            return true;
        }

        /// <summary>Every adapter, to share its connection.</summary>
        public List<string> Get_Public_NIs_Name()
        {
            return m_network.Elements("Adapter").Select(a => (string)a.Attribute("name")).ToList();
        }

        /// <summary>The adapters that can host the network.</summary>
        public List<string> Get_Pri_NIs_Name_For_Sel()
        {
            return m_network.Elements("Adapter").Where(a => (string)a.Attribute("hostedNetwork") == "true")
                .Select(a => (string)a.Attribute("name")).ToList();
        }

        public void Set_SWAP_Info()
        {
            m_network.SetAttributeValue("ssid", SSID);
            m_network.SetAttributeValue("key", PWD);
            m_network.SetAttributeValue("publicAdapter", Pub_NIC_Name);
            m_network.SetAttributeValue("hotspotAdapter", Pri_NIC_Name);
        }

        public void Write_to_Log(string Msg)
        {
            Trace.WriteLine(Msg, "VAP");
        }
    }
}
