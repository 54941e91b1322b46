/*
 * Modal message dialog that UserControl1 uses for its alerts. The constructor puts the given text
 * into Msg_Text. When the window loads, Set_Color styles button1 and the foreground of button2
 * from the same registry "Color" value the control uses. Clicking button1 sets DialogResult to
 * true, which closes the window and makes ShowDialog return true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Win32;

namespace SWAP_Control
{
    public partial class Window1 : Window
    {
        public Window1(string Msg)
        {
            InitializeComponent();
            Msg_Text.Text = Msg;
        }

        /// <summary>
        /// Values 0 to 3 choose the Blue, Org, Green or Red resources and other numbers keep the
        /// XAML defaults; a missing key or a non-int value falls back to blue.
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
                        button1.Style = Resources["Blue_But"] as Style;
                        break;
                    case 1:
                        myscb = Resources["But_Text_O"] as SolidColorBrush;
                        button2.Foreground = myscb;
                        button1.Style = Resources["Org_But"] as Style;
                        break;
                    case 2:
                        myscb = Resources["But_Text_G"] as SolidColorBrush;
                        button2.Foreground = myscb;
                        button1.Style = Resources["Green_But"] as Style;
                        break;
                    case 3:
                        myscb = Resources["But_Text_R"] as SolidColorBrush;
                        button2.Foreground = myscb;
                        button1.Style = Resources["Red_But"] as Style;
                        break;
                }
            }
            catch (Exception)
            {
                myscb = Resources["But_Text_B"] as SolidColorBrush;
                button2.Foreground = myscb;
                button1.Style = Resources["Blue_But"] as Style;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be moved by dragging wherever this handler receives the left-button
            // press; DragMove requires the left button to be down when it is called.
            DragMove();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Set_Color();
        }
    }
}
