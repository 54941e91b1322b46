/*
 * An observable list of fan-speed samples; UpdateCollection raises Reset so bound views redraw
 * after in-place edits.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    public class FanSpeedDataCollection : ObservableCollection<FanSpeedData>
    {
        public void UpdateCollection()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
