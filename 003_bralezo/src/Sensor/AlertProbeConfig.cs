/*
 * Holds one sensor alert's settings for binding and XML serialization: what is measured, whether
 * the alarm fires above or below a threshold, and the list of allowed thresholds. Each Parameters
 * entry is text whose part before the first space is an integer threshold. SelectedIndex picks an
 * entry and copies that integer into LimitValue. ActiveIndex holds the committed choice, IsChanged
 * reports a pending one, and Undo returns to the committed choice.
 */
namespace bralezo.Sensor
{
    using System.ComponentModel;
    using System.Xml.Serialization;

   

    public class AlertProbeConfig : INotifyPropertyChanged
    {
        private int m_activeIndex;
        private int m_selectedIndex;
        /// <summary>
        /// Starts as an empty collection, so the lookup helpers see a Count of zero rather than
        /// null until entries are added or the collection is replaced.
        /// </summary>
        private ParameterCollection m_parameters = new ParameterCollection();

        public AlertProbeConfig()
        {
            this.m_activeIndex = 0;
            this.m_selectedIndex = 0;
        }


        [XmlElement("Title")]
        public string Title { get; set; }

        /// <summary>
        /// 센서 종류
        /// </summary>
        [XmlElement("Type")]
        public SENSOR_TYPE Type { get; set; }

        [XmlElement("EnableAudio")]
        public bool EnableAudio { get; set; }


        /// <summary>
        /// 센서 측정 값
        /// </summary>
        [XmlElement("CurrentValue")]
        public float CurrentValue { get; set; }


        /// <summary>
        /// 단위
        /// </summary>
        [XmlElement("Unit")]
        public string Unit { get; set; }


        /// <summary>
        /// 상한 = true, 하한 = false
        /// </summary>
        [XmlElement("UpperLimit")]
        public bool UpperLimit { get; set; }

        /// <summary>
        /// 기준 값 (사용자는 알람이 이 값 보다 큰 경우 또는 적은 경우 설정 할 수 있음)
        /// </summary>
        [XmlElement("LimitValue")]
        public int LimitValue { get; set; }

        /// <summary>
        /// 기준 값의 최하한 값
        /// </summary>
        [XmlElement("LimitMimimum")]
        public int LimitMimimum { get; set; }

        /// <summary>
        /// 기준 값의 최대 상한 값
        /// </summary>
        [XmlElement("LimitMaximum")]
        public int LimitMaximum { get; set; }

        /// <summary>
        /// 기준 값은 "각 단계 증가" 또는 "각 단계 감소"를 할 수 있다.
        /// </summary>
        [XmlElement("Step")]
        public int Step { get; set; }

     

        public int ActiveIndex
        {
            get { return m_activeIndex; }
            set { m_activeIndex = value; }
        }

        public int SelectedIndex
        {
            get { return this.m_selectedIndex; }
            set 
            { 
                this.m_selectedIndex = value; 
                // A negative index is stored but leaves LimitValue unchanged. An index at or past
                // the end of Parameters sets LimitValue to 0.
                if(this.m_selectedIndex >= 0){
                     LimitValue = RetrieveLimitValueFromParameters(this.m_selectedIndex);
                }
            }
        }
        
        public bool IsStyleChanged { get; set; }

        public bool IsChanged
        {
            get
            {
                bool retVal = false;
                // True whenever the pending selection differs from the committed one, for example
                // SelectedIndex 2 against ActiveIndex 0.
                retVal = (this.SelectedIndex == this.ActiveIndex) ? false : true;
                return retVal;
            }
        }

        public ParameterCollection Parameters
        {
            get 
            {
                return this.m_parameters; 
            }
            set 
            { 
                this.m_parameters = value; 
            }
        }

        public int GetSelectedIndexInParameters(int limitValue)
        {
            return RetrieveSelectedIndexInParameters(limitValue);
        }

        public int GetLimitValueFromParameters(int selectedIndex)
        {
            return RetrieveLimitValueFromParameters(selectedIndex);
        }


        public void Undo()
        {
            // For a non-negative index, assigning SelectedIndex already recomputes LimitValue
            // through its setter. PropertyChanged is raised only here, so setting any property
            // directly notifies no listener.
            this.SelectedIndex = this.ActiveIndex;
            this.LimitValue = RetrieveLimitValueFromParameters(this.ActiveIndex);
            onPropertyChanged(this, "SelectedIndex");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(object sender, string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
            }
            
        }
        /// <summary>
        /// Scans Parameters in order and returns the position of the first entry whose leading
        /// integer equals limitValue. With the entries "70 C", "80 C" and "90 C", a limit of 80
        /// gives 1, while 85 matches nothing and gives 3, one past the last index. An empty list
        /// gives 0.
        /// </summary>
        private int RetrieveSelectedIndexInParameters(int limitValue)
        {
            int retValue = 0;
            int limit = 0;
            if (Parameters.Count == 0)
                return retValue;

            foreach (string param in Parameters)
            {
                string[] buf = param.Split(' ');
                // int.Parse throws FormatException when the text before the first space is not an
                // integer, as happens with an entry that starts with a space.
                limit = int.Parse(buf[0]);
                if (limitValue == limit)
                {
                    break;
                }
                retValue++;
            }
            return retValue;
        }

        /// <summary>
        /// Returns the leading integer of the entry at selectedIndex, or 0 when the list is empty
        /// or the index is past the end. With the entries "70 C" and "80 C", index 1 gives 80 and
        /// index 2 gives 0.
        /// </summary>
        private int RetrieveLimitValueFromParameters(int selectedIndex)
        {
            int retValue = 0;
            if (Parameters.Count == 0)
                return retValue;

            if (selectedIndex >= Parameters.Count)
                return retValue;

            string param = Parameters[selectedIndex];
            string[] buf = param.Split(' ');
            retValue = int.Parse(buf[0]);
            return retValue;

        }



    }

   
}
