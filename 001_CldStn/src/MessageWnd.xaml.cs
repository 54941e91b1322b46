/*
 * Shows a borderless message dialog with an icon chosen by IconType, a text message, and
 * label-based OK and optional Cancel buttons tinted with the current skin color. The labels act as
 * buttons through mouse handlers: hovering inverts their colors, and a press followed by a release
 * on a label sets DialogResult and closes the window. Pressing anywhere else on the window drags
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;   
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;


namespace CldStn
{
    /// <summary>
    /// MessageWnd.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MessageWnd : Window
    {
        /// <summary>
        /// Set when a press starts on a label, so a release counts as a click only after a press on
        /// a label.
        /// </summary>
        bool bLBDwn;
        BtnType btnType;

        Brush brush1;

        public MessageWnd()
        {          
            InitializeComponent();
        }

        public MessageWnd(IconType icon_type, string Msg, BtnType bnType)
        {
         
            InitializeComponent();            
            
            switch (icon_type)
            {
                case IconType.ERR:                    
                    img_Icon.Source = LoadImg(new Uri("pack://application:,,,/Images/icon_Error.png"));
                    break;
                case IconType.WARNING:                    
                    img_Icon.Source = LoadImg(new Uri("pack://application:,,,/Images/icon_Alert.png"));
                    break;
                default:                    
                    img_Icon.Source = LoadImg(new Uri("pack://application:,,,/Images/icon_Info.png"));
                    break;
            }

            lab_Msg.Content = Msg;            
            // Hidden rather than Collapsed keeps the Cancel label's layout space, so the OK label
            // stays in place when it is shown alone.
            if (bnType != BtnType.BTN_OK_CANCEL)
            {
                lab_Cancel.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds a hex color string from the palette, e.g. 0xFFFF6400 gives "#FFFF6400", and
            // stores the brush so the hover handlers can restore it later.
            string str = "#" + App.iColor[App.skin_color].ToString("X");
            BrushConverter bc = new BrushConverter();
            brush1 = (Brush)bc.ConvertFrom(str);

            lab_Msg.Foreground = brush1;
            lab_OK.Foreground = brush1;
            lab_Cancel.Foreground = brush1;
        }

        public BitmapImage LoadImg(Uri uri)
        {            
            BitmapImage bitmapImage = new BitmapImage(uri);                
            
            return bitmapImage;
        }

        private void lab_MouseEnter(object sender, MouseEventArgs e)
        {
            Label oLab = sender as Label;
            if (oLab == null) return;

            this.Cursor = Cursors.Hand;

            switch (oLab.Name)
            {
                case "lab_OK":
                    // Hover swaps the colors to white text on a skin-colored background.
                    lab_OK.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    lab_OK.Background = brush1;
                    break;
                case "lab_Cancel":
                    lab_Cancel.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    lab_Cancel.Background = brush1;
                    break;
            }
        }

        private void lab_MouseLeave(object sender, MouseEventArgs e)
        {
            Label oLab = sender as Label;
            if (oLab == null) return;

            switch (oLab.Name)
            {
                case "lab_OK":
                    lab_OK.Foreground = brush1;
                    // A fully transparent background returns the label to its unhovered look.
                    lab_OK.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                    break;
                case "lab_Cancel":
                    lab_Cancel.Foreground = brush1;
                    lab_Cancel.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                    break;
            }

            this.Cursor = Cursors.Arrow;
        }

        private void lab_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Label oLab = sender as Label;
            if (oLab == null) return;

            bLBDwn = true;
            // Marking the event handled stops it from bubbling to Window_MouseLeftButtonDown,
            // whose DragMove would otherwise capture the mouse and take the release.
            e.Handled = true;
        }

        private void lab_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Label oLab = sender as Label;
            if (oLab == null) return;

            if (bLBDwn)
            {   
                switch (oLab.Name)
                {
                    case "lab_OK":
                        // Setting DialogResult works only when the window was opened with
                        // ShowDialog; the caller reads true for OK and false for Cancel.
                        this.DialogResult = true;
                        break;
                    case "lab_Cancel":
                        this.DialogResult = false;
                        break;
                }

                this.Close();
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
