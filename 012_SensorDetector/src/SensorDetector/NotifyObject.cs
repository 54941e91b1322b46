using System.Collections.ObjectModel;

namespace SensorDetector
{
    /// <summary>
    /// One warning of the alert list: the sensor and what is wrong with it.
    /// </summary>
    public class NotifyObject
    {
        public NotifyObject()
        {
            Message = string.Empty;
            Title = string.Empty;
        }

        public NotifyObject(string message, string title)
        {
            Message = message;
            Title = title;
        }

        public string Title { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// The line the alert list shows: the sensor, then the warning.
        /// </summary>
        public override string ToString()
        {
            return Title + ": " + Message;
        }
    }

    public class NotifyObjectCollection : ObservableCollection<NotifyObject>
    {
    }
}
