/*
 * Runs a small local web service: the constructor reads a share folder path from the 32-bit HKLM
 * registry view, creating the folder if it is missing, and then calls Start_WEB. Start_WEB picks a
 * saved or random web port, starts a background registration thread and a background firewall and
 * UPnP thread, and serves the share folder over HTTP. Status and errors go to the Windows
 * Application event log under one source name, and Get_Event_Log reads those entries back into
 * Event_log_Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NETWORK_LIB;
using System.Diagnostics;
using System.Threading;
using System.IO;
using Microsoft.Win32;



namespace HCLIB
{
    public class HC_CLass
    {
        /// <summary>
        /// Created by Start_WEB and used by both background threads and by SCAN_ROUTER, so those
        /// calls need Start_WEB to have got past its first line.
        /// </summary>
        public NAT Network_Obj;
        public HttpServer Httpserver_Obj;
        public Thread Reg_thread;
        public Thread NAT_Thread;
        public struct Log_Str
        {
            public string Eventlog_msg;
            public string Add_Time;
        }
        public List<Log_Str> Event_log_Data = new List<Log_Str>();
        public string SFolder = "";
        
        public string WEB_Port="";
        public List<string> Map_str = new List<string>();
        
        public HC_CLass()
        {
            // The folder has to be resolved before Start_WEB, because the HTTP server uses SFolder
            // as its root. An empty path, returned after a registry failure, skips creating the
            // directory.
            SFolder = Get_SF_folder();

            if (!string.IsNullOrEmpty(SFolder) && !Directory.Exists(SFolder))
            {
                Directory.CreateDirectory(SFolder);
            }


            Start_WEB();


        }
        public void Start_WEB()
        {
            try
            {
                Network_Obj = new NAT();

                int iPort=0;
                // A missing or non-numeric registry value leaves iPort at 0, so it falls through
                // to a new random port.
                int.TryParse(new MUT().Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOMECLOUD", "Web_Port", "0"),out iPort);
                if (iPort == 0)
                {
                    // The upper bound is exclusive, so the port is in 8000..8999. It is saved so
                    // that Set_MAP2 and later runs read the same value.
                    iPort =new Random().Next(8000,9000);

                    new MUT().Set_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOMECLOUD", "Web_Port", iPort.ToString());
                }
                // Set before Reg_thread starts, so the registration thread sees the chosen port.
                Network_Obj.L_Web_port = iPort.ToString();
                Reg_thread = new Thread(Network_Obj.Send_Reg_message);
                Reg_thread.IsBackground = true;
                Reg_thread.Start();

                // Written before NAT_Thread starts, because Set_MAP2 reads Pro_name back from this
                // key to create its firewall rule.
                new MUT().Set_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOMECLOUD", "Pro_name", Process.GetCurrentProcess().MainModule.FileName);
                new MUT().Set_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOMECLOUD", "Pro_Arg", "");


                NAT_Thread = new Thread(Set_NAT);
                NAT_Thread.IsBackground = true;
                NAT_Thread.Start();

                Httpserver_Obj = new HttpServer(Network_Obj.Local_IP_array);
                Httpserver_Obj.Phy_Root_Folder = SFolder;
                Httpserver_Obj.Root_Folder_Rec = SFolder;
                Httpserver_Obj.start_Http_service();
                foreach (string OEM_KEYStr in Network_Obj.Get_OEM_Key("Owner"))
                {
                    Httpserver_Obj.Create_Private_Folder(OEM_KEYStr);
                }
                Httpserver_Obj.Create_Public_Folder();




            }
            catch (System.Exception ex)
            {
                // Any exception skips the rest of the startup steps, and only its message is
                // logged.
                Write_to_Log(ex.Message);

            }

        }
        public void Set_NAT()
        {
            Set_MAP2();



        }
        public void Set_MAP2()
        {
            try
            {

                Upnp_Router nupm = new Upnp_Router();
                nupm.Ext_Port = new MUT().Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOMECLOUD", "Web_Port", "8000");
                // Each rule is deleted before it is added again, for the program rules and for
                // each port below. A non-numeric saved port makes int.Parse throw, and the catch
                // logs it.
                Network_Obj.Delete_Firewall_Pro();
                string Pro_name = new MUT().Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOMECLOUD", "Pro_name", "HCLOUD.exe");
                Network_Obj.Set_Firewall_Pro(Pro_name);


                Pro_name = new MUT().Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\OC", "Pro_name", "ubssrv_oc_only.exe");
                Network_Obj.Set_Firewall_Pro(Pro_name);

                Pro_name = new MUT().Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\RemoteControl", "Pro_name", "grckm.exe");
                Network_Obj.Set_Firewall_Pro(Pro_name);


                Network_Obj.Delete_Firewall(1980);
                Network_Obj.Delete_Firewall(1900);

                Network_Obj.Set_Firewall_UDP(1980);
                Network_Obj.Set_Firewall_UDP(1900);
                Network_Obj.Set_Firewall(1900);
                Network_Obj.Delete_Firewall(int.Parse(nupm.Ext_Port));
                Network_Obj.Set_Firewall(int.Parse(nupm.Ext_Port));

                // The log text is the only place where success or failure of the UPnP setup shows.
                // Nothing is retried.
                if (nupm.Ini_Finder() == true)
                {
                    Write_to_Log("Success set UPNP:" + nupm.L_IP + ":" + nupm.Ext_Port + "Ext:" + nupm.Ext_IP);

                }
                else
                {
                    Write_to_Log("Fail set UPNP:" + nupm.L_IP + ":" + nupm.Ext_Port + "Ext:" + nupm.Ext_IP);
                }
            }
            catch (System.Exception ex)
            {
                Write_to_Log("Exception: Set UPNP Fail"+ex.Message);
            }
        
        }
        public void Set_MAP()
        {
            string str;
            // Maps the same internal and external port for each local IP. Unlike Set_MAP2, it has
            // no try/catch, so a bad port value throws to the caller.
            int Web_Port = int.Parse(new MUT().Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOMECLOUD", "Web_Port", "8000"));
            int Web_Port_PF = Web_Port;
            Network_Obj.Delete_All_Map();
            foreach (string T_IP in Network_Obj.Local_IP_array)
            {
                str = "TCP " + T_IP + ":" + Web_Port.ToString();
                Network_Obj.Set_Route_Port_map(Web_Port, "TCP", Web_Port_PF, T_IP, true, str);
            }



            Network_Obj.Delete_Firewall(Web_Port);
            Network_Obj.Set_Firewall(Web_Port);
            Network_Obj.Set_Firewall_UDP(1980);



        }
        public string Get_SF_folder()
        {
            string path = "";
            try
            {
                // Uses the 32-bit registry view, so a 64-bit process reads the same key as a
                // 32-bit one. CreateSubKey opens the key if it exists and creates it otherwise.
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey key = localKey.CreateSubKey(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOMECLOUD",
                    RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (key != null)
                {
                    path = (string)key.GetValue("SFolder", null);
                    // On first run the value is absent, so the default
                    // CurrentDirectory\ShareFolder is saved and used. A non-string value throws on
                    // the cast, which leaves path as "".
                    if (path == null)
                    {
                        key.SetValue("SFolder", Environment.CurrentDirectory + @"\ShareFolder");
                        path = Environment.CurrentDirectory + @"\ShareFolder";
                    }
                }
                Write_to_Log("Set Share Folder to " + path);
            }
            catch (System.Exception ex)
            {
                Write_to_Log("Exception:"+ex.Message);
            }
            return path;
        }

        public void Write_to_Log(string Msg)
        {
            string cs_log_name = "HCLOUD";
            string cs_log_head = "Application";
            string cs_message = Msg;
            // Creating an event source generally needs administrative rights, and the source is
            // registered under the Application log.
            if (!EventLog.SourceExists(cs_log_name))
            {
                EventLog.CreateEventSource(cs_log_name, cs_log_head);
            }
            EventLog.WriteEntry(cs_log_name, cs_message);
        }
        public bool Get_Event_Log()
        {
            bool ret = false;
            Log_Str Temp_Str;
            // Keeps a copy of the old list only to compare counts, then rebuilds the list from
            // every matching Application log entry.
            List<Log_Str> LS = new List<Log_Str>(Event_log_Data);
            Event_log_Data.Clear();
            EventLog myNewLog = new EventLog("Application");
            foreach (EventLogEntry entry in myNewLog.Entries)
            {
                if (entry.Source.CompareTo("HCLOUD") == 0)
                {

                    Temp_Str.Eventlog_msg = entry.Message;
                    Temp_Str.Add_Time = entry.TimeGenerated.ToString();
                    Event_log_Data.Add(Temp_Str);


                }
            }
            // Returns true only when the count grew. For example, 5 entries before and 7 now gives
            // true, while an equal or smaller count gives false.
            if (LS.Count < Event_log_Data.Count)
            {
                ret = true;
            }
            return ret;
        }
        public void SCAN_ROUTER()
        {
            // Replaces Map_str with whatever the router query returns, and the previous list is
            // dropped.
            Map_str = Network_Obj.Get_Route_Port_map("");
            



        }
        

       
        
    }
}
