/*
 * An observable list of PerformanceTune items, passed by reference to the voltage and easy-setup
 * managers.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using ezflib;

namespace bralezo
{
    public class PerformanceTuneCollection:ObservableCollection<PerformanceTune>
    {
        public PerformanceTuneCollection()
        {
        }
    }
}
