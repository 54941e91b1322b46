/*
 * An observable list of UInt64 values; it adds only a parameterless constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using ezflib;

namespace bralezo
{
    public class ParameterValueCollection:ObservableCollection<UInt64>
    {
        public ParameterValueCollection()
        {
        }
    }
}
