/*
 * An observable list of strings that raises change notifications on add, remove, replace and
 * clear, adding nothing to ObservableCollection.
 */
using System.Collections.ObjectModel;

using Norrano.EnvironemntControl.CoolingDevice.Fan;

namespace Norrano.EnvironemntControl.DataStructure
{
    public class ParameterStringCollection : ObservableCollection<string>
    {
        public ParameterStringCollection()
            : base()
        {
        }
    }
}
