/*
 * An observable list of alert configurations that raises change notifications on add, remove,
 * replace and clear, adding nothing else.
 */
using System.Collections.ObjectModel;

namespace Norrano.EnvironemntControl.HwMonitor.SystemAlert
{
    public class ControlSystemAlertDataConfigCollection : ObservableCollection<ControlSystemAlertDataConfig>
    {
        public ControlSystemAlertDataConfigCollection()
            : base()
        {
        }
    }    
}
