using System.Collections.ObjectModel;

namespace bralezo.DataStructure
{
    /// <summary>
    /// Tuning items as the user interface offers them.
    /// </summary>
    public class ControlConfigDataCollection : ObservableCollection<ControlConfigData>
    {
    }
}
