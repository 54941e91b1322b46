/*
 * Represents one tunable setting picked from a list of candidate numeric values, with a parallel
 * list of display strings. Three indexes into those lists track the active, default and currently
 * selected entries. Setting CurrentIndex copies the matching number and string into Value and
 * ValueString and raises PropertyChanged. IsChanged compares the current index with the active
 * one, and Undo moves the selection back to the active index. SortedParameters sorts the numeric
 * list and removes duplicates, then moves each index to wherever its old value ended up.
 */
using System.ComponentModel;

namespace bralezo
{
    public class PerformanceTune : INotifyPropertyChanged
    {
        private int m_activeIndex;
        private int m_defaultIndex;
        /// <summary>
        /// Negative values are stored here, but the setter skips the lookups and the notification
        /// for them.
        /// </summary>
        private int m_currentIndex;
        private int m_applicationId;
        private ParameterValueCollection m_paramValues = new ParameterValueCollection();
        private ParameterCollection m_paramStrings = new ParameterCollection();

        public PerformanceTune()
        {
            m_activeIndex = 0;
            m_defaultIndex = 0;
            m_currentIndex = 0;
            m_applicationId = 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when at least one handler is attached. The sender is passed
        /// through unchanged.
        /// </summary>
        private void onPropertyChanged(object sender, string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
            }
        }



        public string Title
        {
            get;
            set;
        }

        public string ValueString
        {
            get;
            set;
        }

        public ulong Value
        {
            get;
            set;
        }

        public string Hint
        {
            get;
            set;
        }

        public int ApplicationId
        {
            get { return m_applicationId; }
            set { m_applicationId = value; }
        }

        public OVERCLOCK_CONTROL_TYPE Type
        {
            get;
            set;
        }

        public int ActiveIndex
        {
            get { return m_activeIndex; }
            set { m_activeIndex = value; }
        }

        public int DefaultIndex
        {
            get { return m_defaultIndex; }
            set { m_defaultIndex = value; }
        }

        public int CurrentIndex
        {
            get { return m_currentIndex; }
            set
            {
                // The new index is stored before the range check, so a negative index is still
                // kept. Only the lookups and the event are skipped.
                m_currentIndex = value;
                if (m_currentIndex < 0)
                {
                    return;
                }
                // Each list is read only when it is non-empty. With values {100, 200} and index 1,
                // Value becomes 200.
                if (!IsValueCollectionEmpty())
                {
                    Value = GetValueFromCollection(m_currentIndex);
                }
                if (!IsStringCollectionEmpty())
                {
                    ValueString = GetStringFromCollection(m_currentIndex);
                }
                onPropertyChanged(this, "CurrentIndex");
            }
        }

        public bool IsStyleChanged
        {
            get;
            set;
        }

        public bool IsValueChanged
        {
            get;
            set;
        }

        public bool IsChanged
        {
            get
            {
            	bool boolRet = false;
            	// True whenever the selection differs from the active index. For example,
            	// CurrentIndex 2 with ActiveIndex 0 gives true.
            	boolRet = CurrentIndex == ActiveIndex ? false : true;
            	return boolRet;
            }
        }

        public bool ForceWrite
        {
            get;
            set;
        }

        public ParameterValueCollection ParametersValue
        {
            get { return m_paramValues; }
            set { m_paramValues = value; }
        }
        
        public ParameterCollection Parameters
        {
            get { return m_paramStrings; }
            set { m_paramStrings = value; }
        }


        public bool IsEditable
        {
            get;
            set;
        }

        public ulong GetValueFromCollection(int index)
        {
            ulong dwValueRet = 0;
            // An index outside the list gives 0 instead of throwing. Both bounds are checked,
            // and the CurrentIndex setter returns early on negative indexes.
            if (index < 0 || index >= m_paramValues.Count)
            {
                return dwValueRet;
            }
            dwValueRet = m_paramValues[index];

            return dwValueRet;
        }

        public string GetStringFromCollection(int index)
        {
            string strValueRet = string.Empty;
            // An index at or past the end gives an empty string. The CurrentIndex setter never
            // passes a negative index here.
            if (index >= m_paramStrings.Count)
            {
                return strValueRet;
            }
            strValueRet = m_paramStrings[index];

            return strValueRet;
        }

        public void Undo()
        {
            // This assignment runs the CurrentIndex setter, which already refreshes Value,
            // ValueString and the event from the active entry.
            CurrentIndex = ActiveIndex;
            Value = GetValueFromCollection(ActiveIndex);
            onPropertyChanged(this, "CurrentIndex");
        }

        public void SortedParameters()
        {
            int iCount = m_paramValues.Count;
            int remove_count = 0;
            // The values at the three indexes are captured before sorting, so they can be located
            // again by value once positions shift.
            ulong defaultValue = GetValueFromCollection(m_defaultIndex);
            ulong currentValue = GetValueFromCollection(m_currentIndex);
            ulong activeValue = GetValueFromCollection(m_activeIndex);

            // Bubble sort into ascending order. Pass i carries the largest remaining value to
            // position iCount - i, so {300, 100, 200} becomes {100, 200, 300} after the first
            // pass.
            for (int i = 1; i <= iCount - 1; i++)
            {
                for (int j = 1; j <= iCount - i; j++)
                {
                    if (m_paramValues[j] < m_paramValues[j - 1])
                    {
                        ulong temp = m_paramValues[j];
                        m_paramValues[j] = m_paramValues[j - 1];
                        m_paramValues[j - 1] = temp;
                    }
                }
            }

            // After sorting, equal values sit next to each other. Decrementing i rechecks the same
            // slot, because the next element shifts into it. remove_count lowers the bound as the
            // list shrinks, so {100, 100, 200} ends as {100, 200}.
            for (int i = 1; i <= iCount - 1 - remove_count; i++)
            {
                if (m_paramValues[i] == m_paramValues[i - 1])
                {
                    remove_count++;
                    ParametersValue.RemoveAt(i);
                    i--;
                }
            }

            ulong value = 0;
            // Each index moves to the position now holding its captured value. The CurrentIndex
            // assignment goes through its setter, which updates Value and ValueString and raises
            // the event. ActiveIndex and DefaultIndex use plain setters that raise nothing.
            for (int i = 0; i < m_paramValues.Count; i++)
            {
                value = GetValueFromCollection(i);
                if (value == currentValue)
                {
                    CurrentIndex = i;
                }
                if (value == activeValue)
                {
                    ActiveIndex = i;
                }
                if (value == defaultValue)
                {
                    DefaultIndex = i;
                }
            }
        }

        private bool IsValueCollectionEmpty()
        {
            if (m_paramValues.Count == 0)
            {
                return true;
            }
            return false;
        }

        private bool IsStringCollectionEmpty()
        {
            if (m_paramStrings.Count == 0)
            {
                return true;
            }
            return false;
        }
    }
}
