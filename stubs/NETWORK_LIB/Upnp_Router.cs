// Stand-in for the UPnP router: finding it maps Ext_Port to this machine's first address in the
// port maps that NAT keeps. It has no outside address, so Ext_IP stays empty.
namespace NETWORK_LIB
{
    public class Upnp_Router
    {
        public string Ext_Port = "";
        public string L_IP = "";
        public string Ext_IP = "";

        public bool Ini_Finder()
        {
            NAT nat = new NAT();
            if (nat.Local_IP_array.Count == 0)
            {
                return false;
            }
            L_IP = nat.Local_IP_array[0];
            nat.Set_Route_Port_map(int.Parse(Ext_Port), "TCP", int.Parse(Ext_Port), L_IP, true, "UPNP " + L_IP + ":" + Ext_Port);
            return true;
        }
    }
}
