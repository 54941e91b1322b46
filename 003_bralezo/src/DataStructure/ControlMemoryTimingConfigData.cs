using System;
using System.ComponentModel;
using Norrano.EnvironemntControl.DataStructure;

namespace bralezo.DataStructure
{
    /// <summary>
    /// Represents a configuration set that will be saved to controller flash memory or to a file.
    /// </summary>
    public class ControlMemoryTimingConfigData : INotifyPropertyChanged
    {
        public ControlMemoryTimingConfigData()
        {
            // A new instance starts with an empty parameter list and both indexes at 0, so
            // IsChanged is false until one index moves.
            Parameters = new ParameterStringCollection();
            CurrentIndex = 0;
            ActiveIndex = 0;
            IsStyleChanged = false;
            IsEditable = false;
        }

        /// <summary>
        /// Register information.
        /// </summary>
        public Memory.MemoryRegister Register { get; set; }

        public ParameterStringCollection Parameters  { get; set; }

        public int CurrentIndex { get; set; }
        public int ActiveIndex { get; set; }

        /// <summary>
        /// Flags that the style data has changed. Style data does not inherently have indexes to compare with
        /// to if the style data is different.
        /// </summary>
        public bool IsStyleChanged { get; set; }

        public bool IsEditable { get; set; }

        /// <summary>
        /// Compares the indexes only, and IsStyleChanged is tracked separately. For example,
        /// CurrentIndex 2 with ActiveIndex 0 gives true.
        /// </summary>
        public bool IsChanged{
            get {
                bool isdifferent = false;
                if (CurrentIndex == ActiveIndex) {
                    isdifferent = false;
                } else {
                    isdifferent = true;
                }
                return isdifferent;
            }
        }

        /// <summary>
        /// Changes the current index value to its current active value.
        /// </summary>
        public void Undo() {
            this.CurrentIndex = this.ActiveIndex;
            // Only this name is raised, and the property setters raise nothing, so assigning
            // CurrentIndex directly does not notify bound views.
            onPropertyChanged(this, "CurrentIndex");
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(object sender, string propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
        }
    }
}
