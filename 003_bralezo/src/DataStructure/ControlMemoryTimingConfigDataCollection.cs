/*
 * Keeps memory timing control entries in an observable list, so any bound view receives add,
 * remove and clear notifications.
 */
using System.Collections.ObjectModel;

namespace bralezo.DataStructure
{
    public class ControlMemoryTimingConfigDataCollection : ObservableCollection<ControlMemoryTimingConfigData>
    {
        public ControlMemoryTimingConfigDataCollection()
        { }
    }
}
