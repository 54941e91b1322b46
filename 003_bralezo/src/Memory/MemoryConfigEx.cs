using System;
using System.Linq;
using System.ComponentModel;

namespace bralezo.Memory
{
    /// <summary>
    /// Describe a memory configuration
    /// </summary>
    public class MemoryConfigEx : INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary>
        /// Memory channel
        /// </summary>
        public MemoryChannel Channel { get; set; }

        /// <summary>
        /// Memory register
        /// </summary>
        public MemoryRegister Register { get; set; }

        /// <summary>
        /// Short hint of the register
        /// </summary>
        public string Hint { get; set; }

        /// <summary>
        /// The index of the value in the collection
        /// </summary>
        public int ActiveIndex
        {
            get { return m_activeIndex; }
            set
            {
                // Setting the applied index does not touch Value, which tracks CurrentIndex.
                m_activeIndex = value;
            }
        }

        /// <summary>
        /// The value index to be checked
        /// </summary>
        public int CurrentIndex
        {
            get { return m_currentIndex; }
            set
            {
                m_currentIndex = value;
                // Value always follows the selection, so an index outside the parameters leaves
                // Value at 0.
                this.Value = GetValueFromCollection(m_currentIndex);
            }
        }

        /// <summary>
        /// Whether or not the style of a item was changed
        /// </summary>
        public bool IsStyleChanged { get; set; }

        /// <summary>
        /// Whether or not a memory value was modified
        /// </summary>
        public bool IsChanged
        {
            get
            {
                // Compares indices, not values, so two indices that map to the same value still
                // count as a change.
                return CurrentIndex != ActiveIndex;
            }
        }

        /// <summary>
        /// Gets and sets a supported parameter collection to this memory item
        /// </summary>
        public ParameterCollection Parameters
        {
            get { return m_parameters; }
            set { m_parameters = value; }
        }

        /// <summary>
        /// Gets the string from parameter collection using a specified index
        /// </summary>
        public string GetStringFromCollection(int index)
        {
            // An index outside the parameters yields an empty string.
            string result = System.String.Empty;

            if (index >= m_parameters.Count)
                return result;

            if (index < 0)
                return result;

            // return the specified item only
            result = m_parameters[index];
           
            return result;
        }

        /// <summary>
        /// Gets the value from parameter collection using a specified index
        /// </summary>
        public uint GetValueFromCollection(int index)
        {
            // An index outside the parameters yields 0, which callers cannot tell apart from a
            // real 0.
            uint result = 0;

            if (index >= m_parameters.Count)
                return result;

            if(index<0)
                return result;

            // if regsiter is not CMD register
            if (this.Register != MemoryRegister.CMD)
            {
                // Parses the stored text, so a parameter that is not a non-negative whole number
                // within uint range throws here.
                result = uint.Parse(m_parameters[index]);
            }
            else
            {
                // Values in the CMD register are positional, for example Minimum 4 and index 2
                // give 6; the parameter text is not read.
                result = this.Minimum + (uint)index;
            }

            return result;
        }

        /// <summary>
        /// Undo changes
        /// </summary>
        public void Undo()
        {
            this.CurrentIndex = this.ActiveIndex;
            this.Value = GetValueFromCollection(this.ActiveIndex);
            // This is the only place a change notification is raised; setting CurrentIndex
            // directly notifies no one.
            onPropertyChanged(this, "CurrentIndex");
        }

        /// <summary>
        /// Gets and sets value
        /// </summary>
        public uint Value
        {
            get { return m_selectedValue; }
            set 
            { 
                m_selectedValue = value;
            }
        }

        /// <summary>
        /// Gets and sets the maximum value of this item
        /// </summary>
        /// <value>The maximum.</value>
        public uint Maximum { get; set; }

        /// <summary>
        /// Gets and sets the minimum value of this item
        /// </summary>
        /// <value>The minimum.</value>
        public uint Minimum { get; set; }

        /// <summary>
        /// Gets and sets the increment size of this item
        /// </summary>
        /// <value>The increament.</value>
        public uint Increament { get; set; }

        /// <summary>
        /// Whether or not this memory setting can be changed
        /// </summary>
        public bool IsEditable
        {
            get;
            set;
        }

        #endregion

        #region Public Fields

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Private Methods and Properties

        private void onPropertyChanged(object sender, string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
        }

        private int m_activeIndex;
        private int m_currentIndex;
        /// <summary>
        /// Starts empty so the index checks can read Count before any collection is assigned.
        /// </summary>
        private ParameterCollection m_parameters = new ParameterCollection();
        private uint m_selectedValue;

        #endregion
    }
}
