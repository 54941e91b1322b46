/*
 * An observable list of strings; it adds nothing beyond a parameterless constructor.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using ezflib;

namespace bralezo
{
    public class ParameterCollection : ObservableCollection<string>
    {
        public ParameterCollection()
        { 
        }
    }
}
