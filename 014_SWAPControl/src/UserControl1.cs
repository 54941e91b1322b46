/*
 * WPF control that edits a hotspot configuration held by a VAP.VAP_Class object and manages an
 * external process named "HotSpot". Ini_UI must be called first: it applies the registry color
 * theme, which also loads the localized strings, then creates the VAP object, fills both interface
 * combo boxes, restores the saved SSID and password, and sets the button text from whether the
 * process is running. button1_Click uses that button text to choose between stopping and starting.
 * Starting validates the fields, saves them through the VAP object, then kills and relaunches the
 * process from a command line stored in the registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Microsoft.Win32;

namespace SWAP_Control
{
    
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// True only after Ini_UI succeeds and the private-interface list has at least one entry;
        /// Ini_UI also returns it.
        /// </summary>
        public bool IsSupport;
        /// <summary>
        /// Created in Ini_UI and null until then, which Change_Lang tolerates through its
        /// null-conditional log call.
        /// </summary>
        private VAP.VAP_Class VAP_Obj;
        private Window parentWindow;
        private Window1 Alert_dlg;

        /// <summary>
        /// Bubbling routed event registered under the name "StatusChange" with UserControl as the
        /// owner type; the StatusChange accessors attach handlers to it.
        /// </summary>
        public static readonly RoutedEvent StatusEvent = EventManager.RegisterRoutedEvent("StatusChange", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserControl));

        public event RoutedEventHandler StatusChange
        {
            add
            {
                this.AddHandler(StatusEvent, value);
            }
            remove
            {
                this.RemoveHandler(StatusEvent, value);
            }
        }

        private void RaiseTapEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(StatusEvent);
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Lets a host raise StatusChange on demand; within this class only this method calls
        /// RaiseTapEvent.
        /// </summary>
        public void Check_event()
        {
            RaiseTapEvent();
        }

        /// <summary>
        /// English defaults, replaced by Change_Lang from the merged dictionary keys B1, B2 and W1
        /// to W5.
        /// </summary>
        private string But_Str_Start = "Start";
        private string But_Str_Stop = "Stop";
        private string W1 = "Stop connection for Hotspot Successful!";
        private string W2 = "SSID must be filled";
        private string W3 = "Password must be filled";
        private string W4 = "Start connection for Hotspot Successful!";
        private string W5 = "Please Select connection for Hotspot.";

        public UserControl1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Makes the dictionary from Lang.Get_Lang_Resource the only merged dictionary, so a
        /// repeated call replaces language files rather than stacking them, then pushes its strings
        /// into the controls.
        /// </summary>
        public void LoadLanguage()
        {
            ResourceDictionary rs1 = null;

            rs1 = Lang.Get_Lang_Resource();
            if (rs1 != null)
            {
                if (this.Resources.MergedDictionaries.Count > 0)
                {
                    this.Resources.MergedDictionaries.Clear();
                }
                this.Resources.MergedDictionaries.Add(rs1);
                Change_Lang();
            }
        }

        /// <summary>
        /// FindResource throws when a key is missing, so a file without one of the keys stops this
        /// sequence at that key. Labels already set keep their new text, and the catch resets only
        /// the two button strings to English.
        /// </summary>
        public void Change_Lang()
        {
            try
            {
                string langName = "";
                label1.Content = this.FindResource("L1") as string;
                label2.Content = this.FindResource("L2") as string;
                label3.Content = this.FindResource("L3") as string;
                label4.Content = this.FindResource("L4") as string;
                But_Str_Start = this.FindResource("B1") as string;
                But_Str_Stop = this.FindResource("B2") as string;
                W1 = this.FindResource("W1") as string;
                W2 = this.FindResource("W2") as string;
                W3 = this.FindResource("W3") as string;
                W4 = this.FindResource("W4") as string;
                W5 = this.FindResource("W5") as string;
                // The name is read from the registry again rather than from the loaded dictionary;
                // any name containing "ara" or "per" switches the layout to right-to-left.
                langName = Lang.Get_lang_File_name_by_reg();
                if (langName.IndexOf("ara") != -1 || langName.IndexOf("per") != -1)
                {
                    hotcontrol.FlowDirection = FlowDirection.RightToLeft;
                }
            }
            catch (Exception ex)
            {
                // VAP_Obj is still null when this runs from the first Set_Color call in Ini_UI, so
                // nothing is logged then.
                VAP_Obj?.Write_to_Log(ex.Message);
                But_Str_Start = "Start";
                But_Str_Stop = "Stop";
            }
        }

        /// <summary>
        /// Order matters: Set_Color runs before the VAP object exists and, through LoadLanguage,
        /// fills But_Str_Start and But_Str_Stop before they are assigned to button1 below.
        /// </summary>
        public bool Ini_UI()
        {
            try
            {
                Set_Color();
                VAP_Obj = new VAP.VAP_Class();
                // When Ini_Control reports false, the control is disabled and IsSupport is false;
                // any exception in this method has the same result.
                if (VAP_Obj.Ini_Control())
                {
                    List<string> publicNames = VAP_Obj.Get_Public_NIs_Name();
                    List<string> privateNames = VAP_Obj.Get_Pri_NIs_Name_For_Sel();
                    foreach (string name in publicNames)
                    {
                        Public_NIC_sel.Items.Add(name);
                    }
                    foreach (string name in privateNames)
                    {
                        Pri_NIC_Sel.Items.Add(name);
                    }
                    // Selection runs after both lists are filled so the stored names can be
                    // matched against their items.
                    Set_Comb_Index();
                    SSID.Text = VAP_Obj.SSID;
                    PWD.Text = VAP_Obj.PWD;
                    if (Pri_NIC_Sel.Items.Count > 0)
                    {
                        IsSupport = true;
                    }
                    else
                    {
                        IsSupport = false;
                    }
                    // The button text reflects whether a HotSpot process exists; if one is running
                    // while the hosted network is not started, it is killed and relaunched.
                    if (Check_Service())
                    {
                        button1.Content = But_Str_Stop;
                        if (!VAP_Obj.wlanmanager.IsHostedNetworkStarted)
                        {
                            Kill_Service(true);
                        }
                    }
                    else
                    {
                        button1.Content = But_Str_Start;
                    }
                    this.IsEnabled = true;
                }
                else
                {
                    this.IsEnabled = false;
                    IsSupport = false;
                }
            }
            catch (Exception)
            {
                this.IsEnabled = false;
                IsSupport = false;
            }
            return IsSupport;
        }

        /// <summary>
        /// Matches processes by name without extension; any count above zero counts as running.
        /// </summary>
        private bool Check_Service()
        {
            bool running = false;
            string processName = "HotSpot";
            Process[] processes = Process.GetProcessesByName(processName);
            if (processes != null && processes.Length > 0)
            {
                running = true;
            }
            return running;
        }

		/// <summary>
		/// Reads the "Color" integer from the same registry key Lang uses: 0 to 3 choose the Blue,
		/// Org, Green or Red resource sets, and any other number leaves the styles unchanged. A
		/// missing key or a non-int value throws into the blue fallback. LoadLanguage runs
		/// afterwards in every case.
		/// </summary>
		public void Set_Color()
        {
            SolidColorBrush myscb;
            try
            {
                RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                key = key.OpenSubKey(@"SOFTWARE\NORRANO\AppCenter");
                int cc = (int)key.GetValue("Color", 0);
                
                switch (cc)
                {
                    case 0:
                        myscb = Resources["But_Text_B"] as SolidColorBrush;
                        button2.Foreground = myscb;
                        textBox1.Style = Resources["Blue_Text"] as Style;
                        comboBox1.Style = Resources["Blue_Cmb"] as Style;
                        button1.Style = Resources["Blue_But"] as Style;
                        break;
                    case 1:
                        myscb = Resources["But_Text_O"] as SolidColorBrush;
                        button2.Foreground = myscb;
                        textBox1.Style = Resources["Org_Text"] as Style;
                        comboBox1.Style = Resources["Org_Cmb"] as Style;
                        button1.Style = Resources["Org_But"] as Style;
                        break;
                    case 2:
                        myscb = Resources["But_Text_G"] as SolidColorBrush;
                        button2.Foreground = myscb;
                        textBox1.Style = Resources["Green_Text"] as Style;
                        comboBox1.Style = Resources["Green_Cmb"] as Style;
                        button1.Style = Resources["Green_But"] as Style;
                        break;
                    case 3:
                        myscb = Resources["But_Text_R"] as SolidColorBrush;
                        button2.Foreground = myscb;
                        textBox1.Style = Resources["Red_Text"] as Style;
                        comboBox1.Style = Resources["Red_Cmb"] as Style;
                        button1.Style = Resources["Red_But"] as Style;
                        break;

                }

            }
            catch (Exception)
            {
                myscb = Resources["But_Text_B"] as SolidColorBrush;
                button2.Foreground = myscb;
                textBox1.Style = Resources["Blue_Text"] as Style;
                comboBox1.Style = Resources["Blue_Cmb"] as Style;
                button1.Style = Resources["Blue_But"] as Style;
            }
            LoadLanguage();

        }

        /// <summary>
        /// Selects the combo item whose text compares equal to the name stored in VAP_Obj; if none
        /// matches, the selection is left as it was.
        /// </summary>
        private void Set_Comb_Index()
        {
            if (Public_NIC_sel.Items.Count > 0)
            {
                foreach (object item in Public_NIC_sel.Items)
                {
                    if (VAP_Obj.Pub_NIC_Name.CompareTo(item.ToString()) == 0)
                    {
                        Public_NIC_sel.SelectedItem = item;
                        break;
                    }
                }
            }
            if (Pri_NIC_Sel.Items.Count > 0)
            {
                foreach (object item in Pri_NIC_Sel.Items)
                {
                    if (VAP_Obj.Pri_NIC_Name.CompareTo(item.ToString()) == 0)
                    {
                        Pri_NIC_Sel.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        private void Prulic_NIC_sel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void Pri_NIC_Sel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Kills every HotSpot process that has not exited, then, when Run is true, starts a new
        /// one from the registry command line; if no program path is stored, nothing is started.
        /// </summary>
        private void Kill_Service(bool Run)
        {
            string processName = "HotSpot";
            Process[] processes = Process.GetProcessesByName(processName);
            if (processes != null && processes.Length > 0)
            {
                foreach (Process process in processes)
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }
            if (Run)
            {
                ProcessStartInfo startInfo = Get_Run_Service_Path();
                if (startInfo != null)
                {
                    Process service = new Process();
                    service.StartInfo = startInfo;
                    service.Start();
                }
            }
        }

        /// <summary>
        /// Builds the launch info from Pro_name and Pro_Arg under the HOTSPOT key. The working
        /// directory is the part of the path before the last backslash; for example, Pro_name
        /// D:\Svc\HotSpot.exe gives D:\Svc. A path with no backslash keeps an empty working
        /// directory, and an empty Pro_name returns null.
        /// </summary>
        private ProcessStartInfo Get_Run_Service_Path()
        {
            int index;
            ProcessStartInfo startInfo = null;
            string workingDir = "";
            string regKey = "";
            string programPath = "";
            string programArgs = "";
            regKey = @"SOFTWARE\NORRANO\AppCenter\ApInfo\Cloudstation\HOTSPOT";
            programPath = Get_Web_Port(regKey, "Pro_name", "");
            programArgs = Get_Web_Port(regKey, "Pro_Arg", "");
            if (programPath.Length != 0)
            {
                index = programPath.LastIndexOf("\\");
                if (index != -1)
                {
                    workingDir = programPath.Substring(0, index);
                }
                startInfo = new ProcessStartInfo(programPath, programArgs);
                startInfo.WorkingDirectory = workingDir;
                startInfo.UseShellExecute = false;
            }
            return startInfo;
        }

        /// <summary>
        /// Reads any string value despite its name: it opens or creates the key for writing, and if
        /// the value is absent it writes the default and returns it. A non-string value or a
        /// registry error leaves the default as the result, because the failing cast never assigns.
        /// </summary>
        private string Get_Web_Port(string Reg_Key_name, string Key_name, string Def_Port_value)
        {
            string value = Def_Port_value;
            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey subKey = baseKey.CreateSubKey(Reg_Key_name, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (subKey != null)
                {
                    value = (string)subKey.GetValue(Key_name, null);
                    if (value == null)
                    {
                        subKey.SetValue(Key_name, Def_Port_value);
                        value = Def_Port_value;
                    }
                }
            }
            catch (Exception)
            {
            }
            return value;
        }

        /// <summary>
        /// Writes an int value, creating the key if needed; failures such as no write access to
        /// HKLM are silently ignored.
        /// </summary>
        private void Set_Reg_int(string Reg_Key_name, string Key_name, int Def_Port_value)
        {
            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey subKey = baseKey.CreateSubKey(Reg_Key_name, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (subKey != null)
                {
                    subKey.SetValue(Key_name, Def_Port_value);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The button text selects the branch: text equal to But_Str_Stop means stop, and anything
        /// else means start.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Any exception, including one from Set_SWAP_Info or the process restart, is swallowed
            // and leaves the button text as it was at that point.
            try
            {
                // The SSID must begin with "P2P-" followed by a letter or digit: "P2P-Home"
                // passes, while "Home" or "P2P-" alone fail.
                string ssidPattern = "^P2P-[A-Za-z0-9]";
                if (button1.Content.ToString().CompareTo(But_Str_Stop) == 0)
                {
                    // The stop branch writes Status 0 under the HOTSPOT key, flips the button to
                    // the start text, shows W1 and ends.
                    Set_Reg_int(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOTSPOT", "Status", 0);
                    button1.Content = But_Str_Start;
                    parentWindow = Window.GetWindow(this);
                    Alert_dlg = new Window1(W1);
                    Alert_dlg.Owner = parentWindow;
                    Alert_dlg.ShowDialog();
                }
                else if (SSID.Text.Length == 0)
                {
                    parentWindow = Window.GetWindow(this);
                    Alert_dlg = new Window1(W2);
                    Alert_dlg.Owner = parentWindow;
                    Alert_dlg.ShowDialog();
                    // An empty SSID is rejected and replaced with the saved one.
                    SSID.Text = VAP_Obj.SSID;
                }
                else
                {
                    if (!Regex.IsMatch(SSID.Text, ssidPattern))
                    {
                        parentWindow = Window.GetWindow(this);
                        Alert_dlg = new Window1("Please change your SSID Name!");
                        Alert_dlg.Owner = parentWindow;
                        Alert_dlg.ShowDialog();
                        // Unlike the other checks, a rejected SSID is left in the box for editing.
                        return;
                    }
                    // Passwords shorter than 8 characters are rejected and the saved password is
                    // restored.
                    if (PWD.Text.Length < 8)
                    {
                        parentWindow = Window.GetWindow(this);
                        Alert_dlg = new Window1(W3);
                        Alert_dlg.Owner = parentWindow;
                        Alert_dlg.ShowDialog();
                        PWD.Text = VAP_Obj.PWD;
                    }
                    else
                    {
                        // Both interfaces must be selected before anything is saved; the fields
                        // are copied into VAP_Obj before Set_SWAP_Info so that it applies the
                        // edited values.
                        if (Public_NIC_sel.SelectedItem != null && Pri_NIC_Sel.SelectedItem != null)
                        {
                            VAP_Obj.SSID = SSID.Text;
                            VAP_Obj.PWD = PWD.Text;
                            VAP_Obj.Pub_NIC_Name = Public_NIC_sel.SelectedItem.ToString();
                            VAP_Obj.Pri_NIC_Name = Pri_NIC_Sel.SelectedItem.ToString();
                            VAP_Obj.Set_SWAP_Info();
                            parentWindow = Window.GetWindow(this);
                            Alert_dlg = new Window1(W4);
                            Alert_dlg.Owner = parentWindow;
                            Alert_dlg.ShowDialog();
                            // The service is restarted only with the settings just applied.
                            button1.Content = But_Str_Stop;
                            Kill_Service(true);
                        }
                        else
                        {
                            parentWindow = Window.GetWindow(this);
                            Alert_dlg = new Window1(W5);
                            Alert_dlg.Owner = parentWindow;
                            Alert_dlg.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void PWD_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
		
    }
}
