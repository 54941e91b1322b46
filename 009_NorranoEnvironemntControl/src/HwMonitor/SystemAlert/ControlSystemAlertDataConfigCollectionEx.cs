/*
 * An observable list of alert configurations whose UpdateCollection raises a Reset notification,
 * so observers re-read every item after items change in place, which the collection does not
 * report by itself.
 */
using System.Collections.ObjectModel;

using System.Collections.Specialized;

namespace Norrano.EnvironemntControl.HwMonitor.SystemAlert
{
    public class ControlSystemAlertDataConfigCollectionEx : ObservableCollection<ControlSystemAlertDataConfigEx>
    {
        public void UpdateCollection()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
