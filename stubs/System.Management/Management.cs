// Stand-in for System.Management (WMI), which Mono leaves unimplemented: the instances of a WMI
// class are the child elements of the Wmi entry of the simulated machine file that bear the class
// name; their attributes are the properties.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Interop.gbtlib;

namespace System.Management
{
    /// <summary>
    /// Where the real class's constructor has no arguments, here the message argument makes every
    /// stub error carry fixed text such as "Not found" or "Invalid query".
    /// </summary>
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementScope
    {
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class PropertyDataCollection
    {
        private readonly XElement m_instance;

        internal PropertyDataCollection(XElement instance)
        {
            m_instance = instance;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                XAttribute attribute = m_instance.Attribute(propertyName);
                if (attribute == null)
                    throw new ManagementException("Not found");
                // Every value comes back as the attribute's string, whereas real WMI returns typed
                // values such as UInt32 or Boolean, so a direct cast of Value to a number throws
                // here.
                return new PropertyData(attribute.Value);
            }
        }
    }

    public class ManagementObject
    {
        internal ManagementObject(XElement instance)
        {
            Properties = new PropertyDataCollection(instance);
        }

        public PropertyDataCollection Properties { get; private set; }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> m_objects;

        internal ManagementObjectCollection(string className)
        {
            XElement wmi = Machine.Root.Element("Wmi");
            m_objects = (wmi == null) ? new List<ManagementObject>() : wmi.Elements(className).Select(e => new ManagementObject(e)).ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return m_objects.GetEnumerator();
        }
    }

    public class ManagementClass
    {
        private readonly string m_className;

        public ManagementClass(string path)
        {
            m_className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(m_className);
        }
    }

    /// <summary>
    /// Answers "SELECT … FROM &lt;class&gt; …" with every instance of the class.
    /// </summary>
    public class ManagementObjectSearcher
    {
        private readonly ObjectQuery m_query;

        /// <summary>
        /// The scope is ignored, so every query reads the same Wmi entry; the real searcher uses
        /// the scope's namespace and machine.
        /// </summary>
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            m_query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match match = Regex.Match(m_query.QueryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new ManagementException("Invalid query");
            return new ManagementObjectCollection(match.Groups[1].Value);
        }
    }
}

namespace System.Management
{
    using System.Threading;
    using Microsoft.Win32;

    public class WqlEventQuery
    {
        public WqlEventQuery(string queryOrEventClassName)
        {
            QueryString = queryOrEventClassName;
        }

        public string QueryString { get; private set; }
    }

    /// <summary>
    /// The stub's arguments carry no NewEvent object, unlike the real class, so a handler learns
    /// only that the value changed.
    /// </summary>
    public class EventArrivedEventArgs : EventArgs
    {
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// Answers a RegistryValueChangeEvent query (KeyPath and ValueName; the hive is always HKLM,
    /// 32-bit view) by reading the value once a second and raising EventArrived when it changes.
    /// </summary>
    public class ManagementEventWatcher
    {
        private readonly string m_keyPath, m_valueName;
        private Timer m_timer;
        private object m_lastValue;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            Match keyPath = Regex.Match(query.QueryString, @"KeyPath\s*=\s*'([^']*)'", RegexOptions.IgnoreCase);
            Match valueName = Regex.Match(query.QueryString, @"ValueName\s*=\s*'([^']*)'", RegexOptions.IgnoreCase);
            if (!keyPath.Success || !valueName.Success)
                throw new ManagementException("Unparsable query");
            m_keyPath = keyPath.Groups[1].Value.Replace(@"\\", @"\").Replace(@"Wow6432Node\", string.Empty);
            m_valueName = valueName.Groups[1].Value;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            m_lastValue = Read();
            // Changes are found by polling, starting one second after Start, and the handler runs
            // on a thread-pool thread.
            m_timer = new Timer(state =>
            {
                object value = Read();
                if (object.Equals(value, m_lastValue)) return;
                m_lastValue = value;
                if (EventArrived != null) EventArrived(this, new EventArrivedEventArgs());
            }, null, 1000, 1000);
        }

        public void Stop()
        {
            if (m_timer != null) m_timer.Dispose();
            m_timer = null;
        }

        private object Read()
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(m_keyPath))
            {
                return key == null ? null : key.GetValue(m_valueName);
            }
        }
    }
}
