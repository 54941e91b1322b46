using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SensorDetector
{
    /// <summary>
    /// A small window above the taskbar that shows the alert list: it fades in over
    /// OpeningMilliseconds, stays StayOpenMilliseconds and fades out over HidingMilliseconds.
    /// </summary>
    public class WarningTaskbarNotifier : Window
    {
        private readonly NotifyObjectCollection m_notifyContent = new NotifyObjectCollection();

        public WarningTaskbarNotifier()
        {
            Width = 300;
            SizeToContent = SizeToContent.Height;
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            Topmost = true;
            Title = "Warning";
            // Each warning shows as its NotifyObject.ToString(): the sensor's title and the message.
            Content = new ItemsControl { ItemsSource = m_notifyContent, Margin = new Thickness(8) };
        }

        public int OpeningMilliseconds { get; set; }
        public int StayOpenMilliseconds { get; set; }
        public int HidingMilliseconds { get; set; }

        public NotifyObjectCollection NotifyContent
        {
            get { return m_notifyContent; }
        }

        /// <summary>
        /// Shows the current alert list in the bottom right corner of the work area.
        /// </summary>
        public void Notify()
        {
            // Shown first, so that its height is laid out from the content.
            if (Visibility != Visibility.Visible) Show();
            Left = SystemParameters.WorkArea.Right - Width;
            Top = SystemParameters.WorkArea.Bottom - ActualHeight;

            DoubleAnimationUsingKeyFrames fade = new DoubleAnimationUsingKeyFrames();
            TimeSpan opened = TimeSpan.FromMilliseconds(OpeningMilliseconds);
            TimeSpan stayed = opened + TimeSpan.FromMilliseconds(StayOpenMilliseconds);
            fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(opened)));
            fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(stayed)));
            fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(stayed + TimeSpan.FromMilliseconds(HidingMilliseconds))));
            fade.Completed += (sender, e) => Hide();
            BeginAnimation(OpacityProperty, fade);
        }
    }
}
