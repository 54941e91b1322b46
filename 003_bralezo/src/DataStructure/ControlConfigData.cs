using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrano.EnvironemntControl.DataStructure;

namespace bralezo.DataStructure
{
    /// <summary>
    /// Public class to hold data for Control Config
    /// </summary>
    public class ControlConfigData : INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor of ControlconfigData and sets default values
        /// </summary>
        public ControlConfigData()
        {
            ApplicationId = -1;
            Type = TunningConfigDataType.None;
            Parameters = new ParameterStringCollection();
            // -1 means no selection. All three indexes start equal, so IsChanged is false on a new
            // instance. No listener can be attached yet, so the setter's event here reaches
            // nobody.
            CurrentIndex = -1;
            DefaultIndex = -1;
            ActiveIndex = -1;
            IsStyleChanged = false;
            IsEditable = true;
        }

        /// <summary>
        /// Gets or sets Title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets Hint
        /// </summary>
        public string Hint { get; set; }

        /// <summary>
        /// Gets or sets ApplicationId
        /// </summary>
        public int ApplicationId { get; set; }

        /// <summary>
        /// Gets or sets Type
        /// </summary>
        public TunningConfigDataType Type { get; set; }

        /// <summary>
        /// Gets or sets Parameters
        /// </summary>
        public ParameterStringCollection Parameters { get; set; }

        private int m_currentIndex; /// <summary>
        /// Gets or Sets CurrentIndex
        /// </summary>
        public int CurrentIndex
        {
            get
            {
                return m_currentIndex;
            }
            set
            {
                // Notifies only on a real change. Writing the same index raises nothing.
                if (m_currentIndex != value)
                {
                    m_currentIndex = value;
                    this.onPropertyChanged(this, "CurrentIndex");
                }
            }
        }

        /// <summary>
        /// Gets or Sets ActiveIndex
        /// </summary>
        public int ActiveIndex { get; set; }

        /// <summary>
        /// Gets or Sets DefaultIndex
        /// </summary>
        public int DefaultIndex { get; set; }

        /// <summary>
        /// Gets or Sets IsStyleChanged
        /// </summary>
        public bool IsStyleChanged { get; set; }

        /// <summary>
        /// Gets or Sets IsEditable
        /// </summary>
        public bool IsEditable { get; set; }

        /// <summary>
        /// Gets value of IsChanged based on true or false
        /// </summary>
        public bool IsChanged
        {
            get
            {
                bool retval = false;

                // Only CurrentIndex against ActiveIndex counts, and DefaultIndex is ignored. With
                // CurrentIndex 2 and ActiveIndex 0 this is true, and after Undo it is false.
                retval = (CurrentIndex != ActiveIndex) ? true : false;

                return retval;
            }
        }

        /// <summary>
        /// Sets the CurrentIndex to ActiveIndex.
        /// </summary>
        public void Undo()
        {
            // Undo raises CurrentIndex itself because the setter stays silent when the value is
            // unchanged. Listeners are told even when nothing was edited, and twice when
            // CurrentIndex did differ.
            CurrentIndex = ActiveIndex;
            onPropertyChanged(this, "CurrentIndex");

        }
        #region "Instance Members (..........................)"
        /// <summary>
        /// The event handler for event INotifyPropertyChanged.PropertyChanged.
        /// </summary>
        private PropertyChangedEventHandler m_propertyChanged = null;

        /// <summary>
        /// event INotifyPropertyChanged.PropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler l = this.m_propertyChanged;
                PropertyChangedEventHandler y;
                do
                {
                    y = l;
                    PropertyChangedEventHandler x = ((PropertyChangedEventHandler)
                        (global::System.Delegate.Combine(y, value)));
                    // Retries until no other thread replaced the handler between the read and the
                    // exchange. Combine returns a new delegate, so a lost race only costs another
                    // pass.
                    l = global::System.Threading.Interlocked
                        .CompareExchange<PropertyChangedEventHandler>(ref this.m_propertyChanged, x, y);
                } while ((object)l != (object)y);
            }

            remove
            {
                PropertyChangedEventHandler l = this.m_propertyChanged;
                PropertyChangedEventHandler y;
                do
                {
                    y = l;
                    PropertyChangedEventHandler x = ((PropertyChangedEventHandler)
                        (global::System.Delegate.Remove(y, value)));
                    // Same retry loop as add. Removing a handler that was never added leaves the
                    // list as it was.
                    l = global::System.Threading.Interlocked
                        .CompareExchange<PropertyChangedEventHandler>(ref this.m_propertyChanged, x, y);
                } while ((object)l != (object)y);
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event with the provided arguments.
        /// </summary>
        /// <param name="sender">Argument 1 of type 
        /// global::System.Object</param>
        /// <param name="propertyName">Argument 2 of type global::System.String
        /// </param>
        private void onPropertyChanged(global::System.Object sender,
            global::System.String propertyName)
        {
            // The handler is copied to a local so a concurrent remove between the null check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler l = this.m_propertyChanged;
            if ((object)(l) != (object)(null))
            {
                l((sender), new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
            
        }
        #endregion
    }
}
