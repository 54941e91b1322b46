/*
 * A single sensor reading with its type, title, value, unit and time, plus an observable
 * collection of such readings.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace bralezo.Sensor
{
    /// <summary>
    /// Hw Moniter Data
    /// </summary>
    public class HwMonitoredData
    {
        public SENSOR_TYPE Type { get; set; }
        public string Title { get; set; }
        public float Value { get; set; }
        public string Unit { get; set; }
        public DateTime DetectionTime { get; set; }
    }

    public class HwMonitoredDataCollection : ObservableCollection<HwMonitoredData>
    {
        /// <summary>
        /// Raises Reset so bound views redraw after items are changed in place, which
        /// ObservableCollection does not report on its own.
        /// </summary>
        public void UpdateCollection()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        }
    }
}
