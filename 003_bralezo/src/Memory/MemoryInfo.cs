/*
 * Describes one memory module entirely as display strings, with no parsing or validation;
 * MemoryInfoCollection groups them.
 */
using System;
using System.Collections.ObjectModel;

namespace bralezo.Memory
{
    public class MemoryInfo
    {
        public String Title
        {
            get;
            set;
        }

        public String Capacity
        {
            get;
            set;
        }

        public String Date
        {
            get;
            set;
        }

        public String Manufacture
        {
            get;
            set;
        }

        public String MaxFrequency
        {
            get;
            set;
        }

        public String Type
        {
            get;
            set;
        }
    }

    /// <summary>
    /// ObservableCollection raises change notifications on add, remove and replace, so bound views
    /// update as modules are added.
    /// </summary>
    public class MemoryInfoCollection : ObservableCollection<MemoryInfo> 
    {}
}
