/*
 * Shows a draggable prompt asking whether to add the device named by the first command-line
 * argument. On load it ends other AddReg processes and closes at once if there are no arguments.
 * Otherwise it applies the language dictionary and then a registry-chosen button colour. Yes adds
 * the ID to a registry multi-string list and calls a loopback HTTP endpoint on a port read from
 * the registry. No only closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Diagnostics;
using System.Net;

namespace AddReg
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set from the first argument and shown in the prompt. On Yes it is the entry added to the
        /// registry list and the FromDev query value.
        /// </summary>
        private string Phone_ID;
        private string Phone_name;
        private string Account;
        private string Msg;

        public MainWindow()
        {
            InitializeComponent();
        }
        
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            KillOther_Process();
            string[] Parameter_array = Environment.GetCommandLineArgs();

            // args[0] is the executable path, so a length above 1 means at least one real
            // argument. Arguments not supplied leave their fields null.
            if (Parameter_array.Length > 1)
            {
                if (Parameter_array.Length >= 2)
                    Phone_ID = Parameter_array[1];

                if (Parameter_array.Length >= 3)
                    Phone_name = Parameter_array[2];

                if (Parameter_array.Length >= 4)
                    Account = Parameter_array[3];

                // Must run after Phone_ID is set, because Change_Lang writes the ID into the
                // message text.
                LoadLanguage();
                Set_Color();
            }
            else
                this.Close();            
        }

        private void KillOther_Process()
        {
            Process[] processes = Process.GetProcessesByName("AddReg");
            foreach(Process process in processes)
            {
                // Only processes with a different Id are killed, so the running instance survives.
                if (process.Id != Process.GetCurrentProcess().Id)
                    process.Kill();
            }
        }

        public void Set_Color()
        {
            SolidColorBrush But_Text;

            try
            {
                RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                rk = rk.OpenSubKey(@"SOFTWARE\NORRANO\AppCenter");
                // A missing key makes rk null and GetValue throws, and a non-DWORD value fails the
                // int cast. Both land in the catch and get the blue style. A value outside 0–3
                // matches no case and leaves button2 as it is.
                int Color_Value = (int)rk.GetValue("Color", 0);

                switch (Color_Value)
                {
                    case 0:
                        But_Text = (this.Resources["But_Text_B"]) as SolidColorBrush;
                        button2.Style = (this.Resources["Blue_But"]) as System.Windows.Style;
                        button2.Foreground = But_Text;
                        break;
                    case 1:
                        But_Text = (this.Resources["But_Text_O"]) as SolidColorBrush;
                        button2.Style = (this.Resources["Org_But"]) as System.Windows.Style;
                        button2.Foreground = But_Text;                        
                        break;
                    case 2:
                        But_Text = (this.Resources["But_Text_G"]) as SolidColorBrush;
                        button2.Style = (this.Resources["Green_But"]) as System.Windows.Style;
                        button2.Foreground = But_Text;                        
                        break;
                    case 3:
                        But_Text = (this.Resources["But_Text_R"]) as SolidColorBrush;
                        button2.Style = (this.Resources["Red_But"]) as System.Windows.Style;
                        button2.Foreground = But_Text;                        
                        break;
                }
            }
            catch (Exception ex)
            {
                But_Text = (this.Resources["But_Text_B"]) as SolidColorBrush;
                button2.Style = (this.Resources["Blue_But"]) as System.Windows.Style;
                button2.Foreground = But_Text;
            }
        }

        public void LoadLanguage()
        {            
            ResourceDictionary Language = null;

            Language = Lang.Get_Lang_Resource();

            if (Language != null)
            {
                // Clearing first makes the new language replace any earlier dictionary instead of
                // sitting beside it.
                if (this.Resources.MergedDictionaries.Count > 0)
                    this.Resources.MergedDictionaries.Clear();

                this.Resources.MergedDictionaries.Add(Language);
                Change_Lang();
            }
        }

        public void Change_Lang()
        {
            // FindResource throws if "L1" is absent. With ID "X1", the text becomes the L1 string
            // followed by "(X1)?".
            Msg = this.FindResource("L1") as string;
            Msg = Msg + "(" + Phone_ID + ")?";
            this.Msg_Text.Text = Msg;
        }

        private void No_but_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Records the owner before notifying the cloud service, so the registry list is written
        /// even if the service cannot be reached; the window closes either way.
        /// </summary>
        private void Yes_but_Click(object sender, RoutedEventArgs e)
        {
            Set_OEM_Key(Phone_ID, "Owner");
            // Only WebException is swallowed. Any other exception from this call, or from
            // Set_OEM_Key above, leaves the handler before Close runs.
            try { Create_Private_Folder_Http(Phone_ID); } catch (WebException) { }
            this.Close();
        }

        public void Create_Private_Folder_Http(string Device_ID)
        {
            string Web_Port = Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOMECLOUD", "Web_Port", "0");

            WebClient client = new WebClient();

            string rtn = client.DownloadString(@"http://127.0.0.1:" + Web_Port + "/Login.xml?Type=FB&FromDev=" + Device_ID);
        }

        public string Get_Web_Port(string Reg_Key_name, string Key_name, string Def_Port_value)
        {
            string Web_Port;

            Web_Port = Def_Port_value;

            try
            {
                RegistryKey Local_Reg = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32);
                // CreateSubKey opens the key or creates it, with write access. A failure here
                // lands in the catch and returns the default.
                RegistryKey Homecloud_Reg = Local_Reg.CreateSubKey(Reg_Key_name, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (Homecloud_Reg != null)
                {
                    Web_Port = (string)Homecloud_Reg.GetValue(Key_name);
                    // A missing value is written back as the default, so later reads find it. A
                    // non-string value throws on the cast and the default is returned.
                    if (Web_Port == null)
                    {
                        Homecloud_Reg.SetValue(Key_name, Def_Port_value);
                        Web_Port = Def_Port_value;
                    }
                }
            }
            catch (Exception e)
            {
                Web_Port = Def_Port_value;
            }

            return Web_Port;
        }

        void Set_OEM_Key(string Program_name, string Key_name)
        {
            string[] S12;
            
            RegistryKey RK1;
            // The 32-bit view, as for Web_Port in the same key.
            RK1 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOMECLOUD", RegistryKeyPermissionCheck.ReadWriteSubTree);                        

            // No handler here, so registry errors go to the caller. The list only grows when the
            // name is new: ["A"] plus "B" gives ["A","B"], while adding "A" again writes ["A"]
            // back unchanged. A non-multi-string value fails the string[] cast.
            if (RK1.GetValue(Key_name) != null)
            {
                S12 = (string[])RK1.GetValue(Key_name);
                if (Array.IndexOf(S12, Program_name) == -1)  // Program name not found
                {
                    Array.Resize(ref S12, S12.Length + 1);
                    S12[S12.Length - 1] = Program_name;
                }
            }
            else
            {
                S12 = new string[1];
                S12[0] = Program_name;
            }
            
            RK1.SetValue(Key_name, S12, RegistryValueKind.MultiString);
            RK1.Close();
        }
    }
}
